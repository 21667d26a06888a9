using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;

/// <summary>
/// Renders an image onto the LED strips of a snapshot.
/// </summary>
public sealed class ImageRenderTask : ExtensionBase
{
	/// <summary>
	/// The timeline item the rendered sample belongs to.
	/// </summary>
	ITimelineItem fTimelineItem;
	/// <summary>
	/// The LED snapshot to render to.
	/// </summary>
	LedSnapshot fSnapshot;
	/// <summary>
	/// The color adjustment applied to the strip colors.
	/// </summary>
	ColorAdjustment fColorAdjustment;

	/// <summary>
	/// The image to render.
	/// </summary>
	SKBitmap? fBitmap;
	/// <summary>
	/// Colors for individual pixels, or null if none.
	/// </summary>
	SKColor[]? fColors;
	/// <summary>
	/// Width of the rendered sample bitmap.
	/// </summary>
	int fWidth;
	/// <summary>
	/// Height of the rendered sample bitmap.
	/// </summary>
	int fHeight;

	/// <summary>
	/// The clip rectangle and flips go to the color mapping. The flips also mirror the sample, and
	/// the opacity (0-255) applies to every strip.
	/// </summary>
	SKRect fClippingRect;
	bool fFlipHoriz;
	bool fFlipVert;
	byte fOpacity = 255;

	/// <summary>
	/// Create the render task.
	/// </summary>
	/// <param name="timelineItem">The timeline item the rendered sample belongs to.</param>
	/// <param name="snapshot">The LED snapshot to render to.</param>
	/// <param name="colorAdjustment">The color adjustment to apply.</param>
	/// <param name="pImage">The image to render; or <b>null</b> if none.</param>
	/// <param name="pColors">The colors to fill the strips with; or <b>null</b> if none.</param>
	/// <param name="width">The width of the rendered sample bitmap.</param>
	/// <param name="height">The height of the rendered sample bitmap.</param>
	/// <param name="opacity">The requested opacity (0-255).</param>
	/// <param name="clippingRect">The rectangle to clip the image to.</param>
	/// <param name="flipHoriz">Whether to flip the image horizontally.</param>
	/// <param name="flipVert">Whether to flip the image vertically.</param>
	public ImageRenderTask( ITimelineItem timelineItem, LedSnapshot snapshot, ColorAdjustment colorAdjustment, SKBitmap? pImage, SKColor[]? pColors, int width, int height, byte opacity, SKRect clippingRect, bool flipHoriz, bool flipVert)
	{
		fTimelineItem = timelineItem;
		fSnapshot = snapshot;
		fColorAdjustment = colorAdjustment;
		fBitmap = pImage;
		fColors = pColors;
		fWidth = width;
		fHeight = height;
		fClippingRect = clippingRect;
		fOpacity = opacity;
		fFlipHoriz = flipHoriz;
		fFlipVert = flipVert;
	}

	/// <summary>
	/// Render the image to the strips and, if requested, add the rendered sample.
	/// </summary>
	/// <param name="strips">The strip set to fill.</param>
	/// <param name="samples">The list to add the rendered sample to; or <b>null</b> if none.</param>
	public override void ReadItems( ref LedStripSet strips, ref List<BlendSample> samples)
	{
		// This must run before the strip loops, which read layouts from the same snapshot.
		ColorMapper.ApplyColorMap( fColors, fBitmap.Width, fBitmap.Height, fSnapshot, fClippingRect, fFlipHoriz, fFlipVert);

		// Update the strips
		if ( ApplicationController.GetInstance().Context.UseParallel)
		{
			// The strips are listed once so each chunk writes only its own slots at its offset.
			// SetStrip is then called on one thread only.
			List<KeyValuePair<int, StripLayout>> souLaCoVos = fSnapshot.GetStrips().ToList();
			int[] affectedGenerators = new int[souLaCoVos.Count];
			// A null slot means the strip built no frames. Its generator slot stays 0 and is never
			// read.
			ColorCell?[] newEffects = new ColorCell[souLaCoVos.Count];
			Parallel.ForEach( ChunkIterators.ChunkKeyValueTuples( souLaCoVos, ChunkIterators.DefaultChunkSize), new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount },  chunk =>
			{
				IList<KeyValuePair<int, StripLayout>> items = chunk.Item1;
				int offset = chunk.Item2;
				for ( int mlIndex = 0; mlIndex < items.Count; mlIndex  ++)
				{
					KeyValuePair<int, StripLayout> el = items[mlIndex];

					ColorCell? newEffect = LedStrip.BuildColorFrames( el.Value);
					if ( newEffect != null)
					{
						fColorAdjustment.ApplyAdjustments( newEffect.GetColors());
						newEffect.SetBitmapOpacity( fOpacity);
						affectedGenerators[offset + mlIndex] = el.Key;
						newEffects[offset + mlIndex] = newEffect;
					}
				}
			});
			// Results are applied in list order, the same order the sequential branch uses.
			for ( int mlIndex = 0; mlIndex < souLaCoVos.Count; mlIndex ++)
			{
				int ie = affectedGenerators[mlIndex];
				ColorCell? newEffect = newEffects[mlIndex];
				if ( newEffect != null)
					strips.SetStrip( ie, newEffect);
			}
		}
		else
		{
			foreach ( var el in fSnapshot.GetStrips())
			{
				int ie = el.Key;
				StripLayout layout = el.Value;

				ColorCell? newEffect = LedStrip.BuildColorFrames( layout);
				if ( newEffect != null)
				{
					fColorAdjustment.ApplyAdjustments( newEffect.GetColors());
					newEffect.SetBitmapOpacity( fOpacity);
					strips.SetStrip( ie, newEffect);
				}
			}
		}

		// The strips are updated even without a sample list; only the preview sample is optional.
		if ( samples == null)
			return;

		// This bitmap is not disposed here; it goes into the sample list.
		SKBitmap sampleBitmap = new SKBitmap( fWidth, fHeight, false);
		SKRect destRect = new SKRect( 0, 0, sampleBitmap.Width, sampleBitmap.Height);
		using ( SKCanvas canvas = new SKCanvas( sampleBitmap))
		using ( SKPaint paint = new SKPaint())
		{
			canvas.Clear( SKColors.Transparent);
			paint.Color = SKColors.White;
			paint.Style = SKPaintStyle.Fill;
			if ( fBitmap != null)
			{
				// Translating by the size and then scaling by -1 mirrors about the centre. With
				// width 100, x 10 is drawn at 90.
				canvas.Translate( fFlipHoriz ? destRect.Width : 0, fFlipVert ? destRect.Height : 0);
				canvas.Scale( fFlipHoriz ? -1 : 1, fFlipVert ? -1 : 1);
				// The whole image is stretched over the full sample, whatever the clipping
				// rectangle.
				canvas.DrawBitmap( fBitmap, destRect, paint);
			}
		}
		samples.Add( new BlendSample( fTimelineItem, sampleBitmap));
	}
}
