/*
 * Models a strip animation as a time-sorted list of palette keyframes over a one-unit cycle and
 * turns it into per-LED colors. GenerateColors wraps the requested time into the cycle and picks
 * the pair of keyframes around it. It blends them through PaletteTransition.RenderTransition,
 * limited to the UsePalettePartStart..UsePalettePartEnd slice of the palette, and then scales
 * alpha. The frame, preview and bitmap methods all route through it. The insert methods keep the
 * keyframes ascending by time, which that lookup depends on. Copy, Clone, Clear and the XML props
 * hooks extend the StripAnimation base, which owns the strip id and the time offset.
 */
using System;
using System.Xml;
using SkiaSharp;
using FenbeRa.Xml;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Mathematics;

namespace LSS.Data.Scenes.StripScene
{
    public class DigitalAnim : StripAnimation
    {
        public DigitalAnim()
        {
            
        }
        
        /// <summary>
        /// Copies only the keyframes, as duplicates; the palette range, strip id and time offset
        /// keep their defaults.
        /// </summary>
        public DigitalAnim(DigitalAnim sa)
        {
            CopyKeyframesFrom(sa);
        }

        public override string TypeName => "DigitalAnim";

        public override bool IsAnalog => false;

        public override bool IsDigital => true;

        public override ColorRGBW ColorStyle
        {
            // Recolors every keyframe's palette to the given color; there is no getter, so the
            // style can be applied but not read back.
            set
            {
                foreach (var keyframe in keyframes)
                {
                    keyframe.GetPalette().Recolor(value);
                }
            }
        }

        public float UsePalettePartStart
        {
            get
            {
                return usePalettePartStart; 
            }
            // Clamps to 0..1 and drags the end up when needed so start never exceeds end; e.g.
            // with end at 0.4, setting 0.7 leaves both at 0.7.
            set
            {                
                usePalettePartStart = value;
                MathUtils.PutToRange(ref usePalettePartStart, 0f, 1f); 
                if(usePalettePartEnd < usePalettePartStart)
                {
                    usePalettePartEnd = usePalettePartStart;
                }
            }
        }

        public float UsePalettePartEnd
        {
            get
            {
                 return usePalettePartEnd; 
            }
            // Mirror of the start setter: clamps to 0..1 and pulls the start down so it never
            // exceeds the end; e.g. with start at 0.6, setting -0.2 leaves both at 0.
            set
            {                
                usePalettePartEnd = value;
                MathUtils.PutToRange(ref usePalettePartEnd, 0f, 1f);
                if(usePalettePartEnd < usePalettePartStart)
                {
                    usePalettePartStart = usePalettePartEnd;
                }
            }
        }

        /// <summary>
        /// Exposes the live list, so callers that add to it directly must keep it ascending by time
        /// themselves.
        /// </summary>
        public EnhancedList<PaletteTransition> Keyframes
        {
            get { return keyframes; }
        }

        /// <summary>
        /// Starts with a single keyframe at time 0.5 holding one black palette entry, so rendering
        /// has a keyframe to use at any time.
        /// </summary>
        public static DigitalAnim GenerateEmptyAnim()
        {
            DigitalAnim anim = new DigitalAnim();
            anim.InsertNewPalette(0.5f);
            return anim;
        }

        /// <summary>
        /// Replaces this animation's contents with duplicates of the source's keyframes, plus its
        /// palette range, strip id and offset. The source must be a DigitalAnim, since the as cast
        /// gives null for any other type.
        /// </summary>
        public override void CopyDataFrom(StripAnimation anim)
        {
            DigitalAnim sa = anim as DigitalAnim;
            keyframes.Clear();
            foreach (PaletteTransition keyframe in sa.Keyframes)
            {
                keyframes.Add(keyframe.Duplicate());
            }
            usePalettePartStart = sa.UsePalettePartStart;
            usePalettePartEnd = sa.UsePalettePartEnd;
            this.stripId = sa.StripId;
            this.timeOffset = sa.TimeOffset;
        }

