/*
 * Selects special commands by index in both the last opened window's context and the new main
 * view's context. Execute first turns the stored indexes into ControlConditionItem objects from
 * the ControlChangeContainer. It then passes that one list to each context that exists, using
 * SelectOnly or Select according to _onlySelect, and refreshes each view it reached. Copy
 * duplicates the index list so that clones stay independent.
 */
using System.Collections.Generic;
using LSS.GUI;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.DMXIns
{
    public sealed class SelectDMXInSpecialCommand : IEditCommand
    {
        /// <summary>
        /// The parameterless constructor and Clear leave this false, while both constructors with
        /// arguments default it to true.
        /// </summary>
        private bool        _onlySelect     = false;
        private List<int>   _selSpecialCmdIndexes = new List<int> ();
        
        public SelectDMXInSpecialCommand () : base ()  { }

        /// <summary>
        /// Wraps a single index in the same list that the multi-index constructor fills.
        /// </summary>
        public SelectDMXInSpecialCommand (int a_specialCommandIndex, bool a_onlySelect = true)   
        {
            _onlySelect     = a_onlySelect;
            _selSpecialCmdIndexes.Add (a_specialCommandIndex);
        }
        
        public SelectDMXInSpecialCommand (List<int> a_specialCommandIndexes, bool a_onlySelect = true)
        {
            _onlySelect = a_onlySelect;
            foreach (int i in a_specialCommandIndexes)
                this._selSpecialCmdIndexes.Add (i);
        }       

        public override string TypeName
        {
            get { return ("SelectDMXInSpecialCommand"); }
        }
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }

        public override void Clear ()
        {
           _onlySelect  = false;
            _selSpecialCmdIndexes.Clear ();
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            SelectDMXInSpecialCommand src    = (SelectDMXInSpecialCommand)a_source;
            
            _onlySelect  = src._onlySelect;            
            foreach (int i in src._selSpecialCmdIndexes)
                _selSpecialCmdIndexes.Add (i);  
        }
        
        public override IEditCommand Clone ()
        {
            SelectDMXInSpecialCommand cmd = new SelectDMXInSpecialCommand ();            
            cmd.Copy ( this);
            return (cmd);
        }
        
        public override void Execute (ActionContext a_ws)
        {         
            var wsc = a_ws.WEControls;
            var controlSurf = wsc.FindControl (typeof (ControlChangeContainer)) as ControlChangeContainer;
            
            List<ControlConditionItem> selCmds    = new List<ControlConditionItem> ();
            // Without a container, selCmds stays empty, and that empty list is still passed to the
            // selection calls below.
            if (controlSurf != null)
            {
                foreach (int s in _selSpecialCmdIndexes)
                    selCmds.Add (controlSurf.SpecialCommands[s]);
            }
            if (a_ws.LastOpenedWindow != null)
            {
                LSS.GUI.WindowContext wc    = a_ws.LastOpenedWindow.WindowContext;
                // _onlySelect chooses SelectOnly; otherwise Select receives the same items.
                if (_onlySelect)
                    wc.SelectOnly (selCmds);
                else
                    wc.Select (selCmds);       
                a_ws.LastOpenedWindow.UpdateControls ();
            }
            // The null-forgiving operator only silences the compiler warning; the check below
            // still skips the block when no main view exists.
            MainView mv    = a_ws.NewMainWindow!; 
            if (mv != null)
            {   
                GUI.NewDesign.WindowContext2? wc    = mv.WindowContext;
                // A missing WindowContext only skips the selection. The dock widgets are still
                // refreshed afterwards.
                if (wc != null)
                {
                    if (_onlySelect)
                        wc.SelectOnly (selCmds);
                    else
                        wc.Select (selCmds);   
                }
                ShellWindow? sw = mv.OwnerWindow as ShellWindow;
                sw?.ActiveView?.RefreshAllDockWidgets ();
            }
        }       
    }
}
