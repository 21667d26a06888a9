/*
 * Sets the LED count on the LED strips (curves) of a set of grid cells, as an undoable edit
 * command. RememberOrigValue must run before InvExecute, because it fills mOrigNumOfLEDs in the
 * same order as mAffectedPixelMappings and InvExecute restores by index. When the count shrinks,
 * Execute first passes a range on each affected Ethernet output to InsertApaCurve. It then writes
 * the new counts, marks each distinct affected curve's cached output values for update once,
 * raises LED-count and size notifications on every Ethernet output, and refreshes the mapping view
 * and preview. The global alias makes SetLedCountAction name this same type across the
 * compilation.
 */
global using SetLedCountAction = SetCurveLedsAction;
using System.Collections.Generic;
using Avalonia.Collections;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using ReactiveUI;
using System.Runtime.CompilerServices;

/// <summary>
/// Экшен устанавливает количество светодиодов в кривых заданных маппингов.
/// </summary>
public sealed class SetCurveLedsAction : IEditCommand
{
	#region Для запоминания

	/// <summary>
	/// Target count written to every affected cell and to the context's NumberOfLEDs.
	/// </summary>
	int mNewNumOfLEDs;
	List<GridCell> mAffectedPixelMappings = new List<GridCell>();
	/// <summary>
	/// Holds one entry per affected cell, at the same index, with that cell's count before Execute.
	/// </summary>
	List<int> mOrigNumOfLEDs = new List<int>();

	#endregion

	#region Конструкторы

	/// <summary>
	/// Конструктор.
	/// </summary>
	public SetCurveLedsAction()
	{
	}

	/// <summary>
	/// Конструктор.
	/// </summary>
	public SetCurveLedsAction(GridCell aMapping, int aNumOfPoints)
	{
		// Single-cell form: the list gets exactly one entry.
		mAffectedPixelMappings.Add(aMapping);
		mNewNumOfLEDs = aNumOfPoints;

	}

	/// <summary>
	/// Конструктор.
	/// </summary>
	public SetCurveLedsAction(IEnumerable<GridCell> aMappings, int aNumOfPoints)
	{
		// Cells are copied into the action's own list in enumeration order, which fixes the index
		// pairing with mOrigNumOfLEDs.
		foreach(var m in aMappings)
		{
			mAffectedPixelMappings.Add(m);
		}
		mNewNumOfLEDs = aNumOfPoints;
	}

	#endregion

	#region Свойства

	/// <summary>
	/// Имя типа экшена.
	/// </summary>
	override public string TypeName => "SetCurveLEDs";

	/// <summary>
	/// Тип экшена.
	/// </summary>
	public override ActionKind ActionType => ActionKind.Edit;

	#endregion

	#region Методы

	/// <summary>
	/// Генерирует описание экшена.
	/// </summary>
	/// <param name="aWorkspaceEditor">WorkspaceEditor, который относится к этому действию.</param>
	/// <returns>Описание экшена.</returns>
	public override string GenerateDescription(ActionContext aWorkspaceEditor)
	{
		// The description names only the count, not which cells change.
		return $"Set {mNewNumOfLEDs} points";
	}

	/// <summary>
	/// Очищает экшен.
	/// </summary>
	public override void Clear()
	{
		mAffectedPixelMappings.Clear();
		mNewNumOfLEDs = 0;
		mOrigNumOfLEDs.Clear();
	}

	/// <summary>
	/// Копирует экшен.
	/// </summary>
	public override void Copy(IEditCommand aSrcAction)
	{
		Clear();

		// The cast throws if the source is a different command type.
		SetCurveLedsAction src = (SetCurveLedsAction)aSrcAction;
		mNewNumOfLEDs = src.mNewNumOfLEDs;
		mOrigNumOfLEDs = src.mOrigNumOfLEDs;
	}

	/// <summary>
	/// Создает клон этого экшена.
	/// </summary>
	public override IEditCommand Clone()
	{
		SetCurveLedsAction clon = new SetCurveLedsAction();
		clon.Copy(this);
		return clon;
	}

