/*
 * Undoable edit that moves one element of a video scene to a new rectangle, with the scene given
 * by a SceneAddress and the element by its index. RememberOrigValue must run before InvExecute so
 * that origRect holds the rectangle to restore. CopyOrigValue lets an action with the same type,
 * scene and element hand over its remembered original. Execute and InvExecute set the rect, force
 * a configuration rebuild and then refresh either the new shell's active VideoSceneView or the
 * last opened window.
 */
using Avalonia;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetVideoElementRectAction : IEditCommand
{
	/// <summary>
	/// ibn and -1 mark "no scene" and "no element"; Clear resets both fields to these values.
	/// </summary>
	private SceneAddress sceneRef = SceneAddress.ibn;

	private int elementIndex = -1;

	private Rect newRect;

	private Rect origRect;

	public SetVideoElementRectAction()
	{
	}

	public SetVideoElementRectAction(int ix, Rect rect)
	{
		// Resolves the address of the scene currently open for editing through hhz; the other
		// constructor takes the address as an argument.
		ActionContext context = ApplicationController.GetInstance().Context;
		sceneRef = context.Workspace.hhz(context.VideoSceneForEdit);
		elementIndex = ix;
		newRect = rect;
	}

	public SetVideoElementRectAction(SceneAddress address, int ix, Rect rect)
	{
		_ = ApplicationController.GetInstance().Context;
		sceneRef = address;
		elementIndex = ix;
		newRect = rect;
	}

	public override string TypeName => "SetVideoElementRect";

	public override ActionKind ActionType => ActionKind.Edit;

	public override string GenerateDescription(ActionContext context)
	{
		VideoScene videoScene = context.Workspace.hhy(sceneRef) as VideoScene;
		// elementIndex must be a valid index into Elements when this runs.
		SceneElement element = videoScene.Elements[elementIndex];
		return "Move position of " + element.IG.DisplayName;
	}

	public override void Clear()
	{
		sceneRef = SceneAddress.ibn;
		elementIndex = -1;
	}

	public override void Copy(IEditCommand action)
	{
		Clear();
		SetVideoElementRectAction setVideoElementRect = (SetVideoElementRectAction)action;
		sceneRef = setVideoElementRect.sceneRef;
		// Only the scene address and element index are copied; a clone's newRect and origRect stay
		// at default(Rect).
		elementIndex = setVideoElementRect.elementIndex;
	}

	public override IEditCommand Clone()
	{
		SetVideoElementRectAction setVideoElementRect = new SetVideoElementRectAction();
		setVideoElementRect.Copy(this);
		return setVideoElementRect;
	}

	public override void Execute(ActionContext context)
	{
		VideoScene videoScene = context.Workspace.hhy(sceneRef) as VideoScene;
		SceneElement videoElement = videoScene.Elements[elementIndex];
		videoElement.Rect = newRect;
		videoScene.ForceConfigurationRebuild();
		if (context.NewShellWindow is ShellWindow shellWindow)
		{
			(shellWindow.ActiveView as VideoSceneView)?.Refresh();
			// When the new shell is present, the window update below is skipped even if its active
			// view is not a VideoSceneView.
			return;
		}
		LSSWindow lssWindow = context.LastOpenedWindow;
		if (lssWindow != null)
		{
			lssWindow.UpdateControls();
			if (lssWindow is LSS.GUI.MainWindow.MainWindow)
			{
				// Only the main window gets a scene preview call; other windows only update their
				// controls.
				lssWindow.OnScenePreview(sceneRef);
			}
		}
	}

	public override void InvExecute(ActionContext context)
	{
		VideoScene videoScene = context.Workspace.hhy(sceneRef) as VideoScene;
		SceneElement videoElement = videoScene.Elements[elementIndex];
		// origRect is default(Rect) unless RememberOrigValue or CopyOrigValue has run first.
		videoElement.Rect = origRect;
		videoScene.ForceConfigurationRebuild();
		if (context.NewShellWindow is ShellWindow shellWindow)
		{
			(shellWindow.ActiveView as VideoSceneView)?.Refresh();
			return;
		}
		LSSWindow lssWindow = context.LastOpenedWindow;
		if (lssWindow != null)
		{
			lssWindow.UpdateControls();
			if (lssWindow is LSS.GUI.MainWindow.MainWindow)
			{
				lssWindow.OnScenePreview(sceneRef);
			}
		}
	}

	public override void RememberOrigValue(ActionContext context)
	{
		VideoScene videoScene = context.Workspace.hhy(sceneRef) as VideoScene;
		SceneElement videoElement = videoScene.Elements[elementIndex];
		origRect = videoElement.Rect;
	}

	public override bool CopyOrigValue(IEditCommand action)
	{
		// Returns false and leaves origRect unchanged when the other action targets a different
		// type, scene or element.
		if (!CompareProperty(action))
		{
			return false;
		}
		SetVideoElementRectAction setVideoElementRect = action as SetVideoElementRectAction;
		origRect = setVideoElementRect.origRect;
		return true;
	}

	public override bool CompareProperty(IEditCommand action)
	{
		// The TypeName check comes first, so the cast below is reached only by actions that report
		// this type name.
		if (action.TypeName != TypeName)
		{
			return false;
		}
		SetVideoElementRectAction setVideoElementRect = (SetVideoElementRectAction)action;
		return setVideoElementRect.sceneRef == sceneRef && setVideoElementRect.elementIndex == elementIndex;
	}
}
