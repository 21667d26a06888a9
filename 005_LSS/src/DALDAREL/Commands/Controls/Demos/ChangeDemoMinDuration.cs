/*
 * Sets the minimum duration of one demo, chosen by its index in the demo control's list. The
 * duration is kept as a long and is carried over by Copy and Clone. RefreshViews then updates the
 * Controls window and the dock widgets of the shell's active view.
 */
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;

namespace DALDAREL.Commands.Controls.Demos
{
    public sealed class ChangeDemoMinDuration : EditAction
    {
        public ChangeDemoMinDuration() { }

        public ChangeDemoMinDuration(
            int i_demoIndex,
            long i_dur)
        {
            m_indexDemo = i_demoIndex;
            m_duration = i_dur;
        }

        public override string TypeName =>
            "ChangeDemoMinDuration";

        public override ActionKind ActionType =>
            ActionKind.Edit;


        public override void Clear()
        {
            m_indexDemo = -1;
            // -1 marks both fields as cleared.
            m_duration = -1;
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (ChangeDemoMinDuration)i_src;

            m_indexDemo = src.m_indexDemo;
            m_duration = src.m_duration;
        }

        public override EditAction Clone()
        {
            var rv = new ChangeDemoMinDuration();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            var controls = i_environment.Workspace.WEControls;
            // m_indexDemo must index an existing demo.
            var demo = controls.DemoControl.Demos[m_indexDemo];
            // Written as given, with no check against the demo's maximum duration.
            demo.DurationMin = m_duration;
        }

        /// <summary>
        /// Refreshes the views after Execute changes the data.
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
        private long m_duration = -1;

    }
}
