/*
 * Converts values to and from System.Xml nodes for saving and loading. Save and Append methods
 * create elements or attributes under a given parent, and TryToLoad methods each read one node
 * back. Every TryToLoad method first compares the node's name with the expected one and returns
 * false on a mismatch, so a caller can offer the same child node to many loaders in turn. Points,
 * colors and most sizes are written as attributes, while rectangles and SKSize values are written
 * as child elements that the matching loaders gather by walking the children. GetNodeAttribute is
 * the shared attribute lookup behind the Get...Attribute readers and the point, size and color
 * loaders, and AppendAttribute and AppendElement are the shared writers.
 */
using System.Collections.Generic;
using SkiaSharp;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System;

namespace FenbeRa.Xml
{
    /// <summary>
    /// Holds only static methods and no state, so calls need no set order. Each method builds nodes
    /// with the XmlDocument passed in, which has to be the document that owns parent, because
    /// XmlNode.AppendChild rejects nodes created by another document.
    /// </summary>
    public class XmlUtils
    {
        /// <summary>
        /// Creates the element from doc, sets its text and appends it as the last child of parent.
        /// The element is returned so callers can add attributes or children to it; the rectangle,
        /// font and date savers build their child elements through it.
        /// </summary>
        public static XmlElement AppendElement(XmlDocument doc,
            XmlNode parent, string elemName, string elemValue)
        {
            XmlElement elem = doc.CreateElement(elemName);
            // The InnerText setter escapes markup characters, so a value such as a<b is stored as
            // text and not parsed as XML.
            elem.InnerText = elemValue;
            parent.AppendChild(elem);
            return elem;
        }

        /// <summary>
        /// Parses xmlTree in a scratch document and copies its first top-level node, with all
        /// descendants, under parent. It returns true whenever it returns at all; text that is not
        /// well-formed XML makes LoadXml throw instead.
        /// </summary>
        public static bool AddXmlTree(XmlDocument doc, XmlNode parent, string xmlTree)
        {
            XmlDocument xmlTreeDoc = new XmlDocument();
            xmlTreeDoc.LoadXml(xmlTree);
            // ImportNode is needed because a node created by another XmlDocument cannot be
            // appended here, and the deep import copies the whole subtree. FirstChild is taken, so
            // the text should begin with the element itself; an XML declaration or comment in
            // front would be the first child instead.
            XmlNode node = doc.ImportNode(xmlTreeDoc.FirstChild, true);
            parent.AppendChild(node);
            return true;
        }

        /// <summary>
        /// Uses both slash kinds as separators, so A/B and A\B build the same nesting.
        /// </summary>
        public static bool AddElementWithPath(XmlDocument doc, XmlNode parent, string path)
        {
            return AddElementWithPath(doc, parent, path, new char[] { '/', '\\' });
        }

        /// <summary>
        /// Builds a fresh chain of nested elements from all path segments except the last, and
        /// writes the last segment as text of the deepest one. For A/B/42 under parent this gives
        /// &lt;A&gt;&lt;B&gt;42&lt;/B&gt;&lt;/A&gt;. Existing elements with the same names are not
        /// reused, unlike CreateElementWithPath, so calling it twice with the same path gives two A
        /// chains.
        /// </summary>
        public static bool AddElementWithPath(XmlDocument doc, XmlNode parent, string path, char[] separators)
        {
            string[] elems = path.Split(separators);
            if (elems.Length == 0)
            {
                return false;
            }

            XmlNode current = parent;
            for (int elemIdx = 0; elemIdx < elems.Length - 1; elemIdx++)
            {
                XmlNode newElem = doc.CreateElement(elems[elemIdx]);
                current.AppendChild(newElem);
                current = newElem;
            }
            // With a single segment no element is created, and this sets parent's own InnerText,
            // which replaces everything parent held. For the path x, parent ends up containing
            // only the text x.
            current.InnerText = elems[elems.Length - 1];

            return true;
        }

        /// <summary>
        /// Walks or builds the element chain named by xpath and returns the deepest element,
        /// reusing any child that already exists at each level. It recurses one segment at a time:
        /// A/B/C finds or creates A under parent, then calls itself with B/C on A, then with C on
        /// B, and finally with an empty path on C, which returns C.
        /// </summary>
        public static XmlElement CreateElementWithPath(XmlDocument doc, XmlElement parent, string xpath)
        {
            char[] separators = new char[] { '/', '\\' };
            // Trimming the separators first means a leading or trailing slash adds no empty first
            // segment. Split always returns at least one string, so First always has a value, and
            // that value is an empty string once the path is used up.
            string[] elems = xpath.Trim(separators).Split(separators);
            string elemName = elems.First();
            if (string.IsNullOrEmpty(elemName))
            {
                // nothing to create
                return parent;
            }

            // The segment is used as an XPath expression relative to parent, so a plain name
            // matches the first child element of that name. A segment holding XPath syntax is
            // evaluated as XPath.
            XmlElement elem = (XmlElement)parent.SelectSingleNode(elemName);
            if (elem == null)
            {
                elem = doc.CreateElement(elemName);
                parent.AppendChild(elem);
            }
            // Empty segments vanish on the next call: A//B leaves an empty string and B, which
            // join to /B, and the Trim at the top of the next call reduces that to B.
            string newXPath = string.Join("/", elems.Skip(1).ToArray());

            return CreateElementWithPath(doc, elem, newXPath);
        }

        /// <summary>
        /// Creates an attribute on doc and appends it to elem. When elem already has an attribute
        /// with that name, XmlAttributeCollection.Append removes the old one and adds the new one,
        /// so the element never ends up with a duplicate.
        /// </summary>
        public static void AppendAttribute(XmlDocument doc, XmlElement elem, string attName, string attValue)
        {
            XmlAttribute att = doc.CreateAttribute(attName);
            att.InnerText = attValue;
            elem.Attributes.Append(att);
        }

