global using CommandEntry2 = RenderItem;
using LSS;
using LSS.Commands;
using System;

/// <summary>
/// Pairs the render state a command was issued at with the edit command to run.
/// </summary>
public struct RenderItem
{
	public RenderState Context;

	public IEditCommand Action;

	public RenderItem()
	{
		Context = null;
		Action = null;
	}

	public RenderItem(RenderState cmiTime, IEditCommand cmd)
	{
		Context = null;
		Action = null;
		Context = cmiTime;
		Action = cmd;
	}

	// Names the control processes and the remote controller read for Context and Action.
	public RenderState Source => Context;
	public IEditCommand Command => Action;
	public IEditCommand shellAction => Action;
	public IEditCommand Effect => Action;
	public IEditCommand sceneCtrl => Action;
}
