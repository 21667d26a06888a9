/*
 * Sets which Ethernet interface the workspace's DMX input device uses, storing one int that Clone
 * carries over through Copy. After writing the value, Execute refreshes the open Controls window
 * and the docked widgets of the shell's active view.
 */
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;

namespace DALDAREL.Commands.Controls.DMXIns
{
    public sealed class ChangeDMXInUsedEthernet : EditAction
    {
        public ChangeDMXInUsedEthernet() { }

        public ChangeDMXInUsedEthernet(
            int i_usedEthernet)
        {
            m_usedEthernet = i_usedEthernet;
        }

        public override string TypeName =>
            "ChangeDMXInUsedEthernet";

        public override ActionKind ActionType =>
            ActionKind.Edit;

        public override void Clear()
        {
            // -1 is the cleared value; Copy calls Clear before assigning, so only the source's
            // value remains.
            m_usedEthernet = -1;
        }

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (ChangeDMXInUsedEthernet)i_src;

            m_usedEthernet = src.m_usedEthernet;
        }

        public override EditAction Clone()
        {
            var rv = new ChangeDMXInUsedEthernet();
            rv.Copy(this);
            return rv;
        }


        public override void Execute(MainViewModel i_environment)
        {
           var controls = 
                i_environment.Workspace.WEControls.FindControl(
                    typeof(DmxInputDevice)) as DmxInputDevice;

            // Assigns the stored int as is; -1 reaches the device if the action was only cleared.
            controls.UsedEthernet = m_usedEthernet;

            var sWindow = i_environment.FindOpenedWindowOfType(typeof(GUI.Controls.ControlsWindow));
            sWindow?.UpdateControls();

            var mw = i_environment.NewMainWindow;
            if (mw != null)
            {
                (mw.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }



        //members
        private int m_usedEthernet = -1;

    }
}
