/*
 * Holds one scene command together with an enabled flag, as a ReactiveUI object that raises change
 * notifications for the bound properties. The alias lets code use the name CommandBinding for the
 * same type. CommandIndex places the command's runtime type in the workspace's list of supported
 * scene commands. Clone and CopyFrom give the copy its own clone of the command.
 */
global using CommandBinding = CommandSlot;
using ReactiveUI;

public sealed class CommandSlot : ReactiveObject {
    private bool m_isEnabled         = false;
    private IEditCommand? m_command = null;

    public CommandSlot() {
        m_isEnabled = false;
        m_command = null;
    }

    /// <summary>
    /// A slot built from a command starts enabled; the parameterless one starts disabled and empty.
    /// </summary>
    public CommandSlot(IEditCommand command) {
        m_isEnabled = true;
        m_command = command;
    }

    public CommandSlot(bool isEnabled, IEditCommand? command) {
        m_isEnabled = isEnabled;
        m_command = command;
    }


    public bool IsEnabled {
        get => m_isEnabled;
        set {
            if (m_isEnabled != value) {
                m_isEnabled = value;
                this.RaisePropertyChanged(nameof(IsEnabled));
                // IsEnabledReadonly reads the same field, so both notifications are raised
                // together.
                this.RaisePropertyChanged(nameof(IsEnabledReadonly));
            }
        }
    }

    public bool IsEnabledReadonly => m_isEnabled;

    public IEditCommand? Command {
        get => m_command;
        set {
            // The value is stored only when one side is null or the runtime types differ.
            // Assigning a different instance of the same type leaves the current command in place
            // and raises no notification.
            if (m_command != value && (m_command is null || value is null || m_command.GetType() != value.GetType())) {
                m_command = value;
                this.RaisePropertyChanged(nameof(Command));
                this.RaisePropertyChanged(nameof(CommandIndex));
            }
        }
    }

    /// <summary>
    /// The result is the position of the first supported command whose runtime type equals the
    /// stored command's type, or -1 when there is no command or no match. Exact type equality is
    /// used, so a subclass does not match its base.
    /// </summary>
    public int CommandIndex {
        get {
            if (m_command is not null) {
                var supportedCommands = ApplicationController.GetInstance().Context.WEBanks.SupportedSceneCommands;

                for (int i = 0; i < supportedCommands.Count; ++i) {
                    if (supportedCommands[i].GetType() == m_command.GetType()) {
                        return i;
                    }
                }

                return -1;
            }

            return -1;
        }
    }

    public CommandSlot Clone() {
        var retval = new CommandSlot();

        retval.CopyFrom(this);

        return retval;
    }

    // The name the CommandBinding callers give Clone (src/InterruptableCommand.CommandBinding.cs).
    public CommandSlot Duplicate() => Clone();

    public void CopyFrom(CommandSlot src) {
        this.IsEnabled = src.m_isEnabled;
        // The command is cloned so the two slots never share a command object. Because of the
        // setter rule, a source command of the same type as this slot's current command is not
        // stored.
        this.Command = src.m_command?.Clone();
    }
}
