/*
 * Skia canvas that passes all drawing and pointer input for the animation frames strip to its
 * owning StripAnimationUC, which must be set through ParentUC first. Rendering runs inside a read
 * lock from LockManager.Instance, and press, move and release handlers run inside a write lock.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Styling;
using Avalonia.Interactivity;

using FenbeRa.SystemUtils;

using SkiaSharp;
using FenbeRa;

namespace LSS.GUI.Tools
{
    public class StripAnimationFramesCanvas : LSSCanvas
    {
        /// <summary>
        /// Backing field; while null, the canvas draws nothing and ignores pointer input apart from
        /// taking focus.
        /// </summary>
        StripAnimationUC? parentUC;

        public StripAnimationFramesCanvas()
        {
            ParentUC = null;
        }

        public StripAnimationUC? ParentUC
        {
            get => parentUC;
            set
            {
                parentUC = value;
            }
        }

        public override void OnRender(SKCanvas canvas, Rect bounds)
        {
            if (ParentUC != null)
            {
                // The read lock is held only while the parent draws, and the using block releases
                // it even if DrawFrames throws.
                using (LockManager.Instance.ReadLock())
                {
                    ParentUC.DrawFrames(canvas, bounds);
                }
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
        {
            this.Focus();

            if (ParentUC != null)
            {
                // Pointer handlers take the write lock rather than the read lock used for
                // rendering.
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
}
