/*
 * Replaces the Art-Net special command at a given position with a stored SpecialCommand, then
 * refreshes the open controls window and the shell's active dock widgets. Copy clones the stored
 * command. Execute passes the control another clone, so this command's instance is never the one
 * the control holds.
 */
using System.Runtime.CompilerServices;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class ChangeArtnetSpecialCommand : IEditCommand
    {
        /// <summary>
        /// -1 until set by the constructor; Clear returns it to -1.
        /// </summary>
        int __index = -1;
        /// <summary>
        /// Must be non-null when Execute runs, because Execute clones it.
        /// </summary>
        SpecialCommand __specialCommand;

        public ChangeArtnetSpecialCommand() { }
        public ChangeArtnetSpecialCommand(int index, SpecialCommand specialCommand)
        {
            __index = index;
            __specialCommand = specialCommand;
        }
        public override string TypeName
        {
            get { return "ChangeArtnetSpecialCommand"; }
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
            ChangeArtnetSpecialCommand c = (ChangeArtnetSpecialCommand)command;
            this.__index = c.__index;
            // A null source stays null; otherwise the clone gives this command its own instance.
            this.__specialCommand = c.__specialCommand != null ? c.__specialCommand.Clone() : null;
        }

        public override IEditCommand Clone()
        {
            ChangeArtnetSpecialCommand c = new ChangeArtnetSpecialCommand();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            var artnetControl = wecs.FindControl(typeof(ArtnetControl)) as ArtnetControl;
            // Cloning on each run keeps later edits inside the control from reaching this
            // command's copy.
            artnetControl.ReplaceSpecialCommand(__index, __specialCommand.Clone());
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
