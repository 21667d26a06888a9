/*
 * Removes one or more special commands, by position, from the workspace's Art-Net controller, then
 * refreshes the controls window and the active shell view's dock widgets. The positions are sorted
 * highest first when the action is built, and Copy keeps that order. As a result, each removal
 * leaves the positions still waiting to be removed unchanged.
 */
using System.Collections.Generic;
using System.Linq;

using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Artnets
{
    public sealed class RemoveArtnetSpecialCommand : EditAction
    {
        private int index = -1;
        /// <summary>
        /// Holds the positions in descending order.
        /// </summary>
        private List<int> indices = new List<int>();

        public RemoveArtnetSpecialCommand()
        {

        }

        public RemoveArtnetSpecialCommand(int i_Index, List<int> i_Indices)
        {
            index = i_Index;

            //Sort descending to make sure we are removing starting with the
            //highest index
            List<int> sortedIndices = i_Indices.OrderByDescending(x => x).ToList();

            // For positions [1, 3] this adds 3 and then 1. Removing 1 first would shift the item
            // at 3 down to 2, and the wrong item would be removed.
            foreach (int index in sortedIndices)
                indices.Add(index);
        }

        public override string TypeName => "RemoveArtnetSpecialCommand";
        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            index = -1;
            // Empties the list in place; the list object itself is kept.
            indices.Clear();
        }

        public override void Copy(EditAction i_Source)
        {
            this.Clear();

            RemoveArtnetSpecialCommand cp = (RemoveArtnetSpecialCommand)i_Source;

            index = cp.index;

            // Copies the positions in their stored, already descending order.
            foreach (int index in cp.indices)
                indices.Add(index);
        }

        public override EditAction Clone()
        {
            RemoveArtnetSpecialCommand cloned = new RemoveArtnetSpecialCommand();

            cloned.Copy(this);

            return cloned;
        }

        public override void Execute(MainViewModel i_Workspace)
        {
            ArtNetController2 source = i_Workspace.Workspace.WEControls.FindControl(typeof(ArtNetController2)) as ArtNetController2;

            // A position listed twice is removed twice, which also takes out the item that moved
            // into it after the first removal.
            foreach (int index in indices)
                source.RemoveSpecialCommandAt(index);

            LSS.GUI.LSSWindow window = i_Workspace.FindOpenedWindowOfType(typeof(LSS.GUI.Controls.ControlsWindow));

            if (window != null)
                window.UpdateControls();

            MainView mainView = i_Workspace.NewMainWindow;

            if (mainView != null)
            {
                ShellWindow shell = mainView.OwnerWindow as ShellWindow;

                if (shell == null)
                    return;

                LSS.GUI.NewDesign.ShellView v = shell.ActiveView;

                if (v == null)
                    return;

                v.RefreshAllDockWidgets();
            }
        }

    }
}
