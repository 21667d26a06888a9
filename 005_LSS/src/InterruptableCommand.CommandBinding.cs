using ReactiveUI;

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
