/*
 * Holds a map of string keys to string values that loading code can fill and read through
 * ChangedResources.
 */
using System;
using System.Collections.Generic;

namespace FenbeRa.Xml
{
    public class XmlLoadingContext
    {
        Dictionary<String, String> _changedResources = new Dictionary<string, string>();

        public XmlLoadingContext()
        {

        }

        public Dictionary<string, string> ChangedResources { get { return _changedResources; } }
    }
}
