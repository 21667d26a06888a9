/*
 * Draws through Skia inside an Avalonia control. The Render(DrawingContext) override queues a
 * custom draw operation, which leases the Skia canvas at render time and passes it, with the
 * control's size, to the virtual OnRender that subclasses override. Render() requests a redraw
 * from any thread by moving InvalidateVisual onto the UI thread.
 */
using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Skia;
using Avalonia.Threading;
using SkiaSharp;

namespace LSS.GUI.Tools {
	public class LSSCanvas : UserControl {

		public LSSCanvas() {
			// An alpha of 1 out of 255 keeps the background all but invisible.
			Background = new SolidColorBrush(Avalonia.Media.Color.FromArgb(1,0,0,0), 1);
		}

		public void Render() {
		
			if (Dispatcher.UIThread.CheckAccess()) {
				InvalidateVisual();
			}
			else {
				Dispatcher.UIThread.InvokeAsync(()=>{
					InvalidateVisual();
				});
			}
			
		}

		public virtual void OnRender(SKCanvas canvas, Rect bounds) {
		
		}

		private  class LSSCanvasDrawOp : ICustomDrawOperation {

			private readonly LSSCanvas owner;

			public LSSCanvasDrawOp(LSSCanvas UC) {
				this.owner = UC;
			}

			public Rect Bounds => new Rect(0, 0, UC.Bounds.Width, UC.Bounds.Height);

			public LSSCanvas UC => owner;

			public void Dispose() {
				
			}

			public void Render(ImmediateDrawingContext context) {

				SKCanvas? canvas = null;

				var feature = context.TryGetFeature<ISkiaSharpApiLeaseFeature>();
				// Without the Skia lease feature, nothing is drawn.
				if (feature == null)
					return;
				using (var lease = feature.Lease()) {
					canvas = lease.SkCanvas;

					if (canvas == null)
						return;

					UC.OnRender(canvas, Bounds);
				}
			}

			public bool HitTest(Point p) => false;
			
			public bool Equals(ICustomDrawOperation? other) => false;
		}

		public override void Render(DrawingContext glContext) {

			base.Render(glContext);

			glContext.Custom(new LSSCanvasDrawOp(this));

		}
	}
}
