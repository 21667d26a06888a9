/*
 * Sets the duration mode of one demo, chosen by its index in DemoControl.Demos. The index and a
 * DemoDurationMode value are stored, and Copy and Clone carry them over. ExecuteCore updates the
 * open Controls window and the docked widgets of the shell's active view. Clear and the field
 * initializer both reset the mode to RANDOM.
 */
using LSS.Data.Controls;
using LSS.GUI;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Demos
{
    public sealed class ChangeDemoDurationMode : EditAction
    {
        public ChangeDemoDurationMode() { }

        public ChangeDemoDurationMode(
            int i_demoIndex,
            DemoDurationMode i_mode)
        {
            m_indexDemo = i_demoIndex;
            m_mode = i_mode;
        }

        public override string TypeName =>
            "ChangeDemoDurationMode";

        public override ActionKind ActionType =>
            ActionKind.Edit;


        public override void Clear()
        {
            m_indexDemo = -1;
            // RANDOM is the reset value, matching the field's initial value.
            m_mode = DemoDurationMode.RANDOM;
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (ChangeDemoDurationMode)i_src;

            m_indexDemo = src.m_indexDemo;
            m_mode = src.m_mode;
        }

        public override EditAction Clone()
        {
            var rv = new ChangeDemoDurationMode();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            var controls = i_environment.Workspace.WEControls;
            // m_indexDemo must be within Demos; -1 after Clear is not.
            var demo = controls.DemoControl.Demos[m_indexDemo];
            demo.DurationMode = m_mode;
        }

        /// <summary>
        /// Holds the view refresh, split from the data change in Execute.
        /// </summary>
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
        private int m_indexDemo = -1;
        private DemoDurationMode m_mode = DemoDurationMode.RANDOM;

    }
}
