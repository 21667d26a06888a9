/*
 * Maps the normalized coordinates of a region to colours from an animation's palette, either for
 * every pixel of a preview bitmap or for each strip vertex inside a frame's bounds. The abstract
 * base keeps the start, middle and end points, plus float copies that SyncCoordinates refreshes. A
 * subclass supplies ComputeParameter, which turns a position into a scalar; that scalar is wrapped
 * into 0..1 and used to pick and blend two neighbouring palette stops. LineEffect measures
 * distance from a line through the middle point, perpendicular to the start–middle direction.
 * Subclasses persist their own points through Load and Save.
 */
using System;
using System.Linq;
using System.Xml;
using Avalonia;
using LSS.Data.Scenes.StripScene;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect
{
    public abstract class I2DEffect : ReactiveObject, FenbeRa.SystemUtils.Plugins.IPlugin
    {
        /// <summary>
        /// These are the authoritative point values. Code that writes them directly instead of
        /// through the properties must call SyncCoordinates afterwards, as the constructors and
        /// Load methods do.
        /// </summary>
        protected Point StartPointValue;
        protected Point MiddlePointValue;
        protected Point EndPointValue;
        protected Point ExtraPoint;
        /// <summary>
        /// Float copies of the points, read by ComputeParameter for each pixel or vertex; they are
        /// only current after SyncCoordinates has run.
        /// </summary>
        protected float StartX;
        protected float StartY;
        protected float MiddleX;
        protected float MiddleY;
        protected float EndX;
        protected float EndY;
        public abstract string Name { get; }
        public abstract string TypeName { get; }
        public abstract bool ContainsPoint1 { get; }
        public abstract bool ContainsPoint2 { get; }
        public abstract bool ContainsPoint3 { get; }
        public I2DEffect()
        {
        }
        /// <summary>
        /// Each setter ignores an unchanged value and otherwise refreshes the cached coordinates.
        /// </summary>
        public Point StartPoint
        {
            get { return StartPointValue; }
            set
            {
                if (StartPointValue == value)
                {
                    return;
                }
                StartPointValue = value;
                SyncCoordinates();
            }
        }
        public Point MiddlePoint
        {
            get { return MiddlePointValue; }
            set
            {
                if (MiddlePointValue == value)
                {
                    return;
                }
                MiddlePointValue = value;
                SyncCoordinates();
            }
        }
        public Point EndPoint
        {
            get { return EndPointValue; }
            set
            {
                if (EndPointValue == value)
                {
                    return;
                }
                EndPointValue = value;
                SyncCoordinates();
            }
        }
        /// <summary>
        /// Combines the three point hashes with the multiply-by-31 scheme starting from 19, so the
        /// order of the points matters. ExtraPoint and the subclass type are not part of the hash.
        /// </summary>
        public virtual long ComputeHash()
        {
            long h = 19;
            h = h * 31 + CrcHelper.GetHash(StartPointValue);
            h = h * 31 + CrcHelper.GetHash(MiddlePointValue);
            h = h * 31 + CrcHelper.GetHash(EndPointValue);
            return h;
        }
        /// <summary>
        /// Builds the palette from the animation's GUI preview with a maximum alpha of 255, then
        /// renders a width by height bitmap through CreateBitmap.
        /// </summary>
        public SKBitmap RenderBitmap(DigitalAnim anim, double progress, int width, int height, bool invX, bool invY)
        {
            ColorPalette colors = new ColorPalette();
            colors.SetColors(BuildGuiColorList(progress, 255, anim));
            if (colors == null)
            {
                return null;
            }
            var bound = CreateBitmap(colors, width, height, invX, invY);
            return bound;
        }
        /// <summary>
        /// Recolours in place each strip vertex that lies within the frame's bounds, edges
        /// included; an animation that is not a DigitalAnim leaves the frame unchanged. The palette
        /// is built once per call from the frame's progress and alpha. Alpha is also passed on as a
        /// 0..1 factor for each vertex's Mode value.
        /// </summary>
        public void ApplyToStrip(CanvasState frame, byte alpha, StripAnimation anim)
        {
            if (!(anim is DigitalAnim))
            {
                return;
            }
            var aa = (anim as DigitalAnim);
            var rect = frame.GetBounds();
            var invX = frame.IsInvertedX();
            var invY = frame.IsInvertedY();
            var colors = new ColorPalette();
            colors.SetColors(BuildColorList(frame.GetProgress(), alpha, aa));
            float alphaR = alpha / 255f;
            // Both branches walk the layouts, entries and vertices the same way, one vertex at a
            // time.
            if (ApplicationController.GetInstance().Context.UseParallel)
            {
                foreach (var item in frame.GetStripGroup().GetLayouts().Values)
                {
                    foreach (var fb in item.Entries())
                    {
                        var dcnlParallel = fb.GetVertices();
                        var countParallel = dcnlParallel.Count;
                        for (var i = 0; i < countParallel; i++)
                        {
                            var cl1Parallel = dcnlParallel[i];
                            if (cl1Parallel.X >= rect.Left && cl1Parallel.X <= rect.Right && cl1Parallel.Y >= rect.Top && cl1Parallel.Y <= rect.Bottom)
                            {
                                // UpdatePixel works on the local variable through ref, so the
                                // result is stored back into the list at the same index.
                                UpdatePixel(ref cl1Parallel, rect, invX, invY, colors, alphaR);
                                dcnlParallel[i] = cl1Parallel;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var item in frame.GetStripGroup().GetLayouts().Values)
                {
                    foreach (var fc in item.Entries())
                    {
                        var dcnlNormal = fc.GetVertices();
                        var countNormal = dcnlNormal.Count;
                        for (var j = 0; j < countNormal; j++)
                        {
                            var cl1Normal = dcnlNormal[j];
                            if (cl1Normal.X >= rect.Left && cl1Normal.X <= rect.Right && cl1Normal.Y >= rect.Top && cl1Normal.Y <= rect.Bottom)
                            {
                                UpdatePixel(ref cl1Normal, rect, invX, invY, colors, alphaR);
                                dcnlNormal[j] = cl1Normal;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Turns the preview colours into palette stops, each positioned from its index and the
        /// array length; the animation receives the progress, the alpha cap and the constant 1000.
        /// </summary>
        private EnhancedList<PositionedColor> BuildColorList(double progress, byte maxAlpha, DigitalAnim anim)
        {
            var list = new EnhancedList<PositionedColor>();
            var aa = anim.GeneratePreview(progress, maxAlpha, 1000);
            for (int i = 0; i < aa.Length; i++)
            {
                list.Add(new PositionedColor(new PositionValue(i, aa.Length), aa[i]));
            }
            return list;
        }
        private EnhancedList<PositionedColor> BuildGuiColorList(double progress, byte maxAlpha, DigitalAnim anim)
        {
            var list = new EnhancedList<PositionedColor>();
            var aa = anim.GenerateGuiControlPreview((PositionValue)progress, maxAlpha, 1000);
            for (int i = 0; i < aa.Length; i++)
            {
                list.Add(new PositionedColor(new PositionValue(i, aa.Length), aa[i]));
            }
            return list;
        }
        /// <summary>
        /// Fills a row-major pixel array at index j * width + i and hands it to the bitmap in one
        /// assignment. Normalized coordinates are i / width and j / height, so they run from 0 up
        /// to (width - 1) / width. An inverted axis uses the mirrored index: with width 4, column 0
        /// samples 0.75 instead of 0.
        /// </summary>
        public SKBitmap CreateBitmap(ColorPalette colors, int width, int height, bool invX, bool invY)
        {
            var bitmap = new SKBitmap(width, height);
            var aa = new SKColor[width * height];
            if (invX && invY)
            {
                for (var j = 0; j < height; j++)
                {
                    for (var i = 0; i < width; i++)
                    {
                        var point = new Point((double)(width - 1 - i) / width, (double)(height - 1 - j) / height);
                        var index = j * width + i;
                        aa[index] = SampleColor(point, colors);
                    }
                }
            }
            else if (invX)
            {
                for (var j = 0; j < height; j++)
                {
                    for (var i = 0; i < width; i++)
                    {
                        var point = new Point((double)(width - 1 - i) / width, (double)j / height);
                        var index = j * width + i;
                        aa[index] = SampleColor(point, colors);
                    }
                }
            }
            else if (invY)
            {
                for (var j = 0; j < height; j++)
                {
                    for (var i = 0; i < width; i++)
                    {
                        var point = new Point((double)i / width, (double)(height - 1 - j) / height);
                        var index = j * width + i;
                        aa[index] = SampleColor(point, colors);
                    }
                }
            }
            else
            {
                for (var j = 0; j < height; j++)
                {
                    for (var i = 0; i < width; i++)
                    {
                        var point = new Point((double)i / width, (double)j / height);
                        var index = j * width + i;
                        aa[index] = SampleColor(point, colors);
                    }
                }
            }
            bitmap.Pixels = aa;
            return bitmap;
        }
        /// <summary>
        /// The effect's parameter is wrapped with FloatModulo and scaled by the stop count to
        /// choose a segment. The two stops bounding that segment are then blended by where the
        /// value falls between their positions. With 1000 stops, value 0.5 uses stops 500 and 501;
        /// value 0.9995 gives 999, which is pulled back to 998 so that indx + 1 stays inside the
        /// list.
        /// </summary>
        protected SKColor SampleColor(Point p3, ColorPalette chromaColors)
{
            var value = ComputeParameter((float)p3.X, (float)p3.Y);
            value = MathUtils.FloatModulo(value, 1.0f);
            int indx = (int)(chromaColors.GetColors().Count * value);
            // Fewer than two stops leave nothing to blend, so a default SKColor with every channel
            // zero is returned.
            if (chromaColors.GetColors().Count <= 1)
            {
                return new SKColor();
            }
            if (indx >= chromaColors.GetColors().Count - 1)
            {
                indx = chromaColors.GetColors().Count - 2;
            }
            MathUtils.PutToRange(ref indx, 0, chromaColors.GetColors().Count - 1);
            var chromaColor1 = chromaColors.GetColors()[indx].GetColor();
            var chromaColor2 = chromaColors.GetColors()[indx + 1].GetColor();
            value = (float)InverseLerp((float)chromaColors.GetColors()[indx].GetPosition(), (float)chromaColors.GetColors()[indx + 1].GetPosition(), value);
            byte r = LerpByte(chromaColor1.A, chromaColor2.A, value);
            byte r2 = LerpByte(chromaColor1.R, chromaColor2.R, value);
            byte r3 = LerpByte(chromaColor1.G, chromaColor2.G, value);
            byte r4 = LerpByte(chromaColor1.B, chromaColor2.B, value);
            return new SKColor(r2, r3, r4, r);

        }
        /// <summary>
        /// Copies each point into the float fields that ComputeParameter uses; LineEffect extends
        /// this to cache its perpendicular point as well.
        /// </summary>
        protected virtual void SyncCoordinates()
        {
            StartX = (float)StartPointValue.X;
            StartY = (float)StartPointValue.Y;
            EndX = (float)EndPointValue.X;
            EndY = (float)EndPointValue.Y;
            MiddleX = (float)MiddlePointValue.X;
            MiddleY = (float)MiddlePointValue.Y;
        }
        /// <summary>
        /// Does for one vertex what SampleColor does for a bitmap pixel, with three differences.
        /// The vertex position is first normalized against rect, and wrapping uses FloatModulo2.
        /// The palette's W channel goes to the vertex Alpha, while the palette's A channel, scaled
        /// by alphaChannel, goes to Mode.
        /// </summary>
        protected void UpdatePixel(ref Vertex point, SKRect rect, bool invX, bool invY, ColorPalette colors, float alphaChannel)
        {
            var x2 = point.X;
            var y1 = point.Y;
            // The guard avoids dividing by a near-zero width, and below it the coordinate is set
            // to rect.Left; the height is handled the same way. Inversion applies after
            // normalization, as 1 minus the value.
            if (rect.Width > 0.0001f)
            {
                x2 = (float)((x2 - rect.Left) / rect.Width);
            }
            else
            {
                x2 = (float)rect.Left;
            }
            if (invX)
            {
                x2 = 1 - x2;
            }
            if (rect.Height > 0.0001f)
            {
                y1 = (float)((y1 - rect.Top) / rect.Height);
            }
            else
            {
                y1 = (float)rect.Top;
            }
            if (invY)
            {
                y1 = 1 - y1;
            }
            var value = ComputeParameter(x2, y1);
            value = MathUtils.FloatModulo2(value, 1.0f);
            var chromaColors = colors.GetColors();
            var count = chromaColors.Count;
            // With fewer than two stops the vertex is cleared to zero in every channel, including
            // Mode.
            if (count <= 1)
            {
                point.Red = 0;
                point.Green = 0;
                point.Blue = 0;
                point.Alpha = 0;
                point.Mode = 0;
                return;
            }

            // As in SampleColor, indx ends in 0..count-2, so the pair indx and indx + 1 always
            // exists.
            int indx = (int)(count * value);
            if (indx >= count - 1)
            {
                indx = count - 2;
            }
            if (indx < 0)
            {
                indx = 0;
            }
            else if (count - 1 < indx) indx = count - 1;
            var _chromaColor1 = chromaColors[indx];
            var _chromaColor2 = chromaColors[indx + 1];
            var chromaColor1 = _chromaColor1.GetColor();
            var chromaColor2 = _chromaColor2.GetColor();
            value = (float)InverseLerp(_chromaColor1.GetPosition().GetValue(), _chromaColor2.GetPosition().GetValue(),
                value);

            point.Red = LerpByte(chromaColor1.R, chromaColor2.R, value);
            point.Green = LerpByte(chromaColor1.G, chromaColor2.G, value);
            point.Blue = LerpByte(chromaColor1.B, chromaColor2.B, value);
            point.Alpha = LerpByte(chromaColor1.W, chromaColor2.W, value);
            // Mode is blended as a float before scaling and truncation. Stop A values 200 and 100
            // at value 0.5 give 150, and with alpha 128 (alphaChannel about 0.502) Mode becomes
            // 75.
            point.Mode = (byte)(LerpFloat(chromaColor1.A, chromaColor2.A, value) * alphaChannel);
        }
        /// <summary>
        /// Returns where value sits between the two bounds as an unclamped fraction; π between 0
        /// and 2π gives 0.5. Equal bounds divide by zero and produce an infinite or NaN float.
        /// </summary>
        protected float InverseLerp(float intervalMin, float intervalMax, float value)
        {
            var res = (value - intervalMin) / (intervalMax - intervalMin);
            return res;
        }
        private byte LerpByte(byte v1, byte v2, float value)
        {
            // The difference is scaled and truncated toward zero before it is added. From 10 to 20
            // at 0.55 gives 10 + 5 = 15, and from 20 to 10 at 0.55 gives 20 - 5 = 15.
            var k = (byte)(v1 + (int)((v2 - v1) * value));
            return k;
        }
        private float LerpFloat(byte v1, byte v2, float value)
        {
            var k = v1 + (v2 - v1) * value;
            return k;
        }
        protected double Tolerance = 0.04;
        /// <summary>
        /// Maps a normalized x and y to a scalar. Callers wrap it against 1 with FloatModulo or
        /// FloatModulo2, so values past 1 repeat the gradient.
        /// </summary>
        protected abstract float ComputeParameter(float p0, float p1);
        public abstract I2DEffect CreateCopy();
        // Clone is the name the 2D colour effect actions copy an effect by.
        public I2DEffect Clone() => CreateCopy();
        public abstract bool Load(XmlLoadFile xmlFile, XmlNode node);
        public abstract void Save(XmlSaveFile xmlFile, XmlElement node);
        public abstract void ResetDefaults();
    }
    public sealed class LineEffect : I2DEffect
    {
        /// <summary>
        /// The second point of the line that passes through the middle point, perpendicular to the
        /// start–middle direction; SyncCoordinates caches it.
        /// </summary>
        private float perpendicularX;
        private float perpendicularY;
        public LineEffect()
        {
            // The start–middle distance, 1 with these defaults, is the length of one gradient
            // repetition.
            StartPointValue = new Point(1, 0.5);
            MiddlePointValue = new Point(0, 0.5);
            SyncCoordinates();
        }
        public override string Name
        {
            get { return "Linear Gradient"; }
        }
        public override string TypeName
        {
            get { return "LineEffect"; }
        }
        public override bool ContainsPoint1
        {
            get { return true; }
        }
        public override bool ContainsPoint2
        {
            get { return true; }
        }
        public override bool ContainsPoint3
        {
            get { return false; }
        }
        public override void ResetDefaults()
        {
            StartPointValue = new Point(1, 0.5);
            MiddlePointValue = new Point(0, 0.5);
            SyncCoordinates();
        }
        public override I2DEffect CreateCopy()
        {
            var effect = new LineEffect() { EndPoint = EndPointValue, StartPoint = StartPointValue, MiddlePoint = MiddlePointValue, ExtraPoint = this.ExtraPoint };
            effect.SyncCoordinates();
            return effect;
        }
        /// <summary>
        /// Reads StartPoint, MiddlePoint and EndPoint from the first child of the LineEffect
        /// element, which is the Points element that Save writes. Missing points keep their current
        /// values, and the result is always true.
        /// </summary>
        public override bool Load(XmlLoadFile xmlFile, XmlNode node)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                XmlNode xmlNode = childNode;
                if (xmlNode.Name == "LineEffect")
                {
                    foreach (XmlNode item in xmlNode.ChildNodes[0].ChildNodes)
                    {
                        var subNode = item;
                        if (subNode.Name == "StartPoint")
                        {
                            StartPointValue = ReadPoint(subNode);
                        }
                        else if (subNode.Name == "MiddlePoint")
                        {
                            MiddlePointValue = ReadPoint(subNode);
                        }
                        else if (subNode.Name == "EndPoint")
                        {
                            EndPointValue = ReadPoint(subNode);
                        }
                    }
                }
            }
            SyncCoordinates();
            return true;
        }
        private Point ReadPoint(XmlNode node)
        {
            Point point = new Point(Convert.ToDouble(node.ChildNodes[0].InnerText),
                Convert.ToDouble(node.ChildNodes[1].InnerText));
            return point;
        }
        public override void Save(XmlSaveFile xmlFile, XmlElement node)
        {
            XmlElement xmlElement = xmlFile.XmlDoc.CreateElement("LineEffect");
            XmlElement xmlElement2 = xmlFile.XmlDoc.CreateElement("Points");
            xmlElement2.AppendChild(CreatePointElement(xmlFile, "StartPoint", StartPointValue));
            xmlElement2.AppendChild(CreatePointElement(xmlFile, "MiddlePoint", MiddlePointValue));
            xmlElement2.AppendChild(CreatePointElement(xmlFile, "EndPoint", EndPointValue));
            xmlElement.AppendChild(xmlElement2);
            node.AppendChild(xmlElement);
        }
        private XmlElement CreatePointElement(XmlSaveFile xmlFile, string pointName, Point point)
        {
            XmlElement xmlElement = xmlFile.XmlDoc.CreateElement(pointName);
            XmlElement xmlElement2 = xmlFile.XmlDoc.CreateElement("X");
            xmlElement2.InnerText = point.X.ToString();
            XmlElement xmlElement3 = xmlFile.XmlDoc.CreateElement("Y");
            xmlElement3.InnerText = point.Y.ToString();
            xmlElement.AppendChild(xmlElement2);
            xmlElement.AppendChild(xmlElement3);
            return xmlElement;
        }
        /// <summary>
        /// The base call refreshes the shared floats; the perpendicular point is then computed from
        /// the Point fields.
        /// </summary>
        protected override void SyncCoordinates()
        {
            base.SyncCoordinates();
            this.perpendicularX = (float)GetPerpendicularPoint().X;
            this.perpendicularY = (float)GetPerpendicularPoint().Y;
        }
        /// <summary>
        /// Rotates v = middle - start by a quarter turn and adds it to middle. With the defaults, v
        /// is (-1, 0) and the point is (0, 1.5), so the line runs vertically through (0, 0.5).
        /// </summary>
        private Point GetPerpendicularPoint()
        {
            var v = MiddlePointValue - StartPointValue;
            return new Point(MiddlePointValue.X + v.Y, MiddlePointValue.Y - v.X);
        }
        /// <summary>
        /// The position's distance from the perpendicular line, as StraightLineDistance gives it,
        /// is divided by the start–middle length. One full gradient therefore spans from the line
        /// to the start point's distance; a start equal to the middle makes that length zero.
        /// </summary>
        protected override float ComputeParameter(float X, float Y)
        {
            var distance = FenbeRa.Bezier.Tools.BGFunctions.StraightLineDistance(X, Y, MiddleX, MiddleY, perpendicularX, perpendicularY);
            var lengthInitial = FenbeRa.Bezier.Tools.BGFunctions.PointsDistance(StartX, StartY, MiddleX, MiddleY);
            return distance / lengthInitial;
        }
    }
}
