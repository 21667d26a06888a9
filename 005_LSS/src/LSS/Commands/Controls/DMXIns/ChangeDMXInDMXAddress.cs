/*
 * Sets the DMX address of the workspace's DMX input device to a stored number, then refreshes the
 * controls window and the dock widgets of the active shell view when those exist. The action holds
 * a single integer, so Copy and Clone only copy that value.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.DMXIns
{
    public sealed class ChangeDMXInDMXAddress : EditAction
    {
        /// <summary>
        /// An instance built without arguments, or one that has been cleared, holds -1 and would
        /// write -1 to the device.
        /// </summary>
        private int dmxAddress = -1;

        public ChangeDMXInDMXAddress()
        {

        }

        public ChangeDMXInDMXAddress(int dmxAddress)
        {
            this.dmxAddress= dmxAddress;
        }

        public override string TypeName => "ChangeDMXInDMXAddress";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            dmxAddress = -1;
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            ChangeDMXInDMXAddress cp = (ChangeDMXInDMXAddress)i_Source;

            dmxAddress = cp.dmxAddress;
        }

        public override EditAction Clone()
        {
            ChangeDMXInDMXAddress cloned = new ChangeDMXInDMXAddress();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            DmxInputDevice source = i_Workspace.Workspace.WEControls.FindControl(typeof(DmxInputDevice)) as DmxInputDevice;

            // The value is assigned as is, with no range check in this action.
            source.DMXAddress = dmxAddress;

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
