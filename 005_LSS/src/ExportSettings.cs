/*
 * Holds one SD-card export setup: a name, an output folder, three export flags, a list of device
 * slots and a fixed array of 255 file slots, each naming a scene and a show. Setters raise change
 * notifications for a property and for any values derived from it. CopyFrom and ClearAll write
 * fields directly and raise none. SaveXml and LoadXml round-trip the whole setup. After loading,
 * the device list is reconciled with the application's current network mapping. Content gives a
 * value that compares two setups by their options and slots.
 */
global using SdCard = ExportSettings;
using System.IO;
using System.Linq;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;

public sealed partial class ExportSettings : ReactiveUI.ReactiveObject
{
    #region Properties

    public string Name 
    { 
        get => _name; 
        set 
        {
            if (_name == value) 
                return;

            _name = value;
            this.RaisePropertyChanged("Name");
        } 
    }

    public string OutputDirPath 
    { 
        get => _outputDirPath; 
        set
        { 
            var path = value;

            // The comparison and the stored value both use the normalized form, so setting the
            // same folder written another way raises nothing.
            FileUtils.PreparePathOSDependingPath(ref path);

            // The workspace directory itself is kept as given; any other folder becomes relative
            // to the workspace when ToRelativePathIfCan can make it so.
            if (path != ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath)
                path = path.ToRelativePathIfCan(ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);

            if (_outputDirPath == path) 
                return;

            _outputDirPath = path;

            // The two emptiness flags are derived from this field, so they are notified along with
            // it.
            this.RaisePropertyChanged("OutputDirPath");
            this.RaisePropertyChanged("OutputDirPathIsEmpty");
            this.RaisePropertyChanged("OutputDirPathIsNotEmpty");
        }
    }

    public bool OutputDirPathIsEmpty => _outputDirPath == "";
    public bool OutputDirPathIsNotEmpty => _outputDirPath != "";

    /// <summary>
    /// Both flags rebuild FilledFiles on every read, walking all 255 slots each time.
    /// </summary>
    public bool IsEmpty => FilledFiles.Count == 0;
    public bool IsNotEmpty => FilledFiles.Count != 0;

    public bool UploadToDevice 
    { 
        get => _uploadToDevice; 
        set 
        { 
            if (_uploadToDevice == value) 
                return;

            _uploadToDevice = value;

            this.RaisePropertyChanged("UploadToDevice");
            this.RaisePropertyChanged("UploadToDeviceReadonly");
        }
    }

    /// <summary>
    /// Only a mirror of UploadToDevice; the setter notifies it together with the flag.
    /// </summary>
    public bool UploadToDeviceReadonly => _uploadToDevice;

    public bool ApplyColorMapOnExport
    {
        get => _applyColorMapOnExport;
        set
        {
            if (_applyColorMapOnExport == value)
                return;

            _applyColorMapOnExport = value;

            this.RaisePropertyChanged("ApplyColorMapOnExport");
            this.RaisePropertyChanged("ApplyColorMapOnExportReadonly");
        }
    }

    public bool ApplyColorMapOnExportReadonly => _applyColorMapOnExport;

    public bool ApplyLiveSettingsOnExport
    {
        get => _applyLiveSettingsOnExport;
        set
        {
            if (_applyLiveSettingsOnExport == value)
                return;

            _applyLiveSettingsOnExport = value;

            this.RaisePropertyChanged("ApplyLiveSettingsOnExport");
            this.RaisePropertyChanged("ApplyLiveSettingsOnExportReadonly");
        }
    }

    public bool ApplyLiveSettingsOnExportReadonly => _applyLiveSettingsOnExport;

    public SdCardFileEntry[] Files => _files;

    /// <summary>
    /// A slot counts as filled when its scene is set or its show index is not -1. The list is built
    /// fresh on each read, so changing it does not change the card.
    /// </summary>
    public AvaloniaList<SdCardFileEntry> FilledFiles
    {
        get
        {
            var ret = new AvaloniaList<SdCardFileEntry>();

            foreach (var file in _files)
            {
                if (file.SceneAddr != SceneKey.Unset || file.ShowIndex != -1)
                    ret.Add(file);
            }

            return ret;
        }
    }

    public AvaloniaList<DeviceSlot> Devices => _devices;

    #endregion

    #region Methods

    /// <summary>
    /// Copies only the scene and show into the existing slot object, so the slot keeps its
    /// ParentSDCard link; idx must be 0 to 254.
    /// </summary>
    public void SetFileSlot(int idx, SdCardFileEntry addr)
    {
        _files[idx].SceneAddr = addr.SceneAddr;
        _files[idx].ShowIndex = addr.ShowIndex;

        // Both emptiness flags depend on the slots, so they are notified with them.
        this.RaisePropertyChanged("Files");
        this.RaisePropertyChanged("FilledFiles");
        this.RaisePropertyChanged("IsEmpty");
        this.RaisePropertyChanged("IsNotEmpty");
    }

