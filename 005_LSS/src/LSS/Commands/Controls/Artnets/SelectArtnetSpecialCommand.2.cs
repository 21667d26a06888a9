/*
 * Selects Art-Net special commands by position in both the last opened window and the new main
 * window. Execute first resolves the positions to SpecialCommand objects from the context's
 * Art-Net control. Each window context then receives that list, through SelectOnly when selectOnly
 * is set and through Select otherwise. The last opened window's controls are updated, and after
 * the main window context the shell's active dock widgets are refreshed.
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
    public sealed class SelectArtnetSpecialCommand : IEditCommand
    {
        /// <summary>
        /// Chooses SelectOnly over Select; the constructors default it to true, while Clear sets it
        /// to false.
        /// </summary>
        bool selectOnly;
        /// <summary>
        /// Positions into the control's SpecialCommands, in the order given.
        /// </summary>
        List<int> specialCommandIndexes = new List<int>();

        public SelectArtnetSpecialCommand() { }
        public SelectArtnetSpecialCommand(int specialCommandIndex, bool selectOnly = true)
        { 
            this.selectOnly = selectOnly; 
            // A single position is kept as a one-element list so Execute handles both constructors
            // the same way.
            this.specialCommandIndexes.Add(specialCommandIndex);
        }
        public SelectArtnetSpecialCommand(List<int> specialCommandIndexes, bool selectOnly = true)
        {
            this.selectOnly = selectOnly;
            foreach (var i in specialCommandIndexes)
            {
                // The caller's list is copied, so changes to it after construction do not affect
                // this command.
                this.specialCommandIndexes.Add(i);
            }
        }

        public override string TypeName
        {
            get { return "SelectArtnetSpecialCommand"; }
        }
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        public override void Clear()
        {
            selectOnly = false;
            specialCommandIndexes.Clear();
        }

        public override void Copy(IEditCommand command)
        {
            Clear();
            SelectArtnetSpecialCommand c = (SelectArtnetSpecialCommand)command;
            this.selectOnly = c.selectOnly;
            foreach (var s in c.specialCommandIndexes)
            {
                this.specialCommandIndexes.Add(s);
            }
        }

        public override IEditCommand Clone()
        {
            SelectArtnetSpecialCommand c = new SelectArtnetSpecialCommand();
            c.Copy(this);
            return c;
        }

        public override void Execute(ActionContext context)
        {
            var wecs = context.WEControls;
            var artnetControl = wecs.FindControl(typeof(ArtnetControl)) as ArtnetControl;
            var specialCommands = new List<SpecialCommand>();
            // Without an Art-Net control the list stays empty, and both windows still receive the
            // empty list.
            if (artnetControl != null)
            {
                foreach (var specialCommandIndex in specialCommandIndexes)
                {
                    // Each position is used without a range check.
                    specialCommands.Add(artnetControl.SpecialCommands[specialCommandIndex]);
                }
            }

            if (context.LastOpenedWindow != null)
            {
                var windowContext = context.LastOpenedWindow.WindowContext;
                if (selectOnly)
                {
                    // The last opened window is handled independently of the main window, and
                    // either may be absent.
                    windowContext.SelectOnly(specialCommands);
                }
                else
                {
                    windowContext.Select(specialCommands);
                }
                context.LastOpenedWindow.UpdateControls();
            }
            var mainView = context.NewMainWindow;
            if (mainView != null)
            {
                // The main window has its own WindowContext, so the same choice of SelectOnly or
                // Select is applied again here.
                var wc2 = mainView.WindowContext;
                if (selectOnly)
                {
                    wc2.SelectOnly(specialCommands);
                }
                else
                {
                    wc2.Select(specialCommands);
                }
                // The selection is already applied; a non-ShellWindow owner or missing active view
                // only skips the refresh.
                var wdHandler = mainView.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
                if (wdHandler == null) return;
                var shellView = wdHandler.ActiveView;
                if (shellView == null) return;
                shellView.RefreshAllDockWidgets();
            }
        }
    }
}
