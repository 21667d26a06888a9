/*
 * Finishes DMX learning for one special command of the workspace's DMX input device. It follows
 * the same steps as the control-change version, but indexes SpecialCommands and checks
 * LearningSpecialCommands. Execute stores the learned DMX address on the special command and then
 * stops or clears learning. RefreshViews updates the Controls window and the shell's dock widgets.
 */
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;

namespace DALDAREL.Commands.Controls.DMXIns
{
    public sealed class LearnDMXInSpecialCommand : EditAction
    {
        public LearnDMXInSpecialCommand() { }

        public LearnDMXInSpecialCommand(
            int i_specialCommandIndex,
            int i_dmxAddress)
        {
            m_specialCommandIndex = i_specialCommandIndex;
            m_dmxAddress = i_dmxAddress;
        }

        public override string TypeName =>
            "LearnDMXInSpecialCommand";

        public override ActionKind ActionType =>
            ActionKind.Edit;

        public override void Clear()
        {
            // -1 marks both fields as unset after Clear.
            m_specialCommandIndex = -1;
            m_dmxAddress = -1;
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (LearnDMXInSpecialCommand)i_src;

            m_specialCommandIndex = src.m_specialCommandIndex;
            m_dmxAddress = src.m_dmxAddress;
        }

        public override EditAction Clone()
        {
            var rv = new LearnDMXInSpecialCommand();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            var controls =
                 i_environment.Workspace.WEControls.FindControl(
                     typeof(DmxInputDevice)) as DmxInputDevice;

            // Needs a valid index into SpecialCommands; -1 from Clear would fail here.
            var specialCommand = controls.SpecialCommands[m_specialCommandIndex];
            specialCommand.DMXAddress = m_dmxAddress;

            var commandRunner = i_environment.AppController.ControlMachine[typeof(DmxLearnController)] as DmxLearnController;

            // Only the special-command learning list is counted. If more than one special command
            // is learning, only this one is stopped, so the rest keep learning; otherwise all
            // learning is cleared.
            if (commandRunner.LearningSpecialCommands.Count > 1)
            {
                commandRunner.StopLearning(specialCommand);
            }
            else
            {
                commandRunner.ClearLearning();
            }
        }

        /// <summary>
        /// Refreshes the open Controls window and the shell's active view after Execute.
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
        private int m_specialCommandIndex = -1;
        private int m_dmxAddress = -1;
    }
}
