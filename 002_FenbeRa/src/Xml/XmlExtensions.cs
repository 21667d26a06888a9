using System;
using System.Drawing;
using System.Xml;

namespace FenbeRa.Xml
{
    /// <summary>
    /// The XmlUtils helpers in the call form the program uses: on the document, the save file or
    /// the node itself. Each forwards to the XmlUtils method of the same name.
    /// </summary>
    public static class XmlExtensions
    {
        public static void AppendAttribute(this XmlDocument doc, XmlElement elem, string attName, string attValue)
            => XmlUtils.AppendAttribute(doc, elem, attName, attValue);

        public static XmlElement AppendElement(this XmlDocument doc, XmlNode parent, string elemName, string elemValue)
            => XmlUtils.AppendElement(doc, parent, elemName, elemValue);

        public static void StoreRelativePathIfPossible(this XmlSaveFile saveFile, XmlElement parent, string elemName, string pathToStore, string relativeTo)
            => XmlUtils.StoreRelativePathIfPossible(saveFile.XmlDoc, parent, elemName, pathToStore, relativeTo);

        public static XmlElement AppendElement(this XmlSaveFile saveFile, XmlNode parent, string elemName, string elemValue)
            => XmlUtils.AppendElement(saveFile.XmlDoc, parent, elemName, elemValue);

        public static bool GetNodeAttribute(this XmlNode node, string attName, out string attValue)
            => XmlUtils.GetNodeAttribute(node, attName, out attValue);

        public static bool TryToLoadBool(this XmlNode node, string nodeName, ref bool value)
            => XmlUtils.TryToLoadBool(node, nodeName, ref value);

        public static bool TryToLoadString(this XmlNode node, string nodeName, ref string value)
            => XmlUtils.TryToLoadString(node, nodeName, ref value);

        public static bool TryToLoadInt(this XmlNode node, string nodeName, int min, int max, ref int value)
            => XmlUtils.TryToLoadInt(node, nodeName, min, max, ref value);

        public static bool TryToLoadRect(this XmlNode node, string nodeName, ref RectangleF rect)
            => XmlUtils.TryToLoadRect(node, nodeName, ref rect);

        public static bool TryToLoadRect(this XmlNode node, string nodeName, ref Avalonia.Rect rect)
            => XmlUtils.TryToLoadRect(node, nodeName, ref rect);

        public static bool TryToLoadEnumAsInt(this XmlNode node, string nodeName, Type enumType, out int loadedValue)
            => XmlUtils.TryToLoadEnumAsInt(node, nodeName, enumType, out loadedValue);

        public static bool GetInt32Attribute(this XmlNode node, string attName, int min, int max, out int attValue)
            => XmlUtils.GetInt32Attribute(node, attName, min, max, out attValue);

        public static bool GetEnumAttribute(this XmlNode node, string nodeName, Type enumType, out int loadedValue)
            => XmlUtils.GetEnumAttribute(node, nodeName, enumType, out loadedValue);

        public static void SaveRect(this XmlDocument doc, XmlElement parent, string elemName, Avalonia.Rect rect)
            => XmlUtils.SaveRect(doc, parent, elemName, rect);
    }
}
