/*
 * Turns the Bezier segments of an LED strip into runs of vertices and fills those vertices with
 * colors sampled from an image. StripPath holds one run per usable segment, built either one
 * vertex per LED (LoadFromStrip, ReplaceSegment) or at a density derived from a percentage and the
 * segment length (SampleStrip, ResampleSegment), and each run records the strip and segment index
 * it came from. ColorMapping.ApplyColors walks every StripPath of a LayerCollection, maps each
 * vertex position to a pixel and copies that pixel's channels into the vertex. The single-segment
 * rebuilds overwrite a run that the matching full pass must already have created.
 */
global using StripLayout = StripPath;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using LSS.Data.Scenes.StripScene;
using LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;
using SkiaSharp;

public sealed class StripPath
{
	/// <summary>
	/// Kept by Clone, forced to false by ExtractFirstPoints, and not compared by AreEquivalent.
	/// </summary>
	private bool wrapped;

	private float scale = 1f;

	private List<PointSeries> runs = new List<PointSeries>();

	public StripPath(bool _wrapped, float _scale)
	{
		wrapped = _wrapped;
		scale = _scale;
	}


	public List<PointSeries> GetRuns()
	{
		return runs;
	}

	public int GetRunCount()
	{
		return runs.Count;
	}

	[System.Runtime.CompilerServices.IndexerName("_2DColorPoints_this")]
	public PointSeries this[int index]
	{
		get
		{
			return runs[index];
		}
	}

	public int GetTotalPointCount()
	{
		int num = 0;
		foreach (PointSeries item in runs)
		{
			num += item.GetPoints().Count;
		}
		return num;
	}

	public bool IsWrapped()
	{
		return wrapped;
	}

	public float GetScale()
	{
		return scale;
	}

