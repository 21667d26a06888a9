/*
 * Removes one or more special commands from the ControlChangeContainer in a single edit. The
 * constructor stores the requested indexes sorted from highest to lowest, and Copy and Clone
 * duplicate that list. Execute removes each index in that order. Because the class has no
 * ExecuteCore override, Execute then refreshes the controls window and the active view's dock
 * widgets itself.
 */
using System.Collections.Generic;
using System.Linq;
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.DMXIns
{
    public sealed class RemoveDMXInSpecialCommand : IEditCommand
    {
        private int         _currentIndex   = -1;
        /// <summary>
        /// The command owns this list. The constructor copies the caller's indexes into it rather
        /// than keeping the caller's list, and Copy adds elements one by one, so a clone shares no
        /// list with its source.
        /// </summary>
        private List<int>   _indexesToRemove = new List<int> ();
        
        public RemoveDMXInSpecialCommand () : base () { }

        public RemoveDMXInSpecialCommand (int a_currentIndex, List<int> a_indexesToRemove) : base ()
        {
            _currentIndex   = a_currentIndex;
            // Removing the highest index first keeps the remaining indexes pointing at the
            // intended items. For input [1, 3], the order becomes 3, 1. Removing 1 first would
            // shift the item at 3 down to 2.
            List<int> sorted    = a_indexesToRemove.OrderByDescending (x => x).ToList ();
            foreach (int i in sorted)
                _indexesToRemove.Add (i);
        }

        public override string TypeName
        {
            get { return ("RemoveDMXInSpecialCommand"); }
        }
        
        
        public override ActionKind ActionType 
        {
            get { return (ActionKind.Edit); }
        }
        public override void Clear ()
        {
            _currentIndex   = -1;
            // Clear empties the existing list in place, and Copy depends on this before it appends
            // the source's indexes.
            _indexesToRemove.Clear ();
        }

        public override void Copy (IEditCommand a_source)
        {           
            Clear ();
            
            RemoveDMXInSpecialCommand src    = (RemoveDMXInSpecialCommand)a_source;
            
            _currentIndex   = src._currentIndex;  
            foreach (int i in src._indexesToRemove)
                _indexesToRemove.Add (i);
        }
        public override IEditCommand Clone ()
        {
            RemoveDMXInSpecialCommand cmd = new RemoveDMXInSpecialCommand ();            
            cmd.Copy ( this);
            return (cmd);
        }
        public override void Execute (ActionContext a_ws)
        {
            var wsc = a_ws.Workspace.WEControls;
            var controlSurf = wsc.FindControl (typeof (ControlChangeContainer)) as ControlChangeContainer;

            // With an empty list, the loop body never runs, so the container is not dereferenced,
            // but the views below are still refreshed.
            foreach (int i in _indexesToRemove)
                controlSurf!.RemoveSpecialCommandAt (i);
                       
            LSSWindow? win = a_ws.FindOpenedWindowByType (typeof (ControlsWindow));
            win?.UpdateControls ();

            MainView? mv = a_ws.NewMainWindow;
            var sw = mv?.OwnerWindow as ShellWindow;
            sw?.ActiveView?.RefreshAllDockWidgets ();
        }
    }
}
