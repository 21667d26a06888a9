/*
 * Bank tabs for the SD card window: picking another tab issues one composite command, named
 * "Select bank", that deselects the scene part, unselects shows and sets the selected bank index.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.SystemUtils;

#pragma warning disable CS1591

namespace LSS.GUI.SDCards;

public partial class SDCardsBanksUC : DockWidget
{
    public SDCardsBanksUC()
    {
        InitializeComponent();
    }

    /// <summary>
    /// This is null when the control is not hosted in an SDCardWindow, and the handler then does
    /// nothing.
    /// </summary>
    public SDCardWindow SDCardWindow => ParentWindow as SDCardWindow;
    public SDCardWindowModel SDCardWindowModel => SDCardWindow?.SDCardWindowModel;

    private void banksTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The write lock is held for the whole handler and released when the method returns.
        using var _ = LockManager.Instance.WriteLock();

        if (banksTabs == null)
            return;

        if(SDCardWindowModel == null)
            return;


        // This avoids issuing a command when the tab already matches the model's bank.
        if (banksTabs.SelectedIndex == SDCardWindowModel.SelectedBankIndex)
            return;

        this.WindowContext.ExecuteCommand(new CompositeCommand(new SceneDeselectPart(), new UnselectShowsAction(), new SelectedBankIndexArg(banksTabs.SelectedIndex),
            true,
            "Select bank"),
            false);
    }
}//end class SDCardsBanksUC
