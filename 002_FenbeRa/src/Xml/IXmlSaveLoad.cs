using System.Xml;

namespace FenbeRa.Xml
{
    /// <summary>
    /// A type that saves and loads itself: XmlSaveObject calls Save with the element made for the
    /// field, and XmlLoadObject creates the type (public parameterless constructor) and calls Load
    /// with the field's node; false from Load fails the field.
    /// </summary>
    public interface IXmlSaveLoad
    {
        void Save(XmlSaveFile saveFile, XmlElement elm);
        bool Load(XmlLoadFile loadFile, XmlNode node);
    }

    /// <summary>
    /// XmlLoadObject.Load calls InitBeforeLoad before any field is read.
    /// </summary>
    public interface IXmlLoadObjectInitBefore
    {
        void InitBeforeLoad();
    }

    /// <summary>
    /// XmlLoadObject.Load calls InitAfterLoad after every field is read; its result is the result
    /// of the load.
    /// </summary>
    public interface IXmlLoadObjectInitAfter
    {
        bool InitAfterLoad();
    }
}
