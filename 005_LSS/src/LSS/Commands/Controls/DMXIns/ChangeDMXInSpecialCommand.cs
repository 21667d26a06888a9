/*
 * Replaces the special command at a given position in the ControlChangeContainer with a stored
 * ControlConditionItem. It then refreshes the open controls window and the shell's active dock
 * widgets. Copy clones the stored item. Execute passes the container another clone, so this
 * command's item is never the one the container keeps.
 */
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;


namespace LSS.Commands.Controls.DMXIns
{
    public sealed class ChangeDMXInSpecialCommand : IEditCommand
    {
        /// <summary>
        /// -1 until set by the constructor; Clear returns it to -1.
        /// </summary>
        int __index = -1;
        /// <summary>
        /// Must be non-null when Execute runs, because Execute clones it.
        /// </summary>
        ControlConditionItem __specialCommand;

        public ChangeDMXInSpecialCommand() { }
        public ChangeDMXInSpecialCommand(int index, ControlConditionItem specialCommand)
        {
            __index = index;
            __specialCommand = specialCommand;
        }
        public override string TypeName
        {
            get { return "ChangeDMXInSpecialCommand"; }
        }
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        public override void Clear()
        {
            __index = -1;
            __specialCommand = null;
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            ChangeDMXInSpecialCommand c = (ChangeDMXInSpecialCommand)command;
            this.__index = c.__index;
            // A null source stays null; otherwise the clone gives this command its own item.
            this.__specialCommand = c.__specialCommand != null ? c.__specialCommand.Clone() : null;
        }

        public override IEditCommand Clone()
        {
            ChangeDMXInSpecialCommand c = new ChangeDMXInSpecialCommand();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            // The container is found by type and used without a null check, so it must exist in
            // the workspace.
            var dmxInControl = wecs.FindControl(typeof(ControlChangeContainer)) as ControlChangeContainer;
            // Cloning on each run lets later edits in the container leave this command's item
            // unchanged.
            dmxInControl.SetSpecialCommand(__index, __specialCommand.Clone());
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
