/*
 * Sets how many items a single demo ignores (its CountOfIgnored), picking the demo by its index in
 * the demo control's list. Both ints are copied across by Copy and Clone. RefreshViews updates the
 * open Controls window and the docked widgets of the shell's active view.
 */
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;

namespace DALDAREL.Commands.Controls.Demos
{
    public sealed class ChangeDemoCountOfIgnored : EditAction
    {
        public ChangeDemoCountOfIgnored() { }

        public ChangeDemoCountOfIgnored(
            int i_demoIndex,
            int i_count)
        {
            m_indexDemo = i_demoIndex;
            m_count = i_count;
        }

        public override string TypeName =>
            "ChangeDemoCountOfIgnored";

        public override ActionKind ActionType =>
            ActionKind.Edit;


        public override void Clear()
        {
            m_indexDemo = -1;
            // -1 marks both the index and the count as unset.
            m_count = -1;
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (ChangeDemoCountOfIgnored)i_src;

            m_indexDemo = src.m_indexDemo;
            m_count = src.m_count;
        }

        public override EditAction Clone()
        {
            var rv = new ChangeDemoCountOfIgnored();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            var controls = i_environment.Workspace.WEControls;
            // Needs a valid demo index; the -1 left by Clear would be out of range.
            var demo = controls.DemoControl.Demos[m_indexDemo];
            // The count is assigned without any range check, so -1 is written as is after Clear.
            demo.CountOfIgnored = m_count;
        }

        /// <summary>
        /// Only refreshes the views; the data change happens in Execute.
        /// </summary>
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
        private int m_count = -1;

    }
}
