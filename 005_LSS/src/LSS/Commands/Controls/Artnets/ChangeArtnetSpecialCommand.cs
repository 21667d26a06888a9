/*
 * Replaces the special command at a given position of the workspace's Art-Net controller with a
 * clone of a stored command, then refreshes the open views: the controls window and the active
 * shell view's dock widgets. The stored command is cloned when the action is copied and again in
 * Execute, so the controller gets an object of its own.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class ChangeArtnetSpecialCommand : EditAction
    {
        /// <summary>
        /// Stays -1 until a position is set, and Execute passes it on as is.
        /// </summary>
        private int index = -1;
        private ControlConditionAction specialCommand;

        public ChangeArtnetSpecialCommand()
        {

        }
        /// <summary>
        /// Stores the command reference without cloning it.
        /// </summary>
        public ChangeArtnetSpecialCommand(int i_Index, ControlConditionAction i_SpecialCommand)
        {
          index = i_Index;
          specialCommand = i_SpecialCommand;
        }

        public override string TypeName => "ChangeArtnetSpecialCommand";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            index = -1;
            specialCommand = null;
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            ChangeArtnetSpecialCommand cp = (ChangeArtnetSpecialCommand)i_Source;

            index = cp.index;
            // Takes a clone of the source's command, or null when the source has none.
            specialCommand = cp != null ? cp.specialCommand?.Clone() : null;
        }

        public override EditAction Clone()
        {
            ChangeArtnetSpecialCommand cloned = new ChangeArtnetSpecialCommand();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            ArtNetController2 source = i_Workspace.Workspace.WEControls.FindControl(typeof(ArtNetController2)) as ArtNetController2;

            // Cloning here lets the same action run more than once without two controller entries
            // sharing one command.
            source.SetSpecialCommand(index, specialCommand.Clone());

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
