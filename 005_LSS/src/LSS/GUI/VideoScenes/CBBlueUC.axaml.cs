/*
 * A docked panel for the blue channel of a color balance. Each change from its linear-function
 * control becomes a SetColorFadeCommand aimed at the blue target of the color balance selected in
 * the parent window's model, issued while holding the shared write lock.
 */
using Avalonia.Controls;
using Avalonia.Input;
using LSS.GUI;
using LSS.GUI.Tools;
using FenbeRa.Laser;
using Avalonia.Styling;
using Avalonia;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes;

public partial class CBBlueUC : DockWidget
{
    public CBBlueUC()
    {
        InitializeComponent();
        UpdateControls();


    }

    /// <summary>
    /// This is null when the parent is not a ColorBalanceWindow, so the model property below would
    /// then throw a NullReferenceException.
    /// </summary>
    public ColorBalanceWindow ColorBalanceWindow => ParentWindow as ColorBalanceWindow;
    public ColorBalanceWindowModel ColorBalanceWindowModel =>this.ColorBalanceWindow.ColorBalanceWindowModel;

    public void linearFunction_Changed(LinearFunction linearFunction)
    {
        using( LockManager.Instance.WriteLock() )
        {
            // No command is issued while the window closes or while another command is still being
            // processed.
            if (this.ParentWindow.IsClosing || WindowContext.IsCommandProcessing() )
                return;
            this.WindowContext.ExecuteCommand(new SetColorFadeCommand(AppContext.Workspace.GetColorBalanceIndex(this.ColorBalanceWindowModel.SelCB), ColorBalancePreset.ColorBalanceTarget.Blue, linearFunction), false);
        }
    }
    public override void UpdateControls()
    {
        this.linearFunctionUC.UpdateControls();
    }

}
