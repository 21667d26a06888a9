/*
 * Holds the named strip selection groups, each a HotkeyStrip with strip IDs and an optional
 * hotkey. It gives unique naming, lookup by strip selection or shortcut, XML save/load and deep
 * copy. Group lookups from a selection turn strip indexes into IDs through the host's strip list,
 * so groups stay tied to strip IDs rather than list positions.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Input;
using ReactiveUI;
using System.Collections.Generic;
using FenbeRa.FileUtils;
using FenbeRa.Xml;
using System.Xml;

namespace LSS.Data;



public class WESelectionGroups : IModule
{
    public const string TypeName = "SelectionGroups";
    AvaloniaList<HotkeyStrip> groups = new AvaloniaList<HotkeyStrip>();

    public WESelectionGroups()
    {
    }
    internal AvaloniaList<HotkeyStrip> Groups { get => groups; set => groups = value; }
    public string Name => TypeName;

    public void Init() { }
    public void CloseSoftware() { }

    /// <summary>
    /// Trims trailing whitespace from the name, then keeps applying the counter increment until the
    /// name no longer matches any existing group.
    /// </summary>
    public string GenerateUniqueName(string groupName)
    {
        groupName = FilePaths.RemoveLastWhiteSpaces(groupName);
        while (true)
        {
            if (ExistGroupName(groupName))
            {
                groupName = FilePaths.IncrementCounterForName(groupName);
            }
            else
            {
                break;
            }
        }

        return groupName;
    }

    /// <summary>
    /// Uses exact, case-sensitive string equality.
    /// </summary>
    public bool ExistGroupName(string groupName)
    {
        foreach (HotkeyStrip curGrop in Groups)
        {
            if (curGrop.Name == groupName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first group whose ID set has the same count as the selection and contains the ID
    /// of every selected strip. Order does not matter. For example, indexes {2,0} match a group
    /// holding the IDs of strips 0 and 2. Each index must be valid in the host's strip list.
    /// </summary>
    public HotkeyStrip? FindSelectionGroup(IList<int> stripIndexes)
    {
        foreach (HotkeyStrip curSGroup in groups)
        {
            if (stripIndexes.Count != curSGroup.StripIDs.Count)
            {
                continue;
            }

            bool groupMatch = true;
            LedStripCollection stripList = ApplicationHost.GetInstance().Context.WEStrips;
            foreach (int stripIndex in stripIndexes)
            {
                int stripID = stripList.LEDStrips[stripIndex].Id;
                if (!curSGroup.StripIDs.Contains(stripID))
                {
                    groupMatch = false;
                    break;
                }
            }
            if (groupMatch)
            {
                return curSGroup;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns -1 when no group matches the selection.
    /// </summary>
    public int FindSelectionGroupIndex(IList<int> stripIndexes)
    {
        HotkeyStrip? wESelGroup = FindSelectionGroup(stripIndexes);
        if (wESelGroup == null)
        {
            return -1;
        }
        else
        {
            return groups.IndexOf(wESelGroup);
        }
    }

    /// <summary>
    /// Groups without a hotkey are skipped. The first group whose key and all three modifiers match
    /// exactly is returned, so Ctrl+A does not match a Ctrl+Shift+A hotkey.
    /// </summary>
    public HotkeyStrip? GetGroupByShortcut(Key key, bool ctrl, bool shift, bool alt)
    {
        foreach (HotkeyStrip curGroup in Groups)
        {
            if (curGroup.Hotkey == null)
                continue;
            if (curGroup.Hotkey.Key == key &&
                curGroup.Hotkey.Ctrl == ctrl &&
                curGroup.Hotkey.Shift == shift &&
                curGroup.Hotkey.Alt == alt)
            {
                return curGroup;
            }
        }
        return null;
    }

    /// <summary>
    /// Writes each group as a SelectionGroup child, in list order.
    /// </summary>
    public void Save(XmlSaveFile saveFile, XmlElement parent)
    {
        foreach (HotkeyStrip group in groups)
        {
            XmlElement groupElem = saveFile.XmlDoc.CreateElement("SelectionGroup");
            group.SaveToXml(saveFile, groupElem);
            parent.AppendChild(groupElem);
        }
    }

    /// <summary>
    /// Clears the existing groups first, then reads only the SelectionGroup children.
    /// </summary>
    public void Load(XmlLoadFile loadFile, XmlNode parent)
    {
        Clear();
        foreach (XmlNode node in parent.ChildNodes)
        {
            if (node.Name != "SelectionGroup")
                continue;
            HotkeyStrip group = new HotkeyStrip();
            group.LoadFromXml(loadFile, node);

            groups.Add(group);
        }
    }

    public void Preclear() { }

    public void Clear()
    {
        groups.Clear();
    }

    /// <summary>
    /// Replaces the groups with clones of the source's groups, so the two modules do not share
    /// HotkeyStrip instances.
    /// </summary>
    public void Copy(IModule elem)
    {
        Clear();
        WESelectionGroups? wESelGroups = elem as WESelectionGroups;
        foreach (HotkeyStrip group in wESelGroups!.groups)
        {
            groups.Add(group.Clone());
        }
    }
}
