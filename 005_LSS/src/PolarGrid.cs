/*
 * Polar grid annotation whose centre is the middle of the start/end box and whose rings are
 * ellipses scaled to the box's half-width and half-height. RadialResolution counts ring levels
 * including the centre, and AngularResolution counts spokes and nodes per ring.
 * PrecalculateAuxiliaryData fills GridNodeArray and is rerun by the resolution setters, CopyFrom
 * and OnUpdateGridSize. GetDrawPoints emits screen-space line segments as point pairs, and
 * GetHitPoints emits every ring node. Save and Load persist the two resolutions next to the base
 * element data.
 */
using System;
using System.Xml;
using FenbeRa.Xml;
using LSS.Data;
using ReactiveUI;

// ==============================================================================
/// <summary>
/// Parameters of predefined empty grids, showed on mapping window.
/// </summary>
[ByteMarker((byte)1)]
[ByteTag((byte)0)]
public sealed class PolarGrid : AnnotationElement
{
	// ==============================================================================
	int _RadialResolution = DefaultRadialResolution();
	/// <summary>
	/// The defaults are 10 ring levels and 32 spokes, which gives the title "Polar 10x32".
	/// </summary>
	int _AngularResolution = DefaultAngularResolution();


	// ==============================================================================
	public PolarGrid()
	{
	}


	// ==============================================================================
	/// <summary>
	/// Uniquely identifies the type of the object
	/// </summary>
	public override string TypeName
	{
		get
		{
			return "PolarGrid";
		}
	}


	// ==============================================================================
	/// <summary>
	/// Copy/Clone/Save/Load Checks
	/// </summary>
	public override bool IsEquivalentTo(AnnotationElement obj)
	{
		// A non-PolarGrid argument, including null, is never equivalent. Otherwise the active
		// flag, both resolutions and both corner points must all match.
		PolarGrid rhs = obj as PolarGrid;

		if (null == rhs)
			return false;
		else
			return 
				this.ActiveFlag == rhs.ActiveFlag &&
				this._RadialResolution == rhs._RadialResolution &&
				this._AngularResolution == rhs._AngularResolution &&
				this.StartPointValue == rhs.StartPointValue &&
				this.EndPointValue == rhs.EndPointValue;
	}


	// ==============================================================================
	public override AnnotationElement Clone()
	{
		PolarGrid newGrid = new PolarGrid();
		newGrid.CopyFrom(this);
		return newGrid;
	}


	// ==============================================================================
	public override void CopyFrom(AnnotationElement srcObj)
	{
		// This is a hard cast, so a different element type throws InvalidCastException. The
		// resolutions go through the setters, so property notifications fire and the nodes are
		// rebuilt. The final call rebuilds once more with the copied corners and resolutions both
		// in place.
		PolarGrid src = (PolarGrid)srcObj;
		base.CopyFrom(src);

		this.RadialResolution = src.RadialResolution;
		this.AngularResolution = src.AngularResolution;

		this.PrecalculateAuxiliaryData();
	}


	// ==============================================================================
	// AnnotationElement calls this node rebuild OnUpdateGridSize.
	public override void OnUpdateGridSize() => PrecalculateAuxiliaryData();

	/// <summary>
	/// The node count is one centre plus RadialResolution-1 rings of AngularResolution nodes, so
	/// the defaults give 9*32+1 = 289. A RadialResolution of 1 leaves only the centre node.
	/// </summary>
	public void PrecalculateAuxiliaryData()
	{
		float centerX = (EndPointValue.X + StartPointValue.X) / 2;
		float centerY = (EndPointValue.Y + StartPointValue.Y) / 2;

		// Reallocate our points array
		GridNodeArray = new System.Drawing.PointF[(_RadialResolution - 1) * _AngularResolution + 1];

		// --- gathering center point

		int j = 0;
		GridNodeArray[j++] = new System.Drawing.PointF((StartPt.X + EndPt.X) / 2, (StartPt.Y + EndPt.Y) / 2);

		for (int i = 1; i <= _RadialResolution - 1; ++i)
		{
			// Ring i of R-1 gets i/(R-1) of the half-width and half-height, so the outermost ring
			// touches the box edges. For example, a 100x60 box with R=10 gives ring 3 semi-axes of
			// 50*3/9≈16.7 and 30*3/9=10.
			float y = Math.Abs((EndPt.X - StartPt.X) / 2 * ((float)i / (_RadialResolution - 1)));
			float z = Math.Abs((EndPt.Y - StartPt.Y) / 2 * ((float)i / (_RadialResolution - 1)));

			for (int k = 0; k < _AngularResolution; ++k)
			{
				// -- current angle
				float fAngle = (float)(2 * Math.PI * k / (float)_AngularResolution);
				// -- calculate the x position of the point
				float x = (float)Math.Cos(fAngle) * y + centerX;
				// -- calculate the y position of the point
				float w = (float)Math.Sin(fAngle) * z + centerY;
				// -- update the points' coordinates
				GridNodeArray[j++] = new System.Drawing.PointF(x, w);
			}
		}
	}

