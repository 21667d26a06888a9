/*
 * Settings panel for the strip scene being edited. It shows the scene name and lets the user add
 * or remove the animation of one selected LED strip. UpdateControls reads the selection and scene
 * state from AppContext and sets which buttons and editors are visible. The event handlers turn
 * edits into commands passed to WindowContext.ExecuteCommand, each under LockManager's write lock.
 * Analog and digital strips differ in the help page opened and the empty animation created.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.Data.Scenes.StripScene;
using LSS.GUI.Tools;

using FenbeRa.SystemUtils;
using Avalonia.Markup.Xaml;
namespace LSS.GUI.StripScenes;

public partial class StripSceneSettingsUC : DockWidget
{
    #region Constructors

    public StripSceneSettingsUC()
    {
        // UpdateControls comes after InitializeComponent because it uses the named controls that
        // InitializeComponent creates.
        InitializeComponent();
        UpdateControls();
    }

    #endregion


    #region Properties

    public override bool IsHelpVisible => true;

    #endregion


    #region Methods

    public override void OnHelp()
    {
        var selectedStrips = AppContext.SelStripIndexes;
        
        // The analog page opens only when exactly one strip is selected and it is analog. No
        // selection, several strips, or one digital strip all open the digital page.
        if (selectedStrips.Count == 1 && AppContext.WEStrips.LEDStrips[selectedStrips[0]].IsAnalog)
            FenbeRa.GUIUtils.GUIUtils.OpenUrl("docs/stripscene/createanalogstripanimation/index.html", ParentWindow);
        else
            FenbeRa.GUIUtils.GUIUtils.OpenUrl("docs/stripscene/createstripanimation/index.html", ParentWindow);
    }

    public override void UpdateControls()
    {
        var ledStrip = AppContext.SelectedStrip;
        var selectedAnimation = AppContext.SelStripAnim;
        
        // The editor gets the animation even when it is null, before its visibility is decided
        // below.
        stripAnimUC.Animation = selectedAnimation;

        if (selectedAnimation == null)
        {
            addAnimationButton.IsVisible    = true;
            removeAnimationButton.IsVisible = false;
            stripAnimUC.IsVisible           = false;
			
            // When there is no animation, the add button is shown but only enabled for a single
            // selected strip, because the add handler reads the first selected index.
            addAnimationButton.IsEnabled = AppContext.IsOnlyOneStripSelected;

        }
        else
        {
            addAnimationButton.IsVisible = false;
            removeAnimationButton.IsVisible = AppContext.IsOnlyOneStripSelected;
            stripAnimUC.IsVisible = AppContext.IsOnlyOneStripSelected;
        }
        
        // Setting Text raises nameTextBox_PropertyChanged, which issues no command when
        // SceneForEdit's name already equals the text.
        nameTextbox.Text = AppContext.StripSceneForEdit.Name;
        
        stripAnimUC.UpdateControls();
    }

    #endregion




    #region Operations

    private void nameTextBox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // PropertyChanged fires for every property of the textbox, so only Text changes go on.
        if (e.Property.Name != nameof(nameTextbox.Text))
            return;

        using (LockManager.Instance.WriteLock())
        {
            // An unchanged name sends no rename command, for example when UpdateControls writes
            // the current name back.
            if (AppContext.SceneForEdit.Name == nameTextbox.Text)
                return;
            WindowContext.ExecuteCommand(new RenameSceneCommand2(nameTextbox.Text), false);
        }
    }

    private void durationNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        // The control value is scaled by 1000 to compare with and set Duration: 2.5 becomes 2500.
        decimal multiplier = 1000;
        if (durationNumericUpDown == null || AppContext.StripSceneForEdit == null)
            return;

        using (LockManager.Instance.WriteLock())
        {
            var newDuration = durationNumericUpDown.Value * multiplier;
            if (newDuration == (decimal)AppContext.StripSceneForEdit.Duration)
                return;
            if (e.NewValue == null)
                return;
            // The value goes through float before the cast to long, so any fraction is truncated.
            WindowContext.ExecuteCommand(new SetSceneDurationCommand((long)((float)e.NewValue.Value * (float)multiplier)), false);
        }
    }

    private void addAnimationButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            // This expects at least one selected strip, which the add button's enabled state
            // requires.
            var stripIndex = AppContext.SelStripIndexes[0];
            var ledStrip   = AppContext.WEStrips.LEDStrips[stripIndex];
            var sceneAddr  = AppContext.SceneForEditAddr;

            // Only the analog composite includes a further CommandTarget at frame (stripIndex, 0).
            if (ledStrip.IsAnalog)
            {
                WindowContext.ExecuteCommand(
                    new CompositeCommand(
                        new ChangeIndexCommand(-1),
                        new CommandTarget(FrameAddress.Empty),
                        new AnimationChange(new StripPosition(sceneAddr, stripIndex), AnalogAnim.GenerateEmptyAnim(), ""),
                        new CommandTarget(new FrameAddress(stripIndex, 0)),
                        true,
                        "Add analog animation"),
                    true);
                return;
            }

            WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.Empty),
                    new AnimationChange(new StripPosition(sceneAddr, stripIndex), DigitalAnim.GenerateEmptyAnim(), ""),
                    true,
                    "Add digital animation"),
                true);
        }
    }

    private void removeAnimationButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var anim    = ApplicationController.GetInstance().Context.SelStripAnim;
            // FindLayer gives the strip position holding the animation, and an AnimationChange
            // with a null animation clears it there.
            var stripInfo = ApplicationController.GetInstance().Context.Workspace.FindLayer(anim);
            WindowContext.ExecuteCommand(new CompositeCommand(new ChangeIndexCommand(-1), new CommandTarget(FrameAddress.Empty), new AnimationChange(stripInfo, null, ""), true, "Remove Animation"), true);
        }
    }
        #endregion
}
