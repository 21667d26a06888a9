/*
 * Holds application-wide identity and display settings, such as product names, version strings,
 * icon, splash and help paths, and runtime values like the selected mapping IP, a counter, pixels
 * per DIP and connection state, in one ReactiveObject that code can also reach under the alias
 * AppSettings. InitializeDefaults, or ResetToDefaults, first fills hard-coded values and then
 * calls LoadAboutFile, so entries in about.xml override or add to them. Most properties are plain
 * get/set pairs over private fields. EnableHelp and HelpFile are read-only and get their values
 * only from about.xml.
 */
global using AppSettings = AppPaths2;
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using ReactiveUI;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

public sealed class AppPaths2 : ReactiveObject
{
    /// <summary>
    /// Backing fields for the properties below; each setter assigns its field and does nothing
    /// else.
    /// </summary>
    string _WorkspaceToLoad;
    string _SelectedMappingNetIP;
    long _RunningCounter;
    string _CompanyName;
    string _CompanySettingsName;
    string _ProductName;
    string _ProductNameWithoutVersion;
    string _ShortProductName;
    string _HardwareDeviceName;
    string _HeaderIconFilePath;
    string _AboutWindowIconFilePath;
    string _SplashScreenFilePath;
    string _DevelopmentPeriod;
    string _CompanyUrl;
    string _CompanyAlternativeUrl;
    string _ProductVersion;
    double _PixelsPerDip;
    int _VisibleLEDDistance;
    CultureInfo _InitializedCultureInfo;
    bool _SomeLECIsConnected;
    long _SoftwareStartTime;
    bool _EnableHelp;
    string _HelpFile;

    public string WorkspaceToLoad
    {
        get
        {
            return _WorkspaceToLoad;
        }
        set
        {
            _WorkspaceToLoad = value;
        }
    }
    /// <summary>
    /// Starts at 0, and InitializeDefaults sets it back to 0.
    /// </summary>
    int _DisplayedMappingType = 0;
    public int DisplayedMappingType 
    {
        get
        { 
            return _DisplayedMappingType; 
        }
        set
        {
            _DisplayedMappingType = value;
        }
    }
    public string SelectedMappingNetIP
    {
        get
        {
            return _SelectedMappingNetIP;
        }
        set
        {
            _SelectedMappingNetIP = value;
        }
    }
    public long RunningCounter
    {
        get
        {
            return _RunningCounter;
        }
        set
        {
            _RunningCounter = value;
        }
    }
    public string CompanyName
    {
        get
        {
            return _CompanyName;
        }
        set
        {
            _CompanyName = value;
        }
    }
    public string CompanySettingsName
    {
        get
        {
            return _CompanySettingsName;
        }
        set
        {
            _CompanySettingsName = value;
        }
    }
    public string ProductName
    {
        get
        {
            return _ProductName;
        }
        set
        {
            _ProductName = value;
        }
    }
    public string ProductNameWithoutVersion
    {
        get
        {
            return _ProductNameWithoutVersion;
        }
        set
        {
            _ProductNameWithoutVersion = value;
        }
    }
    public string ShortProductName
    {
        get
        {
            return _ShortProductName;
        }
        set
        {
            _ShortProductName = value;
        }
    }
    public string HardwareDeviceName
    {
        get
        {
            return _HardwareDeviceName;
        }
        // Only this class can set it, and InitializeDefaults is where it gets its value.
        private set
        {
            _HardwareDeviceName = value;
        }
    }
    public string HeaderIconFilePath
    {
        get
        {
            return _HeaderIconFilePath;
        }
        set
        {
            _HeaderIconFilePath = value;
        }
    }
    public string AboutWindowIconFilePath
    {
        get
        {
            return _AboutWindowIconFilePath;
        }
        set
        {
            _AboutWindowIconFilePath = value;
        }
    }
    public string SplashScreenFilePath
    {
        get
        {
            return _SplashScreenFilePath;
        }
        set
        {
            _SplashScreenFilePath = value;
        }
    }
    /// <summary>
    /// Read-only: LoadAboutFile sets its field through a ref argument, so it stays false until
    /// about.xml supplies a value.
    /// </summary>
    public bool EnableHelp
    {
        get
        {
            return _EnableHelp;
        }
    }
    /// <summary>
    /// Null unless about.xml has a HelpFile element, and InitializeDefaults does not reset it.
    /// </summary>
    public string HelpFile
    {
        get
        {
            return _HelpFile;
        }
    }
    public string DevelopmentPeriod
    {
        get
        {
            return _DevelopmentPeriod;
        }
        set
        {
            _DevelopmentPeriod = value;
        }
    }
    public string CompanyUrl
    {
        get
        {
            return _CompanyUrl;
        }
        set
        {
            _CompanyUrl = value;
        }
    }
    public string CompanyAlternativeUrl
    {
        get
        {
            return _CompanyAlternativeUrl;
        }
        set
        {
            _CompanyAlternativeUrl = value;
        }
    }
    public string ProductVersion
    {
        get
        {
            return _ProductVersion;
        }
        set
        {
            _ProductVersion = value;
        }
    }
    public double PixelsPerDip
    {
        get
        {
            return _PixelsPerDip;
        }
        set
        {
            _PixelsPerDip = value;
        }
    }
    public int VisibleLEDDistance
    {
        get
        {
            return _VisibleLEDDistance;
        }
        set
        {
            _VisibleLEDDistance = value;
        }
    }

