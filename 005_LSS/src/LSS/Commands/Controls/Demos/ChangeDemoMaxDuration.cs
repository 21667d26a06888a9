/*
 * Sets the maximum duration of the demo at a stored index. Execute writes the long value into
 * DurationMax, and ExecuteCore only refreshes the controls window and the active view's dock
 * widgets. Copy resets the command with Clear before taking the source's index and duration, and
 * Clone uses Copy on a fresh instance.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Demos
{
    public sealed class ChangeDemoMaxDuration : IEditCommand
    {
        private int     _demoIndex  = -1;
        /// <summary>
        /// -1L marks an unset duration, both after the parameterless constructor and after Clear.
        /// </summary>
        private long    _duration   = -1L;

        public ChangeDemoMaxDuration () : base () { }

        public ChangeDemoMaxDuration (int a_demoIndex, long a_duration) : base ()
        {
            _demoIndex  = a_demoIndex;
            _duration   = a_duration;
        }

        public override string TypeName
        {
            get { return ("ChangeDemoMaxDuration"); }
        }
        
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }

        public override void Clear ()
        {
            _demoIndex  = -1;
            _duration   = -1L;
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            // The cast throws InvalidCastException if the source is a different command type.
            ChangeDemoMaxDuration src    = (ChangeDemoMaxDuration)a_source;
            
            _demoIndex  = src._demoIndex;  
            _duration   = src._duration;
        }
        public override IEditCommand Clone ()
        {
            ChangeDemoMaxDuration cmd = new ChangeDemoMaxDuration ();            
            cmd.Copy ( this);
            return (cmd);
        }
        public override void Execute (ActionContext a_ws)
        {
            var wsc = a_ws.Workspace.WEControls;
            var demo    = wsc.DemoControl.Demos[_demoIndex];
            // The value is written unchanged, and no comparison with the demo's DurationMin is
            // made here.
            demo.DurationMax    = _duration;
        }
        
        public override void ExecuteCore (ActionContext a_ws)
        {
            // Each refresh is skipped when its window or view is absent, so the command also works
            // with the controls window closed.
            LSS.GUI.LSSWindow? win = a_ws.FindOpenedWindowByType (typeof (LSS.GUI.Controls.ControlsWindow));
            if (win != null)
                win.UpdateControls ();

            MainView? mv = a_ws.NewMainWindow;
            var sw = mv?.OwnerWindow as ShellWindow;
            sw?.ActiveView?.RefreshAllDockWidgets ();
        }
    }
}
