/*
 * Selects a demo by index, or clears the selection with -1, and can be saved and loaded. The
 * Bindings region exposes the index for data binding, raising change notifications through
 * ReactiveUI. It also lets generic code read the index with FindIndex and set it with TestOption,
 * both only for option type 0. Execute writes the index into the last opened window's context and
 * the new main view's context and refreshes each one. Save writes one DemoIndex element, and Load
 * reads it back.
 */
using FenbeRa.Xml;
using ReactiveUI;

namespace LSS.Commands.Controls.Demos
{
    public sealed class SelectDemo : IEditCommand
    {
        private int _demoIndex = -1;

        public SelectDemo () : base () { }

        public SelectDemo (int a_demoIndex) : base ()
        {
            _demoIndex  = a_demoIndex;
        }

        public override string TypeName
        {
            get { return ("SelectDemo"); }
        }

        public override string DisplayName
        {
            get { return ("Select demo"); }
        }
        
        public override ActionKind ActionType 
        {
            // The command reports itself as a selection, whereas every other command in these
            // files reports an edit.
            get { return (ActionKind.Select); }
        }

        #region Bindings

        public int DemoIndex
        {
            get { return (_demoIndex); }
            set
            {
                // Notifications fire only on an actual change. DemoIndexPlusOne is raised as well,
                // because its value comes from the same field.
                if (_demoIndex != value)
                {
                    _demoIndex = value;   
                    this.RaisePropertyChanged (nameof (DemoIndex)); 
                    this.RaisePropertyChanged (nameof (DemoIndexPlusOne)); 
                }
            }
        }
        
        public int DemoIndexPlusOne
        {
            // This is the one-based form: index 0 gives 1, and the unset value -1 gives 0.
            get { return (_demoIndex + 1); }
        }

        public override int FindIndex (int a_type)
        {
            // Only option type 0 is recognised; any other type returns -1.
            if (a_type != 0)
                return (-1);

            return (_demoIndex);
        }

        public override bool TestOption (int a_type, int a_value)
        {
            // Unknown types return false and leave the index unchanged. Type 0 sets the value
            // through DemoIndex, so bound views are notified, and it reports success without a
            // range check.
            if (a_type != 0)
                return (false);

            DemoIndex    = a_value;
                           
            return (true);
        }

        #endregion
        
        public override string GenerateDescription (ActionContext a_lss)
        {
            // -1 means no demo, so no lookup is needed. Any other value must index an existing
            // demo.
            if (_demoIndex == -1)
                return ("Unselect Demo");
            
            var wsc = a_lss.WEControls;
            var demoCtrl = wsc.DemoControl;            
            DemoItem demo   = demoCtrl.Demos[_demoIndex];
            return ("Select Demo for " + demo.Name);
        }

        public override void Clear ()
        {
            _demoIndex  = -1;
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            SelectDemo src = (SelectDemo)a_source;
            
            _demoIndex  = src._demoIndex;  
        }
        
        public override IEditCommand Clone ()
        {
            SelectDemo cmd = new SelectDemo ();            
            cmd.Copy ( this);
            return (cmd);
        }
        
        public override void Execute (ActionContext a_ws)
        {
            if (a_ws.LastOpenedWindow != null)
            {
                // Both the last opened window and the main view receive the same index, each only
                // when it exists.
                a_ws.LastOpenedWindow.WindowContext.SelDemoIndex    = _demoIndex;
                a_ws.LastOpenedWindow.UpdateControls ();
            }            
            GUI.NewDesign.MainWindow.MainView? mv   = a_ws.NewMainWindow;
            if (mv != null)
            {
                mv.WindowContext.SelDemoIndex   = _demoIndex;

                GUI.NewDesign.Shell.ShellWindow? sw = mv.OwnerWindow as GUI.NewDesign.Shell.ShellWindow;
                sw?.ActiveView?.RefreshAllDockWidgets ();               
            }
        }
        
        public override void Save (XmlSaveFile a_file, System.Xml.XmlElement a_node)
        {
            // The index is written as decimal text in a DemoIndex child element.
            a_file.XmlDoc.AppendElement (a_node, "DemoIndex" , _demoIndex.ToString ());  
        }

        public override bool Load(XmlLoadFile a_file, System.Xml.XmlNode a_node)
        {
            // Each child that XmlUtils.TryToLoadInt accepts as DemoIndex in the range 0 to
            // int.MaxValue counts once. Load succeeds only when exactly one child does, so both
            // zero and two such children return false.
            int count   = 0;
            foreach (System.Xml.XmlNode node in a_node.ChildNodes)
            {
                if (XmlUtils.TryToLoadInt (node, "DemoIndex", 0, int.MaxValue, ref _demoIndex))
                    ++count;                
            }
            return (count == 1);
        }
    }
}
