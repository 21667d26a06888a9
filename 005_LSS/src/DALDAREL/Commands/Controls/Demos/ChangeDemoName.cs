/*
 * Renames one demo, chosen by its index in the demo control's list. The class has no constructor
 * taking arguments, so its index and name come only from Copy, which Clone also uses. RefreshViews
 * updates the Controls window and the shell's dock widgets.
 */
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;

namespace DALDAREL.Commands.Controls.Demos
{
    public sealed class ChangeDemoName : EditAction
    {
        public override string TypeName =>
            "ChangeDemoName";

        public override ActionKind ActionType =>
            ActionKind.Edit;


        public override void Clear()
        {
            m_indexDemo = -1;
            // Clear sets the name to an empty string and the index to -1.
            m_name = "";
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (ChangeDemoName)i_src;

            m_indexDemo = src.m_indexDemo;
            m_name = src.m_name;
        }

        public override EditAction Clone()
        {
            var rv = new ChangeDemoName();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            var controls = i_environment.Workspace.WEControls;
            // Until Copy or Clear runs, m_indexDemo is 0, so a fresh instance targets the first
            // demo.
            var demo = controls.DemoControl.Demos[m_indexDemo];
            // The name is assigned without a check for null or empty.
            demo.Name = m_name;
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
        private int m_indexDemo;
        private string m_name;

    }
}
