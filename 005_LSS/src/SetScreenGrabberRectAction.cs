/*
 * Sets the capture rectangle of the screen grabber image generator in one element of the video
 * scene being edited, and can undo it. RememberOrigValue must run before Execute to store the
 * grabber's current Rect in origRect, which InvExecute writes back. Execute and InvExecute both
 * split a PixelRect into a location and a size, then refresh a video scene view in the shell
 * window if one is active. Without a shell window they update the last opened window instead. Two
 * of these actions match in CompareProperty when they target the same element.
 */
global using SetGrabAreaCommand = SetScreenGrabberRectAction;
using LSS; using LSS.GUI; using LSS.GUI.NewDesign.Shell; using LSS.GUI.NewDesign.VideoSceneWindow;

[ByteMarker( 1 )]
[ByteTag( 0 )]
public sealed class SetScreenGrabberRectAction : CommandBase2
{
    /// <summary>
    /// rect is the value to apply, and origRect is the value captured for undo.
    /// </summary>
    Avalonia.PixelRect rect;
    Avalonia.PixelRect origRect;
    /// <summary>
    /// Index into VideoSceneForEdit.Elements. It stays -1 until set by the constructor or Copy.
    /// </summary>
    int elementIndex = -1;

    public SetScreenGrabberRectAction() { }

    public SetScreenGrabberRectAction(int index, Avalonia.PixelRect newRect)
    {
        elementIndex = index;
        rect = newRect;
    }

    public override string TypeName
    {
        get { return "SetIGScreenGrabberRect"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel viewModel)
    {
        LSS.Data.Scenes.VideoScenes.VideoScene videoScene = viewModel.VideoSceneForEdit;
        _ = videoScene.Elements[elementIndex];
        // The description text carries only the new rectangle, in PixelRect's ToString form.
        return "Set screengrabber rectangle " + rect.ToString();
    }

    /// <summary>
    /// Only the element index is reset; both rectangles keep their values.
    /// </summary>
    public override void Clear()
    {
        elementIndex = -1;
    }

    public override void Copy(CommandBase2 other)
    {
        SetScreenGrabberRectAction source;

        Clear();
        source = (SetScreenGrabberRectAction)(object)other;
        elementIndex = source.elementIndex;
        rect = source.rect;
        origRect = source.origRect;
    }

    public override CommandBase2 Clone()
    {
        SetScreenGrabberRectAction r = new SetScreenGrabberRectAction();
        r.Copy(this);
        return r;
    }

    public override void Execute(MainViewModel viewModel)
    {
        LSS.Data.Scenes.VideoScenes.VideoScene videoScene = viewModel.VideoSceneForEdit;
        LSS.Data.Scenes.VideoScenes.ImageGenerators.IGScreenGrabber grabber = videoScene.Elements[elementIndex].IG as LSS.Data.Scenes.VideoScenes.ImageGenerators.IGScreenGrabber;
        // The grabber keeps position and size separately. Example: rect (10, 20, 300, 200) becomes
        // Location (10, 20) and Size 300×200.
        grabber.Location = new Avalonia.PixelPoint(rect.X, rect.Y);
        grabber.Size = new Avalonia.PixelSize(rect.Width, rect.Height);
        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = viewModel.NewShellWindow;

        if ( shellWindow != null )
        {
            // Only a VideoSceneView is refreshed. With any other active view nothing is redrawn,
            // and the early return still skips the older window.
            if ( shellWindow.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView view )
                view.Refresh();
            return;
        }

        LSSWindow window = viewModel.LastOpenedWindow;
        window?.UpdateControls();
    }

    public override void InvExecute(MainViewModel viewModel)
    {
        LSS.Data.Scenes.VideoScenes.VideoScene videoScene = viewModel.VideoSceneForEdit;
        LSS.Data.Scenes.VideoScenes.ImageGenerators.IGScreenGrabber grabber = videoScene.Elements[elementIndex].IG as LSS.Data.Scenes.VideoScenes.ImageGenerators.IGScreenGrabber;
        grabber.Location = new Avalonia.PixelPoint(origRect.X, origRect.Y);
        grabber.Size = new Avalonia.PixelSize(origRect.Width, origRect.Height);
        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = viewModel.NewShellWindow;

        if ( shellWindow != null )
        {
            if ( shellWindow.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView view )
                view.Refresh();
            return;
        }

        LSSWindow window = viewModel.LastOpenedWindow;
        window?.UpdateControls();
    }

    /// <summary>
    /// Captures the grabber's current Rect, so calling it after Execute would store the new
    /// rectangle rather than the old one.
    /// </summary>
    public override void RememberOrigValue(MainViewModel viewModel)
    {
        LSS.Data.Scenes.VideoScenes.VideoScene videoScene = viewModel.VideoSceneForEdit;
        LSS.Data.Scenes.VideoScenes.ImageGenerators.IGScreenGrabber grabber = videoScene.Elements[elementIndex].IG as LSS.Data.Scenes.VideoScenes.ImageGenerators.IGScreenGrabber;
        origRect = grabber.Rect;
    }

    /// <summary>
    /// Returns false and keeps this action's origRect when other does not target the same element.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 other)
    {
        if (!CompareProperty(other))
            return false;
        SetScreenGrabberRectAction source = other as SetScreenGrabberRectAction;
        origRect = source.origRect;
        return true;
    }

    /// <summary>
    /// Equal type and element index are enough; the rectangles are not compared.
    /// </summary>
    public override bool CompareProperty(CommandBase2 other)
    {
        if (other.TypeName != TypeName)
            return false;
        SetScreenGrabberRectAction source = other as SetScreenGrabberRectAction;
        return elementIndex == source.elementIndex;
    }
}
