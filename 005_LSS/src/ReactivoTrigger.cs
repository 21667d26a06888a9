using Avalonia.Collections;
using LSS.Data.Controls;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using System.Xml;
using System.Reflection;

/// <summary>
/// One configurable trigger of the Reactivo device. It holds a trigger number, a comparison
/// condition with an integer parameter, an enabled flag and the command to run. Each setter raises
/// notifications only when the value actually changes, and it also notifies the derived read-only
/// properties, so bound views stay in step. Duplicate copies through the setters and clones the
/// command. SaveXmlState writes four value elements plus the command as a plugin. LoadXmlState
/// resets the trigger, reads the child nodes back, and reports success only if a command was
/// restored.
/// </summary>
public sealed class ReactivoTrigger : XmlPersistableObject
{
    private int triggerIndex;
    private ReactivoCondition condition;
    private int parameter;
    private bool isEnabled;
    private CommandBase2 command;

    public ReactivoTrigger()
    {
        triggerIndex = 0;
        condition = ReactivoCondition.Less;
        parameter = 0;
        isEnabled = false;
        command = null;
    }

    public ReactivoTrigger(int triggerIndex, ReactivoCondition condition, int parameter, bool isEnabled, CommandBase2 command)
    {
        this.triggerIndex = triggerIndex;
        this.condition = condition;
        this.parameter = parameter;
        this.isEnabled = isEnabled;
        this.command = command;
    }

    public int TriggerIndex
    {
        get => triggerIndex;
        set 
        {
            if (triggerIndex != value)
            {
                triggerIndex = value;
                this.RaisePropertyChanged("TriggerIndex");
                this.RaisePropertyChanged("TriggerTitle");
            }
        }
    }

    /// <summary>
    /// Index 0 shows "Trigger 1". Any other index shows "Trigger 2".
    /// </summary>
    public string TriggerTitle => TriggerIndex == 0 ? "Trigger 1" : "Trigger 2";

    public ReactivoCondition Condition
    {
        get => condition;
        set 
        {
            if (condition != value)
            {
                condition = value;
                this.RaisePropertyChanged("Condition");
                this.RaisePropertyChanged("ConditionIndex");
                this.RaisePropertyChanged("IsParameterEnabled");
            }
        }
    }

    public int ConditionIndex => (int)condition;

    /// <summary>
    /// The parameter is editable only for Any, Equal and Greater. For any other condition,
    /// including the default Less, this is false.
    /// </summary>
    public bool IsParameterEnabled =>
        condition == ReactivoCondition.Any || 
        condition == ReactivoCondition.Equal ||
        condition == ReactivoCondition.Greater;

    public int Parameter
    {
        get => parameter;
        set 
        {
            if (parameter != value)
            {
                parameter = value;
                this.RaisePropertyChanged("Parameter");
                this.RaisePropertyChanged("ParameterReadonly");
            }
        }
    }

    public int ParameterReadonly => parameter;

    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled != value)
            {
                isEnabled = value;
                this.RaisePropertyChanged("IsEnabled");
                this.RaisePropertyChanged("IsEnabledReadonly");
            }
        }
    }

    public bool IsEnabledReadonly => isEnabled;

    public CommandBase2 Command
    {
        get => command;
        set
        {
            // A new command is stored only when one side is null or the two types differ.
            // Assigning another instance of the same command type is ignored, so in CopyFrom a
            // trigger that already holds a command of that type keeps its own.
            if (command != value && (command == null || value == null || command.GetType() != value.GetType()))
            {
                command = value;
                this.RaisePropertyChanged("Command");
                this.RaisePropertyChanged("CommandIndex");
            }
        }
    }

    public int CommandIndex
    {
        get
        {
            if (command == null)
                return -1;
            // The result is the position of the first supported command whose runtime type matches
            // the stored one, so any instance of that type maps to the same index. It is -1 when
            // no command is set or no type matches.
            IAvaloniaReadOnlyList<CommandBase2> cmds = Reactivo.SupportedCommands;
            for (int i = 0; i < cmds.Count; i++)
            {
                CommandBase2 c = cmds[i];
                if (c.GetType() == command.GetType())
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Looks up the device among the application's controls on every access. The as-cast gives null
    /// when no ReactivoDevice is found.
    /// </summary>
    public ReactivoDevice Reactivo => ApplicationHost.GetInstance().Context.WEControls.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;

    public void Reset()
    {
        // Writes the fields directly, so no change notifications are raised.
        triggerIndex = 0;
        condition = ReactivoCondition.Less;
        parameter = 0;
        isEnabled = false;
        command = null;
    }

    public ReactivoTrigger Duplicate()
    {
        ReactivoTrigger action = new ReactivoTrigger();
        action.CopyFrom(this);
        return action;
    }

    public void CopyFrom(ReactivoTrigger other)
    {
        // Assigns through the public properties, so listeners are notified of each field that
        // changes.
        TriggerIndex = other.triggerIndex;
        Condition = other.condition;
        Parameter = other.parameter;
        IsEnabled = other.isEnabled;
        Command = other.command != null ? other.command.Clone() : null;
    }

    public override void SaveXmlState(XmlSaveFile f, XmlElement el)
    {
        XmlUtils.AppendElement(f.XmlDoc, el, "TriggerIndex", triggerIndex.ToString());
        XmlUtils.AppendElement(f.XmlDoc, el, "Condition", ((int)condition).ToString());
        XmlUtils.AppendElement(f.XmlDoc, el, "Parameter", parameter.ToString());
        // A bool's ToString gives "True" or "False". The condition is stored as its integer value.
        XmlUtils.AppendElement(f.XmlDoc, el, "IsEnabled", isEnabled.ToString());

        PluginUtils.SavePlugin("Command", command, f, el);
    }
    // The name ReactivoDevice loads each trigger by (it saves them by SaveXmlState).
    public bool Load(XmlLoadFile f, XmlNode parent) => LoadXmlState(f, parent);

    public override bool LoadXmlState(XmlLoadFile f, XmlNode parent)
    {
        // Any element missing from the XML keeps its Reset default. A trigger without a Command
        // element therefore makes this return false.
        Reset();

        foreach (XmlNode ch in parent.ChildNodes)
        {
            XmlNode xch = ch;

            int triggerIndex = 0;
            // Each child node goes through the loaders in order, and the first one that accepts it
            // ends the chain. The index is accepted only in the range 0 to int.MaxValue.
            if (XmlUtils.TryToLoadInt(xch, "TriggerIndex", 0, int.MaxValue, ref triggerIndex))
            {
                this.triggerIndex = triggerIndex;
            }
            else if (XmlUtils.TryToLoadEnumAsInt(xch, "Condition", typeof(ReactivoCondition), out int condition))
            {
                this.condition = (ReactivoCondition)condition;
            }
            else if (!XmlUtils.TryToLoadInt(xch, "Parameter", int.MinValue, int.MaxValue, ref this.parameter) &&
                !XmlUtils.TryToLoadBool(xch, "IsEnabled", ref this.isEnabled) &&
                PluginUtils.TryToLoadPlugin("Command", f, xch, typeof(CommandBase2), Assembly.GetExecutingAssembly(), out IPlugin plugin))
            {
                this.command = (CommandBase2)plugin;
            }
        }

        return this.command != null;
    }
}
