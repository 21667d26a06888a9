/*
 * Selection command that clears every selected SD card file and can restore that selection on
 * undo. RememberOrigValue copies the selected file indexes into _Selection, Execute unselects all
 * files, and InvExecute selects the saved indexes again. Each method works on the SD card view of
 * the new shell window if there is one, otherwise on the last opened window when it is an SD card
 * window. RememberOrigValue must therefore run before Execute, or undo has nothing to restore.
 */
using Avalonia.Collections;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.SDCards;

[ByteTag(1)]
public sealed class BeginGroupCommand : IEditCommand
{
    public BeginGroupCommand()
    {
        // Both constructors exclude this command from statistics.
        IncludeInStatistics = false;
    }

    public BeginGroupCommand(int scene_index)
    {
        IncludeInStatistics = false;
        _SceneIndex = scene_index;
    }

    public override string TypeName => "UnselectSDCardAllFiles";

    public override string DisplayName => "Unselect all files";

    public override ActionKind ActionType => ActionKind.Select;

    int _SceneIndex = -1;
    /// <summary>
    /// Holds the file indexes captured by RememberOrigValue; this class's Clear does not empty it.
    /// </summary>
    AvaloniaList<int> _Selection = new ();

    public override void Clear()
    {
        base.Clear();
        _SceneIndex = -1;
    }

    public override IEditCommand Clone()
    {
        var v = new BeginGroupCommand();
        v.Copy(this);

        return v;
    }

    public override string GenerateDescription(ActionContext oper_data)
    {
        var scenes = oper_data.SelectedBank.Scenes;
        // Needs _SceneIndex set to a valid scene of the selected bank; the default of -1 is out of
        // range.
        return scenes[_SceneIndex].Name;
    }

    public override void Execute(ActionContext oper_data)
    {
        var shell_window = oper_data.NewShellWindow;
        if (shell_window is not null)
        {
            if (shell_window?.ActiveView is SDCardView sdCardView)
            {
                sdCardView.ViewModel.UnselectAllFiles();
            }
        }
        else
        {
            if (oper_data.LastOpenedWindow is SDCardWindow sdCardWindow)
            {
                sdCardWindow.SDCardWindowModel.UnselectAllFiles();
            }
        }
    }

    public override void InvExecute(ActionContext oper_data)
    {
        var shell_window = oper_data.NewShellWindow;
        if (shell_window is not null)
        {
            SDCardViewModel? view_model = ((shell_window?.ActiveView) is SDCardView sdCardView)? sdCardView.ViewModel:null;
            if (view_model is not null)
            {
                view_model.SelectFiles(_Selection);
            }
        }
        else
        {
            if (oper_data.LastOpenedWindow is SDCardWindow sdCardWindow)
            {
                sdCardWindow.SDCardWindowModel.SelectFiles(_Selection);
            }
        }
    }

    public override void RememberOrigValue(ActionContext oper_data)
    {
        // Emptied first so indexes from an earlier capture do not mix in; if no SD card view or
        // window is found, undo restores an empty selection.
        _Selection.Clear();
        var shell_window = oper_data.NewShellWindow;
        if (shell_window is not null)
        {
            if (shell_window?.ActiveView is SDCardView sdCardView)
            {
                if (sdCardView.ViewModel is not null)
                {
                    foreach (var v in sdCardView.ViewModel.SelectedSDCardFileIndexes)
                        _Selection.Add(v);
                }
            }
        }
        else
        {
            if (oper_data.LastOpenedWindow is SDCardWindow sdCardWindow)
            {
                foreach (var v in sdCardWindow.SDCardWindowModel.SelectedSDCardFileIndexes)
                    _Selection.Add(v);
            }
        }
    }

    public override bool CompareProperty(IEditCommand action)
    {
        // Any two commands of this type match, whatever their scene index.
        return action.TypeName == TypeName;
    }
}
