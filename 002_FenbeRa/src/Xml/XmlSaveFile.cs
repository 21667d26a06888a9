/*
 * Builds an XmlDocument in memory and writes it to disk, on top of XmlFile, which supplies the
 * file name and culture used here. Callers either pass a finished document to the constructor, or
 * call Init to get a fresh document with a UTF-8 declaration and a named root, fill that root,
 * then call Close to save. Close drops the document, so each Init is followed by at most one save.
 */
using System;
using System.Threading;
using System.Xml;
using FenbeRa.SystemUtils;

namespace FenbeRa.Xml
{
    /// <summary>
    /// Facilitates document saving as XML, using XmlDocument member.
    /// </summary>
    public class XmlSaveFile : XmlFile
    {
        /// <summary>
        /// Document content to be written to file.
        /// </summary>
        XmlDocument _xmlDocument = null;
        XmlSavingContext _xmlSavingContext = null;

        public XmlSaveFile() { }

        public XmlSaveFile( XmlDocument doc, string xmlFileName )
        {
            _xmlDocument = doc;
            base.Init(xmlFileName);
        }

        public static implicit operator XmlDocument(XmlSaveFile xsf)
        {
            return xsf.XmlDoc;
        }

        public XmlDocument XmlDoc { get { return _xmlDocument; } }
        public XmlSavingContext Context { get { return _xmlSavingContext; } }

        public bool Init(string rootElemName, out XmlElement rootElem, string fileName, XmlSavingContext context)
        {
            // Context and file name are stored before the document is created, so they stay set
            // even when Init returns false.
            _xmlSavingContext = context;
            Init(fileName);
            try
            {
                _xmlDocument = new XmlDocument();
                XmlDeclaration declaration = _xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
                _xmlDocument.AppendChild(declaration);

                rootElem = _xmlDocument.CreateElement(rootElemName);
                _xmlDocument.AppendChild(rootElem);
            }
            catch (Exception e)
            {
                EZLogger.Error("Cannot create document");
                EZLogger.Error(e.ToString());
                // The out parameter must be assigned on every path, so callers get null here
                // together with false.
                rootElem = null;
                return false;
            }
            return true;
        }

        public bool Close()
        {
            // There is nothing to write when no document was created or Close has already run.
            if (_xmlDocument == null)
            {
                return false;
            }

            try
            {
                _xmlDocument.Save(fileName);
            }
            catch (Exception e)
            {
                EZLogger.Error("Cannot save document");
                EZLogger.Error(e.ToString());
                _xmlDocument = null;
                return false;
            }

            // Reached only after a successful save; assigns originalCulture back to the current
            // thread.
            Thread.CurrentThread.CurrentCulture = originalCulture;

            _xmlDocument = null;
            return true;
        }
    }
}
