/*
 * Loads an XML document from a path or an XmlReader and checks that its root node has the expected
 * name. The document and root are kept for callers that read from RootNode. On any failure, Open
 * logs the exception, clears doc and root, and returns false. Open switches the thread culture
 * through Init before loading, so Close must follow even after a failed Open to restore the
 * culture. Close also closes the reader when one was stored.
 */
using System;
using System.Threading;
using System.Xml;
using FenbeRa.SystemUtils;

namespace FenbeRa.Xml
{
    // XmlFile IO utilities for XML Serializing
    public class XmlLoadFile : XmlFile
    {
        private XmlDocument doc = null;
        private XmlNode root = null;
        XmlLoadingContext context;
        XmlReader reader = null;

        public XmlLoadFile() { }

        public XmlLoadFile(XmlDocument doc, string filename)
        {
            Init(filename);
            this.doc = doc;
            // This constructor takes DocumentElement as the root, while Open uses the node after
            // the document's first child.
            this.root = doc.DocumentElement;
        }

        public XmlNode RootNode { get { return root; } }
        public XmlLoadingContext Context { get { return context; } }

        public bool Open(string fileName, string rootName, XmlLoadingContext context)
        {
            // The context is stored before loading, so Context is set even when Open returns
            // false.
            this.context = context;
            Init(fileName);

            try
            {
                doc = new XmlDocument();
                doc.Load(fileName);
                if (doc.FirstChild == null) throw new Exception("Xml Error : the document should have only one root node!");

                // The root is the second top-level node, so a file that starts with an XML
                // declaration yields the element after it.
                this.root = doc.FirstChild.NextSibling;
                if (root == null) throw new Exception("Xml Error : one root node is missing!");
                if (root.Name != rootName) throw new Exception("Xml Error : the root node has an unexpected name!");
            }
            catch (Exception e)
            {
                root = null;
                doc = null;
                EZLogger.Error(e.ToString());
                return false;
            }

            return true;
        }

        public bool Open(XmlReader reader, string rootName, XmlLoadingContext context)
        {
            this.context = context;
            Init(fileName);

            try
            {
                doc = new XmlDocument();
                doc.Load(reader);
                LoadXmlDocument(rootName);
                // The reader is stored only after a successful load, so Close closes it only in
                // that case.
                this.reader = reader;
            }
            catch (Exception e)
            {
                root = null;
                doc = null;
                EZLogger.Error(e.ToString());
                return false;
            }

            return true;
        }

        public void Close()
        {
            Thread.CurrentThread.CurrentCulture = this.originalCulture;
            if(reader != null)
                reader.Close();
        }

        /// <summary>
        /// Applies the same root checks as the path overload of Open; its exceptions reach the
        /// caller's catch, which clears doc and root.
        /// </summary>
        private void LoadXmlDocument(string correctName)
        {
            if (doc.FirstChild == null) throw new Exception("Xml Error : the document should have only one root node!");

            this.root = doc.FirstChild.NextSibling;
            if (root == null) throw new Exception("Xml Error : one root node is missing!");
            if (root.Name != correctName) throw new Exception("Xml Error : the root node has an unexpected name!");
        }
    }
}
