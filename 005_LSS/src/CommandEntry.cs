/*
 * Pairs a startup command with an enabled flag and raises ReactiveUI change notifications when
 * either changes. CommandIndex finds the command's runtime type in the host's supported startup
 * command list. Duplicate and CopyFrom give a copy its own clone of the command, and SaveXml and
 * LoadXml persist both values as child elements of a given parent.
 */
global using StartupCommandModel = CommandEntry;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using System.Reactive.Linq;
using System.Xml;

public sealed class CommandEntry : ReactiveObject
{
    private bool m_IsEnabled;
    private CommandBase2 m_Command;

    public CommandEntry()
    {
        m_IsEnabled = false;
        m_Command = null;
    }

    public CommandEntry(bool isEnabled, CommandBase2 command)
    {
        m_IsEnabled = isEnabled;
        m_Command = command;
    }

    public bool IsEnabled
    {
        get
        {
            return m_IsEnabled;
        }
        set
        {
            if (m_IsEnabled != value)
            {
                m_IsEnabled = value;

                // IsEnabledReadonly reads the same field, so its bindings are told too.
                this.RaisePropertyChanged(nameof(IsEnabled));
                this.RaisePropertyChanged(nameof(IsEnabledReadonly));
            }
        }
    }

    public bool IsEnabledReadonly
    {
        get
        {
            return m_IsEnabled;
        }
    }

    public CommandBase2 Command
    {
        get
        {
            return m_Command;
        }
        set
        {
            // Assigning a different instance of the same command type is ignored: the old instance
            // stays and nothing is raised. Null replaces a command, and any command replaces null.
            if ((m_Command == value) || 
                ((m_Command != null) && (value != null) && (m_Command.GetType() == value.GetType())))
                return;

            m_Command = value;
            this.RaisePropertyChanged(nameof(Command));
            this.RaisePropertyChanged(nameof(CommandIndex));
        }
    }

    public int CommandIndex
    {
        get
        {
            if (m_Command == null)
                return -1;

            StartupCommandList state = ApplicationHost.GetInstance().Context.WEStartupCommands;
            var list = state.SupportedCommands;
            // Returns the first list position whose command has the same runtime type, e.g. 2 when
            // the third supported command is of that type, and -1 when none matches.
            for (int i = 0; i < list.Count; i++)
            {
                CommandBase2 cmd = list[i];
                if (cmd.GetType() == m_Command.GetType())
                    return i;
            }

            return -1;
        }
    }

    public CommandEntry Duplicate()
    {
        CommandEntry newCmd = new CommandEntry();
        newCmd.CopyFrom(this);
        return newCmd;
    }

    public void CopyFrom(CommandEntry src)
    {
        IsEnabled = src.m_IsEnabled;
        // Cloning keeps the copy from sharing the command instance; because of the setter's
        // same-type check, a target already holding that type keeps its own command.
        Command = (src.m_Command != null) ? src.m_Command.Clone() : null;
    }

    public void SaveXml(XmlSaveFile xmlSaveFile, XmlElement parentElement)
    {
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, parentElement, "IsEnabled", m_IsEnabled.ToString());
        PluginUtils.SavePlugin("Command", (IPlugin)m_Command, xmlSaveFile, parentElement);
    }

    public bool LoadXml(XmlLoadFile xmlLoadFile, XmlNode parentNode)
    {
        int n = 0;
        foreach (XmlNode node in parentNode.ChildNodes)
        {
            // Fields are written directly, so loading raises no change notifications, and a value
            // whose element is absent keeps what it held.
            if (XmlUtils.TryToLoadBool(node, "IsEnabled", ref m_IsEnabled))
                n++;
            if (PluginUtils.TryToLoadPlugin("Command", xmlLoadFile, node, typeof(CommandBase2), System.Reflection.Assembly.GetExecutingAssembly(), out IPlugin plugin))
            {
                m_Command = (CommandBase2)plugin;
                n++;
            }
        }

        // Succeeds only when exactly two elements matched, for example one IsEnabled and one
        // Command; a repeated element pushes the count to three and fails.
        return (n == 2);
    }

    // Names the StartupCommandModel callers use (joined from src/StartupCommandModel.cs).
    public StartupCommandModel Clone() => Duplicate();
    public void Save(XmlSaveFile file, XmlElement element) => SaveXml(file, element);
    public bool Load(XmlLoadFile file, XmlNode element) => LoadXml(file, element);
}