    /// <summary>
    /// Raises no notifications and leaves the three export flags unchanged.
    /// </summary>
    public void ClearAll()
    {
        _name = "";
        _outputDirPath = "";

        _devices.Clear();

        foreach(var file in _files)
            file.Clear();
    }

    public ExportSettings Duplicate()
    {
        var ret = new ExportSettings();

        ret.CopyFrom(this);

        return ret;
    }

    /// <summary>
    /// Device slots are added as Clone() results, and file slots are copied into the existing
    /// objects, so each slot keeps this card as its parent.
    /// </summary>
    public void CopyFrom(ExportSettings src)
    {
        ClearAll();

        _name = src._name;
        _outputDirPath = src._outputDirPath;
        _uploadToDevice = src._uploadToDevice;
        _applyColorMapOnExport = src._applyColorMapOnExport;
        _applyLiveSettingsOnExport = src._applyLiveSettingsOnExport;


        foreach (var device in src._devices)
            _devices.Add(device.Clone());

        // The bound matches the 255 slots that CreateFileKeepers makes on both cards.
        for(int i = 0; i < 255; i++)
        {
            var file = src.Files[i];
            
            _files[i].CopyFrom(file);
        }
    }

    public void SaveXml(XmlSaveFile file, XmlElement parent)
    {
        XmlUtils.AppendElement(file.XmlDoc, parent, "Name", _name);
        XmlUtils.AppendElement(file.XmlDoc, parent, "OutputDirPath", _outputDirPath);
        // Booleans are written with bool.ToString, as True or False.
        XmlUtils.AppendElement(file.XmlDoc, parent, "UploadToDevice", _uploadToDevice.ToString());
        XmlUtils.AppendElement(file.XmlDoc, parent, "ApplyColorMapOnExport", _applyColorMapOnExport.ToString());
        XmlUtils.AppendElement(file.XmlDoc, parent, "ApplyLiveSettingsOnExport", _applyLiveSettingsOnExport.ToString());

        var devicesNode = file.XmlDoc.CreateElement("Devices");

        foreach(var device in _devices)
        {
            var deviceNode = file.XmlDoc.CreateElement("Device");

            device.SaveState(file, deviceNode);

            devicesNode.AppendChild(deviceNode);
        }

        parent.AppendChild(devicesNode);

        var filesNode = file.XmlDoc.CreateElement("Files");

        // Every slot is written, empty ones included, so LoadXml can restore each by its position.
        foreach(var fileData in _files)
        {
            var fileNode = file.XmlDoc.CreateElement("File");

            fileData.WriteXml(file, fileNode);
            filesNode.AppendChild(fileNode);
        }

        parent.AppendChild(filesNode);
    }

    public bool LoadXml(XmlLoadFile file, XmlNode node)
    {
        // Flags missing from the XML keep their earlier values, because ClearAll does not reset
        // them.
        ClearAll();

        var childNodesCounter = 0;

        foreach(XmlNode childNode in node.ChildNodes)
        {
            if (XmlUtils.TryToLoadString(childNode, "Name", ref _name))
            {
                childNodesCounter++;
            }
            else if (XmlUtils.TryToLoadString(childNode, "OutputDirPath", ref _outputDirPath))
            {
                childNodesCounter++;
            }
            else if (XmlUtils.TryToLoadBool(childNode, "UploadToDevice", ref _uploadToDevice))
            {
                childNodesCounter++;
            }
            else if (XmlUtils.TryToLoadBool(childNode, "ApplyColorMapOnExport", ref _applyColorMapOnExport))
            {
                childNodesCounter++;
            }
            else if (XmlUtils.TryToLoadBool(childNode, "ApplyLiveSettingsOnExport", ref _applyLiveSettingsOnExport))
            {
                childNodesCounter++;
            }
            else if (childNode.Name == "Devices")
            {
                // A device whose LoadState returns false is skipped; loading goes on with the
                // rest.
                foreach(XmlNode deviceNode in childNode.ChildNodes)
                {
                    var device = new DeviceSlot();

                    if (device.LoadState(file, deviceNode))
                        _devices.Add(device);
                }
            }
            else if (childNode.Name == "Files")
            {
                int i = 0;

                // The i-th File child fills slot i, so the element may hold at most 255 children.
                // Slots beyond the last child stay cleared.
                foreach(XmlNode fileNode in childNode.ChildNodes)
                    _files[i++].ReadXml(file, fileNode);
                    
                childNodesCounter++;
            }
        }

        // Loaded devices may be replaced here if they no longer line up with the current mapping.
        SyncDevicesToMapping(ApplicationHost.GetInstance().Context.WEMapping);

        // The five scalar elements and Files each add one, and Devices adds none. Name,
        // OutputDirPath, UploadToDevice and Files give 4, which counts as a successful load.
        return (childNodesCounter >= 4);
    }

