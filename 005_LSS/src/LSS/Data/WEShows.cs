/*
 * Keeps an ordered list of scene previews together with a selected index, and serves as a module
 * under the type name "Shows". Add, Insert, Remove and Clear raise change notifications for both
 * the plain list and the copy with the off option appended, so bound views refresh. The selected
 * index is kept in range lazily: the setter falls back and the getter repairs. Save writes one
 * "Show" element per show, Load rebuilds the list from such elements, and Copy replaces the
 * contents with clones taken from another instance.
 */
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using Avalonia.Media;

namespace LSS.Data
{
    public class WEShows: ReactiveObject, IModule
    {
        public static string TypeName = "Shows"; 
        /// <summary>
        /// Backing list: Shows exposes it read-only, and every mutating method here goes through
        /// it.
        /// </summary>
        AvaloniaList<ScenePreview> shows = new AvaloniaList<ScenePreview>();
        public WEShows()
        { 
        }
        public string Name
        {
            get => TypeName; 
        }
        public int Count => shows.Count;
        internal IAvaloniaReadOnlyList<ScenePreview> Shows => shows;

        public IAvaloniaReadOnlyList<ScenePreview> ShowsWithOff
        {
            get
            {
                // A new list is built on each read, so callers get a snapshot with the off option
                // last; with 2 shows it sits at index 2.
                var list = new AvaloniaList<ScenePreview>();
                for(int i=0;i<shows.Count;i++)
                    list.Add(shows[i]);
                
                list.Add((ScenePreview)OffOption.GetInstance()); 
                return list; 
            }
        }

        int selectedShowIndex = -1;
        public int SelectedShowIndex
        {
            get => selectedShowIndex;
            set
            {
                // An out-of-range value does not keep the old index: with 3 shows, setting 5 gives
                // 0, and with no shows any value gives -1.
                if (!Arrays.IsInArrayRange(value, shows))
                {
                    selectedShowIndex = shows.Count > 0 ? 0 : -1;
                    return;
                }

                selectedShowIndex = value;
            }
        }

        public ScenePreview SelectedShow
        {
            get
            {
                if (shows.Count == 0)
                    return null;

                // A stale or unset index such as -1 is repaired to the first show and stored,
                // instead of failing on the indexer.
                if (!Arrays.IsInArrayRange(selectedShowIndex, shows))
                    selectedShowIndex = 0;

                return shows[selectedShowIndex];
            }
            set
            {
                // A value that is not in the list leaves the selection unchanged.
                for (int i = 0; i < shows.Count; i++)
                    if (shows[i] == value)
                    {
                        if (i == selectedShowIndex)
                            break;
                        
                        selectedShowIndex = i;
                        break;
                    }
            }
        }

        public ScenePreview GetShow(int index)
        {
            // -1, the no-selection value, maps to null, while any other index goes straight to the
            // list.
            if (index == -1)
                return null;

            return shows[index];
        }

        public bool Contains(string sceneName)
        {
            foreach (var si in Shows)
                if (si.Name == sceneName)
                    return true;

            return false;
        }

        public void Init()
        {
        }

        public void CloseSoftware()
        {
        }
        
        public int IndexOf(ScenePreview show) => shows.IndexOf(show);

        public bool IsInArrayRange(int showIndex) => Arrays.IsInArrayRange(showIndex, shows);
    
        public void Add(ScenePreview show)
        {
            shows.Add(show);
            this.RaisePropertyChanged(nameof(Shows));
            // ShowsWithOff must be notified too, because it is rebuilt on each read and views only
            // fetch it again after this notification.
            this.RaisePropertyChanged(nameof(ShowsWithOff));
        }

        public void Insert(int index, ScenePreview show)
        {
            shows.Insert(index, show);
            this.RaisePropertyChanged(nameof(Shows));
            this.RaisePropertyChanged(nameof(ShowsWithOff));
        }

        public void Remove(int index)
        {
            var show = shows[index];
            shows.Remove(show);
            this.RaisePropertyChanged(nameof(Shows));
            this.RaisePropertyChanged(nameof(ShowsWithOff));
        }

        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            foreach (var si in shows)
            {
                // Each show gets its own "Show" element, which is what Load looks for.
                var showElem = saveFile.XmlDoc.CreateElement("Show");
                si.SaveXml(saveFile, showElem);
                parent.AppendChild(showElem);
            }
        }
    
        public void Load(XmlLoadFile loadFile, XmlNode parent)
        {
            // Clearing first makes a load replace the list rather than append to it, and resets
            // the selection to -1.
            Clear();

            foreach (XmlNode child in parent.ChildNodes)
                if (child.Name == "Show")
                {
                    var show = new ScenePreview();
                    // A show whose LoadXml reports failure is dropped, and child nodes with other
                    // names are ignored.
                    if (show.LoadXml(loadFile, child))
                        shows.Add(show);
                }
        }

        public void Preclear()
        {
        }

        public void Clear()
        {
            foreach (var si in shows)
                si.Reset();

            shows.Clear();
            selectedShowIndex = -1; 
            this.RaisePropertyChanged(nameof(Shows));
            this.RaisePropertyChanged(nameof(ShowsWithOff));
        }

        public void Copy(IModule elem)
        {
            // This local hides the field, which is why the field is reached through this.shows
            // below.
            var shows = elem as WEShows;

            Clear();

            selectedShowIndex = shows.selectedShowIndex;

            foreach (var si in shows.Shows)
            {
                var siCopy = si.Clone();
                this.shows.Add(siCopy);
            }
        }

        public string GenerateUniqueShowName(string showName)
        {
            showName = FenbeRa.FileUtils.FilePaths.RemoveLastWhiteSpaces(showName);
            // Trailing whitespace is trimmed first, so "A " and "A" collide, and then the counter
            // is bumped until no show has the name.
            while (ExistShowName(showName))
                showName = FenbeRa.FileUtils.FilePaths.IncrementCounterForName(showName);
            return showName;
        }

        public bool ExistShowName(string showName)
        {
            foreach (var si in shows)
                if (si.Name == showName)
                    return true;

            return false;
        }
    }
}
