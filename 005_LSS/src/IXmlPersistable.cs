/*
 * Saves itself into an XML element and loads from a node, reporting success.
 */
using FenbeRa.Xml;
using System.Xml;

public interface IXmlPersistable
{
	void Save(XmlSaveFile file, XmlElement element);

	bool Load(XmlLoadFile file, XmlNode node);
}