	// ==============================================================================
	public override SkiaSharp.SKPoint[] GetDrawPoints(PlotContext dc)
	{
		// Getting screen pixel size
		var a = dc.InvProj(new SkiaSharp.SKPoint(0, 0));
		// The points a and b are 10 screen pixels apart, so pixelWidth is the world-space length
		// of 10 pixels, not one pixel. Ring segments are sized against this length.
		var b = dc.InvProj(new SkiaSharp.SKPoint(10, 0));
		float pixelWidth = Math.Abs(a.X - b.X);

		// Generating lines
		float dx = (EndPointValue.X + StartPointValue.X) / 2;
		float dy = (EndPointValue.Y + StartPointValue.Y) / 2;

		// The count starts with two points for each of the AngularResolution spokes, plus two for
		// the degenerate centre pair emitted after them.
		int aSize = (_AngularResolution + 1) * 2;

		// Simulation to compute size of the array 
		for(int i = 1; i <= _RadialResolution - 1; ++i)
		{
			// This sizing pass must mirror the ring loop below exactly, or the array is over- or
			// under-filled.
			float x = Math.Abs((EndPt.X - StartPt.X) / 2 * ((float)i / (_RadialResolution - 1)));
			float y = Math.Abs((EndPt.Y - StartPt.Y) / 2 * ((float)i / (_RadialResolution - 1)));

			// l approximates the ellipse's circumference as π(x+y), and the ring gets s segments,
			// at least 4. For example, x=y=50 gives l≈314.2, and with pixelWidth 5 this truncates
			// to s = 62, adding 124 points.
			float l = (float)(System.Math.PI * 2 * (x + y) / 2);
			int s = (int)System.Math.Max(4, l / pixelWidth);
			aSize += s * 2;
		}

        var lines = new SkiaSharp.SKPoint[aSize];

        // --- building center lines

        int j = 0;

		// Spokes run from the centre to the outermost ellipse, one point pair per spoke.
		for (int i = 0; i <= _AngularResolution - 1; ++i)
		{
			float x = Math.Abs((EndPt.X - StartPt.X) / 2);
			float y = Math.Abs((EndPt.Y - StartPt.Y) / 2);

			// -- current angle
			float z = (float)((System.Math.PI *2* (float)i) / (_AngularResolution));
			// -- calculate the x position of the point
			float m = (float)Math.Cos(z) * x + dx;
			// -- calculate the y position of the point
			float n = (float)Math.Sin(z) * y + dy;
			// -- add the points' coordinates
			lines[j++] = dc.Proj(new SkiaSharp.SKPoint(dx, dy));
			lines[j++] = dc.Proj(new SkiaSharp.SKPoint(m, n));
		}

		// central line
		lines[j++] = dc.Proj(new SkiaSharp.SKPoint(dx, dy));
		// Both points are the centre, so this pair draws nothing visible; it fills the extra slot
		// counted in aSize.
		lines[j++] = dc.Proj(new SkiaSharp.SKPoint(dx, dy));

		for (int i = 1; i <= _RadialResolution - 1; ++i)
		{
			float x = Math.Abs((EndPt.X - StartPt.X) / 2 * ((float)i / (_RadialResolution - 1)));
			float y = Math.Abs((EndPt.Y - StartPt.Y) / 2 * ((float)i / (_RadialResolution - 1)));

			float l = (float)(System.Math.PI * 2 * (x + y) / 2);
			int s = (int)System.Math.Max(4, l / pixelWidth);

			for (int k = 0; k < s; ++k)
			{
				float angle = (float)(2 * Math.PI * k / (float)s);
				float cosAngle = (float)Math.Cos(angle);
				float sinAngle = (float)Math.Sin(angle);
				// -- calculate the x position of the point
				float c = (float)cosAngle * x + dx;
				float d = (float)sinAngle * y + dy;

				// Segment k ends at angle 2π(k+1)/s, so the last segment closes the ring back at
				// angle 0.
				float angle2 = (float)(2 * Math.PI * (k + 1) / (float)s);
				float cosAngle2 = (float)Math.Cos(angle2);
				float sinAngle2 = (float)Math.Sin(angle2);
				// -- calculate the x position of the point
				float e = (float)cosAngle2 * x + dx;
				// -- calculate the y position of the point
				float f = (float)sinAngle2 * y + dy;

				// Each segment is a separate point pair, so every shared ring vertex is projected
				// twice.
				lines[j++] = dc.Proj(new SkiaSharp.SKPoint(c, d));
				lines[j++] = dc.Proj(new SkiaSharp.SKPoint(e, f));
			}
		}

		return lines;
	}


