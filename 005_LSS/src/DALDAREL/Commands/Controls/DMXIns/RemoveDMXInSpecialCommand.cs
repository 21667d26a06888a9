/*
 * Removes a set of special commands from the workspace's DMX input device by index, then refreshes
 * the Controls window and the shell's docked widgets. The constructor sorts the indexes from
 * highest to lowest, Copy keeps that order, and Execute removes them in it. m_indexBank is stored
 * and copied, but Execute does not read it.
 */
using DALDAREL.Data.Controls;
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;
using System.Collections.Generic;
using System.Linq;

namespace DALDAREL.Commands.Controls.DMXIns
{
    public sealed class RemoveDMXInSpecialCommand : EditAction
    {
        public RemoveDMXInSpecialCommand() { }

        public RemoveDMXInSpecialCommand(
            int i_indexBank,
            List<int> i_specialCommandIndexes)
        {
            m_indexBank = i_indexBank;
            // Sorting in descending order keeps the indexes valid during removal. For input [1, 4,
            // 2] the order becomes [4, 2, 1]. Removing index 4 first leaves items 1 and 2 where
            // they were, and each later removal still hits the intended item.
            List<int> indexes = i_specialCommandIndexes
                .OrderByDescending(i => i).ToList();
            foreach (var index in indexes)
            {
                m_specialCommandIndexes.Add(index);
            }
        }

        public override string TypeName =>
            "RemoveDMXInSpecialCommand";

        public override ActionKind ActionType =>
            ActionKind.Edit;


        public override void Clear()
        {
            m_indexBank = -1;
            // Empties the list in place rather than replacing it, so the list object stays the
            // same.
            m_specialCommandIndexes.Clear();
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (RemoveDMXInSpecialCommand)i_src;

            m_indexBank = src.m_indexBank;
            // Copies the source's already sorted indexes one by one, so the clone has its own list
            // in the same order.
            foreach (var index in src.m_specialCommandIndexes)
            {
                m_specialCommandIndexes.Add(index);
            }
        }

        public override EditAction Clone()
        {
            var rv = new RemoveDMXInSpecialCommand();
            rv.Copy(this);
            return rv;
        }

        public override void Execute(MainViewModel i_environment)
        {
            var controls =
                 i_environment.Workspace.WEControls.FindControl(
                     typeof(DmxInputDevice)) as DmxInputDevice;

            // Each removal shifts only items above the removed index, which the descending order
            // has already handled; a duplicate index would remove a second item at that position.
            foreach (var index in m_specialCommandIndexes)
            {
                controls.RemoveSpecialCommandAt(index);
            }

            var sWindow = i_environment.FindOpenedWindowOfType(typeof(GUI.Controls.ControlsWindow));
            sWindow?.UpdateControls();

            var mw = i_environment.NewMainWindow;
            if (mw != null)
            {
                (mw.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }


        //members
        private int m_indexBank = -1;
        private List<int> m_specialCommandIndexes =
            new List<int>();

    }
}
