/*
 * Stores a learned DMX input address on one special command and then ends learning for it. This
 * follows the same pattern as the control-change version, but it reads SpecialCommands and the DMX
 * process's LearningSpecialCommands list. Execute changes the data and picks the learning step.
 * ExecuteCore only refreshes the controls window and the dock widgets of the active view.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.DMXIns
{
    public sealed class LearnDMXInSpecialCommand : IEditCommand
    {
        /// <summary>
        /// A value of -1 in either field means unset; both the parameterless constructor and Clear
        /// leave the fields in that state.
        /// </summary>
        private int _specialCommandIndex    = -1;
        private int _dmxAddress             = -1;

        public LearnDMXInSpecialCommand () : base () { }

        public LearnDMXInSpecialCommand (int specialCommandIndex, int dmxAddr) : base ()
        {
            _specialCommandIndex    = specialCommandIndex;
            _dmxAddress             = dmxAddr;
        }

        public override string TypeName
        {
            get { return ("LearnDMXInSpecialCommand"); }
        }
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }
        
        public override void Clear ()
        {
            _specialCommandIndex    = -1;
            _dmxAddress             = -1;
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            // Throws InvalidCastException if the source is another command type. Clear runs first,
            // so no old values survive even in the fields that are overwritten next.
            LearnDMXInSpecialCommand src    = (LearnDMXInSpecialCommand)a_source;
            
            _specialCommandIndex    = src._specialCommandIndex;
            _dmxAddress             = src._dmxAddress;  
        }
        public override IEditCommand Clone ()
        {
            LearnDMXInSpecialCommand cmd = new LearnDMXInSpecialCommand ();            
            cmd.Copy ( this);
            return (cmd);
        }
        public override void Execute (ActionContext a_ws)
        {         
            var wsc = a_ws.Workspace.WEControls;
            var controlSurf = wsc.FindControl (typeof (ControlChangeContainer)) as ControlChangeContainer;

            // This needs a ControlChangeContainer in WEControls and a valid _specialCommandIndex.
            // A failed as-cast gives null, and the null-forgiving operator does not stop the
            // resulting dereference from throwing.
            ControlConditionItem cc  = controlSurf!.SpecialCommands[_specialCommandIndex];
            cc.DMXAddress       = _dmxAddress;

            var ctrlMachine = a_ws.AppController.ControlMachine.FindProcess (typeof (DmxProcess)) as DmxProcess;
            // If two or more special commands are still learning, only cc is removed from
            // learning. If one or none remain, the whole learning mode stops. For example, a Count
            // of 2 unlearns cc, and a Count of 1 calls StopLearning.
            if ( 1 < ctrlMachine!.LearningSpecialCommands.Count)
                ctrlMachine.UnlearnSpecialCommand (cc);
            else
                ctrlMachine.StopLearning ();
            
        }
        
        public override void ExecuteCore (ActionContext a_ws)
        {
            // The controls window may not be open. The null checks here and on the main view,
            // shell and active view skip each refresh that has no target.
            LSS.GUI.LSSWindow? win =
                a_ws.FindOpenedWindowByType (typeof (LSS.GUI.Controls.ControlsWindow));
            
            if (win != null)
                win.UpdateControls ();
            
            MainView? mv = a_ws.NewMainWindow;
            var sw = mv?.OwnerWindow as ShellWindow;
            sw?.ActiveView?.RefreshAllDockWidgets ();
        }
    }
}