    /// <summary>
    /// Read from the executing assembly's metadata on every get. It is separate from
    /// ProductVersion, which is a fixed string set in InitializeDefaults.
    /// </summary>
    public string Version
    {
        get
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }

    public CultureInfo InitializedCultureInfo
    {
        get
        {
            return _InitializedCultureInfo;
        }
        set
        {
            _InitializedCultureInfo = value;
        }
    }

    /// <summary>
    /// Sets identity strings and mapping state to fixed values and then lets about.xml override
    /// them. LoadAboutFile runs last, so its Title replaces the ProductName set here. The header,
    /// about-window and splash paths and the help values are not reset here, so they keep earlier
    /// values (null on the first call) when about.xml lacks them.
    /// </summary>
    public void InitializeDefaults()
    {
        // Writes the field directly; the setter would store the same value.
        _WorkspaceToLoad = "";

        DisplayedMappingType = 0;

        SelectedMappingNetIP = "";

        RunningCounter = 0;

        CompanyName = "Evtavik Ltd.";
        ProductName = "LED Strip Studio 4";
        ProductNameWithoutVersion = "LED Strip Studio";
        ShortProductName = "LSS 4";

        HardwareDeviceName = "LEC3";

        ProductVersion = "4.0.43";

        DevelopmentPeriod = "2023-2026";
        CompanyUrl = "www.product-home.example";
        CompanyAlternativeUrl = "www.evtavik.example";

        CompanySettingsName = "LED Strip Studio";

        InitializedCultureInfo = null;

        LoadAboutFile();

        EZLogger.Info("AppPaths.Init");
    }

    public bool SomeLECIsConnected
    {
        get
        {
            return _SomeLECIsConnected;
        }
        set
        {
            _SomeLECIsConnected = value;
        }
    }

    public long SoftwareStartTime
    {
        get
        {
            return _SoftwareStartTime;
        }
        private set
        {
            _SoftwareStartTime = value;
        }
    }

    /// <summary>
    /// Reads optional overrides from about.xml, a relative path resolved against the process's
    /// current directory. If the file is missing or Open fails, every property stays as it was.
    /// </summary>
    void LoadAboutFile()
    {
        if (!File.Exists("about.xml"))
            return;

        XmlLoadFile o = new XmlLoadFile();

        if (!o.Open("about.xml", "About", new XmlLoadingContext()))
            return;


        XmlNode settings = null;
        // Each direct child of the root is matched by element name. If a name repeats, the later
        // element's text wins.
        foreach (XmlNode xe in o.RootNode.ChildNodes)
        {
            settings = xe;

            if (settings.Name == "Title")
                ProductName = settings.InnerText;
            if (settings.Name == "HeaderIconFile")
                HeaderIconFilePath = settings.InnerText;
            if (settings.Name == "AboutWindowIconFile")
                AboutWindowIconFilePath = settings.InnerText;
            if (settings.Name == "SplashScreen")
                SplashScreenFilePath = settings.InnerText;
            // Called for every child with the field passed by ref, because EnableHelp has no
            // setter to assign through.
            XmlUtils.TryToLoadBool(settings, "EnableHelp", ref _EnableHelp);
            // Assigned to the field because HelpFile is get-only.
            if (settings.Name == "HelpFile")
                _HelpFile = settings.InnerText;
        }
    }

    // Names the AppSettings callers use (joined from src/AppSettings.cs).
    public void ResetToDefaults() => InitializeDefaults();
}
