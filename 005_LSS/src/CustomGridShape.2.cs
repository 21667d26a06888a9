/*
 * Draws a rectangular grid between StartPt and EndPt whose column and row spacing come from two
 * pattern strings, AdvancedX and AdvancedY. ComputeSegments runs each string through
 * RepeatPatternParser and turns it into cumulative fractions from 0 to 1, recording the total
 * length and parser error as it goes. Refresh, GetGeometryData and GetEndHandles each call
 * ComputeSegments afresh and map those fractions onto the rectangle. Setting either string, or
 * copying from another grid, calls Refresh so GridPoints stays in step, and Save and Load persist
 * only the two strings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;
using FenbeRa;
using FenbeRa.Serial;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using FenbeRa.Debug;
using FenbeRa.job_board;
using ReactiveUI;
using SkiaSharp;
using IO = FenbeRa.IO.IO;

public sealed class CustomGridShape : PlotElement
{
	private int totalLengthX;
	private int totalLengthY;
	private string advancedXError;
	private string advancedYError;
	private AvaloniaList<float> nodesX;
	private AvaloniaList<float> nodesY;
	private string advancedX;
    private string advancedY;

    public override string TypeName => "CustomGrid";
    
	public override string Title => "Custom";

	public override string IconPath => "Assets/Shapes/customGrid.png";

	public static string DefaultValue()
    {
		return "5 10x20 5";
    }

    /// <summary>
    /// Refresh reparses the new text, which also updates TotalLengthX and AdvancedXError before the
    /// notifications fire; the Readonly mirror is notified because it reads the same field.
    /// </summary>
    public string AdvancedX { 
		get => advancedX;
		set {
            advancedX = value;
			Refresh();
            this.RaisePropertyChanged("AdvancedX");
            this.RaisePropertyChanged("AdvancedXReadonly");
        }
	}
    public string AdvancedY {
        get => advancedY;
        set {
            advancedY = value;
            Refresh();
            this.RaisePropertyChanged("AdvancedY");
            this.RaisePropertyChanged("AdvancedYReadonly");
        }
    }
    public string AdvancedXReadonly => advancedX;
    public string AdvancedYReadonly => advancedY;
    public int TotalLengthX
    {
        get => totalLengthX;
        private set { totalLengthX = value; }
    }
    public int TotalLengthY
    {
        get => totalLengthY;
        private set { totalLengthY = value; }
    }
    public string AdvancedXError
    {
        get => advancedXError;
        private set { advancedXError = value; }
    }
    public string AdvancedYError
    {
        get => advancedYError;
        private set { advancedYError = value; }
    }
    public AvaloniaList<float> NodesX
    {
        get => nodesX;
        private set { nodesX = value; }
    }
    public AvaloniaList<float> NodesY
    {
        get => nodesY;
        private set { nodesY = value; }
    }
	/// <summary>
	/// Compares the raw pattern strings, not the parsed positions, together with Active and both
	/// locations.
	/// </summary>
	public override bool Equals(PlotElement other)
    {
		if (!(other is CustomGridShape shapeCustom))
			return false;
		return this.Active == shapeCustom.Active
			&& this.advancedX == shapeCustom.advancedX
			&& this.advancedY == shapeCustom.advancedY
			&& this.StartLocation == shapeCustom.StartLocation
			&& this.EndLocation == shapeCustom.EndLocation;
    }

    public override PlotElement Clone()
	{
        var cp = new CustomGridShape();
        cp.CopyFrom(this);
        return cp;
    }
    public override void CopyFrom(PlotElement source)
    {
        // The cast throws InvalidCastException when source is any other PlotElement type.
        var cp = (CustomGridShape)source;
        
		base.CopyFrom(cp);

		advancedX = cp.advancedX;
        advancedY = cp.advancedY;
		// Refresh runs after the base copy so GridPoints is rebuilt from the copied endpoints as
		// well as the copied strings.
		Refresh();
		this.RaisePropertyChanged("AdvancedX");
		this.RaisePropertyChanged("AdvancedXReadonly");
		this.RaisePropertyChanged("AdvancedY");
        this.RaisePropertyChanged("AdvancedYReadonly");
    }
    /// <summary>
    /// GridPoints is filled row by row: for each y fraction, every x fraction in turn. With xs =
    /// [0, 0.5, 1] and ys = [1, 0] it holds 6 points, and the first row lies at EndPt.Y.
    /// </summary>
    public override void Refresh()
	{
		ComputeSegments(out List<double> xs, out List<double> ys);
		int k = 0;
		GridPoints = new PointF[xs.Count * ys.Count];
		for (int i = 0; i < ys.Count; i++)
		{
			float y = StartPt.Y + (EndPt.Y - StartPt.Y) * (float)ys[i];
			for (int j = 0; j < xs.Count; j++)
			{
				float x = StartPt.X + (EndPt.X - StartPt.X) * (float)xs[j];
				GridPoints[k++] = new PointF(x, y);
			}
		}
	}
	/// <summary>
	/// Returns line segments as point pairs: one horizontal line per y fraction from StartPt.X to
	/// EndPt.X, then one vertical line per x fraction. Three fractions on each axis give 12 points,
	/// or 6 lines.
	/// </summary>
	public override SKPoint[] GetGeometryData(IViewportProjector transform)
	{
		ComputeSegments(out List<double> xs, out List<double> ys);
		SKPoint[] pts = new SKPoint[xs.Count * 2 + ys.Count * 2];

		int k = 0;
		for (int i = 0; i < ys.Count; i++)
		{
			float y = StartPt.Y + (EndPt.Y - StartPt.Y) * (float)ys[i];
			pts[k++] = transform.Proj(new SKPoint(StartPt.X, y));
			pts[k++] = transform.Proj(new SKPoint(EndPt.X, y));
		}
		for (int i = 0; i < xs.Count; i++)
		{
			float x = StartPt.X + (EndPt.X - StartPt.X) * (float)xs[i];
			pts[k++] = transform.Proj(new SKPoint(x, StartPt.Y));
			pts[k++] = transform.Proj(new SKPoint(x, EndPt.Y));
		}
		return pts;
	}
	/// <summary>
	/// Same intersection order as Refresh, but each point is projected into view coordinates.
	/// </summary>
	public override SKPoint[] GetEndHandles(IViewportProjector transform)
	{
		ComputeSegments(out List<double> xs, out List<double> ys);
		SKPoint[] pts = new SKPoint[xs.Count * ys.Count];
		int k = 0;
		for (int i = 0; i < ys.Count; i++)
		{
			float y = StartPt.Y + (EndPt.Y - StartPt.Y) * (float)ys[i];
			for (int j = 0; j < xs.Count; j++)
			{
				float x = StartPt.X + (EndPt.X - StartPt.X) * (float)xs[j];
				pts[k++] = transform.Proj(new SKPoint(x, y));
			}
		}
		return pts;
	}

    /// <summary>
    /// Returns the entry nearest to val; because of the &lt;= test a tie goes to the later index.
    /// With an empty list idx stays -1.
    /// </summary>
    private static double ProjIdxToVal(double val, List<double> idxs)
	{
		double delta_min = double.MaxValue;
		int idx = -1;
		for (int i = 0; i < idxs.Count; i++)
        {
			double delta = System.Math.Abs(idxs[i] - val);
			if (delta <= delta_min)
            {
				delta_min = delta;
				idx = i;
            }
		}
		if (idx.IsInArrayRange(idxs))
			return idxs[idx];
		else
			return val;
	}

    public Vector AdjustOrigin(Vector vector)
    {
        return vector;
    }
    /// <summary>
    /// Writes the fields directly, so GridPoints and the length and error values change only at the
    /// next Refresh.
    /// </summary>
    public void ResetDefaults()
    {
        advancedX = DefaultValue();
        advancedY = DefaultValue();
    }
    /// <summary>
    /// Also sets TotalLengthX/Y and the error strings; their private setters raise no change
    /// notification.
    /// </summary>
    public void ComputeSegments(out List<double> x, out List<double> y)
    {
        x = new List<double>();
        y = new List<double>();

        string lerr = "";
        x = GetStringToIdx(AdvancedX, out lerr, out int len);
        TotalLengthX = len;
        AdvancedXError = lerr;

        y = GetStringToIdx(AdvancedY, out lerr, out len);
        TotalLengthY = len;
        AdvancedYError = lerr;

        // Flipping makes a fraction of 0 land on EndPt.Y, so the Y pattern starts from the end
        // point's edge.
        for (int i = 0; i < y.Count; i++)
            y[i] = 1.0 - y[i];
    }
    /// <summary>
    /// If parsing fails or yields no values, the result is [0, 1], a single cell over the whole
    /// extent, with len left at 0 and err holding the parser message.
    /// </summary>
    static List<double> GetStringToIdx(string str, out string err, out int len)
    {
        len = 0;
        List<double> idx = new List<double>();

        RepeatPatternParser f = new RepeatPatternParser();

        if (!f.TryParse(str) || f.GetValues().Count == 0)
        {
            err = f.GetErrorMessage();
            idx.Add(0.0);
            idx.Add(1.0);
            return idx;
        }

        err = f.GetErrorMessage();
        // Positions are running sums divided by the total: values 5, 10, 5 give len 20 and
        // fractions 0, 0.25, 0.75, 1.
        len = f.GetValues().Sum();
        int pos = 0;
        idx.Add(0.0);
        for (int i = 0; i < f.GetValues().Count; i++)
        {
            pos += f.GetValues()[i];
            double idx_val = (double)pos / len;
            idx.Add(idx_val);
        }
        return idx;
    }
    public override void Save(XmlSaveFile record, XmlElement el)
    {
		base.Save(record, el);
		XmlUtils.AppendElement(record.XmlDoc, el, "AdvancedX", advancedX);
		XmlUtils.AppendElement(record.XmlDoc, el, "AdvancedY", advancedY);
    }
    /// <summary>
    /// Unrecognised children are skipped, and a missing element leaves its field unchanged; no
    /// Refresh is run here.
    /// </summary>
    public override bool Load(XmlLoadFile a_node, XmlNode el)
    {
        if(!base.Load(a_node, el))
            return false;
        foreach (XmlNode node in el.ChildNodes)
        {
            if (node.Name == "AdvancedX")
            {
                node.TryToLoadString("AdvancedX", ref advancedX);
                continue;
            }
            if (node.Name == "AdvancedY")
            {
                node.TryToLoadString("AdvancedY", ref advancedY);
                continue;
            }
        }
        return true;
    }
}
