/*
 * Replaces the control change at a given position of the workspace's DMX input device with a
 * duplicate of a stored command holder, then refreshes the controls window and the active shell
 * view's dock widgets. Duplicate runs both when the action is copied and in Execute, so the
 * device's entry and this action's holder stay separate objects.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.DMXIns
{
    public sealed class ChangeDMXInControl : EditAction
    {
        /// <summary>
        /// Stays -1 until a position is given, and Execute passes it to SetControlChange as is.
        /// </summary>
        private int index = -1;

        private CommandHolder command;

        public ChangeDMXInControl()
        {

        }

        /// <summary>
        /// Stores the holder reference without duplicating it.
        /// </summary>
        public ChangeDMXInControl(int index, CommandHolder command)
        {
            this.index= index;
            this.command = command;
        }

        public override string TypeName => "ChangeDMXInControl";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            index = -1;
            command = null;
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            ChangeDMXInControl cp = (ChangeDMXInControl)i_Source;

            index = cp.index;
            // A null holder is carried over as null.
            command = cp.command?.Duplicate();
        }

        public override EditAction Clone()
        {
            ChangeDMXInControl cloned = new ChangeDMXInControl();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            DmxInputDevice source = i_Workspace.Workspace.WEControls.FindControl(typeof(DmxInputDevice)) as DmxInputDevice;

            //Deep copy to make sure we are not referencing the same object

            source.SetControlChange(index, command.Duplicate());

            LSS.GUI.LSSWindow window = i_Workspace.FindOpenedWindowOfType(typeof(LSS.GUI.Controls.ControlsWindow));

            if (window != null)
                window.UpdateControls();

            // Each early return below only skips the final dock-widget refresh.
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
