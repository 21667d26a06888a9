/*
 * Shows an SKImage stretched over the whole control on a black fill, and redraws whenever a
 * different image is assigned through the Preview property.
 */
using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Skia;
using FenbeRa.SystemUtils;
using SkiaSharp;

namespace LSS.GUI.Tools {
	public class PreviewCanvas : LSSCanvas {
		private SKImage preview;

		public static readonly DirectProperty<PreviewCanvas, SKImage> PreviewProperty =
			AvaloniaProperty.RegisterDirect<PreviewCanvas, SKImage>(nameof(Preview), o => o.Preview,(o,v)=>{
				// The direct-property setter used by bindings assigns the image while holding the
				// shared write lock from LockManager.
				using(LockManager.Instance.WriteLock()) {
					o.Preview = v;
				}
			}, unsetValue: null,defaultBindingMode: Avalonia.Data.BindingMode.OneWay, enableDataValidation: false);

		public SKImage Preview
		{
			get => preview;
			set
			{
				// Assigning the same instance again raises no change and triggers no redraw.
				if (preview == value)
				{
					return;
				}

				SetAndRaise(PreviewProperty, ref preview, value);
				InvalidateVisual();
			}
		}

		public override void OnRender(SKCanvas canvas, Rect bounds) {
			Rect rect = bounds;
			var paint = new SKPaint() { IsAntialias = true, Color = SKColors.Black  };
			canvas.DrawRect(new SKRect(0,0,(float)rect.Width,(float)rect.Height), paint);

			// With no image, only the black rectangle is drawn.
			if(preview != null)
				canvas.DrawImage(preview, new SKRect(0, 0, (float)rect.Width, (float)rect.Height));
		}


	}
}
