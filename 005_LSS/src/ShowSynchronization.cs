/*
 * Holds a show's clock, music and MIDI timecode synchronizers, created in that order, plus the
 * index of the selected one, and notifies bindings when the selection changes. Save writes the
 * index and then each synchronizer as a plugin element. Load reads them back and replaces list
 * entries by type name. CopyFrom and Clone move state between two instances by matching list
 * positions.
 */
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

public sealed class ShowSynchronization : ReactiveObject
{
    /// <summary>
    /// Position matters here, because CopyFrom pairs entries by index and the saved selection is an
    /// index into this list.
    /// </summary>
    private List<ActiveSynchronizer> synchronizers = new List<ActiveSynchronizer>();

    private int selectedSynchronizer;

    private Show show;

    public List<ActiveSynchronizer> Synchronizers
    {
        get
        {
            return synchronizers;
        }
        set
        {
            synchronizers = value;
        }
    }

    public int SelectedSynchronizerIndex
    {
        get
        {
            return selectedSynchronizer;
        }
        set
        {
            // Out-of-range values are ignored, leaving the old selection in place and raising no
            // notifications.
            if (Arrays.IsInArrayRange(value, synchronizers))
            {
                selectedSynchronizer = value;
                this.RaisePropertyChanged("SelectedSynchronizerIndex");
                this.RaisePropertyChanged("SelectedSynchronizer");
            }
        }
    }

    public ActiveSynchronizer SelectedSynchronizer
    {
        get
        {
            // Unlike GetSelectedSynchronizer, this indexes directly, so a bad index throws instead
            // of logging.
            return synchronizers[selectedSynchronizer];
        }
    }

    public ShowSynchronization(Show inShow)
    {
        show = inShow;
        synchronizers.Add(new ClockSynchronizer(inShow));
        synchronizers.Add(new MusicSynchronizer(inShow));
        synchronizers.Add(new MidiTimecodeSynchronizer(inShow));
    }

    public void StopAll()
    {
        foreach (ActiveSynchronizer synchronizer in synchronizers)
        {
            synchronizer.Clear();
        }
    }

    public void CopyFrom(ShowSynchronization appSynchronizers)
    {
        show = appSynchronizers.show;
        for (int i = 0; i < appSynchronizers.Synchronizers.Count; i++)
        {
            // Both lists come from the constructor with the same types in the same order, so entry
            // i takes the state of the source's entry i.
            ActiveSynchronizer cs = Synchronizers[i];
            ActiveSynchronizer appSynchronizer = appSynchronizers.Synchronizers[i];
            cs.CopyFrom(appSynchronizer);
        }
        selectedSynchronizer = appSynchronizers.selectedSynchronizer;
    }

    public ShowSynchronization Clone()
    {
        // Building through the constructor gives the copy its own synchronizer objects before
        // their state is copied in.
        ShowSynchronization appSynchronizers = new ShowSynchronization(show);
        appSynchronizers.CopyFrom(this);
        return appSynchronizers;
    }

    public ActiveSynchronizer FindSynchronizer(Type synchronizerType)
    {
        ActiveSynchronizer synchronizer = null;
        foreach (ActiveSynchronizer synchronizer2 in synchronizers)
        {
            // This is an exact type match, so an instance of a subclass is not found. The method
            // returns null if nothing matches.
            if (synchronizer2.GetType() == synchronizerType)
            {
                synchronizer = synchronizer2;
                break;
            }
        }
        return synchronizer;
    }

    public ActiveSynchronizer GetSelectedSynchronizer()
    {
        if (synchronizers == null)
        {
            EZLogger.Error("Assert: GetSelectedSynchronizer synchronizers == null");
            return null;
        }
        // Logs and returns null rather than throwing. For example, index 3 with three
        // synchronizers logs "Invalid synchronizer selected 3 of 3".
        if (!Arrays.IsInArrayRange(selectedSynchronizer, synchronizers))
        {
            int num = 0;
            if (synchronizers != null)
            {
                num = synchronizers.Count;
            }
            EZLogger.Error("Invalid synchronizer selected " + selectedSynchronizer + " of " + num);
            return null;
        }
        return synchronizers[selectedSynchronizer];
    }

    public void Save(XmlSaveFile saveFile, XmlElement parentElement)
    {
        XmlUtils.AppendElement(saveFile.XmlDoc, parentElement, "SelectedSynchronization", selectedSynchronizer.ToString());
        foreach (ActiveSynchronizer synchronizer in synchronizers)
        {
            PluginUtils.SavePlugin("Synchronization", synchronizer, saveFile, parentElement);
        }
    }

    public bool Load(XmlLoadFile loadFile, XmlNode parentNode)
    {
        XmlNode xmlNode = null;
        foreach (XmlNode childNode in parentNode.ChildNodes)
        {
            xmlNode = childNode;
            // A child that reads as the selection index, bounded to 0 through Count-1, is used
            // here. Any other child is tried as a synchronizer plugin.
            if (XmlUtils.TryToLoadInt(xmlNode, "SelectedSynchronization", 0, synchronizers.Count - 1, ref selectedSynchronizer))
            {
                continue;
            }
            IPlugin plugin;
            if (PluginUtils.TryToLoadPlugin("Synchronization", loadFile, xmlNode, typeof(ActiveSynchronizer), Assembly.GetAssembly(typeof(ActiveSynchronizer)), out plugin))
            {
                ActiveSynchronizer synchronizer = (ActiveSynchronizer)plugin;
                ActiveSynchronizer synchronizer2 = synchronizer;
                // The loaded object is bound to this show and then replaces the default entry with
                // the same TypeName. If no entry matches, it is discarded.
                synchronizer2.SetOwner(show);
                int i = 0;
                while (i < synchronizers.Count)
                {
                    if (synchronizers[i].TypeName == plugin.TypeName)
                    {
                        // Entries are replaced rather than updated, so references taken earlier
                        // from Synchronizers still point at the old objects.
                        synchronizers[i] = synchronizer2;
                    }
                    i++;
                }
            }
        }
        return true;
    }
}
