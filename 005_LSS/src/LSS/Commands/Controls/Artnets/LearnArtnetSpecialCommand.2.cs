/*
 * Completes learning for one Art-Net special command. Execute writes the learned DMX address into
 * the entry at the stored index and drops that entry from the ArtnetLearner's pending special
 * commands. The learner is fetched from the application's control machine. The controls window and
 * the shell's dock widgets are refreshed separately in ExecuteCore.
 */
using System.Runtime.CompilerServices;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class LearnArtnetSpecialCommand : IEditCommand
    {
        /// <summary>
        /// Position in the control's SpecialCommands; it must name an existing entry when Execute
        /// runs, and the default -1 does not.
        /// </summary>
        int index = -1;
        /// <summary>
        /// DMX address to store on that entry; -1 until set.
        /// </summary>
        int dmxAddress = -1;

        public LearnArtnetSpecialCommand() { }
        public LearnArtnetSpecialCommand(int index, int dmxAddress)
        {
            this.index = index;
            this.dmxAddress = dmxAddress;
        }
        public override string TypeName
        {
            get { return "LearnArtnetSpecialCommand"; }
        }
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        public override void Clear()
        {
            index = -1;
            dmxAddress = -1;
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            LearnArtnetSpecialCommand c = (LearnArtnetSpecialCommand)command;
            this.index = c.index;
            this.dmxAddress = c.dmxAddress;
        }

        public override IEditCommand Clone()
        {
            LearnArtnetSpecialCommand c = new LearnArtnetSpecialCommand();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            var artnetControl = wecs.FindControl(typeof(ArtnetControl)) as ArtnetControl;
            // The index is used without a range check, so it must be valid here.
            var specialCommand = artnetControl.SpecialCommands[index];
            specialCommand.DMXAddress = dmxAddress;
            var isrMachine = context.AppController.ControlMachine.GetAC(typeof(ArtnetLearner)) as ArtnetLearner;
            // With more than one pending entry only this one is unlearned; with one or zero,
            // learning is cleared entirely. For example, a count of 2 unlearns this entry and a
            // count of 1 calls ClearLearning.
            if (isrMachine.LearningSpecialCommands.Count > 1)
            {
                isrMachine.UnlearnSpecialCommand(specialCommand);
            }
            else
            {
                isrMachine.ClearLearning();
            }
        }
        /// <summary>
        /// UI refresh only; the special command's edit happens in Execute.
        /// </summary>
        public override void ExecuteCore(ActionContext context)
        {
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
