/*
 * An undoable edit that turns the repeat flag of one scene on or off. RememberOrigValue saves the
 * scene's current flag, Execute sets the new one, and InvExecute restores the saved one. Each of
 * them looks the scene up by sceneNum through the workspace's getLSS.
 */
using System.Xml.Serialization;

using LSS.Data.Scenes.VideoScenes;


using NP.Utilities;

public sealed partial class SetSceneRepeatAction : CommandBase2
{

    bool prevIsRepeat;
    bool newIsRepeat;

    /// <summary>
    /// The key passed to getLSS; Clear sets it to SceneKey.Unset.
    /// </summary>
    SceneKey sceneNum;

    public SetSceneRepeatAction(Scene p_Scene, bool p_IsRepeat)
    {           
        newIsRepeat = p_IsRepeat;
    }

    public override string TypeName
    {
        get
        {
            return "SetSceneRepeat";
        }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel histRec)
    {
        // The text depends only on the new value, not on whether that value differs from the saved
        // one.
        if (newIsRepeat)
            return "Set repeat";
        else return "Unset repeat";
    }

    public override void Clear()
    {
        prevIsRepeat = false;
        newIsRepeat = false;
        sceneNum = SceneKey.Unset;
    }

    public override void Copy(CommandBase2 rec)
    {
        Clear();

        SetSceneRepeatAction source = (SetSceneRepeatAction) rec;

        prevIsRepeat = source.prevIsRepeat;
        newIsRepeat = source.newIsRepeat;
        sceneNum = source.sceneNum;
    }

    public override CommandBase2 Clone()
    {
        SetSceneRepeatAction clone = new SetSceneRepeatAction();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel histRec)
    {            
        Scene el = histRec.Workspace.getLSS(sceneNum);
        el.IsRepeat = newIsRepeat;            
    }

    public override void InvExecute(MainViewModel histRec)
    {            
              
        Scene el = histRec.Workspace.getLSS(sceneNum);
        el.IsRepeat = prevIsRepeat;
    }
    public override void RememberOrigValue(MainViewModel histRec)
    {
        var data = histRec.Workspace;

        Scene el = histRec.Workspace.getLSS(sceneNum);
        prevIsRepeat = el.IsRepeat;
    }
}
