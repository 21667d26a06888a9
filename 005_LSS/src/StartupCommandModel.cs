/*
 * Pairs an enabled flag with an edit command to run at startup and raises change notifications for
 * both. CommandIndex finds the command's type in the application's startup command catalog, giving
 * its position in that list. Clone and CopyFrom go through the setters, and Save and Load write
 * and read the flag plus the command as a plugin element.
 */
using System.Reflection;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// Command executed at startup
/// </summary>
public sealed class StartupCommandModel : ReactiveObject
{
    bool isEnabled;
    IEditCommand command;

    public StartupCommandModel()
    {
        isEnabled = false;
        command = null;
    }

    public StartupCommandModel(bool isEnabled, IEditCommand command)
    {
        this.isEnabled = isEnabled;
        this.command = command;
    }

    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value)
                return;

            isEnabled = value;
            this.RaisePropertyChanged(nameof(IsEnabled));
            this.RaisePropertyChanged(nameof(IsEnabledReadonly));
        }
    }

    public bool IsEnabledReadonly
    {
        get => isEnabled;
    }

    public IEditCommand Command
    {
        get => command;
        set
        {
            // A replacement of the same runtime type is ignored, so switching between two
            // instances of one command class keeps the existing instance; only a change of type,
            // or a change to or from null, is applied.
            if (ReferenceEquals(command, value) ||
                (command != null && value != null && command.GetType() == value.GetType()))
                return;

            command = value;
            this.RaisePropertyChanged(nameof(Command));
            this.RaisePropertyChanged(nameof(CommandIndex));
        }
    }

    public int CommandIndex
    {
        get
        {
            // Returns -1 when there is no command or its type is not in SupportedCommands;
            // otherwise returns the first index whose type matches exactly.
            if (command == null)
                return -1;

            var catalog = ApplicationController.GetInstance().Context.WEStartupCommands;
            AvaloniaList<IEditCommand> commands = catalog.SupportedCommands;

            for (int i = 0; i < commands.Count; i++)
            {
                if (commands[i].GetType() == command.GetType())
                    return i;
            }

            return -1;
        }
    }

    public StartupCommandModel Clone()
    {
        var ret = new StartupCommandModel();
        ret.CopyFrom(this);
        return ret;
    }

    public void CopyFrom(StartupCommandModel model)
    {
        IsEnabled = model.isEnabled;
        // The command is cloned so both models don't share it; because of the setter's type check,
        // a target that already holds a command of the same type keeps its own instance.
        Command = model.command?.Clone();
    }

    public void Save(XmlSaveFile file, XmlElement element)
    {
        XmlUtils.AppendElement(file.XmlDoc, element, "IsEnabled", isEnabled.ToString());
        // The command is saved through PluginUtils under the element name Command, which Load
        // looks up by the same name.
        PluginUtils.SavePlugin("Command", command, file, element);
    }

    public bool Load(XmlLoadFile file, XmlNode element)
    {
        // Counts successful reads, and success needs exactly two: a file with IsEnabled but no
        // Command gives 1 and fails, and a repeated element pushes the count past 2 and also
        // fails.
        int loaded = 0;

        foreach (XmlNode node in element.ChildNodes)
        {
            if (XmlUtils.TryToLoadBool(node, "IsEnabled", ref isEnabled))
                loaded++;

            if (PluginUtils.TryToLoadPlugin("Command", file, node, typeof(IEditCommand),
                                            Assembly.GetExecutingAssembly(), out IPlugin plugin))
            {
                // Fields are assigned directly, so loading raises no notifications.
                command = (IEditCommand)plugin;
                loaded++;
            }
        }

        return loaded == 2;
    }
}
