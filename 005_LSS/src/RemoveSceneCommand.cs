/*
 * An undoable edit that removes a scene from a bank by index. RememberOrigValue must run before
 * Execute, because it stores a duplicate of the scene that InvExecute needs. Undo inserts a fresh
 * duplicate of that copy at the same index with its preview regenerated. A bank index of -1 means
 * whichever bank is currently selected when the command runs.
 */
global using SceneIndexCommand = RemoveSceneCommand;
using Avalonia.Collections;

public sealed class RemoveSceneCommand : CommandBase2
{
    private SceneKey sceneKey = SceneKey.Unset;
    private Scene removedScene = null;

    public RemoveSceneCommand() { }
    public RemoveSceneCommand(int sceneIdx)
    {
        // Bank index -1 makes GetBank use c.SelectedBank.
        sceneKey = new SceneKey(sceneIdx, -1);
    }
    public RemoveSceneCommand(SceneKey sceneAddress)
    {
        sceneKey = sceneAddress;
    }

    public override string TypeName
    {
        get
        {
            return "RemoveScene";
        }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    /// <summary>
    /// Reads the scene now at the index, so this is meaningful while the scene has not yet been
    /// removed.
    /// </summary>
    public override string GenerateDescription(MainViewModel c)
    {
        Scene s = GetScene(c);
        return "Remove scene " + s.Name;
    }

    public override void Clear()
    {
        sceneKey = SceneKey.Unset;
        removedScene = null;
    }

    public override void Copy(CommandBase2 sc)
    {
        Clear();

        RemoveSceneCommand sc_ = (RemoveSceneCommand)sc;
        sceneKey = sc_.sceneKey;
        removedScene = sc_.removedScene;
    }

    public override CommandBase2 Clone()
    {
        RemoveSceneCommand copy = new RemoveSceneCommand();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel c)
    {
        SceneBank b = GetBank(c);
        // The selection is cleared before removal.
        c.LastSelectedScene = null;
        b.RemoveSceneAt(sceneKey.SceneIndex, true);
    }

    public override void InvExecute(MainViewModel c)
    {
        // Duplicating again leaves the stored copy untouched, so repeated undo and redo each
        // insert a new object.
        Scene s = removedScene.Duplicate();
        if (s.PreviewImage != null)
        {
            // Any preview image carried over is cleared before UpdateScenePreview rebuilds it.
            s.ClearPreviewImage();
        }

        s.UpdateScenePreview(true);
        SceneBank b = GetBank(c);
        b.InsertScene(sceneKey.SceneIndex, s);
    }

    public override void RememberOrigValue(MainViewModel c)
    {
        SceneBank b = GetBank(c);
        removedScene = b.Scenes[(int)sceneKey.SceneIndex].Duplicate();
    }

    private Scene GetScene(MainViewModel c)
    {
        SceneBank b = GetBank(c);
        Scene s = b.Scenes[(int)sceneKey.SceneIndex];
        return s;
    }

    private SceneBank GetBank(MainViewModel c)
    {
        SceneBank b = null;
        if (sceneKey.BankIndex == -1)
        {
            b = c.SelectedBank;
        }
        else
        {
            AvaloniaList<SceneBank> banks = c.WEBanks.Banks;
            b = banks[(int)sceneKey.BankIndex];
        }
        return b;
    }
}
