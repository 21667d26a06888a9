/*
 * Removes the demo at a stored index from the workspace's demo list and describes the step by that
 * demo's name. GenerateDescription looks the demo up, so it needs the demo still to be present.
 * Execute removes the demo through DemoListControl.RemoveDemoAt and refreshes no views.
 */
namespace LSS.Commands.Controls.Demos
{
    public sealed class RemoveDemo : IEditCommand
    {
        /// <summary>
        /// -1 marks the unset state after the parameterless constructor and after Clear.
        /// </summary>
        private int _demoIndex  = -1;

        public RemoveDemo () : base () { }

        public RemoveDemo (int a_demoIndex) : base ()
        {
            _demoIndex  = a_demoIndex;
        }

        public override string TypeName
        {
            get { return ("RemoveDemo"); }
        }
        
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }
        
        public override string GenerateDescription (ActionContext a_lss)
        {
            // This must run while the demo still exists. After Execute, the same index names a
            // different demo or lies past the end of the list.
            DemoListControl demoCtrl    = a_lss.WEControls.DemoControl;

            DemoItem demo   = demoCtrl.Demos[_demoIndex];
            return ("Remove demo " + demo.Name);
        }

        public override void Clear ()
        {
            _demoIndex  = -1;
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            // The cast throws InvalidCastException if the source is a different command type.
            RemoveDemo src = (RemoveDemo)a_source;
            
            _demoIndex  = src._demoIndex;  
        }
        
        public override IEditCommand Clone ()
        {
            RemoveDemo cmd = new RemoveDemo ();            
            cmd.Copy ( this);
            return (cmd);
        }
        
        public override void Execute (ActionContext a_ws)
        {
            DemoListControl demoCtrl    = a_ws.WEControls.DemoControl;
            demoCtrl.RemoveDemoAt (_demoIndex);
        }
    }
}
