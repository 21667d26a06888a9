/*
 * Adds a bank index to, or removes it from, the bank set of the demo at a stored index. Execute
 * uses the _use flag to pick AddBankIndex or RemoveBankIndex on that demo's Banks. ExecuteCore
 * refreshes the controls window and the active view's dock widgets without changing data. Copy and
 * Clone carry all three fields.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Demos
{
    public sealed class UseDemoBank : IEditCommand
    {
        private int     _demoIndex  = -1;
        private int     _demoBank   = -1;
        /// <summary>
        /// true adds the bank and false removes it; false is also the value after the parameterless
        /// constructor and Clear.
        /// </summary>
        private bool    _use        = false;
        
        public UseDemoBank () : base () { }

        public UseDemoBank (int a_demoIndex, int a_demoBank, bool a_use) : base ()
        {
            _demoIndex      = a_demoIndex;
            _demoBank       = a_demoBank;
            _use            = a_use;
        }

        public override string TypeName
        {
            get { return ("UseDemoBank"); }
        }
        
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }

        public override void Clear ()
        {
            _demoIndex  = -1;
            _demoBank   = -1;
            _use        = false;
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            // The cast throws InvalidCastException if the source is a different command type.
            UseDemoBank src    = (UseDemoBank)a_source;
            
            _demoIndex  = src._demoIndex;
            _demoBank   = src._demoBank;  
            _use        = src._use;
        }
        public override IEditCommand Clone ()
        {
            UseDemoBank cmd = new UseDemoBank ();            
            cmd.Copy ( this);
            return (cmd);
        }
        public override void Execute (ActionContext a_ws)
        {
            var wsc = a_ws.WEControls;
            var demoCtrl    = wsc.DemoControl;
            // _demoIndex must name an existing demo, while _demoBank is passed to the bank set
            // without a check here.
            DemoItem demo       = demoCtrl.Demos[_demoIndex];            
            
            // For example, UseDemoBank(0, 2, true) adds bank index 2 to the first demo's banks,
            // and UseDemoBank(0, 2, false) removes it.
            if (_use)
                demo.Banks.AddBankIndex (_demoBank);
            else
                demo.Banks.RemoveBankIndex (_demoBank);
        }

        public override void ExecuteCore (ActionContext a_ws)
        {
            // Each refresh step is skipped when its window, shell or active view is absent.
            LSS.GUI.LSSWindow? win = a_ws.FindOpenedWindowByType (typeof (LSS.GUI.Controls.ControlsWindow));
            if (win != null)
                win.UpdateControls ();

            MainView? mv = a_ws.NewMainWindow;
            var sw = mv?.OwnerWindow as ShellWindow;
            sw?.ActiveView?.RefreshAllDockWidgets ();
        }
    }
}
