using FenbeRa;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.Xml;
using LSS;
using LSS.GUI;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using LSS.GUI.NewDesign.VideoSceneWindow;
using System;
using System.Collections.Generic;
using Avalonia.Collections;

public sealed class SetVideoSceneNameAction : IEditCommand
{
    string mNewSceneName;
    string mOrigSceneName;
    public override string TypeName
    {
        get
        {
            return "SetVideoSceneName";
        }
    }
    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    public override string GenerateDescription(ActionContext pTargets)
    {
        return "Set name " + mNewSceneName;
    }

    public override void Clear()
    {
        mNewSceneName = "";
        mOrigSceneName = "";
    }
    public override void Copy(IEditCommand pOriginal)
    {
        Clear();
        // Uses 'as', so a command of another type gives null here, and the field access below then
        // throws.
        SetVideoSceneNameAction lOriginal = pOriginal as SetVideoSceneNameAction;
        mNewSceneName = lOriginal.mNewSceneName;
        mOrigSceneName = lOriginal.mOrigSceneName;
    }
    public override IEditCommand Clone()
    {
        SetVideoSceneNameAction lAction = new SetVideoSceneNameAction();
        lAction.Copy(this);
        return lAction;
    }
    public override void Execute(ActionContext pTargets)
    {
        // VideoSceneForEdit must be set on the context, otherwise this dereference throws.
        pTargets.VideoSceneForEdit.Name = mNewSceneName;
        // The new shell only refreshes when the active view is a video scene view. Otherwise, the
        // last opened window is updated, if there is one.
        if (pTargets.NewShellWindow is { } newShellWindow)
        {
            if ((newShellWindow.ActiveView as VideoSceneView) is { } activeView)
                activeView.Refresh();
        }
        else
        {
            var win = pTargets.LastOpenedWindow;
            win?.UpdateControls();
        }
    }
    public override void InvExecute(ActionContext pTargets)
    {
        pTargets.VideoSceneForEdit.Name = mOrigSceneName;
        if (pTargets.NewShellWindow is { } newShellWindow)
        {
            if ((newShellWindow.ActiveView as VideoSceneView) is { } activeView)
                activeView.Refresh();
        }
        else
        {
            var win = pTargets.LastOpenedWindow;
            win?.UpdateControls();
        }
    }

    public override void RememberOrigValue(ActionContext pTargets)
    {
        // Must be called before Execute so that undo has a name to restore.
        mOrigSceneName = pTargets.VideoSceneForEdit.Name;
    }

    /// <summary>
    /// Takes the original name from an earlier action of the same type. Undo then restores the name
    /// from before the first rename, not from before the latest one.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand pOriginal)
    {
        if (!CompareProperty(pOriginal))
            return false;
        SetVideoSceneNameAction lOriginal = (SetVideoSceneNameAction)pOriginal;
        mOrigSceneName = lOriginal.mOrigSceneName;
        return true;
    }
    public override bool CompareProperty(IEditCommand pOriginal)
    {
        // Matching is by type name only, so renames of any scene count as the same property.
        return (pOriginal.TypeName == TypeName);
    }
}
