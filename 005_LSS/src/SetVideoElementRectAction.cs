/*
 * An undoable edit command that sets the rectangle of one element in a video scene, found by a
 * scene key and an element index. Execute writes newRect and InvExecute writes origRect, each
 * normalized, then forces the scene's configuration to rebuild and refreshes the open UI.
 * InvExecute restores origRect, which only RememberOrigValue or CopyOrigValue fill, so one of them
 * has to run first. CompareProperty treats two commands as matching when they share type name,
 * scene key and element index.
 */
using System;

using Avalonia;

using LSS.GUI;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.NewDesign.VideoSceneWindow;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SetVideoElementRectAction : CommandBase2
{
    private Rect newRect;
    private Rect origRect;
    /// <summary>
    /// Unset and -1 mark an unbound command; Clear puts both back to these values.
    /// </summary>
    private SceneKey sceneKey = SceneKey.Unset;
    private int elementIndex = -1;

    public SetVideoElementRectAction() { }

    /// <summary>
    /// The scene key comes from passing VideoSceneForEdit to Workspace.jim; origRect stays at its
    /// default here.
    /// </summary>
    public SetVideoElementRectAction(int elemInd, Rect rt)
    {
        MainViewModel context = ApplicationHost.GetInstance().Context;

        sceneKey = context.Workspace.jim(context.VideoSceneForEdit);
        elementIndex = elemInd;
        newRect = rt;
    }

    public SetVideoElementRectAction(SceneKey scene, int elemInd, Rect rt)
    {
        MainViewModel context = ApplicationHost.GetInstance().Context;

        sceneKey = scene;
        elementIndex = elemInd;
        newRect = rt;
    }

    public override string TypeName { get { return "SetVideoElementRect"; } }
    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    public override string GenerateDescription(MainViewModel context)
    {
        VideoScene scene = context.Workspace.jil(sceneKey) as VideoScene;
        var element = scene.Elements[elementIndex];
        string elName = element.ImageGenerator.DisplayName;

        return "Move position of " + elName;
    }

    public override void Clear()
    {
        sceneKey = SceneKey.Unset;
        elementIndex = -1;
    }
    /// <summary>
    /// Only the scene key and the element index are carried over from the other command.
    /// </summary>
    public override void Copy(CommandBase2 action)
    {
        Clear();
        SetVideoElementRectAction act = (SetVideoElementRectAction)action;

        sceneKey = act.sceneKey;
        elementIndex = act.elementIndex;
    }
    public override CommandBase2 Clone()
    {
        SetVideoElementRectAction action = new SetVideoElementRectAction();
        action.Copy(this);
        return action;
    }

    public override void Execute(MainViewModel context)
    {
        VideoScene scene = context.Workspace.jil(sceneKey) as VideoScene;
        var element = scene.Elements[elementIndex];

        element.Rect = NormalizeRect(newRect);
        scene.ForceConfigurationRebuild();

        // When a NewShellWindow exists, only its active VideoSceneView is refreshed and the
        // LastOpenedWindow path is skipped.
        var shell = context.NewShellWindow;
        if (shell is not null)
        {
            if (shell.ActiveView is VideoSceneView vs)
            {
                vs.Refresh();
            }
            return;
        }

        LSSWindow win = context.LastOpenedWindow;
        if (win != null)
        {
            win.UpdateControls();
            // Only the main window is asked for a scene preview; any other window just updates its
            // controls.
            if (win is LSS.GUI.MainWindow.MainWindow)
                win.OnScenePreview(sceneKey);
        }
    }
    public override void InvExecute(MainViewModel context)
    {
        VideoScene scene = context.Workspace.jil(sceneKey) as VideoScene;
        var element = scene.Elements[elementIndex];

        element.Rect = NormalizeRect(origRect);
        scene.ForceConfigurationRebuild();

        var shell2 = context.NewShellWindow;
        if (shell2 is not null)
        {
            if (shell2.ActiveView is VideoSceneView vs)
            {
                vs.Refresh();
            }

            return;
        }

        LSSWindow win = context.LastOpenedWindow;
        if (win != null)
        {
            win.UpdateControls();
            if (win is LSS.GUI.MainWindow.MainWindow)
                win.OnScenePreview(sceneKey);
        }
    }

    /// <summary>
    /// Reads the element's current rectangle into origRect, which InvExecute later writes back.
    /// </summary>
    public override void RememberOrigValue(MainViewModel context)
    {
        VideoScene scene = context.Workspace.jil(sceneKey) as VideoScene;
        var element = scene.Elements[elementIndex];

        origRect = element.Rect;
    }

    /// <summary>
    /// Returns false and leaves origRect untouched unless both commands target the same scene and
    /// element.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        if (!CompareProperty(action))
            return false;

        SetVideoElementRectAction act = action as SetVideoElementRectAction;
        origRect = act.origRect;

        return true;
    }

    public override bool CompareProperty(CommandBase2 action)
    {
        if (action.TypeName != TypeName)
            return false;
        // The cast relies on the TypeName check above having passed.
        SetVideoElementRectAction act = (SetVideoElementRectAction)action;
        if (act.sceneKey != sceneKey)
            return false;
        if (act.elementIndex != elementIndex)
            return false;
        return true;
    }
    /// <summary>
    /// Turns a rectangle with a negative width or height into the same area with a positive size,
    /// e.g. X=10, Width=-4 gives left=min(10,6)=6 and width=4.
    /// </summary>
    private static Rect NormalizeRect(Rect r)
    {
        double left = Math.Min(r.X, r.X + r.Width);
        double top = Math.Min(r.Y, r.Y + r.Height);
        double width = Math.Abs(r.Width);
        double height = Math.Abs(r.Height);
        return new Rect(left, top, width, height);
    }
}
