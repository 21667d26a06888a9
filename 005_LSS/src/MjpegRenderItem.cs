/*
 * Samples a decoded frame into LED strip colors and, when asked, builds a possibly mirrored
 * preview bitmap from it. The constructor only captures settings and locked memory pools, and
 * ReadItems does all the work. ReadItems maps each point of each strip layout into the frame held
 * in MainBuffer and copies that pixel's bytes onto the point. It then builds each strip's color
 * frame, adjusts it, sets its alpha and stores it in the shared LedStripSet. Next it decodes
 * MainBuffer or ToSaveBuffer into a bitmap for the blend list, and each return unlocks the pools
 * through ReleasePools.
 */
using FenbeRa.Performance.Memory;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public sealed partial class MjpegRenderItem : ExtensionBase
{
	/// <summary>
	/// Only stores its arguments; nothing is sampled, decoded or unlocked until ReadItems runs.
	/// </summary>
	public MjpegRenderItem(

		ITimelineItem sourceLayer,

		LedSnapshot particlesPerformer,
		ColorAdjustment rgbRenderer,
		double vfov,
		byte depthOfField,
		SKRect normalizedWindow,
		bool flipHorizFloat,
		bool flipVertFloat,
		SKRect depthWindow,
		bool isVideoDecoding,

		MemoryPoolHandler mph,
		IMemoryPool mainBuffer,
		IMemoryPool toSaveBuffer,
		long runningTime,
		int videoEncodingWidthUpsampled,
		int videoEncodingHeightUpsampled,
		int workingWidthPseudo,
		int workingHeightPseudo,
		int frame,
		double highResPseudoFrame,
		int lowResPseudoFrameInt,

		int highResPseudoFrameInt,

		int sampleWidth,
		int sampleHeight)
	{

		SourceLayer = sourceLayer;

		ParticlesPerformer = particlesPerformer;
		RGBRenderer = rgbRenderer;
		VFOV = vfov;
		DepthOfField = depthOfField;
		DepthWindow = depthWindow;
		FlipHorizFloat = flipHorizFloat;
		FlipVertFloat = flipVertFloat;
		NormalizedWindow = normalizedWindow;
		IsVideoDecoding = isVideoDecoding;

		MPH = mph;
		MainBuffer = mainBuffer;
		ToSaveBuffer = toSaveBuffer;
		RunningTime = runningTime;
		VideoEncodingWidthUpsampled = videoEncodingWidthUpsampled;
		VideoEncodingHeightUpsampled = videoEncodingHeightUpsampled;
		Frame = frame;
		WorkingWidthPseudo = workingWidthPseudo;
		WorkingHeightPseudo = workingHeightPseudo;
		HighResPseudoFrame = highResPseudoFrame;
		LowResPseudoFrameInt = lowResPseudoFrameInt;

		HighResPseudoFrameInt = highResPseudoFrameInt;

		SampleWidth = sampleWidth;
		SampleHeight = sampleHeight;

	}

	/// <summary>
	/// Handed, together with the preview bitmap, to the BlendSample added by ReadItems.
	/// </summary>
	private ITimelineItem SourceLayer;

	/// <summary>
	/// Supplies the strip layouts whose points are colored from the frame.
	/// </summary>
	private LedSnapshot ParticlesPerformer;
	private ColorAdjustment RGBRenderer;
	private double VFOV;
	/// <summary>
	/// Applied as the alpha of every built strip color frame.
	/// </summary>
	private byte DepthOfField;
	/// <summary>
	/// Only its orientation is used here: a Right less than Left or a Bottom less than Top mirrors
	/// the preview on that axis.
	/// </summary>
	private SKRect DepthWindow;
	private bool FlipHorizFloat;
	private bool FlipVertFloat;
	/// <summary>
	/// Sub-rectangle of point space that is stretched over the SampleWidth by SampleHeight sample
	/// grid.
	/// </summary>
	private SKRect NormalizedWindow;
	private bool IsVideoDecoding;

	private MemoryPoolHandler MPH;
	/// <summary>
	/// Frame with 4 bytes per sample, read by the strip sampling and, when video decoding, by the
	/// preview.
	/// </summary>
	private IMemoryPool MainBuffer;
	/// <summary>
	/// Preview source when not video decoding; it may be the same pool as MainBuffer, which
	/// ReleasePools accounts for.
	/// </summary>
	private IMemoryPool ToSaveBuffer;
	private long RunningTime;
	private int VideoEncodingWidthUpsampled;
	private int VideoEncodingHeightUpsampled;
	private int Frame;
	private int WorkingWidthPseudo;
	private int WorkingHeightPseudo;
	private double HighResPseudoFrame;
	private int LowResPseudoFrameInt;

	private int HighResPseudoFrameInt;

	private int SampleWidth;
	private int SampleHeight;

	/// <summary>
	/// Strip sampling runs only when state is non-null, and the preview is built only when list is
	/// non-null, but the pools are unlocked in every case.
	/// </summary>
	public override void ReadItems(ref LedStripSet state, ref List<BlendSample> list)
	{
		if (state != null)
		{
			if (ApplicationController.GetInstance().Context.UseParallel)
			{
				// Stride of one sample row: 4 bytes per sample, so a SampleWidth of 64 gives 256
				// bytes.
				int rowBytes = 4 * SampleWidth;

				// Materialized so each entry has a fixed index; each chunk reports its starting
				// offset into this list.
				List<KeyValuePair<int, StripLayout>> entries = ParticlesPerformer.GetStrips().ToList();

				// Workers write results by index instead of into state, so they never touch state,
				// and the later loop applies strips in entry order.
				int[] resultKeys = new int[entries.Count];
				ColorCell?[] resultFrames = new ColorCell?[entries.Count];

				Parallel.ForEach(
					ChunkIterators.ChunkKeyValueTuples(entries, ChunkIterators.DefaultChunkSize),
					new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
					chunk =>
					{
						IList<KeyValuePair<int, StripLayout>> items = chunk.Item1;
						int offset = chunk.Item2;

						for (int j = 0; j < items.Count; j++)
						{
							KeyValuePair<int, StripLayout> item = items[j];

							int id = item.Key;

							StripLayout handle = item.Value;

							foreach (PixelGroup2 iSurface in item.Value.Entries())
							{
								List<Vertex> points = iSurface.GetPoints();

								for (int i = 0; i < iSurface.GetPointCount(); i++)
								{
									Vertex parametric_point = points[i];

									float x_norm = parametric_point.X;
									float y_norm = parametric_point.Y;

									// Maps the window onto 0..1: with Left 0.25 and Width 0.5, an
									// X of 0.5 becomes 0.5 and an X of 0.8 becomes 1.1. A zero,
									// negative or tiny width skips the division and puts every
									// point at the window's Left.
									if (NormalizedWindow.Width > 0.0001f)
									{
										x_norm = (float)(x_norm - NormalizedWindow.Left) / (float)(NormalizedWindow.Width);
									}
									else
									{
										x_norm = (float)(NormalizedWindow.Left);
									}

									// Flips within the mapped range, so 0.2 becomes 0.8.
									if (FlipHorizFloat)
									{
										x_norm = 1f - x_norm;
									}

									if (NormalizedWindow.Height > 0.0001f)
									{
										y_norm = (float)(y_norm - NormalizedWindow.Top) / (float)(NormalizedWindow.Height);
									}
									else
									{
										y_norm = (float)(NormalizedWindow.Top);
									}

									if (FlipVertFloat)
									{
										y_norm = 1f - y_norm;
									}

									// Truncates toward zero: with SampleWidth 64, 0.5 gives 32 and
									// 1.1 gives 70, and a value between -1/64 and 0 still gives 0.
									int would_be_row = (int)(x_norm * SampleWidth);
									int would_be_column = (int)(y_norm * SampleHeight);

									// Points outside the grid keep their previous color bytes
									// rather than being clamped to an edge.
									if (would_be_row >= 0 && would_be_row < SampleWidth && would_be_column >= 0 && would_be_column < SampleHeight)
									{
										// Bytes are Mode, Red, Green, Blue; sample 32 in row 10
										// with 256-byte rows starts at 10*256+128 = 2688.
										int idx = would_be_column * rowBytes + would_be_row * 4;
										parametric_point.Mode = MainBuffer.Buffer[idx];
										parametric_point.Red = MainBuffer.Buffer[idx + 1];
										parametric_point.Green = MainBuffer.Buffer[idx + 2];
										parametric_point.Blue = MainBuffer.Buffer[idx + 3];

										// Every point of the strip is written back before
										// BuildColorFrames reads the layout, so sampling must
										// finish before the frame is built.
										iSurface.GetPoints()[i] = parametric_point;
									}
								}
							}

							// A null result leaves this strip out of state.
							var surface = LedStrip.BuildColorFrames(handle);

							if (surface != null)
							{
								// Adjustment happens before the alpha is set, once per strip.
								RGBRenderer.ApplyAdjustments(surface.GetColors());

								surface.SetAlpha(DepthOfField);
							}

							resultKeys[offset + j] = id;
							resultFrames[offset + j] = surface;
						}
					});

				// Runs on the calling thread after Parallel.ForEach returns, so SetStrip is called
				// one strip at a time in entry order.
				for (int k = 0; k < entries.Count; k++)
				{
					int id = resultKeys[k];
					var surface = resultFrames[k];

					if (surface != null)
					{
						state.SetStrip(id, surface);
					}
				}
			}
			else
			{
				int totalCount = 4 * SampleWidth;

				// Sequential form of the same mapping, storing each strip into state as soon as it
				// is built.
				foreach (KeyValuePair<int, StripLayout> item in ParticlesPerformer.GetStrips())
				{
					int id = item.Key;

					StripLayout handle = item.Value;

					foreach (PixelGroup2 iSurface in item.Value.Entries())
					{
						iSurface.GetPoints();

						for (int i = 0; i < iSurface.GetPointCount(); i++)
						{
							Vertex parametric_point = iSurface.GetPoints()[i];

							float x_norm = parametric_point.X;
							float y_norm = parametric_point.Y;

							if (NormalizedWindow.Width > 0.0001f)
							{
								x_norm = (float)(x_norm - NormalizedWindow.Left) / (float)(NormalizedWindow.Width);
							}
							else
							{
								x_norm = (float)(NormalizedWindow.Left);
							}

							if (FlipHorizFloat)
							{
								x_norm = 1f - x_norm;
							}

							if (NormalizedWindow.Height > 0.0001f)
							{
								y_norm = (float)(y_norm - NormalizedWindow.Top) / (float)(NormalizedWindow.Height);
							}
							else
							{
								y_norm = (float)(NormalizedWindow.Top);
							}

							if (FlipVertFloat)
							{
								y_norm = 1f - y_norm;
							}

							int would_be_row = (int)(x_norm * SampleWidth);
							int would_be_column = (int)(y_norm * SampleHeight);

							if (would_be_row >= 0 && would_be_row < SampleWidth && would_be_column >= 0 && would_be_column < SampleHeight)
							{
								int idx = would_be_column * totalCount + would_be_row * 4;
								parametric_point.Mode = MainBuffer.Buffer[idx];
								parametric_point.Red = MainBuffer.Buffer[idx + 1];
								parametric_point.Green = MainBuffer.Buffer[idx + 2];
								parametric_point.Blue = MainBuffer.Buffer[idx + 3];

								iSurface.GetPoints()[i] = parametric_point;
							}
						}
					}

					var surface = LedStrip.BuildColorFrames(handle);

					if (surface != null)
					{
						RGBRenderer.ApplyAdjustments(surface.GetColors());

						surface.SetAlpha(DepthOfField);

						state.SetStrip(id, surface);
					}

				}
			}
		}

		// With no blend list no preview is made, but the pools still have to be unlocked.
		if (list == null)
		{
			ReleasePools();

			return;
		}

		SKBitmap bitmapToAdd;

		// Video decoding reads MainBuffer at the upsampled encoding size; otherwise ToSaveBuffer
		// at the working size. Both are decoded into a square VideoPreviewSize bitmap, then
		// stretched to the upsampled encoding size.
		if (IsVideoDecoding)
		{
			if (MainBuffer == null)
			{
				ReleasePools();

				return;
			}

			int upsampled = ApplicationController.GetInstance().Context.VideoPreviewSize;

			// A frame larger than this square on either axis is cut off by TurboJpegSlowDecoding,
			// and a smaller one leaves the remaining pixels as allocated.
			var upBitmap = new SKBitmap(upsampled, upsampled, false);

			TurboJpegSlowDecoding(upBitmap, MainBuffer, VideoEncodingWidthUpsampled, VideoEncodingHeightUpsampled);

			bitmapToAdd = new SKBitmap(VideoEncodingWidthUpsampled, VideoEncodingHeightUpsampled, false);

			var rect = new SKRect(0, 0, bitmapToAdd.Width, bitmapToAdd.Height);

			bool flipHoriz = DepthWindow.Right < DepthWindow.Left;
			bool flipVert = DepthWindow.Bottom < DepthWindow.Top;


			using (var subcanvas = new SKCanvas(bitmapToAdd))
			{
				subcanvas.Clear(SKColors.Transparent);

				using var paint = new SKPaint();
				paint.Color = SKColors.White;
				paint.Style = SKPaintStyle.Fill;

				// Translating by the full size and then scaling by -1 mirrors in place: with a
				// width of 100, x 0 lands at 100 and x 100 at 0.
				subcanvas.Translate(
					flipHoriz ? rect.Width : 0f,
					flipVert ? rect.Height : 0f);
				subcanvas.Scale(
					flipHoriz ? -1 : 1,
					flipVert ? -1 : 1
					);
				// Stretches the whole square preview over the full target rectangle.
				subcanvas.DrawBitmap(upBitmap, rect, paint);
			}
		}
		else
		{
			// This branch needs ToSaveBuffer even when MainBuffer is present.
			if (ToSaveBuffer == null)
			{
				ReleasePools();

				return;
			}


			int upsampled = ApplicationController.GetInstance().Context.VideoPreviewSize;

			var upBitmap = new SKBitmap(upsampled, upsampled, false);

			TurboJpegSlowDecoding(upBitmap, ToSaveBuffer, WorkingWidthPseudo, WorkingHeightPseudo);

			bitmapToAdd = new SKBitmap(VideoEncodingWidthUpsampled, VideoEncodingHeightUpsampled, false);

			var rect = new SKRect(0, 0, bitmapToAdd.Width, bitmapToAdd.Height);

			bool flipHoriz = DepthWindow.Right < DepthWindow.Left;
			bool flipVert = DepthWindow.Bottom < DepthWindow.Top;

			using (var subcanvas = new SKCanvas(bitmapToAdd))
			{
				subcanvas.Clear(SKColors.Transparent);

				using var paint = new SKPaint();
				paint.Color = SKColors.White;
				paint.Style = SKPaintStyle.Fill;

				subcanvas.Translate(
					flipHoriz ? rect.Width : 0f,
					flipVert ? rect.Height : 0f);
				subcanvas.Scale(
					flipHoriz ? -1 : 1,
					flipVert ? -1 : 1
					);
				subcanvas.DrawBitmap(upBitmap, rect, paint);
			}
		}


		// The pools are unlocked only after every read from them is done.
		list.Add(new BlendSample(SourceLayer, bitmapToAdd));
		ReleasePools();

	}


	/// <summary>
	/// Copies a decoded frame (width x height samples, 4 bytes each in Mode, Red, Green, Blue
	/// order, row-major, as the sampling above reads them) into the bitmap one pixel at a time;
	/// what lies outside either is left as it is.
	/// </summary>
	private static void TurboJpegSlowDecoding(SKBitmap bitmap, IMemoryPool buffer, int width, int height)
	{
		byte[] data = buffer.Buffer;
		for (int y = 0; y < Math.Min(height, bitmap.Height); y++)
		{
			for (int x = 0; x < Math.Min(width, bitmap.Width); x++)
			{
				// The stride is the frame width, not the bitmap width, so frame columns beyond the
				// bitmap are skipped, not wrapped onto the next row.
				int idx = (y * width + x) * 4;
				// Stops the whole copy at the first sample past the buffer's end, leaving the
				// remaining pixels untouched.
				if (idx + 3 >= data.Length)
					return;
				// The Mode byte is not used; the three-argument SKColor is fully opaque.
				bitmap.SetPixel(x, y, new SKColor(data[idx + 1], data[idx + 2], data[idx + 3]));
			}
		}
	}

	/// <summary>
	/// Unlocks each distinct pool once: when both fields refer to the same pool it is unlocked a
	/// single time, and null fields are skipped.
	/// </summary>
	private void ReleasePools()
	{
		if (MainBuffer != null)
		{
			if (ToSaveBuffer == null || ToSaveBuffer == MainBuffer)
			{
				MPH.UnlockPool(MainBuffer);
			}
			else
			{
				MPH.UnlockPool(MainBuffer);
				MPH.UnlockPool(ToSaveBuffer);
			}

		}
		else if (ToSaveBuffer != null)
		{
			MPH.UnlockPool(ToSaveBuffer);
		}
	}
}
