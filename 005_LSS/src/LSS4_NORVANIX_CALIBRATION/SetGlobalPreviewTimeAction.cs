global using SetGlobalPreviewTimeAction = LSS4_NORVANIX_CALIBRATION.SetGlobalPreviewTimeAction;
global using AddressEdit = LSS4_NORVANIX_CALIBRATION.SetGlobalPreviewTimeAction;
namespace LSS4_NORVANIX_CALIBRATION
{
    // Action
    public sealed class SetGlobalPreviewTimeAction : CommandBase2
    {
        private long m_newTime = -1;
        private long m_oldTime = -1;

        // Construction
        public SetGlobalPreviewTimeAction() { }
        public SetGlobalPreviewTimeAction(long newTime)
        {
            m_newTime = newTime;
        }

        public override string TypeName => "SetGlobalPreviewTime";
        public override ActionKind ActionType => ActionKind.Control;

        // Description of the action
        public override string GenerateDescription(MainViewModel iface)
        {
            return "Set preview time " + m_newTime;
        }

        // Clear
        public override void Clear()
        {
            m_newTime = -1;
            m_oldTime = -1;
        }

        // Copy
        public override void Copy(CommandBase2 a)
        {
            Clear();
            SetGlobalPreviewTimeAction src = a as SetGlobalPreviewTimeAction;

            m_newTime = src.m_newTime;
            m_oldTime = src.m_oldTime;
        }
        public override CommandBase2 Clone()
        {
            SetGlobalPreviewTimeAction dst = new SetGlobalPreviewTimeAction();
            dst.Copy(this);

            return dst;
        }

        // Execute
        public override void Execute(MainViewModel iface)
        {
            iface.RenderingMachine.Context.CurrentControlData.setPreviewTime(m_newTime);

            LSS.GUI.MainWindow.MainWindow mainWnd = iface.MainWindow;
            if (mainWnd != null)
            {
                mainWnd.MainWindowModel.PreviewTime = m_newTime;
                mainWnd.UpdateControls();
            }

            LSS.GUI.NewDesign.MainWindow.MainView newMainWnd = iface.NewMainWindow;
            if (newMainWnd != null)
            {
                newMainWnd.MainWindowModel.PreviewTime = m_newTime;
                newMainWnd.UpdateControls();
            }
        }
        public override void InvExecute(MainViewModel iface)
        {
            iface.RenderingMachine.Context.CurrentControlData.setPreviewTime(m_oldTime);

            LSS.GUI.MainWindow.MainWindow mainWnd = iface.MainWindow;
            if (mainWnd != null)
            {
                mainWnd.MainWindowModel.PreviewTime = m_oldTime;
                mainWnd.UpdateControls();
            }

            LSS.GUI.NewDesign.MainWindow.MainView newMainWnd = iface.NewMainWindow;
            if (newMainWnd != null)
            {
                newMainWnd.MainWindowModel.PreviewTime = m_oldTime;
                newMainWnd.UpdateControls();
            }
        }

        // Remember original value
        public override void RememberOrigValue(MainViewModel iface)
        {
            m_oldTime = iface.RenderingMachine.Context.CurrentControlData.getPreviewTime();
        }
        public override bool CopyOrigValue(CommandBase2 a)
        {
            if (!CompareProperty(a))
                return false;

            SetGlobalPreviewTimeAction src = a as SetGlobalPreviewTimeAction;
            m_oldTime = src.m_oldTime;

            return true;
        }
        public override bool CompareProperty(CommandBase2 a)
        {
            return a.TypeName == TypeName;
        }
    }
}
