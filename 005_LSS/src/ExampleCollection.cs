/*
 * Holds one workspace item and two observable lists, examples and groups, as a module that can be
 * cleared, copied from another module and saved to or loaded from XML. The add, insert and remove
 * methods change a list and then raise a change notification for that list's property. A location
 * pairs a group index with an item's position inside that group. The Find methods build locations
 * and the Resolve methods turn them back into objects, giving ExampleLocation.Empty or null when
 * nothing matches.
 */
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;
using System.Xml;

[ByteTag(1)]
public sealed class ExampleCollection : ReactiveObject, IModule
{
    private ExampleWorkspaceItem workspaceObject = new ExampleWorkspaceItem();
    private AvaloniaList<ExampleWorkspaceItem> examples = new AvaloniaList<ExampleWorkspaceItem>();
    private AvaloniaList<ExampleGroup> groups = new AvaloniaList<ExampleGroup>();

    public ExampleCollection()
    {
    }

    public string Name => "Examples";

    public ExampleWorkspaceItem ExampleWorkspaceObject => workspaceObject;

    public IAvaloniaReadOnlyList<ExampleWorkspaceItem> ExampleList => examples;

    public IAvaloniaReadOnlyList<ExampleGroup> ExampleGroups => groups;

    public void Init()
    {
    }

    public void CloseSoftware()
    {
    }

    public void Preclear()
    {
    }

    public void Clear()
    {
        // Resets the existing workspace item in place instead of replacing it, so references taken
        // from ExampleWorkspaceObject stay valid.
        workspaceObject.ResetValues();
        examples.Clear();
        groups.Clear();
    }

    public void Copy(IModule source)
    {
        // A source of another module type gives null here. The collection has already been cleared
        // by then, and reading other.workspaceObject then throws NullReferenceException.
        ExampleCollection other = source as ExampleCollection;

        Clear();
        workspaceObject.CopyFrom(other.workspaceObject);

        // Only the examples list is refilled. Groups stay empty after the Clear above, and no
        // change notification is raised.
        foreach (var example in other.ExampleList)
        {
            examples.Add(example);
        }
    }

    public int GetObjectIndex(ExampleWorkspaceItem item)
    {
        return examples.IndexOf(item);
    }

    public void AddExample(ExampleWorkspaceItem item)
    {
        examples.Add(item);
        this.RaisePropertyChanged("ExampleList");
    }

    public void InsertExample(int index, ExampleWorkspaceItem item)
    {
        examples.Insert(index, item);
        this.RaisePropertyChanged("ExampleList");
    }

    public void RemoveExampleAt(int index)
    {
        examples.RemoveAt(index);
        this.RaisePropertyChanged("ExampleList");
    }

    public ExampleLocation FindGroupLocation(ExampleGroup group)
    {
        int i = groups.IndexOf(group);

        // Only FirstIndex is set for a group location, and SecondIndex keeps its default value.
        if (i != -1)
        {
            ExampleLocation ind = new ExampleLocation();

            ind.FirstIndex = i;

            return ind;
        }

        return ExampleLocation.Empty;
    }

    public ExampleLocation FindObjectLocation(ExampleWorkspaceItem item)
    {
        // Searches group by group, and the first group that contains the item wins. For example,
        // an item at position 0 of groups[2] gives (2, 0). The top-level examples list is not
        // searched.
        for (int i = 0; i < groups.Count; i++)
        {
            ExampleGroup g = groups[i];

            int j = g.IndexOfObject(item);

            if (j != -1)
            {
                ExampleLocation ind = new ExampleLocation();

                ind.FirstIndex = i;
                ind.SecondIndex = j;

                return ind;
            }
        }

        return ExampleLocation.Empty;
    }

    public ExampleGroup ResolveGroup(ExampleLocation location)
    {
        // A negative or too-large index returns null instead of throwing.
        if (0 <= location.FirstIndex && location.FirstIndex < groups.Count)
        {
            return groups[location.FirstIndex];
        }

        return null;
    }

    public ExampleWorkspaceItem ResolveObject(ExampleLocation location)
    {
        if (0 <= location.FirstIndex && location.FirstIndex < groups.Count)
        {
            ExampleGroup group = groups[location.FirstIndex];

            // The second index is checked against that group's own Objects count. For example, (1,
            // 5) with group 1 holding three objects returns null.
            if (0 <= location.SecondIndex && location.SecondIndex < group.Objects.Count)
            {
                return group.Objects[location.SecondIndex];
            }
        }

        return null;
    }

    public void AddGroup(ExampleGroup group)
    {
        groups.Add(group);
        this.RaisePropertyChanged("ExampleGroups");
    }

    public void InsertGroup(int index, ExampleGroup group)
    {
        groups.Insert(index, group);
        this.RaisePropertyChanged("ExampleGroups");
    }

    public void RemoveGroupAt(int index)
    {
        groups.RemoveAt(index);
        this.RaisePropertyChanged("ExampleGroups");
    }

    public void Save(XmlSaveFile file, XmlElement parent)
    {
        // Only the workspace item is written. The examples and groups lists are not saved.
        XmlElement xmlElement = file.XmlDoc.CreateElement("ExampleWorkspaceObject");

        workspaceObject.Save(file, xmlElement);

        parent.AppendChild(xmlElement);
    }

    public void Load(XmlLoadFile file, XmlNode parent)
    {
        // Clearing first means the lists stay empty after loading. Each child named
        // ExampleWorkspaceObject is loaded into the single workspace item, and other children are
        // ignored.
        Clear();

        foreach (XmlNode childNode in parent.ChildNodes)
        {
            if (childNode.Name == "ExampleWorkspaceObject")
            {
                workspaceObject.Load(file, childNode);
            }
        }
    }
}
