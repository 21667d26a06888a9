/*
 * Replaces the control change at a given position of the workspace's Art-Net controller with a
 * copy of a stored item, then refreshes the controls window and the active shell view's dock
 * widgets. Copy and Execute each call CreateCopy, so the controller's entry and this action's item
 * are different objects and the action can run again unchanged.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class ChangeArtnetControl : EditAction
    {
        /// <summary>
        /// A value of -1 means no position is chosen, and it is passed to SetControlChange
        /// unchecked.
        /// </summary>
        private int index = -1;

        private CopyableItem command;

        public ChangeArtnetControl()
        {

        }

        /// <summary>
        /// Keeps the given item without copying it.
        /// </summary>
        public ChangeArtnetControl(int index, CopyableItem command)
        {
            this.index= index;
            this.command = command;
        }

        public override string TypeName => "ChangeArtnetControl";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            index = -1;
            command = null;
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            ChangeArtnetControl cp = (ChangeArtnetControl)i_Source;

            index = cp.index;
            // A null command is carried over as null.
            command = cp.command?.CreateCopy();
        }

        public override EditAction Clone()
        {
            ChangeArtnetControl cloned = new ChangeArtnetControl();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            // The controller is looked up by type among the workspace controls each time the
            // action runs.
            ArtNetController2 source = i_Workspace.Workspace.WEControls.FindControl(typeof(ArtNetController2)) as ArtNetController2;
            //Deep copy to make sure we are not referencing the same object

            source.SetControlChange(index, command.CreateCopy());

            LSS.GUI.LSSWindow window = i_Workspace.FindOpenedWindowOfType(typeof(LSS.GUI.Controls.ControlsWindow));

            if (window != null)
                window.UpdateControls();

            MainView mainView = i_Workspace.NewMainWindow;

            if (mainView != null)
            {
                ShellWindow shell = mainView.OwnerWindow as ShellWindow;

                if (shell == null)
                    return;

                LSS.GUI.NewDesign.ShellView v = shell.ActiveView;

                if (v == null)
                    return;

                v.RefreshAllDockWidgets();
            }
        }

    }
}