        /// <summary>
        /// Replaces only the keyframes with duplicates of the source's; the palette range, strip id
        /// and offset are left as they are.
        /// </summary>
        public void CopyKeyframesFrom(DigitalAnim sa)
        {
            keyframes.Clear();
            foreach (PaletteTransition keyframe in sa.keyframes)
            {
                keyframes.Add(keyframe.Duplicate());
            }
        }

		/// <summary>
		/// Reverses the animation in time. The first pass snapshots the keyframes because slots are
		/// overwritten while later iterations still read reversed positions. Each time becomes
		/// 1,000,000 minus its microsecond value, so a keyframe at 250,000 becomes 750,000, and
		/// reading in reverse keeps the list ascending.
		/// </summary>
		public void InvertAnimation()
		{
            PaletteTransition[] inverted = new PaletteTransition[keyframes.Count];
            for(int i = 0; i < keyframes.Count; i++)
            {
                inverted[i] = keyframes[i].Duplicate();
            }

            for(int i = 0; i < keyframes.Count; i++)
            {
                int reversedIndex = keyframes.Count - i - 1;
                PaletteTransition temp = inverted[reversedIndex].Duplicate();
                temp.SetTime((PreviewContext)(1000000 - temp.GetTime().ToMicroseconds()));
                keyframes[i] = temp;
            }
		}

        /// <summary>
        /// Inserts before the first keyframe whose time is later, so equal times go after existing
        /// ones and the list stays ascending. Returns the insert index, which is 0 for an empty
        /// list; e.g. times 0.2 and 0.5 with a new 0.5 give index 2.
        /// </summary>
        public int InsertPalette(PaletteTransition newPalette)
        {
            int index = 0;
            for(int i = 0; i < keyframes.Count; i++, index++)
            {
                PaletteTransition palette = keyframes[i];
                if(newPalette.GetTime() < palette.GetTime())
                {
                    break;
                }
            }
            keyframes.Insert(index, newPalette);
            return index;
        }

        /// <summary>
        /// Same placement rule as InsertPalette but compared in float seconds; the new keyframe
        /// carries one black entry at palette position 0.5.
        /// </summary>
        public int InsertNewPalette(float timeIndex)
        {
            int index = 0;
            for(int i = 0; i < keyframes.Count; i++, index++)
            {
                PaletteTransition palette = keyframes[i];
                if(timeIndex < palette.GetTime().ConvertToSecondsFloat())
                {
                    break;
                }
            }
            PaletteTransition newPalette = new PaletteTransition();
            newPalette.SetTime((PreviewContext)timeIndex);
            newPalette.GetPalette().GetEntries().Add(new PaletteEntry((PreviewContext)0.5f, ColorRGBWs.Black));
            keyframes.Insert(index, newPalette);
            return index;
        }

        /// <summary>
        /// Renders at rc.fadeLevel plus the time offset, with rc.layerOrder as alpha and one color
        /// per point of the transaction's LED representation.
        /// </summary>
        public override ColorFrame GenerateStripFrame(ClipState rc)
        {
            return ColorFrame.CreateFromColors(rc.transaction.LEDRepresentation, GenerateColors(rc.fadeLevel + timeOffset.ConvertToSeconds(), rc.layerOrder, rc.transaction.LEDRepresentation.GetTotalPointCount()));
        }

        /// <summary>
        /// Same rendering against an explicit strip structure, sized by its total point count.
        /// </summary>
        public override ColorFrame GenerateStripFrame(double relTime, byte alpha, StripPath structure)
        {
            return ColorFrame.CreateFromColors(structure, GenerateColors(relTime + timeOffset.ConvertToSeconds(), alpha, structure.GetTotalPointCount()));
        }

