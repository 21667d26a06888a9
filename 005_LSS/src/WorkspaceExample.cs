/*
 * Holds a named, observable list of ExampleWorkspaceObject items that is changed only through its
 * add, insert and remove methods, each raising an Objects change. Save and Load handle only the
 * Name attribute. Clone and CopyFrom clear the target and give it a duplicate of every source
 * object.
 */
using System;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class WorkspaceExample : ReactiveObject, IXmlPersistable
{
    private string mName;

    public string Name
    {
        get => mName;
        // NameReadonly reads the same field, so both names are notified on each real change;
        // assigning an equal value raises nothing.
        set
        {
            if (mName == value)
            {
                return;
            }

            mName = value;
            this.RaisePropertyChanged("Name");
            this.RaisePropertyChanged("NameReadonly");
        }
    }

    public string NameReadonly => mName;

    private AvaloniaList<ExampleWorkspaceObject> mObjects;

    public IAvaloniaReadOnlyList<ExampleWorkspaceObject> Objects => mObjects;

    public int IndexOfObject(ExampleWorkspaceObject obj) => mObjects.IndexOf(obj);

    public void AddObject(ExampleWorkspaceObject obj)
    {
        mObjects.Add(obj);
        this.RaisePropertyChanged("Objects");
    }

    public void InsertObject(int index, ExampleWorkspaceObject obj)
    {
        mObjects.Insert(index, obj);
        this.RaisePropertyChanged("Objects");
    }

    public void RemoveObjectAt(int index)
    {
        mObjects.RemoveAt(index);
        this.RaisePropertyChanged("Objects");
    }

    public void Save(XmlSaveFile xmlSaveFile, XmlElement node)
    {
        XmlUtils.AppendAttribute(xmlSaveFile.XmlDoc, node, "Name", mName);
    }

    public bool Load(XmlLoadFile xmlLoadFile, XmlNode node)
    {
        EZLogger.Info("Load workspace example object");

        int readCount = 0;

        // Writes the field directly, so loading raises no change notification.
        if (XmlUtils.GetNodeAttribute(node, "Name", out mName))
        {
            ++readCount;
        }

        return 2 <= readCount;
    }

    internal void ClearObjects()
    {
        // Sets the field directly, bypassing the Name notifications.
        mName = "";
        mObjects.Clear();
    }

    public WorkspaceExample Clone()
    {
        WorkspaceExample data = new WorkspaceExample();
        data.CopyFrom(this);
        return data;
    }

    public void CopyFrom(WorkspaceExample other)
    {
        ClearObjects();

        // Goes through the setter so listeners see the new name.
        Name = other.Name;

        // Each object is duplicated, so the copy never shares items with the source.
        foreach (var oldObj in other.Objects)
            AddObject(oldObj.Duplicate());
    }
}
