/*
 * Holds the ordered list of startup command entries as a module, plus a fixed list of supported
 * command instances. ExecuteEnabledCommands runs the command of each enabled entry through the
 * application host, in list order. Save writes one StartupCommand element per entry. Load adds
 * entries from matching child elements, skips any that fail to load and keeps the entries already
 * there. Copy clears the list and fills it with duplicates of another list's entries. Add, insert
 * and remove raise a change notice for Commands, but Clear and Load do not.
 */
global using StartupCommandCatalog = StartupCommandList;
using System.Xml;
using Avalonia.Collections;
using LSS.Commands.Controls;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class StartupCommandList : ReactiveObject, IModule
{
    /// <summary>
    /// One instance of each supported command type, built with fixed starting arguments.
    /// </summary>
    private AvaloniaList<CommandBase2> mSupportedCommands = new AvaloniaList<CommandBase2>()
    {
        new SceneControl(0, 0, true, true, true),
        new SelectBank(0),
        new ShowOverlayScene(0, 0, false, new FadeTimingSettings(500L, 1000L, 500L)),
        new ShowControl(0, default(ShowControl.Type), 0L, false, false),
        new ActivateDemo(0, true),
        new ExecuteProgram("", ""),
        new PlaySound(""),
        new StopSound()
    };

    private AvaloniaList<CommandEntry> mCommands = new AvaloniaList<CommandEntry>();

    public StartupCommandList()
    {
    }

    public string Name => "StartupCommands";

    public IAvaloniaReadOnlyList<CommandEntry> Commands => mCommands;
    public AvaloniaList<CommandBase2> SupportedCommands => mSupportedCommands;

    public void Init()
    {
    }

    public void CloseSoftware()
    {
    }

    public void ExecuteEnabledCommands()
    {
        foreach (CommandEntry command in mCommands)
        {
            // Disabled entries stay in the list but are not run.
            if (!command.IsEnabled)
                continue;
            ApplicationHost.GetInstance().ExecuteCommand(command.Command, ActionKind.None, true, false);
        }
    }

    public void Save(XmlSaveFile file, XmlElement el)
    {
        foreach (CommandEntry command in mCommands)
        {
            XmlElement newEl = file.XmlDoc.CreateElement("StartupCommand");
            command.SaveXml(file, newEl);
            el.AppendChild(newEl);
        }
    }
    
    public void Load(XmlLoadFile file, XmlNode m)
    {
        foreach (XmlNode node in m.ChildNodes)
        {
            // Child nodes with any other name are ignored.
            if (node.Name != "StartupCommand")
                continue;

            CommandEntry cmd = new CommandEntry();
            if (!cmd.LoadXml(file, node))
                continue;
            mCommands.Add(cmd);
        }
    }
    
    public void Preclear()
    {
    }

    public void Clear()
    {
        mCommands.Clear();
    }

    public void Copy(IModule cmds)
    {
        Clear();

        // The argument must be a StartupCommandList, since its private list is read directly.
        StartupCommandList commands  = cmds as StartupCommandList;
        foreach (CommandEntry command in commands.mCommands)
        {
            // Each entry is added as the result of its Duplicate call, not as the same reference.
            mCommands.Add(command.Duplicate());
        }
    }

    public void AddCommand(CommandEntry command)
    {
        mCommands.Add(command);
        this.RaisePropertyChanged(nameof(Commands));
    }

    // The name AddStartupCommandAction gives AddCommand.
    public void AddStartupCommand(CommandEntry command) => AddCommand(command);
    /// <summary>
    /// IndexOf reads the list directly, while Add, RemoveAt and GetCommandIndex pass on to
    /// AddCommand, RemoveCommandAt and IndexOfCommand, so Add and RemoveAt raise the same notices.
    /// </summary>
    public int IndexOf(CommandEntry command) => mCommands.IndexOf(command);
    public void Add(CommandEntry command) => AddCommand(command);
    public void RemoveAt(int index) => RemoveCommandAt(index);
    public int GetCommandIndex(CommandEntry command) => IndexOfCommand(command);

    public void InsertCommand(int index, CommandEntry command)
    {
        mCommands.Insert(index, command);
        this.RaisePropertyChanged(nameof(Commands));
    }

    public void RemoveCommandAt(int index)
    {
        mCommands.RemoveAt(index);
        this.RaisePropertyChanged(nameof(Commands));
    }

    public int IndexOfCommand(CommandEntry cmd)
    {
        return mCommands.IndexOf(cmd);
    }
}
