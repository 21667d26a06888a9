/*
 * Holds a piecewise-linear function of integer points, kept sorted by X inside an area rectangle,
 * and evaluates it by linear interpolation for a given X. AddPoint enforces the rectangle bounds
 * and the ascending-X order that GetValue relies on. Load also keeps ascending order while reading
 * the XML that Save writes. Clone and Copy duplicate the area, points and name into a separate
 * array, while each constructed instance takes the next value of a static counter as its index.
 */
using Avalonia;
using FenbeRa.Xml;
using System;
using System.Collections.Generic;
using System.Xml;

namespace FenbeRa.Laser
{
    /// <summary>
    /// Linear function to ajust laser power
    /// </summary>
    public class LinearFunction
    {
        /// <summary>
        /// Sequence number taken from the static counter nstance at construction; Clone gives the
        /// copy a new number, and Copy leaves it unchanged.
        /// </summary>
        public int index;

        public LinearFunction()
        {
            index = nstance++;
        }

        public LinearFunction(PixelRect areaRect)
        {
            this.areaRect = areaRect;

            index = nstance++;
        }

        public LinearFunction(PixelRect areaRect, string name) : this(areaRect)
        {
            this.name = name;
            index = nstance++;
        }

        /// <summary>
        /// Make a default function to tune laser wire anchors
        /// </summary>
        /// <returns></returns>
        static public LinearFunction MakeDefaultLaserAnchorFunc()
        {
            // Area spans X 0..180 and Y 0..20, with Right and Bottom inclusive in AddPoint, so all
            // three points below are accepted. GetValue(60) then interpolates between (30,0) and
            // (90,6): ratio 0.5, result 3. Inputs up to 30 give 0, and inputs beyond 180 give 7.
            LinearFunction func = new LinearFunction(new PixelRect(0, 0, 180, 20));
            func.AddPoint(30, 0);
            func.AddPoint(90, 6);
            func.AddPoint(180, 7);

            return func;
        }

        /// <summary>
        /// Static counter shared by every instance; it starts at 0 and each constructor increments
        /// it.
        /// </summary>
        static private int nstance = 0;

        /// <summary>
        /// AddPoint keeps this sorted by strictly ascending X, and GetValue depends on that order.
        /// </summary>
        private PixelPoint[] points = new PixelPoint[0];

        /// <summary>
        /// Bounds for accepted points; its Y is also the value GetValue returns when there are no
        /// points.
        /// </summary>
        private PixelRect areaRect = new PixelRect(0, 0, 0, 0);
        private string name = string.Empty;

        public PixelRect AreaRect
        {
            get
            {
                return areaRect;
            }
        }

        public string Name
        {
            set
            {
                name = value;
            }
            get { 
                return name;
            }
        }

        /// <summary>
        /// The setter stores the array as given, without the bounds or ordering checks of AddPoint,
        /// so callers must supply points sorted by X.
        /// </summary>
        public PixelPoint[] Points { 
            get
            {
                return points;
            }
            set
            {
                points = value;
            }
        }

        /// <summary>
        /// Get the power for a given x
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public int GetValue(int x)
        {
            if (points.Length == 0)
            {
                return areaRect.Y;
            }

            // Inputs at or left of the first point clamp to its Y. This also guarantees that the
            // search below stops at i >= 1, so points[i - 1] exists.
            if (x <= points[0].X)
            {
                return points[0].Y;
            }

            int i = 0;
            // Finds the first point whose X is at or beyond x; the segment used is points[i - 1]
            // to points[i].
            for (; i < points.Length;)
            {
                if (points[i].X >= x)
                {
                    break;
                }
                i++;
            }

            if (i >= points.Length)
            {
                // out of range, too far
                return points[points.Length - 1].Y;
            }
            
            // A zero width arises only from equal X values, which Load or the Points setter can
            // let in but AddPoint cannot.
            int dx = points[i].X - points[i - 1].X;
            if (dx == 0)
            {
                // not supposed to happen, but paranoia
                return points[i - 1].Y;
            }
            
            // Example: x = 120 between (90,6) and (180,7) gives ratio 30/90 ≈ 0.33 and 6.33, which
            // the int cast truncates to 6.
            float ratio = (float)(x - points[i-1].X) / dx;

            return (int)(points[i-1].Y + (ratio*(points[i].Y - points[i-1].Y)));
        }

        /// <summary>
        /// Insert a new point to the function
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool AddPoint(int x, int y)
        {
            return AddPoint(new PixelPoint(x, y));
        }

