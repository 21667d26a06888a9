/*
 * Green-channel fade editor: each change from the linear-function control becomes a
 * SetColorFadeCommand with target FadeG for the color balance selected in the parent
 * ColorBalanceWindow's model, run through the window context while a write lock is held.
 */
using Avalonia.Controls;

using LSS.GUI.Tools;

// FenbeRa
using FenbeRa.Laser;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes;

public partial class CBGreenUC : DockWidget
{
    /////////////////////////////////////////////////////////
    // constructor CBGreenUC
    /////////////////////////////////////////////////////////
    public CBGreenUC()
    {
        InitializeComponent();
        // Runs after InitializeComponent, which assigns linearFunctionUC from the markup.
        UpdateControls();
    }
    /////////////////////////////////////////////////////////
    // properties ColorBalanceWindow, ColorBalanceWindowModel
    /////////////////////////////////////////////////////////
    public ColorBalanceWindow? ColorBalanceWindow =>
		ParentWindow as ColorBalanceWindow;

    /// <summary>
    /// Requires the parent window to be a ColorBalanceWindow; otherwise the as-cast gives null and
    /// this access throws.
    /// </summary>
    public ColorBalanceWindowModel? ColorBalanceWindowModel =>
		ColorBalanceWindow!.ColorBalanceWindowModel;
    /////////////////////////////////////////////////////////
    // method UpdateControls
    /////////////////////////////////////////////////////////
    public override void UpdateControls()
    {
        linearFunctionUC.UpdateControls();
    }
    /////////////////////////////////////////////////////////
    // method linearFunction_Changed
    /////////////////////////////////////////////////////////
    public void linearFunction_Changed(LinearFunction linearFunction)
    {
        using (LockManager.Instance.WriteLock())
        {
            // Skips changes that arrive while the window is closing or another command is being
            // processed, so no new command is issued then.
            if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
                return;
            WindowContext.ExecuteCommand(new SetColorFadeCommand(AppContext.Workspace.GetSelectedColorBalance(ColorBalanceWindowModel!.SelCB)!, ColorBalancePreset.ColorBalanceTarget.FadeG,
                                     linearFunction), false);
        }
    }
} //****** End of Class CBGreenUC ******