        public override StripAnimation Clone()
        {
            // Starts from an empty instance, so Copy's appending yields exactly the source's
            // keyframes.
            DigitalAnim clone = new DigitalAnim();
            clone.Copy(this);
            return clone;
        }

        /// <summary>
        /// Appends duplicates of the source's keyframes without clearing first, so on a non-empty
        /// target the keyframes accumulate; base.Copy handles the offset and strip id.
        /// </summary>
        public override void Copy(StripAnimation sa)
        {
            DigitalAnim digitalAnim = sa as DigitalAnim;
            base.Copy(sa);
            foreach (PaletteTransition palette in digitalAnim.keyframes)
            {
                keyframes.Add(palette.Duplicate());
            }
            usePalettePartStart = digitalAnim.usePalettePartStart;
            usePalettePartEnd = digitalAnim.usePalettePartEnd;

        }

        /// <summary>
        /// Resets to an empty animation with the full palette range 0..1, strip id -1 and zero
        /// offset.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            keyframes.Clear();
            usePalettePartStart = 0.0f;
            usePalettePartEnd = 1.0f;
        }

        /// <summary>
        /// Counts differing scalars and per-keyframe fields index by index; a different keyframe
        /// count or palette entry count returns true at once. E.g. only TimeOffset differing gives
        /// 1 and false, while TimeOffset plus one entry color gives 2 and true. The argument must
        /// be a DigitalAnim.
        /// </summary>
        public override bool HasMoreThanOneDiff(StripAnimation anim)
        {
            DigitalAnim otherAnim = anim as DigitalAnim;
            int diffCount = 0;

            if(this.TimeOffset != otherAnim.TimeOffset) diffCount++;
            if(this.UsePalettePartStart != otherAnim.UsePalettePartStart) diffCount++;
            if(this.UsePalettePartEnd != otherAnim.UsePalettePartEnd) diffCount++;

            if(this.Keyframes.Count == otherAnim.Keyframes.Count)
            {
                for(int frameIndex = 0; frameIndex < otherAnim.Keyframes.Count; frameIndex++)
                {
                    PaletteTransition myFrame = this.Keyframes[frameIndex];
                    PaletteTransition otherFrame = otherAnim.Keyframes[frameIndex];

                    if(myFrame.GetBrightness() != otherFrame.GetBrightness()) diffCount++;
                    if(myFrame.GetPosition() != otherFrame.GetPosition()) diffCount++;
                    if(myFrame.GetTransitionType() != otherFrame.GetTransitionType()) diffCount++;
                    if(myFrame.GetRepeat() != otherFrame.GetRepeat()) diffCount++;

                    if(myFrame.GetPalette().GetEntries().Count == otherFrame.GetPalette().GetEntries().Count)
                    {
                        for(int colIndex = 0; colIndex < myFrame.GetPalette().GetEntries().Count; colIndex++)
                        {
                            PaletteEntry myEntry = myFrame.GetPalette().GetEntries()[colIndex];
                            PaletteEntry otherEntry = otherFrame.GetPalette().GetEntries()[colIndex];
                            if(myEntry.GetColor() != otherEntry.GetColor()) diffCount++;
                            if(myEntry.GetPosition() != otherEntry.GetPosition()) diffCount++;
                        }
                    }
                    else
                    {
                        return true; //enough of a difference since there's a different number of color entries
                    }
                }
            }
            else
            {
                return true; //enough of a difference since there's a different number of keyframes
            }

            return diffCount > 1;
        }

