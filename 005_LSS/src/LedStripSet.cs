/*
 * Keeps the per-frame list of ColorCells, one per strip id, and applies bulk colour, brightness,
 * distance and flush operations to them. SetStrip is the single insert path and works as an
 * upsert: a matching id is overwritten in place through CopyFrom, otherwise the given cell
 * instance itself is adopted. The provider constructor and MergeFrom both feed through it.
 * ApplyRenderSettings runs either chunked in parallel or in a plain loop, depending on the
 * application context. The alias block near the end forwards alternative method names to these
 * operations.
 */
global using RenderContext = LedStripSet;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeRa.Performance;

public sealed class LedStripSet
{
	/// <summary>
	/// Ids are kept unique only by SetStrip; anything added through the list returned by GetStrips
	/// skips that check.
	/// </summary>
	private List<ColorCell> strips = new List<ColorCell>();

	public LedStripSet()
	{
	}

	/// <summary>
	/// Only cell 0 of each provider strip is taken, as a clone; a strip whose first cell is null is
	/// left out.
	/// </summary>
	public LedStripSet(ILedStripProvider provider)
	{
		ClearStrips();
		foreach (LedStrip strip in provider.LEDStrips)
		{
			ColorCell cell = strip.GetCell(0);
			if (cell != null)
			{
				SetStrip(strip.Id, cell.Clone());
			}
		}
	}

	/// <summary>
	/// Returns the live list, not a copy, so callers' changes affect this set.
	/// </summary>
	public List<ColorCell> GetStrips()
	{
		return strips;
	}

	/// <summary>
	/// Linear scan that returns the first cell with a matching id, or null if none matches.
	/// </summary>
	public ColorCell FindStrip(int id)
	{
		foreach (ColorCell cell in strips)
		{
			if (cell.GetId() == id)
			{
				return cell;
			}
		}
		return null;
	}

	/// <summary>
	/// A null argument is ignored. For an id not yet present, the other set's cell instance itself
	/// is added, so both sets share that object afterwards; for an existing id, only the values are
	/// copied.
	/// </summary>
	public void MergeFrom(LedStripSet other)
	{
		if (other == null)
		{
			return;
		}
		foreach (ColorCell cell in other.strips)
		{
			SetStrip(cell.GetId(), cell);
		}
	}

	/// <summary>
	/// Example: if id 3 exists, its cell takes the new values and the argument is discarded.
	/// Otherwise the argument's id is overwritten with 3 and the argument is appended. A null cell
	/// does nothing.
	/// </summary>
	public void SetStrip(int id, ColorCell cell)
	{
		if (cell == null)
		{
			return;
		}
		ColorCell existing = FindStrip(id);
		if (existing != null)
		{
			existing.CopyFrom(cell);
			return;
		}
		cell.SetId(id);
		strips.Add(cell);
	}

	public void FlushAll()
	{
		foreach (ColorCell cell in strips)
		{
			cell.Flush();
		}
	}

	internal void SetBrightnessAll(byte brightness)
	{
		foreach (ColorCell cell in strips)
		{
			cell.SetBrightness(brightness);
		}
	}

