/*
 * Holds a named list of strip IDs and an optional hotkey, with change notifications for the GUI,
 * and is also reachable under the global alias HotkeyStrip. The Name and Hotkey setters also raise
 * GuiTitle, which adds the hotkey text in parentheses when a hotkey is set. CopyFrom and Clone
 * give the copy its own cloned hotkey and ID list. Save and Load write and read the name, the
 * hotkey and one StripID element per ID.
 */
global using HotkeyStrip = SelectionGroup;
using System;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class SelectionGroup : ReactiveObject
{
    string name;
    AvaloniaList<int> stripIDs;
    FenbeRa.SystemUtils.KeyboardUtils.Hotkey hotkey;

    public SelectionGroup()
    {
        // Starts with an empty name, an empty list and no hotkey.
        name = "";
        stripIDs = new AvaloniaList<int>();
    }

    /// <summary>
    /// A group of the strips with the ids, under the name.
    /// </summary>
    public SelectionGroup(string name, System.Collections.Generic.IEnumerable<int> stripIds) : this()
    {
        this.name = name;
        // IDs are appended in enumeration order, which HasSameStrips depends on.
        stripIDs.AddRange(stripIds);
    }

    /// <summary>
    /// Strips IDs
    /// </summary>
    public AvaloniaList<int> StripIDs
    {
        get => stripIDs;
    }

    /// <summary>
    /// Group name
    /// </summary>
    public string Name
    {
        get => name;
        set
        {
            if (name == value)
                return;

            name = value;
            this.RaisePropertyChanged(nameof(Name));
            this.RaisePropertyChanged(nameof(GuiTitle));
        }
    }

    /// <summary>
    /// Hot key for group
    /// </summary>
    public FenbeRa.SystemUtils.KeyboardUtils.Hotkey Hotkey
    {
        get => hotkey;
        set
        {
            // Uses reference identity, so assigning a different but equal hotkey object still
            // replaces it and raises notifications.
            if (ReferenceEquals(hotkey, value))
                return;

            hotkey = value;
            this.RaisePropertyChanged(nameof(Hotkey));
            this.RaisePropertyChanged(nameof(GuiTitle));
        }
    }

    /// <summary>
    /// Returns title for GUI
    /// </summary>
    public string GuiTitle
    {
        get
        {
            if (hotkey != null)
                return name + " (" + hotkey.AsString + ")";

            return name;
        }
    }

    /// <summary>
    ///  Checks if group has the same strips ids
    /// </summary>
    public bool HasSameStrips (SelectionGroup group)
    {
        // The comparison depends on order: [1, 2] and [2, 1] have equal counts but differ at index
        // 0, so they are reported as different.
        if (stripIDs.Count != group.stripIDs.Count)
            return false;

        for (int i = 0; i < stripIDs.Count; i++)
        {
            if (stripIDs[i] != group.stripIDs[i])
                return false;
        }

        return true;
    }

    public void Reset ()
    {
        // Sets the field directly, so no Name or GuiTitle notification fires; the hotkey is left
        // as it is.
        name = "";
        stripIDs.Clear();
    }

    public void CopyFrom (SelectionGroup group)
    {
        Reset();
        name = group.Name;
        // The hotkey is cloned so the two groups don't share one instance.
        hotkey = group.hotkey?.Clone();

        foreach (var id in group.StripIDs)
            stripIDs.Add(id);
    }

    public SelectionGroup Clone ()
    {
        var ret = new SelectionGroup();
        ret.CopyFrom(this);
        return ret;
    }

    public void Save (XmlSaveFile file, XmlElement element)
    {
        XmlUtils.AppendElement(file.XmlDoc, element, "Name", name);

        if (hotkey != null)
        {
            var hotkeyElement = file.XmlDoc.CreateElement("Hotkey");
            hotkey.Save(file, hotkeyElement);
            element.AppendChild(hotkeyElement);
        }

        // One StripID element is written per ID, in list order, so Load rebuilds the list in the
        // same order.
        foreach (var id in stripIDs)
            XmlUtils.AppendElement(file.XmlDoc, element, "StripID", id.ToString());
    }

    public void Load (XmlLoadFile file, XmlNode element)
    {
        Reset();
        
        var id = 0;
        
        // Each child is tried as Name, then as StripID; a child that is neither is loaded as the
        // hotkey only when it is named Hotkey.
        foreach (XmlNode children in element.ChildNodes)
        {
            XmlUtils.TryToLoadString(children, "Name", ref name);
            
            if (XmlUtils.TryToLoadInt(children, "StripID", 0, int.MaxValue, ref id))
                stripIDs.Add(id);
            else if (children.Name == "Hotkey")
            {
                // A new hotkey instance is created before loading and replaces any previous one.
                hotkey = new ();
                hotkey.Load(file, children);
            }
        }
    }

    // Names the HotkeyStrip callers use (joined from src/LSS/HotkeyStrip.cs).
    public void SaveToXml(XmlSaveFile file, XmlElement element) => Save(file, element);
    public void LoadFromXml(XmlLoadFile file, XmlNode node) => Load(file, node);
}
