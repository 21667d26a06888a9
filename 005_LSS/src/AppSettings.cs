/*
 * Holds the application's settings and product identity strings in one object. ResetToDefaults
 * first assigns fixed values, then calls LoadAbout, which can override the title, icon and splash
 * paths, and the help settings, from an about.xml file. PixelsPerDip, VisibleLEDDistance,
 * SomeLECIsConnected and SoftwareStartTime are not set by the reset.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class AppSettings : ReactiveObject
{
    /// <summary>
    /// Kept as a field behind a read-only property because TryToLoadBool takes it by ref, and a
    /// property cannot be passed by ref.
    /// </summary>
    private bool enableHelp;
    private string helpFile;

    public string WorkspaceToLoad { get; set; }

    public int DisplayedMappingType { get; set; }

    public string SelectedMappingNetIP { get; set; }

    public long RunningCounter { get; set; } = 0;

    public string CompanyName { get; set; }
    public string CompanySettingsName { get; set; }
    public string ProductName { get; set; }
    public string ProductNameWithoutVersion { get; set; }
    public string ShortProductName { get; set; }
    public string HardwareDeviceName { get; private set; }
    public string HeaderIconFilePath { get; set; }
    public string AboutWindowIconFilePath { get; set; }
    public string SplashScreenFilePath { get; set; }
    public bool EnableHelp => enableHelp;
    public string HelpFile => helpFile;
    public string DevelopmentPeriod { get; set; }
    public string CompanyUrl { get; set; }
    public string CompanyAlternativeUrl { get; set; }
    public string ProductVersion { get; set; }
    public double PixelsPerDip { get; set; }
    public int VisibleLEDDistance { get; set; }

    /// <summary>
    /// Read from the executing assembly's metadata on every access, so it can differ from
    /// ProductVersion, which is a plain string set in ResetToDefaults.
    /// </summary>
    public string Version => Assembly.GetExecutingAssembly().GetName().Version!.ToString();

    public CultureInfo InitializedCultureInfo { get; set; } = null!;

    public void ResetToDefaults()
    {
        WorkspaceToLoad = "";
        DisplayedMappingType = 0;
        SelectedMappingNetIP = "";
        RunningCounter = 0;
        CompanyName = "Evtavik Ltd.";
        ProductName = "LED Strip Studio 4";
        ProductNameWithoutVersion = "LED Strip Studio";
        ShortProductName = "LSS 4";
        HardwareDeviceName = "LEC3";
        ProductVersion = "4.0.40";
        DevelopmentPeriod = "2023-2026";
        CompanyUrl = "www.product.example";
        CompanyAlternativeUrl = "www.company.example";
        CompanySettingsName = "LED Strip Studio";
        // Cleared with null!, so it stays unset until some caller assigns it, even though its type
        // is not nullable.
        InitializedCultureInfo = null!;
        // Runs after the defaults so that values from about.xml replace them, ProductName
        // included.
        LoadAbout();

        EZLogger.Info("AppPaths.Init");
    }

    public bool SomeLECIsConnected { get; set; }
    public long SoftwareStartTime { get; private set; } = 0;

    /// <summary>
    /// A relative path resolves against the process's current working directory. If the file is
    /// missing or Open returns false, the method returns and every default stays.
    /// </summary>
    private void LoadAbout()
    {
        XmlNode node = null!;

        var xml = new XmlLoadFile();
        if (!File.Exists("about.xml"))
            return;

        var r = xml.Open("about.xml", "About", new XmlLoadingContext());
        if (!r)
            return;

        // Each direct child of the root is tested against every name. If a name appears twice, the
        // later node wins.
        foreach (XmlNode root in xml.RootNode.ChildNodes)
        {
            node = root;
            if (node.Name == "Title")
                ProductName = node.InnerText;
            if (node.Name == "HeaderIconFile")
                HeaderIconFilePath = node.InnerText;

            if (node.Name == "AboutWindowIconFile")
                AboutWindowIconFilePath = node.InnerText;

            if (node.Name == "SplashScreen")
                SplashScreenFilePath = node.InnerText;

            XmlUtils.TryToLoadBool(node, "EnableHelp", ref enableHelp);
            if (node.Name == "HelpFile")
                helpFile = node.InnerText;
        }
    }
}
