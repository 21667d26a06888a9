/*
 * Adds a new demo, named by the stored string, to the workspace's demo list. Execute builds a
 * DemoItem from _fixtureName and hands it to DemoListControl.AddDemo, and it refreshes no views.
 */
namespace LSS.Commands.Controls.Demos
{
    public sealed class AddDemo : IEditCommand
    {
        private string _fixtureName = "";

        public AddDemo() { }

        public AddDemo(string name)
        {
            _fixtureName = name;
        }

        public override string TypeName
        {
            get { return ("AddDemo"); }
        }
        
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }
        
        public override string GenerateDescription (ActionContext a_lss)
        {
            // Uses only the stored name, so the description does not depend on the demo list.
            return ("Add Demo " + _fixtureName);
        }

        public override void Clear ()
        {
            _fixtureName = "";
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            // The cast throws InvalidCastException for any other command type.
            AddDemo src = (AddDemo)a_source;
            
            _fixtureName = src._fixtureName;  
        }
        
        public override IEditCommand Clone ()
        {
            AddDemo cmd = new AddDemo ();            
            cmd.Copy ( this);
            return (cmd);
        }
        
        public override void Execute (ActionContext a_ws)
        {
            DemoListControl demoCtrl    = a_ws.WEControls.DemoControl;

            // Each run creates a fresh DemoItem, so executing the command twice adds two demos
            // with the same name.
            demoCtrl.AddDemo (new DemoItem (_fixtureName));                
        }
    }
}