        /// <summary>
        /// Looks up an attribute by its full name with a case-sensitive comparison and returns the
        /// text of the first match. A null node, or a node kind with no attribute collection such
        /// as a text node, yields false with attValue null.
        /// </summary>
        public static bool GetNodeAttribute(XmlNode node, string attName, out string attValue)
        {
            attValue = null;
            if (node == null || node.Attributes == null)
            {
                return false;
            }

            for (int attIdx = 0; attIdx < node.Attributes.Count; attIdx++)
            {
                if (node.Attributes[attIdx].Name == attName)
                {
                    attValue = node.Attributes[attIdx].InnerText;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads a float attribute and clamps it to [min, max]: with min 0 and max 1, 1.7 gives 1
        /// and -2 gives 0. A missing attribute gives min and false. Text that float.Parse rejects
        /// throws instead of returning false.
        /// </summary>
        public static bool GetFloatAttribute(XmlNode node, string attName, float min, float max,
            out float attValue)
        {
            string strValue;
            if (GetNodeAttribute(node, attName, out strValue))
            {
                float value = float.Parse(strValue);
                if (value < min)
                {
                    attValue = min;
                }
                else if (max < value)
                {
                    attValue = max;
                }
                else
                {
                    attValue = value;
                }
                return true;
            }
            else
            {
                attValue = min;
                return false;
            }
        }

        /// <summary>
        /// Double twin of GetFloatAttribute. It clamps in the same way, falls back to min when the
        /// attribute is absent, and throws in the same way on text that does not parse.
        /// </summary>
        public static bool GetDoubleAttribute(XmlNode node, string attName, double min, double max,
            out double attValue)
        {
            string strValue;
            if (GetNodeAttribute(node, attName, out strValue))
            {
                double value = double.Parse(strValue);
                if (value < min)
                {
                    attValue = min;
                }
                else if (max < value)
                {
                    attValue = max;
                }
                else
                {
                    attValue = value;
                }
                return true;
            }
            else
            {
                attValue = min;
                return false;
            }
        }

        /// <summary>
        /// Reads an integer attribute clamped to [value_min, value_max]. It returns value_min and
        /// false when the attribute is absent.
        /// </summary>
        public static bool GetInt32Attribute(XmlNode xml_node, string name, int value_min, int value_max,
            out int value)
        {
            string strValue;
            if (GetNodeAttribute(xml_node, name, out strValue))
            {
                int number;
                try {
                    number = int.Parse(strValue);
                } catch {
                    // Text that int.Parse rejects is read again as a float and multiplied by
                    // 1000000, so 1.5 becomes 1500000 and 0.25 becomes 250000. Text that is not a
                    // number either way throws from float.Parse.
                    number = (int)(float.Parse(strValue) * 1000000.0f);
                }
                if (number < value_min)
                {
                    value = value_min;
                }
                else if (value_max < number)
                {
                    value = value_max;
                }
                else
                {
                    value = number;
                }
                return true;
            }
            else
            {
                value = value_min;
                return false;
            }
        }

        /// <summary>
        /// Long version of GetInt32Attribute: the value is clamped to the range, and an absent
        /// attribute gives value_min and false.
        /// </summary>
        public static bool GetInt64Attribute(XmlNode xml_node, string name, long value_min, long value_max,
            out long value)
        {
            string strValue;
            if (GetNodeAttribute(xml_node, name, out strValue))
            {
                long number;
                try {
                    number = long.Parse(strValue);
                } catch {
                    // The fallback parses the text as a double and scales it by 1000000, so 2.5
                    // becomes 2500000.
                    number = (long)(double.Parse(strValue) * 1000000.0);
                }
                if (number < value_min)
                {
                    value = value_min;
                }
                else if (value_max < number)
                {
                    value = value_max;
                }
                else
                {
                    value = number;
                }
                return true;
            }
            else
            {
                value = value_min;
                return false;
            }
        }


        /// <summary>
        /// Returns true whenever the attribute exists, even when its text is not a boolean, in
        /// which case value is false. A true return therefore means only that the attribute was
        /// found.
        /// </summary>
        public static bool GetBoolAttribute(XmlNode xml_node, string name, out bool value)
        {
            string strValue;
            if (GetNodeAttribute(xml_node, name, out strValue))
            {
                try {
                    // bool.Parse accepts True or False in any letter case, with surrounding white
                    // space. Text such as 1 or yes throws, and the catch turns that into false.
                    value = bool.Parse(strValue);
                } catch {
                    value = false;
                }
                return true;
            }
            else
            {
                value = false;
                return false;
            }
        }

        /// <summary>
        /// Reads the attribute as an int over the full int range, then reports whether that number
        /// is one of enum_type's defined values. When the number is not defined the method returns
        /// false but result still holds the number; only an absent attribute resets result to 0.
        /// </summary>
        public static bool GetEnumAttribute(XmlNode xml_node, string name, Type enum_type, out int result)
        {
            if (!GetInt32Attribute(xml_node, name, int.MinValue, int.MaxValue, out result))
            {
                result = 0;
                return false;
            }

            foreach (object val in Enum.GetValues(enum_type))
            {
                // The (int) cast unboxes each enum value, which requires enum_type to have int as
                // its underlying type. Only values the enum lists exactly will match, so a flag
                // combination 3 is rejected when only 1 and 2 are declared.
                if ((int)val == result)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses a color attribute written in one of several text forms into a ColorRGBW with W
        /// set to 0. It returns false only when the attribute is missing; blank, unrecognized or
        /// malformed text still returns true, with Transparent. Any exception from the number
        /// parsing is caught and gives the same result. The forms are tried in this order: #hex,
        /// then rgb(...) or rgba(...), then a bare comma list, and last the names transparent,
        /// white and black.
        /// </summary>
        public static bool GetColorRGBWAttribute(XmlNode xml_node, string name, out ColorRGBW rgbw)
        {
            rgbw = ColorRGBWs.Transparent;
            string strValue;
            if (GetNodeAttribute(xml_node, name, out strValue))
            {
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    rgbw = ColorRGBWs.Transparent;
                    return true;
                }

                strValue = strValue.Trim();
                try
                {
                    // HEX: #RRGGBB or #RRGGBBAA
                    if (strValue.StartsWith("#"))
                    {
                        // The part after # must be exactly 6 or 8 hex digits. #FF8000 gives r 255,
                        // g 128, b 0 with alpha 255, and #FF800080 gives the same color with alpha
                        // 128. Any other length, such as the short form #F80, falls through to
                        // Transparent.
                        string hex = strValue.Substring(1);
                        if (hex.Length == 6)
                        {
                            // Convert.ToByte with base 16 throws on a pair that is not hex, such
                            // as ZZ, and the outer catch turns that into Transparent.
                            byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                            byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                            byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                            // The fourth constructor argument is the W channel, left at 0 here.
                            // TryToLoadRGBWColor passes its arguments in the same r, g, b, w, a
                            // order.
                            rgbw = new ColorRGBW(r, g, b, 0, 255);
                            return true;
                        }
                        else if (hex.Length == 8)
                        {
                            byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                            byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                            byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                            byte a = Convert.ToByte(hex.Substring(6, 2), 16);
                            rgbw = new ColorRGBW(r, g, b, 0, a);
                            return true;
                        }
                        rgbw = ColorRGBWs.Transparent;
                        return true;
                    }

                    // rgb(R,G,B) or rgba(R,G,B,A)
                    string lower = strValue.ToLowerInvariant();
                    // Either prefix is accepted with either count of values, so rgb(1,2,3,4) is
                    // read with an alpha and rgba(1,2,3) gets alpha 255. The text between the
                    // first ( and the last ) is split on commas, and the channel numbers are
                    // clamped, so 300 becomes 255 and -5 becomes 0.
                    if (lower.StartsWith("rgb(") || lower.StartsWith("rgba("))
                    {
                        int open = strValue.IndexOf('(');
                        int close = strValue.LastIndexOf(')');
                        if (open >= 0 && close > open)
                        {
                            string content = strValue.Substring(open + 1, close - open - 1);
                            string[] parts = content.Split(',');
                            if (parts.Length == 3 || parts.Length == 4)
                            {
                                byte r = (byte)Math.Clamp(int.Parse(parts[0].Trim()), 0, 255);
                                byte g = (byte)Math.Clamp(int.Parse(parts[1].Trim()), 0, 255);
                                byte b = (byte)Math.Clamp(int.Parse(parts[2].Trim()), 0, 255);
                                byte a = 255;
                                if (parts.Length == 4)
                                {
                                    string aStr = parts[3].Trim();
                                    // An alpha containing a dot is read as a fraction from 0 to 1
                                    // with the invariant culture and scaled to 0..255. For
                                    // example, 0.5 gives 127.5, which Math.Round makes 128 by
                                    // rounding to the even neighbour, and 1.4 clamps to 1 and
                                    // gives 255. An alpha without a dot is taken as an integer
                                    // byte, so 1 means alpha 1, not fully opaque.
                                    if (aStr.Contains('.') || aStr.Contains(','))
                                    {
                                        double af = Math.Clamp(double.Parse(aStr, CultureInfo.InvariantCulture), 0.0, 1.0);
                                        a = (byte)Math.Round(af * 255.0);
                                    }
                                    else
                                    {
                                        a = (byte)Math.Clamp(int.Parse(aStr), 0, 255);
                                    }
                                }
                                rgbw = new ColorRGBW(r, g, b, 0, a);
                                return true;
                            }
                        }
                        // An rgb( or rgba( prefix whose parentheses do not enclose 3 or 4
                        // comma-separated values ends here, as Transparent.
                        rgbw = ColorRGBWs.Transparent;
                        return true;
                    }

                    // R,G,B[,A]
                    if (strValue.Contains(','))
                    {
                        // In the bare list form a fourth value is the alpha and comes first:
                        // 128,10,20,30 gives alpha 128 with r 10, g 20, b 30, while 10,20,30 gives
                        // that color with alpha 255. This is the reverse of rgba(...), where alpha
                        // is last. A list of two or of five values gives Transparent.
                        string[] parts = strValue.Split(',');
                        if (parts.Length == 3 || parts.Length == 4)
                        {
                            int idx = 0;
                            byte a = 255;
                            if (parts.Length == 4)
                            {
                                a = (byte)Math.Clamp(int.Parse(parts[0].Trim()), 0, 255);
                                idx = 1;
                            }
                            byte r = (byte)Math.Clamp(int.Parse(parts[idx + 0].Trim()), 0, 255);
                            byte g = (byte)Math.Clamp(int.Parse(parts[idx + 1].Trim()), 0, 255);
                            byte b = (byte)Math.Clamp(int.Parse(parts[idx + 2].Trim()), 0, 255);
                            rgbw = new ColorRGBW(r, g, b, 0, a);
                            return true;
                        }
                        rgbw = ColorRGBWs.Transparent;
                        return true;
                    }

                    // transparent
                    if (string.Equals(strValue, "transparent", StringComparison.OrdinalIgnoreCase))
                    {
                        rgbw = ColorRGBWs.Transparent;
                        return true;
                    }
                    // White and Black come from ColorRGBWs, like Transparent. These name
                    // comparisons ignore case, so WHITE and Black also match.
                    if (string.Equals(strValue, "white", StringComparison.OrdinalIgnoreCase))
                    {
                        rgbw = ColorRGBWs.White;
                        return true;
                    }
                    if (string.Equals(strValue, "black", StringComparison.OrdinalIgnoreCase))
                    {
                        rgbw = ColorRGBWs.Black;
                        return true;
                    }

                    // Text that matched no form, such as a color name other than the three above,
                    // still returns true.
                    rgbw = ColorRGBWs.Transparent;
                    return true;
                }
                catch
                {
                    // Catches the FormatException or OverflowException thrown by the parse calls,
                    // for text such as rgb(a,b,c), and reports success with Transparent, as for
                    // any other unreadable text.
                    rgbw = ColorRGBWs.Transparent;
                    return true;
                }
            }
            else
            {
                rgbw = ColorRGBWs.Transparent;
                return false;
            }
        }

        /// <summary>
        /// Creates elemName, fills it through StoreRelativePathIfPossibleNoElemCreation, and only
        /// then appends it to parent.
        /// </summary>
        public static void StoreRelativePathIfPossible(XmlDocument doc, XmlElement parent, string elemName,
            string pathToStore, string relativeTo)
        {
            XmlElement elem = doc.CreateElement(elemName);
            StoreRelativePathIfPossibleNoElemCreation(doc, elem, pathToStore, relativeTo);

            parent.AppendChild(elem);
        }

        /// <summary>
        /// Stores pathToStore as the element's text. When the path lies inside the folder of the
        /// file relativeTo, it is shortened to the part after that folder. A RelativeTo attribute
        /// records whether that happened, as True or False from bool.ToString.
        /// </summary>
        public static void StoreRelativePathIfPossibleNoElemCreation(XmlDocument doc, XmlElement elem, string pathToStore, string relativeTo)
        {
            string storedPath = pathToStore;
            bool modified = false;
            // A null or empty relativeTo skips this block, leaving the full path and RelativeTo
            // False.
            if (!string.IsNullOrEmpty(relativeTo))
            {
                // relativeTo is treated as a file path, and its file name is cut off the end,
                // keeping the trailing separator. For relativeTo /work/scene.xml, dirName is
                // /work/, so /work/tex/a.png is stored as tex/a.png with RelativeTo True, while
                // /other/a.png is stored unchanged with RelativeTo False.
                string dirName = relativeTo.Remove(relativeTo.Length - Path.GetFileName(relativeTo).Length);
                if (pathToStore.StartsWith(dirName))
                {
                    modified = true;
                    storedPath = pathToStore.Remove(0, dirName.Length);
                }
                else
                {
                    modified = false;
                    storedPath = pathToStore;
                }
            }
            AppendAttribute(doc, elem, "RelativeTo", modified.ToString());
            elem.InnerText = storedPath;
        }

        /// <summary>
        /// Writes every value followed by a semicolon into one element's text, so {1, 2, 3} becomes
        /// 1;2;3; and an empty array gives an empty element. When TryToLoadUInt32Array reads this
        /// back, the empty token after the final semicolon fails to parse and adds nothing.
        /// </summary>
        public static void SaveUInt32Array(XmlDocument doc, XmlElement parent, string elemName, uint[] array)
        {
            XmlElement elem = doc.CreateElement(elemName);
            StringBuilder str = new StringBuilder();
            for (int strIdx = 0; strIdx < array.Length; strIdx++)
            {
                str.Append(array[strIdx] + ";");
            }
            elem.InnerText = str.ToString();
            parent.AppendChild(elem);
        }

        /// <summary>
        /// Reads integers separated by spaces, commas or the semicolons SaveUInt32Array writes. Tokens
        /// that do not parse are skipped without error, so "1,x,3" gives [1, 3]. Empty text gives an empty list and true. The
        /// list is always replaced when the name matches.
        /// </summary>
        public static bool TryToLoadUInt32Array(XmlNode node, string elemName, ref List<uint> list)
        {
            return TryToLoadUInt32Array(node, elemName, uint.MinValue, uint.MaxValue, ref list);
        }

        /// <summary>
        /// Returns false without touching list when the node has another name. A negative token
        /// such as -1, or one above uint.MaxValue, fails uint.TryParse, so 5;-1;7 loads as [5, 7].
        /// </summary>
        public static bool TryToLoadUInt32Array(XmlNode node, string elemName, uint min, uint max, ref List<uint> list)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            list = new List<uint>();
            // Consecutive separators, as in 1, 2 where a comma is followed by a space, produce
            // empty tokens between them, which fail to parse and are skipped.
            string[] strs = node.InnerText.Split(new char[] { ' ', ',', ';' });
            list = new List<uint>();
            for (int strIdx = 0; strIdx < strs.Length; strIdx++)
            {
                uint value;
                if (uint.TryParse(strs[strIdx], out value))
                {
                    list.Add(value);
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same format as SaveUInt32Array, each value followed by a semicolon, so {-4, 9}
        /// becomes -4;9;.
        /// </summary>
        public static void SaveInt32Array(XmlDocument doc, XmlElement parent, string elemName, int[] array)
        {
            XmlElement elem = doc.CreateElement(elemName);
            StringBuilder str = new StringBuilder();
            for (int strIdx = 0; strIdx < array.Length; strIdx++)
            {
                str.Append(array[strIdx] + ";");
            }
            elem.InnerText = str.ToString();
            parent.AppendChild(elem);
        }

        /// <summary>
        /// Covers the full int range and delegates to the five-argument overload.
        /// </summary>
        public static bool TryToLoadInt32Array(XmlNode node, string elemName, ref List<int> list)
        {
            return TryToLoadInt32Array(node, elemName, int.MinValue, int.MaxValue, ref list);
        }

        /// <summary>
        /// Same token rules as the unsigned list: spaces, commas or semicolons separate values, and bad tokens
        /// are dropped.
        /// </summary>
        public static bool TryToLoadInt32Array(XmlNode node, string elemName, int min, int max, ref List<int> list)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            list = new List<int>();
            // A minus sign stays inside its token, so -4;9; splits into -4, 9 and an empty token,
            // and loads as [-4, 9].
            string[] strs = node.InnerText.Split(new char[] { ' ', ',', ';' });
            list = new List<int>();
            for (int strIdx = 0; strIdx < strs.Length; strIdx++)
            {
                int value;
                if (int.TryParse(strs[strIdx], out value))
                {
                    list.Add(value);
                }
            }
            return true;
        }

        /// <summary>
        /// Creates elemName and writes the Point as X and Y attributes on it through the
        /// attribute-only overload; TryToLoadPoint reads this form.
        /// </summary>
        public static void SavePoint(XmlDocument doc, XmlElement parent,
            string elemName, Point pos)
        {
            XmlElement elem = doc.CreateElement(elemName);
            SavePoint(doc, elem, pos);
            parent.AppendChild(elem);
        }

        /// <summary>
        /// The attribute-only overload puts X and Y on parent itself, so these attributes can share
        /// an element with others.
        /// </summary>
        public static void SavePoint(XmlDocument doc, XmlElement parent,
            Point pos)
        {
            XmlUtils.AppendAttribute(doc, parent, "X", pos.X.ToString());
            XmlUtils.AppendAttribute(doc, parent, "Y", pos.Y.ToString());
        }

        /// <summary>
        /// SKPoint counterpart of the Point overloads, using the same X and Y attribute layout.
        /// </summary>
        public static void SavePoint(XmlDocument doc, XmlElement parent,
            string elemName, SKPoint pos)
        {
            XmlElement elem = doc.CreateElement(elemName);
            SavePoint(doc, elem, pos);
            parent.AppendChild(elem);
        }

        /// <summary>
        /// Float coordinates are formatted with the current culture, and TryToLoadSKPoint parses
        /// them with float.Parse, which also uses the current culture.
        /// </summary>
        public static void SavePoint(XmlDocument doc, XmlElement parent,
            SKPoint pos)
        {
            XmlUtils.AppendAttribute(doc, parent, "X", pos.X.ToString());
            XmlUtils.AppendAttribute(doc, parent, "Y", pos.Y.ToString());
        }

        /// <summary>
        /// Avalonia.Point coordinates are doubles, and TryToLoadAvaloniaPoint reads them back.
        /// </summary>
        public static void SavePoint(XmlDocument doc, XmlElement parent,
            string elemName, Avalonia.Point pos)
        {
            XmlElement elem = doc.CreateElement(elemName);
            SavePoint(doc, elem, pos);
            parent.AppendChild(elem);
        }

        public static void SavePoint(XmlDocument doc, XmlElement parent,
            Avalonia.Point pos)
        {
            XmlUtils.AppendAttribute(doc, parent, "X", pos.X.ToString());
            XmlUtils.AppendAttribute(doc, parent, "Y", pos.Y.ToString());
        }

        /// <summary>
        /// PixelPoint coordinates are ints, and TryToLoadPixelPoint reads them back.
        /// </summary>
        public static void SavePoint(XmlDocument doc, XmlElement parent,
            string elemName, Avalonia.PixelPoint pos)
        {
            XmlElement elem = doc.CreateElement(elemName);
            SavePoint(doc, elem, pos);
            parent.AppendChild(elem);
        }

        public static void SavePoint(XmlDocument doc, XmlElement parent,
            Avalonia.PixelPoint pos)
        {
            XmlUtils.AppendAttribute(doc, parent, "X", pos.X.ToString());
            XmlUtils.AppendAttribute(doc, parent, "Y", pos.Y.ToString());
        }


        /// <summary>
        /// Reads the X and Y attributes as ints into a System.Drawing.Point. pos changes only when
        /// both attributes exist, and a missing one gives false. Text that int.Parse rejects, such
        /// as 1.5, throws instead of returning false.
        /// </summary>
        public static bool TryToLoadPoint(XmlNode node, string elemName, ref Point pos)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            string strX, strY;
            if (XmlUtils.GetNodeAttribute(node, "X", out strX)
                && XmlUtils.GetNodeAttribute(node, "Y", out strY))
            {
                int x = int.Parse(strX);
                int y = int.Parse(strY);
                pos = new Point(x, y);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as TryToLoadPoint but with float coordinates for SKPoint. float.Parse throws on
        /// text it cannot read.
        /// </summary>
        public static bool TryToLoadSKPoint(XmlNode node, string elemName, ref SKPoint pos)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            string strX, strY;
            if (XmlUtils.GetNodeAttribute(node, "X", out strX)
                && XmlUtils.GetNodeAttribute(node, "Y", out strY))
            {
                float x = float.Parse(strX);
                float y = float.Parse(strY);
                pos = new SKPoint(x, y);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads double coordinates into an Avalonia.Point. A missing attribute gives false, and
        /// text that does not parse throws, as in TryToLoadPoint.
        /// </summary>
        public static bool TryToLoadAvaloniaPoint(XmlNode node, string elemName, ref Avalonia.Point pos)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            string strX, strY;
            if (XmlUtils.GetNodeAttribute(node, "X", out strX)
                && XmlUtils.GetNodeAttribute(node, "Y", out strY))
            {
                double x = double.Parse(strX);
                double y = double.Parse(strY);
                pos = new Avalonia.Point(x, y);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the Width and Height attributes that SaveSize writes for an Avalonia.Size, as
        /// doubles. size is untouched unless both attributes are present.
        /// </summary>
        public static bool TryToLoadAvaloniaSize(XmlNode node, string elemName, ref Avalonia.Size size)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            string strWidth, strHeight;
            if (XmlUtils.GetNodeAttribute(node, "Width", out strWidth)
                && XmlUtils.GetNodeAttribute(node, "Height", out strHeight))
            {
                double width = double.Parse(strWidth);
                double height = double.Parse(strHeight);
                size = new Avalonia.Size(width, height);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads int coordinates into an Avalonia.PixelPoint, in the form the PixelPoint overload
        /// of SavePoint writes.
        /// </summary>
        public static bool TryToLoadPixelPoint(XmlNode node, string elemName, ref Avalonia.PixelPoint pos)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            string strX, strY;
            if (XmlUtils.GetNodeAttribute(node, "X", out strX)
                && XmlUtils.GetNodeAttribute(node, "Y", out strY))
            {
                int x = int.Parse(strX);
                int y = int.Parse(strY);
                pos = new Avalonia.PixelPoint(x, y);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads int Width and Height attributes into an Avalonia.PixelSize, as written by the
        /// PixelSize overload of SaveSize.
        /// </summary>
        public static bool TryToLoadPixelSize(XmlNode node, string elemName, ref Avalonia.PixelSize size)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            string strWidth, strHeight;
            if (XmlUtils.GetNodeAttribute(node, "Width", out strWidth)
                && XmlUtils.GetNodeAttribute(node, "Height", out strHeight))
            {
                int width = int.Parse(strWidth);
                int height = int.Parse(strHeight);
                size = new Avalonia.PixelSize(width, height);
                return true;
            }

            return false;
        }

        /// <summary>
        /// PointF uses the same X and Y attribute layout as the other point savers, and
        /// TryToLoadPointF reads it.
        /// </summary>
        public static void SavePointF(XmlDocument doc, XmlElement parent,
            string elemName, PointF pos)
        {
            XmlElement elem = doc.CreateElement(elemName);
            SavePointF(doc, elem, pos);
            parent.AppendChild(elem);
        }

        public static void SavePointF(XmlDocument doc, XmlElement parent,
           PointF pos)
        {
            XmlUtils.AppendAttribute(doc, parent, "X", pos.X.ToString());
            XmlUtils.AppendAttribute(doc, parent, "Y", pos.Y.ToString());
        }

        /// <summary>
        /// Writes X and Y attributes straight onto parent, the same output as the attribute-only
        /// SKPoint overload of SavePoint.
        /// </summary>
        public static void SaveSKPoint(XmlDocument doc, XmlElement parent,
            SKPoint pos)
        {
            XmlUtils.AppendAttribute(doc, parent, "X", pos.X.ToString());
            XmlUtils.AppendAttribute(doc, parent, "Y", pos.Y.ToString());
        }

        /// <summary>
        /// Reads float X and Y attributes into a PointF. A missing attribute gives false and leaves
        /// pos unchanged, and text that does not parse throws.
        /// </summary>
        public static bool TryToLoadPointF(XmlNode node, string elemName, ref PointF pos)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            string strX, strY;
            if (XmlUtils.GetNodeAttribute(node, "X", out strX)
                && XmlUtils.GetNodeAttribute(node, "Y", out strY))
            {
                float x = float.Parse(strX);
                float y = float.Parse(strY);
                pos = new PointF(x, y);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Width and Height become attributes of a new element, unlike SaveSKSize, which writes
        /// child elements. TryToLoadSize reads this form.
        /// </summary>
        public static void SaveSize(XmlDocument doc, XmlElement parent,
            string elemName, Size size)
        {
            XmlElement elem = doc.CreateElement(elemName);
            AppendAttribute(doc, elem, "Width", size.Width.ToString());
            AppendAttribute(doc, elem, "Height", size.Height.ToString());
            parent.AppendChild(elem);
        }

        /// <summary>
        /// Avalonia.Size is written with double Width and Height values, which
        /// TryToLoadAvaloniaSize reads.
        /// </summary>
        public static void SaveSize(XmlDocument doc, XmlElement parent,
            string elemName, Avalonia.Size size)
        {
            XmlElement elem = doc.CreateElement(elemName);
            AppendAttribute(doc, elem, "Width", size.Width.ToString());
            AppendAttribute(doc, elem, "Height", size.Height.ToString());
            parent.AppendChild(elem);
        }

        public static void SaveSize(XmlDocument doc, XmlElement parent,
            string elemName, Avalonia.PixelSize size)
        {
            XmlElement elem = doc.CreateElement(elemName);
            AppendAttribute(doc, elem, "Width", size.Width.ToString());
            AppendAttribute(doc, elem, "Height", size.Height.ToString());
            parent.AppendChild(elem);
        }

        /// <summary>
        /// Reads int Width and Height attributes into size. Both must exist, and int.Parse throws
        /// on text such as 12.5.
        /// </summary>
        public static bool TryToLoadSize(XmlNode node, string nodeName, ref Size size)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            string strWidth, strHeight;
            if (XmlUtils.GetNodeAttribute(node, "Width", out strWidth)
              && XmlUtils.GetNodeAttribute(node, "Height", out strHeight))
            {
                int width = int.Parse(strWidth);
                int height = int.Parse(strHeight);
                size = new Size(width, height);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Float variant of SaveSize, read back by TryToLoadSizeF.
        /// </summary>
        public static void SaveSizeF(XmlDocument doc, XmlElement parent,
            string elemName, SizeF size)
        {
            XmlElement elem = doc.CreateElement(elemName);
            AppendAttribute(doc, elem, "Width", size.Width.ToString());
            AppendAttribute(doc, elem, "Height", size.Height.ToString());
            parent.AppendChild(elem);
        }

        /// <summary>
        /// Reads float Width and Height attributes into a SizeF. Both must be present, and text
        /// that does not parse throws, as in TryToLoadSize.
        /// </summary>
        public static bool TryToLoadSizeF(XmlNode node, string nodeName, ref SizeF size)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            string strWidth, strHeight;
            if (XmlUtils.GetNodeAttribute(node, "Width", out strWidth)
              && XmlUtils.GetNodeAttribute(node, "Height", out strHeight))
            {
                float width = float.Parse(strWidth);
                float height = float.Parse(strHeight);
                size = new SizeF(width, height);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rectangles are written as four child elements, X, Y, Width and Height, each holding its
        /// number as text, so TryToLoadRectange can pick them up while walking the children.
        /// </summary>
        public static void SaveRectangle(XmlDocument doc, XmlElement parent,
            string elemName, Rectangle rect)
        {
            XmlElement elem = doc.CreateElement(elemName);
            XmlUtils.AppendElement(doc, elem, "X", rect.X.ToString());
            XmlUtils.AppendElement(doc, elem, "Y", rect.Y.ToString());
            XmlUtils.AppendElement(doc, elem, "Width", rect.Width.ToString());
            XmlUtils.AppendElement(doc, elem, "Height", rect.Height.ToString());

            parent.AppendChild(elem);
        }

        /// <summary>
        /// Uses the same child layout for Avalonia.PixelRect, which the PixelRect overload of
        /// TryToLoadRectange or TryToLoadPixelRect reads back.
        /// </summary>
        public static void SaveRectangle(XmlDocument doc, XmlElement parent,
            string elemName, Avalonia.PixelRect rect)
        {
            XmlElement elem = doc.CreateElement(elemName);
            XmlUtils.AppendElement(doc, elem, "X", rect.X.ToString());
            XmlUtils.AppendElement(doc, elem, "Y", rect.Y.ToString());
            XmlUtils.AppendElement(doc, elem, "Width", rect.Width.ToString());
            XmlUtils.AppendElement(doc, elem, "Height", rect.Height.ToString());

            parent.AppendChild(elem);
        }

        /// <summary>
        /// Walks every child of parent and offers each one to four int loaders by name, writing the
        /// matching field of rect at once. Each successful match adds one to nSetValues whatever
        /// its name, and the method returns true only when the total is exactly four, as with one
        /// child for each of X, Y, Width and Height. Because fields are written as they are found,
        /// rect may already be partly changed when false is returned.
        /// </summary>
        public static bool TryToLoadRectange(XmlNode parent, string nodeName, ref Rectangle rect)
        {
            if (parent.Name != nodeName)
            {
                return false;
            }

            XmlNode child = parent.FirstChild;
            int temp = 0;
            int nSetValues = 0;
            while (child != null)
            {
                // TryToLoadInt with a default sets temp to 0 and returns false for text that does
                // not parse, so a child such as <Width>abc</Width> is not counted. Each child can
                // match at most one of the four names.
                if (TryToLoadInt(child, "X", int.MinValue, int.MaxValue, 0, ref temp))
                {
                    rect.X = temp;
                    nSetValues++;
                }
                if (TryToLoadInt(child, "Y", int.MinValue, int.MaxValue, 0, ref temp))
                {
                    rect.Y = temp;
                    nSetValues++;
                }
                if (TryToLoadInt(child, "Width", int.MinValue, int.MaxValue, 0, ref temp))
                {
                    rect.Width = temp;
                    nSetValues++;
                }
                if (TryToLoadInt(child, "Height", int.MinValue, int.MaxValue, 0, ref temp))
                {
                    rect.Height = temp;
                    nSetValues++;
                }

                child = child.NextSibling;
            }

            if (nSetValues != 4)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Does the same walk as the Rectangle overload, but builds a new PixelRect for each field
        /// found, carrying over the other three from the current rect. Here too rect may be partly
        /// updated when false is returned.
        /// </summary>
        public static bool TryToLoadRectange(XmlNode parent, string nodeName, ref Avalonia.PixelRect rect)
        {
            if (parent.Name != nodeName)
            {
                return false;
            }

            XmlNode child = parent.FirstChild;
            int temp = 0;
            int nSetValues = 0;
            while (child != null)
            {
                if (TryToLoadInt(child, "X", int.MinValue, int.MaxValue, 0, ref temp))
                {
                    rect = new Avalonia.PixelRect(temp, rect.Y, rect.Width, rect.Height);
                    nSetValues++;
                }
                if (TryToLoadInt(child, "Y", int.MinValue, int.MaxValue, 0, ref temp))
                {
                    rect = new Avalonia.PixelRect(rect.X, temp, rect.Width, rect.Height);
                    nSetValues++;
                }
                if (TryToLoadInt(child, "Width", int.MinValue, int.MaxValue, 0, ref temp))
                {
                    rect = new Avalonia.PixelRect(rect.X, rect.Y, temp, rect.Height);
                    nSetValues++;
                }
                if (TryToLoadInt(child, "Height", int.MinValue, int.MaxValue, 0, ref temp))
                {
                    rect = new Avalonia.PixelRect(rect.X, rect.Y, rect.Width, temp);
                    nSetValues++;
                }

                child = child.NextSibling;
            }

            if (nSetValues != 4)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Writes Left and Top as X and Y, and the computed Width and Height, as child elements
        /// directly under parent. TryToLoadSKRect turns these back into the same rect.
        /// </summary>
        public static void SaveSKRect(XmlDocument doc, XmlElement parent, SKRect rect)
        {
            XmlUtils.AppendElement(doc, parent, "X", rect.Left.ToString());
            XmlUtils.AppendElement(doc, parent, "Y", rect.Top.ToString());
            XmlUtils.AppendElement(doc, parent, "Width", rect.Width.ToString());
            XmlUtils.AppendElement(doc, parent, "Height", rect.Height.ToString());
        }

        /// <summary>
        /// Element-creating form of SaveSKRect, with the same four children.
        /// </summary>
        public static void SaveSKRect(XmlDocument doc, XmlElement parent,
            string elemName, SKRect rect)
        {
            XmlElement elem = doc.CreateElement(elemName);
            XmlUtils.AppendElement(doc, elem, "X", rect.Left.ToString());
            XmlUtils.AppendElement(doc, elem, "Y", rect.Top.ToString());
            XmlUtils.AppendElement(doc, elem, "Width", rect.Width.ToString());
            XmlUtils.AppendElement(doc, elem, "Height", rect.Height.ToString());

            parent.AppendChild(elem);
        }

        /// <summary>
        /// Collects X, Y, Width and Height from the children into locals and builds rect only after
        /// all four were counted, so rect is unchanged on failure. The locals right and bottom hold
        /// the Width and Height values, which SKRect.Create takes as a size. For example, X 10, Y
        /// 20, Width 100, Height 50 gives Left 10, Top 20, Right 110, Bottom 70, the rect
        /// SaveSKRect wrote.
        /// </summary>
        public static bool TryToLoadSKRect(XmlNode parent, string nodeName, ref SKRect rect)
        {
            if (parent.Name != nodeName)
            {
                return false;
            }

            XmlNode child = parent.FirstChild;
            int nSetValues = 0;
            float left = 0;
            float top = 0;
            float right = 0;
            float bottom = 0;
            while (child != null)
            {
                // This TryToLoadFloat overload has no default: text that does not parse, or that
                // lies outside min and max, returns false and leaves the local as it was, so such
                // a child is not counted.
                if (TryToLoadFloat(child, "X", float.MinValue, float.MaxValue, ref left))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Y", float.MinValue, float.MaxValue, ref top))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Width", float.MinValue, float.MaxValue, ref right))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Height", float.MinValue, float.MaxValue, ref bottom))
                {
                    nSetValues++;
                }

                child = child.NextSibling;
            }

            if (nSetValues != 4)
            {
                return false;
            }

            rect = SKRect.Create(left, top, right, bottom);
            return true;
        }

        /// <summary>
        /// Reads the same four children as floats and truncates each toward zero when building the
        /// PixelRect, so X 12.7 becomes 12 and -0.5 becomes 0. As in TryToLoadSKRect, right and
        /// bottom carry the Width and Height values, which become the last two arguments of the
        /// PixelRect constructor.
        /// </summary>
        public static bool TryToLoadPixelRect(XmlNode parent, string nodeName, ref Avalonia.PixelRect rect)
        {
            if (parent.Name != nodeName)
            {
                return false;
            }

            XmlNode child = parent.FirstChild;
            int nSetValues = 0;
            float left = 0;
            float top = 0;
            float right = 0;
            float bottom = 0;
            while (child != null)
            {
                if (TryToLoadFloat(child, "X", float.MinValue, float.MaxValue, ref left))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Y", float.MinValue, float.MaxValue, ref top))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Width", float.MinValue, float.MaxValue, ref right))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Height", float.MinValue, float.MaxValue, ref bottom))
                {
                    nSetValues++;
                }

                child = child.NextSibling;
            }

            if (nSetValues != 4)
            {
                return false;
            }

            rect = new Avalonia.PixelRect((int)left, (int)top, (int)right, (int)bottom);
            return true;
        }

        /// <summary>
        /// Writes Width and Height as child elements of parent, the form TryToLoadSKSize expects,
        /// unlike SaveSize, which uses attributes.
        /// </summary>
        public static void SaveSKSize(XmlDocument doc, XmlElement parent, SKSize size)
        {
            XmlUtils.AppendElement(doc, parent, "Width", size.Width.ToString());
            XmlUtils.AppendElement(doc, parent, "Height", size.Height.ToString());
        }

        /// <summary>
        /// Needs exactly two counted children. Width and Height are written into size as they are
        /// found, so on false size may already hold one new value.
        /// </summary>
        public static bool TryToLoadSKSize(XmlNode parent, string nodeName, ref SKSize size)
        {
            if (parent.Name != nodeName)
            {
                return false;
            }

            XmlNode child = parent.FirstChild;
            float temp = 0;
            int nSetValues = 0;
            while (child != null)
            {
                if (TryToLoadFloat(child, "Width", float.MinValue, float.MaxValue, ref temp))
                {
                    size.Width = temp;
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Height", float.MinValue, float.MaxValue, ref temp))
                {
                    size.Height = temp;
                    nSetValues++;
                }

                child = child.NextSibling;
            }

            if (nSetValues != 2)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Creates elemName and fills it with the four child elements through the overload below.
        /// </summary>
        public static void SaveRectangleF(XmlDocument doc, XmlElement parent,
            string elemName, RectangleF rect)
        {
            XmlElement elem = doc.CreateElement(elemName);
            SaveRectangleF(doc, elem, rect);

            parent.AppendChild(elem);
        }

        public static void SaveRectangleF(XmlDocument doc, XmlElement parent,
           RectangleF rect)
        {
            XmlUtils.AppendElement(doc, parent, "X", rect.X.ToString());
            XmlUtils.AppendElement(doc, parent, "Y", rect.Y.ToString());
            XmlUtils.AppendElement(doc, parent, "Width", rect.Width.ToString());
            XmlUtils.AppendElement(doc, parent, "Height", rect.Height.ToString());
        }

        /// <summary>
        /// Creates elemName and fills it with X, Y, Width and Height children from the
        /// Avalonia.Rect through the fill-only overload.
        /// </summary>
        public static void SaveRect(XmlDocument doc, XmlElement parent,
            string elemName, Avalonia.Rect rect)
        {
            XmlElement elem = doc.CreateElement(elemName);
            SaveRect(doc, elem, rect);

            parent.AppendChild(elem);
        }

        public static void SaveRect(XmlDocument doc, XmlElement parent,
            string elemName, SKRect rect)
        {
            XmlElement elem = doc.CreateElement(elemName);
            SaveRect(doc, elem, rect);

            parent.AppendChild(elem);
        }

        /// <summary>
        /// Gives the same output as SaveSKRect, with Left and Top written as X and Y.
        /// </summary>
        public static void SaveRect(XmlDocument doc, XmlElement parent,
            SKRect rect)
        {
            XmlUtils.AppendElement(doc, parent, "X", rect.Left.ToString());
            XmlUtils.AppendElement(doc, parent, "Y", rect.Top.ToString());
            XmlUtils.AppendElement(doc, parent, "Width", rect.Width.ToString());
            XmlUtils.AppendElement(doc, parent, "Height", rect.Height.ToString());
        }

        public static void SaveRect(XmlDocument doc, XmlElement parent,
           Avalonia.Rect rect)
        {
            XmlUtils.AppendElement(doc, parent, "X", rect.X.ToString());
            XmlUtils.AppendElement(doc, parent, "Y", rect.Y.ToString());
            XmlUtils.AppendElement(doc, parent, "Width", rect.Width.ToString());
            XmlUtils.AppendElement(doc, parent, "Height", rect.Height.ToString());
        }

        /// <summary>
        /// PixelRect fields are written directly, as ints.
        /// </summary>
        public static void SaveRect(XmlDocument doc, XmlElement parent,
           Avalonia.PixelRect rect)
        {
            XmlUtils.AppendElement(doc, parent, "X", rect.X.ToString());
            XmlUtils.AppendElement(doc, parent, "Y", rect.Y.ToString());
            XmlUtils.AppendElement(doc, parent, "Width", rect.Width.ToString());
            XmlUtils.AppendElement(doc, parent, "Height", rect.Height.ToString());
        }

        /// <summary>
        /// Writes each counted field straight into rect. Like TryToLoadRectange, it needs exactly
        /// four matches and may leave rect partly changed on false.
        /// </summary>
        public static bool TryToLoadRectangeF(XmlNode parent, string nodeName, ref RectangleF rect)
        {
            if (parent.Name != nodeName)
            {
                return false;
            }

            XmlNode child = parent.FirstChild;
            float temp = 0;
            int nSetValues = 0;
            while (child != null)
            {
                // This TryToLoadFloat overload takes a default: text that float.Parse rejects sets
                // temp to 0 and returns false, and a parsed value is passed through
                // MathUtils.PutToRange with the bounds before it is counted.
                if (TryToLoadFloat(child, "X", float.MinValue, float.MaxValue, 0, ref temp))
                {
                    rect.X = temp;
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Y", float.MinValue, float.MaxValue, 0, ref temp))
                {
                    rect.Y = temp;
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Width", float.MinValue, float.MaxValue, 0, ref temp))
                {
                    rect.Width = temp;
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Height", float.MinValue, float.MaxValue, 0, ref temp))
                {
                    rect.Height = temp;
                    nSetValues++;
                }

                child = child.NextSibling;
            }

            if (nSetValues != 4)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the family name as a FontFamily child and the four style flags, packed into one
        /// number, as a FontStyle child. TryToLoadFont decodes both.
        /// </summary>
        public static void SaveFont(XmlDocument doc, XmlElement parent,
            string fontFamily, bool isBold, bool isItalic, bool isUnderline, bool isStrikeout,
            string elemName)
        {
            XmlElement elem = doc.CreateElement(elemName);
            AppendElement(doc, elem, "FontFamily", fontFamily);
            uint value = 0;
            // The bits are bold 1, italic 2, underline 4 and strikeout 8, so bold plus underline
            // is stored as 5 and all four as 15.
            if (isBold) { value |= 0x1; }
            if (isItalic) { value |= 0x2; }
            if (isUnderline) { value |= 0x4; }
            if (isStrikeout) { value |= 0x8; }
            AppendElement(doc, elem, "FontStyle", value.ToString());

            parent.AppendChild(elem);
        }

        /// <summary>
        /// Gathers the four children into locals and writes rect only when all four were counted,
        /// so rect is unchanged on false. A child that fails to parse sets its local to 0 through
        /// the default argument and is not counted.
        /// </summary>
        public static bool TryToLoadRect(XmlNode parent, string nodeName, ref RectangleF rect)
        {
            if (parent.Name != nodeName)
            {
                return false;
            }

            XmlNode child = parent.FirstChild;
            int nSetValues = 0;
            float temp_left = 0;
            float temp_top = 0;
            float temp_right = 0;
            float temp_bottom = 0;
            while (child != null)
            {
                if (TryToLoadFloat(child, "X", float.MinValue, float.MaxValue, 0, ref temp_left))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Y", float.MinValue, float.MaxValue, 0, ref temp_top))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Width", float.MinValue, float.MaxValue, 0, ref temp_right))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Height", float.MinValue, float.MaxValue, 0, ref temp_bottom))
                {
                    nSetValues++;
                }

                child = child.NextSibling;
            }

            if (nSetValues != 4)
            {
                return false;
            }

            rect.X = temp_left;
            rect.Y = temp_top;
            rect.Width = temp_right;
            rect.Height = temp_bottom;
            return true;
        }

        /// <summary>
        /// Gathers the values as the RectangleF overload does. The floats widen to double for the
        /// Avalonia.Rect constructor, whose last two arguments are width and height.
        /// </summary>
        public static bool TryToLoadRect(XmlNode parent, string nodeName, ref Avalonia.Rect rect)
        {
            if (parent.Name != nodeName)
            {
                return false;
            }

            XmlNode child = parent.FirstChild;
            int nSetValues = 0;
            float temp_left = 0;
            float temp_top = 0;
            float temp_right = 0;
            float temp_bottom = 0;
            while (child != null)
            {
                if (TryToLoadFloat(child, "X", float.MinValue, float.MaxValue, 0, ref temp_left))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Y", float.MinValue, float.MaxValue, 0, ref temp_top))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Width", float.MinValue, float.MaxValue, 0, ref temp_right))
                {
                    nSetValues++;
                }
                if (TryToLoadFloat(child, "Height", float.MinValue, float.MaxValue, 0, ref temp_bottom))
                {
                    nSetValues++;
                }

                child = child.NextSibling;
            }

            if (nSetValues != 4)
            {
                return false;
            }

            rect = new Avalonia.Rect(temp_left, temp_top, temp_right, temp_bottom);
            return true;
        }

        /// <summary>
        /// Resets every out value first, then reads the FontFamily and FontStyle children of
        /// parent; when a name repeats, the last child of that name wins. It returns true when at
        /// least one FontFamily child was seen, even without a FontStyle child, in which case all
        /// the style flags stay false.
        /// </summary>
        public static bool TryToLoadFont(out string outFontFamily, out bool outIsBold, out bool outIsItalic,
            out bool outIsUnderline, out bool outIsStrikeout,
            XmlNode parent, string nodeName)
        {
            outFontFamily = string.Empty;
            outIsBold = false;
            outIsItalic = false;
            outIsUnderline = false;
            outIsStrikeout = false;

            if (parent.Name != nodeName)
            {
                return false;
            }

            XmlNode child = parent.FirstChild;
            int nSetValues = 0;

            string fontFamily = string.Empty;
            float fontSize = 10;
            uint fontStyle;
            int fontRenderingMode = 0;

            while (child != null)
            {
                if (child.Name == "FontFamily")
                {
                    fontFamily = child.InnerText;
                    nSetValues++;
                }
                TryToLoadFloat(child, "FontSize", 0.0f, 10000, 10, ref fontSize);
                fontStyle = 0;
                // FontStyle must parse as a uint; the default overload then passes it through
                // MathUtils.PutToRange with 0 and 15. Each bit maps back to the flag SaveFont set,
                // so 5 gives bold and underline.
                if (TryToLoadUInt32(child, "FontStyle", 0, 15, 0, ref fontStyle))
                {
                    outIsBold = (fontStyle & 0x1) != 0;
                    outIsItalic = (fontStyle & 0x2) != 0;
                    outIsUnderline = (fontStyle & 0x4) != 0;
                    outIsStrikeout = (fontStyle & 0x8) != 0;
                }
                TryToLoadInt(child, "FontRenderingMode", 0, 0, 10000, ref fontRenderingMode);

                child = child.NextSibling;
            }

            // nSetValues counts only FontFamily children, so a node with a style but no family
            // returns false.
            if (nSetValues == 0)
            {
                return false;
            }

            bool isSetted = false;
            try
            {
                outFontFamily = fontFamily;
                isSetted = true;
            }
            catch (System.ArgumentException)
            {
                return false;
            }

            return isSetted;
        }

        /// <summary>
        /// Reads the node's text as an int and reports whether it is a defined value of enumType.
        /// loadedValue keeps the number even when the answer is false, and is 0 when the name
        /// differs or the text does not parse. As in GetEnumAttribute, the values are unboxed as
        /// int.
        /// </summary>
        public static bool TryToLoadEnumAsInt(XmlNode node, string nodeName, Type enumType, out int loadedValue)
        {
            loadedValue = 0;
            if (!TryToLoadInt(node, nodeName, int.MinValue, int.MaxValue, 0, ref loadedValue))
            {
                return false;
            }

            foreach (object val in Enum.GetValues(enumType))
            {
                if ((int)val == loadedValue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Forwards to the strict overload below with the full float range, so only text that does
        /// not parse fails, and value is untouched in that case.
        /// </summary>
        public static bool TryToLoadFloat(XmlNode node, string nodeName, ref float value)
        {
            return TryToLoadFloat(node, nodeName, float.MinValue, float.MaxValue, ref value);
        }

        /// <summary>
        /// Lenient overload: text that float.Parse rejects sets value to defaultValue and returns
        /// false, and a parsed value is handed to MathUtils.PutToRange with min and max and
        /// reported as true. The overload below refuses an out-of-range number instead of adjusting
        /// it.
        /// </summary>
        public static bool TryToLoadFloat(XmlNode node, string nodeName, float min, float max, float defaultValue,
            ref float value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            try
            {
                value = float.Parse(node.InnerText);
            }
            catch (Exception)
            {
                value = defaultValue;
                return false;
            }
            MathUtils.PutToRange(ref value, min, max);
            return true;
        }

        /// <summary>
        /// Strict overload: the text is parsed with TryParse into a local, and value is written
        /// only when MathUtils.IsInRange accepts it. With min 0 and max 1, the text 1.5 returns
        /// false and value keeps its old content.
        /// </summary>
        public static bool TryToLoadFloat(XmlNode node, string nodeName, float min, float max, ref float value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            float strictValue;
            if (!float.TryParse(node.InnerText, out strictValue))
            {
                return false;
            }

            if (MathUtils.IsInRange(strictValue, min, max))
            {
                value = strictValue;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Double counterpart of the strict float loader: value changes only for text that parses
        /// and that MathUtils.IsInRange accepts.
        /// </summary>
        public static bool TryToLoadDouble(XmlNode node, string nodeName, double min, double max, ref double value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            double strictValue;
            if (!double.TryParse(node.InnerText, out strictValue))
            {
                return false;
            }

            if (MathUtils.IsInRange(strictValue, min, max))
            {
                value = strictValue;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// TryParse writes straight into value, so a failed parse leaves the caller's value at 0
        /// before false is returned. A parsed value goes through MathUtils.PutToRange with min and
        /// max.
        /// </summary>
        public static bool TryToLoadInt64(XmlNode node, string nodeName, long min, long max, ref long value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            if (!long.TryParse(node.InnerText, out value))
            {
                return false;
            }

            MathUtils.PutToRange(ref value, min, max);
            return true;
        }

        /// <summary>
        /// int.TryParse already sets value to 0 on failure, and defaultValue then overwrites it, so
        /// text that does not parse yields defaultValue and false. TryToLoadRectange calls it with
        /// a default of 0.
        /// </summary>
        public static bool TryToLoadInt(XmlNode node, string nodeName, int min, int max, int defaultValue,
            ref int value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            if (!int.TryParse(node.InnerText, out value))
            {
                value = defaultValue;
                return false;
            }

            MathUtils.PutToRange(ref value, min, max);
            return true;
        }

        /// <summary>
        /// Without a default, text that does not parse leaves the caller's value at 0, the result
        /// TryParse gives on failure, and returns false.
        /// </summary>
        public static bool TryToLoadInt(XmlNode node, string nodeName, int min, int max,
            ref int value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            if (!int.TryParse(node.InnerText, out value))
            {
                return false;
            }

            MathUtils.PutToRange(ref value, min, max);
            return true;
        }

        /// <summary>
        /// Lenient uint loader: text that does not parse gives defaultValue, and this includes a
        /// negative number such as -1, which uint.TryParse rejects.
        /// </summary>
        public static bool TryToLoadUInt32(XmlNode node, string nodeName, uint min, uint max, uint defaultValue,
            ref uint value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            if (!uint.TryParse(node.InnerText, out value))
            {
                value = defaultValue;
                return false;
            }

            MathUtils.PutToRange(ref value, min, max);
            return true;
        }

        /// <summary>
        /// Strict loader: it parses into a local and assigns only when the number lies inside [min,
        /// max]. The text 70000 fails to parse as UInt16, so the call returns false with value
        /// unchanged.
        /// </summary>
        public static bool TryToLoadUInt16(XmlNode node, string nodeName, UInt16 min, UInt16 max,
            ref UInt16 value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            UInt16 parseValue;
            if (!UInt16.TryParse(node.InnerText, out parseValue) || parseValue < min || max < parseValue)
            {                
                return false;
            }

            value = parseValue;
            return true;
        }

        /// <summary>
        /// Applies the same strict pattern to uint: text that is out of range or does not parse
        /// returns false and keeps value.
        /// </summary>
        public static bool TryToLoadUInt32(XmlNode node, string nodeName, uint min, uint max,
            ref uint value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            uint parseValue;
            if (!uint.TryParse(node.InnerText, out parseValue) || parseValue < min || max < parseValue)
            {
                return false;
            }

            value = parseValue;
            return true;
        }

        /// <summary>
        /// byte.Parse throws for text outside 0..255, such as 256 or -1, and for text that is not a
        /// number; each of these gives defaultValue and false.
        /// </summary>
        public static bool TryToLoadByte(XmlNode node, string nodeName, byte min, byte max,
            byte defaultValue, ref byte value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            try
            {
                value = byte.Parse(node.InnerText);
            }
            catch (Exception)
            {
                value = defaultValue;
                return false;
            }
            MathUtils.PutToRange(ref value, min, max);
            return true;
        }

        /// <summary>
        /// Works like the overload above but has no default, so on any parse exception value is
        /// left as it was.
        /// </summary>
        public static bool TryToLoadByte(XmlNode node, string nodeName, byte min, byte max,
              ref byte value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            try
            {
                value = byte.Parse(node.InnerText);
            }
            catch (Exception)
            {
                return false;
            }
            MathUtils.PutToRange(ref value, min, max);
            return true;
        }

        /// <summary>
        /// Accepts only the exact words true and false, in any letter case. Text with surrounding
        /// white space, or a value such as 1, is neither trimmed nor mapped and gives defaultValue
        /// with false.
        /// </summary>
        public static bool TryToLoadBool(XmlNode node, string nodeName, bool defaultValue, ref bool value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            if (node.InnerText.ToLower() == "true")
            {
                value = true;
                return true;
            }
            else if (node.InnerText.ToLower() == "false")
            {
                value = false;
                return true;
            }
            else
            {
                value = defaultValue;
                return false;
            }
        }

        /// <summary>
        /// Uses the same word test without a default, so any other text returns false and leaves
        /// value unchanged.
        /// </summary>
        public static bool TryToLoadBool(XmlNode node, string nodeName, ref bool value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            if (node.InnerText.ToLower() == "true")
            {
                value = true;
                return true;
            }
            else if (node.InnerText.ToLower() == "false")
            {
                value = false;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the node's text as it is, so an empty element gives an empty string and true.
        /// </summary>
        public static bool TryToLoadString(XmlNode node, string nodeName, ref string value)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            value = node.InnerText;
            return true;
        }

        /// <summary>
        /// Writes the Avalonia color as byte attributes R, G, B and A on a new element.
        /// TryToLoadWPFColor and the Avalonia overload of TryToLoadColor read this form.
        /// </summary>
        public static void SaveWPFColor(XmlDocument doc, XmlElement parent,
            string elemName, Avalonia.Media.Color color)
        {
            XmlElement elem = doc.CreateElement(elemName);
            XmlUtils.AppendAttribute(doc, elem, "R", color.R.ToString());
            XmlUtils.AppendAttribute(doc, elem, "G", color.G.ToString());
            XmlUtils.AppendAttribute(doc, elem, "B", color.B.ToString());
            XmlUtils.AppendAttribute(doc, elem, "A", color.A.ToString());

            parent.AppendChild(elem);
        }

        public static bool TryToLoadWPFColor(XmlNode node, string nodeName,
            ref Avalonia.Media.Color color)
        {
            // color is reset to Transparent before the name test. A call with a node of another
            // name, or with a missing or invalid channel, therefore also leaves the caller with
            // Transparent.
            color = Avalonia.Media.Colors.Transparent;
            if (node.Name != nodeName)
            {
                return false;
            }

            string str;
            byte r, g, b, a;
            // Each channel must exist and parse as a byte, so 256 or 12.5 fails TryParse. The
            // first channel that fails ends the read.
            if (!GetNodeAttribute(node, "R", out str) || !byte.TryParse(str, out r))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "G", out str) || !byte.TryParse(str, out g))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "B", out str) || !byte.TryParse(str, out b))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "A", out str) || !byte.TryParse(str, out a))
            {
                return false;
            }

            // The Avalonia.Media.Color constructor takes alpha first, then red, green and blue.
            color = new Avalonia.Media.Color(a, r, g, b);
            return true;
        }

        /// <summary>
        /// Uses the same R, G, B and A attribute layout for FenbeRa.Performance.Color.
        /// </summary>
        public static void SaveSoltetixColor(XmlDocument doc, XmlElement parent,
            string elemName, FenbeRa.Performance.Color color)
        {
            XmlElement elem = doc.CreateElement(elemName);
            XmlUtils.AppendAttribute(doc, elem, "R", color.R.ToString());
            XmlUtils.AppendAttribute(doc, elem, "G", color.G.ToString());
            XmlUtils.AppendAttribute(doc, elem, "B", color.B.ToString());
            XmlUtils.AppendAttribute(doc, elem, "A", color.A.ToString());

            parent.AppendChild(elem);
        }

        /// <summary>
        /// Unlike TryToLoadWPFColor, this leaves color untouched when the name does not match or a
        /// channel fails. All four channels are required, and they are passed to FromArgb with
        /// alpha first.
        /// </summary>
        public static bool TryToLoadSoltetixColor(XmlNode node, string nodeName, ref FenbeRa.Performance.Color color)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            string str;
            byte r, g, b, a;
            if (!GetNodeAttribute(node, "R", out str) || !byte.TryParse(str, out r))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "G", out str) || !byte.TryParse(str, out g))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "B", out str) || !byte.TryParse(str, out b))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "A", out str) || !byte.TryParse(str, out a))
            {
                return false;
            }

            color = FenbeRa.Performance.Color.FromArgb(a, r, g, b);
            return true;
        }

        public static void SaveSoltetixColor(XmlDocument doc, XmlElement parent, FenbeRa.Performance.Color color)
        {
            XmlUtils.AppendAttribute(doc, parent, "R", color.R.ToString());
            XmlUtils.AppendAttribute(doc, parent, "G", color.G.ToString());
            XmlUtils.AppendAttribute(doc, parent, "B", color.B.ToString());
            XmlUtils.AppendAttribute(doc, parent, "A", color.A.ToString());
        }

        /// <summary>
        /// Writes the five channels R, G, B, W and A as attributes, and TryToLoadRGBWColor reads
        /// them back.
        /// </summary>
        public static void SaveRGBWColor(XmlDocument doc, XmlElement parent,
            string elemName, ColorRGBW color)
        {
            XmlElement elem = doc.CreateElement(elemName);
            XmlUtils.AppendAttribute(doc, elem, "R", color.R.ToString());
            XmlUtils.AppendAttribute(doc, elem, "G", color.G.ToString());
            XmlUtils.AppendAttribute(doc, elem, "B", color.B.ToString());
            XmlUtils.AppendAttribute(doc, elem, "W", color.W.ToString());
            XmlUtils.AppendAttribute(doc, elem, "A", color.A.ToString());

            parent.AppendChild(elem);
        }

        /// <summary>
        /// R, G, B and A must all parse as bytes, or false is returned with color unchanged; W is
        /// optional.
        /// </summary>
        public static bool TryToLoadRGBWColor(XmlNode node, string nodeName, ref ColorRGBW color)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            string str;
            byte r, g, b, a;
            if (!GetNodeAttribute(node, "R", out str) || !byte.TryParse(str, out r))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "G", out str) || !byte.TryParse(str, out g))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "B", out str) || !byte.TryParse(str, out b))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "A", out str) || !byte.TryParse(str, out a))
            {
                return false;
            }

            // A missing W stays 0. A W that fails TryParse is also 0, because TryParse sets its
            // result to 0 on failure. A color loaded from a plain R, G, B, A element therefore has
            // W 0.
            byte w = 0;
            if (GetNodeAttribute(node, "W", out str))
            {
                byte.TryParse(str, out w);
            }

            color = new ColorRGBW(r, g, b, w, a);
            return true;
        }

