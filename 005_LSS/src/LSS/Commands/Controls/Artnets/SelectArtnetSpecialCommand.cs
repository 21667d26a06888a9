/*
 * Changes which special commands of the workspace's Art-Net controller are selected, without
 * touching the commands themselves. Execute turns the stored positions into command objects once,
 * then applies the same selection to up to three window contexts: the last opened window, the new
 * main window, and the active view of the new shell window. With deselectOthers set, SelectOnly
 * replaces the current selection; otherwise Select is used.
 */
using System.Collections.Generic;
using System.Linq;

using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class SelectArtnetSpecialCommand : EditAction
    {
        /// <summary>
        /// False after the parameterless constructor or Clear, but true by default in the other two
        /// constructors.
        /// </summary>
        private bool deselectOthers;
        private List<int> indices = new List<int>();

        public SelectArtnetSpecialCommand()
        {

        }

        public SelectArtnetSpecialCommand(int i_Index, bool i_DeselectOthers = true)
        {
            deselectOthers = i_DeselectOthers;
            indices.Add(i_Index);
        }
        /// <summary>
        /// Positions are kept in the given order, unsorted and with any duplicates.
        /// </summary>
        public SelectArtnetSpecialCommand(List<int> i_Indices, bool i_DeselectOthers = true)
        {
            deselectOthers = i_DeselectOthers;

            foreach (int index in i_Indices)
                indices.Add(index);
        }
        public override string TypeName => "SelectArtnetSpecialCommand";

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            deselectOthers = false;
            indices.Clear();
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            SelectArtnetSpecialCommand cp = (SelectArtnetSpecialCommand)i_Source;

            deselectOthers = cp.deselectOthers;

            foreach (int index in cp.indices)
                indices.Add(index);
        }

        public override EditAction Clone()
        {
            SelectArtnetSpecialCommand cloned = new SelectArtnetSpecialCommand();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            ArtNetController2 source = i_Workspace.WEControls.FindControl(typeof(ArtNetController2)) as ArtNetController2;
            List<ControlConditionAction> specialCommands = new List<ControlConditionAction>();

            // When no Art-Net controller is found the list stays empty, and the empty list is
            // still passed to every context below.
            if (source != null)
            {
                foreach (int index in indices)
                    specialCommands.Add(source.SpecialCommands[index]);
            }

            if (i_Workspace.LastOpenedWindow != null)
            {
                LSS.GUI.WindowContext ctx = i_Workspace.LastOpenedWindow.WindowContext;

                if (deselectOthers)
                    ctx.SelectOnly(specialCommands);
                else
                    ctx.Select(specialCommands);

                // Only this window's controls are refreshed here, not a controls window looked up
                // by type as in the other actions.
                i_Workspace.LastOpenedWindow.UpdateControls();
            }

            MainView mainView = i_Workspace.NewMainWindow;

            if (mainView != null)
            {
                LSS.GUI.NewDesign.WindowContext2 ctx2 = mainView.WindowContext;

                if (deselectOthers)
                    ctx2.SelectOnly(specialCommands);
                else
                    ctx2.Select(specialCommands);

                ShellWindow shell = mainView.OwnerWindow as ShellWindow;

                // Either link may be null, and then the refresh is skipped.
                shell?.ActiveView?.RefreshAllDockWidgets();

            }

            ShellWindow newShellWindow = i_Workspace.NewShellWindow;

            // The new shell's active view gets the same selection, but this method does not
            // refresh its dock widgets.
            LSS.GUI.NewDesign.ShellView activeView = newShellWindow?.ActiveView;

            if (activeView != null)
            {
                LSS.GUI.NewDesign.WindowContext2 ctx2 = activeView.WindowContext;

                if (deselectOthers)
                    ctx2.SelectOnly(specialCommands);
                else
                    ctx2.Select(specialCommands);
            }
        }
    }
}