        /// <summary>
        /// The first pass takes the largest w reported by ToHSV4_RGBW across all entries; the
        /// second passes 1/max to AdoptHue for each entry, e.g. a max of 0.5 gives 2. If no entry
        /// has w above zero, the multiplier stays 0 instead of dividing by zero.
        /// </summary>
        public override void Recolor(ColorRGBW color)
        {
            float maxV = 0.0f;
            float h, s, v0, v1, w;
            foreach(PaletteTransition kp in keyframes)
            {
                foreach(PaletteEntry cpe in kp.GetPalette().GetEntries())
                {
                    ColorRGBW paletteColor = cpe.GetColor();
     
                    paletteColor.ToHSV4_RGBW(out h, out s, out v0, out v1, out w);
                    if(maxV < w) maxV = w;
                }
            }
            float multiplier = 0.0f;
            if(0.0f < maxV) multiplier = 1.0f / maxV;                     
            foreach(PaletteTransition keyframe in keyframes)
            {
                foreach(PaletteEntry entry in keyframe.GetPalette().GetEntries())
                {
                    entry.AdoptHue(color, multiplier);
                }
            }        
        }

        public override ColorFrame GenerateFrame(ClipState rc)
        {
            // Adds the time offset to rc.fadeLevel in place, then renders through
            // GenerateStripFrame(rc).
            rc.fadeLevel += timeOffset.ConvertToSeconds();
            return GenerateStripFrame(rc);
        }

        public override ColorRGBW[] GeneratePreview(double relTime, byte alpha, int numOfColors)
        {
            // Raw colors at relTime; unlike the frame methods, no time offset is added.
            ColorRGBW[] ledColors = GenerateColors(relTime, alpha, numOfColors);
            return ledColors;
        }

        /// <summary>
        /// Like GeneratePreview but takes a PreviewContext time and converts the colors in place
        /// for on-screen display.
        /// </summary>
        public override ColorRGBW[] GenerateGuiControlPreview(PreviewContext relTime, byte alpha, int numOfColors)
        {        
            ColorRGBW[] ledColors = GenerateColors(relTime.ConvertToSeconds(), alpha, numOfColors);
            ConvertColorsToPreview(ledColors);
            return ledColors;
        }
        
        /// <summary>
        /// Builds a w by h bitmap in which each column is the strip at time x/(w-1), so the columns
        /// span 0 to 1 (w=5 puts column 2 at 0.5) and each row is one LED. Pixels are stored
        /// row-major at y*w+x.
        /// </summary>
        public override SKBitmap GenerateGuiControlPreview(int w, int h)
        {
            SKColor[] colors = new SKColor[w * h];
            for(int x = 0; x < w; x++)
            {
                float xp = (float)x / (w - 1);
                ColorRGBW[] ledColors = GenerateGuiControlPreview((PreviewContext)xp, 255, h);
                for(int y = 0; y < h; y++)
                {
                    SKColor skColor = ledColors[y].ToSKColor();
                    int index = y * w + x;
                    colors[index] = skColor;
                }
            }
            SKBitmap bitmap = new SKBitmap(w, h, false);
            bitmap.Pixels = colors;
            return bitmap;
        }

        /// <summary>
        /// Colors of one keyframe on its own, with no blending between keyframes.
        /// </summary>
        public ColorRGBW[] GenerateKeyframePreview(PaletteTransition keyFrame, int numOfColors)
        {
            ColorRGBW[] ledColors = GenerateKeyframeColors(keyFrame, numOfColors);
            return ledColors;
        }

        /// <summary>
        /// Writes the palette range as text, then one PaletteKeyframe element per keyframe in list
        /// order.
        /// </summary>
        protected override void SaveProps(XmlSaveFile saveFile, XmlElement parent)
        {            
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "UsedPalettePartStart", this.usePalettePartStart.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "UsedPalettePartEnd", this.usePalettePartEnd.ToString());