        /// <summary>
        /// Insert a new point to the function
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool AddPoint(PixelPoint pt)
        {
            // Both bounds are inclusive: with area (0,0,180,20), X 180 and Y 20 are accepted,
            // while X 181 is rejected and false is returned.
            if (pt.X < areaRect.X || areaRect.Right < pt.X)
            {
                return false;
            }
            if (pt.Y < areaRect.Y || areaRect.Bottom < pt.Y)
            {
                return false;
            }
            // A point with an existing X replaces that point's Y instead of adding a second point,
            // so X values stay unique.
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].X == pt.X)
                {
                    points[i] = new PixelPoint(points[i].X, pt.Y);
                    return true;
                }
            }

            if (points.Length == 0)
            {
                points = new PixelPoint[1];
                points[0] = pt;
                return true;
            }

            List<PixelPoint> pointsBuf = new List<PixelPoint>();

            // A new smallest X is prepended.
            if (pt.X < points[0].X)
            {
                pointsBuf.Add(pt);
                pointsBuf.AddRange(points);

                points = new PixelPoint[pointsBuf.Count];
                pointsBuf.CopyTo(points);
                return true;
            }

            pointsBuf.AddRange(points);
            // Equal X was handled above, so the first point with X >= pt.X is strictly greater and
            // pt goes before it; if none is found, pt is appended. Example: points at X 30, 90,
            // 180 and pt.X 60 stop at index 1.
            int index = 0;
            for (; index < points.Length;)
            {
                if (points[index].X >= pt.X)
                {
                    break;
                }

                index++;
            }
            if (index < points.Length)
            {
                pointsBuf.Insert(index, pt);
            }
            else
            {
                pointsBuf.Add(pt);
            }
            points = new PixelPoint[pointsBuf.Count];
            pointsBuf.CopyTo(points);

            return true;
        }

        /// <summary>
        /// Remove a point at a given index
        /// </summary>
        /// <param name="index"></param>
        public void RemovePoint(int index)
        {
            // Rebuilds the array without the given position. An index outside 0..Length-1 removes
            // nothing but still replaces the array with an equal copy.
            List<PixelPoint> pointBuf = new List<PixelPoint>();
            for (int i = 0; i < points.Length; i++)
            {
                PixelPoint pt = points[i];
                if (i != index)
                {
                    pointBuf.Add(pt);
                }
            }
            points = new PixelPoint[pointBuf.Count];
            for (int i = 0; i < pointBuf.Count; i++)
            {
                points[i] = pointBuf[i];
            }
        }

        /// <summary>
        /// Clear the function
        /// </summary>
        public void Clear()
        {
            // Only the points are dropped; area and name are kept.
            points = new PixelPoint[0];
        }

        /// <summary>
        /// Clone 
        /// </summary>
        /// <returns></returns>
        public LinearFunction Clone()
        {
            // The parameterless constructor takes a fresh index, and Copy then fills in area,
            // points and name.
            LinearFunction clone = new LinearFunction();
            clone.Copy(this);
            return clone;
        }

        /// <summary>
        /// Copy the function
        /// </summary>
        /// <param name="linearFunction"></param>
        public void Copy(LinearFunction linearFunction)
        {
            this.areaRect = linearFunction.areaRect;

            // A new array holding the same points is allocated, so the two functions do not share
            // one array.
            points = new PixelPoint[linearFunction.Points.Length];
            linearFunction.Points.CopyTo(points, 0);

            name = linearFunction.name;
        }

        public void Save(XmlDocument doc, XmlElement parent)
        {
            // Writes the area, then one pt element per point in order with X and Y attributes, all
            // as children of parent; name and index are not written.
            XmlUtils.SaveRectangle(doc, parent, "area", this.areaRect);

            for (int i = 0; i < points.Length; i++)
            {
                XmlElement node = doc.CreateElement("pt");

                XmlUtils.AppendAttribute(doc, node, "X", points[i].X.ToString());
                XmlUtils.AppendAttribute(doc, node, "Y", points[i].Y.ToString());
                
                parent.AppendChild(node);
            }
        }

        public bool Load(XmlNode parent)
        {
            // Walks the children of parent: a child matching the area format sets areaRect, and an
            // element named pt adds a point.
            XmlNode node = parent.FirstChild;

            PixelRect rect = default(PixelRect);
            List<PixelPoint> pointsBuf = new List<PixelPoint>();
            while (node != null)
            {
                if (XmlUtils.TryToLoadRectange(node, "area", ref rect))
                {
                    this.areaRect = rect;
                }

                if (node.Name == "pt")
                {
                    int x = 0;
                    int y = 0;

                    // int.Parse throws on a non-integer attribute. That exception leaves points
                    // unchanged, because they are only replaced after the loop.
                    int nbFound = 0;
                    string str;
                    if (XmlUtils.GetNodeAttribute(node, "X", out str))
                    {
                        x = int.Parse(str);
                        nbFound++;
                    }

                    if (XmlUtils.GetNodeAttribute(node, "Y", out str))
                    {
                        y = int.Parse(str);
                        nbFound++;
                    }

                    // A pt missing either attribute is skipped. A point whose X is smaller than
                    // the last kept X is dropped, keeping ascending order; an equal X is kept,
                    // which is how GetValue can meet a zero-width segment.
                    if (nbFound == 2)
                    {
                        if (pointsBuf.Count > 0)
                        {
                            if (x >= pointsBuf[pointsBuf.Count - 1].X)
                            {
                                pointsBuf.Add(new PixelPoint(x, y));
                            }
                        }
                        else
                        {
                            pointsBuf.Add(new PixelPoint(x, y));
                        }
                    }
                }
                node = node.NextSibling;
            }

            // Replaces all previous points; if no area element was found, the earlier areaRect
            // stays. Returns true whenever no exception occurs.
            points = new PixelPoint[pointsBuf.Count];
            pointsBuf.CopyTo(points);

            return true;
        }
    }
}
