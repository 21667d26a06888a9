/*
 * Forwards each render pass's Skia canvas to an attached TimelineGraphUC, drawing nothing while
 * none is attached; Init and Deinit both detach it.
 */
using LSS.GUI.MainWindow;
using FenbeRa.SystemUtils;
using System.Runtime.InteropServices;

namespace LSS.GUI.MainWindow
{
    public class TimelineGraphOpenGLWidget : ChildGLWidget
    {
        private TimelineGraphUC timelineGraphUC = null;

        public TimelineGraphUC TimelineGraphUC
        {
            get => timelineGraphUC;
            set
            {
                // Casting to object forces a reference comparison, bypassing any overloaded
                // equality operator.
                if ((object)timelineGraphUC == (object)value)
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

        public override void OnRender(SkiaSharp.SKCanvas canvas)
        {
            // The read lock is held through the null check and the draw, and is released when the
            // method returns.
            using var _ = LockManager.Instance.ReadLock();

            if (timelineGraphUC == null)
                return;

            timelineGraphUC.Draw(canvas);
        }
    }
}