	// ==============================================================================
	public override SkiaSharp.SKPoint[] GetHitPoints(PlotContext dc)
	{
		// Generating points
		float dx = (EndPointValue.X + StartPointValue.X) / 2;
		float dy = (EndPointValue.Y + StartPointValue.Y) / 2;

        // This allocates RadialResolution*AngularResolution points. Ring 0 has zero radius, so its
        // AngularResolution points all project to the centre. The defaults give 10*32 = 320
        // points.
        var lines = new SkiaSharp.SKPoint[_RadialResolution * _AngularResolution];

        int j = 0;

		for (int i = 0; i <= _RadialResolution - 1; ++i)
		{
			float x = Math.Abs((EndPt.X - StartPt.X) / 2 * ((float)i / (_RadialResolution - 1)));
			float y = Math.Abs((EndPt.Y - StartPt.Y) / 2 * ((float)i / (_RadialResolution - 1)));

			for (int k = 0; k < _AngularResolution; ++k)
			{
				float angle = (float)(2 * Math.PI * k / (float)_AngularResolution);
				float cosAngle = (float)Math.Cos(angle);
				float sinAngle = (float)Math.Sin(angle);
				// -- calculate the x position of the point
				float c = (float)cosAngle * x + dx;
				float d = (float)sinAngle * y + dy;
				lines[j++] = dc.Proj(new SkiaSharp.SKPoint(c, d));
			}
		}

		return lines;
	}


	// ==============================================================================
	/// <summary>
	/// Populates the supplied XML node with the data needed to save the settings of this object
	/// </summary>
	/// <param name="doc"> Parent document</param>
	public override void Save(XmlSaveFile doc, XmlElement node)
	{
		// Base data is written first, and the two resolutions follow as child elements that Load
		// reads back by name.
		base.Save(doc, node);

		XmlUtils.AppendElement(doc.XmlDoc, node, "RadialResolution", _RadialResolution.ToString());
		XmlUtils.AppendElement(doc.XmlDoc, node, "AngularResolution", _AngularResolution.ToString());
	}


	// ==============================================================================
	/// <summary>
	/// Loads all of the serialized settings from the supplied Xml node
	/// </summary>
	/// <param name="doc"> Parent document</param>
	public override bool Load(XmlLoadFile doc, XmlNode node)
	{
		// A base failure stops loading before either resolution is read.
		if (!base.Load(doc, node))
			return false;

		foreach (XmlNode childNode in node.ChildNodes)
		{
			if (childNode.Name == "RadialResolution")
			{
				// A missing element leaves the field at its current value, which is the default on
				// a new grid. Load writes the fields directly, so no notifications fire and
				// GridNodeArray is not rebuilt here.
				XmlUtils.TryToLoadInt(childNode, "RadialResolution", 0, Int32.MaxValue, ref _RadialResolution);
			}
			else if (childNode.Name == "AngularResolution")
			{
				XmlUtils.TryToLoadInt(childNode, "AngularResolution", 0, Int32.MaxValue, ref _AngularResolution);
			}
		}

		return true;
	}


	// ==============================================================================
	public override string Title
	{
		get
		{
			return "Polar " + _RadialResolution.ToString() + "x" + _AngularResolution.ToString();
		}
	}


	// ==============================================================================
	public override string IconPath
	{
		get	{ return "Assets/Shapes/polarGrid.png"; }
	}


	// ==============================================================================
	public static int DefaultRadialResolution()
	{
		return 10;
	}


	// ==============================================================================
	public static int DefaultAngularResolution()
	{
		return 32;
	}


	// ==============================================================================
	public int RadialResolution
	{
		get { return _RadialResolution; }
		set 
		{
			// RaiseAndSetIfChanged only raises when the value differs. The Title notification and
			// the node rebuild still run on every assignment.
			this.RaiseAndSetIfChanged(ref _RadialResolution, value);
			this.RaisePropertyChanged(nameof(Title));
			this.PrecalculateAuxiliaryData();
		}
	}

	// ==============================================================================
	public int AngularResolution
	{
		get { return _AngularResolution; }
		set 
		{
			this.RaiseAndSetIfChanged(ref _AngularResolution, value);
			this.RaisePropertyChanged(nameof(Title));
			this.PrecalculateAuxiliaryData();
		}
	}

	// ==============================================================================
	public int RadialResolutionReadonly
	{
		get { return _RadialResolution; }
	}

	// ==============================================================================
	public int AngularResolutionReadonly
	{
		get { return _AngularResolution; }
	}


	// ==============================================================================
	public override bool IsPolar
	{
		get { return true; }
	}
}
