/*
 * Passes the palette canvas's rendering and its pointer press, move and release events to the
 * StripAnimationUC in ParentUC, which draws the palette and handles the input. Unlike the frames
 * canvas, these calls go to the parent directly without taking any LockManager lock. While
 * ParentUC is still null, the canvas draws nothing and ignores pointer input.
 */
using Avalonia.Input;
using Avalonia;

using LSS.GUI;
using LSS.GUI.Tools;

using FenbeRa.SystemUtils;
using FenbeRa;

using Path = System.IO.Path;
using SD = System.Drawing;
using SM = System.Management;
using SDD = System.Diagnostics;
using SDI = System.Drawing.Imaging;

using SkiaSharp;

using LSS.GUI.Dialogs;

namespace LSS.GUI.Tools;

public class StripAnimationPaletteCanvas : LSSCanvas
{
    StripAnimationUC parentUC;

    public StripAnimationPaletteCanvas()
    {
        ParentUC = null;
    }

    public StripAnimationUC ParentUC
    {
        get { return parentUC; }
        set { parentUC = value; }
    }

    public override void OnRender(SKCanvas canvas, Rect bounds)
    {
        if (ParentUC != null)
        {
            ParentUC.DrawPalette(canvas, bounds);
        }
    }


    protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
    {
        // Focus is taken even when no parent is attached, since it happens before the null check.
        this.Focus();

        if (ParentUC != null)
        {
            ParentUC.OnPaletteCanvasPointerPressed(mouseEvent);
        }
    }


    protected override void OnPointerMoved(PointerEventArgs mouseEvent)
    {
        if (ParentUC != null)
        {
            ParentUC.OnPaletteCanvasPointerMoved(mouseEvent);
        }
    }


    protected override void OnPointerReleased(PointerReleasedEventArgs mouseEvent)
    {
        if (ParentUC != null)
        {
            ParentUC.OnPaletteCanvasPointerReleased(mouseEvent);
        }
    }
}
