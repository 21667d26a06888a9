/*
 * Finishes DMX learning for one control change of the workspace's DMX input device. Execute writes
 * the learned DMX address into the control change at the stored index and then tells the
 * DmxLearnController either to stop learning that one item or to clear all learning. Refreshing
 * the views is split out into RefreshViews, so Execute itself touches no window.
 */
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;

namespace DALDAREL.Commands.Controls.DMXIns
{
    public sealed class LearnDMXInControlChange : EditAction
    {
        public LearnDMXInControlChange() { }

        public LearnDMXInControlChange(
            int i_controlChangeIndex,
            int i_dmxAddress)
        {
            m_controlChangeIndex = i_controlChangeIndex;
            m_dmxAddress = i_dmxAddress;
        }

        public override string TypeName =>
            "LearnDMXInControlChange";

        public override ActionKind ActionType =>
            ActionKind.Edit;

        public override void Clear()
        {
            // Both fields use -1 as the cleared value.
            m_controlChangeIndex = -1;
            m_dmxAddress = -1;
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (LearnDMXInControlChange)i_src;

            m_controlChangeIndex = src.m_controlChangeIndex;
            m_dmxAddress = src.m_dmxAddress;
        }

        public override EditAction Clone()
        {
            var rv = new LearnDMXInControlChange();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            var controls =
                 i_environment.Workspace.WEControls.FindControl(
                     typeof(DmxInputDevice)) as DmxInputDevice;

            // m_controlChangeIndex must be a valid index into ControlChanges; the -1 left by Clear
            // is not.
            var controlChange = controls.ControlChanges[m_controlChangeIndex];
            controlChange.DMXAddress = m_dmxAddress;

            // The learn controller is looked up by its type in the application's control machine.
            var commandRunner = i_environment.AppController.ControlMachine[typeof(DmxLearnController)] as DmxLearnController;

            // With several control changes learning, only this one is stopped, e.g. three learning
            // leaves two still learning. With one or none, the whole learning state is cleared.
            if (commandRunner.LearningControlChanges.Count > 1)
            { 
                commandRunner.StopLearning(controlChange);
            }
            else
            {
                commandRunner.ClearLearning();
            }
        }

        /// <summary>
        /// Refreshes the open Controls window and the docked widgets of the shell's active view
        /// after the learned address is written.
        /// </summary>
        public override void RefreshViews(MainViewModel i_environment)
        {
            var sWindow = i_environment.FindOpenedWindowOfType(typeof(GUI.Controls.ControlsWindow));
            sWindow?.UpdateControls();

            var mw = i_environment.NewMainWindow;
            if (mw != null)
            {
                (mw.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }



        //members
        private int m_controlChangeIndex = -1;
        private int m_dmxAddress = -1;

    }
}
