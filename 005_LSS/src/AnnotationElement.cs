/*
 * Serves as the abstract base for elements placed on the canvas. Each element is a ReactiveUI view
 * model over an active flag, a view mode and a start/end rectangle measured in grid units. Setters
 * raise notifications for the derived GUI values, and the two corner setters also call the
 * subclass's OnUpdateGridSize. GridNodeArray starts empty here and is what TryToSnap searches.
 * Save and Load persist the four core values as child XML elements.
 */
global using PlotElement = AnnotationElement;
using System;
using System.Linq;
using System.Xml;
using SkiaSharp;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using _Image = System.Drawing.Image;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ReactiveUI;
using Avalonia.Collections;
using FenbeRa.Mathematics;
using FenbeRa.Xml;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using Bitmap = Avalonia.Media.Imaging.Bitmap;

#nullable disable warnings

/// <summary>
/// An element that can be put on the canvas, e.g. a grid.
/// </summary>
public abstract class AnnotationElement : ReactiveObject, IPlugin, IXmlPersistable
{
	//------------------------------------------ Plugin Attributes

	/// <summary>
	/// Unique plugin type name
	/// </summary>
	public abstract string TypeName { get; }

	/// <summary>
	/// Compare
	/// </summary>
	public abstract bool IsEquivalentTo(AnnotationElement other);

	/// <summary>
	/// Two nulls are equal and a single null is not. Otherwise differing runtime types return
	/// false, so IsEquivalentTo is only called with an argument of the same concrete type as the
	/// instance.
	/// </summary>
	public static bool operator ==(AnnotationElement a, AnnotationElement b)
	{
		if (a is null) return b is null;
		if (b is null) return a is null;
		if (a.GetType() != b.GetType()) return false;
		return a.IsEquivalentTo(b);
	}

	public static bool operator !=(AnnotationElement a, AnnotationElement b)
	{
		return !(a == b);
	}

	//------------------------------------------ Grid ALIGNMENT

	/// <summary>
	/// Grid alignment, in pixels.
	/// </summary>
	public static float GetGuiScale() => 100f;


	//------------------------------------------ Gui Representation


	public Bitmap Icon
	{
		get
		{
			Stream imageStream = AssetLoader.Open(new Uri("avares://LSS4/" + IconPath));
			Bitmap bitmap = new(imageStream);
			return bitmap;
		}
	}


	public abstract string Title { get; }

	public bool IsActive
	{
		get => ActiveFlag;
		// The dependent notifications are raised on every set, even when RaiseAndSetIfChanged
		// found no change, because IsActiveReadonly, IsActiveLabel and possibly a subclass Title
		// are computed from ActiveFlag.
		set
		{
			this.RaiseAndSetIfChanged(ref ActiveFlag, value);

			this.RaisePropertyChanged(nameof(IsActiveReadonly));
			this.RaisePropertyChanged(nameof(IsActiveLabel));

			this.RaisePropertyChanged(nameof(Title));
		}
	}

	public bool IsActiveReadonly => IsActive;

	public string IsActiveLabel => ActiveFlag ? "Is On" : "Is Off";

	public virtual bool CanRemove => true;

	public abstract string IconPath { get; }

	public virtual bool LockScaling 
	{ 
		get => _lockScaling; 
		set => _lockScaling = value;
	}

	public abstract AnnotationElement Clone();

	public abstract SKPoint[] GetDrawPoints(PlotContext context);

	public abstract SKPoint[] GetHitPoints(PlotContext context);

	public GridViewMode ViewMode
	{
		get => CurrentViewMode;
		set
		{
			this.RaiseAndSetIfChanged(ref CurrentViewMode, value);
			this.RaisePropertyChanged(nameof(ViewModeIsLine));
		}
	}

	public bool ViewModeIsLine => CurrentViewMode == GridViewMode.Lines;

	/// <summary>
	/// A new list is built on every read. ViewModeStr indexes it by the numeric value of
	/// CurrentViewMode, so the titles must stay in the enum's numeric order, and a value outside 0
	/// to 1 throws.
	/// </summary>
	public AvaloniaList<string> ViewModeTitles => new AvaloniaList<string>()
	{
		"Lines",
		"Dots"
	};

	public string ViewModeStr => ViewModeTitles[(int)CurrentViewMode];

	public virtual PointF StartPt
	{
		get => StartPointValue;
		// Moving the start shifts the GUI position and changes the size, so all four GUI values
		// are announced before OnUpdateGridSize rebuilds the nodes.
		set
		{
			this.RaiseAndSetIfChanged(ref StartPointValue, value);
			this.RaisePropertyChanged(nameof(GuiPosX));
			this.RaisePropertyChanged(nameof(GuiPosY));
			this.RaisePropertyChanged(nameof(GuiSizeX));
			this.RaisePropertyChanged(nameof(GuiSizeY));
			this.RaisePropertyChanged(nameof(Title));
			OnUpdateGridSize();
		}
	}

	public virtual PointF EndPt
	{
		get => EndPointValue;
		set
		{
			this.RaiseAndSetIfChanged(ref EndPointValue, value);
			this.RaisePropertyChanged(nameof(Title));
			this.RaisePropertyChanged(nameof(GuiSizeX));
			this.RaisePropertyChanged(nameof(GuiSizeY));
			OnUpdateGridSize();
		}
	}

