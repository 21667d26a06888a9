/*
 * Removes one bank from every demo and can undo it. Execute first records each demo's bank
 * indexes, in demo order, and then calls RemoveBankAndReindex on that demo. InvExecute writes the
 * recorded lists back by position and drops the record. InvExecute therefore needs Execute to have
 * run first. ExecuteCore refreshes the Controls window and the shell's dock widgets.
 */
using LSS.Data.Controls;
using LSS.GUI;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LSS.Commands.Controls.Demos
{
    public sealed class RemoveBankFromDemos : EditAction
    {
        public RemoveBankFromDemos() { }

        public RemoveBankFromDemos(
            int i_indexBank)
        {
            m_indexBank = i_indexBank;
        }

        public override string TypeName =>
            "RemoveBankFromDemos";

        public override ActionKind ActionType =>
            ActionKind.Edit;


        public override void Clear()
        {
            m_indexBank = -1;
            // Dropping the snapshot means InvExecute cannot run until Execute has recorded a new
            // one.
            m_indexPrevs = null;
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (RemoveBankFromDemos)i_src;

            m_indexBank = src.m_indexBank;
            // The clone refers to the same snapshot list object as the source rather than to a
            // copy of it.
            m_indexPrevs = src.m_indexPrevs;
        }

        public override EditAction Clone()
        {
            var rv = new RemoveBankFromDemos();
            rv.Copy(this);
            return rv;
        }

        public override void Execute(MainViewModel i_environment)
        {
            var controls = i_environment.WEControls;
            var demoControl = controls.DemoControl;

            // A new snapshot is taken on every Execute, and ToList gives each demo its own list of
            // the indexes as they were before removal.
            m_indexPrevs = new List<List<int>>();
            foreach (var demo in demoControl.Demos)
            {
                m_indexPrevs.Add(demo.Banks.BankIndexes.ToList());
                // Removal comes after the snapshot so the recorded list still contains the removed
                // bank.
                demo.Banks.RemoveBankAndReindex(m_indexBank);
            }
        }

        public override void InvExecute(MainViewModel i_environment)
        {
            var controls = i_environment.WEControls;
            var demoControl = controls.DemoControl;

            var count = 0;
            foreach (var demo in demoControl.Demos)
            {
                // Restores by position only. With three recorded lists and four demos, the fourth
                // demo keeps its current banks.
                if (count < m_indexPrevs.Count)
                {
                    demo.Banks.SetBankIndexes(m_indexPrevs[count]);
                }
                count++;
            }
            // The snapshot is used once and is not kept after undo.
            m_indexPrevs = null;
        }

        public override void ExecuteCore(MainViewModel i_environment)
        {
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
        private List<List<int>> m_indexPrevs = null;

    }
}