        /// <summary>
        /// Attribute-only form of SaveRGBWColor, which writes onto parent itself.
        /// </summary>
        public static void SaveRGBWColor(XmlDocument doc, XmlElement parent, ColorRGBW color)
        {
            XmlUtils.AppendAttribute(doc, parent, "R", color.R.ToString());
            XmlUtils.AppendAttribute(doc, parent, "G", color.G.ToString());
            XmlUtils.AppendAttribute(doc, parent, "B", color.B.ToString());
            XmlUtils.AppendAttribute(doc, parent, "W", color.W.ToString());
            XmlUtils.AppendAttribute(doc, parent, "A", color.A.ToString());
        }

        /// <summary>
        /// SKColor's Red, Green, Blue and Alpha are written under the short names R, G, B and A,
        /// which the SKColor overload of TryToLoadColor reads.
        /// </summary>
        public static void SaveColor(XmlDocument doc, XmlElement parent,
            string elemName, SKColor color)
        {
            XmlElement elem = doc.CreateElement(elemName);
            XmlUtils.AppendAttribute(doc, elem, "R", color.Red.ToString());
            XmlUtils.AppendAttribute(doc, elem, "G", color.Green.ToString());
            XmlUtils.AppendAttribute(doc, elem, "B", color.Blue.ToString());
            XmlUtils.AppendAttribute(doc, elem, "A", color.Alpha.ToString());

            parent.AppendChild(elem);
        }

