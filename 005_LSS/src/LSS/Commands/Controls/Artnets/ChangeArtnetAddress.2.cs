/*
 * Writes a stored Art-Net address into the Art-Net control's address and then refreshes the open
 * controls window and the shell's active dock widgets. The held address starts as
 * ArtnetAddress.Unset. The constructor, Copy and Execute all move values with CopyFrom and never
 * assign the other object's reference.
 */
using System.Runtime.CompilerServices;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class ChangeArtnetAddress : IEditCommand
    {
        ArtnetAddress __address = ArtnetAddress.Unset;

        public ChangeArtnetAddress() { }
        /// <summary>
        /// The argument's values are copied in through CopyFrom; the argument itself is not stored.
        /// </summary>
        public ChangeArtnetAddress(ArtnetAddress addr) { __address.CopyFrom(addr); }
        public override string TypeName
        {
            get { return "ChangeArtnetAddress"; }
        }
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        public override void Clear()
        {
            // Clear resets to Unset, so a cleared command writes Unset when executed.
            __address = ArtnetAddress.Unset;
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            ChangeArtnetAddress c = (ChangeArtnetAddress)command;
            // Copy pulls the source's values through CopyFrom, not its reference.
            this.__address.CopyFrom(c.__address);
        }

        public override IEditCommand Clone()
        {
            ChangeArtnetAddress c = new ChangeArtnetAddress();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            var artnetControl = wecs.FindControl(typeof(ArtnetControl)) as ArtnetControl;
            // The control's own Address object receives the values through CopyFrom.
            artnetControl.Address.CopyFrom(__address);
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
