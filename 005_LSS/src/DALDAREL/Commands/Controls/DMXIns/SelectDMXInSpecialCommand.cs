/*
 * Selects special commands of the DMX input device in up to three places: the last opened window,
 * the new main window and the active view of the new shell window. The indexes are turned into
 * ControlConditionItem objects once, and the same list is passed to each window context.
 * m_selectOnly picks whether the list replaces the current selection (SelectOnly) or is passed to
 * Select.
 */
using DALDAREL.CommandMachine;
using DALDAREL.Data.Controls;
using DALDAREL.GUI.NewDesign.Shell;
using System.Collections.Generic;
using System.Linq;

namespace DALDAREL.Commands.Controls.DMXIns
{
    public sealed class SelectDMXInSpecialCommand : EditAction
    {
        public SelectDMXInSpecialCommand() { }

        /// <summary>
        /// Wraps a single index; by default the selection replaces the existing one.
        /// </summary>
        public SelectDMXInSpecialCommand(int i_specialCommandIndex, bool i_selectOnly = true)
        {
            m_selectOnly = i_selectOnly;

            m_specialCommandIndexes.Add(i_specialCommandIndex);
        }

        /// <summary>
        /// Copies the given indexes in their given order; duplicates are kept.
        /// </summary>
        public SelectDMXInSpecialCommand(List<int> i_specialCommandIndexes, bool i_selectOnly = true)
        {
            m_selectOnly = i_selectOnly;

            foreach (var index in i_specialCommandIndexes)
            {
                m_specialCommandIndexes.Add(index);
            }
        }

        public override string TypeName =>
            "SelectDMXInSpecialCommand";

        public override ActionKind ActionType =>
            ActionKind.Edit;

        public override void Clear()
        {
            // Clear sets m_selectOnly to false, while both constructors default it to true.
            m_selectOnly = false;
            m_specialCommandIndexes.Clear();
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (SelectDMXInSpecialCommand)i_src;

            m_selectOnly = src.m_selectOnly;
            foreach (var index in src.m_specialCommandIndexes)
            {
                m_specialCommandIndexes.Add(index);
            }
        }

        public override EditAction Clone()
        {
            var rv = new SelectDMXInSpecialCommand();
            rv.Copy(this);
            return rv;
        }

        public override void Execute(MainViewModel i_environment)
        {
            // The device is looked up through i_environment.WEControls, not through Workspace.
            var controls = 
                i_environment.WEControls.FindControl(
                    typeof(DmxInputDevice)) as DmxInputDevice;

            List<ControlConditionItem> specialCommands = new
                List<ControlConditionItem>();

            // If no DmxInputDevice is found, specialCommands stays empty and that empty list is
            // still passed to every window context below.
            if (controls != null)
            { 
                foreach (var index in m_specialCommandIndexes)
                {
                    // Each index must be valid for SpecialCommands.
                    specialCommands.Add(controls.SpecialCommands[index]);
                }
            }

            // The last opened window gets the selection and then refreshes its controls.
            var w = i_environment.LastOpenedWindow;

            if (w != null)
            {
                var wc = w.WindowContext;

                if (m_selectOnly)
                {
                    wc.SelectOnly(specialCommands);
                }
                else
                { 
                    wc.Select(specialCommands);
                }

                w.UpdateControls();
            }


            // The new main window's context gets the same selection, and the shell's dock widgets
            // are refreshed.
            var mw = i_environment.NewMainWindow;
            if (mw != null)
            { 
                var wc = mw.WindowContext;

                if (m_selectOnly)
                {
                    wc.SelectOnly(specialCommands);
                }
                else
                {
                    wc.Select(specialCommands);
                }

                (mw.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }

            // The shell window's active view is handled last; its context is updated but no
            // refresh is called here.
            var sw = i_environment.NewShellWindow?.ActiveView;

            if (sw != null)
            {
                var wc = sw.WindowContext;

                if (m_selectOnly)
                {
                    wc.SelectOnly(specialCommands);
                }
                else
                {
                    wc.Select(specialCommands);
                }
            }

        }


        //members
        private bool m_selectOnly = false;
        private List<int> m_specialCommandIndexes =
            new List<int>();

    }
}
