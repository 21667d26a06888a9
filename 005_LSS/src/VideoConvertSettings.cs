/*
 * Keeps one process-wide maximum video width and height, 1280 by 720 at start, in static fields,
 * and saves them as MaxWidth and MaxHeight child elements and reads them back from XML. The
 * explicit ActivationBase members forward to the public methods, so every instance shares the same
 * two values.
 */
using System.Xml;
using FenbeRa.Xml;

public sealed class VideoConvertSettings : ActivationBase
{
    private static int mMaxWidth = 1280, mMaxHeight = 720;

    public static int GetMaxWidth()
    {
        return mMaxWidth;
    }

    public static void SetMaxWidth(int width)
    {
        mMaxWidth = width;
    }

    public static int GetMaxHeight()
    {
        return mMaxHeight;
    }

    public static void SetMaxHeight(int height)
    {
        mMaxHeight = height;
    }

    public string GetGuid()
    {
        return "VideoConvertSettings";
    }

    public void WriteSettings(XmlSaveFile xmlFile, XmlElement xmlParent)
    {
        XmlUtils.AppendElement((XmlDocument)xmlFile, xmlParent, "MaxWidth", mMaxWidth.ToString());
        XmlUtils.AppendElement((XmlDocument)xmlFile, xmlParent, "MaxHeight", mMaxHeight.ToString());
    }

    public bool ReadSettings(XmlLoadFile xmlFile, XmlNode xmlParent)
    {
        // Each child node goes to both TryToLoadInt calls with bounds 0 and int.MaxValue. Whatever
        // those calls find, ReadSettings returns true.
        foreach (XmlNode itemNode in xmlParent.ChildNodes)
        {
            XmlUtils.TryToLoadInt(itemNode, "MaxWidth", 0, int.MaxValue, ref mMaxWidth);
            XmlUtils.TryToLoadInt(itemNode, "MaxHeight", 0, int.MaxValue, ref mMaxHeight);
        }
        return true;
    }

    public void Initialize()
    {
    }

    // The settings section under the names the plug-in loader (PluginLoader, settings.xml) calls.
    string ActivationBase.GetName() => GetGuid();
    void ActivationBase.SaveXml(XmlSaveFile file, XmlElement element) => WriteSettings(file, element);
    bool ActivationBase.LoadXml(XmlLoadFile file, XmlNode node) => ReadSettings(file, node);
    void ActivationBase.ResetToDefaults() => Initialize();
}
