/*
 * Undoable edit that moves Bezier points of LED strip curves by stored offsets. pointKeys and
 * translations are parallel lists with one offset per key. A key whose keyIndex is -1 moves every
 * point of its curve; any other key moves only the point at keyIndex. RememberOrigValue must run
 * before Execute or InvExecute, because both read originalPoints with a running index that walks
 * keys and points in the order the snapshot was taken. Each direction then refreshes every touched
 * curve once through its strip and redraws either the new-shell mapping view or the open legacy
 * mapping window.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Bezier;
using System.Collections.Generic;
using System.Drawing;

public sealed class MoveStripPointsAction : CommandBase2
{
	/// <summary>
	/// Entry i here pairs with entry i of translations, and every loop below reads both lists by
	/// the same index.
	/// </summary>
	private List<SortKey> pointKeys = new List<SortKey>();

	private List<PointF> translations = new List<PointF>();

	/// <summary>
	/// Clones taken by RememberOrigValue, flattened in key order: a whole-curve key adds one entry
	/// per curve point, and a single-point key adds one entry. Example: keys [curve of 3 points,
	/// point 1 of another curve] give entries 0 to 2 for the first key and entry 3 for the second.
	/// </summary>
	private List<BezierPt> originalPoints = new List<BezierPt>();

	public override string TypeName => "MoveStripPoints";

	public override ActionKind ActionType => ActionKind.Edit;

	public MoveStripPointsAction()
	{
	}

	public MoveStripPointsAction(SortKey spr, PointF iTranslate)
	{
		translations.Add(iTranslate);
		pointKeys.Add(spr);
	}

	/// <summary>
	/// Every key in spr gets the same offset.
	/// </summary>
	public MoveStripPointsAction(List<SortKey> spr, PointF iTranslate)
	{
		foreach (SortKey key in spr)
		{
			pointKeys.Add(key);
			translations.Add(iTranslate);
		}
	}

	/// <summary>
	/// iTranslate needs at least spr.Count entries, or indexing a missing one throws; extra entries
	/// are ignored.
	/// </summary>
	public MoveStripPointsAction(List<SortKey> spr, List<PointF> iTranslate)
	{
		for (int i = 0; i < spr.Count; i++)
		{
			SortKey key = spr[i];
			PointF translation = iTranslate[i];
			pointKeys.Add(key);
			translations.Add(translation);
		}
	}

	public override string GenerateDescription(MainViewModel acontext)
	{
		return "Move points";
	}

	public override void Clear()
	{
		translations.Clear();
		originalPoints.Clear();
		pointKeys.Clear();
	}

	/// <summary>
	/// The BezierPt snapshots are cloned, so later edits to the source's points do not reach this
	/// copy; keys and offsets are added as they are.
	/// </summary>
	public override void Copy(CommandBase2 aaction)
	{
		Clear();
		MoveStripPointsAction source = (MoveStripPointsAction)aaction;
		foreach (BezierPt point in source.originalPoints)
		{
			originalPoints.Add(point.Clone());
		}
		foreach (SortKey key in source.pointKeys)
		{
			pointKeys.Add(key);
		}
		foreach (PointF translation in source.translations)
		{
			translations.Add(translation);
		}
	}

	public override CommandBase2 Clone()
	{
		MoveStripPointsAction clone = new MoveStripPointsAction();
		clone.Copy(this);
		return clone;
	}

	/// <summary>
	/// Each target becomes snapshot plus offset rather than current position plus offset, so a
	/// repeated Execute (redo) lands in the same place. Example: snapshot Main (10, 5) with offset
	/// (2, -1) becomes (12, 4).
	/// </summary>
	public override void Execute(MainViewModel acontext)
	{
		ShellWindow newShellWindow = acontext.NewShellWindow;
		if (newShellWindow != null)
		{
			MappingView mappingView = newShellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				// Holds each touched curve once with its strip, so a curve hit by several keys is
				// refreshed only once, after all its points have moved.
				Dictionary<LedBezierCurve, LedStrip> dictionary = new Dictionary<LedBezierCurve, LedStrip>();
				int pointIndex = 0;
				for (int i = 0; i < pointKeys.Count; i++)
				{
					SortKey spr = pointKeys[i];
					PointF pointF = translations[i];
					LedStrip strip = acontext.Workspace.jiw(spr.groupIndex);
					LedBezierCurve splN = acontext.Workspace.jiu(new BezierPointRef(spr.groupIndex, spr.animIndex));
					// A whole-curve key consumes as many snapshot entries as the curve has points
					// now, so that count must match the count at snapshot time.
					if (spr.keyIndex == -1)
					{
						for (int j = 0; j < splN.Points.Count; j++)
						{
							PointF main = originalPoints[pointIndex].Main;
							splN.Points[j].Main = new PointF(main.X + pointF.X, main.Y + pointF.Y);
							pointIndex++;
						}
					}
					else
					{
						PointF main = originalPoints[pointIndex].Main;
						splN.Points[spr.keyIndex].Main = new PointF(main.X + pointF.X, main.Y + pointF.Y);
						pointIndex++;
					}
					if (!dictionary.ContainsKey(splN))
					{
						dictionary.Add(splN, strip);
					}
				}
				foreach (LedBezierCurve curve in dictionary.Keys)
				{
					LedStrip strip = dictionary[curve];
					strip.RefreshForCurve(curve);
				}
				acontext.PreviewRenderer.jld();
				mappingView.Refresh();
				// Returning here stops the legacy-window path below from applying the move a
				// second time.
				return;
			}
		}
		// Reached only when there is no new shell window or its active view is not a MappingView.
		// The same move is applied, and the legacy strip editor is redrawn.
		if (acontext.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) is LSS.GUI.Mapping.MappingWindow mappingWindow)
		{
			LSS.GUI.Mapping.StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
			Dictionary<LedBezierCurve, LedStrip> dictionary2 = new Dictionary<LedBezierCurve, LedStrip>();
			int pointIndex = 0;
			for (int j = 0; j < pointKeys.Count; j++)
			{
				SortKey spr2 = pointKeys[j];
				PointF pointF2 = translations[j];
				LedStrip strip = acontext.Workspace.jiw(spr2.groupIndex);
				LedBezierCurve splN2 = acontext.Workspace.jiu(new BezierPointRef(spr2.groupIndex, spr2.animIndex));
				if (spr2.keyIndex == -1)
				{
					for (int k = 0; k < splN2.Points.Count; k++)
					{
						PointF main = originalPoints[pointIndex].Main;
						splN2.Points[k].Main = new PointF(main.X + pointF2.X, main.Y + pointF2.Y);
						pointIndex++;
					}
				}
				else
				{
					PointF main = originalPoints[pointIndex].Main;
					splN2.Points[spr2.keyIndex].Main = new PointF(main.X + pointF2.X, main.Y + pointF2.Y);
					pointIndex++;
				}
				if (!dictionary2.ContainsKey(splN2))
				{
					dictionary2.Add(splN2, strip);
				}
			}
			foreach (LedBezierCurve curve in dictionary2.Keys)
			{
				LedStrip strip = dictionary2[curve];
				strip.RefreshForCurve(curve);
			}
			acontext.PreviewRenderer.jld();
			stripEditor.Redraw();
		}
	}

	/// <summary>
	/// Mirrors Execute, but sets each target's Main back to the snapshot entry at the same running
	/// index and ignores the offsets.
	/// </summary>
	public override void InvExecute(MainViewModel acontext)
	{
		ShellWindow newShellWindow = acontext.NewShellWindow;
		if (newShellWindow != null)
		{
			MappingView mappingView = newShellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				Dictionary<LedBezierCurve, LedStrip> dictionary = new Dictionary<LedBezierCurve, LedStrip>();
				int pointIndex = 0;
				for (int i = 0; i < pointKeys.Count; i++)
				{
					SortKey spr = pointKeys[i];
					_ = translations[i];
					LedStrip strip = acontext.Workspace.jiw(spr.groupIndex);
					LedBezierCurve splN = acontext.Workspace.jiu(new BezierPointRef(spr.groupIndex, spr.animIndex));
					if (spr.keyIndex == -1)
					{
						for (int j = 0; j < splN.Points.Count; j++)
						{
							originalPoints.Add(splN.Points[j].Clone());
							splN.Points[j].Main = originalPoints[pointIndex].Main;
							pointIndex++;
						}
					}
					else
					{
						splN.Points[spr.keyIndex].Main = originalPoints[pointIndex].Main;
						pointIndex++;
					}
					if (!dictionary.ContainsKey(splN))
					{
						dictionary.Add(splN, strip);
					}
				}
				foreach (LedBezierCurve curve in dictionary.Keys)
				{
					LedStrip strip = dictionary[curve];
					strip.RefreshForCurve(curve);
				}
				acontext.PreviewRenderer.jld();
				mappingView.Refresh();
				return;
			}
		}
		if (acontext.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) is LSS.GUI.Mapping.MappingWindow mappingWindow)
		{
			LSS.GUI.Mapping.StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
			Dictionary<LedBezierCurve, LedStrip> dictionary2 = new Dictionary<LedBezierCurve, LedStrip>();
			int pointIndex = 0;
			for (int j = 0; j < pointKeys.Count; j++)
			{
				SortKey spr2 = pointKeys[j];
				_ = translations[j];
				LedStrip strip = acontext.Workspace.jiw(spr2.groupIndex);
				LedBezierCurve splN2 = acontext.Workspace.jiu(new BezierPointRef(spr2.groupIndex, spr2.animIndex));
				if (spr2.keyIndex == -1)
				{
					for (int k = 0; k < splN2.Points.Count; k++)
					{
						originalPoints.Add(splN2.Points[k].Clone());
						splN2.Points[k].Main = originalPoints[pointIndex].Main;
						pointIndex++;
					}
				}
				else
				{
					splN2.Points[spr2.keyIndex].Main = originalPoints[pointIndex].Main;
					pointIndex++;
				}
				if (!dictionary2.ContainsKey(splN2))
				{
					dictionary2.Add(splN2, strip);
				}
			}
			foreach (LedBezierCurve curve in dictionary2.Keys)
			{
				LedStrip strip = dictionary2[curve];
				strip.RefreshForCurve(curve);
			}
			acontext.PreviewRenderer.jld();
			stripEditor.Redraw();
		}
	}

	/// <summary>
	/// The running index in Execute and InvExecute starts at entry 0, so this snapshot must be
	/// taken before either of them runs.
	/// </summary>
	public override void RememberOrigValue(MainViewModel acontext)
	{
		for (int i = 0; i < pointKeys.Count; i++)
		{
			SortKey spr = pointKeys[i];
			_ = translations[i];
			acontext.Workspace.jiw(spr.groupIndex);
			LedBezierCurve curve = acontext.Workspace.jiu(new BezierPointRef(spr.groupIndex, spr.animIndex));
			if (spr.keyIndex == -1)
			{
				for (int j = 0; j < curve.Points.Count; j++)
				{
					originalPoints.Add(curve.Points[j].Clone());
				}
			}
			else
			{
				originalPoints.Add(curve.Points[spr.keyIndex].Clone());
			}
		}
	}

	public override bool CopyOrigValue(CommandBase2 aaction)
	{
		// CompareProperty always returns false in this class, so this method returns false without
		// copying anything.
		if (!CompareProperty(aaction))
		{
			return false;
		}
		MoveStripPointsAction source = (MoveStripPointsAction)aaction;
		originalPoints.Clear();
		foreach (BezierPt point in source.originalPoints)
		{
			originalPoints.Add(point.Clone());
		}
		return true;
	}

	public override bool CompareProperty(CommandBase2 aaction)
	{
		return false;
	}
}
