global using MusicSynchronizer = AudioSynchronizer;
using LSS.Data;
using LSS.GUI.Timelines;
using FenbeRa.Xml;
using System.Xml;
using System.IO;

/// <summary>
/// Performs synchronization audio mode
/// </summary>
public sealed partial class AudioSynchronizer : PluginBase
{
    public static int instanceCount;

    public int SyncOffset;

    // The loader (PluginUtils) creates a saved synchronizer without a host; SetHost hands it its show.
    public AudioSynchronizer() : this(null) { }

    public AudioSynchronizer(ScenePreview host) : base(host) { ResetState(); }


    public override string TypeName { get => "SynchronizerAudio"; }

    /// <summary>
    /// Set by SetEnabled; cleared by Activate, Deactivate and ResetState.
    /// </summary>
    private bool _uselength;
    public override bool IsEnabled()
    {
        return _uselength;
    }

    public override void SetEnabled(bool value)
    {
        if (_uselength == value)
            return;

        this._uselength = value;
    }

    private string _audiopath;
    private FileHeaderReader.FileHeader _file;
    private AudioLoadError _state;

    public AudioLoadError GetLoadStatus()
    {
        return _state;
    }

    public string GetAudioPath()
    {
        return _audiopath;
    }

    // Names the timeline views use for the load status and the audio path.
    public AudioLoadError GetStatus() => GetLoadStatus();
    public string GetFile() => GetFullAudioPath();
    public void SetFile(string value) => SetAudioPath(value);
    public string GetTitle() => GetAudioPath();
    public void SetSoundPath(string value) => SetAudioPath(value);
    // The video export hands the audio file to the encoder under this name, as the recorder does.
    public string GetQuality() => GetFullAudioPath();
    // The LSS2 show import sets each synchronizer's flag from the show's loop flag.
    public void AsyncStart(bool loop) => SetEnabled(loop);

    /// <summary>
    /// Get full audio file path, resolved against the workspace directory.
    /// </summary>
    public string GetFullAudioPath()
    {
        // An empty path means no file and is returned as is, not resolved to the workspace
        // directory.
        if(_audiopath == "")
            return "";
            
        return FenbeRa.SystemUtils.FileUtils.ToFullPath(_audiopath, ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);
    }

    /// <summary>
    /// sets new audio file path
    /// </summary>
    /// <param name="value">full path of new audio file</param>
    public void SetAudioPath(string value)
    {
        // The path is stored relative to the workspace where possible and normalised for the OS.
        // The equality check below compares this stored form.
        string path = FenbeRa.SystemUtils.FileUtils.ToRelativePathIfCan(value, ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);
        FenbeRa.SystemUtils.FileUtils.PreparePathOSDependingPath(ref path);

        if (this._audiopath == path)
            return;

        this._audiopath = path;
        // The state becomes Ready whatever the header read returns. Unlike Load, this method does
        // not check that result.
        this._state = AudioLoadError.Ready;

        string fileOnDrive = FenbeRa.SystemUtils.FileUtils.ToFullPath(path, ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);
        
        // read the file header
        FileHeaderReader.TryReadHeader(out this._file, fileOnDrive);
    }
    
    public override long GetVersion()
    {
        // Returns 0 when the divisor would be zero, e.g. for a default header.
        if((uint)_file.ThirdUInt16 * _file.FourthUInt32 == 0)
            return 0;

        // Header fields 441000, 2 and 2 give 441000*1000/4 = 110250000.
        return (long)(_file.SecondUInt32 * 1000ul) / (long)((ulong)_file.ThirdUInt16 * _file.FourthUInt32);
    }

    public override string GetDescription()
    {
        return "music";
    }

    public override void Activate()
    {
        _audiopath = "";
        _uselength = false;
        _state = AudioLoadError.Ready;
    }

    public override void Deactivate()
    {
        // _state and _file are kept; only the path and flag are cleared.
        _audiopath = "";
        _uselength = false;
    }

    public override TimelinePlayer CreatePlayer(ScenePreview show)
    {
        return new MusicPlayer() { Show = show };
    }

    public override PluginBase Duplicate()
    {
        AudioSynchronizer s = new AudioSynchronizer(host);
        s.CopyFrom(this);
        return s;
    }

    public override void CopyFrom(PluginBase syn)
    {
        AudioSynchronizer s = syn as AudioSynchronizer;
        this._uselength = s._uselength;
        this._audiopath = s._audiopath;
        this._file = s._file;
        this._state = s._state;
    }

    public override void ResetState()
    {
        this._uselength = false;
        this._audiopath = "";
        this._file = default;
        this._state = AudioLoadError.Ready;
    }

    /// <summary>
    /// Writes the path remapped through ChangedResources when the file moved during save.
    /// _audiopath itself is left unchanged.
    /// </summary>
    public override void Save(XmlSaveFile f, XmlElement e)
    {
        string filepath = this._audiopath;

        // in a save/save as situation, we might have moved files, we save changed ressources
        if (f.Context.ChangedResources.ContainsKey(filepath)) //includes possible file move when working with already loaded stuff
            filepath = f.Context.ChangedResources[filepath];

        XmlUtils.AppendElement(f.XmlDoc, e, "AudioPath", filepath);
    }

    public override bool Load(XmlLoadFile f, XmlNode e)
    {
        string audioRelativePath = "";
        string directory = ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath;
        
        int readCount = 0;
        // If several AudioPath elements are present, the last one wins.
        foreach (XmlNode node in e.ChildNodes)
        {
            if (XmlUtils.TryToLoadString(node, "AudioPath", ref audioRelativePath))
            {
                // changed literal path?
                if (f.Context.ChangedResources.ContainsKey(audioRelativePath)) //includes possible file move when working with already loaded stuff
                    audioRelativePath = f.Context.ChangedResources[audioRelativePath];

                readCount++;
            }
        }

        // Without an AudioPath element the fields stay untouched and loading fails.
        if (readCount < 1)
            return false;
        
        FenbeRa.SystemUtils.FileUtils.PreparePathOSDependingPath(ref audioRelativePath);
        
        _audiopath = audioRelativePath;
            
        string fileOnDrive = FenbeRa.SystemUtils.FileUtils.ToFullPath(audioRelativePath, ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);

        // A missing file or unreadable header clears the path and records why. _state is not
        // changed on success.
        if (!File.Exists(fileOnDrive))
        {
            this._audiopath = "";
            this._state = AudioLoadError.TriedToReadButFileMissing;
            return false;
        }

        if (!FileHeaderReader.TryReadHeader(out _file, fileOnDrive))
        {
            this._audiopath = "";
            this._state = AudioLoadError.TriedToReadButImportFailed;
            return false;
        }

        return true;
    }
}
