/*
 * Holds a named, ordered list of ExampleWorkspaceItem objects, raises ReactiveUI change
 * notifications and persists its name as an XML attribute. The list can be edited from outside
 * only through the add, insert and remove methods, and each of them raises a change for Objects
 * after the edit. Clone builds an empty group and fills it with CopyFrom. CopyFrom clears this
 * group and then adds the Duplicate of each source item, not the item itself.
 */
global using WorkspaceExample = ExampleGroup;
using System;
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class ExampleGroup : ReactiveObject, IXmlPersistable
{
    private string _name;

    public ExampleGroup()
    {
    }

    public ExampleGroup(string name) => _name = name;


    public string Name
    {
        get => _name;

        set
        {
            // Equal names return before either notification, so assigning the current name raises
            // nothing.
            if (_name == value)
                return;
            _name = value;
            this.RaisePropertyChanged(nameof(Name));
            // NameReadonly reads the same field, so its bindings must be told as well.
            this.RaisePropertyChanged(nameof(NameReadonly));
        }
    }

    public string NameReadonly => _name;

    private AvaloniaList<ExampleWorkspaceItem> data = new();
    /// <summary>
    /// Exposed read-only so that every edit goes through the methods below, which raise the Objects
    /// notification.
    /// </summary>
    public IAvaloniaReadOnlyList<ExampleWorkspaceItem> Objects => data;

    public int IndexOfObject(ExampleWorkspaceItem data_it)
    {
        return data.IndexOf(data_it);
    }

    public void AddObject(ExampleWorkspaceItem data_it)
    {
        data.Add(data_it);
        this.RaisePropertyChanged(nameof(Objects));
    }

    public void InsertObject(int index, ExampleWorkspaceItem data_it)
    {
        data.Insert(index, data_it);
        this.RaisePropertyChanged(nameof(Objects));
    }

    public void RemoveObjectAt(int index)
    {
        data.RemoveAt(index);
        this.RaisePropertyChanged(nameof(Objects));
    }
    
    public void Save(FenbeRa.Xml.XmlSaveFile saveObj, System.Xml.XmlElement node)
    {
        FenbeRa.Xml.XmlUtils.AppendAttribute(saveObj.XmlDoc, node, "Name", this._name);
    }

    public bool Load(FenbeRa.Xml.XmlLoadFile loadObj, System.Xml.XmlNode node)
    {
        FenbeRa.SystemUtils.EZLogger.Info("Load workspace example object");
        int count = 0;

        // Only the Name attribute is read here, and Save writes only the name, so the objects are
        // not persisted by this class.
        if (FenbeRa.Xml.XmlUtils.GetNodeAttribute(node, "Name", out _name))
            count++;

        return count >= 2;
    }

    /// <summary>
    /// Clears the name and the objects.
    /// </summary>
    internal void ClearObjects()
    {
        // The field is assigned directly, so no Name or NameReadonly change is raised here;
        // CopyFrom raises them through the Name setter unless the copied name is also empty.
        _name = "";
        data.Clear();
    }


    // The name InsertExampleGroupAction copies a group by.
    public ExampleGroup eri() => Clone();

    public ExampleGroup Clone()
    {
        ExampleGroup random = new();
        random.CopyFrom(this);
        return random;
    }

    /// <summary>
    /// Copies an existing example object.
    /// </summary>
    /// <param name="random">The example object.</param>
    public void CopyFrom(ExampleGroup random)
    {
        ClearObjects();
        Name = random.Name;
        foreach (ExampleWorkspaceItem data_it in random.Objects)
        {
            AddObject(data_it.Duplicate());
        }
    }
}
