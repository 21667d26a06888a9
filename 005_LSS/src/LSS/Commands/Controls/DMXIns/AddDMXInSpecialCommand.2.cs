/*
 * Adds a ControlConditionItem as a special command to the ControlChangeContainer found among the
 * workspace controls. It then refreshes the open controls window and the shell's active dock
 * widgets. Copy deep-copies the stored item with Clone. Execute hands the container another clone,
 * so this command's item is never the one the container holds.
 */
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.DMXIns
{
    public sealed partial class AddDMXInSpecialCommand : IEditCommand
    {
        /// <summary>
        /// Must be non-null when Execute runs, since Execute clones it; Clear leaves it null.
        /// </summary>
        ControlConditionItem __specialCommand;

        public AddDMXInSpecialCommand() { }

        public AddDMXInSpecialCommand(ControlConditionItem specialCommand)
        {
            __specialCommand = specialCommand;
        }
        public override string TypeName
        {
            get { return "AddDMXInSpecialCommand"; }
        }
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        public override void Clear()
        {
            __specialCommand = null;
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            AddDMXInSpecialCommand c = (AddDMXInSpecialCommand)command;
            // A null source stays null; otherwise the clone gives this command its own item.
            this.__specialCommand = c.__specialCommand != null ? c.__specialCommand.Clone() : null;
        }

        public override IEditCommand Clone()
        {
            AddDMXInSpecialCommand c = new AddDMXInSpecialCommand();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            // The container is looked up by type and used without a null check, so it must exist
            // in the workspace.
            var dmxInControl = wecs.FindControl(typeof(ControlChangeContainer)) as ControlChangeContainer;
            // Cloning on each run lets the same command execute repeatedly without sharing state
            // with the container.
            dmxInControl.AddSpecialCommand(__specialCommand.Clone());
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
