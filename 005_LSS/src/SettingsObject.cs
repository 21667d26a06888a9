global using DMXSPISettings = SettingsObject;
using FenbeRa.LEDNET3;
using FenbeRa.Xml;
using ReactiveUI;
using System.Xml;

/// <summary>
/// The workspace's SPI/DMX player settings (the singleton "LSSSPISettings" of WESingletons): the
/// player mode, the strip type and colour mapping of its output, the DMX address and pixels, the
/// file it plays and how. The SPI settings window edits it, the workspace saves it with its other
/// singletons, and the .ls2 importer reads the same values under the same names.
/// </summary>
public sealed class SettingsObject : ReactiveObject, IMappingPlugin
{
    /// <summary>
    /// Saved as its int, in the order of the settings window's choices ("SD Card", "Pixel").
    /// </summary>
    public enum SpiMode
    {
        SDCard,
        Pixel
    }

    // The ranges the window's number boxes and the importer take. A DMX address is one of the 512
    // channels of a universe; where nothing else fixes a range, it is that of the UInt16 the
    // values are stored as.
    public static ushort GetDmxAddressMin() => 1;
    public static ushort GetDmxAddressMax() => 512;
    public static ushort GetFileToPlayMin() => 0;
    public static ushort GetFileToPlayMax() => ushort.MaxValue;
    public static ushort GetBrightnessMin() => 0;
    public static ushort GetBrightnessMax() => ushort.MaxValue;
    public static ushort GetSpeedMin() => 0;
    public static ushort GetSpeedMax() => ushort.MaxValue;
    public static ushort GetForceLedCountMin() => 0;
    public static ushort GetForceLedCountMax() => ushort.MaxValue;
    public static ushort GetDmxPixelsMin() => 0;
    public static ushort GetDmxPixelsMax() => ushort.MaxValue;
    public static ushort GetLedsPerPixelMin() => 0;
    public static ushort GetLedsPerPixelMax() => ushort.MaxValue;
    public static ushort GetSwitchDelayDurationMin() => 0;
    public static ushort GetSwitchDelayDurationMax() => ushort.MaxValue;
    public static ushort GetDmxStepSizeMin() => 0;
    public static ushort GetDmxStepSizeMax() => ushort.MaxValue;

    [XmlSoltetixSerialized(SaveName = "ColorMapping")]
    private ChannelMapping _colorMapping = ChannelMapping.CreateDefault();
    [XmlSoltetixSerialized(SaveName = "Mode")]
    private SpiMode _mode = SpiMode.SDCard;
    [XmlSoltetixSerialized(SaveName = "StripType")]
    private StripType.AvTypes _stripType = FenbeRa.LEDNET3.StripType.AvTypes.Undefined;
    [XmlSoltetixSerialized(SaveName = "DMXAdd")]
    private ushort _dmxAddr = GetDmxAddressMin();
    [XmlSoltetixSerialized(SaveName = "FileToPlay")]
    private ushort _fileToPlay;
    [XmlSoltetixSerialized(SaveName = "Brightness")]
    private ushort _brightness;
    [XmlSoltetixSerialized(SaveName = "Speed")]
    private ushort _speed;
    [XmlSoltetixSerialized(SaveName = "ForceLEDCount")]
    private ushort _forceLedCount;
    [XmlSoltetixSerialized(SaveName = "DMXPixels")]
    private ushort _dmxPixels;
    [XmlSoltetixSerialized(SaveName = "LEDsPerPixel")]
    private ushort _ledsPerPixel;
    [XmlSoltetixSerialized(SaveName = "Repeat")]
    private bool _repeat;
    [XmlSoltetixSerialized(SaveName = "PlayDMXFile")]
    private bool _playDmxFile;
    [XmlSoltetixSerialized(SaveName = "DMXAnimationSwitchDelay")]
    private bool _dmxAnimationSwitchDelay;
    [XmlSoltetixSerialized(SaveName = "SwitchDelayDuration")]
    private ushort _switchDelayDuration;
    [XmlSoltetixSerialized(SaveName = "DMXSynchronization")]
    private bool _dmxSynchronization;
    [XmlSoltetixSerialized(SaveName = "DMXStepSize")]
    private ushort _dmxStepSize;
    [XmlSoltetixSerialized(SaveName = "HoldAfterDmxLost")]
    private bool _holdAfterDmxLost;
    [XmlSoltetixSerialized(SaveName = "LastUsedExportPath")]
    private string _lastUsedExportPath = "";

    public string TypeName => "LSSSPISettings";

    public ChannelMapping ColorMapping { get => _colorMapping; set => this.RaiseAndSetIfChanged(ref _colorMapping, value); }
    public SpiMode Mode { get => _mode; set => this.RaiseAndSetIfChanged(ref _mode, value); }

    public StripType.AvTypes StripType
    {
        get => _stripType;
        set
        {
            this.RaiseAndSetIfChanged(ref _stripType, value);
            this.RaisePropertyChanged(nameof(LEDNET3StripType));
        }
    }

    /// <summary>
    /// The strip type as the entry of the strip type list the window offers.
    /// </summary>
    public StripType LEDNET3StripType { get => FenbeRa.LEDNET3.StripType.GetStrip(_stripType); set => StripType = value.Type; }

