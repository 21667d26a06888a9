/*
 * Edits a color balance preset from a docked panel: a name text box, an RGB cube color picker and
 * red, green, blue and white sliders pass their changes to the model of the owning color balance
 * window. Each handler takes the global write lock, then does nothing if the parent window is
 * closing, a command is already processing, or there is no model. It also does nothing if the new
 * value already matches the model. Name, color selection and channel edits are run as commands
 * through the window context. The display-selected-color toggle writes straight to the model.
 */
using Avalonia;
using Avalonia.Interactivity;
using LSS.GUI.Tools;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes;

public partial class CBSettingsUC : DockWidget
{
  public CBSettingsUC()
  {
    InitializeComponent();
    // Runs after InitializeComponent, because rgbCube is only created there.
    UpdateControls();
  }

  public ColorBalanceWindow? ColorBalanceWindow => ParentWindow as ColorBalanceWindow;

  /// <summary>
  /// Uses the null-forgiving operator on ColorBalanceWindow. The name handler checks that property
  /// for null before it reads this one.
  /// </summary>
  public ColorBalanceWindowModel? ColorBalanceWindowModel => ColorBalanceWindow!.ColorBalanceWindowModel;

  public override void UpdateControls()
  {
    rgbCube.UpdateControls();
  }

  private void nameTextBox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
  {
    if (WindowContext == null)
      return;

    // PropertyChanged fires for every Avalonia property of the text box, so only changes to Text
    // go on.
    if (e.Property.Name != "Text")
      return;

    using (LockManager.Instance.WriteLock())
    {
      // The check runs inside the write lock. Events raised while a command is processing are
      // ignored, so they don't start a second command.
      if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
        return;

      if (ColorBalanceWindow == null)
        return;

      var m = ColorBalanceWindowModel;
      if (m == null)
        return;

      // Skips the command when the text already equals the preset name, for example when the box
      // is set to the current name.
      if (nameTextbox.Text == m.SelCB.Name)
        return;

      // The preset is passed as a workspace reference obtained from its object, together with the
      // new text.
      WindowContext.ExecuteCommand(new ColorBalanceNameAction(AppContext.Workspace.GetReference(m.SelCB), nameTextbox.Text), false);
    }
  }

  private void rgbCube_ColorSelected(ColorBalancePreset.RgbColor color)
  {
    if (WindowContext == null)
      return;

    using (LockManager.Instance.WriteLock())
    {
      if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
        return;

      var m = ColorBalanceWindowModel;
      if (m == null)
        return;

      // Picking the color that is already selected sends no select command.
      if (color == m.SelRgbColor)
        return;

      WindowContext.ExecuteCommand(new ColorBalanceSelectCommand(color), false);
    }
  }

  private void displaySelectedColor_Checked(object? sender, RoutedEventArgs e)
  {
    using (LockManager.Instance.WriteLock())
    {
      if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
        return;

      var m = ColorBalanceWindowModel;
      if (m == null)
        return;

      // Sets the model flag directly, with no command.
      m.DisplaySelectedColor = true;
    }
  }

  private void displaySelectedColor_Unchecked(object? sender, RoutedEventArgs e)
  {
    using (LockManager.Instance.WriteLock())
    {
      if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
        return;

      var m = ColorBalanceWindowModel;
      if (m == null)
        return;

      m.DisplaySelectedColor = false;
    }
  }

  private void redSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
  {
    using (LockManager.Instance.WriteLock())
    {
      if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
        return;

      var m = ColorBalanceWindowModel;
      if (m == null)
        return;

      // Compares the slider's integer value, cast to byte, with the stored channel. A slider at
      // 200 while R is already 200 sends nothing.
      if (m.SelRgbColorChannels.R == (byte)redSlider.ValueInt)
        return;

      // Works on a clone of all four channels with only R replaced, so the model's channels stay
      // unchanged until the action runs.
      var c = m.SelRgbColorChannels.Clone();
      c.R = (byte)redSlider.ValueInt;

      // The target cube color comes from rgbCube.SelColor, the cube's own current selection.
      WindowContext.ExecuteCommand(new SetRgbCubeColorAction(AppContext.Workspace.GetReference(m.SelCB), rgbCube.SelColor, c), false);
    }
  }

  private void greenSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
  {
    using (LockManager.Instance.WriteLock())
    {
      if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
        return;

      var m = ColorBalanceWindowModel;
      if (m == null)
        return;

      // Same steps as the red slider, applied to the G channel.
      if (m.SelRgbColorChannels.G == (byte)greenSlider.ValueInt)
        return;

      var c = m.SelRgbColorChannels.Clone();
      c.G = (byte)greenSlider.ValueInt;

      WindowContext.ExecuteCommand(new SetRgbCubeColorAction(AppContext.Workspace.GetReference(m.SelCB), rgbCube.SelColor, c), false);
    }
  }

  private void blueSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
  {
    using (LockManager.Instance.WriteLock())
    {
      if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
        return;

      var m = ColorBalanceWindowModel;
      if (m == null)
        return;

      // Same steps for B.
      if (m.SelRgbColorChannels.B == (byte)blueSlider.ValueInt)
        return;

      var c = m.SelRgbColorChannels.Clone();
      c.B = (byte)blueSlider.ValueInt;

      WindowContext.ExecuteCommand(new SetRgbCubeColorAction(AppContext.Workspace.GetReference(m.SelCB), rgbCube.SelColor, c), false);
    }
  }
  
  private void whiteSlider_ValueChanged(object? sender, LSSColorizedSlider.EventArgs e)
  {
    using (LockManager.Instance.WriteLock())
    {
      if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
        return;

      var m = ColorBalanceWindowModel;
      if (m == null)
        return;

      // Same steps for the white W channel, which the action also receives with the three color
      // channels.
      if (m.SelRgbColorChannels.W == (byte)whiteSlider.ValueInt)
        return;

      var c = m.SelRgbColorChannels.Clone();
      c.W = (byte)whiteSlider.ValueInt;

      WindowContext.ExecuteCommand(new SetRgbCubeColorAction(AppContext.Workspace.GetReference(m.SelCB), rgbCube.SelColor, c), false);
    }
  }
}
