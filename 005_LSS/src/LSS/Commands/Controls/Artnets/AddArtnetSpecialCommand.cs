/*
 * Adds a copy of one stored special command to the workspace's Art-Net controller, then refreshes
 * whichever views are open: the controls window if it is found, and the dock widgets of the
 * shell's active view. The command is cloned when the action is copied and again when it executes,
 * so the controller never receives the object this action holds.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Artnets
{
    public sealed partial class AddArtnetSpecialCommand : EditAction
    {
        private ControlConditionAction specialCommand;

        /// <summary>
        /// Stores the given command as is; a clone is taken only later, by Copy or Execute.
        /// </summary>
        public AddArtnetSpecialCommand(ControlConditionAction i_SpecialCommand)
        {
           specialCommand = i_SpecialCommand;
        }

        public override string TypeName => "AddArtnetSpecialCommand";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            specialCommand = null;
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            AddArtnetSpecialCommand src = (AddArtnetSpecialCommand)i_Source;

            // A null command stays null instead of being cloned.
            specialCommand = src.specialCommand?.Clone();
        }

        public override EditAction Clone()
        {
            AddArtnetSpecialCommand cloned = new AddArtnetSpecialCommand();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            ArtNetController2 ac = i_Workspace.Workspace.WEControls.FindControl(typeof(ArtNetController2)) as ArtNetController2;

            //Deep copy to make sure we are not referencing the same object

            ac.AddSpecialCommand(specialCommand.Clone());

            LSS.GUI.LSSWindow window = i_Workspace.FindOpenedWindowOfType(typeof(LSS.GUI.Controls.ControlsWindow));

            if (window != null)
                window.UpdateControls();

            // The early returns below only skip the dock-widget refresh, which is the last step.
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