	public void PaintSegments(List<GridCell> cells, ColorRGBW color)
	{
		// Alpha is forced to 255, so the highlight is always fully opaque whatever alpha the input
		// had.
		ColorRGBW opaque = new ColorRGBW(color.R, color.G, color.B, color.W, 255);
		foreach (ColorCell cell in strips)
		{
			foreach (PixelGroup group in cell.GetPixelGroups())
			{
				// The grid cell list is searched linearly for every pixel group.
				if (cells.Contains(group.GetGridCell()))
				{
					ColorRGBW[] colors = group.GetColors();
					for (int i = 0; i < colors.Length; i++)
					{
						colors[i] = opaque;
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the live settings to every cell: an optional colour override, then brightness, then
	/// flush, and then the visible LED distance when it is positive.
	/// </summary>
	internal void ApplyRenderSettings(LightEffectSettings settings)
	{
		RenderSettingsWorker worker = new RenderSettingsWorker();
		worker.renderSettings = settings;
		if (ApplicationController.GetInstance().Context.UseParallel)
		{
			Parallel.ForEach<(IList<ColorCell>, int)>(
				ChunkIterators.ChunkAihTuples(strips, ChunkIterators.DefaultChunkSize),
				new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
				worker.ApplyRenderSettingsRange);
			return;
		}

		int distance = ApplicationController.GetInstance().Context.Info.VisibleLEDDistance;
		// An all-zero RGBW means no colour override. For example, (0,0,0,0) leaves the colours
		// alone, while (0,0,0,1) sets every cell.
		bool hasColor = settings.RGB.R != 0 || settings.RGB.G != 0 || settings.RGB.B != 0 || settings.RGB.W != 0;
		foreach (ColorCell cell in strips)
		{
			if (hasColor)
			{
				cell.SetColor(settings.RGB);
			}
			// In this loop, brightness 255 is treated as no change and not applied.
			if (settings.Brightness != 255)
			{
				cell.SetBrightness(settings.Brightness);
			}
			cell.Flush();
			// A distance of zero or less leaves each cell's distance unchanged.
			if (0 < distance)
			{
				cell.SetDistance(distance);
			}
		}
	}

	internal void SetColorAll(ColorRGBW color)
	{
		foreach (ColorCell cell in strips)
		{
			cell.SetColor(color);
		}
	}

	internal void SetAlternateColorAll(ColorRGBW color)
	{
		foreach (ColorCell cell in strips)
		{
			cell.SetAlternateColor(color);
		}
	}

	internal void SetBrightnessById(int id, byte brightness)
	{
		ColorCell cell = FindStrip(id);
		if (cell == null)
		{
			return;
		}
		cell.SetBrightness(brightness);
	}

	public void SetDistanceAll(int distance)
	{
		// A non-positive distance is ignored.
		if (distance <= 0)
		{
			return;
		}
		foreach (ColorCell cell in strips)
		{
			cell.SetDistance(distance);
		}
	}

	public void ApplyColorToStrips(ColorRGBW color, List<GridCell> cells)
	{
		foreach (ColorCell cell in strips)
		{
			cell.ApplyColor(color, cells);
		}
	}

	public void ClearStrips()
	{
		strips.Clear();
	}

	/// <summary>
	/// Deep copy: each cell is cloned and added directly to the list, keeping its id.
	/// </summary>
	public LedStripSet Clone()
	{
		LedStripSet copy = new LedStripSet();
		foreach (ColorCell cell in strips)
		{
			copy.GetStrips().Add(cell.Clone());
		}
		return copy;
	}

	// The names the callers of RenderContext use (RenderContext is this class under another name,
	// issue 6), matched by the same code in both name sets: CrossfadeGroup ~ WeightedBlendNode,
	// ScenePreview ~ Show, RenderTask ~ RenderLoop2, the exporters ~ ShowLdmExporter.
	public void Fade(byte brightness) => SetBrightnessAll(brightness);
	public void Blend(LedStripSet other) => MergeFrom(other);
	public void AddGroup(LedStripSet other) => MergeFrom(other);
	public void SetLiveSettings(LightEffectSettings settings) => ApplyRenderSettings(settings);
	public void ApplyColor(ColorRGBW color) => SetColorAll(color);
	/// <summary>
	/// Behaves exactly like ApplyColor and overwrites every cell's colour.
	/// </summary>
	public void ApplyColorFilter(ColorRGBW color) => SetColorAll(color);
	public void ApplyBrightness(byte brightness) => SetBrightnessAll(brightness);
	/// <summary>
	/// Normalize and Commit both only flush every cell.
	/// </summary>
	public void Normalize() => FlushAll();
	public void Commit() => FlushAll();
	public List<ColorCell> GetFrames() => GetStrips();
	public List<ColorCell> hor() => GetStrips();
	public ColorCell GetStripArrayEffectFromID(int id) => FindStrip(id);
	public ColorCell GetSSFromLSandSSID(int id) => FindStrip(id);
	public ColorCell hos(int id) => FindStrip(id);
	public void Highlight(List<GridCell> cells, ColorRGBW color) => PaintSegments(cells, color);

	/// <summary>
	/// Carries the settings into the Parallel.ForEach callback. Each chunk holds its own cells, so
	/// no locking is used.
	/// </summary>
	private sealed class RenderSettingsWorker
	{
		public LightEffectSettings renderSettings;

		internal void ApplyRenderSettingsRange((IList<ColorCell>, int) range)
		{
			IList<ColorCell> chunk = range.Item1;
			// The distance and the colour test are worked out again for each chunk.
			int distance = ApplicationController.GetInstance().Context.Info.VisibleLEDDistance;
			bool hasColor = renderSettings.RGB.R != 0 || renderSettings.RGB.G != 0 || renderSettings.RGB.B != 0 || renderSettings.RGB.W != 0;
			foreach (ColorCell cell in chunk)
			{
				if (hasColor)
				{
					cell.SetColor(renderSettings.RGB);
				}
				// In this path, brightness is set on every cell, including at 255.
				cell.SetBrightness(renderSettings.Brightness);
				cell.Flush();
				if (0 < distance)
				{
					cell.SetDistance(distance);
				}
			}
		}
	}
}
