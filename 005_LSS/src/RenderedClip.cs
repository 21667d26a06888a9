using LSS.Data.Scenes.StripScene;
using LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Renders one timeline clip into LED strip colors and, when asked, into a bitmap sample. ReadItems
/// loads the stored time, snapshot, source rect, options and color adjustment into a fresh
/// CanvasState and lets the effect apply itself. It then turns each strip layout into a color cell
/// through LedStrip.jom, applies the color adjustment and writes each non-null cell into the strip
/// set, either in parallel chunks or sequentially. When a sample list is passed in, ComputeSize
/// derives pixel dimensions from the scaled bounds, and the effect renders a bitmap that is added
/// together with the timeline item.
/// </summary>
public sealed class RenderedClip : ExtensionBase
{
	/// <summary>
	/// Defaults to full opacity, but the only constructor overwrites it with the level argument.
	/// </summary>
	private byte opacity = byte.MaxValue;

	private ITimelineItem timelineItem;

	private LedSnapshot snapshot;

	private ColorAdjustment colorAdjustment;

	private I2DEffect effect;

	private DigitalAnim animation;

	private double time;

	private SKRect sourceRect;

	private bool firstOption;

	private bool secondOption;

	private SKRect boundsRect;

	private float firstFactor;

	private float secondFactor;

	public RenderedClip(ITimelineItem item, LedSnapshot ledSnapshot, ColorAdjustment adjustment, I2DEffect colorEffect, DigitalAnim anim, double animTime, byte level, SKRect rect, bool optionA, bool optionB, SKRect bounds, float factorA, float factorB)
	{
		timelineItem = item;
		snapshot = ledSnapshot;
		colorAdjustment = adjustment;
		effect = colorEffect;
		sourceRect = rect;
		firstOption = optionA;
		secondOption = optionB;
		animation = anim;
		time = animTime;
		opacity = level;
		boundsRect = bounds;
		firstFactor = factorA;
		secondFactor = factorB;
	}

	public override void ReadItems(ref LedStripSet strips, ref List<BlendSample> samples)
	{
		int width = 0;
		int height = 0;
		CanvasState renderContext;
		renderContext = new CanvasState();
		renderContext.eab(time);
		renderContext.eah(snapshot);
		renderContext.eaj(sourceRect);
		renderContext.eal(firstOption);
		renderContext.ean(secondOption);
		renderContext.eaf(colorAdjustment);
		effect.ApplyToStrip(renderContext, opacity, animation);
		if (ApplicationController.GetInstance().Context.UseParallel)
		{
			// The parallel path takes its strips from the canvas state's eag() result, while the
			// sequential path reads the stored snapshot.
			List<KeyValuePair<int, StripLayout>> list = renderContext.eag().GetStrips().ToList();
			// Results go into arrays indexed by each chunk's offset, so the workers write disjoint
			// slots without locking; SetStrip is then called on the calling thread in list order.
			int[] indices = new int[list.Count];
			ColorCell[] results = new ColorCell[list.Count];
			Parallel.ForEach(ChunkIterators.ChunkKeyValueTuples(list, ChunkIterators.DefaultChunkSize), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, delegate((IList<KeyValuePair<int, StripLayout>>, int) chunk)
			{
				IList<KeyValuePair<int, StripLayout>> item = chunk.Item1;
				int offset = chunk.Item2;
				for (int i2 = 0; i2 < item.Count; i2++)
				{
					KeyValuePair<int, StripLayout> keyValuePair = item[i2];
					int key = keyValuePair.Key;
					StripLayout value = keyValuePair.Value;
					ColorCell cell = LedStrip.jom(value);
					// A null cell is still stored as null and skipped in the loop below, so it
					// never overwrites a strip.
					if (cell != null)
					{
						colorAdjustment.ApplyAdjustments(cell.iuj());
					}
					indices[offset + i2] = key;
					results[offset + i2] = cell;
				}
			});
			for (int i = 0; i < list.Count; i++)
			{
				int index = indices[i];
				ColorCell resultCell = results[i];
				if (resultCell != null)
				{
					strips.SetStrip(index, resultCell);
				}
			}
		}
		else
		{
			foreach (KeyValuePair<int, StripLayout> item in snapshot.GetStrips())
			{
				int key = item.Key;
				StripLayout value = item.Value;
				ColorCell cell = LedStrip.jom(value);
				if (cell != null)
				{
					colorAdjustment.ApplyAdjustments(cell.iuj());
					strips.SetStrip(key, cell);
				}
			}
		}
		// Passing null for samples skips both ComputeSize and the bitmap render.
		if (samples != null)
		{
			ComputeSize(out width, out height, boundsRect, firstFactor, secondFactor);
			SKBitmap sKBitmap = effect.RenderBitmap(animation, time, width, height, firstOption, secondOption);
			samples.Add(new BlendSample(timelineItem, sKBitmap));
		}
	}

	/// <summary>
	/// Scales left and top by factorA and right and bottom by factorB, then takes the absolute
	/// differences, truncated to int. Example: L=10, R=110, T=0, B=50, factorA 2, factorB 1 gives
	/// 20 and 110, so width 90, and 0 and 50, so height 50.
	/// </summary>
	private void ComputeSize(out int width, out int height, SKRect rect, float factorA, float factorB)
	{
		float num = rect.Left * factorA;
		float num2 = rect.Right * factorB;
		float num3 = rect.Top * factorA;
		float num4 = rect.Bottom * factorB;
		width = (int)((num < num2) ? (num2 - num) : (num - num2));
		height = (int)((num3 < num4) ? (num4 - num3) : (num3 - num4));
	}
}