	/// <summary>
	/// Compares run count, scale, and for each run its point count and closed flag; X and Y are
	/// compared only when _with1DPos is set, while wrapped and colors are never compared. Equal
	/// point counts keep the inner index in range for both lists.
	/// </summary>
	public static bool AreEquivalent(StripPath _data1, StripPath _data2, bool _with1DPos)
	{
		if (_data1.GetRuns().Count != _data2.GetRuns().Count)
		{
			return false;
		}
		if (_data1.GetScale() != _data2.GetScale())
		{
			return false;
		}
		for (int i = 0; i < _data1.runs.Count; i++)
		{
			PointSeries series1 = _data1[i];
			PointSeries series2 = _data2[i];
			if (series1.GetPointCount() != series2.GetPointCount())
			{
				return false;
			}
			if (series1.IsClosed() != series2.IsClosed())
			{
				return false;
			}
			if (_with1DPos)
			{
				List<Vertex> list = series1.GetPoints();
				List<Vertex> list2 = series2.GetPoints();
				int count = list.Count;
				for (int j = 0; j < count; j++)
				{
					if (list[j].X != list2[j].X || list[j].Y != list2[j].Y)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Builds a new run list from PointSeries.Clone of each run, keeping wrapped and scale.
	/// </summary>
	public StripPath Clone()
	{
		StripPath stripPath2 = new StripPath(wrapped, scale);
		foreach (PointSeries item in runs)
		{
			stripPath2.GetRuns().Add(item.Clone());
		}
		return stripPath2;
	}

	/// <summary>
	/// Keeps only the first vertex of each non-empty run: runs of 5, 0 and 3 points give two runs
	/// of one point each. Scale is kept and wrapped is cleared.
	/// </summary>
	public StripPath ExtractFirstPoints()
	{
		StripPath stripPath2 = new StripPath(_wrapped: false, scale);
		foreach (PointSeries item in runs)
		{
			if (item.GetPoints().Count != 0)
			{
				PointSeries series = item.Clone();
				Vertex item2 = series.GetPoints()[0];
				series.SetPoints(new List<Vertex>());
				series.GetPoints().Add(item2);
				stripPath2.GetRuns().Add(series);
			}
		}
		return stripPath2;
	}

	/// <summary>
	/// The strip's index in the application's strip list is looked up once so each run can point
	/// back to its source segment through BezierPointRef.
	/// </summary>
	public void LoadFromStrip(LedStrip strip)
	{
		int sindex = ApplicationHost.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);
		runs.Clear();
		for (int i = 0; i < strip.Segments.Count; i++)
		{
			LedBezierCurve segment = strip.Segments[i];
			List<Vertex> list = new List<Vertex>();
			// CountLengths runs before the checks; segments with no LEDs or no control points get
			// no run, so run index and segment index can differ.
			segment.CountLengths();
			if (segment.NumOfLEDs == 0 || segment.Points.Count == 0)
			{
				continue;
			}
			if (segment.NumOfLEDs == 1 || segment.Points.Count == 1)
			{
				System.Drawing.PointF main = segment.Points[0].Main;
				list.Add(new Vertex(main.X, main.Y));
			}
			else
			{
				// One vertex per LED at parameter j/(n-1), so the first and last LED sit on the
				// segment ends; with 5 LEDs the parameters are 0, 0.25, 0.5, 0.75 and 1. Positions
				// that GetRelPos cannot resolve are dropped, and the closed flag below takes the
				// segment's ReverseOrderOnOutput value.
				for (int j = 0; j < segment.NumOfLEDs; j++)
				{
					if (segment.GetRelPos((float)j / (float)(segment.NumOfLEDs - 1), out var result))
					{
						list.Add(new Vertex(result.X, result.Y));
					}
				}
			}
			if (list.Count > 0)
			{
				PointSeries series = new PointSeries();
				series.SetInterpolation(new BezierPointRef(sindex, i));
				series.SetClosed(segment.ReverseOrderOnOutput);
				PointSeries series2 = series;
				series2.SetPoints(list);
				runs.Add(series2);
			}
		}
	}

	public void ReplaceSegment(LedStrip strip, LedBezierCurve segm)
	{
		List<Vertex> list = new List<Vertex>();
		segm.CountLengths();
		int num = ApplicationHost.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);
		int num2 = strip.Segments.IndexOf(segm);
		// Finds the run index by counting earlier segments that LoadFromStrip would have kept:
		// with LED counts 5, 0 and 3, the third segment maps to run 1. That slot is overwritten,
		// not inserted, so it must already exist.
		int num3 = 0;
		foreach (LedBezierCurve segment in strip.Segments)
		{
			if (segment == segm)
			{
				break;
			}
			if (segment.NumOfLEDs != 0 && segment.Points.Count != 0)
			{
				num3++;
			}
		}
		// An empty target segment leaves the existing run as it was.
		if (segm.NumOfLEDs == 0 || segm.Points.Count == 0)
		{
			return;
		}
		if (segm.NumOfLEDs == 1 || segm.Points.Count == 1)
		{
			System.Drawing.PointF main = segm.Points[0].Main;
			list.Add(new Vertex(main.X, main.Y));
		}
		else
		{
			for (int i = 0; i < segm.NumOfLEDs; i++)
			{
				if (segm.GetRelPos((float)i / (float)(segm.NumOfLEDs - 1), out var result))
				{
					list.Add(new Vertex(result.X, result.Y));
				}
			}
		}
		if (list.Count <= 0)
		{
			return;
		}
		PointSeries series = new PointSeries();
		series.SetInterpolation(new BezierPointRef(num, num2));
		series.SetClosed(segm.ReverseOrderOnOutput);
		PointSeries series2 = series;
		series2.SetPoints(list);
		runs[num3] = series2;
	}

	public void SampleStrip(LedStrip strip, float perc)
	{
		int colorLEDStripIND = ApplicationHost.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);
		runs.Clear();
		for (int i = 0; i < strip.Segments.Count; i++)
		{
			LedBezierCurve segment = strip.Segments[i];
			// Unlike LoadFromStrip, only segments without control points are skipped and LED count
			// plays no part. A run is added even if every GetRelPos call fails, leaving its list
			// empty, and the closed flag is not set.
			if (segment.Points.Count == 0)
			{
				continue;
			}
			List<Vertex> list = new List<Vertex>();
			float num = (float)segment.CountLengths();
			// Vertex count is perc percent of 1000 times the segment length, divided by the square
			// root of 2: for perc 10 and length 0.5 that gives 0.1 * 1000 * 0.5 / 1.414 ≈ 35.4,
			// rounded to 35. A result of 0 or 1 falls back to the first control point alone.
			int num2 = (int)Math.Round((double)(perc / 100f * 1000f * num / (float)Math.Sqrt(2.0)));
			if (num2 <= 1)
			{
				System.Drawing.PointF main = segment.Points[0].Main;
				list.Add(new Vertex(main.X, main.Y));
			}
			else
			{
				for (int j = 0; j < num2; j++)
				{
					if (segment.GetRelPos((float)j / (float)(num2 - 1), out var result))
					{
						list.Add(new Vertex(result.X, result.Y));
					}
				}
			}
			PointSeries series = new PointSeries();
			series.SetInterpolation(new BezierPointRef(colorLEDStripIND, i));
			series.SetPoints(list);
			PointSeries item = series;
			runs.Add(item);
		}
	}

	public void ResampleSegment(LedStrip strip, LedBezierCurve segm, float perc)
	{
		int colorLEDStripIND = ApplicationHost.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);
		int num = strip.Segments.IndexOf(segm);
		// Counts earlier segments that have control points, the same rule SampleStrip uses, to
		// find which run to overwrite.
		int num2 = 0;
		foreach (LedBezierCurve segment in strip.Segments)
		{
			if (segment == segm)
			{
				break;
			}
			if (segment.Points.Count != 0)
			{
				num2++;
			}
		}
		List<Vertex> list = new List<Vertex>();
		float num3 = (float)segm.CountLengths();
		int num4 = (int)Math.Round((double)(perc / 100f * 1000f * num3 / (float)Math.Sqrt(2.0)));
		if (num4 <= 1)
		{
			System.Drawing.PointF main = segm.Points[0].Main;
			list.Add(new Vertex(main.X, main.Y));
		}
		else
		{
			for (int i = 0; i < num4; i++)
			{
				if (segm.GetRelPos((float)i / (float)(num4 - 1), out var result))
				{
					list.Add(new Vertex(result.X, result.Y));
				}
			}
		}
		PointSeries series = new PointSeries();
		series.SetInterpolation(new BezierPointRef(colorLEDStripIND, num));
		series.SetPoints(list);
		PointSeries item = series;
		runs[num2] = item;
	}