    /// <summary>
    /// Rebuilds the device list when its length differs from the mapping's count, or when any
    /// slot's DeviceIndex differs from its position. Otherwise it keeps the existing slots and
    /// their state. For example, slots with indices 0 and 2 against a mapping of three become fresh
    /// slots 0, 1 and 2.
    /// </summary>
    public void SyncDevicesToMapping(NetMappingManager mapping)
    {
        bool changed = false;

        // Together these two tests amount to the counts being unequal.
        if ((_devices.Count < mapping.NetMappings.Count) ||
            (mapping.NetMappings.Count < _devices.Count))
            changed = true;

        if (!changed)
        {
            for(int i = 0; i < _devices.Count; i++)
            {
                var device = _devices[i];

                if (device.DeviceIndex != i)
                {
                    changed = true;
                    break;
                }
            }
        }

        if (changed)
        {
            _devices.Clear();

            for(int i = 0; i < mapping.NetMappings.Count; i++)
                _devices.Add(new DeviceSlot(i, true));
        }
    }

    #endregion

    #region Private data memebers

    private string _name = "";
    private string _outputDirPath = "";
    private bool _uploadToDevice = false;
    private bool _applyColorMapOnExport = false;
    private bool _applyLiveSettingsOnExport = false;
    private AvaloniaList<DeviceSlot> _devices = new AvaloniaList<DeviceSlot>();

    /// <summary>
    /// Field initializers run before the constructor body, so the slots exist when the constructor
    /// sets their parent.
    /// </summary>
    private SdCardFileEntry[] _files = CreateFileKeepers();

    /// <summary>
    /// The card's 255 file slots (CopyFrom copies that many; a slot's number is sent as a byte).
    /// </summary>
    private static SdCardFileEntry[] CreateFileKeepers()
    {
        var files = new SdCardFileEntry[255];
        for (int i = 0; i < files.Length; i++)
            files[i] = new SdCardFileEntry();
        return files;
    }

    /// <summary>
    /// Chains to the parameterless constructor so the slots get their parent card before the name
    /// is set.
    /// </summary>
    public ExportSettings(string name) : this()
    {
        _name = name;
    }

    // Each slot finds its index through its parent card (SdCardFileEntry.Index).
    public ExportSettings()
    {
        foreach (var file in _files)
            file.ParentSDCard = this;
    }

    #endregion

    // Names the SdCard callers use (joined from src/SdCard.cs).
    public void SetFile( int index, SdCardFile file ) => SetFileSlot(index, file);
    /// <summary>
    /// Same as Duplicate: a new card filled by CopyFrom.
    /// </summary>
    public SdCard Clone() => Duplicate();

    /// <summary>
    /// What the card holds, to compare with a copy: its export options and, slot by slot, the
    /// scene and show each file plays.
    /// </summary>
    public SdCardContent Content => new SdCardContent(
        new SdCardMetadata(_outputDirPath, _uploadToDevice, _applyColorMapOnExport, _applyLiveSettingsOnExport),
        _files.Select(file => (file.SceneAddr, file.ShowIndex)).ToArray());
    /// <summary>
    /// Forwards to SyncDevicesToMapping with the given mapping.
    /// </summary>
    public void SyncDevices( MappingContext mapping ) => SyncDevicesToMapping(mapping);
}

/// <summary>
/// A card's export options; an empty output folder is one not set yet.
/// </summary>
public sealed record SdCardMetadata(string OutputDirPath, bool UploadToDevice, bool ApplyColorMapOnExport, bool ApplyLiveSettingsOnExport)
{
    /// <summary>
    /// These options with what they leave unset (the output folder) taken from the other's.
    /// </summary>
    public SdCardMetadata FillOnly(SdCardMetadata other) => OutputDirPath == "" ? this with { OutputDirPath = other.OutputDirPath } : this;
}

/// <summary>
/// A card's options and the scene and show of each of its file slots.
/// </summary>
public sealed record SdCardContent(SdCardMetadata Metadata, (SceneKey Scene, int Show)[] Slots)
{
    /// <summary>
    /// The slot array is compared item by item with SequenceEqual instead of by reference, so two
    /// separately built contents with the same slots are equal.
    /// </summary>
    public bool Equals(SdCardContent? other) => other != null && Metadata == other.Metadata && Slots.SequenceEqual(other.Slots);

    /// <summary>
    /// Hashes the metadata only, which stays consistent with Equals because equal contents always
    /// have equal metadata.
    /// </summary>
    public override int GetHashCode() => Metadata.GetHashCode();
}
