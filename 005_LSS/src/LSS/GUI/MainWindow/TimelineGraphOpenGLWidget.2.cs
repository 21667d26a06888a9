/*
 * Draws a timeline graph on a Skia canvas by handing each render call to an attached
 * TimelineGraphUC. Both Init and Deinit clear that attachment, so it must be set again after Init,
 * and nothing is drawn while it is null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using NP.Utilities;
using SkiaSharp;

namespace LSS.GUI.MainWindow;

public class TimelineGraphOpenGLWidget : ChildGLWidget
{
    private TimelineGraphUC? timelineGraphUC;
    public TimelineGraphUC? TimelineGraphUC
    {
        get => timelineGraphUC;

        set
        {
            if (timelineGraphUC == value)
                return;

            timelineGraphUC = value;
        }
    }
    public override void Init()
    {
        base.Init();
        timelineGraphUC = null;
    }

    public override void Deinit()
    {

        timelineGraphUC = null;
        base.Deinit();
    }

    public override void OnRender(SKCanvas canvas)
    {
        // The null check and the draw run together inside one read lock scope.
        using (LockManager.Instance.ReadLock())
        {

            if (timelineGraphUC == null)
            {
                return;
            }

            timelineGraphUC.Draw(canvas);
        }
    }
}
