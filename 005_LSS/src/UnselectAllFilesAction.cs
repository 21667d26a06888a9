/*
 * Undoable command that clears the file selection in the SD card view and restores it on undo; the
 * alias BeginGroupCommand names the same type. RememberOrigValue copies the selected file indexes
 * into mSelectedIndexes. Execute unselects all files, and InvExecute selects the remembered
 * indexes again. Each method works on the active SD card view of the new shell when a new shell
 * exists, and on the last opened SD card window otherwise.
 */
global using BeginGroupCommand = UnselectAllFilesAction;
using System;
using Avalonia.Collections;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.SDCards;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class UnselectAllFilesAction : CommandBase2
{
    private Int32 mSceneIndex = -1;
    private AvaloniaList<int> mSelectedIndexes = new AvaloniaList<int>();

    public UnselectAllFilesAction()
        : base()
    {
        // Every constructor excludes this action from statistics, because the index constructor
        // chains to this one.
        this.IncludeInStatistics = false;
    }

    public UnselectAllFilesAction(Int32 sceneIndex)
        : this()
    {
        mSceneIndex = sceneIndex;
    }

    public override string TypeName
    {
        get { return "UnselectSDCardAllFiles"; }
    }

    public override string DisplayName
    {
        get { return "Unselect all files"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Select; }
    }

    public override void Clear()
    {
        base.Clear();
        mSceneIndex = -1;
    }

    public override CommandBase2 Clone()
    {
        UnselectAllFilesAction res = new UnselectAllFilesAction();

        res.Copy(this);

        return res;
    }

    /// <summary>
    /// Describes the action by the name of the scene at mSceneIndex in the currently selected bank.
    /// </summary>
    public override string GenerateDescription(MainViewModel system)
    {
        SceneBank bnk = system.SelectedBank;

        return bnk.Scenes[ mSceneIndex ].Name;
    }

    public override void Execute(MainViewModel system)
    {
        ShellWindow newShell = system.NewShellWindow;

        // When a new shell exists, the method returns here even if its active view is not an SD
        // card view. The old window is used only when there is no new shell.
        if (newShell != null)
        {
            SDCardView shsdcw = newShell?.ActiveView as SDCardView;

            if (shsdcw != null)
            {
                shsdcw.ViewModel.UnselectAllFiles();
            }

            return;
        }

        SDCardWindow sdcw = system.LastOpenedWindow as SDCardWindow;
        sdcw.SDCardWindowModel.UnselectAllFiles();
    }

    public override void InvExecute(MainViewModel system)
    {
        ShellWindow newShell = system.NewShellWindow;

        if (newShell != null)
        {
            SDCardView shsdcw = newShell?.ActiveView as SDCardView;
            SDCardViewModel shsdcwModel = shsdcw != null ? 
                shsdcw.ViewModel : null;
            if (shsdcwModel != null)
            {
                shsdcw.ViewModel.SelectFiles(mSelectedIndexes);
            }
            return;
        }

        SDCardWindow sdcw = system.LastOpenedWindow as SDCardWindow;
        sdcw.SDCardWindowModel.SelectFiles(mSelectedIndexes);
    }

    public override void RememberOrigValue(MainViewModel system)
    {
        // Cleared first so the list holds only the current selection, not indexes from earlier
        // calls.
        mSelectedIndexes.Clear();
        ShellWindow newShell = system.NewShellWindow;

        if (newShell != null)
        {
            SDCardView shsdcw = newShell?.ActiveView as SDCardView;

            SDCardViewModel shsdcwModel = shsdcw != null ? 
                shsdcw.ViewModel : null;

            if (shsdcwModel != null)
            {
                foreach (int j in shsdcw.ViewModel.SelectedSDCardFileIndexes)
                {
                    mSelectedIndexes.Add(j);
                }
            }
            return;
        }

        SDCardWindow sdcw = system.LastOpenedWindow as SDCardWindow;
        foreach (int i in sdcw.SDCardWindowModel.SelectedSDCardFileIndexes)
        {
            mSelectedIndexes.Add(i);
        }
    }

    public override bool CompareProperty(CommandBase2 action)
    {
        return action.TypeName == TypeName; 
    }
}