	/// <summary>
	/// GetGuiScale() px per 1 unit
	/// </summary>
	public float GuiPosX => StartPointValue.X * GetGuiScale();
	public float GuiPosY => StartPointValue.Y * GetGuiScale();
	/// <summary>
	/// Example: StartPt (0.5, 0.25) and EndPt (2, 1) give a position of (50, 25) and a size of
	/// (150, 75) pixels. An end left of or above the start yields a negative size.
	/// </summary>
	public float GuiSizeX => (EndPointValue.X - StartPointValue.X) * GetGuiScale();
	public float GuiSizeY => (EndPointValue.Y - StartPointValue.Y) * GetGuiScale();


	public PointF[] GridNodes => GridNodeArray;


	public virtual bool IsCartesian => false;
	public virtual bool IsPolar => false;


	//------------------------------------------ Internal


	public virtual void CopyFrom(AnnotationElement source)
	{
		// Copies through the public setters so notifications fire. StartPt is set before EndPt, so
		// OnUpdateGridSize runs twice, and the first run sees the new start with the old end.
		IsActive = source.IsActive;
		ViewMode = source.ViewMode;
		LockScaling = source.LockScaling;
		StartPt = source.StartPt;
		EndPt = source.EndPt;
	}


	//------------------------------------------ Snapping

	/// <summary>
	/// Find the closest distance from (x, y) to the grid.
	/// </summary>
	public virtual bool TryToSnap(ref float x, ref float y, float powDist)
	{
		// bestDist is compared with powDist squared, so if DistPow2 gives 25 for the nearest node
		// and powDist is 10, 25 is below 100 and the point snaps. Ties keep the earlier node. An
		// empty node array leaves bestDist at float.MaxValue, so x and y stay untouched for any
		// ordinary radius.
		float bestDist = float.MaxValue;
		float bestX = 0.0f;
		float bestY = 0.0f;

		foreach (var v in GridNodeArray)
		{
			float dist = MathUtils.DistPow2(v.X, v.Y, x, y);

			if (dist < bestDist)
			{
				bestX = v.X;
				bestY = v.Y;
				bestDist = dist;
			}
		}

		if (bestDist < powDist * powDist)
		{
			x = bestX;
			y = bestY;
			return true;
		}

		return false;
	}

	//------------------------------------------ Save/Load

	/// <summary>
	/// Save in XmlElement element.
	/// </summary>
	public virtual void Save(XmlSaveFile saveFile, XmlElement element)
	{
		// ActiveFlag is written through bool.ToString and the view mode as its integer value.
		// LockScaling is not written, so a loaded element keeps whatever value the instance
		// already has.
		XmlUtils.AppendElement(saveFile.XmlDoc, element, XmlElem_IsActive, ActiveFlag.ToString());
		XmlUtils.AppendElement(saveFile.XmlDoc, element, XmlElem_ViewMode, ((int)CurrentViewMode).ToString());
		XmlUtils.SavePointF(saveFile.XmlDoc, element, XmlElem_StartPt, StartPointValue);
		XmlUtils.SavePointF(saveFile.XmlDoc, element, XmlElem_EndPt, EndPointValue);
	}

	/// <summary>
	/// Load from XmlNode node.
	/// </summary>
	public virtual bool Load(XmlLoadFile loadFile, XmlNode node)
	{
		// Load writes the backing fields directly, so no change notifications are raised and
		// OnUpdateGridSize is not called. Children with other names are skipped, absent ones leave
		// the current value, and the method returns true regardless.
		foreach (XmlNode n in node.ChildNodes)
		{
			if (n.Name == XmlElem_IsActive)
				XmlUtils.TryToLoadBool(n, XmlElem_IsActive, ref ActiveFlag);
			else if (n.Name == XmlElem_ViewMode)
			{
				if (!XmlUtils.TryToLoadEnumAsInt(n, XmlElem_ViewMode, typeof(GridViewMode), out int mode))
					continue;

				CurrentViewMode = (GridViewMode)mode;
			}
			else if (n.Name == XmlElem_StartPt)
				XmlUtils.TryToLoadPointF(n, XmlElem_StartPt, ref StartPointValue);
			else if (n.Name == XmlElem_EndPt)
				XmlUtils.TryToLoadPointF(n, XmlElem_EndPt, ref EndPointValue);
		}

		return true;
	}


	//------------------------------------------ Internals

	protected bool ActiveFlag;
	private bool _lockScaling = true;
	protected GridViewMode CurrentViewMode = GridViewMode.Dots;

	protected const string XmlElem_IsActive = "IsActive";
	protected const string XmlElem_ViewMode = "ViewMode";
	protected const string XmlElem_StartPt = "StartPt";
	protected const string XmlElem_EndPt = "EndPt";

	// StartPt = (0,0)
	// EndPt = (1,1)
	protected PointF StartPointValue = new PointF(0f, 0f);
	protected PointF EndPointValue = new PointF(1f, 1f);

	protected PointF[] GridNodeArray = new PointF[0];

	/// <summary>
	/// Called by the StartPt and EndPt setters after every assignment, including CopyFrom's.
	/// </summary>
	public abstract void OnUpdateGridSize();

    // Names the PlotElement callers use (joined from src/PlotElement.cs).
    public static float PixelsPerUnit() => GetGuiScale();
    public bool TrySnapToGrid(ref float ptx, ref float pty, float radius) => TryToSnap(ref ptx, ref pty, radius);
    public bool Snap(ref float x, ref float y, float radius) => TryToSnap(ref x, ref y, radius);
}