        /// <summary>
        /// This overload and the System.Drawing one below write onto parent directly instead of
        /// creating an element.
        /// </summary>
        public static void SaveColor(XmlDocument doc, XmlElement parent, Avalonia.Media.Color color)
        {
            XmlUtils.AppendAttribute(doc, parent, "R", color.R.ToString());
            XmlUtils.AppendAttribute(doc, parent, "G", color.G.ToString());
            XmlUtils.AppendAttribute(doc, parent, "B", color.B.ToString());
            XmlUtils.AppendAttribute(doc, parent, "A", color.A.ToString());
        }

        public static void SaveColor(XmlDocument doc, XmlElement parent, System.Drawing.Color color)
        {
            XmlUtils.AppendAttribute(doc, parent, "R", color.R.ToString());
            XmlUtils.AppendAttribute(doc, parent, "G", color.G.ToString());
            XmlUtils.AppendAttribute(doc, parent, "B", color.B.ToString());
            XmlUtils.AppendAttribute(doc, parent, "A", color.A.ToString());
        }

        /// <summary>
        /// Gives the same output as SaveRGBWColor, including the W attribute.
        /// </summary>
        public static void SaveColor(XmlDocument doc, XmlElement parent,
            string elemName, ColorRGBW color)
        {
            XmlElement elem = doc.CreateElement(elemName);
            XmlUtils.AppendAttribute(doc, elem, "R", color.R.ToString());
            XmlUtils.AppendAttribute(doc, elem, "G", color.G.ToString());
            XmlUtils.AppendAttribute(doc, elem, "B", color.B.ToString());
            XmlUtils.AppendAttribute(doc, elem, "W", color.W.ToString());
            XmlUtils.AppendAttribute(doc, elem, "A", color.A.ToString());

            parent.AppendChild(elem);
        }

