/*
 * Serves as the frames drawing surface of a StripAnimationUC: each render and each pointer press,
 * move and release is handed to the parent held in ParentUC, which does the real work. Drawing
 * runs under the LockManager read lock and pointer handling under its write lock, so input that
 * changes shared state is kept apart from drawing. Until ParentUC is set, nothing is drawn and
 * pointer input is ignored.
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

public class StripAnimationFramesCanvas : LSSCanvas
{
    StripAnimationUC parentUC;

    public StripAnimationFramesCanvas()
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
            using (LockManager.Instance.ReadLock())
            {
                ParentUC.DrawFrames(canvas, bounds);
            }
        }
    }

    protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
    {
        // Focus is taken before the null check, so a click focuses the canvas even with no parent
        // attached.
        this.Focus();

        if (ParentUC != null)
        {
            using (LockManager.Instance.WriteLock())
            {
                ParentUC.OnFramesCanvasPointerPressed(mouseEvent);
            }
        }
    }

    protected override void OnPointerMoved(PointerEventArgs mouseEvent)
    {
        if (ParentUC != null)
        {
            using (LockManager.Instance.WriteLock())
            {
                ParentUC.OnFramesCanvasPointerMoved(mouseEvent);
            }
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs mouseEvent)
    {
        if (ParentUC != null)
        {
            using (LockManager.Instance.WriteLock())
            {
                ParentUC.OnFramesCanvasPointerReleased(mouseEvent);
            }
        }
    }
}
