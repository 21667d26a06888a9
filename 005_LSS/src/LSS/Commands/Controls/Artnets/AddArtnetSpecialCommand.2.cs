/*
 * Adds one special command to the Art-Net control, then refreshes the open controls window and the
 * dock widgets of the shell's active view. The command keeps its own SpecialCommand, deep-copied
 * by Copy. Execute hands the control a fresh clone, so repeated runs never share one object with
 * the control.
 */
using System.Runtime.CompilerServices;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.Artnets
{
    public sealed partial class AddArtnetSpecialCommand : IEditCommand
    {
        /// <summary>
        /// Must be non-null when Execute runs, because Execute clones it; Clear leaves it null.
        /// </summary>
        SpecialCommand __specialCommand;

        public AddArtnetSpecialCommand() { }

        public AddArtnetSpecialCommand(SpecialCommand specialCommand)
        {
            __specialCommand = specialCommand;
        }
        public override string TypeName
        {
            get { return "AddArtnetSpecialCommand"; }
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
            AddArtnetSpecialCommand c = (AddArtnetSpecialCommand)command;
            // A null source stays null; otherwise the clone keeps the two commands independent.
            this.__specialCommand = c.__specialCommand != null ? c.__specialCommand.Clone() : null;
        }

        public override IEditCommand Clone()
        {
            AddArtnetSpecialCommand c = new AddArtnetSpecialCommand();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            var artnetControl = wecs.FindControl(typeof(ArtnetControl)) as ArtnetControl;
            // Passing a clone leaves this command's instance untouched if the control later edits
            // what it stored.
            artnetControl.AddSpecialCommand(__specialCommand.Clone());
            var window = context.FindOpenedWindowByType(typeof(LSS.GUI.Controls.ControlsWindow));
            if (window != null)
            {
                window.UpdateControls();
            }
            var mainView = context.NewMainWindow;
            if (mainView != null)
            {
                // Any owner window that is not a ShellWindow ends Execute here, after the edit has
                // already been applied.
                var wdHandler = mainView.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
                if (wdHandler == null) return;
                var shellView = wdHandler.ActiveView;
                if (shellView == null) return;
                shellView.RefreshAllDockWidgets();
            }
        }

    }
}
