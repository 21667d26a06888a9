/*
 * Projects a text bitmap onto LED strip points and, on request, draws a preview of it. Process
 * first calls PrepareTextConfig, which maps each strip point's normalized position through crop,
 * mirroring and a type-dependent zoom and offset into the text bitmap, then samples its color.
 * Each strip path is then built into a ColorFrame, tinted with mColor and adjusted, and stored in
 * the render state under its key, in parallel or sequentially per the application setting. When a
 * thumbnail list is supplied, the text is also drawn tinted into an LED-sized bitmap, mirrored
 * when the object crop is reversed, and added with the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.Performance;
using SkiaSharp;
using static FenbeRa.Bitmaps.PixelInterpolation.PixelInterpolator;

public sealed class TextAnimationRenderer : RuleBase
{
	private IHasRect mOwner;
	private LayerCollection mObjects;
	private ColorAdjustments mColorAdjustments;
	private SKBitmap mBitmap;
	/// <summary>
	/// Scroll progress for Scrolling: at 0 the text sits just past the right edge, at 1 just past
	/// the left edge.
	/// </summary>
	private float mTextLength;
	private int mWidthInLEDs;
	private int mHeightInLEDs;
	/// <summary>
	/// Normalized point region that maps to 0..1; an axis narrower than 0.0001 collapses every
	/// point to the region's Left or Top.
	/// </summary>
	private SKRect mNormalizedVertexOffsetsCrop;
	private bool mMirrorHorizontal;
	private bool mMirrorVertical;
	/// <summary>
	/// Only the direction of this rectangle is used: reversed edges mirror the thumbnail.
	/// </summary>
	private SKRect mObjectCrop;
	private IGText.TextAnimationType mType = IGText.TextAnimationType.Unknown;
	private ColorRGBW mColor = ColorRGBWs.White;
	private float mScale = 1f;

	public TextAnimationRenderer(
		IHasRect owner,
		LayerCollection objects,
		ColorAdjustments colorAdjustments,
		SKBitmap bitmap,
		float textLength,
		IGText.TextAnimationType type,
		int widthInLEDs,
		int heightInLEDs,
		float scale,
		ColorRGBW color,
		SKRect normalizedVertexOffsetsCrop,
		bool mirrorHorizontal,
		bool mirrorVertical,
		SKRect objectCrop)
	{
		mOwner = owner;
		mObjects = objects;
		mColorAdjustments = colorAdjustments;

		mBitmap = bitmap;
		mTextLength = textLength;
		mType = type;

		mWidthInLEDs = widthInLEDs;
		mHeightInLEDs = heightInLEDs;

		mScale = scale;
		mColor = color;
		mNormalizedVertexOffsetsCrop = normalizedVertexOffsetsCrop;
		mMirrorHorizontal = mirrorHorizontal;
		mMirrorVertical = mirrorVertical;
		mObjectCrop = objectCrop;
	}

	/// <summary>
	/// Frames are written to state even when inoutBitmaps is null; the thumbnail is an optional
	/// extra.
	/// </summary>
	public override void Process(ref RenderContext state, ref List<ThumbnailPair> inoutBitmaps)
	{
		// Prepare a text configuration image
		PrepareTextConfig();

		// Each chunk writes to its own absolute slots (offset + i) in the arrays, so chunks never
		// share an index; SetFrame then runs in list order on the calling thread after all chunks
		// finish.
		if (ApplicationHost.GetInstance().Context.UseParallel)
		{
			var list = mObjects.GetStripPaths().ToList();
			int[] resolvedKeys = new int[list.Count];
			ColorFrame[] resolvedLayers = new ColorFrame[list.Count];

			Parallel.ForEach(ParallelHelper.PartitionWithOffsets(list, ParallelHelper.EqualPartitionSize), new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount }, chunk =>
			{
				IList<KeyValuePair<int, StripPath>> items = chunk.Item1;
				int offset = chunk.Item2;

				for (int i = 0; i < items.Count; i++)
				{
					var kv = items[i];
					var id = kv.Key;
					var path = kv.Value;

					ColorFrame frame = LedStrip.BuildFrame(path);

					if (frame != null)
					{
						// Tint comes before the adjustments, in the same order as the sequential
						// branch.
						ColorAdjustments.ApplyMaxComponentRgbwTint(mColor, frame.GetStrips());
						mColorAdjustments.ApplyAdjustments(frame.GetStrips());
						resolvedKeys[offset + i] = id;
						resolvedLayers[offset + i] = frame;
					}
				}
			});

			for (int i = 0; i < list.Count; i++)
			{
				var id = resolvedKeys[i];
				var frame = resolvedLayers[i];

				// Slots whose path built no frame stay null and are skipped, so their default key
				// of 0 is never used.
				if (frame != null)
				{
					state.SetFrame(id, frame);
				}
			}
		}
		else
		{
			foreach (var kv in mObjects.GetStripPaths())
			{
				var id = kv.Key;
				var path = kv.Value;

				ColorFrame frame = LedStrip.BuildFrame(path);

				if (frame != null)
				{
					ColorAdjustments.ApplyMaxComponentRgbwTint(mColor, frame.GetStrips());
					mColorAdjustments.ApplyAdjustments(frame.GetStrips());
					state.SetFrame(id, frame);
				}
			}
		}

		if (inoutBitmaps == null)
		{
			return;
		}

		SKBitmap bitmapToRender = null;
		SKCanvas canvasForBitmap = null;

		if (bitmapToRender == null)
		{
			// One pixel per LED, so the preview has the panel's resolution.
			bitmapToRender = new SKBitmap(mWidthInLEDs, mHeightInLEDs, false);
			canvasForBitmap = new SKCanvas(bitmapToRender);
		}

		// Only SideBySide and Scrolling draw anything; any other type leaves the bitmap as
		// created.
		switch (mType)
		{
			case IGText.TextAnimationType.SideBySide:
				DrawConfig_SideBySide(bitmapToRender, canvasForBitmap);
				break;
			case IGText.TextAnimationType.Scrolling:
				DrawConfig_Scrolling(bitmapToRender, canvasForBitmap, mTextLength);
				break;
		}

		SKBitmap generatorBitmap = new SKBitmap(mWidthInLEDs, mHeightInLEDs, false);
		SKRect renderedBitmapRect = new SKRect(0, 0, generatorBitmap.Width, generatorBitmap.Height);
		bool mirrorHorizontal = (mObjectCrop.Right < mObjectCrop.Left);
		bool mirrorVertical = (mObjectCrop.Bottom < mObjectCrop.Top);

		using (SKCanvas renderCanvas = new SKCanvas(generatorBitmap))
		{
			renderCanvas.Clear(SKColors.Transparent);

			using (SKPaint refPaint = new SKPaint())
			{
				refPaint.Color = SKColors.White;
				refPaint.Style = SKPaintStyle.Fill;

				// Translating by the full size and then scaling by -1 maps x to width - x: with
				// width 32, pixel 0 lands at 32, so the image flips within the same rectangle.
				renderCanvas.Translate(mirrorHorizontal ? renderedBitmapRect.Width : 0, mirrorVertical ? renderedBitmapRect.Height : 0);
				renderCanvas.Scale(mirrorHorizontal ? -1 : 1, mirrorVertical ? -1 : 1);
				renderCanvas.DrawBitmap(bitmapToRender, renderedBitmapRect, refPaint);
			}
		}

		// The generated bitmap is handed to the list together with its owner.
		inoutBitmaps.Add(new ThumbnailPair(mOwner, generatorBitmap));
	}

	// Mapping vertexes
	private void PrepareTextConfig()
	{
		// Without a text bitmap the strip points keep their current colors.
		if (mBitmap == null)
		{
			return;
		}

		int w = mBitmap.Width;
		int h = mBitmap.Height;
		var pixels = mBitmap.Pixels;

		// Prepare matrix
		double xOffset = 0.0, yOffset = 0.0, zoomX = 0.0, zoomY = 0.0;

		// SideBySide fits the longer side to mScale and centers the text: a 200x50 bitmap at scale
		// 1 gives zoomX 1, zoomY 0.25, xOffset 0, yOffset 0.375.
		if (mType == IGText.TextAnimationType.SideBySide)
		{
			if (w > h)
			{
				zoomX = mScale;
				zoomY = (double)h / (double)w * mScale;
				xOffset = (1.0 - zoomX) / 2.0;
				yOffset = (1.0 - zoomY) / 2.0;
			}
			else
			{
				zoomX = (double)w / (double)h * mScale;
				zoomY = mScale;
				xOffset = (1.0 - zoomX) / 2.0;
				yOffset = (1.0 - zoomY) / 2.0;
			}
		}
		// Scrolling keeps the height at mScale and widens by aspect, then slides by mTextLength:
		// for 200x50 at scale 1, zoomX is 4, and at progress 0.5 xOffset = -4 + 5 * 0.5 = -1.5, so
		// the text spans -1.5..2.5 around the center.
		if (mType == IGText.TextAnimationType.Scrolling)
		{
			zoomX = (double)(mBitmap.Width) / (double)(mBitmap.Height) * mScale;
			zoomY = mScale;
			xOffset = -zoomX + (1.0 + zoomX) * (1.0f - mTextLength);
			yOffset = (1.0 - zoomY) / 2.0;
		}

		// Apply matrix
		if (ApplicationHost.GetInstance().Context.UseParallel)
		{
			var list = mObjects.GetStripPaths().ToList();

			// Each chunk edits only the points of its own strip paths, so no two chunks write the
			// same list.
			Parallel.ForEach(ParallelHelper.Partition(list, ParallelHelper.EqualPartitionSize), new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount }, chunk =>
			{
				foreach (var kv in chunk)
				{
					foreach (PointSeries series in kv.Value.GetRuns())
					{
						List<PositionedColor> points = series.GetPoints();

						for (int i = 0; i < series.GetPointCount(); i++)
						{
							PositionedColor point = points[i];

							float x = point.X;
							float y = point.Y;

							// Rescales the point so the crop region spans 0..1 before mirroring
							// and zoom are applied.
							if (mNormalizedVertexOffsetsCrop.Width > 0.0001f)
							{
								x = (x - mNormalizedVertexOffsetsCrop.Left) / mNormalizedVertexOffsetsCrop.Width;
							}
							else
							{
								x = mNormalizedVertexOffsetsCrop.Left;
							}

							if (mMirrorHorizontal)
							{
								x = 1.0f - x;
							}

							if (mNormalizedVertexOffsetsCrop.Height > 0.0001f)
							{
								y = (y - mNormalizedVertexOffsetsCrop.Top) / mNormalizedVertexOffsetsCrop.Height;
							}
							else
							{
								y = mNormalizedVertexOffsetsCrop.Top;
							}

							if (mMirrorVertical)
							{
								y = 1.0f - y;
							}

							// Converts to text-bitmap pixels: in the SideBySide example, x 0.5
							// gives (0.5 - 0) / 1 * 200 = 100 and y 0.5 gives (0.5 - 0.375) / 0.25
							// * 50 = 25.
							var cfgX = (x - xOffset) / zoomX * w;
							var cfxY = (y - yOffset) / zoomY * h;

							int xx = (int)cfgX;
							int yy = (int)cfxY;

							// A one-pixel margin guarantees both horizontal neighbours exist, and
							// the normalized point must lie within 0..1; points that fail keep
							// their previous color.
							if (1 <= xx && xx < (w - 1) && 1 <= yy && yy < (h - 1) &&
								!(x < 0) && !(1 < x) &&
								!(y < 0) && !(1 < y))
							{
								var pixel = pixels[yy * w + xx];
								var pixelLeft = pixels[yy * w + (xx - 1)];
								var pixelRight = pixels[yy * w + (xx + 1)];

								// Fractional part of the sample position weights the left, center
								// and right pixels; alpha becomes the point's brightness.
								var xPart = (float)(cfgX - xx);
								point.Red = Get1DValue(xPart, pixelLeft.Red, pixel.Red, pixelRight.Red);
								point.Green = Get1DValue(xPart, pixelLeft.Green, pixel.Green, pixelRight.Green);
								point.Blue = Get1DValue(xPart, pixelLeft.Blue, pixel.Blue, pixelRight.Blue);
								point.Brightness = Get1DValue(xPart, pixelLeft.Alpha, pixel.Alpha, pixelRight.Alpha);

								// The modified point is stored back into the series' list so the
								// change takes effect.
								points[i] = point;
							}
						}
					}
				}
			});
			return;
		}

		// Sequential path with the same mapping as the parallel branch.
		foreach (var kv in mObjects.GetStripPaths())
			foreach (PointSeries series in kv.Value.GetRuns())
			{
				List<PositionedColor> points = series.GetPoints();

				for (int i = 0; i < series.GetPointCount(); i++)
				{
					PositionedColor point = points[i];

					float x = point.X;
					float y = point.Y;

					if (mNormalizedVertexOffsetsCrop.Width > 0.0001f)
					{
						x = (x - mNormalizedVertexOffsetsCrop.Left) / mNormalizedVertexOffsetsCrop.Width;
					}
					else
					{
						x = mNormalizedVertexOffsetsCrop.Left;
					}

					if (mMirrorHorizontal)
					{
						x = 1.0f - x;
					}

					if (mNormalizedVertexOffsetsCrop.Height > 0.0001f)
					{
						y = (y - mNormalizedVertexOffsetsCrop.Top) / mNormalizedVertexOffsetsCrop.Height;
					}
					else
					{
						y = mNormalizedVertexOffsetsCrop.Top;
					}

					if (mMirrorVertical)
					{
						y = 1.0f - y;
					}

					var cfgX = (x - xOffset) / zoomX * w;
					var cfxY = (y - yOffset) / zoomY * h;

					int xx = (int)cfgX;
					int yy = (int)cfxY;


					if (1 <= xx && xx < (w - 1) && 1 <= yy && yy < (h - 1) &&
						!(x < 0) && !(1 < x) &&
						!(y < 0) && !(1 < y))
					{
						var pixel = pixels[yy * w + xx];
						var pixelLeft = pixels[yy * w + (xx - 1)];
						var pixelRight = pixels[yy * w + (xx + 1)];

						var xPart = (float)(cfgX - xx);
						point.Red = Get1DValue(xPart, pixelLeft.Red, pixel.Red, pixelRight.Red);
						point.Green = Get1DValue(xPart, pixelLeft.Green, pixel.Green, pixelRight.Green);
						point.Blue = Get1DValue(xPart, pixelLeft.Blue, pixel.Blue, pixelRight.Blue);
						point.Brightness = Get1DValue(xPart, pixelLeft.Alpha, pixel.Alpha, pixelRight.Alpha);

						series.GetPoints()[i] = point;
					}
				}
			}
	}

	// перекрашивание
	private void DrawConfig_SideBySide(SKBitmap sourceBitmap, SKCanvas canvas)
	{
		if (mBitmap == null)
		{
			return;
		}

		// A landscape bitmap fills the target's width and is centered vertically: 200x50 into 32x8
		// gives height 50 * 32 / 200 = 8, so y1 is 0.
		if(mBitmap.Height < mBitmap.Width)
		{
			int newBitmapHeight = mBitmap.Height * sourceBitmap.Width / mBitmap.Width;

			int x1 = 0;
			int y1 = (sourceBitmap.Height - newBitmapHeight) / 2;

			int x2 = x1 + sourceBitmap.Width;
			int y2 = y1 + newBitmapHeight;

			int sourceBitmapHalfWidth = sourceBitmap.Width / 2;
			int sourceBitmapHalfHeight = sourceBitmap.Height / 2;

			// Scales each corner about the target's center: with mScale 0.5, x1 = (0 - 16) * 0.5 +
			// 16 = 8 and x2 = (32 - 16) * 0.5 + 16 = 24.
			x1 = (int)((x1 - sourceBitmapHalfWidth) * mScale) + sourceBitmapHalfWidth;
			y1 = (int)((y1 - sourceBitmapHalfHeight) * mScale) + sourceBitmapHalfHeight;

			x2 = (int)((x2 - sourceBitmapHalfWidth) * mScale) + sourceBitmapHalfWidth;
			y2 = (int)((y2 - sourceBitmapHalfHeight) * mScale) + sourceBitmapHalfHeight;

			canvas.Clear(SKColors.Transparent);
			using (SKPaint paint = new SKPaint())
			{
				// SrcIn keeps the text's alpha but replaces its color with mColor, so only the
				// glyph shape survives.
				paint.ColorFilter = SKColorFilter.CreateBlendMode(
					mColor.ToSKColor(),
					SKBlendMode.SrcIn);
				canvas.DrawBitmap(mBitmap, new SKRect(x1, y1, x2, y2), paint);
			}
		}
		else
		{
			// Portrait or square bitmaps fill the height and are centered horizontally instead.
			int newBitmapWidth = mBitmap.Width * sourceBitmap.Height / mBitmap.Height;

			int x1 = (sourceBitmap.Width - newBitmapWidth) / 2;
			int y1 = 0;

			int x2 = x1 + newBitmapWidth;
			int y2 = y1 + sourceBitmap.Height;

			int sourceBitmapHalfWidth = sourceBitmap.Width / 2;
			int sourceBitmapHalfHeight = sourceBitmap.Height / 2;

			x1 = (int)((x1 - sourceBitmapHalfWidth) * mScale) + sourceBitmapHalfWidth;
			y1 = (int)((y1 - sourceBitmapHalfHeight) * mScale) + sourceBitmapHalfHeight;

			x2 = (int)((x2 - sourceBitmapHalfWidth) * mScale) + sourceBitmapHalfWidth;
			y2 = (int)((y2 - sourceBitmapHalfHeight) * mScale) + sourceBitmapHalfHeight;

			canvas.Clear(SKColors.Transparent);
			using (SKPaint paint = new SKPaint())
			{
				paint.ColorFilter = SKColorFilter.CreateBlendMode(
					mColor.ToSKColor(),
					SKBlendMode.SrcIn);
				canvas.DrawBitmap(mBitmap, new SKRect(x1, y1, x2, y2), paint);
			}
		}
	}

	/// <summary>
	/// Pixel-space counterpart of the Scrolling placement in PrepareTextConfig, so the preview
	/// matches the strips.
	/// </summary>
	private void DrawConfig_Scrolling(SKBitmap bitmap, SKCanvas canvasForBitmap, float textLength)
	{
		if (mBitmap == null)
		{
			canvasForBitmap.Clear(SKColors.Transparent);
			return;
		}

		// For 200x50 text in a 32x8 target at scale 1, the text is drawn 128 pixels wide and 8
		// high.
		int newImgWidth = (int)(mScale * bitmap.Width * mBitmap.Width / mBitmap.Height);
		int newImgHeight = (int)(mScale * bitmap.Height);

		// Progress 0.5 gives x1 = -128 + 160 * 0.5 = -48, so the text spans -48..80 and is
		// centered on the 32-pixel target.
		int x1 =
			(int)(-newImgWidth +
			      (float)(bitmap.Width + newImgWidth) * (1.0f - textLength));
		int y1 = (bitmap.Height - newImgHeight) / 2;

		canvasForBitmap.Clear(SKColors.Transparent);
		using (SKPaint paint = new SKPaint())
		{
			paint.ColorFilter = SKColorFilter.CreateBlendMode(
				mColor.ToSKColor(),
				SKBlendMode.SrcIn);
			canvasForBitmap.DrawBitmap(mBitmap, new SKRect(x1, y1, x1 + newImgWidth, y1 + newImgHeight), paint);
		}
	}
}
