/*
 * Holds the animation library as an ordered list of effect groups, each holding named animation
 * entries. It answers lookups by group name, by keyboard shortcut, from an entry or its animation
 * to a (group, item) position, and from a position back to an entry. The group list is a static
 * field, so every instance reads and changes the same groups. SaveToXml and LoadFromXml round-trip
 * the scroll offset and the groups, and each group saves and loads its own animations.
 */
using Avalonia.Collections;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Xml;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class AnimationLibrary2 : ReactiveObject
{
    private double mVerticalScrollBarOffset;
    /// <summary>
    /// Static, so it is shared by all instances: ClearGroups or LoadFromXml on one instance is seen
    /// through Groups of every other.
    /// </summary>
    private static AvaloniaList<EffectGroup> mGroups = new AvaloniaList<EffectGroup>();
    public AvaloniaList<EffectGroup> Groups { get { return mGroups; } }
    public Double VerticalScrollBarOffset
    {
        get { return mVerticalScrollBarOffset; }
        set { mVerticalScrollBarOffset = value; }
    }

    public String Name
    {
        get
        {
            return "AnimationLibrary";
        }
    }

    /// <summary>
    /// Cuts a name at its first '[' and also drops the character just before it, e.g. "Glow [2]"
    /// splits to "Glow " and becomes "Glow". A name starting with '[' becomes empty, and a name
    /// without '[' is returned unchanged.
    /// </summary>
    public static String StripBracketSuffix(String a_Name)
    {
        if (a_Name.Contains("["))
        {
            a_Name = a_Name.Split('[')[0];
            if (a_Name.Length > 0)
                a_Name = a_Name.Substring(0, a_Name.Length - 1);
        }
        return a_Name;
    }
    public Boolean HasGroup(String a_Name)
    {
        foreach (EffectGroup groupIt in this.Groups)
        {
            EffectGroup group = groupIt;
            if (group.Name == a_Name)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Scans groups in order, then their animations in order, and returns the first entry whose
    /// shortcut matches the key and all three modifier flags. Entries with no shortcut are skipped,
    /// and null is returned when nothing matches.
    /// </summary>
    public StripSceneEntry FindAnimationByKey(Avalonia.Input.Key key,
        Boolean ctrl, Boolean shift, Boolean alt)
    {
        foreach (EffectGroup groupIt in this.Groups)
        {
            EffectGroup group = groupIt;

            foreach (StripSceneEntry namedAnimation in group.Animations)
            {
                if (namedAnimation.Key is not null)
                {
                    if (namedAnimation.Key.Key == key
                        && namedAnimation.Key.Ctrl == ctrl
                        && namedAnimation.Key.Shift == shift
                        && namedAnimation.Key.Alt == alt)
                        return namedAnimation;
                }
            }
        }
        return null;
    }

    public Int32 IndexOfGroup(EffectGroup group)
    {
        return this.Groups.IndexOf(group);
    }

    public EffectGroup GetGroupAt(int groupIndex)
    {
        return this.Groups[groupIndex];
    }
    public EffectGroup FindGroupOf(StripSceneEntry na)
    {
        foreach (EffectGroup groupIt in mGroups)
        {
            EffectGroup group = groupIt;
            if (group.Animations.Contains(na))
                return group;
        }
        return null;
    }

    /// <summary>
    /// Returns (group index, item index) of the entry, compared with ==, or (-1, -1) when no group
    /// holds it. GetAnimationAt reads the same pair back as row and column.
    /// </summary>
    public GridCell2 FindPosition(StripSceneEntry na)
    {
        for (int group_i = 0; group_i < mGroups.Count; group_i++)
        {
            EffectGroup grp = mGroups[group_i];

            for (int item_j = 0; item_j < grp.Animations.Count; item_j++)
            {
                StripSceneEntry namAnim = grp.Animations[item_j];

                if (namAnim == na)
                {
                    return new GridCell2(group_i, item_j);
                }
            }
        }

        return new GridCell2(-1, -1);

    }
    
    /// <summary>
    /// Same search, but it matches on the entry's Animation, so the first entry holding that
    /// animation wins.
    /// </summary>
    public GridCell2 FindPosition(
        LSS.Data.Scenes.StripScene.StripAnimation animation)
    {
        for (int group_i = 0; group_i < mGroups.Count; group_i++)
        {
            EffectGroup grp = mGroups[group_i];

            for (int item_j = 0; item_j < grp.Animations.Count; item_j++)
            {
                StripSceneEntry namAnim = grp.Animations[item_j];

                if (namAnim.Animation == animation)
                {
                    return new GridCell2(group_i, item_j);
                }
            }
        }

        return new GridCell2(-1, -1);

    }

    // The callers' names of HasGroup, FindAnimationByKey, FindPosition and SaveToXml (as the
    // repeated copy AnimationLibrary2.2.cs names them: ContainsGroup, LocateAnimation).
    public Boolean ContainsGroup(String a_Name) => HasGroup(a_Name);

    public StripSceneEntry Match(Avalonia.Input.Key key, Boolean ctrl, Boolean shift, Boolean alt)
        => FindAnimationByKey(key, ctrl, shift, alt);

    public GridCell2 LocateAnimation(StripSceneEntry na) => FindPosition(na);

    public GridCell2 LocateAnimation(LSS.Data.Scenes.StripScene.StripAnimation animation) => FindPosition(animation);

    public void Save(FenbeRa.Xml.XmlSaveFile file, XmlElement node) => SaveToXml(file, node);

    /// <summary>
    /// Both coordinates are bounds-checked, so (-1, -1) from FindPosition or a stale position
    /// yields null instead of an index exception.
    /// </summary>
    public StripSceneEntry GetAnimationAt(GridCell2 index)
    {
        if (index.row < 0 || mGroups.Count <= index.row)
            return null;

        EffectGroup grp = mGroups[index.row];
        if (index.column < 0 || grp.Animations.Count <= index.column)
            return null;

        StripSceneEntry namAnim = grp.Animations[index.column];

        return namAnim;
    }

    public void Initialize()
    {
    }

    public void Release()
    {
    }

    /// <summary>
    /// Empties each group's animations before dropping the groups; because the list is static, this
    /// clears the library for every instance.
    /// </summary>
    public void ClearGroups()
    {
        foreach (EffectGroup groupIt in mGroups)
        {
            EffectGroup group = groupIt;
            group.ClearAnimations();
        }
        mGroups.Clear();
    }

    /// <summary>
    /// Writes the scroll offset as an attribute on node, then one Group child per group in list
    /// order, carrying its Name. Each group writes its own animations into that child.
    /// </summary>
    public void SaveToXml(FenbeRa.Xml.XmlSaveFile file, XmlElement node)
    {
        FenbeRa.Xml.XmlUtils.AppendAttribute(file.XmlDoc, node, "VerticalScrollBarOffset", "" + this.VerticalScrollBarOffset);

        XmlElement groupsNode;
        foreach (EffectGroup group in mGroups)
        {
            groupsNode = file.XmlDoc.CreateElement("Group");
            FenbeRa.Xml.XmlUtils.AppendAttribute(file.XmlDoc, groupsNode, "Name", group.Name);

            node.AppendChild(groupsNode);

            group.SaveAnimations(file, groupsNode);
        }
    }

    public void LoadFromXml(FenbeRa.Xml.XmlLoadFile file, XmlNode node)
    {
        // Reset first so that a file without the attribute gives an offset of 0 rather than
        // keeping the previous value.
        this.VerticalScrollBarOffset = 0;
        XmlAttribute voffset = node.Attributes["VerticalScrollBarOffset"];
        if (voffset != null)
            this.VerticalScrollBarOffset = Convert.ToDouble(voffset.Value);

        EffectGroup group;

        // Every child node is read as a group with a Name attribute. Groups are appended, so
        // loading into a non-empty library keeps the existing groups and adds the loaded ones
        // after them.
        foreach (XmlNode childIt in node.ChildNodes)
        {
            XmlNode child = childIt;
            String name = child.Attributes["Name"].Value;

            group = new EffectGroup(name);
            group.LoadAnimations(file, child);
            mGroups.Add(group);
        }
    }

    /// <summary>
    /// Flattens the library into an array in group-then-item order, tagging each item with its
    /// group, the group's name and both indices. For example, the second animation of the first
    /// group gets GroupIndex 0 and ItemIndex 1, the same pair FindPosition gives.
    /// </summary>
    public FenbeRa.Performance.CachePreview.ItemOfGroup[] GetPreviewItems()
    {
        int i;
        // сначала в список, потом в массив
        List<FenbeRa.Performance.CachePreview.ItemOfGroup> pList = new();
        int groupNum = 0;
        foreach (EffectGroup grp in mGroups)
        {
            int animNum = 0;
            foreach (StripSceneEntry namAnim in grp.Animations)
            {
                pList.Add(new FenbeRa.Performance.CachePreview.ItemOfGroup
                {
                    GroupName = grp.Name,
                    ItemName = namAnim.Name,
                    GroupIndex = groupNum,
                    ItemIndex = animNum,
                    Group = grp
                });
                animNum++;
            }
            groupNum++;
        }

        var pArr = new FenbeRa.Performance.CachePreview.ItemOfGroup[pList.Count];
        for (i = 0; i < pList.Count; i++)
        {
            pArr[i] = pList[i];
        }
        return pArr;
    }
}
