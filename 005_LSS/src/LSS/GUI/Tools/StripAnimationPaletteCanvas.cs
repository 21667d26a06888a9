/*
 * Skia canvas for the strip animation palette that forwards its render call and pointer press,
 * move and release events straight to the owning StripAnimationUC. Unlike the frames canvas, these
 * calls take no lock from LockManager here.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;

using FenbeRa;

using SkiaSharp;


namespace LSS.GUI.Tools
{
    public class StripAnimationPaletteCanvas : LSSCanvas
    {
        /// <summary>
        /// Null until assigned; while null, rendering draws nothing and pointer events are dropped.
        /// </summary>
        StripAnimationUC? parentUC;

        public StripAnimationPaletteCanvas()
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
                ParentUC.DrawPalette(canvas, bounds);
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
        {
            // Focus is taken before the null check, so a click focuses the canvas even with no
            // parent attached.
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
}
