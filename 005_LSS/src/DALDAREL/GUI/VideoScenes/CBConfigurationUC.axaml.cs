/*
 * Lets the user pick or add a color balance preset for whatever the parent color balance window is
 * editing. A list selection change passes several guards under a write lock and then calls
 * SelectColorBalanceIndex. That method checks video adjustments first and the output strip second,
 * and runs a composite command only when the chosen index differs from the current one. The add
 * button appends a preset named with the first free "Color Balance N". Both paths need
 * WindowContext and a parent window that is a ColorBalanceWindow.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using FenbeRa.SystemUtils;
namespace DALDAREL.GUI.VideoScenes;

public partial class CBConfigurationUC : DockWidget
{
    public CBConfigurationUC()
    {
        InitializeComponent();
        UpdateControls();
    }
    
    /// <summary>
    /// Yields null when the parent window is some other type, because of the as-cast.
    /// </summary>
    public ColorBalanceWindow ColorBalanceWindow => ParentWindow as ColorBalanceWindow;

    /// <summary>
    /// Dereferences ColorBalanceWindow directly, so it is only reached after the selection
    /// handler's null check or from callers sure of the parent type.
    /// </summary>
    public ColorBalanceWindowModel ColorBalanceWindowModel => ColorBalanceWindow.ColorBalanceWindowModel;
    /// <summary>
    /// Holds the most recent pointer-press sender and arguments on a list item, set by the pressed
    /// handler.
    /// </summary>
    private object pressedEventSender;
    private PointerPressedEventArgs pressedEventArg;
    
    public override void UpdateControls()
    {
        
    }
    
    private void configurationsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (WindowContext == null)
            return;
        
        using (LockManager.Instance.WriteLock())
        {
            // Selection changes are ignored while the window is closing or a command is still
            // processing.
            if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
                return;
                
            if (ColorBalanceWindow == null)
                return;

            if (configurationsListbox == null)
                return;

            // Acts only when exactly one item became selected, so clearing the selection issues no
            // command.
            if (e.AddedItems.Count == 1)
            {
                SelectColorBalanceIndex(configurationsListbox.SelectedIndex);
            }
        }
    }

    public void SelectColorBalanceIndex(int index)
    {
        if (ColorBalanceWindowModel.VideoAdjustments != null)
        {
            // Selecting index 2 when ColorBalanceIndex is already 2 returns here without running
            // any command.
            if (ColorBalanceWindowModel.VideoAdjustments.ColorBalanceIndex == index)
                return;

            // Sets the index on the video element and resets the selected RGB color to None, as
            // one command.
            WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new SetColorBalanceAction(ColorBalanceWindowModel.VideoElementAddr, index),
                    new ColorBalanceSelectCommand(ColorBalancePreset.RgbColor.None),
                    true,
                    "Select color balance"), false);
        
            return;
        }
        
        // When there are no video adjustments, the strip is compared against the analog output
        // first, then the layer; if neither exists, the command runs without the equality check.
        if (ColorBalanceWindowModel.OutputStrip != ColorBalanceRef.Empty())
        {
            if (ColorBalanceWindowModel.OutputStrip.AnalogVideoOutput != null)
            {
                if (ColorBalanceWindowModel.OutputStrip.AnalogVideoOutput.ColorBalanceIndex == index)
                    return;
            }
            else if (ColorBalanceWindowModel.OutputStrip.Layer != null)
            {
                if (ColorBalanceWindowModel.OutputStrip.Layer.ColorBalanceIndex == index)
                    return;
            }
            
            WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new SetColorBalanceAction(ColorBalanceWindowModel.OutputStripAddr, index),
                    new ColorBalanceSelectCommand(ColorBalancePreset.RgbColor.None),
                    true,
                    "Select color balance"), false);

        }
            
    }
    
    private void configurationsListboxItem_OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        pressedEventSender = sender;
        pressedEventArg = e;
    }
    
    private void configurationsListboxItem_OnPointerMoved(object sender, PointerEventArgs e)
    {
    }
    
    private void addConfigurationButton_OnClick(object sender, RoutedEventArgs args)
    {
        // The insertion runs under the same write lock that the selection handler takes.
        using (LockManager.Instance.WriteLock())
        {
            InsertNewCB();
        }
    }

    public void InsertNewCB()
    {
        string newCBName = "";
        
        // Compute next free name for new color balance
        for (int i = 1; ; i++)
        {
            newCBName = $"Color Balance {i}";
            
            // Try to find color balance with same name
            bool found = false;

            foreach (ColorBalancePreset cb in ColorBalanceWindowModel.ColorBalances.Items)
            {
                if (cb.Name == newCBName)
                {
                    found = true;
                    break;
                }
            }
            
            // Unique color balance name found
            if (!found)
                break;
        }
        
        // Create new color balance
        ColorBalancePreset newCB = new()
        {
            Name = newCBName
        };
        
        // Passing Items.Count as the position appends the new preset after all existing ones.
        WindowContext.ExecuteCommand(
            new InsertColorBalanceAction(ColorBalanceWindowModel.ColorBalances, ColorBalanceWindowModel.ColorBalances.Items.Count, newCB), true);
    }
}
