/*
 * Keeps the named selection groups of LED strips as a module. It produces unique group names,
 * finds the group whose strip IDs match a selection of strip indexes, looks groups up by hotkey,
 * and saves, loads and copies the list through XML. Init, CloseSoftware and Preclear do nothing.
 */
using Avalonia.Collections;
using Avalonia.Input;
using FenbeRa.FileUtils;
using FenbeRa.Xml;
using System;
using System.Collections.Generic;
using System.Xml;

namespace LSS.Data
{
    public class WESelectionGroups : IModule
    {
        public const string TypeName = "SelectionGroups";
        private AvaloniaList<SelectionGroup> groups = new AvaloniaList<SelectionGroup>();

        public WESelectionGroups() : base()
        {
        }

        internal AvaloniaList<SelectionGroup> Groups { get => groups; set => groups = value; }

        public string Name
        {
            get => TypeName;
        }

        public void Init()
        {
        }

        public void CloseSoftware()
        {
        }

        /// <summary>
        /// Trims trailing whitespace, then increments the name's counter until no group uses the
        /// name. The comparison is exact and case-sensitive.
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

        public bool ExistGroupName(string groupName)
        {
            foreach (var group in Groups)
            {
                if (group.Name == groupName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps each selected index to a strip ID through the global strip list. Returns the first
        /// group with the same count that contains every one of those IDs, or null when none
        /// matches. The indexes must be valid positions in that list.
        /// </summary>
        public SelectionGroup FindSelectionGroup(IList<int> stripIndexes)
        {
            var lEDsConfiguration = ApplicationController.GetInstance().Context.WEStrips;

            foreach (var group in groups)
            {
                bool equal = true;

                if (stripIndexes.Count != group.StripIDs.Count)
                    continue;

                foreach (var index in stripIndexes)
                {
                    int stripId = lEDsConfiguration.LEDStrips[index].Id;

                    if (!group.StripIDs.Contains(stripId))
                    {
                        equal = false;
                        break;
                    }
                }

                if (equal)
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns -1 when no group matches.
        /// </summary>
        public int FindSelectionGroupIndex(IList<int> stripIndexes)
        {
            var group = FindSelectionGroup(stripIndexes);

            if (group == null)
                return -1;

            return groups.IndexOf(group);
        }

        /// <summary>
        /// Groups without a hotkey are skipped. The key and all three modifiers must match exactly,
        /// and the first matching group wins.
        /// </summary>
        public SelectionGroup GetGroupByShortcut(Key key, bool ctrl, bool shift, bool alt)
        {
            foreach (var group in Groups)
            {
                if (group.Hotkey == null)
                    continue;

                if (group.Hotkey.Key == key && group.Hotkey.Ctrl == ctrl && group.Hotkey.Shift == shift && group.Hotkey.Alt == alt)
                {
                    return group;
                }
            }

            return null;
        }

        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            foreach (var group in groups)
            {
                XmlElement elem = saveFile.XmlDoc.CreateElement("SelectionGroup");

                group.Save(saveFile, elem);

                parent.AppendChild(elem);
            }
        }

        /// <summary>
        /// Clears first, so loading replaces the list rather than appending to it. Only
        /// SelectionGroup nodes are read.
        /// </summary>
        public void Load(XmlLoadFile loadFile, XmlNode parent)
        {
            Clear();

            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Name == "SelectionGroup")
                {
                    SelectionGroup group = new SelectionGroup();

                    group.Load(loadFile, node);

                    groups.Add(group);
                }
            }
        }

        public void Preclear()
        {
        }

        public void Clear()
        {
            groups.Clear();
        }

        /// <summary>
        /// Copies each group through Clone. A module of another type leaves this one empty.
        /// </summary>
        public void Copy(IModule elem)
        {
            Clear();

            if (elem is WESelectionGroups re)
            {
                foreach (var group in re.groups)
                {
                    groups.Add(group.Clone());
                }
            }
        }
    }
}
