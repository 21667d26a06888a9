/*
 * Module holding the ordered list of startup commands, plus a prototype list of the command types
 * that can be chosen for one. ExecuteStartupCommands runs the enabled entries through
 * ApplicationController in list order. Save and Load store each entry as a StartupCommand element,
 * and Copy fills the list with clones of another catalog's entries.
 */
using Avalonia.Collections;
using LSS.Commands;
using LSS.Commands.Controls;
using LSS.Commands.Lua;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Xml;

public sealed class StartupCommandCatalog : ReactiveObject, IModule
{
    /// <summary>
    /// Each entry is a placeholder built with neutral arguments and is exposed through
    /// SupportedCommands as an offered command type.
    /// </summary>
    private AvaloniaList<IEditCommand> commandClasses = new AvaloniaList<IEditCommand>
    {
        new SceneControl(0, 0, true, true, true),
        new SelectBank(0),
        new ShowOverlayScene(0, 0, false, new FadeSettings(500L, 1000L, 500L)),
        new ShowControl(0, default(ShowControl.Type), 0L, false),
        new ActivateDemo(0, true),
        new ExecuteProgram("", ""),
        new PlaySound(""),
        new StopSound()
    };

    private AvaloniaList<StartupCommandModel> commands = new AvaloniaList<StartupCommandModel>();

    public string Name => "StartupCommands";

    public IAvaloniaReadOnlyList<StartupCommandModel> Commands => commands;

    public AvaloniaList<IEditCommand> SupportedCommands => commandClasses;

    public void Init()
    {
    }

    public void CloseSoftware()
    {
    }

    public void ExecuteStartupCommands()
    {
        foreach (StartupCommandModel command in commands)
        {
            // Disabled entries stay in the list and are still saved, but they are skipped here.
            if (command.IsEnabled)
            {
                ApplicationController.GetInstance().ExecuteCommand(command.Command, ActionKind.None, true, false);
            }
        }
    }

    public void Save(XmlSaveFile saveFile, XmlElement parentElement)
    {
        foreach (StartupCommandModel command in commands)
        {
            XmlElement xmlElement = saveFile.XmlDoc.CreateElement("StartupCommand");
            command.Save(saveFile, xmlElement);
            parentElement.AppendChild(xmlElement);
        }
    }

    public void Load(XmlLoadFile loadFile, XmlNode parentNode)
    {
        // Appends to the current list without clearing it. Children with other names, and entries
        // whose Load returns false, are skipped.
        foreach (XmlNode childNode in parentNode.ChildNodes)
        {
            if (childNode.Name == "StartupCommand")
            {
                StartupCommandModel baseCommand = new StartupCommandModel();
                if (baseCommand.Load(loadFile, childNode))
                {
                    commands.Add(baseCommand);
                }
            }
        }
    }

    public void Preclear()
    {
    }

    public void Clear()
    {
        commands.Clear();
    }

    public void Copy(IModule appMod)
    {
        Clear();
        // appMod must be a StartupCommandCatalog. Otherwise the as-cast gives null and the loop
        // throws NullReferenceException.
        StartupCommandCatalog startupCommands = appMod as StartupCommandCatalog;
        foreach (StartupCommandModel command in startupCommands.commands)
        {
            // Each entry is added as its Clone() rather than as the shared instance.
            commands.Add(command.Clone());
        }
    }

    public void AddCommand(StartupCommandModel cmd)
    {
        commands.Add(cmd);
        // These three mutators raise a Commands change. Load, Clear and Copy change the list
        // without raising it.
        this.RaisePropertyChanged("Commands");
    }

    public void InsertCommand(int index, StartupCommandModel cmd)
    {
        // index must lie between 0 and Count, or the list throws.
        commands.Insert(index, cmd);
        this.RaisePropertyChanged("Commands");
    }

    public void RemoveCommandAt(int index)
    {
        commands.RemoveAt(index);
        this.RaisePropertyChanged("Commands");
    }

    public int IndexOfCommand(StartupCommandModel cmd)
    {
        // Returns -1 when cmd is not in the list.
        return commands.IndexOf(cmd);
    }
}
