/*
 * Keeps an ordered, observable list of key bindings, each pairing a key and its on/off state with
 * a command, and turns incoming key events into command entries. ReadPayload scans the list for
 * enabled bindings that match the event and queues a clone of each matching command. GetCommandAt
 * and IndexOfCommand address commands by their position in the list. Copying and XML loading both
 * clear the list before refilling it, so repeated calls replace the content rather than append to
 * it. Saving writes one KeyCommand element per binding, in list order.
 */
global using KeyboardController = KeyboardCommandList;
using System;
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using ReactiveUI;
using FenbeRa.Xml;

public sealed class KeyboardCommandList : CommandBase
{
    #region ***** I Protocol *****
    /// <summary>
    /// Type identifier reported for this command list; DefaultName returns the same text.
    /// </summary>
    public override string TypeName
    {
        get { return "Keyboard"; }
    }
    #endregion ***** I Protocol *****

    #region ***** I Hardware *****
    public string DefaultName
    {
        get
        {
            return "Keyboard";
        }
    }
    #endregion ***** I Hardware *****

    #region ***** Variables *****
    /// <summary>
    /// Backing store for the bindings; the KeyCommands property hands out this same instance.
    /// </summary>
    AvaloniaList<KeyBinding> _KeyCommands = new AvaloniaList <KeyBinding>();
    #endregion ***** Variables *****

    #region ***** Constructors *****
    public KeyboardCommandList()
    {
    }
    #endregion ***** Constructors *****

    #region ***** Properties *****
    public AvaloniaList<KeyBinding> KeyCommands
    {
        get
        {
            return _KeyCommands;
        }
    }
    #endregion ***** Properties *****

    /// <summary>
    /// Empties the list without raising a KeyCommands property change; CopyFrom and LoadFromXml
    /// call it before they refill the list.
    /// </summary>
    public override void Clear2()
    {
        this._KeyCommands.Clear();
    }
    public override CommandBase Clone()
    {
        KeyboardCommandList c = new KeyboardCommandList();
        c.CopyFrom (this);

        return c;
    }
    /// <summary>
    /// The source must be a KeyboardCommandList, otherwise the cast throws InvalidCastException.
    /// Each binding is added as its Clone() result rather than as the source instance.
    /// </summary>
    public override void CopyFrom(CommandBase source)
    {
        this.Clear2();

        KeyboardCommandList key = (KeyboardCommandList) source;

        foreach (KeyBinding cmd in key._KeyCommands)
        {
           this._KeyCommands.Add(cmd.Clone()); 
        }
    }

    #region ***** I Command Handlers *****
    /// <summary>
    /// Returns the command of the binding at index, or null once index is at or past Count.
    /// </summary>
    public override CommandBase2 GetCommandAt(int index)
    {
        int i = index;

        while (true)
        {
            if (i < this._KeyCommands.Count)
                return this._KeyCommands[index].Command;
            else
                break;
        }

        return null;
    }
    /// <summary>
    /// Returns the position of the first binding whose Command equals cmd by ==, or -1 when none
    /// does.
    /// </summary>
    public override int IndexOfCommand(CommandBase2 cmd)
    {
        int index = 0;

        foreach (KeyBinding kc in this._KeyCommands)
        {
            if (kc.Command == cmd)
                return index;
            
            index++;
        };

        return -1;
    }
    /// <summary>
    /// Only KeyBinding payloads are handled. Every enabled binding with the same Key and IsOn adds
    /// an entry holding that binding and a clone of its command, so two matching bindings give two
    /// entries and no match leaves cmds unchanged.
    /// </summary>
    public override void ReadPayload(ref List<CommandEntry2> cmds, XmlPersistableObject cmdObject)
    {
        if (cmdObject is KeyBinding)
        {
            KeyBinding keyCmd = (KeyBinding)cmdObject;

            foreach (KeyBinding kc in this._KeyCommands)
            {
                if (kc.IsEnabled == false)
                    continue;

                if (keyCmd.Key == kc.Key)
                {
                    if (keyCmd.IsOn == kc.IsOn)
                    {
                        cmds.Add(new CommandEntry2(kc, kc.Command.Clone()));
                    }
                }
            }
        }
    }
    #endregion ***** I Command Handlers *****

    #region ***** Methods *****
    /// <summary>
    /// Raises a KeyCommands change so views bound to the property refresh, in addition to the
    /// list's own collection events.
    /// </summary>
    public void AddKeyCommand(KeyBinding kc)
    {
        _KeyCommands.Add(kc);
        this.RaisePropertyChanged("KeyCommands");
    }
    // The name the workspace importer adds a converted key command by.
    public void AddKeyboardEvent(KeyBinding kc) => AddKeyCommand(kc);
    public void RemoveKeyCommandAt(int atIndex)
    {
        this._KeyCommands.RemoveAt (atIndex);
        this.RaisePropertyChanged("KeyCommands");
    }
    /// <summary>
    /// Overwrites the existing binding in place through CopyFrom, so the same object stays in the
    /// list; no KeyCommands change is raised.
    /// </summary>
    public void UpdateKeyCommand(int atIndex, KeyBinding kc)
    {
        this._KeyCommands[atIndex].CopyFrom(kc);
    }
    // The name the keyboard commands call (from src/KeyboardController.cs, the copy this one repeats).
    public void ReplaceKeyCommand(int atIndex, KeyBinding kc) => UpdateKeyCommand(atIndex, kc);
    #endregion ***** Methods *****

    #region I Save & Load
    /// <summary>
    /// Appends one KeyCommand element per binding to node, in list order; LoadFromXml reads back
    /// the same element name.
    /// </summary>
    public override void SaveToXml(FenbeRa.Xml.XmlSaveFile file, System.Xml.XmlElement node)
    {
        foreach (KeyBinding kc in this._KeyCommands)
        {
            System.Xml.XmlElement save = file.XmlDoc.CreateElement("KeyCommand");
            kc.SaveXmlState(file, save);
            node.AppendChild(save);
        }
    }
    /// <summary>
    /// Replaces the current list. Only direct children named KeyCommand are read, and a binding
    /// whose LoadXml returns false is dropped while the rest still load.
    /// </summary>
    public override void LoadFromXml(FenbeRa.Xml.XmlLoadFile file, System.Xml.XmlNode node)
    {
        this.Clear2();

        System.Xml.XmlNodeList nodes = node.SelectNodes("./KeyCommand");

        foreach (XmlNode nod in nodes)
        {
            KeyBinding kc = new KeyBinding();
            if (kc.LoadXml(file, nod) == true)
                this._KeyCommands.Add(kc);
        }
    }
    #endregion I Save & Load
}
