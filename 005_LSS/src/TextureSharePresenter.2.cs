/*
 * Each ReadItems call samples a shared texture from a named channel at every LED vertex position
 * in the snapshot, writes the colours into those vertices, rebuilds one ColorCell per strip and
 * upserts it into the LedStripSet, and then adds a mirrored preview bitmap when sampling
 * succeeded. Vertex positions are normalised through the source rectangle, optionally flipped, and
 * scaled to the receiver's pixel size. samplePoints and sampledColors are filled in the same
 * strip, group and vertex order, so they pair by index. When the receiver drops or no new frame
 * arrives for 500 ms, all vertex colours are zeroed once. A static per-channel frame counter feeds
 * a timing logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Spectra.Capture.TextureShare;

public sealed class TextureSharePresenter : ExtensionBase
{
	private ITimelineItem timelineItem;
	private LedSnapshot snapshot;
	private ColorAdjustment colorAdjustment;
	private string channelName;
	private TextureShareProcessingMode processingMode;
	private PlatformKind platform;
	private double pacingFactor;
	private int sampleTimeout;
	private byte level;
	private SKRect sourceRegion;
	private bool flipHorizontal;
	private bool flipVertical;
	/// <summary>
	/// Each array needs at least one slot for every vertex in the snapshot; the index follows the
	/// traversal order of snapshot.GetStrips().
	/// </summary>
	private SamplePoint[] samplePoints;
	private PixelColor[] sampledColors;
	/// <summary>
	/// RGBA buffer that must hold at least VideoPreviewSize × VideoPreviewSize × 4 bytes, or no
	/// preview is made.
	/// </summary>
	private byte[] previewBuffer;
	private long lastFrameNumber;
	private long lastFrameTimestamp;
	/// <summary>
	/// Set once the vertices have been zeroed, so the blanking runs only once until a new frame
	/// number arrives.
	/// </summary>
	private bool stripsCleared;
	private double lastOutputFps;
	private double lastPacingFactor;
	/// <summary>
	/// Zero means pacing has never been configured.
	/// </summary>
	private long lastPacingUpdate;

	/// <summary>
	/// One frame's sampling of a texture-share element onto the LED strips: the element, the strips,
	/// the colour adjustment, the server, how its frames are read, the source rate override and
	/// sampling window, the opacity, the element's rectangle and flips, and the element's buffers.
	/// </summary>
	public TextureSharePresenter(ITimelineItem timelineItem, LedSnapshot snapshot, ColorAdjustment colorAdjustment,
		string channelName, TextureShareProcessingMode processingMode, PlatformKind platform, double pacingFactor,
		int sampleTimeout, byte level, SKRect sourceRegion, bool flipHorizontal, bool flipVertical,
		SamplePoint[] samplePoints, PixelColor[] sampledColors, byte[] previewBuffer)
	{
		this.timelineItem = timelineItem;
		this.snapshot = snapshot;
		this.colorAdjustment = colorAdjustment;
		this.channelName = channelName;
		this.processingMode = processingMode;
		this.platform = platform;
		this.pacingFactor = pacingFactor;
		this.sampleTimeout = sampleTimeout;
		this.level = level;
		this.sourceRegion = sourceRegion;
		this.flipHorizontal = flipHorizontal;
		this.flipVertical = flipVertical;
		this.samplePoints = samplePoints;
		this.sampledColors = sampledColors;
		this.previewBuffer = previewBuffer;
	}

	/// <summary>
	/// Shared by all presenters, so the lock guards the per-channel dictionary across threads.
	/// </summary>
	private static readonly object frameLock = new object();
	private static readonly Dictionary<string, long> lastFrameByChannel = new Dictionary<string, long>();
	/// <summary>
	/// Frequency × 1000 / 1000 equals Frequency, which is one second in Stopwatch ticks, with a
	/// floor of one tick.
	/// </summary>
	private static readonly long pacingUpdateInterval = Math.Max(1L, Stopwatch.Frequency * 1000L / 1000L);

	/// <summary>
	/// A channel's first frame compares against −1, so frame 10 logs a delta of 11; frames 10 then
	/// 12 log 2. A lower number is not logged but still becomes the new last value. Any exception
	/// is swallowed.
	/// </summary>
	private static void RecordFrame(long frameNumber, string channel)
	{
		lock (frameLock)
		{
			try
			{
				if (!lastFrameByChannel.ContainsKey(channel))
				{
					lastFrameByChannel[channel] = -1L;
				}
				long previous = lastFrameByChannel[channel];
				if (frameNumber >= previous)
				{
					long delta = frameNumber - previous;
					ApplicationController.GetInstance().PresenterTimingLogger?.RecordFrameDelta(delta);
				}
				lastFrameByChannel[channel] = frameNumber;
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// A blank channel name does nothing. UpdateStrips runs even when sampling failed, so zeroed or
	/// earlier vertex colours still reach the strips; only the preview depends on success.
	/// </summary>
	public override void ReadItems(ref LedStripSet strips, ref List<BlendSample> samples)
	{
		if (string.IsNullOrWhiteSpace(channelName))
		{
			return;
		}
		bool sampled = SampleTexture(ref strips);
		UpdateStrips(ref strips);
		if (sampled)
		{
			RenderPreview(ref samples);
		}
	}

	private bool SampleTexture(ref LedStripSet strips)
	{
		// The processing mode is set on TextureShare before every read.
		TextureShare.Mode = processingMode;
		IReceiverLifecycle receiver = ApplicationController.GetInstance().TextureServerManager.GetReceiver(channelName);
		if (receiver == null)
		{
			return false;
		}

		// A missing connection or a zero size blanks all vertices and the colour buffer right
		// away, without the 500 ms grace period.
		if (!receiver.IsConnected() || receiver.GetWidth() <= 0 || receiver.GetHeight() <= 0)
		{
			foreach (KeyValuePair<int, StripLayout> entry in snapshot.GetStrips())
			{
				foreach (PixelGroup2 group in entry.Value.Entries())
				{
					List<Vertex> vertices = group.GetVertices();
					for (int i = 0; i < group.GetVertexCount(); i++)
					{
						Vertex vertex = vertices[i];
						vertex.Red = 0;
						vertex.Green = 0;
						vertex.Blue = 0;
						vertex.Mode = 0;
						group.GetVertices()[i] = vertex;
					}
				}
			}
			Array.Clear(sampledColors, 0, sampledColors.Length);
			stripsCleared = true;
			return false;
		}

		try
		{
			int width = receiver.GetWidth();
			int height = receiver.GetHeight();
			int pointIndex = 0;
			bool flipY = ResolveVerticalFlip(flipVertical);

			// Both branches walk strips, groups and vertices in the same order, one after another.
			// That order must match the write-back loop below, because the colours are read back
			// by position.
			if (ApplicationController.GetInstance().Context.UseParallel)
			{
				List<KeyValuePair<int, StripLayout>> layouts = snapshot.GetStrips().ToList();
				for (int s = 0; s < layouts.Count; s++)
				{
					StripLayout layout = layouts[s].Value;
					foreach (PixelGroup2 group in layout.Entries())
					{
						List<Vertex> vertices = group.GetVertices();
						for (int i = 0; i < group.GetVertexCount(); i++)
						{
							float x = vertices[i].X;
							float y = vertices[i].Y;
							// Example: Left 100, Width 200 and vertex x 150 give 0.25; with a
							// horizontal flip this becomes 0.75, which is pixel 1440 at a width of
							// 1920. A region width at or below 0.0001 uses Left itself instead of
							// a normalised value.
							if (sourceRegion.Width > 0.0001f)
							{
								x = (x - sourceRegion.Left) / sourceRegion.Width;
							}
							else
							{
								x = sourceRegion.Left;
							}
							if (flipHorizontal)
							{
								x = 1f - x;
							}
							if (sourceRegion.Height > 0.0001f)
							{
								y = (y - sourceRegion.Top) / sourceRegion.Height;
							}
							else
							{
								y = sourceRegion.Top;
							}
							if (flipY)
							{
								y = 1f - y;
							}
							// The cast truncates toward zero; vertices outside the region give
							// points outside the texture bounds.
							samplePoints[pointIndex] = new SamplePoint((int)(x * width), (int)(y * height));
							pointIndex++;
						}
					}
				}
			}
			else
			{
				foreach (KeyValuePair<int, StripLayout> entry in snapshot.GetStrips())
				{
					foreach (PixelGroup2 group in entry.Value.Entries())
					{
						List<Vertex> vertices = group.GetVertices();
						for (int i = 0; i < group.GetVertexCount(); i++)
						{
							float x = vertices[i].X;
							float y = vertices[i].Y;
							if (sourceRegion.Width > 0.0001f)
							{
								x = (x - sourceRegion.Left) / sourceRegion.Width;
							}
							else
							{
								x = sourceRegion.Left;
							}
							if (flipHorizontal)
							{
								x = 1f - x;
							}
							if (sourceRegion.Height > 0.0001f)
							{
								y = (y - sourceRegion.Top) / sourceRegion.Height;
							}
							else
							{
								y = sourceRegion.Top;
							}
							if (flipY)
							{
								y = 1f - y;
							}
							samplePoints[pointIndex] = new SamplePoint((int)(x * width), (int)(y * height));
							pointIndex++;
						}
					}
				}
			}

			long timestamp = Stopwatch.GetTimestamp();
			TextureFrameInfo frameInfo;
			bool received;
			// The default platform samples directly. Other platforms first refresh the pacing (at
			// most once per interval) and use paced sampling.
			if (platform == PlatformKind.Default)
			{
				received = receiver.SampleColors(samplePoints, sampledColors, timestamp, out frameInfo, sampleTimeout);
			}
			else
			{
				UpdatePacing(receiver);
				received = receiver.SampleColorsPaced(samplePoints, sampledColors, timestamp, out frameInfo, sampleTimeout);
			}
			// When no frame is received, vertices keep their last colours until 500 ms have passed
			// since the last new frame, and then they are blanked.
			if (!received)
			{
				ClearStaleStrips();
				return false;
			}

			// Logged on every successful read; a repeated frame number logs a delta of 0.
			RecordFrame(frameInfo.SourceFrameNumber, channelName);
			// Only a new frame number restarts the stale timer and re-arms the blanking.
			if (frameInfo.SourceFrameNumber != lastFrameNumber)
			{
				lastFrameNumber = frameInfo.SourceFrameNumber;
				lastFrameTimestamp = Stopwatch.GetTimestamp();
				stripsCleared = false;
			}
			// After a new frame, the timestamp was just refreshed, so this returns early.
			ClearStaleStrips();
			ApplicationController.GetInstance().PresenterTimingLogger?.RecordSourceFps(frameInfo.SourceFps);
			ApplicationController.GetInstance().PresenterTimingLogger?.RecordRawSourceFps(frameInfo.RawSourceFps);

			int colorIndex = 0;
			if (ApplicationController.GetInstance().Context.UseParallel)
			{
				List<KeyValuePair<int, StripLayout>> layouts = snapshot.GetStrips().ToList();
				for (int s = 0; s < layouts.Count; s++)
				{
					StripLayout layout = layouts[s].Value;
					foreach (PixelGroup2 group in layout.Entries())
					{
						List<Vertex> vertices = group.GetVertices();
						for (int i = 0; i < group.GetVertexCount(); i++)
						{
							PixelColor color = sampledColors[colorIndex];
							Vertex vertex = vertices[i];
							vertex.Red = color.R;
							vertex.Green = color.G;
							vertex.Blue = color.B;
							// The sampled alpha is stored in the vertex Mode.
							vertex.Mode = color.A;
							group.GetVertices()[i] = vertex;
							colorIndex++;
						}
					}
				}
			}
			else
			{
				foreach (KeyValuePair<int, StripLayout> entry in snapshot.GetStrips())
				{
					foreach (PixelGroup2 group in entry.Value.Entries())
					{
						List<Vertex> vertices = group.GetVertices();
						for (int i = 0; i < group.GetVertexCount(); i++)
						{
							PixelColor color = sampledColors[colorIndex];
							Vertex vertex = vertices[i];
							vertex.Red = color.R;
							vertex.Green = color.G;
							vertex.Blue = color.B;
							vertex.Mode = color.A;
							group.GetVertices()[i] = vertex;
							colorIndex++;
						}
					}
				}
			}
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Builds a cell per strip layout, applies the colour adjustment and level, and upserts it
	/// under the strip key. In the parallel path, workers only fill their own array slots; the
	/// SetStrip calls happen afterwards on this thread, because the set's List has no locking.
	/// Slots whose cell came back null stay null and are skipped.
	/// </summary>
	private void UpdateStrips(ref LedStripSet strips)
	{
		ParallelStripRangeWorker worker = new ParallelStripRangeWorker();
		worker.owner = this;
		if (ApplicationController.GetInstance().Context.UseParallel)
		{
			List<KeyValuePair<int, StripLayout>> layouts = snapshot.GetStrips().ToList();
			worker.stripIds = new int[layouts.Count];
			worker.stripControllers = new ColorCell[layouts.Count];
			Parallel.ForEach<(IList<KeyValuePair<int, StripLayout>>, int)>(
				ChunkIterators.ChunkKeyValueTuples(layouts, ChunkIterators.DefaultChunkSize),
				new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
				worker.ProcessStripRange);
			for (int i = 0; i < layouts.Count; i++)
			{
				int stripId = worker.stripIds[i];
				ColorCell cell = worker.stripControllers[i];
				if (cell != null)
				{
					strips.SetStrip(stripId, cell);
				}
			}
			return;
		}

		foreach (KeyValuePair<int, StripLayout> entry in snapshot.GetStrips())
		{
			ColorCell cell = LedStrip.BuildColorCell(entry.Value);
			if (cell != null)
			{
				colorAdjustment.ApplyAdjustments(cell.GetPixelGroups());
				cell.ApplyLevel(level);
				strips.SetStrip(entry.Key, cell);
			}
		}
	}

	private void RenderPreview(ref List<BlendSample> samples)
	{
		if (samples == null)
		{
			return;
		}
		try
		{
			int size = ApplicationController.GetInstance().Context.VideoPreviewSize;
			// Computed as a long to avoid int overflow. Example: size 256 gives 262144 bytes,
			// which must fit both previewBuffer and int.
			long byteCount = (long)size * size * 4L;
			if (previewBuffer == null)
			{
				return;
			}
			if (size <= 0 || byteCount <= 0L || byteCount > previewBuffer.Length || byteCount > int.MaxValue)
			{
				return;
			}

			int width, height;
			// ReadPreview fills the buffer at the requested size and reports the actual width and
			// height.
			if (!ApplicationController.GetInstance().TextureServerManager.ReadPreview(channelName, previewBuffer, size, size, Stopwatch.GetTimestamp(), out width, out height))
			{
				return;
			}
			// The copy length comes from the requested size, not the reported one. Example: a
			// reported 128×128 gives a 65536-byte pixel span, which is less than 262144, so the
			// method returns without a preview.
			int length = (int)byteCount;
			if (width <= 0 || height <= 0)
			{
				return;
			}

			// The source bitmap is disposed when the using block ends. The preview bitmap is not
			// disposed here; it is passed to the caller inside a BlendSample.
			using (SKBitmap source = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul))
			{
				SKPixmap pixmap = source.PeekPixels();
				if (pixmap == null)
				{
					return;
				}
				Span<byte> pixels = pixmap.GetPixelSpan<byte>();
				if (pixels.Length < length)
				{
					return;
				}
				previewBuffer.AsSpan(0, length).CopyTo(pixels);
				if (source.Width == 0 || source.Height == 0)
				{
					return;
				}

				SKBitmap preview = new SKBitmap(width, height, false);
				using (SKCanvas canvas = new SKCanvas(preview))
				{
					canvas.Clear(SKColors.Transparent);
					using (SKPaint paint = new SKPaint())
					{
						paint.Color = SKColors.White;
						paint.Style = SKPaintStyle.Fill;
						// Translating by the full size and then scaling by −1 mirrors the image.
						// With a width of 100, source x 10 lands at 90.
						canvas.Translate(flipHorizontal ? preview.Width : 0, flipVertical ? preview.Height : 0);
						canvas.Scale(flipHorizontal ? -1 : 1, flipVertical ? -1 : 1);
						canvas.DrawBitmap(source, new SKRect(0f, 0f, width, height), paint);
					}
				}
				samples.Add(new BlendSample(timelineItem, preview));
			}
		}
		catch (Exception)
		{
		}
	}

	private static bool ResolveVerticalFlip(bool flip)
	{
		return flip;
	}

	/// <summary>
	/// Runs at most once per pacingUpdateInterval. After the interval, ConfigurePacing is called
	/// only on the first use or when the output FPS or the pacing factor has changed; otherwise
	/// just the timestamp is renewed.
	/// </summary>
	private void UpdatePacing(IReceiverLifecycle receiver)
	{
		long now = Stopwatch.GetTimestamp();
		if (lastPacingUpdate > 0L && now - lastPacingUpdate < pacingUpdateInterval)
		{
			return;
		}
		double outputFps = ApplicationController.GetInstance().Context.OutputFPS;
		if (lastPacingUpdate > 0L && outputFps.Equals(lastOutputFps) && pacingFactor.Equals(lastPacingFactor))
		{
			lastPacingUpdate = now;
			return;
		}
		receiver.ConfigurePacing(outputFps, pacingFactor);
		lastOutputFps = outputFps;
		lastPacingFactor = pacingFactor;
		lastPacingUpdate = now;
	}

	/// <summary>
	/// Before any frame has arrived, lastFrameNumber and lastFrameTimestamp are both 0, so the
	/// elapsed time is the whole timestamp and the first call blanks at once.
	/// </summary>
	private void ClearStaleStrips()
	{
		if (stripsCleared)
		{
			return;
		}
		if (lastFrameNumber < 0L)
		{
			return;
		}
		long now = Stopwatch.GetTimestamp();
		// Converts ticks to milliseconds. Example: with a Frequency of 10,000,000 and a gap of
		// 6,000,000 ticks, the result is 600 ms, which is at least 500, so the strips are blanked.
		double elapsedMs = (now - lastFrameTimestamp) * 1000d / Stopwatch.Frequency;
		if (elapsedMs < 500d)
		{
			return;
		}

		foreach (KeyValuePair<int, StripLayout> entry in snapshot.GetStrips())
		{
			foreach (PixelGroup2 group in entry.Value.Entries())
			{
				List<Vertex> vertices = group.GetVertices();
				for (int i = 0; i < group.GetVertexCount(); i++)
				{
					Vertex vertex = vertices[i];
					vertex.Red = 0;
					vertex.Green = 0;
					vertex.Blue = 0;
					vertex.Mode = 0;
					group.GetVertices()[i] = vertex;
				}
			}
		}
		Array.Clear(sampledColors, 0, sampledColors.Length);
		stripsCleared = true;
	}

	/// <summary>
	/// The arrays are sized to the layout count. Each chunk writes only the slots from its own
	/// offset, so the workers share no slot and need no lock.
	/// </summary>
	private sealed class ParallelStripRangeWorker
	{
		public TextureSharePresenter owner;
		public int[] stripIds;
		public ColorCell[] stripControllers;

		internal void ProcessStripRange((IList<KeyValuePair<int, StripLayout>>, int) range)
		{
			IList<KeyValuePair<int, StripLayout>> chunk = range.Item1;
			// Item2 is used as this chunk's starting index in the shared arrays.
			int offset = range.Item2;
			for (int i = 0; i < chunk.Count; i++)
			{
				KeyValuePair<int, StripLayout> entry = chunk[i];
				ColorCell cell = LedStrip.BuildColorCell(entry.Value);
				if (cell != null)
				{
					owner.colorAdjustment.ApplyAdjustments(cell.GetPixelGroups());
					cell.ApplyLevel(owner.level);
					stripIds[offset + i] = entry.Key;
					stripControllers[offset + i] = cell;
				}
			}
		}
	}
}
