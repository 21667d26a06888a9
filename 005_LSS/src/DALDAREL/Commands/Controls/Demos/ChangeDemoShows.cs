/*
 * Replaces the show selection of one demo, chosen by its index in DemoControl.Demos, with a stored
 * ShowSelectionViewModel. The constructor keeps the object it is given, while Copy stores a Clone
 * of the source's selection. ExecuteCore refreshes the Controls window and the shell's dock
 * widgets.
 */
using LSS.GUI;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls.Demos
{
    public sealed class ChangeDemoShows : EditAction
    {
        public ChangeDemoShows() { }

        public ChangeDemoShows(
            int i_demoIndex,
            ShowSelectionViewModel i_shows)
        {
            m_indexDemo = i_demoIndex;
            m_shows = i_shows;
        }

        public override string TypeName =>
            "ChangeDemoShows";

        public override ActionKind ActionType =>
            ActionKind.Edit;


        public override void Clear()
        {
            m_indexDemo = -1;
            // Resets the held selection in place when there is one; Copy then replaces the field.
            m_shows?.ResetSelection();
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (ChangeDemoShows)i_src;

            m_indexDemo = src.m_indexDemo;
            // src.m_shows must not be null here.
            m_shows = src.m_shows.Clone();
        }

        public override EditAction Clone()
        {
            var rv = new ChangeDemoShows();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            var controls = i_environment.Workspace.WEControls;
            var demo = controls.DemoControl.Demos[m_indexDemo];
            // Assigns the stored selection object itself to the demo.
            demo.Shows = m_shows;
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
        private int m_indexDemo = -1;
        private ShowSelectionViewModel m_shows;

    }
}
