/*
 * Removes a set of special commands from the Art-Net control by position, then refreshes the open
 * controls window and the shell's active dock widgets. The constructor stores the positions sorted
 * from highest to lowest. Copy keeps that order, and Execute removes them in it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class RemoveArtnetSpecialCommand : IEditCommand
    {
        /// <summary>
        /// Stored by the constructor and copied by Copy; Execute does not read it.
        /// </summary>
        int index = -1;
        /// <summary>
        /// Held in descending order; it is empty for a command built with the parameterless
        /// constructor, and then Execute removes nothing.
        /// </summary>
        List<int> specialCommandIndexes = new List<int>();

        public RemoveArtnetSpecialCommand() { }
        public RemoveArtnetSpecialCommand(int index, List<int> specialCommandIndexes)
        {
            this.index = index;
            // Sorting descending means, for input [1, 4, 2], removal runs 4, 2, 1. If a removal
            // shifts later entries down, positions not yet removed still point at their original
            // entries.
            var indexes = specialCommandIndexes.OrderByDescending(x => x).ToList();
            foreach (var i in indexes)
            {
                this.specialCommandIndexes.Add(i);
            }
        }
        public override string TypeName
        {
            get { return "RemoveArtnetSpecialCommand"; }
        }
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        public override void Clear()
        {
            index = -1;
            this.specialCommandIndexes.Clear();
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            RemoveArtnetSpecialCommand c = (RemoveArtnetSpecialCommand)command;
            this.index = c.index;
            // Elements are appended in the source's order, so the clone keeps the descending
            // order.
            foreach (var s in c.specialCommandIndexes)
            {
                this.specialCommandIndexes.Add(s);
            }
        }

        public override IEditCommand Clone()
        {
            RemoveArtnetSpecialCommand c = new RemoveArtnetSpecialCommand();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.Workspace.WEControls;
            var artnetControl = wecs.FindControl(typeof(ArtnetControl)) as ArtnetControl;
            foreach (var specialCommandIndex in specialCommandIndexes)
            {
                // Each index is passed straight to the control; nothing here checks its range.
                artnetControl.RemoveSpecialCommand(specialCommandIndex);
            }
            var window = context.FindOpenedWindowByType(typeof(LSS.GUI.Controls.ControlsWindow));
            if (window != null)
            {
                window.UpdateControls();
            }
            var mainView = context.NewMainWindow;
            if (mainView != null)
            {
                // Refreshing stops quietly if the owner is not a ShellWindow or has no active
                // view.
                var wdHandler = mainView.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
                if (wdHandler == null) return;
                var shellView = wdHandler.ActiveView;
                if (shellView == null) return;
                shellView.RefreshAllDockWidgets();
            }
        }

    }
}
