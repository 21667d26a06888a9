/*
 * Records a learned DMX input address for one control change and ends learning for it. Execute
 * writes the stored address into the control change at the stored index in the workspace's
 * ControlChangeContainer. It then tells the DMX process either to unlearn only that item or to
 * stop learning altogether. ExecuteCore changes no data and only refreshes the controls window and
 * the active view's dock widgets.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.DMXIns
{
    public sealed class LearnDMXInControlChange : IEditCommand
    {
        /// <summary>
        /// Both fields start at -1 and Clear sets them back to -1, which marks an unset command. A
        /// command made with the parameterless constructor gets real values only through Copy.
        /// </summary>
        private int _controlIndex   = -1;
        private int _dmxAddress     = -1;

        public LearnDMXInControlChange () : base () { }

        public LearnDMXInControlChange (int controlIndex, int dmxAddr) : base ()
        {
            _controlIndex   = controlIndex;
            _dmxAddress     = dmxAddr;
        }

        public override string TypeName
        {
            get { return ("LearnDMXInControlChange"); }
        }
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }
        
        public override void Clear ()
        {
            _controlIndex   = -1;
            _dmxAddress     = -1;
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            // The cast throws InvalidCastException when the source is any other command type.
            LearnDMXInControlChange src = (LearnDMXInControlChange)a_source;
            
            _controlIndex   = src._controlIndex;
            _dmxAddress     = src._dmxAddress;  
        }
        public override IEditCommand Clone ()
        {
            LearnDMXInControlChange cmd = new LearnDMXInControlChange ();            
            cmd.Copy ( this);
            return (cmd);
        }
        public override void Execute (ActionContext a_ws)
        {
            var wsc = a_ws.Workspace.WEControls;
            var controlSurf = wsc.FindControl (typeof (ControlChangeContainer)) as ControlChangeContainer;

            // A ControlChangeContainer must be registered in WEControls. Otherwise the as-cast
            // yields null and this dereference throws.
            ClearCommandAction cc   = controlSurf!.ControlChanges[_controlIndex];
            cc.DMXAddress       = _dmxAddress;

            var ctrlMachine = a_ws.AppController.ControlMachine.FindProcess (typeof (DmxProcess)) as DmxProcess;
            // When more than one control change is still learning, only this one leaves the
            // learning set; with one or none left, learning stops entirely. For example, a Count
            // of 3 calls UnlearnControlChange(cc), while a Count of 1 calls StopLearning.
            if ( 1 < ctrlMachine!.LearningControlChanges.Count)
                ctrlMachine.UnlearnControlChange (cc);
            else
                ctrlMachine.StopLearning ();
            
        }

        public override void ExecuteCore (ActionContext a_ws)
        {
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
