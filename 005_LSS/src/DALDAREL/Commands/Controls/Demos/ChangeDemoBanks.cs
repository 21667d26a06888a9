/*
 * Replaces the bank setup of one demo with a stored DemoBanksViewModel, picking the demo by its
 * index in DemoControl.Demos. Copy stores a Clone of the source's banks, while the constructor
 * keeps the object it is given. RefreshViews then updates the Controls window and the shell's dock
 * widgets.
 */
using DALDAREL.Data.Controls;
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;

namespace DALDAREL.Commands.Controls.Demos
{
    public sealed class ChangeDemoBanks : EditAction
    {
        public ChangeDemoBanks() { }

        public ChangeDemoBanks(
            int i_demoIndex,
            DemoBanksViewModel i_banks)
        {
            m_indexDemo = i_demoIndex;
            m_banks = i_banks;
        }

        public override string TypeName =>
            "ChangeDemoBanks";

        public override ActionKind ActionType =>
            ActionKind.Edit;


        public override void Clear()
        {
            m_indexDemo = -1;
            // Resets the held banks object in place when there is one; Copy then replaces the
            // field with a clone of the source's banks.
            m_banks?.ResetToDefaults();
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (ChangeDemoBanks)i_src;

            m_indexDemo = src.m_indexDemo;
            // src.m_banks must not be null here.
            m_banks = src.m_banks.Clone();
        }

        public override EditAction Clone()
        {
            var rv = new ChangeDemoBanks();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            var controls = i_environment.Workspace.WEControls;
            // m_indexDemo must be a valid index into Demos.
            var demo = controls.DemoControl.Demos[m_indexDemo];
            // Assigns the stored banks object itself, not a copy.
            demo.Banks = m_banks;
        }

        public override void RefreshViews(MainViewModel i_environment)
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
        private int m_indexDemo = -1;
        private DemoBanksViewModel m_banks;

    }
}
