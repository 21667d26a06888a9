/*
 * Sets the DMX address of the ControlChangeContainer found among the workspace controls, then
 * refreshes the open controls window and the shell's active dock widgets. The command holds only
 * that integer, and Copy and Clone copy it by value.
 */
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.DMXIns
{
    public sealed class ChangeDMXInDMXAddress : IEditCommand
    {
        /// <summary>
        /// -1 until set; a command built without an argument, or after Clear, writes -1 when
        /// executed.
        /// </summary>
        int __dmxAddress = -1;

        public ChangeDMXInDMXAddress() { }
        public ChangeDMXInDMXAddress(int dmxAddress)
        {
            __dmxAddress = dmxAddress;
        }
        public override string TypeName
        {
            get { return "ChangeDMXInDMXAddress"; }
        }
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        public override void Clear()
        {
            __dmxAddress = -1;
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            // The argument must be a ChangeDMXInDMXAddress, or this cast throws.
            ChangeDMXInDMXAddress c = (ChangeDMXInDMXAddress)command;
            this.__dmxAddress = c.__dmxAddress;
        }

        public override IEditCommand Clone()
        {
            ChangeDMXInDMXAddress c = new ChangeDMXInDMXAddress();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            // The container is found by type and used without a null check, so it must exist in
            // the workspace.
            var dmxInControl = wecs.FindControl(typeof(ControlChangeContainer)) as ControlChangeContainer;
            dmxInControl.DMXAddress = __dmxAddress;
            var window = context.FindOpenedWindowByType(typeof(LSS.GUI.Controls.ControlsWindow));
            if (window != null)
            {
                window.UpdateControls();
            }
            var mainView = context.NewMainWindow;
            if (mainView != null)
            {
                // Refreshing stops quietly if the owner is not a ShellWindow or has no active
                // view.
                var wdHandler = mainView.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
                if (wdHandler == null) return;
                var shellView = wdHandler.ActiveView;
                if (shellView == null) return;
                shellView.RefreshAllDockWidgets();
            }
        }

    }
}
