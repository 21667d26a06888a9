/*
 * Keeps an ordered, observable list of keyboard commands and turns incoming key events into render
 * items for the commands they trigger. Callers edit the list through AddKeyCommand,
 * RemoveKeyCommandAt and ReplaceKeyCommand, look commands up by index or by identity, and persist
 * the list as one KeyCommand XML element per entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class KeyboardController : ControlCommandSet
{
    private AvaloniaList<KeyboardCommand> keyCommands = new AvaloniaList<KeyboardCommand>();

    public KeyboardController()
    {
    }

    public override string TypeName => "Keyboard";

    public string DefaultName => "Keyboard";

    public AvaloniaList<KeyboardCommand> KeyCommands
    {
        get { return keyCommands; }
    }

    public override void ClearAll()
    {
        keyCommands.Clear();
    }

    public override ControlCommandSet Clone()
    {
        KeyboardController result = new KeyboardController();
        result.CopyFrom(this);
        return result;
    }

    public override void CopyFrom(ControlCommandSet other)
    {
        ClearAll();
        var cp = (KeyboardController)other;
        // Adds each entry's CloneItem result, not the source controller's entry itself.
        foreach (var command in cp.keyCommands)
        {
            keyCommands.Add(command.CloneItem());
        }
    }

    public override IEditCommand GetCommand(int commandNo)
    {
        // An index at or past Count yields null instead of reading the list.
        if (commandNo < keyCommands.Count)
        {
            return keyCommands[commandNo].Command;
        }
        return null;
    }

    public override int IndexOfCommand(IEditCommand cmd)
    {
        int index = 0;
        foreach (var command in keyCommands)
        {
            // Compares by reference, so only the very same command object matches; the first match
            // wins, and -1 means none.
            if ((object)command.Command == (object)cmd)
            {
                return index;
            }
            index++;
        }
        return -1;
    }

    public override void ReadCommands(ref List<RenderItem> cmds, RenderState ev)
    {
        // Only keyboard events are handled; every enabled entry whose Key and IsOn both equal the
        // event's adds its own item, so one key press can yield several items, each carrying a
        // fresh clone of its command.
        if (ev is KeyboardCommand ek)
        {
            foreach (var command in keyCommands)
            {
                if (!command.IsEnabled)
                    continue;
                if (ek.Key == command.Key && ek.IsOn == command.IsOn)
                {
                    cmds.Add(new RenderItem(command, command.Command.Clone()));
                }
            }
        }
    }

    public void AddKeyCommand(KeyboardCommand command)
    {
        keyCommands.Add(command);
        (this as IReactiveObject).RaisePropertyChanged("KeyCommands");
    }

    public void RemoveKeyCommandAt(int commandIndex)
    {
        keyCommands.RemoveAt(commandIndex);
        (this as IReactiveObject).RaisePropertyChanged("KeyCommands");
    }

    /// <summary>
    /// Copies into the existing entry so the list keeps the same item object, and raises no
    /// KeyCommands change, unlike adding and removing.
    /// </summary>
    public void ReplaceKeyCommand(int commandIndex, KeyboardCommand command)
    {
        keyCommands[commandIndex].CopyFrom(command);
    }

    public override void SaveXml(XmlSaveFile sf, XmlElement cmdsNode)
    {
        foreach (var command in keyCommands)
        {
            XmlElement node = sf.XmlDoc.CreateElement("KeyCommand");
            command.SaveXml(sf, node);
            cmdsNode.AppendChild(node);
        }
    }

    public override void LoadXml(XmlLoadFile sf, XmlNode cmdsNode)
    {
        // Clears first, then skips children that are not KeyCommand elements or whose LoadXml
        // returns false, so bad entries are dropped without failing the whole load.
        ClearAll();
        foreach (XmlNode node in cmdsNode.ChildNodes)
        {
            if (node.Name != "KeyCommand")
                continue;
            KeyboardCommand cmd = new KeyboardCommand();
            if (!cmd.LoadXml(sf, node))
                continue;
            keyCommands.Add(cmd);
        }
    }
}
