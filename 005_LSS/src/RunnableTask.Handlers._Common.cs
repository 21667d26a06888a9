/*
 * Defines a select-kind edit command that holds one strip index, named "UnselectStrip", with the
 * global alias UnselectStripCommand pointing to it. Clone makes a new instance and fills it
 * through Copy. Remembering or comparing original values does no work.
 */
global using UnselectStripCommand = DeselectStripAction;
using LSS;
using LSS.GUI;
using LSS.GUI.Tools;
using FenbeRa.Xml;
using System;
using System.Xml;

public sealed class DeselectStripAction : IEditCommand
{
	/// <summary>
	/// -1 marks that no index was given; Clear resets to it.
	/// </summary>
	private int mIndex = -1;

	public DeselectStripAction()
	{
	}

	public DeselectStripAction(int aIndex)
	{
		mIndex = aIndex;
	}

	public override string TypeName => "UnselectStrip";

	public override ActionKind ActionType => ActionKind.Select;

	public override void Clear()
	{
		mIndex = -1;
	}

	public override void Copy(IEditCommand action)
	{
		Clear();
		// The cast throws InvalidCastException when action is another command type.
		DeselectStripAction deselectStripAction = (DeselectStripAction)action;
		mIndex = deselectStripAction.mIndex;
	}

	public override IEditCommand Clone()
	{
		DeselectStripAction deselectStripAction = new DeselectStripAction();
		deselectStripAction.Copy(this);
		return deselectStripAction;
	}

	public override void RememberOrigValue(ActionContext aAppManager)
	{
	}

	public override bool CopyOrigValue(IEditCommand action)
	{
		return true;
	}

	public override bool CompareProperty(IEditCommand action)
	{
		// Always false, so no other command ever counts as matching this one.
		return false;
	}
}
