/*
 * Keeps the animation library as a list of named groups of animations, plus a saved scroll offset.
 * Callers can find an animation by keyboard shortcut, by object, or by a (group, animation) index
 * pair. The group list is static, so every instance reads and changes the same groups.
 * LocateAnimation and LocateStripAnimation produce an AddressKind that GetAnimationAt turns back
 * into an animation. SaveToXml writes the offset and one Group element per group, and LoadFromXml
 * reads that shape back; GetCachePreviewItems flattens the groups into indexed preview entries.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Avalonia.Collections;
using Avalonia.Input;

using FenbeRa.Performance.CachePreview;
using FenbeRa.Xml;

using ReactiveUI;

using XmlLoadFile = FenbeRa.Xml.XmlLoadFile;

public sealed class AnimationLibrary2 : ReactiveObject
{
    
    /// <summary>
    /// Static, so ClearAllGroups or LoadFromXml on any instance affects all the others.
    /// </summary>
    private static readonly AvaloniaList<AnimationGroup> groups = new();
    
    private double verticalScrollBarOffset;
    public AvaloniaList<AnimationGroup> Groups => groups;

    
    public double VerticalScrollBarOffset
    {
        get => verticalScrollBarOffset;
        set => verticalScrollBarOffset = value;
    }
    
    public string Name => "AnimationLibrary";


    /// <summary>
    /// Cuts the name at the first '[' and drops the one character before it: "Fade [2]" becomes
    /// "Fade " and then "Fade". A name without '[' comes back unchanged, and "[2]" gives an empty
    /// string.
    /// </summary>
    public static string StripBracketSuffix(string name)
    {
        if (name.Contains("["))
        {
            name = name.Split('[')[0];
            if (name.Length > 0) name = name.Substring(0, name.Length - 1);
        }

        return name;
    }


    public bool ContainsGroup(string name)
    {
        foreach (AnimationGroup g in Groups)
        {
            if (g.Name == name)
                return true;
        }

        return false;
    }
    

    /// <summary>
    /// Scans the groups in list order and each group's animations in order. Returns the first
    /// animation whose shortcut matches the key and all three modifier flags exactly. Animations
    /// with no shortcut are skipped, and null means no match.
    /// </summary>
    public LibraryAnimation FindAnimationByShortcut(Key key, bool ctrl, bool shift, bool alt)
    {
        foreach (AnimationGroup group in Groups)
        {
            foreach (LibraryAnimation animation in group.Animations)
            {
                if (animation.Key == null || animation.Key.Key != key || animation.Key.Ctrl != ctrl ||
                    animation.Key.Shift != shift || animation.Key.Alt != alt) continue;
                return animation;
            }
        }

        return null;
    }
    

    public int IndexOfGroup(AnimationGroup group)
    {
        return Groups.IndexOf(group);
    }


    public AnimationGroup GetGroupAt(int index)
    {
        return Groups[index];
    }


    /// <summary>
    /// Returns the first group whose animation list contains the animation, or null when none does.
    /// </summary>
    public AnimationGroup FindGroupOfAnimation(LibraryAnimation anim)
    {
        AnimationGroup result = null!;
        foreach (AnimationGroup g in groups)
        {
            if (g.Animations.Contains(anim))
            {
                result = g;
                break;
            }
        }

        return result;
    }


    /// <summary>
    /// Compares with == and returns the group index plus the position within that group; for
    /// example, the second animation of the first group gives (0, 1). Returns (-1, -1) when the
    /// animation is in no group.
    /// </summary>
    public AddressKind LocateAnimation(LibraryAnimation anim)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            AnimationGroup g = groups[i];
            for (int j = 0; j < g.Animations.Count; j++)
            {
                LibraryAnimation item = g.Animations[j];
                if (item == anim)
                {
                    return new AddressKind(i, j);
                }
            }
        }

        return new AddressKind(-1, -1);
    }


    /// <summary>
    /// Same search as LocateAnimation, but it matches the strip animation held in each entry's
    /// Animation property.
    /// </summary>
    public AddressKind LocateStripAnimation(LSS.Data.Scenes.StripScene.StripAnimation anim)
    {
        for (int i = 0; i < groups.Count; i++)
        {
            AnimationGroup g = groups[i];
            for (int j = 0; j < g.Animations.Count; j++)
            {
                LibraryAnimation item = g.Animations[j];
                if (item.Animation == anim)
                {
                    return new AddressKind(i, j);
                }
            }
        }

        return new AddressKind(-1, -1);
    }


    /// <summary>
    /// An index below zero or past the end of either list gives null instead of throwing, so (-1,
    /// -1) from a failed locate maps to null.
    /// </summary>
    public LibraryAnimation GetAnimationAt(AddressKind anim)
    {
        if (anim.groupIndex < 0 || groups.Count <= anim.groupIndex)
        {
            return null;
        }

        AnimationGroup g = groups[anim.groupIndex];
        if (anim.animIndex < 0 || g.Animations.Count <= anim.animIndex)
        {
            return null!;
        }

        LibraryAnimation ai = g.Animations[anim.animIndex];
        return ai;
    }

    public void OnActivated()
    {
    }


    public void OnDeactivated()
    {
    }


    /// <summary>
    /// Each group is cleared before the list is emptied, so any group still referenced elsewhere is
    /// left empty too.
    /// </summary>
    public void ClearAllGroups()
    {
        foreach (AnimationGroup g in groups)
        {
            g.Clear();
        }

        groups.Clear();
    }


    public void SaveToXml(XmlSaveFile xmlSaveFile, System.Xml.XmlElement selfNode)
    {
        XmlDocument doc = xmlSaveFile.XmlDoc;
        
        double a = this.VerticalScrollBarOffset;
        
        XmlUtils.AppendAttribute(doc, selfNode, "VerticalScrollBarOffset", (a).ToString() ?? "");

        foreach (AnimationGroup g in groups)
        {
            var groupNode = xmlSaveFile.XmlDoc.CreateElement("Group");
            XmlUtils.AppendAttribute(xmlSaveFile.XmlDoc, groupNode, "Name", g.Name);
            selfNode.AppendChild(groupNode);
            g.Save(xmlSaveFile, groupNode);
        }
    }


    /// <summary>
    /// The offset falls back to 0 when the attribute is absent, and every child node is read as a
    /// group that must carry a Name attribute. Groups are appended to the shared list, so to end up
    /// with only the file's groups, call ClearAllGroups first.
    /// </summary>
    public void LoadFromXml(XmlLoadFile reader, System.Xml.XmlNode itemRootNode)
    {
        VerticalScrollBarOffset = 0;

        System.Xml.XmlAttribute attribute = itemRootNode.Attributes["VerticalScrollBarOffset"];
        if (attribute != null)
        {
            VerticalScrollBarOffset = Convert.ToDouble(attribute.Value);
        }

        System.Xml.XmlNode node;
        for (var i = 0; i < itemRootNode.ChildNodes.Count; i++)
        {
            node = itemRootNode.ChildNodes[i];

            string groupName = node.Attributes["Name"].Value;
            AnimationGroup g = new (groupName);
            g.Load(reader, node);
            groups.Add(g);
        }
    }


    /// <summary>
    /// Entries follow group order and then animation order; for example, groups with two and one
    /// animations give indexes (0,0), (0,1) and (1,0).
    /// </summary>
    public ItemOfGroup[] GetCachePreviewItems()
    {
        List<ItemOfGroup> liste = new List<ItemOfGroup>();
        var indexGR = 0;
        foreach (AnimationGroup group in groups)
        {
            var indexAN = 0;

            foreach (LibraryAnimation animation in group.Animations)
            {
                liste.Add(new ItemOfGroup()
                {
                    GroupName = group.Name, ItemName = animation.Name, GroupIndex = indexGR, ItemIndex = indexAN,
                    Group = (FenbeRa.Performance.CachePreview.Group)group
                });
                indexAN++;
            }

            indexGR++;
        }


        ItemOfGroup[] itemOfGroup = new ItemOfGroup[liste.Count];
        for (var i = 0; i < liste.Count; i++)
        {
            itemOfGroup[i] = liste[i];
        }

        return itemOfGroup;
    }
}
