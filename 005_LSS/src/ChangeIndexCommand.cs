/*
 * Records a change of the selected animation point as an undoable command. Execute writes
 * m_pointIndex into the context's SelAnimPointIndex, and InvExecute writes back the index that
 * RememberOrigValue captured. Both then refresh whichever legacy window and shell view are open.
 * RememberOrigValue must run before the index changes, or undo restores the last captured value,
 * -1 by default.
 */
global using SelectAnimPointAction = ChangeIndexCommand;
using LSS.GUI;
using FenbeRa.Xml;

public sealed class ChangeIndexCommand : IEditCommand
{
	/// <summary>
	/// Both indices stay -1 until the constructor, RememberOrigValue or Copy sets them, and Clear
	/// returns them to -1.
	/// </summary>
	int m_pointIndex = -1;
	int m_origPointIndex = -1;

	public ChangeIndexCommand()
	{
	}

	public ChangeIndexCommand(int pointIndex)
	{
		m_pointIndex = pointIndex;
	}

	public override string TypeName => "SelectAnimPoint";

	public override ActionKind ActionType
	{
		get { return ActionKind.Select; }
	}

	public override string GenerateDescription(ActionContext context)
	{
		return $"Select point {m_pointIndex}";
	}

	public override void Clear()
	{
		m_pointIndex = -1;
		m_origPointIndex = -1;
	}

	public override void Copy(IEditCommand srcAbsAction)
	{
		Clear();

		ChangeIndexCommand source = srcAbsAction as ChangeIndexCommand;

		m_pointIndex = source.m_pointIndex;
		m_origPointIndex = source.m_origPointIndex;
	}

	public override IEditCommand Clone()
	{
		ChangeIndexCommand copy = new ChangeIndexCommand();
		copy.Copy(this);

		return copy;
	}

	public override void Execute(ActionContext context)
	{
		// The index is written before the refreshes so the window and shell view redraw with the
		// new selection.
		context.SelAnimPointIndex = m_pointIndex;

		LSSWindow window = context.LastOpenedWindow;

		if (window != null)
		{
			window.UpdateControls();
		}

		LSS.GUI.NewDesign.ShellView shellView = context.LastOpenedShellView;
		if (shellView is not null)
		{
			shellView.Refresh();
		}
	}

	public override void InvExecute(ActionContext context)
	{
		context.SelAnimPointIndex = m_origPointIndex;

		LSSWindow window = context.LastOpenedWindow;

		if (window != null)
		{
			window.UpdateControls();
		}

		LSS.GUI.NewDesign.ShellView shellView = context.LastOpenedShellView;
		if (shellView is not null)
		{
			shellView.Refresh();
		}
	}

	public override void RememberOrigValue(ActionContext context)
	{
		m_origPointIndex = context.SelAnimPointIndex;
	}

	public override bool CopyOrigValue(IEditCommand srcAbsAction)
	{
		if (!CompareProperty(srcAbsAction))
		{
			return false;
		}

		ChangeIndexCommand src = srcAbsAction as ChangeIndexCommand;

		this.m_origPointIndex = src.m_origPointIndex;

		return true;
	}

	/// <summary>
	/// Matches on TypeName alone, so any two point-selection commands compare equal whatever their
	/// indices.
	/// </summary>
	public override bool CompareProperty(IEditCommand absAction)
	{
		return absAction.TypeName == this.TypeName;
	}
}
