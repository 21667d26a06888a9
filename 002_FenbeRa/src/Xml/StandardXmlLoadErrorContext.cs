/*
 * Collects error messages reported while loading, in the order they were added; Errors exposes the
 * same list object.
 */
using System.Collections.Generic;

namespace FenbeRa.Xml
{
    public class StandardXmlLoadErrorContext : XmlLoadingContext
    {
        List<string> errors = new List<string>();

        public StandardXmlLoadErrorContext()
        {
        }

        public void AddError(string errStr)
        {
            errors.Add(errStr);
        }

        public List<string> Errors { get { return errors; } }
    }
}