        /// <summary>
        /// All four channels are required. The SKColor constructor takes red, green and blue, with
        /// alpha last, while the Avalonia constructor in the next overload takes alpha first.
        /// </summary>
        public static bool TryToLoadColor(XmlNode node, string nodeName, ref SKColor color)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            string str;
            byte r, g, b, a;
            if (!GetNodeAttribute(node, "R", out str) || !byte.TryParse(str, out r))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "G", out str) || !byte.TryParse(str, out g))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "B", out str) || !byte.TryParse(str, out b))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "A", out str) || !byte.TryParse(str, out a))
            {
                return false;
            }

            color = new SKColor(r, g, b, a);
            return true;
        }

        /// <summary>
        /// Checks the attributes as the SKColor overload does, and leaves color as it was on
        /// failure, unlike TryToLoadWPFColor, which resets it first.
        /// </summary>
        public static bool TryToLoadColor(XmlNode node, string nodeName, ref Avalonia.Media.Color color)
        {
            if (node.Name != nodeName)
            {
                return false;
            }

            string str;
            byte r, g, b, a;
            if (!GetNodeAttribute(node, "R", out str) || !byte.TryParse(str, out r))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "G", out str) || !byte.TryParse(str, out g))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "B", out str) || !byte.TryParse(str, out b))
            {
                return false;
            }
            if (!GetNodeAttribute(node, "A", out str) || !byte.TryParse(str, out a))
            {
                return false;
            }
            
            color = new Avalonia.Media.Color(a, r, g, b);
            return true;
        }

        /// <summary>
        /// ToBinary packs the ticks and the DateTimeKind into one long, which is written as decimal
        /// text in a new element. TryToLoadDateTime restores it with FromBinary.
        /// </summary>
        public static void SaveDateTime(XmlDocument doc, XmlElement parent, string elemName, DateTime dateTime)
        {
            AppendElement(doc, parent, elemName, dateTime.ToBinary().ToString());
        }

        /// <summary>
        /// Returns false, with dateTime unchanged, when the name differs or the text is not a long.
        /// </summary>
        public static bool TryToLoadDateTime(XmlNode node, string elemName, ref DateTime dateTime)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            long value = 0;
            if (!long.TryParse(node.InnerText, out value))
            {
                return false;
            }

            dateTime = DateTime.FromBinary(value);
            return true;
        }

        /// <summary>
        /// Writes the same ToBinary number as a DateTime attribute on parent, which
        /// TryToLoadDateTimeFromAttribute reads.
        /// </summary>
        public static void SaveDateTimeAsAttribute(XmlDocument doc, XmlElement parent, DateTime dateTime)
        {
            AppendAttribute(doc, parent, "DateTime", dateTime.ToBinary().ToString());
        }

        /// <summary>
        /// Requires the DateTime attribute to exist and to parse as a long; only then is dateTime
        /// replaced.
        /// </summary>
        public static bool TryToLoadDateTimeFromAttribute(XmlNode node, string elemName, ref DateTime dateTime)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            string str;
            long val = 0;
            if (!GetNodeAttribute(node, "DateTime", out str) || !long.TryParse(str, out val))
            {
                return false;
            }

            dateTime = DateTime.FromBinary(val);
            return true;
        }

        /// <summary>
        /// Stores the length as an attribute and the bytes as Base64 text, so {1, 2, 3} gives
        /// Length 3 and the text AQID. Setting InnerText replaces any child nodes parent already
        /// had, so parent should hold nothing else.
        /// </summary>
        public static void SaveByteArray(XmlDocument doc, XmlElement parent, byte[] data)
        {
            AppendAttribute(doc, parent, "Length", data.Length.ToString());
            parent.InnerText = Convert.ToBase64String(data);
        }

        /// <summary>
        /// Requires a Length attribute greater than zero, so an empty array saved with Length 0
        /// loads as false. int.Parse throws on a Length that is not a number, and FromBase64String
        /// throws on text that is not Base64.
        /// </summary>
        public static bool TryToLoadByteArray(XmlNode node, string elemName, ref byte[] data)
        {
            if (node.Name != elemName)
            {
                return false;
            }

            string str;
            if (!GetNodeAttribute(node, "Length", out str))
            {
                return false;
            }

            int length = int.Parse(str);
            if (length <= 0)
            {
                return false;
            }

            // data is replaced before the length check, so a mismatch returns false with data
            // already holding the decoded bytes.
            data = Convert.FromBase64String(node.InnerText);
            if (length != data.Length)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first direct child whose name equals elemName exactly, or null when there is
        /// none; deeper descendants are not searched.
        /// </summary>
        public static XmlNode FindChildNode(XmlNode parent, string elemName)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.Name == elemName)
                {
                    return child;
                }
            }
            return null;
        }
    }    
}