	/// <summary>
	/// Выполняет экшен.
	/// </summary>
	/// <param name="aWorkspaceEditor">WorkspaceEditor, который относится к этому действию.</param>
	public override void Execute(ActionContext aWorkspaceEditor)
	{
		GridCell mapping = GridCell.CreateEmpty();
		LedStrip curve;
		int origNumOfLEDs;
		// Set before the loop, so it changes even when no cells are listed.
		aWorkspaceEditor.NumberOfLEDs = mNewNumOfLEDs;

		List<LedStrip> reffreshNetOutputs = new List<LedStrip>();

		foreach (GridCell m in mAffectedPixelMappings)
		{
			mapping = m;
			curve = aWorkspaceEditor.Workspace.GetApaCurveA(mapping.Row);
			origNumOfLEDs = aWorkspaceEditor.Workspace.GetMappingCurveCont(mapping).NumOfLEDs;

			// Only a decrease adjusts output ranges, and this happens before the new count is
			// written below.
			if(mNewNumOfLEDs < origNumOfLEDs)
			{
				UpdateMappingOutputsCachedValue(aWorkspaceEditor, curve, origNumOfLEDs, mNewNumOfLEDs);
			}

			aWorkspaceEditor.Workspace.GetMappingCurveCont(mapping).NumOfLEDs = mNewNumOfLEDs;
			// A curve shared by several cells is collected once, so NeedUpdateOutputsCachedValue
			// runs once per curve.
			if (!reffreshNetOutputs.Contains(curve)) { reffreshNetOutputs.Add(curve); }
		}

		foreach (LedStrip curve1 in reffreshNetOutputs)
		{
			curve1.NeedUpdateOutputsCachedValue();
		}

		// Notifies all outputs of every net mapping, not only the outputs that contain an affected
		// curve.
		foreach(NetMapping netMap in aWorkspaceEditor.WEMapping.NetMappings)
		{
			foreach(EthernetOutput2 ethItem in netMap.Ethernet.Outputs)
			{
				ethItem.RaisePropertyChanged(nameof(ethItem.LEDsCount));
				ethItem.RaisePropertyChanged(nameof(ethItem.IsOverSize));
				ethItem.RaisePropertyChanged(nameof(ethItem.IsNotOverSize));
			}
		}

		aWorkspaceEditor.WEArtNet.MappingChanged = true;

		var shellW = aWorkspaceEditor.NewShellWindow;
		// If the active view is a MappingView, it is refreshed. Otherwise the ArtNet mapping
		// control, if there is one, gets DataChanged.
		var mapView = shellW?.ActiveView as MappingView;
		if (mapView != null)
		{
			mapView.Refresh();
		}
		else
		{
			//Refresh mapping outputs
			ArtNetMappingUC? amuc = GetArtNetMappingUC(aWorkspaceEditor);
			amuc?.DataChanged(null);
		}

		aWorkspaceEditor.PreviewRenderer.ForceCalculate();
	}

	/// <summary>
	/// Выполняет обратный экшена.
	/// </summary>
	/// <param name="aWorkspaceEditor">WorkspaceEditor, который относится к этому действию.</param>
	public override void InvExecute(ActionContext aWorkspaceEditor)
	{
		List<LedStrip> reffreshNetOutputs = new List<LedStrip>();

		int i;
		for (i = 0; i < mAffectedPixelMappings.Count; i++)
		{
			GridCell mapping = mAffectedPixelMappings[i];
			LedStrip curve = aWorkspaceEditor.Workspace.GetApaCurveA(mapping.Row);
			// Relies on mOrigNumOfLEDs having an entry at every index of mAffectedPixelMappings,
			// as filled by RememberOrigValue or CopyOrigValue.
			aWorkspaceEditor.Workspace.GetMappingCurveCont(mapping).NumOfLEDs = mOrigNumOfLEDs[i];
			if (!reffreshNetOutputs.Contains(curve))
			{
				reffreshNetOutputs.Add(curve);
			}
		}

		foreach (LedStrip curve in reffreshNetOutputs)
		{
			curve.NeedUpdateOutputsCachedValue();
		}

		foreach (NetMapping netMap in aWorkspaceEditor.WEMapping.NetMappings)
		{
			foreach (EthernetOutput2 ethItem in netMap.Ethernet.Outputs)
			{
				ethItem.RaisePropertyChanged(nameof(ethItem.LEDsCount));
				ethItem.RaisePropertyChanged(nameof(ethItem.IsOverSize));
				ethItem.RaisePropertyChanged(nameof(ethItem.IsNotOverSize));
			}
		}

		aWorkspaceEditor.PreviewRenderer.ForceCalculate();

		var shellW = aWorkspaceEditor.NewShellWindow;
		if (shellW != null)
		{
			var mapView = shellW.ActiveView as MappingView;
			if (mapView != null)
			{
				mapView.Refresh();
			}
		}
	}

