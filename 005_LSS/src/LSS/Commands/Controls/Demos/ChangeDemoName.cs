/*
 * Renames the demo at a stored index. Execute writes _name into that demo's Name, and ExecuteCore
 * changes no data and only refreshes the controls window and the active view's dock widgets. Copy
 * clears the command first and then takes both fields from the source, and Clone applies Copy to a
 * new instance.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Demos
{
    public sealed class ChangeDemoName : IEditCommand
    {
        private int     _demoIndex  = -1;
        /// <summary>
        /// An empty string and an index of -1 are the unset state after the parameterless
        /// constructor and after Clear.
        /// </summary>
        private string  _name       = "";

        public ChangeDemoName() { }

        public ChangeDemoName(int demoIndex, string name)
        {
            _demoIndex = demoIndex;
            _name = name;
        }

        public override string TypeName
        {
            get { return ("ChangeDemoName"); }
        }
        
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }

        public override void Clear ()
        {
            _demoIndex  = -1;
            _name       = "";
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            // The cast throws InvalidCastException if the source is any other command type.
            ChangeDemoName src    = (ChangeDemoName)a_source;
            
            _demoIndex  = src._demoIndex;  
            _name       = src._name;
        }
        
        public override IEditCommand Clone ()
        {
            ChangeDemoName cmd = new ChangeDemoName ();            
            cmd.Copy ( this);
            return (cmd);
        }
        
        public override void Execute (ActionContext a_ws)
        {
            var wsc = a_ws.Workspace.WEControls;
            var demo    = wsc.DemoControl.Demos[_demoIndex];
            // _demoIndex must name an existing demo. The name is assigned as given, with no check
            // for duplicates among the other demos.
            demo.Name   = _name;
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
