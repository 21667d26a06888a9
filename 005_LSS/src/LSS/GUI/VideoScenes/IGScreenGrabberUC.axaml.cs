/*
 * Lets the user edit a screen grabber's capture rectangle through four numeric boxes for X, Y,
 * width and height. Each box's handler builds a new PixelRect that takes the box's value for its
 * own field and copies the other three from the current grabber. It then sends the rectangle as a
 * SetGrabAreaCommand through WindowContext for the generator at IGIndex. All four handlers follow
 * the same steps under LockManager's write lock.
 */
using System;
using Avalonia.Controls;

using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes;

using Avalonia;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes;

/// <summary>
/// UserControl that is designed to display and edit the settings of IGScreenGrabber
/// </summary>
public partial class IGScreenGrabberUC : IGUC
{
    public IGScreenGrabberUC()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Get the type accepted by this UC
    /// </summary>
    public override Type AcceptedIGType => typeof(IGScreenGrabber);

    /// <summary>
    /// This is null when Image is null or is another generator type, and every handler then returns
    /// without doing anything.
    /// </summary>
    public IGScreenGrabber? IGScreenGrabber => Image as IGScreenGrabber;

    private void xNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (IGScreenGrabber == null)
            return;

        // The lock covers both the comparison and the building of the rectangle, so all four
        // fields come from one locked view of the grabber.
        using (LockManager.Instance.WriteLock())
        {
            // NewValue is a decimal that the int cast truncates, so 12.7 becomes 12, and if that
            // equals the current X no command is issued.
            if (IGScreenGrabber.X == (int)e.NewValue!.Value)
                return;

            WindowContext.ExecuteCommand(new SetGrabAreaCommand(
                    IGIndex, new PixelRect((int)e.NewValue.Value, IGScreenGrabber.Y, 
                            IGScreenGrabber.Width, IGScreenGrabber.Height)), 
                false);
        }
    }

    private void yNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (IGScreenGrabber == null)
            return;

        using (LockManager.Instance.WriteLock())
        {
            if (IGScreenGrabber.Y == (int)e.NewValue!.Value)
                return;

            // As with X, only Y changes and the other three fields are copied from the grabber.
            WindowContext.ExecuteCommand(new SetGrabAreaCommand(
                    IGIndex, new PixelRect(IGScreenGrabber.X, (int)e.NewValue.Value,
                        IGScreenGrabber.Width, IGScreenGrabber.Height)),
                false);
        }
    }

    private void widthNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (IGScreenGrabber == null)
            return;

        using (LockManager.Instance.WriteLock())
        {
            if (IGScreenGrabber.Width == (int)e.NewValue!.Value)
                return;

            // Only Width is replaced here.
            WindowContext.ExecuteCommand(new SetGrabAreaCommand(
                    IGIndex, new PixelRect(IGScreenGrabber.X, IGScreenGrabber.Y,
                        (int)e.NewValue.Value, IGScreenGrabber.Height)),
                false);
        }
    }

    private void heightNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (IGScreenGrabber == null)
            return;

        using (LockManager.Instance.WriteLock())
        {
            if (IGScreenGrabber.Height == (int)e.NewValue!.Value)
                return;

            // Only Height is replaced here.
            WindowContext.ExecuteCommand(new SetGrabAreaCommand(
                    IGIndex, new PixelRect(IGScreenGrabber.X, IGScreenGrabber.Y,
                        IGScreenGrabber.Width, (int)e.NewValue.Value)),
                false);
        }
    }
}
