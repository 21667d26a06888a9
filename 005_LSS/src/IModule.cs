/*
 * Named module contract: initialise, close the software, save and load XML, Preclear and Clear,
 * and copy from another module.
 */
using System.Xml;
using FenbeRa.Xml;

public interface IModule
{
    string Name { get; }

    void Init();

    void CloseSoftware();

    void Save(XmlSaveFile file, XmlElement element);

    void Load(XmlLoadFile file, XmlNode node);

    void Preclear();

    void Clear();

    void Copy(IModule source);
}
