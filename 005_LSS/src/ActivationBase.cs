/*
 * Contract for a named object that saves to and loads from XML and can reset to defaults; it is
 * aliased globally as IXmlNodeSerializable.
 */
global using IXmlNodeSerializable = ActivationBase;
using System.Xml;
using FenbeRa.Xml;

internal interface ActivationBase
{
    string GetName();

    void SaveXml(XmlSaveFile file, XmlElement element);

    bool LoadXml(XmlLoadFile file, XmlNode node);

    void ResetToDefaults();
}
