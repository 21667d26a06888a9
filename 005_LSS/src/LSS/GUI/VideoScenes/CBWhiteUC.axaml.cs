/*
 * Turns edits of a linear function into a color fade command aimed at the white balance target.
 * Control refresh goes to linearFunctionUC, and the command takes its selection from the model of
 * the ColorBalanceWindow that the parent window is cast to.
 */
using LSS.GUI.Tools;
using FenbeRa.Laser;


namespace LSS.GUI.VideoScenes
{
    public partial class CBWhiteUC : DockWidget
    {
        public CBWhiteUC()
        {
            InitializeComponent();
            UpdateControls();
        }

        public ColorBalanceWindow ColorBalanceWindow => (ParentWindow as ColorBalanceWindow)!;

        public ColorBalanceWindowModel ColorBalanceWindowModel => ColorBalanceWindow.ColorBalanceWindowModel; 

        public override void UpdateControls()
        {
            linearFunctionUC.UpdateControls();
        }

        public void linearFunction_Changed(LinearFunction linearFunction)
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                // Edits made while the window is closing or while another command runs are
                // dropped, not queued.
                if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
                    return;
                WindowContext.ExecuteCommand(new SetColorFadeCommand(AppContext.Workspace.GetCBWAndClear(ColorBalanceWindowModel.SelCB),
                    ColorBalancePreset.ColorBalanceTarget.White, linearFunction), false);
            }
        }
    }
}