	/// <summary>
	/// Keeps this path's positions and takes Red, Green, Blue, White and Brightness from the vertex
	/// at the same run and point index in _refD; extra runs or points on either side are left
	/// alone. A run of 4 points against a reference run of 3 gets colors for its first 3 only.
	/// </summary>
	internal void CopyColorsFrom(StripPath _refD)
	{
		for (int i = 0; i < runs.Count; i++)
		{
			if (i >= _refD.GetRunCount())
			{
				break;
			}
			List<Vertex> list = runs[i].GetPoints();
			List<Vertex> list2 = _refD.runs[i].GetPoints();
			int count = list.Count;
			for (int j = 0; j < count; j++)
			{
				if (j >= list2.Count)
				{
					break;
				}
				Vertex color2 = list[j];
				Vertex color3 = list2[j];
				list[j] = new Vertex(color2.X, color2.Y, color3.Red, color3.Green, color3.Blue, color3.White, color3.Brightness);
			}
		}
	}

    // Names the StripLayout callers use (joined from src/StripLayout.cs).
    public List<PixelGroup2> Entries() => GetRuns();
    public int EntryCount() => GetRunCount();
    public int TotalPointCount() => GetTotalPointCount();
    public bool IsReversed() => IsWrapped();
    public float Spacing() => GetScale();
    public static bool AreEqual(StripLayout a, StripLayout b, bool comparePositions) => AreEquivalent(a, b, comparePositions);
    internal void CopyPointsFrom(StripLayout other) => CopyColorsFrom(other);
    // The names the strip scene renderer and the Ethernet mapping walk the runs by.
    public List<PointSeries> dsp() => GetRuns();
    public List<PixelGroup2> GetPixelGroups() => GetRuns();
}

