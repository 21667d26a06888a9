/*
 * Replaces the control change at a given position in the ControlChangeContainer with a stored
 * ClearCommandAction. It then refreshes the open controls window and the shell's active dock
 * widgets. Copy duplicates the stored action with Duplicate. Execute passes the container a
 * further duplicate, keeping this command's instance separate from the container's.
 */
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;


namespace LSS.Commands.Controls.DMXIns
{
    public sealed class ChangeDMXInControl : IEditCommand
    {
        /// <summary>
        /// -1 until set by the constructor; Clear returns it to -1.
        /// </summary>
        int __index = -1;
        /// <summary>
        /// Must be non-null when Execute runs, because Execute calls Duplicate on it.
        /// </summary>
        ClearCommandAction __dmxInControlChange;

        public ChangeDMXInControl() { }
        public ChangeDMXInControl(int index, ClearCommandAction dmxInControlChange)
        {
            __index = index;
            __dmxInControlChange = dmxInControlChange;
        }
        public override string TypeName
        {
            get { return "ChangeDMXInControl"; }
        }
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        public override void Clear()
        {
            __index = -1;
            __dmxInControlChange = null;
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            ChangeDMXInControl c = (ChangeDMXInControl)command;
            this.__index = c.__index;
            // A null source stays null; otherwise the copy gets its own duplicate.
            this.__dmxInControlChange = c.__dmxInControlChange != null ? c.__dmxInControlChange.Duplicate() : null;
        }

        public override IEditCommand Clone()
        {
            ChangeDMXInControl c = new ChangeDMXInControl();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            // The container is found by type and used without a null check, so it must exist in
            // the workspace.
            var dmxInControl = wecs.FindControl(typeof(ControlChangeContainer)) as ControlChangeContainer;
            // A fresh duplicate per run keeps the container's data and this command's data apart.
            dmxInControl.SetControlChange(__index, __dmxInControlChange.Duplicate());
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
