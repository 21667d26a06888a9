/*
 * Fills an object's fields that carry XmlSoltetixSerialized from the child nodes of an XmlNode,
 * using reflection. Load walks the runtime type and each base type. For each level it resets array
 * and List<> fields, matches each child node name against the field's SaveName, and hands the node
 * to LoadToEnumerable (list, then array) or to LoadToValue. LoadToValue converts by type:
 * IXmlSaveLoad objects, enums, numbers with range checks, geometry and colour types through
 * XmlUtils, bool, string, IPAddress, DateTime, and anything else by a recursive Load. One
 * SimpleLog collects errors across the recursion, and missing required fields raise an exception
 * whose message is that log. The second region offers a variant that writes straight into the
 * field and loads collection elements through Load.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Xml;
using FenbeRa.SystemUtils.Log;
using FenbeRa.SystemUtils;
using FenbeRa.Performance;
using SkiaSharp;

namespace FenbeRa.Xml
{
    public static class XmlLoadObject
    {
        /// <summary>
        /// Fills the fields of o that carry XmlSoltetixSerialized from the child nodes of parent,
        /// walking from the runtime type up through each base type. A missing required field throws
        /// with the whole log text rather than returning false; the return value is false only when
        /// InitAfterLoad reports failure.
        /// </summary>
        public static bool Load(object o, XmlLoadFile xlf, XmlNode parent, SimpleLog sl = null)
        {
            // A log is created only at the top call; recursive calls through LoadToValue reuse it,
            // so the exception text thrown below holds every error logged so far in the whole
            // tree.
            if (sl == null)
            {
                sl = new SimpleLog();
            }

            // InitBeforeLoad runs before any collection field is reset or filled.
            if (o is IXmlLoadObjectInitBefore)
            {
                ((IXmlLoadObjectInitBefore)o).InitBeforeLoad();
            }
            
            // Without BindingFlags.DeclaredOnly, public fields declared in a base class are
            // returned again when the loop reaches that base. Such fields are reset and filled
            // once per level, and the last pass loads them again from the same nodes.
            Type t = o.GetType();

            // ok stays true unless a required field is missing, and that case throws before the
            // next level, so after the loop ok is always true.
            bool ok = true;
            while (t != typeof(object))
            {
                // fi is a deferred query, so each of the three loops below runs GetFields and the
                // attribute filter again.
                IEnumerable<FieldInfo> fi = t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
                    .Where(x => Attribute.IsDefined(x, typeof(XmlSoltetixSerialized)));

                foreach (FieldInfo f in fi)
                {
                    // An array field is replaced by an empty array of its element type so that
                    // TryToLoadToArray appends from length zero. Array.Clear also sets every
                    // element of the old instance to its default, which anything else holding that
                    // array will see.
                    if (f.FieldType.IsArray == true)
                    {
                        Array test = (Array)f.GetValue(o);
                        Array newArray = Array.CreateInstance(f.FieldType.GetElementType(), 0);
                        if (test != null)
                        {
                            Array.Clear(test, 0, test.Length);
                        }
                        f.SetValue(o, newArray);
                    }

                    // Only List<T> fields get a fresh empty list; TryLoadToList adds to whatever
                    // list the field already holds and returns false when the field is null.
                    if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        Type elementType = f.FieldType.GetGenericArguments()[0];
                        Type newListType = typeof(List<>).MakeGenericType(elementType);
                        f.SetValue(o, Activator.CreateInstance(newListType));
                    }
                }

                // Records which fields matched a node at this level. found.Contains below goes
                // through Attribute.Equals, which compares attribute field values rather than
                // references, so a freshly fetched attribute instance still matches once its
                // SaveName is defaulted the same way.
                List<XmlSoltetixSerialized> found = new List<XmlSoltetixSerialized>();

                // now over each sub node
                foreach (XmlNode curr in parent.ChildNodes)
                {
                    // now over field that are defined
                    foreach (FieldInfo f in fi)
                    {
                        // Fetched once per node and field pair; the SaveName set just below lives
                        // only on this instance, which is why the required check repeats the
                        // defaulting.
                        XmlSoltetixSerialized atr = (XmlSoltetixSerialized)Attribute.GetCustomAttribute(f, typeof(XmlSoltetixSerialized));

                        // set the save name to the field name if it does not have it's own (used when no need to specify for eg. int
                        if (string.IsNullOrEmpty(atr.SaveName))
                        {
                            atr.SaveName = f.Name;
                        }

                        // does the first sub node match?
                        if (atr.SaveName == curr.Name)
                        {
                            // Added as soon as the name matches, before loading, so a field whose
                            // value later fails to load still counts as found for the required
                            // check.
                            found.Add(atr);

                            if (TypeUtils.IsEnumerableType(f.FieldType))
                            {
                                // With a ChildName, each child of the matched node with that name
                                // becomes one element and other children are ignored. For SaveName
                                // "Items" and ChildName "Item", <Items><Item/><Item/></Items> adds
                                // two elements. Without a ChildName, the matched node itself is
                                // one element, so repeated <Items> nodes add one each.
                                if (!string.IsNullOrEmpty(atr.ChildName))
                                {
                                    // if yes, does it have sub nodes?
                                    foreach (XmlNode child in curr.ChildNodes)
                                    {
                                        if (child.Name != atr.ChildName)
                                        {
                                            continue;
                                        }

                                        // yes, try to load it
                                        if (!LoadToEnumerable(o, f, xlf, child, atr, sl))
                                        {
                                            // A failed element is logged and skipped; loading goes
                                            // on with the next child.
                                            sl.Error(Strings.Oh0022 + atr.SaveName);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!LoadToEnumerable(o, f, xlf, curr, atr, sl))
                                    {
                                        sl.Error(Strings.Oh0022 + atr.SaveName);
                                    }
                                }
                            }
                            else
                            {
                                // if no,
                                // try to load it to value
                                object loadedObject = LoadToValue(f.FieldType, atr, xlf, curr, sl);
                                // On failure the field keeps whatever value it had, and the loop
                                // moves on to the next field.
                                if (loadedObject == null)
                                {
                                    sl.Error(Strings.Oh0023 + atr.SaveName);
                                    continue;
                                }

                                // LoadToValue returns a boxed value whose type must match the
                                // field, or FieldInfo.SetValue throws.
                                f.SetValue(o, loadedObject);
                            }
                        }
                    }
                }

                // checking if all the required fields have actually been filled out (except collections - they are always filled out automatically)
                foreach (FieldInfo f in fi)
                {
                    // for thos that are required
                    XmlSoltetixSerialized atr = (XmlSoltetixSerialized)Attribute.GetCustomAttribute(f, typeof(XmlSoltetixSerialized));
                    // Optional fields are never reported, even when no node matched them.
                    if (atr.IsRequired == false)
                    {
                        continue;
                    }

                    // Defaulted the same way as in the node loop so the Equals check against the
                    // stored instances compares equal SaveName values.
                    if (string.IsNullOrEmpty(atr.SaveName))
                    {
                        atr.SaveName = f.Name;
                    }

                    // check if it is in the found list
                    if (found.Contains(atr))
                    {
                        continue;
                    }

                    // Every missing required field at this level is logged before the throw, so
                    // the message lists all of them at once.
                    ok = false;
                    sl.Error(Strings.Oh0024 + atr.SaveName);
                }

                if (ok == false)
                {
                    // The exception carries the whole log text, including errors logged earlier
                    // for other fields or nested objects; base-type levels above this one are not
                    // processed.
                    throw new Exception(sl.ToString());
                }

                // The next pass handles the base type; the loop ends when System.Object is
                // reached.
                t = t.BaseType;
            }

            if (o is IXmlLoadObjectInitAfter)
            {
                // Runs once after all levels are loaded; its result becomes the method's return
                // value, otherwise true is returned.
                ok = ((IXmlLoadObjectInitAfter)o).InitAfterLoad();
            }

            return ok;
        }

        #region Only one specific, with childs

        /// <summary>
        /// Loads the node as one element of a list or array field.
        /// </summary>
        /// <param name="o">The object holding the field.</param>
        /// <param name="fi">The field.</param>
        /// <param name="xlf">The load file.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="xss">The serialization attribute.</param>
        /// <param name="sl">The log.</param>
        /// <returns></returns>
        static bool LoadToEnumerable(object o, FieldInfo fi, XmlLoadFile xlf, XmlNode parent, XmlSoltetixSerialized xss, SimpleLog sl)
        {
            // Arrays also implement IList, but an array type has no generic arguments, so
            // TryLoadToList returns false for them and the array path runs next. A failed list
            // element is logged there and again below.
            if (TryLoadToList(fi.GetValue(o), xlf, parent, xss, sl))
            {
                return true;
            }

            if (TryToLoadToArray(o, fi, xlf, parent, xss, sl))
            {
                return true;
            }

            sl.Error(Strings.Oh0025 + xss.SaveName);
            return false;
        }

        /// <summary>
        /// Loads the node as a value and adds it to the list.
        /// </summary>
        /// <param name="v">The list.</param>
        /// <param name="xlf">The load file.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="xss">The serialization attribute.</param>
        /// <param name="sl">The log.</param>
        /// <returns></returns>
        static bool TryLoadToList(object v, XmlLoadFile xlf, XmlNode parent, XmlSoltetixSerialized xss, SimpleLog sl)
        {
            IList list = v as IList;
            if (list == null)
            {
                return false;
            }

            // The first generic argument is taken as the element type; for List<T> this is T.
            Type[] args = v.GetType().GetGenericArguments();
            if (args.Length == 0)
            {
                return false;
            }

            Type type = args[0];

            // The element goes through the same type dispatch as a single field, so nested objects
            // inside lists load recursively.
            object val = LoadToValue(type, xss, xlf, parent, sl);
            if (val == null)
            {
                sl.Error(Strings.Oh0044 + type.ToString() + Strings.Oh0046 + xss.SaveName);
                return false;
            }

            list.Add(val);
            return true;
        }

        /// <summary>
        /// Loads the node as a value and appends it to the array field.
        /// </summary>
        /// <param name="o">The object holding the field.</param>
        /// <param name="fi">The field.</param>
        /// <param name="xlf">The load file.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="xss">The serialization attribute.</param>
        /// <param name="sl">The log.</param>
        /// <returns></returns>
        static bool TryToLoadToArray(object o, FieldInfo fi, XmlLoadFile xlf, XmlNode parent, XmlSoltetixSerialized xss, SimpleLog sl)
        {
            if (fi.FieldType.IsArray == false)
            {
                return false;
            }

            // The element type drives LoadToValue, so arrays of numbers, enums or nested objects
            // use the same rules as single fields.
            Type type = fi.FieldType.GetElementType();

            object val = LoadToValue(type, xss, xlf, parent, sl);
            if (val == null)
            {
                sl.Error(Strings.Oh0044 + type.ToString() + Strings.Oh0046 + xss.SaveName);
                return false;
            }

            // copy the values
            Array a = (Array)fi.GetValue(o);

            // The array grows by one per appended element: with 3 existing elements a length-4
            // array is created, 0..2 are copied and the new value goes to index 3. Loading n
            // elements therefore copies on the order of n² items.
            int length = 1;
            if (a != null)
            {
                length += a.Length;
            }

            Array newArray = Array.CreateInstance(type, length);
            if (a != null)
            {
                a.CopyTo(newArray, 0);
            }
            newArray.SetValue(val, length - 1);

            fi.SetValue(o, newArray);
            return true;
        }

        /// <summary>
        /// Loads to value.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        static object LoadToValue(Type type, XmlSoltetixSerialized xss, XmlLoadFile xlf, XmlNode parent, SimpleLog sl)
        {
            object val;

            // IXmlSaveLoad types are built with Activator.CreateInstance, which needs a
            // parameterless constructor, and then read themselves from the node.
            if (typeof(IXmlSaveLoad).IsAssignableFrom(type))
            {
                IXmlSaveLoad x = Activator.CreateInstance(type) as IXmlSaveLoad;
                if (x == null)
                {
                    return null;   
                }
          
                // Returns null without a log entry; the caller logs the failure.
                if (!x.Load(xlf, parent))
                {
                    return null;
                }

                return x;
            }

            if (type.IsEnum == true)
            {
                // Comma-separated names are parsed one by one and OR-ed together: with A = 1 and B
                // = 4, "A,B" yields 5. Empty text gives one empty part, which Enum.Parse rejects,
                // so the result is null.
                string[] flags = parent.InnerText.Split(new char[] { ',' });
                int e_res = 0;

                for (int f = 0; f < flags.Length; ++f)
                {
                    try
                    {
                        // Unboxing to int works only when the enum's underlying type is int;
                        // otherwise the cast throws, and the catch below logs it and returns null.
                        int res = (int)Enum.Parse(type, flags[f]);
                        e_res = e_res | res;
                    }
                    catch (Exception e)
                    {
                        sl.Error(e.ToString());
                        return null;
                    }
                }

                return Enum.ToObject(type, e_res);
            }

            if (TypeUtils.IsNumericType(type) == true)
            {
                // long is parsed directly rather than through double, which keeps values beyond
                // 2^53 exact.
                if (type == typeof(long))
                {
                    long l = long.MinValue;

                    // The TryParse result is not checked; on failure it sets l to 0, which then
                    // goes through the range check like any parsed value.
                    long.TryParse(parent.InnerText, out l);

                    // Out-of-range values are replaced by DefaultValue and reported only as Info,
                    // so the load still succeeds.
                    if (l < xss.MinValue || xss.MaxValue < l)
                    {
                        sl.Info(Strings.Oh0026 + xss.SaveName + Strings.Oh0027 + l.ToString() + Strings.Oh0028 + xss.DefaultValue.ToString());
                        l = (long)xss.DefaultValue;
                    }

                    return l;
                }

                double d = double.NaN;

                // Other numeric types are parsed as double using the current culture, so the
                // decimal separator follows the machine's settings; text that doesn't parse
                // returns null.
                if (!double.TryParse(parent.InnerText, out d))
                {
                    return null;
                }

                // With MinValue 0, MaxValue 100 and text "150", the value is logged and replaced
                // by DefaultValue.
                if (d < xss.MinValue || xss.MaxValue < d)
                {
                    sl.Info(Strings.Oh0026 + xss.SaveName + Strings.Oh0027 + d.ToString() + Strings.Oh0028 + xss.DefaultValue.ToString());
                    d = (double)xss.DefaultValue;
                }
                
                // For integer types Convert.ChangeType rounds to the nearest value, with halves
                // going to even (2.5 becomes 2). It throws OverflowException when the value
                // doesn't fit, and that is not caught here.
                return Convert.ChangeType(d, type);
            }

            // Each structured type below is read by its XmlUtils helper from the node using
            // SaveName; a helper failure is logged and gives null.
            if (type == typeof(Point))
            {
                Point p = new Point();

                if (XmlUtils.TryToLoadPoint(parent, xss.SaveName, ref p) == false)
                {
                    sl.Error(Strings.Oh0029 + xss.SaveName);
                    return null;
                }

                return p;
            }

            if (type == typeof(SKPoint))
            {
                SKPoint p = new SKPoint();

                if (XmlUtils.TryToLoadSKPoint(parent, xss.SaveName, ref p) == false)
                {
                    sl.Error(Strings.Oh0029 + xss.SaveName);
                    return null;
                }

                return p;
            }

            if (type == typeof(SKRect))
            {
                SKRect r = new SKRect();

                if (XmlUtils.TryToLoadSKRect(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0030 + xss.SaveName);
                    return null;
                }

                return r;
            }

            if (type == typeof(SKSize))
            {
                SKSize r = new SKSize();

                if (XmlUtils.TryToLoadSKSize(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0031 + xss.SaveName);
                    return null;
                }

                return r;
            }

            if (type == typeof(RectangleF))
            {
                RectangleF r = new RectangleF();

                if (XmlUtils.TryToLoadRectangeF(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0032 + xss.SaveName);
                    return null;
                }

                return r;
            }

            if (type == typeof(PointF))
            {
                PointF r = new PointF();

                if (XmlUtils.TryToLoadPointF(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0033 + xss.SaveName);
                    return null;
                }

                return r;
            }

            // Both colour types are read into an SKColor, and the SKColor is what gets returned.
            if (type == typeof(System.Drawing.Color) || type == typeof(SKColor))
            {
                SKColor r = new SKColor();

                if (XmlUtils.TryToLoadColor(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0034 + xss.SaveName);
                    return null;
                }

                return r;
            }

            if (type == typeof(Rectangle))
            {
                Rectangle r = new Rectangle();

                if (XmlUtils.TryToLoadRectange(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0035 + xss.SaveName);
                    return null;
                }

                return r;
            }

            if (type == typeof(Performance.Color))
            {
                Performance.Color r = new Performance.Color();

                if (XmlUtils.TryToLoadSoltetixColor(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0036 + xss.SaveName);
                    return null;
                }

                return r;
            }

            if (type == typeof(ColorRGBW))
            {
                ColorRGBW r = new ColorRGBW();
                
                if (XmlUtils.TryToLoadRGBWColor(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0036 + xss.SaveName);
                    return null;
                }

                return r;
            }

            if (type == typeof(bool))
            {
                bool b = false;
                if (XmlUtils.TryToLoadBool(parent, xss.SaveName, ref b) == false)
                {
                    sl.Error(Strings.Oh0037 + xss.SaveName);
                    return null;
                }

                return b;
            }

            if (type == typeof(string))
            {
                // The inner text is returned as is, including empty text, so a string field never
                // fails to load.
                return parent.InnerText;
            }

            if (type == typeof(System.Net.IPAddress))
            {
                string type_str = null;
                // When a "type" attribute is present with any value, the content is read as a byte
                // array for the IPAddress(byte[]) constructor. That constructor accepts 4 bytes
                // for IPv4 or 16 for IPv6 and throws ArgumentException for other lengths.
                if (XmlUtils.GetNodeAttribute(parent, "type", out type_str))
                {
                    byte[] data = null;
                    if (XmlUtils.TryToLoadByteArray(parent, xss.SaveName, ref data) == false)
                    {
                        sl.Error(Strings.Oh0038 + xss.SaveName);
                        return null;
                    }

                    return new System.Net.IPAddress(data);
                }

                System.Net.IPAddress ipAddress;
                // Without the attribute the text is parsed as an address; a parse failure returns
                // null with no log entry.
                if (System.Net.IPAddress.TryParse(parent.InnerText, out ipAddress))
                {
                    return ipAddress;
                }
                else
                {
                    return null;
                }

            }

            if (type == typeof(DateTime))
            {
                // DateTime.Now is only the initial value; the helper reads the date from an
                // attribute of the node.
                DateTime d = DateTime.Now;

                if (XmlUtils.TryToLoadDateTimeFromAttribute(parent, xss.SaveName, ref d) == false)
                {
                    sl.Error(Strings.Oh0039 + xss.SaveName);
                    return null;
                }

                return d;
            }

            // Any other type is treated as a nested object and loaded recursively from this node's
            // children.
            val = null;

            if (type.IsAbstract)
            {
                string name;
                // Abstract types need a "Type" attribute naming the concrete class; it is resolved
                // against the entry assembly. This attribute is spelled with a capital T, unlike
                // the lower-case "type" checked for IPAddress.
                if (!XmlUtils.GetNodeAttribute(parent, "Type", out name))
                {
                    sl.Error(Strings.Oh0040 + type.ToString());
                    return null;
                }

                InheritedFinder.ConstructInheritedInstance(type, Assembly.GetEntryAssembly(), name, out val);
            }
            else
            {
                // Needs a parameterless constructor; Activator.CreateInstance throws otherwise.
                val = Activator.CreateInstance(type);
            }

            if (val == null)
            {
                sl.Error(Strings.Oh0041 + type.ToString());
                return null;
            }

            // The recursive Load throws on missing required fields, and that exception passes up
            // through every caller. This branch is reached only when InitAfterLoad returns false.
            if (!Load(val, xlf, parent, sl))
            {
                sl.Error(Strings.Oh0041 + type.ToString());
                return null;
            }

            return val;
        }

        #endregion

        #region Only one specific, without childs

        /// <summary>
        /// Writes straight into field f of o instead of returning a value. The numeric branch
        /// follows the same rules as LoadToValue.
        /// </summary>
        static bool LoadToSingleValue(object o, FieldInfo f, XmlSoltetixSerialized xss, XmlLoadFile xlf, XmlNode parent, SimpleLog sl)
        {
            if (TypeUtils.IsNumericType(f.FieldType) == true)
            {
                if (f.FieldType == typeof(long))
                {
                    long l = long.MinValue;

                    long.TryParse(parent.InnerText, out l);

                    if (l < xss.MinValue || xss.MaxValue < l)
                    {
                        sl.Info(Strings.Oh0026 + xss.SaveName + Strings.Oh0027 + l.ToString() + Strings.Oh0028 + xss.DefaultValue.ToString());
                        l = (long)xss.DefaultValue;
                    }

                    f.SetValue(o, Convert.ChangeType(l, f.FieldType));
                    return true;
                }


                double d = double.NaN;

                if (!double.TryParse(parent.InnerText, out d))
                {
                    return false;
                }

                if (d < xss.MinValue || xss.MaxValue < d)
                {
                    sl.Info(Strings.Oh0026 + xss.SaveName + Strings.Oh0027 + d.ToString() + Strings.Oh0028 + xss.DefaultValue.ToString());
                    d = (double)xss.DefaultValue;
                }

                f.SetValue(o, Convert.ChangeType(d, f.FieldType));
                return true;
            }

            // Lists are tried first, then arrays; if neither applies the failure is logged once
            // here.
            if (TypeUtils.IsEnumerableType(f.FieldType))
            {
                if (TryToLoadEnumerable(xss, xlf, parent, f.GetValue(o), sl))
                {
                    return true;
                }

                if (TryToLoadArray(o, xss, xlf, parent, f, sl))
                {
                    return true;
                }

                sl.Error(Strings.Oh0042 + xss.SaveName);
                return false;
            }

            if (f.FieldType == typeof(PointF))
            {
                PointF p = new PointF();

                if (XmlUtils.TryToLoadPointF(parent, xss.SaveName, ref p) == false)
                {
                    sl.Error(Strings.Oh0033 + xss.SaveName);
                    return false;
                }

                f.SetValue(o, p);
                return true;
            }

            if (f.FieldType == typeof(bool))
            {
                bool b = false;

                if (XmlUtils.TryToLoadBool(parent, xss.SaveName, ref b) == false)
                {
                    sl.Error(Strings.Oh0037 + xss.SaveName);
                    return false;
                }

                f.SetValue(o, b);
                return true;
            }

            if (f.FieldType == typeof(RectangleF))
            {
                RectangleF r = new RectangleF();

                if (XmlUtils.TryToLoadRectangeF(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0032 + xss.SaveName);
                    return false;
                }

                f.SetValue(o, r);
                return true;
            }

            if (f.FieldType == typeof(System.Drawing.Rectangle))
            {
                Rectangle r = new Rectangle();

                if (XmlUtils.TryToLoadRectange(parent, xss.SaveName, ref r) == false)
                {
                    sl.Error(Strings.Oh0035 + xss.SaveName);
                    return false;
                }

                f.SetValue(o, r);
                return true;
            }

            // Only the structured types above are supported here; any other primitive, such as
            // char, is rejected with an error.
            if (f.FieldType.IsPrimitive)
            {
                sl.Error(Strings.Oh0044 + xss.SaveName + Strings.Oh0043 + f.FieldType.ToString());
                return false;
            }

            // Passes o, the owning object, not the field's value, so o's own marked fields are
            // loaded from parent's children.
            if (Load(o, xlf, parent, sl))
            {
                return true;
            }

            sl.Error(Strings.Oh0044 + xss.SaveName);
            return false;
        }

        /// <summary>
        /// Tries to load the node, or its matching child nodes, into the list.
        /// </summary>
        /// <param name="xss">The xss.</param>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        static bool TryToLoadEnumerable(XmlSoltetixSerialized xss, XmlLoadFile xlf, XmlNode parent, object v, SimpleLog sl)
        {
            IList list = v as IList;
            if (list == null)
            {
                return false;
            }

            Type[] args = v.GetType().GetGenericArguments();
            if (args.Length == 0)
            {
                return false;
            }

            Type type = args[0];

            object val;

            // Without a ChildName the node itself becomes one element, built with a parameterless
            // constructor and filled by Load.
            if (string.IsNullOrEmpty(xss.ChildName))
            {
                // so we have some childs
                val = Activator.CreateInstance(type);

                if (Load(val, xlf, parent, sl))
                {
                    list.Add(val);
                    return true;
                }

                sl.Error(Strings.Oh0044 + xss.SaveName);
                return false;
            }

            // With a ChildName, each matching child becomes one element. Failed elements are
            // logged by node name, and the method still returns true.
            foreach (XmlNode n in parent.ChildNodes)
            {
                if (n.Name != xss.ChildName)
                {
                    continue;
                }

                // so we have some childs

                val = Activator.CreateInstance(type);

                // A null log makes the nested Load create its own, so its errors are missing from
                // sl, and any exception it throws carries only that inner log.
                if (Load(val, xlf, n, null))
                {
                    list.Add(val);
                    continue;
                }

                sl.Error(Strings.Oh0045 + n.Name);
            }

            return true;
        }

        /// <summary>
        /// Tries to load the node, or its matching child nodes, into the array field.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="f">The f.</param>
        /// <param name="xss">The xss.</param>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        static bool TryToLoadArray(object o, XmlSoltetixSerialized xss, XmlLoadFile xlf, XmlNode parent, FieldInfo f, SimpleLog sl)
        {
            if (f.FieldType.IsArray == false)
            {
                return false;
            }

            // get type
            Type type = f.FieldType.GetElementType();

            // Mirrors TryToLoadEnumerable: one element from the node itself, or one per child
            // named ChildName. Results of AddToArray inside the loop are ignored, so the method
            // returns true even if elements failed.
            if (string.IsNullOrEmpty(xss.ChildName))
            {
                return AddToArray(o, f, type, xlf, parent);
            }

            foreach (XmlNode n in parent.ChildNodes)
            {
                if (n.Name != xss.ChildName)
                {
                    continue;
                }

                AddToArray(o, f, type, xlf, n);
            }

            return true;
        }

        static bool AddToArray(object o, FieldInfo f, Type type, XmlLoadFile xlf, XmlNode parent)
        {
            // An instance is created up front for every type, and numeric types then replace it
            // with the parsed value.
            object te = Activator.CreateInstance(type);
            // Unlike LoadToValue, no range check or default applies here; an unparsable long
            // becomes 0 and an unparsable non-long number returns false.
            if (TypeUtils.IsNumericType(type) == true)
            {
                if (type == typeof(long))
                {
                    long l = long.MinValue;

                    long.TryParse(parent.InnerText, out l);

                    te = l;
                }
                else
                {
                    double d = double.NaN;

                    if (!double.TryParse(parent.InnerText, out d))
                    {
                        return false;
                    }

                    te = Convert.ChangeType(d, type);
                }
            }
            else if (Load(te, xlf, parent, null) == false)
            {
                return false;
            }

            // copy the values
            Array a = (Array)f.GetValue(o);

            // Grows the array by one element per call, the same way as TryToLoadToArray.
            int length = 1;
            if (a != null)
            {
                length += a.Length;
            }

            Array newArray = Array.CreateInstance(type, length);
            if (a != null)
            {
                a.CopyTo(newArray, 0);
            }
            newArray.SetValue(te, length - 1);

            f.SetValue(o, newArray);
            return true;
        }
        #endregion
    }
}
