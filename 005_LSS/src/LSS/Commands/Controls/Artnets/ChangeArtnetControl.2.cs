/*
 * Replaces the Art-Net control change at a given position with a stored SceneCopy, then refreshes
 * the open controls window and the shell's active dock widgets. Copy deep-copies the SceneCopy
 * with Duplicate. Execute hands the control a second duplicate, so neither this command nor its
 * clones share the object the control keeps.
 */
using System.Runtime.CompilerServices;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class ChangeArtnetControl : IEditCommand
    {
        /// <summary>
        /// -1 until set by the constructor; Clear returns it to -1.
        /// </summary>
        int __index = -1;
        /// <summary>
        /// Must be non-null when Execute runs, because Execute calls Duplicate on it.
        /// </summary>
        SceneCopy __artnetControlChange;

        public ChangeArtnetControl() { }
        public ChangeArtnetControl(int index, SceneCopy artnetControlChange)
        {
            __index = index;
            __artnetControlChange = artnetControlChange;
        }
        public override string TypeName
        {
            get { return "ChangeArtnetControl"; }
        }
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        public override void Clear()
        {
            __index = -1;
            __artnetControlChange = null;
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            ChangeArtnetControl c = (ChangeArtnetControl)command;
            this.__index = c.__index;
            // A null source stays null; otherwise Duplicate gives the copy its own SceneCopy.
            this.__artnetControlChange = c.__artnetControlChange != null ? c.__artnetControlChange.Duplicate() : null;
        }

        public override IEditCommand Clone()
        {
            ChangeArtnetControl c = new ChangeArtnetControl();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            var artnetControl = wecs.FindControl(typeof(ArtnetControl)) as ArtnetControl;
            // A fresh duplicate per run lets the same command execute more than once without the
            // control sharing its data.
            artnetControl.SetControlChange(__index, __artnetControlChange.Duplicate());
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
