/*
 * Replaces the bank set of the demo at a stored index. The command carries a DemoBanksViewModel.
 * Copy gives each copy its own clone of it, and Execute assigns the command's instance to the
 * demo's Banks. ExecuteCore changes no data and refreshes the controls window and the active
 * view's dock widgets.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Demos
{
    public sealed class ChangeDemoBanks : IEditCommand
    {
        private int     _demoIndex  = -1;
        /// <summary>
        /// null! leaves the field null after the parameterless constructor. Clear guards that case
        /// with ?., but the source passed to Copy must hold a non-null value, because Copy calls
        /// Clone on it.
        /// </summary>
        private DemoBanksViewModel  _banks      = null!;

        public ChangeDemoBanks () : base () { }

        public ChangeDemoBanks (int a_demoIndex, DemoBanksViewModel a_banks) : base ()
        {
            _demoIndex      = a_demoIndex;
            _banks          = a_banks;
        }

        public override string TypeName
        {
            get { return ("ChangeDemoBanks"); }
        }
        
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }

        public override void Clear ()
        {
            _demoIndex      = -1;
            // Clear resets the selection on the current view model instead of dropping the
            // reference.
            _banks?.ResetSelection ();
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            ChangeDemoBanks src    = (ChangeDemoBanks)a_source;
            
            _demoIndex     = src._demoIndex;  
            // The view model is cloned, so the copy and its source never share one view model.
            _banks         = src._banks.Clone ();
        }
        public override IEditCommand Clone ()
        {
            ChangeDemoBanks cmd = new ChangeDemoBanks ();            
            cmd.Copy ( this);
            return (cmd);
        }
        public override void Execute (ActionContext a_ws)
        {
            var wsc = a_ws.Workspace.WEControls;
            var demo    = wsc.DemoControl.Demos[_demoIndex];
            // This assigns the command's own instance, not a clone, so afterwards the demo and
            // this command refer to the same object.
            demo.Banks  = _banks;
        }
        
        public override void ExecuteCore (ActionContext a_ws)
        {
            LSS.GUI.LSSWindow? win = a_ws.FindOpenedWindowByType (typeof (LSS.GUI.Controls.ControlsWindow));
            if (win != null)
                win.UpdateControls ();

            MainView? mv = a_ws.NewMainWindow;
            var sw = mv?.OwnerWindow as ShellWindow;
            sw?.ActiveView?.RefreshAllDockWidgets ();
        }
    }
}
