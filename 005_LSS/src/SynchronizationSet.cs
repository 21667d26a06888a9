/*
 * Holds the clock, audio and MTC synchronizer plugins for one ScenePreview, plus the index of the
 * active one. Save writes the index and then each plugin. Load reads the index and swaps in loaded
 * plugins by matching TypeName. Clone builds a new set for the same preview and copies state into
 * it plugin by plugin.
 */
global using ShowSynchronization = SynchronizationSet;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using System.Collections.Generic;
using System.Xml;

public sealed class SynchronizationSet : ReactiveObject
{
    /// <summary>
    /// Position in _synchronizers of the active plugin. The setter keeps it in range, but CopyFrom
    /// and LoadSynchronizers write the field directly.
    /// </summary>
    int _selectedSynchronizerIndex;

    ScenePreview _preview;

    List<PluginBase> _synchronizers = new();

    public SynchronizationSet(ScenePreview preview)
    {
        _preview = preview;
        _synchronizers.Add(new ClockSynchronizer(preview));
        _synchronizers.Add(new AudioSynchronizer(preview));
        _synchronizers.Add(new MtcSynchronizer(preview));
    }

    public List<PluginBase> Synchronizers
    {
        get { return _synchronizers; }
        set { _synchronizers = value; }
    }

    public int SelectedSynchronizerIndex
    {
        get { return _selectedSynchronizerIndex; }
        set
        {
            // Out-of-range values are dropped silently with no notification, so setting 3 on the
            // three built-in synchronizers leaves the selection unchanged.
            if (!Arrays.IsInArrayRange(value, _synchronizers))
                return;
            _selectedSynchronizerIndex = value;
            this.RaisePropertyChanged("SelectedSynchronizerIndex");
            this.RaisePropertyChanged("SelectedSynchronizer");
        }
    }

    public PluginBase SelectedSynchronizer
    {
        // Indexes the list directly, unlike GetSelectedSynchronizer, which logs and returns null
        // for a bad index.
        get { return _synchronizers[_selectedSynchronizerIndex]; }
    }

    public void StopAll()
    {
        foreach (PluginBase go in _synchronizers)
        {
            go.ResetState();
        }
    }

    public void CopyFrom(SynchronizationSet p)
    {
        _preview = p._preview;
        // Pairs plugins by position and loops over p's count, so this set must hold at least as
        // many entries in the same order; two sets from the constructor always match.
        for (int i = 0; i < p.Synchronizers.Count; i++)
        {
            PluginBase lhs = Synchronizers[i];
            PluginBase rhs = p.Synchronizers[i];
            lhs.CopyFrom(rhs);
        }
        _selectedSynchronizerIndex = p._selectedSynchronizerIndex;
    }
    
    public SynchronizationSet Clone()
    {
        // The constructor creates fresh plugins for the same preview, and CopyFrom then overwrites
        // them with this set's state.
        SynchronizationSet g = new SynchronizationSet(_preview);
        g.CopyFrom(this);
        return g;
    }

    public PluginBase FindByType(System.Type type)
    {
        // Matches the exact runtime type and returns the first hit, or null when no plugin has
        // that type.
        PluginBase sync = null;
        foreach (PluginBase d in _synchronizers)
        {
            if (d.GetType() != type)
                continue;
            sync = d;
            break;
        }
        return sync;
    }

    // The names the player-source action and the workspace importer find a synchronizer by type by.
    public PluginBase egj(System.Type type) => FindByType(type);

    public PluginBase GetSynchronizer(System.Type type) => FindByType(type);

    public PluginBase GetSelectedSynchronizer()
    {
        if (_synchronizers == null)
        {
            EZLogger.Error("Assert: GetSelectedSynchronizer synchronizers == null");
            return null;
        }
        if (!Arrays.IsInArrayRange(_selectedSynchronizerIndex, _synchronizers))
        {
            int count = 0;
            if (_synchronizers != null)
                count = _synchronizers.Count;
            EZLogger.Error("Invalid synchronizer selected " + _selectedSynchronizerIndex + " of " + count);
            return null;
        }
        return _synchronizers[_selectedSynchronizerIndex];
    }

    // The name MainViewModel takes the preview's synchronizer plugin by.
    public PluginBase GetPlugin() => GetSelectedSynchronizer();

    public void SaveSynchronizers(XmlSaveFile xSave, XmlElement objNode)
    {
        // The selection is written before the plugins, followed by one Synchronization element per
        // plugin in list order.
        XmlUtils.AppendElement(xSave, objNode, "SelectedSynchronization", _selectedSynchronizerIndex.ToString());

        foreach (PluginBase go in _synchronizers)
        {
            PluginUtils.SavePlugin("Synchronization", go, xSave, objNode);
        }
    }

    public bool LoadSynchronizers(XmlLoadFile xLoad, XmlNode objNode)
    {
        foreach (XmlNode settingNode in objNode.ChildNodes)
        {
            // Bounds are passed as 0 and Count-1, which is 0 to 2 with the three built-in
            // synchronizers; a node read as the selection goes no further.
            if (XmlUtils.TryToLoadInt(settingNode, "SelectedSynchronization", 0, _synchronizers.Count - 1,
                    ref _selectedSynchronizerIndex))
            {
                continue;
            }

            if (!PluginUtils.TryToLoadPlugin("Synchronization", xLoad,
                    settingNode, typeof(PluginBase),
                    System.Reflection.Assembly.GetAssembly(typeof(PluginBase)), out IPlugin plugin))
                continue;

            var loadedSync = (PluginBase)plugin;
            // A loaded plugin gets this set's preview as host and replaces every entry with the
            // same TypeName; a plugin whose type name matches none is dropped.
            loadedSync.SetHost(_preview);

            for (int i = 0; i < _synchronizers.Count; i++)
            {
                if (_synchronizers[i].TypeName == plugin.TypeName)
                    _synchronizers[i] = loadedSync;
            }
        }

        // Returns true whatever the child nodes held.
        return true;
    }

    // Names the ShowSynchronization callers use (joined from src/ShowSynchronization.cs).
    public void Save(XmlSaveFile saveFile, XmlElement parentElement) => SaveSynchronizers(saveFile, parentElement);
    public bool Load(XmlLoadFile loadFile, XmlNode parentNode) => LoadSynchronizers(loadFile, parentNode);
    public PluginBase GetElement() => GetSelectedSynchronizer();
}
