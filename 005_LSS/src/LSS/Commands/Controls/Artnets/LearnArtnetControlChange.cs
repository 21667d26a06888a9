/*
 * Records a learned DMX address on one control change of the workspace's Art-Net controller and
 * advances the Art-Net learning mode. Execute only changes the data and the learner. The view
 * refresh lives in the separate RefreshViews override, which updates the controls window and the
 * active shell view's dock widgets. The action holds only a position and a number, so Copy and
 * Clone are plain field copies.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class LearnArtnetControlChange : EditAction
    {
        private int index = -1;

        /// <summary>
        /// Stays -1 until set, and Execute writes it to the entry as is.
        /// </summary>
        private int dmxAddress = -1;

        public LearnArtnetControlChange()
        {
            
        }

        public LearnArtnetControlChange(int index, int dmxAddress)
        {
            this.index = index;
            this.dmxAddress = dmxAddress;
        }

        public override string TypeName => "LearnArtnetControlChange";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            index = -1;
            dmxAddress = -1;
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            LearnArtnetControlChange cp = (LearnArtnetControlChange)i_Source;

            this.index = cp.index;
            this.dmxAddress = cp.dmxAddress;
        }

        public override EditAction Clone()
        {
            LearnArtnetControlChange cloned = new LearnArtnetControlChange();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            ArtNetController2 artnet = i_Workspace.Workspace.WEControls.FindControl(typeof(ArtNetController2)) as ArtNetController2;

            // The entry is changed in place, so the learner below receives the same object that
            // the controller holds.
            CopyableItem ac = artnet.ControlChanges[index];

            ac.DMXAddress = dmxAddress;

            ArtnetLearner learnMode = i_Workspace.AppController.ControlMachine.GetControlMode(typeof(ArtnetLearner)) as ArtnetLearner;

            // When more than one control change is still being learned, only this one stops; for
            // example, 3 pending leaves 2. With one or none left, the whole learning state is
            // cleared.
            if (learnMode.LearningControlChanges.Count > 1)
                learnMode.StopLearning(ac);
            else
                learnMode.ClearLearning();
        }

        /// <summary>
        /// Kept apart from Execute, so the refresh runs only when the caller invokes it.
        /// </summary>
        public override void RefreshViews(MainViewModel i_Workspace)
        {
            LSS.GUI.LSSWindow window = i_Workspace.FindOpenedWindowOfType(typeof(LSS.GUI.Controls.ControlsWindow));

            if (window != null)
                window.UpdateControls();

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
