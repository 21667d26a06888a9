using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FenbeRa.GUIUtils;
using FenbeRa.Performance;
using System;
using ToolTip = Avalonia.Controls.ToolTip;

namespace LSS.GUI.Tools;

public partial class StripAnimationUC : ChildWidget
{
    /// <summary>
    /// Forwards to the parent window only when this control is hosted in a StripAnimationWindow; in
    /// any other host the change is silently ignored.
    /// </summary>
    private void OnStripFrameSelected()
    {
        if (ParentToolWindow is not StripAnimationWindow animationWindow) return;
        animationWindow.OnFrameSelected();
    }

    private void OnStripFramePositionSelected()
    {
        if (ParentToolWindow is not StripAnimationWindow animationWindow) return;
        animationWindow.OnStripPositionSelected();
    }

    private void ApplyColor(ColorRGBW color)
    {
        CurrentColor = color;
        OnStripFrameSelected();
    }


    private void recolorAllPickerButton_ColorChanged(object? sender, RoutedEventArgs e)
    {
        NVStripAnimationCanvas.StripAnimationFramesCanvas.InvalidateVisual();
    }

    /// <summary>
    /// Committing a recolor clears the recoloring flag before the colors are written, and stores
    /// the color that was active until now so a later discard can restore it.
    /// </summary>
    private void ApplyRecolorAllColor(ColorRGBW color)
    {
        IsRecoloringAll = false;
        OldColor = CopyHelper.Create(StripAnimation.Color);
        StripAnimation.Color = color;
        // Each color map entry gets its own copy of the color, so editing one entry afterwards
        // does not change the animation color or the other entries.
        foreach (var toneKey in StripAnimation.ColorMap) toneKey.Color = CopyHelper.Create(color);
    }

    private void invertDirectionButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (ParentToolWindow is not StripAnimationWindow animationWindow) return;

        animationWindow.InvertDirection();
    }

    private void invertAnimationButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (ParentToolWindow is not StripAnimationWindow animationWindow) return;

        animationWindow.InvertAnimation();
    }

    #region Frame Canvas Context Menu

    private void StripAnimationUC_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (ParentToolWindow is not StripAnimationWindow animationWindow) return;
        animationWindow.OnPointerPressed(e);
    }

    #endregion

    #region Palette Canvas Context Menu

    #endregion

}
