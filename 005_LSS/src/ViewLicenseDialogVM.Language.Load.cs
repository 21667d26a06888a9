/*
 * Keeps the time an online activation request was last displayed, and writes or reads it as a
 * LastDisplayedRequest element in the OnlineActivation settings section. The timestamp is static,
 * so every instance saves and loads the same shared value.
 */
using System;
using System.Xml;
using FenbeRa.Xml;

internal sealed class OnlineActivationState : ActivationBase
{
    /// <summary>
    /// Starts ten years before the class is first used, so the last display reads as long past
    /// until a value is loaded or set.
    /// </summary>
    static DateTime lastDisplayedRequest = DateTime.Now.AddYears(-10);

    public string SectionName
    {
        get { return "OnlineActivation"; }
    }

    public static DateTime GetLastDisplayedRequest() { return lastDisplayedRequest; }
    public static void SetLastDisplayedRequest(DateTime LastDisplayedRequset)
    {
        lastDisplayedRequest = LastDisplayedRequset;
    }

    public void SaveRequestState(FenbeRa.Xml.XmlSaveFile SaveFile, XmlElement ToElement)
    {
        XmlDocument xmlDocument = (XmlDocument)SaveFile;
        XmlElement xmlElementToSaveInto = ToElement;

        XmlUtils.SaveDateTime(xmlDocument, xmlElementToSaveInto,
                "LastDisplayedRequest", GetLastDisplayedRequest());

    }

    public bool LoadRequestState(FenbeRa.Xml.XmlLoadFile LoadFile, XmlNode ElementToLoadFrom)
    {
        // Each child named LastDisplayedRequest overwrites the static field. If no child matches,
        // the earlier value stays and the method still reports success.
        foreach (XmlNode subElement in ElementToLoadFrom.ChildNodes)
        {
            XmlUtils.TryToLoadDateTime(subElement, "LastDisplayedRequest", ref lastDisplayedRequest);
        }

        return true;
    }

    public void Initialize()
    {
    }

    // The settings section under the names the plug-in loader (PluginLoader, settings.xml) calls.
    string ActivationBase.GetName() => SectionName;
    void ActivationBase.SaveXml(XmlSaveFile file, XmlElement element) => SaveRequestState(file, element);
    bool ActivationBase.LoadXml(XmlLoadFile file, XmlNode node) => LoadRequestState(file, node);
    void ActivationBase.ResetToDefaults() => Initialize();
}