    public ushort DmxAddr { get => _dmxAddr; set => this.RaiseAndSetIfChanged(ref _dmxAddr, value); }
    public ushort FileToPlay { get => _fileToPlay; set => this.RaiseAndSetIfChanged(ref _fileToPlay, value); }
    public ushort Brightness { get => _brightness; set => this.RaiseAndSetIfChanged(ref _brightness, value); }
    public ushort Speed { get => _speed; set => this.RaiseAndSetIfChanged(ref _speed, value); }
    public ushort ForceLEDCount { get => _forceLedCount; set => this.RaiseAndSetIfChanged(ref _forceLedCount, value); }
    public ushort DmxPixels { get => _dmxPixels; set => this.RaiseAndSetIfChanged(ref _dmxPixels, value); }
    public ushort LedsPerPixel { get => _ledsPerPixel; set => this.RaiseAndSetIfChanged(ref _ledsPerPixel, value); }
    public bool Repeat { get => _repeat; set => this.RaiseAndSetIfChanged(ref _repeat, value); }
    public bool PlayDMXFile { get => _playDmxFile; set => this.RaiseAndSetIfChanged(ref _playDmxFile, value); }
    public bool DMXAnimationSwitchDelay { get => _dmxAnimationSwitchDelay; set => this.RaiseAndSetIfChanged(ref _dmxAnimationSwitchDelay, value); }
    public ushort SwitchDelayDuration { get => _switchDelayDuration; set => this.RaiseAndSetIfChanged(ref _switchDelayDuration, value); }
    public bool DMXSynchronization { get => _dmxSynchronization; set => this.RaiseAndSetIfChanged(ref _dmxSynchronization, value); }
    public ushort DMXStepSize { get => _dmxStepSize; set => this.RaiseAndSetIfChanged(ref _dmxStepSize, value); }
    public bool HoldAfterDmxLost { get => _holdAfterDmxLost; set => this.RaiseAndSetIfChanged(ref _holdAfterDmxLost, value); }
    public string LastUsedExportPath { get => _lastUsedExportPath; set => this.RaiseAndSetIfChanged(ref _lastUsedExportPath, value); }

    // The ranges under the names the window binds.
    public ushort DMXAddrMin => GetDmxAddressMin();
    public ushort DMXAddrMax => GetDmxAddressMax();
    public ushort FileToPlayMin => GetFileToPlayMin();
    public ushort FileToPlayMax => GetFileToPlayMax();
    public ushort BrightnessMin => GetBrightnessMin();
    public ushort BrightnessMax => GetBrightnessMax();
    public ushort SpeedMin => GetSpeedMin();
    public ushort SpeedMax => GetSpeedMax();
    public ushort ForceLEDCountMin => GetForceLedCountMin();
    public ushort ForceLEDCountMax => GetForceLedCountMax();
    public ushort DMXPixelsMin => GetDmxPixelsMin();
    public ushort DMXPixelsMax => GetDmxPixelsMax();
    public ushort LEDsPerPixelMin => GetLedsPerPixelMin();
    public ushort LEDsPerPixelMax => GetLedsPerPixelMax();
    public ushort DMXAnimSwitchDelayDurationMin => GetSwitchDelayDurationMin();
    public ushort DMXAnimSwitchDelayDurationMax => GetSwitchDelayDurationMax();
    public ushort DMXStepSizeMin => GetDmxStepSizeMin();
    public ushort DMXStepSizeMax => GetDmxStepSizeMax();

    public void Configure()
    {
    }

    public void Activate()
    {
    }

    /// <summary>
    /// A cleared workspace (SingletonRegistry.Clear) starts from the defaults.
    /// </summary>
    public void Deactivate()
    {
        CopyFrom(new SettingsObject());
    }

    public IMappingPlugin CreateCopy()
    {
        var copy = new SettingsObject();
        copy.CopyFrom(this);
        return copy;
    }

    public void CopyFrom(SettingsObject other)
    {
        ColorMapping = other._colorMapping.Duplicate();
        Mode = other._mode;
        StripType = other._stripType;
        DmxAddr = other._dmxAddr;
        FileToPlay = other._fileToPlay;
        Brightness = other._brightness;
        Speed = other._speed;
        ForceLEDCount = other._forceLedCount;
        DmxPixels = other._dmxPixels;
        LedsPerPixel = other._ledsPerPixel;
        Repeat = other._repeat;
        PlayDMXFile = other._playDmxFile;
        DMXAnimationSwitchDelay = other._dmxAnimationSwitchDelay;
        SwitchDelayDuration = other._switchDelayDuration;
        DMXSynchronization = other._dmxSynchronization;
        DMXStepSize = other._dmxStepSize;
        HoldAfterDmxLost = other._holdAfterDmxLost;
        LastUsedExportPath = other._lastUsedExportPath;
    }

    public void Save(XmlSaveFile saveFile, XmlElement parent) => XmlSaveObject.Save(this, saveFile, parent);

    public bool Load(XmlLoadFile loadFile, XmlNode parent) => XmlLoadObject.Load(this, loadFile, parent);
}
