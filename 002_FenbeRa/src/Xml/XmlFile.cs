/*
 * Base for XML file helpers that records the file name and runs the current thread under en-US
 * culture until a subclass restores the saved culture.
 */
using System.Globalization;
using System.Threading;

namespace FenbeRa.Xml
{
    public class XmlFile
    {
        protected string fileName;
        protected CultureInfo originalCulture;

        public XmlFile()
        {
        }

        public string FileName { get { return fileName; } }

        protected void Init(string fileName)
        {
            this.fileName = fileName;
            this.originalCulture = Thread.CurrentThread.CurrentCulture;
            // The culture change applies to the calling thread only and lasts until
            // originalCulture is put back.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }
    }
}
