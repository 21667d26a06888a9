/*
 * Sets the workspace's Art-Net controller address to a stored value, then refreshes the controls
 * window and the active shell view's dock widgets when they are present. The stored address is
 * filled and applied through CopyFrom, so the controller keeps its own Address object and only its
 * contents change.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class ChangeArtnetAddress : EditAction
    {
        /// <summary>
        /// Starts as ArtNetAddress.Unset until a constructor or Copy fills it.
        /// </summary>
        private ArtNetAddress newAddress = ArtNetAddress.Unset;

        public ChangeArtnetAddress()
        {

        }

        public ChangeArtnetAddress(ArtNetAddress i_NewAddress)
        {
            newAddress.CopyFrom(i_NewAddress);
        }

        public override string TypeName => "ChangeArtnetAddress";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            // Resets to Unset by assignment rather than through CopyFrom.
            newAddress = ArtNetAddress.Unset;
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            ChangeArtnetAddress cp = (ChangeArtnetAddress)i_Source;

            newAddress.CopyFrom(cp.newAddress);
        }

        public override EditAction Clone()
        {
            ChangeArtnetAddress cloned = new ChangeArtnetAddress();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            ArtNetController2 source = i_Workspace.Workspace.WEControls.FindControl(typeof(ArtNetController2)) as ArtNetController2;

            // Updates the controller's existing address in place instead of assigning a new one.
            source.Address.CopyFrom(newAddress);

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
