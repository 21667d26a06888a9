using System;
using Avalonia;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;

/// <summary>
/// Action to change the screen grabber rectangle.
/// </summary>
public sealed class SetGrabAreaCommand : IEditCommand
{
	/// <summary>
	/// The element index.
	/// </summary>
	int fElementIndex = -1;

	/// <summary>
	/// New screen grabber rectangle.
	/// </summary>
	PixelRect fNewRect;
	/// <summary>
	/// Original screen grabber rectangle.
	/// </summary>
	PixelRect fOldRect;

	/// <summary>
	/// Create the action (for loading from XML, for example).
	/// </summary>
	public SetGrabAreaCommand()
	{
	}

	/// <summary>
	/// Create setting screen grabber rectangle action.
	/// </summary>
	/// <param name="elementIndex">Element index.</param>
	/// <param name="newRect">New rectangle.</param>
	public SetGrabAreaCommand( int elementIndex, PixelRect newRect)
	{
		// The old rectangle holds its default until RememberOrigValue runs.
		fElementIndex = elementIndex;
		fNewRect = newRect;
	}

	/// <summary>
	/// Get type name.
	/// </summary>
	public override string TypeName { get { return "SetIGScreenGrabberRect"; } }

	/// <summary>
	/// Get action type.
	/// </summary>
	public override ActionKind ActionType { get { return ActionKind.Edit; } }

	/// <summary>
	/// Generate action description.
	/// </summary>
	/// <param name="context">The undo/redo context.</param>
	/// <returns>Description.</returns>
	public override string GenerateDescription( ActionContext context)
	{
		VideoScene vw = context.VideoSceneForEdit;
		_ = vw.Elements[ fElementIndex];
		return "Set screengrabber rectangle " + fNewRect.ToString();
	}

	/// <summary>
	/// Clear all data.
	/// </summary>
	public override void Clear()
	{
		// Only the index is reset, because Copy overwrites both rectangles right after calling
		// this.
		fElementIndex = -1;
	}

	/// <summary>
	/// Copy from another action.
	/// </summary>
	/// <param name="pAction">The action to copy from.</param>
	public override void Copy( IEditCommand pAction)
	{
		Clear();
		SetGrabAreaCommand otherTyped = (SetGrabAreaCommand)pAction;
		fElementIndex = otherTyped.fElementIndex;
		fNewRect = otherTyped.fNewRect;
		fOldRect = otherTyped.fOldRect;
	}

	/// <summary>
	/// Create a copy of this object.
	/// </summary>
	/// <returns></returns>
	public override IEditCommand Clone()
	{
		SetGrabAreaCommand result = new SetGrabAreaCommand();
		result.Copy( this);
		return result;
	}

	/// <summary>
	/// Execute the action.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void Execute( ActionContext context)
	{
		VideoScene vw = context.VideoSceneForEdit;
		// The element at this index must hold a screen grabber; otherwise the as-cast yields null.
		IGScreenGrabber ec = vw.Elements[ fElementIndex].IG as IGScreenGrabber;
		// Location and size are set separately, while the original is read back whole through
		// Rect.
		ec.Location = new PixelPoint( fNewRect.X, fNewRect.Y);
		ec.Size = new PixelSize( fNewRect.Width, fNewRect.Height);

		// Update the GUI
		ShellWindow psw = context.NewShellWindow;
		if ( psw != null)
		{
			if ( ( psw.ActiveView as VideoSceneView) is VideoSceneView vsv)
				vsv.Refresh();
		}
		else
		{
			LSSWindow wnd = context.LastOpenedWindow;
			wnd?.UpdateControls();
		}
	}

	/// <summary>
	/// Execute the reverse action.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void InvExecute( ActionContext context)
	{
		VideoScene vw = context.VideoSceneForEdit;
		IGScreenGrabber ec = vw.Elements[ fElementIndex].IG as IGScreenGrabber;
		// This restores the rectangle recorded by RememberOrigValue or copied by CopyOrigValue.
		ec.Location = new PixelPoint( fOldRect.X, fOldRect.Y);
		ec.Size = new PixelSize( fOldRect.Width, fOldRect.Height);

		// Update the GUI
		ShellWindow psw = context.NewShellWindow;
		if ( psw != null)
		{
			if ( ( psw.ActiveView as VideoSceneView) is VideoSceneView vsv)
				vsv.Refresh();
		}
		else
		{
			LSSWindow wnd = context.LastOpenedWindow;
			wnd?.UpdateControls();
		}
	}

	/// <summary>
	/// Remember original value before execution.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void RememberOrigValue( ActionContext context)
	{
		VideoScene vw = context.VideoSceneForEdit;
		IGScreenGrabber ec = vw.Elements[ fElementIndex].IG as IGScreenGrabber;
		// Must be read before Execute, while the grabber still has its original area.
		fOldRect = ec.Rect;
	}

	/// <summary>
	/// Copy original property value from the other action.
	/// </summary>
	/// <param name="pAction">Action to copy property from.</param>
	/// <returns></returns>
	public override bool CopyOrigValue( IEditCommand pAction)
	{
		if ( !CompareProperty( pAction))
			return false;

		SetGrabAreaCommand otherTyped = pAction as SetGrabAreaCommand;
		// Taking the other command's original lets one undo return to the rectangle from before
		// both edits.
		fOldRect = otherTyped.fOldRect;

		return true;
	}

	/// <summary>
	/// Compare "self" property with other action's property (to understand whether can be replaced).
	/// </summary>
	/// <param name="pAction">Consequent action.</param>
	/// <returns><b>true</b> is can be replaced.</returns>
	public override bool CompareProperty( IEditCommand pAction)
	{
		if ( pAction.TypeName != TypeName)
			return false;

		SetGrabAreaCommand otherTyped = pAction as SetGrabAreaCommand;
		// Commands merge only for the same element index.
		return otherTyped.fElementIndex == fElementIndex;
	}
}
