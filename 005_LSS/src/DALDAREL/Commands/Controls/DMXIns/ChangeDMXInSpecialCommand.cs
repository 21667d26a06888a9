/*
 * Replaces one special command of the workspace's DMX input device with a stored condition, then
 * refreshes the Controls window and the docked widgets of the shell's active view. The index and
 * condition are set by the constructor or taken from another instance through Copy, which Clone
 * uses to fill a fresh instance. Execute passes the device the result of CreateCopy rather than
 * the stored condition itself.
 */
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;

namespace DALDAREL.Commands.Controls.DMXIns
{
    public sealed class ChangeDMXInSpecialCommand : EditAction
    {
        public ChangeDMXInSpecialCommand() { }

        public ChangeDMXInSpecialCommand(
            int i_specialCommandIndex,
            ControlConditionItem i_newCondition)
        {
            m_specialCommandIndex = i_specialCommandIndex;
            m_newCondition = i_newCondition;
        }

        public override string TypeName =>
            "ChangeDMXInSpecialCommand";

        public override ActionKind ActionType =>
            ActionKind.Edit;

        public override void Clear()
        {
            // -1 marks "no index"; Copy calls Clear first so no earlier state survives.
            m_specialCommandIndex = -1;
            m_newCondition = null;
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            // The cast throws if i_src is not a ChangeDMXInSpecialCommand, so Copy only accepts
            // this type.
            var src = (ChangeDMXInSpecialCommand)i_src;

            m_specialCommandIndex = src.m_specialCommandIndex;

            m_newCondition = src?.m_newCondition.CreateCopy();
        }

        public override EditAction Clone()
        {
            var rv = new ChangeDMXInSpecialCommand();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
            // Expects the workspace to hold a DmxInputDevice; otherwise the as-cast leaves
            // controls null.
            var controls = 
                i_environment.Workspace.WEControls.FindControl(
                    typeof(DmxInputDevice)) as DmxInputDevice;

            controls.ReplaceSpecialCommand(m_specialCommandIndex, m_newCondition.CreateCopy());

            // The Controls window is refreshed only if it is open.
            var sWindow = i_environment.FindOpenedWindowOfType(typeof(GUI.Controls.ControlsWindow));
            sWindow?.UpdateControls();

            var mw = i_environment.NewMainWindow;
            if (mw != null)
            {
                (mw.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }



        //members
        private int m_specialCommandIndex = -1;
        private ControlConditionItem m_newCondition = null;

    }
}
