/*
 * Sets the selection mode of one demo, chosen by its index in DemoControl.Demos, to a stored
 * DemoSelectionMode value. Copy and Clone carry over the index and the mode. ExecuteCore refreshes
 * the open Controls window and the docked widgets of the shell's active view.
 */
using LSS.Data.Controls;
using LSS.GUI;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Demos
{
    public sealed class ChangeDemoSelectionMode : EditAction
    {
        public ChangeDemoSelectionMode() { }

        public ChangeDemoSelectionMode(
            int i_demoIndex,
            DemoSelectionMode i_mode)
        {
            m_indexDemo = i_demoIndex;
            m_mode = i_mode;
        }

        public override string TypeName =>
            "ChangeDemoSelectionMode";

        public override ActionKind ActionType =>
            ActionKind.Edit;


        public override void Clear()
        {
            m_indexDemo = -1;
            // Clear sets the mode to RANDOM; the field itself has no initializer.
            m_mode = DemoSelectionMode.RANDOM;
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (ChangeDemoSelectionMode)i_src;

            m_indexDemo = src.m_indexDemo;
            m_mode = src.m_mode;
        }

        public override EditAction Clone()
        {
            var rv = new ChangeDemoSelectionMode();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            var controls = i_environment.Workspace.WEControls;
            // Needs a valid demo index.
            var demo = controls.DemoControl.Demos[m_indexDemo];
            demo.SelectionMode = m_mode;
        }

        /// <summary>
        /// Holds the view refresh, separate from the data change in Execute.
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
        private DemoSelectionMode m_mode;
    }
}