internal sealed class ColorMapping
{
	/// <summary>
	/// _pixels is read row-major as _w by _h, at index row * _w + column. When the context's
	/// UseParallel flag is set, the pairs from lox() are copied into a list and handed to
	/// ParallelHelper.hlc, and each resulting work item runs the same per-point mapping as the
	/// sequential branch over its own list, with at most one worker per processor; the int in each
	/// work item is ignored.
	/// </summary>
	public static void ApplyColors(SKColor[] _pixels, int _w, int _h, LayerCollection _strip, SKRect _vwbx, bool _hMirr, bool _vMirr)
	{
		if (ApplicationHost.GetInstance().Context.UseParallel)
		{
			List<KeyValuePair<int, StripPath>> tupleEnBase = _strip.lox().ToList();
			Parallel.ForEach(ParallelHelper.hlc(tupleEnBase, ParallelHelper.hla), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, delegate((IList<KeyValuePair<int, StripPath>>, int) _tup)
			{
				IList<KeyValuePair<int, StripPath>> item = _tup.Item1;
				_ = _tup.Item2;
				for (int i = 0; i < item.Count; i++)
				{
					KeyValuePair<int, StripPath> keyValuePair = item[i];
					float num;
					float num2;
					foreach (PointSeries finaliseViewTab in keyValuePair.Value.GetRuns())
					{
						List<Vertex> list = finaliseViewTab.GetPoints();
						for (int j = 0; j < finaliseViewTab.GetPointCount(); j++)
						{
							num = (float)list[j].X;
							num2 = (float)list[j].Y;
							// Normalizes X into the view box as (x - Left) / Width: with Left 100,
							// Width 200 and x 150 this gives 0.25, or 0.75 when mirrored. A width
							// of 0.0001 or less puts Left itself in place of the ratio.
							if (_vwbx.Width > 0.0001f)
							{
								num = (num - _vwbx.Left) / _vwbx.Width;
							}
							else
							{
								num = (float)_vwbx.Left;
							}
							if (_hMirr)
							{
								num = 1f - num;
							}
							if (_vwbx.Height > 0.0001f)
							{
								num2 = (num2 - _vwbx.Top) / _vwbx.Height;
							}
							else
							{
								num2 = (float)_vwbx.Top;
							}
							if (_vMirr)
							{
								num2 = 1f - num2;
							}
							// Truncates to a pixel column and row: 0.25 on a 640-wide image is
							// column 160 and 0.75 is column 480. A normalized value of 1 or more
							// yields an index of at least _w or _h, fails the bounds test, and the
							// vertex keeps its previous color.
							int num3 = (int)(num * (float)_w);
							int num4 = (int)(num2 * (float)_h);
							if (num3 >= 0 && num3 < _w && num4 >= 0 && num4 < _h)
							{
								// Alpha goes into Brightness; the vertex is read into a local,
								// updated and stored back into the list.
								SKColor sKColor = _pixels[num4 * _w + num3];
								Vertex value = list[j];
								value.Red = sKColor.Red;
								value.Green = sKColor.Green;
								value.Blue = sKColor.Blue;
								value.Brightness = sKColor.Alpha;
								list[j] = value;
							}
						}
					}
				}
			});
		}
		else
		{
			foreach (KeyValuePair<int, StripPath> item in _strip.lox())
			{
				foreach (PointSeries item2 in item.Value.GetRuns())
				{
					List<Vertex> list2 = item2.GetPoints();
					for (int i = 0; i < item2.GetPointCount(); i++)
					{
						float num5 = (float)list2[i].X;
						float num6 = (float)list2[i].Y;
						if (_vwbx.Width > 0.0001f)
						{
							num5 = (num5 - _vwbx.Left) / _vwbx.Width;
						}
						else
						{
							num5 = (float)_vwbx.Left;
						}
						if (_hMirr)
						{
							num5 = 1f - num5;
						}
						if (_vwbx.Height > 0.0001f)
						{
							num6 = (num6 - _vwbx.Top) / _vwbx.Height;
						}
						else
						{
							num6 = (float)_vwbx.Top;
						}
						if (_vMirr)
						{
							num6 = 1f - num6;
						}
						int num7 = (int)(num5 * (float)_w);
						int num8 = (int)(num6 * (float)_h);
						if (num7 >= 0 && num7 < _w && num8 >= 0 && num8 < _h)
						{
							SKColor sKColor2 = _pixels[num8 * _w + num7];
							Vertex value2 = list2[i];
							value2.Red = sKColor2.Red;
							value2.Green = sKColor2.Green;
							value2.Blue = sKColor2.Blue;
							value2.Brightness = sKColor2.Alpha;
							list2[i] = value2;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same mapping as the array overload, but pixels are read straight from the bitmap's memory as
	/// SKColor values at row * width + column, using Width as the row length.
	/// </summary>
	public static unsafe void ApplyColors(SKBitmap _btmp, LayerCollection _strip, SKRect _vwbx, bool _hMirr, bool _vMirr)
	{
		int _w = _btmp.Width;
		int _h = _btmp.Height;
		if (ApplicationHost.GetInstance().Context.UseParallel)
		{
			List<KeyValuePair<int, StripPath>> tupleEnBase = _strip.lox().ToList();
			Parallel.ForEach(ParallelHelper.hlc(tupleEnBase, ParallelHelper.hla), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, delegate((IList<KeyValuePair<int, StripPath>>, int) _tup)
			{
				IList<KeyValuePair<int, StripPath>> item = _tup.Item1;
				_ = _tup.Item2;
				for (int j = 0; j < item.Count; j++)
				{
					KeyValuePair<int, StripPath> keyValuePair = item[j];
					foreach (PointSeries finaliseViewTab in keyValuePair.Value.GetRuns())
					{
						List<Vertex> list = finaliseViewTab.GetPoints();
						for (int i = 0; i < finaliseViewTab.GetPointCount(); i++)
						{
							float num = (float)list[i].X;
							float num2 = (float)list[i].Y;
							if (_vwbx.Width > 0.0001f)
							{
								num = (num - _vwbx.Left) / _vwbx.Width;
							}
							else
							{
								num = (float)_vwbx.Left;
							}
							if (_hMirr)
							{
								num = 1f - num;
							}
							if (_vwbx.Height > 0.0001f)
							{
								num2 = (num2 - _vwbx.Top) / _vwbx.Height;
							}
							else
							{
								num2 = (float)_vwbx.Top;
							}
							if (_vMirr)
							{
								num2 = 1f - num2;
							}
							int num3 = (int)(num * (float)_w);
							int num4 = (int)(num2 * (float)_h);
							if (num3 >= 0 && num3 < _w && num4 >= 0 && num4 < _h)
							{
								// This branch fetches the pixel address from GetPixels for each
								// point, while the sequential branch fetches it once.
								SKColor sKColor = *(SKColor*)((byte*)_btmp.GetPixels().ToPointer() + (num4 * _w + num3) * sizeof(SKColor));
								Vertex value = list[i];
								value.Red = sKColor.Red;
								value.Green = sKColor.Green;
								value.Blue = sKColor.Blue;
								value.Brightness = sKColor.Alpha;
								list[i] = value;
							}
						}
					}
				}
			});
		}
		else
		{
			SKColor* ptr = (SKColor*)(void*)_btmp.GetPixels();
			foreach (KeyValuePair<int, StripPath> item in _strip.lox())
			{
				foreach (PointSeries item2 in item.Value.GetRuns())
				{
					List<Vertex> list2 = item2.GetPoints();
					for (int i = 0; i < item2.GetPointCount(); i++)
					{
						float num5 = (float)list2[i].X;
						float num6 = (float)list2[i].Y;
						if (_vwbx.Width > 0.0001f)
						{
							num5 = (num5 - _vwbx.Left) / _vwbx.Width;
						}
						else
						{
							num5 = (float)_vwbx.Left;
						}
						if (_hMirr)
						{
							num5 = 1f - num5;
						}
						if (_vwbx.Height > 0.0001f)
						{
							num6 = (num6 - _vwbx.Top) / _vwbx.Height;
						}
						else
						{
							num6 = (float)_vwbx.Top;
						}
						if (_vMirr)
						{
							num6 = 1f - num6;
						}
						int num7 = (int)(num5 * (float)_w);
						int num8 = (int)(num6 * (float)_h);
						if (num7 >= 0 && num7 < _w && num8 >= 0 && num8 < _h)
						{
							SKColor sKColor2 = ptr[num8 * _w + num7];
							Vertex value2 = list2[i];
							value2.Red = sKColor2.Red;
							value2.Green = sKColor2.Green;
							value2.Blue = sKColor2.Blue;
							value2.Brightness = sKColor2.Alpha;
							list2[i] = value2;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Has no view box, no mirroring and no parallel branch: X and Y are taken as already
	/// normalized, so X 0.5 on a 200-wide bitmap reads column 100.
	/// </summary>
	public static unsafe void ApplyColors(System.Drawing.Bitmap _btmp, LayerCollection _strip)
	{
		int width = _btmp.Width;
		int height = _btmp.Height;
		// Locking as Format32bppArgb gives 4 bytes per pixel stored blue, green, red, alpha, which
		// matches the byte order read below; the finally block unlocks the bitmap even if a read
		// throws.
		BitmapData bitmapData = _btmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		try
		{
			byte* ptr = (byte*)bitmapData.Scan0.ToPointer();
			foreach (KeyValuePair<int, StripPath> item in _strip.lox())
			{
				foreach (PointSeries item2 in item.Value.GetRuns())
				{
					List<Vertex> list = item2.GetPoints();
					for (int j = 0; j < item2.GetPointCount(); j++)
					{
						int num = (int)(list[j].X * (double)width);
						int num3 = (int)(list[j].Y * (double)height);
						if (num >= 0 && num < width && num3 >= 0 && num3 < height)
						{
							// Rows are addressed through Stride, which can be larger than width *
							// 4.
							int num2 = num3 * bitmapData.Stride + num * 4;
							byte blue = ptr[num2];
							byte green = ptr[num2 + 1];
							byte red = ptr[num2 + 2];
							byte alpha = ptr[num2 + 3];
							Vertex value = list[j];
							value.Red = red;
							value.Green = green;
							value.Blue = blue;
							value.Brightness = alpha;
							list[j] = value;
						}
					}
				}
			}
		}
		finally
		{
			_btmp.UnlockBits(bitmapData);
		}
	}

	/// <summary>
	/// Returns a rectangle in unit coordinates with the aspect ratio of vsiz, centred along the
	/// shorter side. For 1920 by 1080 the first branch gives x 0, y (1 - 0.5625) / 2 = 0.21875,
	/// width 1, height 0.5625; a square size yields the whole unit square. A zero-by-zero size
	/// gives NaN.
	/// </summary>
	public static Rect ComputeAspectFit(Size vsiz)
	{
		float num;
		float num2;
		float num3;
		float num4;
		if (vsiz.Height < vsiz.Width)
		{
			num = 0f;
			num2 = (float)(1.0 - vsiz.Height / vsiz.Width) / 2f;
			num3 = 1f;
			num4 = (float)vsiz.Height / (float)vsiz.Width;
		}
		else
		{
			num = (float)(1.0 - vsiz.Width / vsiz.Height) / 2f;
			num2 = 0f;
			num3 = (float)vsiz.Width / (float)vsiz.Height;
			num4 = 1f;
		}
		return new Rect((double)num, (double)num2, (double)num3, (double)num4);
	}
}