	void UpdateMappingOutputsCachedValue(ActionContext aWorkspaceEditor, LedStrip aCurve, int aOrigNumOfLEDs, int aNewNumOfLEDs)
	{
		foreach (NetMapping netMap in aWorkspaceEditor.WEMapping.NetMappings)
		{
			// Disconnected net mappings are skipped.
			if (netMap.IsDisconnected) { continue; }
			AvaloniaList<EthernetOutput2> outputsEd = netMap.Ethernet.Outputs;
			for (int i = 0; i < outputsEd.Count; i++)
			{
				EthernetOutput2 outEth = outputsEd[i];
				bool curveExistInOutput = false;
				foreach(OutputStrip curveItem in outEth.Strips)
				{
					if(curveItem.Strip == aCurve)
					{
						curveExistInOutput = true;
						break;
					}
				}

				// The LED counts of all strips on an output that carries the curve are summed.
				// Example: strips of 100 and 50 give newIdx 150. Shrinking the curve from 50 to 30
				// then calls InsertApaCurve(i, 130, 150), a range as wide as the reduction at the
				// end of the output.
				if(curveExistInOutput)
				{
					int newIdx = 0;
					foreach (OutputStrip curveItem in outEth.Strips)
					{
						newIdx += curveItem.LEDsCount;
					}
					netMap.Ethernet.InsertApaCurve(i, (newIdx - (aOrigNumOfLEDs - aNewNumOfLEDs)), newIdx);
				}
			}
		}
	}

	/// <summary>
	/// Сравнивает 2 экшена по содержимому.
	/// </summary>
	/// <param name="aOtherAction">Второй экшен.</param>
	public override bool CompareProperty(IEditCommand aOtherAction)
	{
		// Two actions match whenever both are SetCurveLEDs, whatever their counts or cells.
		return aOtherAction.TypeName == TypeName;
	}

	/// <summary>
	/// Запоминает оригинальное значение.
	/// </summary>
	/// <param name="aWorkspaceEditor">WorkspaceEditor, который относится к этому действию.</param>
	public override void RememberOrigValue(ActionContext aWorkspaceEditor)
	{
		// Cleared first so that calling it again replaces the values instead of appending to them.
		mOrigNumOfLEDs.Clear();
		foreach (GridCell mapping in mAffectedPixelMappings)
		{
			var _ = aWorkspaceEditor.Workspace.GetMappingCurveCont(mapping);
			mOrigNumOfLEDs.Add(_.NumOfLEDs);
		}
	}

	/// <summary>
	/// Копирует оригинальное значение.
	/// </summary>
	/// <param name="aSrcAction">Экшен, который нужно скопировать.</param>
	public override bool CopyOrigValue(IEditCommand aSrcAction)
	{
		// Values are copied into this action's own list one by one, and the method always reports
		// success.
		mOrigNumOfLEDs.Clear();

		SetCurveLedsAction src = (SetCurveLedsAction)aSrcAction;

		int numOfLEDs;
		foreach (int numOfLEDsOriginal in src.mOrigNumOfLEDs)
		{
			numOfLEDs = numOfLEDsOriginal;
			mOrigNumOfLEDs.Add(numOfLEDs);
		}

		return true;
	}

	#endregion

	ArtNetMappingUC? GetArtNetMappingUC(ActionContext aWorkspaceEditor)
	{
		// Returns null when no MappingWindow is open or it has no ArtNet dock window.
		var mapWin = aWorkspaceEditor.GetWindow(typeof(MappingWindow)) as MappingWindow;
		if (mapWin == null)
		{
			return null;
		}

		var dw = mapWin.ArtNetDockWindow;
		if (dw == null)
		{
			return null;
		}

		return dw.UC;
	}
}
