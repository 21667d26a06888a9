global using InsertTimelineLineCommand = InsertTimelineLineAction;
using ReactiveUI;

/// <summary>
/// Undoable edit. Execute adds a line at the saved index in the timeline found from the saved
/// selection; InvExecute removes the line at that same index.
/// </summary>
public sealed class InsertTimelineLineAction: CommandBase2
{
    private ShowSelection _oldTimelineNodeState = ShowSelection.Empty;
    private int _oldSelectedEffectLineIndex = -1;

    public InsertTimelineLineAction()
    {
    }

    /// <summary>
    /// The selection and index are captured when the command is created, so undo reaches the same
    /// timeline and line.
    /// </summary>
    public InsertTimelineLineAction(ShowSelection pytl, int selectedEffectLineIndex)
    {
        _oldTimelineNodeState = pytl;
        _oldSelectedEffectLineIndex = selectedEffectLineIndex;
    }

    public override string TypeName => "InsertTImelineLine";
    public override ActionKind ActionType => ActionKind.Edit;
    public string Description => description5;

    public override string GenerateDescription(MainViewModel executionContext)
    {
        return "Add new line";
    }

    public override void Copy(CommandBase2 from)
    {
        // Throws InvalidCastException if from is a different command type.
        var val = (InsertTimelineLineAction)from;
        _oldTimelineNodeState = val._oldTimelineNodeState;
        _oldSelectedEffectLineIndex = val._oldSelectedEffectLineIndex;
    }

    public override CommandBase2 Clone()
    {
        InsertTimelineLineAction val = new ();
        val.Copy(this);

        return val;
    }

    public override void Clear()
    {
        _oldTimelineNodeState.Clear();
        _oldSelectedEffectLineIndex = -1;
    }

    public override void Execute(MainViewModel executionContext)
    {
        var timeline = Timeline.GetWebEffectTimelineViewModelByState (_oldTimelineNodeState);
        timeline.AddNewLine(_oldSelectedEffectLineIndex);
    }

    public override void InvExecute(MainViewModel executionContext)
    {
        var timeline = Timeline.GetWebEffectTimelineViewModelByState (_oldTimelineNodeState);
        // Undo removes by index alone, so it needs the timeline lines unchanged since Execute.
        timeline.RemoveLine(_oldSelectedEffectLineIndex);
    }

    /// <summary>
    /// Update the UI after execution and inverse execution
    /// </summary>
    public override void ExecuteCore(MainViewModel executionContext)
    {
        // update classic main window
        LSS.GUI.MainWindow.MainWindow mw = executionContext.MainOpenedWindow;

        // Either window may be absent; each one present is refreshed.
        mw?.RedrawTimeline();
        mw?.RedrawPreviews();

        // update new design main window
        var mainView = executionContext.NewMainWindow;

        if (mainView != null)
            mainView.MainWindowModel.PreviewTime = executionContext.RenderingContext.GetTimer().GetCurrentSceneTime();
    }
}

public sealed class CommandBinding : ReactiveObject
{
    private bool _boolEnabled;
    private CommandBase2? _command;

    public CommandBinding()
    {
        _boolEnabled = false;
        _command = null;
    }
    public CommandBinding(CommandBase2 comman)
    {
        _boolEnabled = true;
        _command = comman;
    }
    public CommandBinding(bool boo, CommandBase2 comman)
    {
        _boolEnabled = boo;
        _command = comman;
    }

    public bool IsEnabled
    {
        get => _boolEnabled;
        set
        {
            if (_boolEnabled == value)
                return;
            _boolEnabled = value;
            this.RaisePropertyChanged(nameof(IsEnabled));
            // IsEnabledReadonly reads the same field, so it is notified together with IsEnabled.
            this.RaisePropertyChanged(nameof(IsEnabledReadonly));
        }
    }

    public bool IsEnabledReadonly => _boolEnabled;

    public CommandBase2? Command
    {
        get => _command;
        set
        {
            // A new command of the same runtime type as the current one is ignored, and the old
            // instance and its state stay in place.
            if (_command == value || (_command != null && value != null && _command.GetType() == value.GetType()))
                return;
            _command = value;
            this.RaisePropertyChanged(nameof(Command));
            // CommandIndex is derived from Command, so it is notified with it.
            this.RaisePropertyChanged(nameof(CommandIndex));
        }
    }

    /// <summary>
    /// Index of the first supported scene command with the same runtime type. Returns -1 when no
    /// command is set or its type is not listed.
    /// </summary>
    public int CommandIndex
    {
        get
        {
            if (_command == null)
                return -1;
            
            var list = ApplicationHost.GetInstance().Context.WEBanks.SupportedSceneCommands;
            for (int i = 0; i < list.Count; ++i)
            {
                var command = list[i];
                if (command.GetType() == _command!.GetType())
                    return i;
            }
            return -1;
        }
    }

    public CommandBinding Duplicate()
    {
        CommandBinding command = new ();
        command.CopyFrom (this);
        return command;
    }

    /// <summary>
    /// Copy value not reference
    /// </summary>
    public void CopyFrom(CommandBinding from)
    {
        IsEnabled = from._boolEnabled;
        // The command is cloned so the copy never shares a command instance with from. Duplicate
        // starts from null, so the clone is always taken.
        Command = from._command != null ?  from._command.Clone() : null;
    }
}
