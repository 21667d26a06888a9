/*
 * Marks fields for XmlSaveObject.Save and names the XML elements they are written to, with
 * optional range, default and required settings.
 */
using System;
using System.Text;

namespace FenbeRa.Xml
{
    public class XmlSoltetixSerialized : Attribute
    {
        string _saveName;
        string _childName;
        /// <summary>
        /// Bounds default to the whole double range and DefaultValue to NaN; XmlSaveObject.Save
        /// reads only SaveName and ChildName.
        /// </summary>
        double _minValue = double.MinValue;
        double _maxValue = double.MaxValue;
        double _defaultValue = double.NaN;
        bool _isRequired;

        public XmlSoltetixSerialized()
        {
        }
        public XmlSoltetixSerialized( string saveName ) { SaveName = saveName; }

        public string SaveName { get { return _saveName; } set { _saveName = value; } }
        public string ChildName { get { return _childName; } set { _childName = value; } }
        public double MinValue { get { return _minValue; } set { _minValue = value; } }
        public double MaxValue { get { return _maxValue; } set { _maxValue = value; } }
        public double DefaultValue { get { return _defaultValue; } set {  _defaultValue = value; } }
        public bool IsRequired { get { return _isRequired; } set {  _isRequired = value; } }

        /// <summary>
        /// Example: SaveName "Selections" and ChildName "Selection" give "Selections-Selection";
        /// with no ChildName only "Selections" is returned.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SaveName);
            if (!String.IsNullOrEmpty(ChildName))
            {
                sb.Append("-" + ChildName);
            }
            return sb.ToString();
        }
    }
}