            foreach (PaletteTransition kp in keyframes)
            {
                XmlElement xmlKeyframe = saveFile.XmlDoc.CreateElement("PaletteKeyframe");                
                kp.Save(saveFile, xmlKeyframe);
                parent.AppendChild(xmlKeyframe);
            }
        }

        /// <summary>
        /// Appends each loadable PaletteKeyframe in file order, without sorting or clearing;
        /// failures are logged and skipped. The range values are tried on every child with bounds
        /// 0..1 and go straight into the fields, bypassing the setters' start&lt;=end adjustment.
        /// Always reports success.
        /// </summary>
        protected override bool LoadProps(XmlLoadFile loadFile, XmlNode parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Name == "PaletteKeyframe")
                {                    
                    PaletteTransition keyframeP = new PaletteTransition();
                    if (keyframeP.Load(loadFile, node))
                    {
                        keyframes.Add(keyframeP);
                    }
                    else
                    {
                        EZLogger.Error("Could not load digital strip animation");
                    }
                }                
                XmlUtils.TryToLoadFloat(node, "UsedPalettePartStart", 0.0f, 1.0f, ref usePalettePartStart);
                XmlUtils.TryToLoadFloat(node, "UsedPalettePartEnd", 0.0f, 1.0f, ref usePalettePartEnd);
            }

            return true;
        }

        /// <summary>
        /// Matches when R, G and B of any palette entry each lie within treshold of the search
        /// color; W and alpha are not compared. E.g. searching (100,50,0) with treshold 10 matches
        /// an entry of (95,58,5).
        /// </summary>
        public override bool ContaintsColorWithTreshold(ColorRGBW searchColor, byte treshold)
        {
            int sr = searchColor.R, sg = searchColor.G, sb = searchColor.B;
            int t = treshold;

            foreach(PaletteTransition keyframe in keyframes)
            {
                foreach(PaletteEntry entry in keyframe.GetPalette().GetEntries())
                {
                    int er = entry.GetColor().R, eg = entry.GetColor().G, eb = entry.GetColor().B;
                    if (MathUtils.IsInRange(sr, er - t, er + t) && MathUtils.IsInRange(sg, eg - t, eg + t) && MathUtils.IsInRange(sb, eb - t, eb + t))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the animation with two copies of the chosen keyframe, at time 0 position 0 and
        /// at time 1 position 1, and resets the palette range to 0..1. The copy is taken before
        /// Clear empties the list. Always returns true.
        /// </summary>
        public bool CreateDefAnim(int paletteIndex)
        {                       
            PaletteTransition kp = keyframes[paletteIndex];
            PaletteTransition kpCopy = kp.Duplicate();
            keyframes.Clear();
            usePalettePartStart = 0.0f;
            usePalettePartEnd = 1.0f;
            PaletteTransition firstFrameP = kpCopy.Duplicate();
            firstFrameP.SetTime((PreviewContext)0.0f);
            firstFrameP.SetPosition(0.0f);
            keyframes.Add(firstFrameP);

            PaletteTransition lastFrameP = kpCopy.Duplicate();
            lastFrameP.SetTime((PreviewContext)1.0f);
            lastFrameP.SetPosition(1.0f);
            keyframes.Add(lastFrameP);

            return true;
        }

        /// <summary>
        /// Slice of each palette used when rendering, as fractions 0..1; the setters keep start
        /// &lt;= end.
        /// </summary>
        private float usePalettePartStart = 0.0f;
        private float usePalettePartEnd = 1.0f;
        /// <summary>
        /// Kept in ascending time order; GenerateColors's lookup depends on it.
        /// </summary>
        private EnhancedList<PaletteTransition> keyframes = new EnhancedList<PaletteTransition>();
        
        /// <summary>
        /// Fills the array with the given keyframe alone. A keyframe not in the list takes the
        /// IndexOf -1 branch, and the last keyframe is used instead. An empty list yields default
        /// colors.
        /// </summary>
        private ColorRGBW[] GenerateKeyframeColors(PaletteTransition keyframe, int numOfColors)
        {
            int keyframeIndex = keyframes.IndexOf(keyframe);
            if (keyframes.Count == 0)
            {
                return new ColorRGBW[numOfColors];
            }

            ColorRGBW[] ledColors = new ColorRGBW[numOfColors];

            if (keyframeIndex == 0)
            {
                PaletteTransition.FillWithTransition(ledColors, keyframes[0], usePalettePartStart, usePalettePartEnd);
            }
            else if (keyframeIndex == -1)
            {
                PaletteTransition.FillWithTransition(ledColors, keyframes.LastItem, usePalettePartStart, usePalettePartEnd);
            }
            else
            {
                PaletteTransition.FillWithTransition(ledColors, keyframes[keyframeIndex], usePalettePartStart, usePalettePartEnd);
            }

            return ledColors;
        }

        private ColorRGBW[] GenerateColors(double relTime, byte alpha, int numOfColors)
        {
            // The first loop moves negative times to 0. The second wraps times above 1 by whole
            // units, e.g. 2.3 becomes 0.3, while exactly 1.0 is kept.
            while (relTime < 0.0)
            {
                relTime = 0.0;
            }
            while (1.0 < relTime)
            {
                relTime -= 1.0;
            }
            if (keyframes.Count == 0)
            {
                return new ColorRGBW[numOfColors];
            }

            int foundFrameKeyIndex = -1;
            // Finds the first keyframe strictly after relTime, which relies on ascending order.
            for (int paletteI = 0; paletteI < keyframes.Count; paletteI++)
            {
                if (relTime < keyframes[paletteI].GetTime().ConvertToSeconds())
                {
                    foundFrameKeyIndex = paletteI; //find the first keyframe that is located after current time and use that as the upper limit

                    break;
                }
            }

            ColorRGBW[] ledColors = new ColorRGBW[numOfColors];

            // Time before the first keyframe: show the first keyframe unblended.
            if (foundFrameKeyIndex == 0)
            {
                PaletteTransition.RenderTransition(ledColors, keyframes[0], keyframes[0], 0, usePalettePartStart, usePalettePartEnd);                
                // Scales alpha by alpha/255 in integer math, e.g. A=200 with alpha 128 gives 100.
                for (int i = 0; i < ledColors.Length; i++)
                {
                    ledColors[i].A = (byte)(ledColors[i].A * alpha / 255);
                }
                return ledColors;
            }
            else if (foundFrameKeyIndex == -1)
            {
                PaletteTransition.RenderTransition(ledColors, keyframes.LastItem, keyframes.LastItem, 0.0f, usePalettePartStart, usePalettePartEnd);
                for (int i = 0; i < ledColors.Length; i++)
                {
                    ledColors[i].A = (byte)(ledColors[i].A * alpha / 255);
                }
                return ledColors;
            }
            else
            {
                // Blend fraction between the surrounding keyframes; e.g. keyframes at 0.2 and 0.6
                // with relTime 0.5 give 0.75. Equal times leave 0 instead of dividing by zero.
                float transitionAmount = 0.0f;
                if (keyframes[foundFrameKeyIndex].GetTime() != keyframes[foundFrameKeyIndex - 1].GetTime())
                {
                    transitionAmount = (float)((relTime - keyframes[foundFrameKeyIndex - 1].GetTime().ConvertToSeconds()) / (keyframes[foundFrameKeyIndex].GetTime().ConvertToSeconds() - keyframes[foundFrameKeyIndex - 1].GetTime().ConvertToSeconds()));
                }

                PaletteTransition.RenderTransition(ledColors, keyframes[foundFrameKeyIndex - 1], keyframes[foundFrameKeyIndex], transitionAmount, usePalettePartStart, usePalettePartEnd);

                for (int i = 0; i < ledColors.Length; i++)
                {
                    ledColors[i].A = (byte)(ledColors[i].A * alpha / 255);
                }

                return ledColors;
            }
        }

        /// <summary>
        /// Converts each array element in place.
        /// </summary>
        private void ConvertColorsToPreview(ColorRGBW[] ledColors)
        {
            for (int i = 0; i < ledColors.Length; i++)
            {
                ledColors[i].ConvertToRGBPreview();
            }
        }
    }
}
