/*
 * Sets the count-of-ignored value on the demo at a stored index. Execute writes _count into that
 * demo's CountOfIgnored, and ExecuteCore only refreshes the controls window and the active view's
 * dock widgets. Clone builds an empty command and fills it through Copy, which first resets both
 * fields with Clear.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Demos
{
    public sealed class ChangeDemoCountOfIgnored : IEditCommand
    {
        /// <summary>
        /// A value of -1 in both fields means unset; the parameterless constructor and Clear leave
        /// them that way.
        /// </summary>
        private int _demoIndex  = -1;
        private int _count      = -1;

        public ChangeDemoCountOfIgnored () : base () { }

        public ChangeDemoCountOfIgnored (int a_demoIndex, int a_count) : base ()
        {
            _demoIndex  = a_demoIndex;
            _count      = a_count;
        }

        public override string TypeName
        {
            get { return ("ChangeDemoCountOfIgnored"); }
        }
        
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }

        public override void Clear ()
        {
            _demoIndex  = -1;
            _count      = -1;
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            // The cast throws InvalidCastException if the source is a different command type.
            ChangeDemoCountOfIgnored src    = (ChangeDemoCountOfIgnored)a_source;
            
            _demoIndex  = src._demoIndex;  
            _count      = src._count;
        }
        public override IEditCommand Clone ()
        {
            ChangeDemoCountOfIgnored cmd = new ChangeDemoCountOfIgnored ();            
            cmd.Copy ( this);
            return (cmd);
        }
        public override void Execute (ActionContext a_ws)
        {
            var wsc = a_ws.Workspace.WEControls;
            // _demoIndex must name an existing demo when Execute runs. The count is written as
            // given, with no range check here.
            var demo    = wsc.DemoControl.Demos[_demoIndex];
            demo.CountOfIgnored = _count;
        }

        public override void ExecuteCore (ActionContext a_ws)
        {
            // Each refresh step tolerates a closed controls window or a missing main view, shell
            // or active view.
            LSS.GUI.LSSWindow? win = a_ws.FindOpenedWindowByType (typeof (LSS.GUI.Controls.ControlsWindow));
            if (win != null)
                win.UpdateControls ();

            MainView? mv = a_ws.NewMainWindow;
            var sw = mv?.OwnerWindow as ShellWindow;
            sw?.ActiveView?.RefreshAllDockWidgets ();
        }
    }
}
