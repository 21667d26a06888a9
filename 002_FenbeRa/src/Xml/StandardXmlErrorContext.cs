/*
 * Collects error messages reported while saving, in the order they were added; Errors returns the
 * live list.
 */
using System.Collections.Generic;

namespace FenbeRa.Xml
{
    public class StandardXmlErrorContext : XmlSavingContext
    {
        List<string> errors = new List<string>();

        public StandardXmlErrorContext()
        {
        }

        public void AddError(string errStr)
        {
            errors.Add(errStr);
        }

        public List<string> Errors { get { return errors; } }
    }
}
