/*
 * Keeps the examples module's state: one ExampleWorkspaceObject holding settings, a flat list of
 * example objects, and a list of groups that each hold their own objects. Callers change the lists
 * through the add, insert and remove methods, and each of these raises PropertyChanged for
 * ExampleList or ExampleGroups after the change. Positions are ChannelSlot3 values: ChannelIndex
 * is a group's index and GroupIndex is an object's index inside that group, and
 * ChannelSlot3.Unassigned is returned when nothing matches. Only the workspace object is written
 * to and read from XML, and both lists are empty after Load.
 */
global using ExampleCollection = ExampleCatalog;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class ExampleCatalog : ReactiveObject, IModule
{
    /// <summary>
    /// One instance for the catalog's lifetime: Clear resets its values, and Copy and Load fill it
    /// in place rather than replacing it.
    /// </summary>
    private ExampleWorkspaceObject workspaceObject = new ExampleWorkspaceObject();
    private AvaloniaList<ExampleWorkspaceObject> examples = new AvaloniaList<ExampleWorkspaceObject>();
    private AvaloniaList<WorkspaceExample> groups = new AvaloniaList<WorkspaceExample>();

    public ExampleCatalog()
    {
    }

    public string Name
    {
        get { return "Examples"; }
    }

    public ExampleWorkspaceObject ExampleWorkspaceObject
    {
        get { return workspaceObject; }
    }

    public IAvaloniaReadOnlyList<ExampleWorkspaceObject> ExampleList
    {
        get { return examples; }
    }

    public IAvaloniaReadOnlyList<WorkspaceExample> ExampleGroups
    {
        get { return groups; }
    }

    public void Init()
    {
    }

    public void CloseSoftware()
    {
    }

    public void Preclear()
    {
    }

    /// <summary>
    /// Empties both lists and resets the workspace values. Copy and Load call it first so that
    /// their results never mix with old entries.
    /// </summary>
    public void Clear()
    {
        workspaceObject.ResetValues();
        examples.Clear();
        groups.Clear();
    }

    /// <summary>
    /// Takes the workspace values and the flat example list from another ExampleCatalog. The groups
    /// stay empty because of the Clear call.
    /// </summary>
    public void Copy(IModule module)
    {
        Clear();
        ExampleCatalog other = module as ExampleCatalog;
        workspaceObject.CopyFrom(other.workspaceObject);
        foreach (ExampleWorkspaceObject example in other.ExampleList)
        {
            examples.Add(example);
        }
    }

    public int IndexOfExample(ExampleWorkspaceObject example)
    {
        return examples.IndexOf(example);
    }

    public void AddExample(ExampleWorkspaceObject example)
    {
        examples.Add(example);
        this.RaisePropertyChanged(nameof(ExampleList));
    }

    public void InsertExample(int index, ExampleWorkspaceObject example)
    {
        examples.Insert(index, example);
        this.RaisePropertyChanged(nameof(ExampleList));
    }

    public void RemoveExampleAt(int index)
    {
        examples.RemoveAt(index);
        this.RaisePropertyChanged(nameof(ExampleList));
    }

    /// <summary>
    /// A group's location fills only ChannelIndex; for example, the third group gives ChannelIndex
    /// 2.
    /// </summary>
    public ChannelSlot3 GetGroupLocation(WorkspaceExample group)
    {
        int index = groups.IndexOf(group);
        if (index != -1)
        {
            return new ChannelSlot3 { ChannelIndex = index };
        }
        return ChannelSlot3.Unassigned;
    }

    /// <summary>
    /// Scans the groups in order and returns the first one holding the object. For example, an
    /// object at position 4 of group 1 gives ChannelIndex 1 and GroupIndex 4.
    /// </summary>
    public ChannelSlot3 FindObjectLocation(ExampleWorkspaceObject example)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            WorkspaceExample group = groups[i];
            int objectIndex = group.IndexOfObject(example);
            if (objectIndex != -1)
            {
                return new ChannelSlot3 { ChannelIndex = i, GroupIndex = objectIndex };
            }
        }
        return ChannelSlot3.Unassigned;
    }

    public WorkspaceExample GetGroup(ChannelSlot3 slot)
    {
        // A negative or too-large index yields null instead of throwing.
        if (0 > slot.ChannelIndex || slot.ChannelIndex >= groups.Count)
        {
            return null;
        }
        return groups[slot.ChannelIndex];
    }

    public ExampleWorkspaceObject GetObject(ChannelSlot3 slot)
    {
        // Both indexes must be in range, so a valid group with a bad object index also gives null.
        if (0 <= slot.ChannelIndex && slot.ChannelIndex < groups.Count)
        {
            WorkspaceExample group = groups[slot.ChannelIndex];
            if (0 <= slot.GroupIndex && slot.GroupIndex < group.Objects.Count)
            {
                return group.Objects[slot.GroupIndex];
            }
        }
        return null;
    }

    // The names the callers give IndexOfExample, AddExample, GetGroupLocation, FindObjectLocation,
    // GetGroup, GetObject, InsertGroup and RemoveGroupAt.
    public int IndexOfNode(ExampleWorkspaceObject example) => IndexOfExample(example);
    public void AddExampleListItem(ExampleWorkspaceObject example) => AddExample(example);
    public ChannelSlot3 IndexOfGroup(WorkspaceExample group) => GetGroupLocation(group);
    public ChannelSlot3 IndexOfGroupObject(ExampleWorkspaceObject example) => FindObjectLocation(example);
    public WorkspaceExample LoadGroup(ChannelSlot3 slot) => GetGroup(slot);
    public ExampleWorkspaceObject LoadExampleGerManimation(ChannelSlot3 slot) => GetObject(slot);
    public ExampleWorkspaceObject GetItem(ChannelSlot3 slot) => GetObject(slot);
    public void InsertExampleGroup(int index, WorkspaceExample group) => InsertGroup(index, group);
    public void RemoveExampleGroup(int index) => RemoveGroupAt(index);
    // InsertExampleGroupAction (CommandQueue.cs) adds its group as ejp and undoes it as ejr.
    public void ejp(WorkspaceExample group) => AddGroup(group);
    public void ejr(int index) => RemoveGroupAt(index);

    public void AddGroup(WorkspaceExample group)
    {
        groups.Add(group);
        this.RaisePropertyChanged(nameof(ExampleGroups));
    }

    public void InsertGroup(int index, WorkspaceExample group)
    {
        groups.Insert(index, group);
        this.RaisePropertyChanged(nameof(ExampleGroups));
    }

    public void RemoveGroupAt(int index)
    {
        groups.RemoveAt(index);
        this.RaisePropertyChanged(nameof(ExampleGroups));
    }

    /// <summary>
    /// Writes only the workspace object, as one ExampleWorkspaceObject child element. Examples and
    /// groups are not saved.
    /// </summary>
    public void Save(XmlSaveFile file, XmlElement element)
    {
        XmlElement child = file.XmlDoc.CreateElement("ExampleWorkspaceObject");
        workspaceObject.Save(file, child);
        element.AppendChild(child);
    }

    /// <summary>
    /// Clears first, then hands each child named ExampleWorkspaceObject to the same workspace
    /// object in turn. Other children are skipped.
    /// </summary>
    public void Load(XmlLoadFile file, XmlNode node)
    {
        Clear();
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name != "ExampleWorkspaceObject")
            {
                continue;
            }
            workspaceObject.Load(file, child);
        }
    }
}
