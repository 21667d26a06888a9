/*
 * Serializes an object graph into XML elements by reflection. Save walks the object's type chain,
 * and for each field marked XmlSoltetixSerialized writes an element named by the attribute.
 * TrySaveValType handles the leaf types it knows, and anything else is saved by calling Save again
 * on a child element. Collections become one element per item, optionally wrapped in a container
 * element. All calls share one SimpleLog, and Save throws with the log text when any field failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Log;
using SkiaSharp;

namespace FenbeRa.Xml
{
    public static class XmlSaveObject
    {
        /// <summary>
        /// Creates nodeName in the save file's document, fills it with Save, and appends it to
        /// parent only after Save returns true; a failed Save throws, so parent is not touched then
        /// either.
        /// </summary>
        public static bool CreateElemAndSave(object o, string nodeName, XmlSaveFile saveFile, XmlElement parent, SimpleLog sl = null)
        {
            XmlElement saveElem = saveFile.XmlDoc.CreateElement(nodeName);
            if (Save(o, saveFile, saveElem, sl))
            {
                parent.AppendChild(saveElem);
                return true;
            }
            return false;
        }
        /// <summary>
        /// A generic "save it all" function ... uses reflection to identify elements to be saved, which currently all need the custom attribute "SoltetixSerialized" to
        /// be included.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="saveFile"></param>
        /// <param name="parent"></param>
        /// <param name="sl"></param>
        /// <returns></returns>
        public static bool Save(object o, XmlSaveFile saveFile, XmlElement parent, SimpleLog sl = null)
        {
            // A null object writes nothing and counts as success.
            if (o == null)
            {
                return true;
            }

            // A log is created only at the top call; recursive calls pass it down, so messages
            // from nested objects collect in one place.
            if (sl == null)
            {
                sl = new SimpleLog();
            }

            //a = new attr
            XmlSoltetixSerialized a;
            // The walk starts at the runtime type and climbs BaseType until Object, so fields
            // declared in base classes are saved too.
            Type oWorker = o.GetType();
            XmlElement grandChild;
            bool success = true;

            //We go up to Object so we can get all base classes properties, and by going deep, go through all fields.
            for (; oWorker != typeof(Object); oWorker = oWorker.BaseType)
            {
                // At each level only fields carrying the attribute are kept, public or not; static
                // fields are skipped.
                IEnumerable<FieldInfo> fields = oWorker.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Where(fld => Attribute.IsDefined(fld, typeof(XmlSoltetixSerialized)));
                object val;
                XmlElement child;
                XmlElement child1;
                bool anyFieldFound = false;
                foreach (FieldInfo fi in fields)
                {
                    anyFieldFound = true;                               //Lets us know we found at least one property to bring back, else we error that out!
                    a = (XmlSoltetixSerialized)fi.GetCustomAttribute(typeof(XmlSoltetixSerialized));       //a = attributes info i.e. format ... XMLSoltetixSerialized
                    // When no SaveName is given, the field name is written into the attribute
                    // instance and used as the element name.
                    if (String.IsNullOrEmpty(a.SaveName))
                    {
                        a.SaveName = fi.Name;                           //This defaults to the field name if no name for the save element set in the format (a)
                    }

                    val = fi.GetValue(o);

                    // Null field values produce no element at all.
                    if (val != null)
                    {
                        Type valType = val.GetType();
                        if (TypeUtils.IsEnumerableType(valType))        //If its a collection we do stuff....i.e <selections><selection><selection>...not <selection><selection>
                        {
                            // Example: SaveName "Selections" with ChildName "Selection" and three
                            // items gives one <Selections> element holding three <Selection>
                            // elements; with no ChildName the three items are written straight
                            // into parent as three <Selections> siblings.
                            XmlElement currParent = parent;
                            string childName = a.SaveName;
                            if (!String.IsNullOrEmpty(a.ChildName))
                            {
                                currParent = (XmlElement)saveFile.XmlDoc.CreateElement(a.SaveName);
                                parent.AppendChild(currParent);
                                childName = a.ChildName;
                            }

                            IEnumerable items = (IEnumerable)fi.GetValue(o);
                            if (items != null)
                            {
                                foreach (object obj in items)
                                {
                                    child = (XmlElement)saveFile.XmlDoc.CreateElement(childName);
                                    // A null item still gets an empty element, so the item count
                                    // and order are kept in the output.
                                    if (obj == null)
                                    {
                                        currParent.AppendChild(child);
                                        continue;
                                    }
                                    // Items that TrySaveValType can't handle are saved as nested
                                    // objects into the same item element.
                                    if (!TrySaveValType(obj, saveFile, child, a, sl))
                                    {
                                        if (obj.GetType().IsAbstract)
                                        {
                                            child.SetAttribute("ConcreteClass", obj.GetType().Name);
                                        }
                                        // A failed item is logged and left out, and the loop moves
                                        // on to the next item.
                                        if (!Save(obj, saveFile, child, sl))
                                        {
                                            success = false;
                                            sl.Error("Problem saving obj of collection, item: " + a.SaveName + " type: " + obj.GetType().ToString());
                                            continue;
                                        }
                                    }
                                    currParent.AppendChild(child);
                                }
                            }
                        }
                        else        //i.e. not an enumerable (array, list, etc.)
                        {
                            child = (XmlElement)saveFile.XmlDoc.CreateElement(a.SaveName);
                            if (child == null)
                            {
                                parent.AppendChild(child);
                                continue;
                            }

                            // Leaf types are written directly into child; otherwise the value is
                            // saved as a nested object into a new element of the same name, which
                            // is added only if that nested Save succeeds.
                            if (TrySaveValType(val, saveFile, child, a, sl))
                            {
                                parent.AppendChild(child);
                            }
                            else
                            {
                                child1 = (XmlElement)saveFile.XmlDoc.CreateElement(a.SaveName);
                                if (child1 == null)
                                {
                                    parent.AppendChild(child1);
                                    continue;
                                }
                                if (Save(val, saveFile, child1, sl))
                                {
                                    parent.AppendChild(child1);
                                }
                                else
                                {
                                    success = false;
                                    sl.Error("Problem saving value, item: " + a.SaveName + " type: " + valType.ToString());
                                }
                            }
                        }
                    }
                }
                // A level with no marked fields is only logged; it does not set success to false,
                // so on its own it causes no exception.
                if (!anyFieldFound)
                {
                    sl.Error("No Fields in the custom Set found in: " + oWorker.ToString());
                }
            }
            // Failures are reported by throwing with the full log text, so a normal return from
            // Save always returns true.
            if (!success)
            {
                throw new Exception(sl.ToString());
            }

            return success;
        }
        /// <summary>
        /// Tries the known leaf types in order and writes obj into child, returning false for any
        /// other type so the caller recurses into it. IXmlSaveLoad is checked first, so a type that
        /// implements it uses its own Save even if it would match a later case. The cases after the
        /// numeric check compare the exact runtime type.
        /// </summary>
        private static bool TrySaveValType(object obj, XmlSaveFile saveFile, XmlElement child, XmlSoltetixSerialized a, SimpleLog sl)
        {

            Type type = obj.GetType();
            if (obj is IXmlSaveLoad)
            {
                ((IXmlSaveLoad)obj).Save(saveFile, child);
            }
            else if (TypeUtils.IsNumericType(type))
            {
                // Numbers, bools, strings and IP addresses are stored as their ToString text; for
                // numbers that text follows the current thread culture.
                child.InnerText = obj.ToString();
            }
            else if (type == typeof(SKPoint))
            {
                XmlUtils.SaveSKPoint(saveFile.XmlDoc, child, (SKPoint)obj);
            }
            else if (type == typeof(SKRect))
            {
                XmlUtils.SaveSKRect(saveFile.XmlDoc, child, (SKRect)obj);
            }
            else if (type == typeof(SKSize))
            {
                XmlUtils.SaveSKSize(saveFile.XmlDoc, child, (SKSize)obj);
            }
            else if (type == typeof(System.Drawing.RectangleF))
            {
                XmlUtils.SaveRectangleF(saveFile.XmlDoc, child, (System.Drawing.RectangleF)obj);
            }
            else if (type == typeof(System.Drawing.PointF))
            {
                XmlUtils.SavePointF(saveFile.XmlDoc, child, (System.Drawing.PointF)obj);
            }
            else if (type == typeof(System.Drawing.Point))
            {
                XmlUtils.SavePoint(saveFile.XmlDoc, child, (System.Drawing.Point)obj);
            }
            else if (type == typeof(System.Drawing.Color))
            {
                XmlUtils.SaveColor(saveFile.XmlDoc, child, (System.Drawing.Color)obj);
            }
            else if (type == typeof(System.Net.IPAddress))
            {
                child.InnerText = obj.ToString();
            }
            else if (type == typeof(FenbeRa.Performance.Color))
            {
                XmlUtils.SaveSoltetixColor(saveFile.XmlDoc, child, (FenbeRa.Performance.Color)obj);
            }
            else if (type == typeof(ColorRGBW))
            {
                XmlUtils.SaveRGBWColor(saveFile.XmlDoc, child, (ColorRGBW)obj);
            }
            else if (type == typeof(bool))
            {
                child.InnerText = obj.ToString();
            }
            else if (type == typeof(String))
            {
                child.InnerText = obj.ToString();
            }
            else if (type == typeof(DateTime))
            {
                XmlUtils.SaveDateTimeAsAttribute(saveFile.XmlDoc, child, (DateTime)obj);
            }
            else
            {
                // Unrecognised types leave child untouched.
                return false;
            }
            return true;
        }
    }
}
