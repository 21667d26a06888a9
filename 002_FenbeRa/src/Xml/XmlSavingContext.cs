/*
 * Holds a string-to-string map that saving code can share through ChangedResources, reached from
 * XmlSaveFile.Context.
 */
using System;
using System.Collections.Generic;

namespace FenbeRa.Xml
{
    public class XmlSavingContext
    {
        Dictionary<String,String> _changedResources = new Dictionary<string, string>();

        public XmlSavingContext()
        {

        }

        public Dictionary<string, string> ChangedResources { get { return _changedResources; } }
    }
}
