/*
 * Keeps a strip animation as a list of timed palette keyframes, each with its own palette of
 * positioned colours, plus a start and end fraction that limits the palette range used for
 * rendering. GenerateColors does the rendering for every frame and preview entry point. It wraps
 * the playback time, finds the two keyframes around it, hands the blend to
 * Keyframe.RenderTransition and scales alpha by the requested brightness. The insert methods place
 * keyframes so times stay ascending, and that ascending order is what the keyframe lookup in
 * GenerateColors relies on. SaveProps and LoadProps write and read the keyframes and range as
 * children of the base class's Properties element.
 */
using System;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;


namespace LSS.Data.Scenes.StripScene
{
	public class DigitalAnim : StripAnimation
	{
		/// <summary>
		/// Lower bound of the palette range used when rendering, kept in [0, 1]; the property
		/// setters keep it no greater than usePalettePartEnd.
		/// </summary>
		float usePalettePartStart = 0.0f;
		/// <summary>
		/// Expected to be ordered by ascending time, because GenerateColors picks the first
		/// keyframe whose time is later than the playback time.
		/// </summary>
		private EnhancedList<Keyframe> keyframes = new EnhancedList<Keyframe>();
		float usePalettePartEnd = 1.0f;

		public DigitalAnim() { }
		public DigitalAnim(DigitalAnim sa) { CopyKeyframesFrom(sa); }

		public override string TypeName
		{
			get { return "DigitalAnim"; }
		}

		public override bool IsAnalog
		{
			get { return false; }
		}

		public override bool IsDigital
		{
			get { return true; }
		}

		public override ColorRGBW ColorStyle
		{
			set
			{
				foreach (var item in keyframes)
					item.GetPalette().SetColorStyle(value);
			}
		}

		public float UsePalettePartStart
		{
			get { return usePalettePartStart; }
			// Clamps to [0, 1], then raises the end if needed so start never exceeds end; e.g.
			// with end 0.4, setting start to 0.7 moves end to 0.7 as well.
			set
			{
				usePalettePartStart = value;
				MathUtils.PutToRange(ref usePalettePartStart, 0.0f, 1.0f);
				if (usePalettePartEnd < usePalettePartStart)
					usePalettePartEnd = usePalettePartStart;
			}
		}

		public float UsePalettePartEnd
		{
			get { return usePalettePartEnd; }
			// Clamps to [0, 1], then lowers the start if needed; e.g. setting -2 stores 0 and
			// pulls a start of 0.3 down to 0.
			set
			{
				usePalettePartEnd = value;
				MathUtils.PutToRange(ref usePalettePartEnd, 0.0f, 1.0f);
				if (usePalettePartEnd < usePalettePartStart)
					usePalettePartStart = usePalettePartEnd;
			}
		}

		public EnhancedList<Keyframe> Keyframes => keyframes;

		/// <summary>
		/// Produces one keyframe at time 0.5 whose palette holds a single black colour, via
		/// InsertNewPalette.
		/// </summary>
		public static DigitalAnim GenerateEmptyAnim()
		{
			var anim = new DigitalAnim();
			anim.InsertNewPalette(0.5f);

			return anim;
		}
		/// <summary>
		/// The inverse of AnalogAnim.ConvertToDigital: each keyframe becomes one colour point, its
		/// palette's first colour, at the keyframe's time. With no keyframes the result IsNone.
		/// </summary>
		public AnalogAnim ConvertToAnalog()
		{
			AnalogAnim result = new AnalogAnim();
			result.StripId = StripId;
			result.TimeOffset = TimeOffset;

			foreach (var keyframe in Keyframes)
			{
				// Only the first colour is taken, because of the break; a keyframe with an empty
				// palette adds no point.
				foreach (var c in keyframe.GetPalette().GetColors())
				{
					result.Palette.InsertNewPoint(keyframe.GetTime(), c.GetColor());
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Replaces the keyframes with clones of the source's, so later edits to either list do not
		/// share Keyframe objects; the range fields are assigned directly and skip the setter
		/// clamping.
		/// </summary>
		public override void CopyDataFrom(StripAnimation anim)
		{
			DigitalAnim da = (anim as DigitalAnim);

			keyframes.Clear();

			foreach (var item in da.Keyframes)
				keyframes.Add(item.Clone());

			usePalettePartStart = da.UsePalettePartStart;
			usePalettePartEnd = da.UsePalettePartEnd;
			StripId = da.StripId;
			TimeOffset = da.TimeOffset;
		}
		public void CopyKeyframesFrom(DigitalAnim sa)
		{
			keyframes.Clear();

			foreach (var item in sa.keyframes)
				keyframes.Add(item.Clone());
		}
		/// <summary>
		/// Reverses keyframe order and mirrors each time around 1,000,000 microseconds, e.g. a
		/// keyframe at 250,000 moves to 750,000; working from clones in frms keeps the reversed
		/// reads from seeing entries already overwritten.
		/// </summary>
		public void InvertAnimation()
		{
			var frms = new Keyframe[keyframes.Count];

			for (int i = 0; i < keyframes.Count; i++)
				frms[i] = keyframes[i].Clone();

			for (int i = 0; i < keyframes.Count; i++)
			{
				var i2 = keyframes.Count - i - 1;
				var pc = frms[i2].Clone();
				pc.SetTime((PositionValue)(1000000 - pc.GetTime().GetMicros()));
				keyframes[i] = pc;
			}
		}
		/// <summary>
		/// The scan stops at the first keyframe with a strictly later time, so a keyframe with an
		/// equal time goes after the existing ones; the returned index is where it landed.
		/// </summary>
		public int InsertPalette(Keyframe newPalette)
		{
			int index = 0;

			for (int i = 0; i < keyframes.Count; ++index, i++)
			{
				Keyframe ltf = keyframes[i];

				if (newPalette.GetTime() < ltf.GetTime())
					break;
			}

			keyframes.Insert(index, newPalette);

			return index;
		}
		/// <summary>
		/// Same placement rule as InsertPalette, comparing float ratios; the new keyframe starts
		/// with one black colour at palette position 0.5.
		/// </summary>
		public int InsertNewPalette(float timeIndex)
		{
			int index = 0;

			for (int i = 0; i < keyframes.Count; ++index, i++)
			{
				Keyframe ltf = keyframes[i];

				if (timeIndex < ltf.GetTime().GetFloatRatio())
					break;
			}

			var newPalette = new Keyframe();
			newPalette.SetTime((PositionValue)timeIndex);
			newPalette.GetPalette().GetColors().Add(new PositionedColor((PositionValue)0.5f, ColorRGBWs.Black));

			keyframes.Insert(index, newPalette);

			return index;
		}

		public override ColorCell GenerateStripFrame(RenderState2 rc)
		{
			var ssr = rc.Mapping.LEDRepresentation;
			return ColorCell.CreateStripFrame(ssr, GenerateColors(rc.Progress + TimeOffset.GetDouble(), rc.Brightness, rc.Mapping.LEDRepresentation.TotalPointCount()));
		}
		/// <summary>
		/// Shifts relTime by TimeOffset before rendering, so an offset of 0.25 plays the state at
		/// 0.25 when relTime is 0.
		/// </summary>
		public override ColorCell GenerateStripFrame(double relTime, byte alpha, StripLayout ssr)
		{
			return ColorCell.CreateStripFrame(ssr, GenerateColors(relTime + TimeOffset.GetDouble(), alpha, ssr.TotalPointCount()));
		}
		public override StripAnimation Clone()
		{
			DigitalAnim sa = new DigitalAnim();
			sa.Copy(this);

			return sa;
		}
		/// <summary>
		/// Appends clones to the current keyframe list without clearing it; Clone calls this on a
		/// fresh instance, whose list is empty.
		/// </summary>
		public override void Copy(StripAnimation sa)
		{
			DigitalAnim da = (sa as DigitalAnim);
			base.Copy(sa);

			foreach (var item in da.keyframes)
				this.keyframes.Add(item.Clone());

			this.usePalettePartStart = da.usePalettePartStart;
			this.usePalettePartEnd = da.usePalettePartEnd;
		}
		/// <summary>
		/// Uses the property setters for the range, start first, so neither setter has to move the
		/// other bound.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			keyframes.Clear();

			UsePalettePartStart = 0.0f;
			UsePalettePartEnd = 1.0f;
		}
		/// <summary>
		/// Returns true at once when keyframe counts or any pair of palette colour counts differ;
		/// otherwise counts differing fields and returns true only past one, e.g. a change to
		/// TimeOffset alone gives 1 and returns false.
		/// </summary>
		public override bool HasMoreThanOneDiff(StripAnimation anim)
		{
			DigitalAnim perf2 = (anim as DigitalAnim);

			int numOfDiffs = 0;

			if (TimeOffset != perf2.TimeOffset)
				++numOfDiffs;

			if (UsePalettePartStart != perf2.UsePalettePartStart)
				++numOfDiffs;

			if (UsePalettePartEnd != perf2.UsePalettePartEnd)
				++numOfDiffs;

			if (Keyframes.Count == perf2.Keyframes.Count)
			{
				for (int i = 0; i < perf2.Keyframes.Count; i++)
				{
					var frame1 = Keyframes[i];
					var frame2 = perf2.Keyframes[i];

					if (frame1.GetBrightness() != frame2.GetBrightness())
						++numOfDiffs;

					if (frame1.GetPosition() != frame2.GetPosition())
						++numOfDiffs;

					if (frame1.GetTransitionType() != frame2.GetTransitionType())
						++numOfDiffs;

					if (frame1.GetRepeat() != frame2.GetRepeat())
						++numOfDiffs;

					if (frame1.GetPalette().GetColors().Count == frame2.GetPalette().GetColors().Count)
						for (int j = 0; j < frame1.GetPalette().GetColors().Count; j++)
						{
							PositionedColor ca1 = frame1.GetPalette().GetColors()[j];
							PositionedColor ca2 = frame2.GetPalette().GetColors()[j];

							if (ca1.GetColor() != ca2.GetColor())
								++numOfDiffs;

							if (ca1.GetPosition() != ca2.GetPosition())
								++numOfDiffs;
						}
					else
						return true;
				}
			}
			else
				return true;

			return numOfDiffs > 1;
		}
		/// <summary>
		/// First finds the largest desaturated value over all palette colours, then rescales every
		/// colour toward the given one by 1 / max; e.g. a maximum of 0.5 gives ratio 2, and an
		/// all-zero maximum leaves ratio at 0.
		/// </summary>
		public override void Recolor(ColorRGBW color)
		{
			float hue, sat, val, white;
			float desatVal;

			float maxVal = 0;

			foreach (var frame in keyframes)
				foreach (var ca in frame.GetPalette().GetColors())
				{
					var c = ca.GetColor();
					c.ToHSV4_RGBW(out hue, out sat, out val, out white, out desatVal);

					if (maxVal < desatVal)
						maxVal = desatVal;
				}

			float ratio = 0.0f;
			if (maxVal > 0)
				ratio = 1.0f / maxVal;

			foreach (var frame in keyframes)
				foreach (var ca in frame.GetPalette().GetColors())
				{
					ca.CopyHsvScaled(color, ratio);
				}
		}

		/// <summary>
		/// Adds TimeOffset to rc.Progress, then delegates to GenerateStripFrame(rc).
		/// </summary>
		public override ColorCell GenerateFrame(RenderState2 rc)
		{
			rc.Progress += TimeOffset.GetDouble();
			return GenerateStripFrame(rc);
		}

		public override ColorRGBW[] GeneratePreview(double relTime, byte alpha, int numOfColors)
		{
			var ledColors = GenerateColors(relTime, alpha, numOfColors);

			return ledColors;
		}
		public override ColorRGBW[] GenerateGuiControlPreview(PositionValue relTime, byte alpha, int numOfColors)
		{
			var ledColors = GenerateColors(relTime.GetDouble(), alpha, numOfColors);
			ConvertColorsToPreview(ledColors);

			return ledColors;
		}
		/// <summary>
		/// Each column x samples time x / (w - 1), so with w = 101 column 50 shows time 0.5; each
		/// column's h colours fill rows top to bottom, stored row-major at y * w + x.
		/// </summary>
		public override SkiaSharp.SKBitmap GenerateGuiControlPreview(int w, int h)
		{
			SkiaSharp.SKColor[] colors = new SkiaSharp.SKColor[w * h];

			for (int x = 0; x < w; x++)
			{
				var val = (float)x / (float)(w - 1);

				var strip = GenerateGuiControlPreview((PositionValue)val, 255, h);
				for (int y = 0; y < h; y++)
				{
					var dc = strip[y].ToSKColor();

					int index = y * w + x;
					colors[index] = dc;
				}
			}

			var img = new SkiaSharp.SKBitmap(w, h, false);
			img.Pixels = colors;

			return img;
		}
		public ColorRGBW[] GenerateKeyframePreview(Keyframe keyFrame, int numOfColors)
		{
			var ledColors = GenerateKeyframeColors(keyFrame, numOfColors);

			return ledColors;
		}

		/// <summary>
		/// Writes the two range values first, then one PaletteKeyframe element per keyframe in list
		/// order.
		/// </summary>
		protected override void SaveProps(XmlSaveFile saveFile, System.Xml.XmlElement parent)
		{
			XmlUtils.AppendElement(saveFile.XmlDoc, parent, "UsedPalettePartStart", usePalettePartStart.ToString());
			XmlUtils.AppendElement(saveFile.XmlDoc, parent, "UsedPalettePartEnd", usePalettePartEnd.ToString());

			foreach (var pcItem in keyframes)
			{
				var pcElement = saveFile.XmlDoc.CreateElement("PaletteKeyframe");
				pcItem.Save(saveFile, pcElement);
				parent.AppendChild(pcElement);
			}
		}
		/// <summary>
		/// Loaded keyframes are appended in file order to whatever the list already holds; a
		/// keyframe that fails to load is logged and skipped, and the method still returns true.
		/// </summary>
		protected override bool LoadProps(XmlLoadFile loadFile, System.Xml.XmlNode parent)
		{
			System.Xml.XmlNode tchild = null;

			foreach (System.Xml.XmlNode child in parent.ChildNodes)
			{
				tchild = child;

				if (tchild.Name == "PaletteKeyframe")
				{
					Keyframe ltf = new Keyframe();

					if (ltf.Load(loadFile, tchild))
						keyframes.Add(ltf);
					else
						EZLogger.Error("Could not load digital strip animation");
				}

				// Every child is offered to both range reads, so these values can be found
				// whatever their position among the keyframe elements.
				XmlUtils.TryToLoadFloat(tchild, "UsedPalettePartStart", 0.0f, 1.0f, ref usePalettePartStart);
				XmlUtils.TryToLoadFloat(tchild, "UsedPalettePartEnd", 0.0f, 1.0f, ref usePalettePartEnd);
			}

			return true;
		}

		/// <summary>
		/// Compares only the R, G and B channels, one channel at a time; e.g. with threshold 10 and
		/// a palette red of 100, the search red is tested against the range 90 to 110, and the
		/// first palette colour that passes all three channels ends the search.
		/// </summary>
		public override bool ContaintsColorWithTreshold(ColorRGBW searchColor, byte treshold)
		{
			int searchRed = searchColor.R;
			int searchGreen = searchColor.G;
			int searchBlue = searchColor.B;

			//
			// minimalna apsolutna udaljenost od trazene boje nije prekoracena
			//
			foreach (var palette in keyframes)
				foreach (var ca in palette.GetPalette().GetColors())
				{
					int tempRed = ca.GetColor().R;
					int tempGreen = ca.GetColor().G;
					int tempBlue = ca.GetColor().B;

					int minDist = treshold;

					//
					// ispitujemo da li se trazena boja nalazi u threshold krugu [minDist]
					//
					if (
						MathUtils.IsInRange(searchRed, tempRed - minDist, tempRed + minDist) &&
						MathUtils.IsInRange(searchGreen, tempGreen - minDist, tempGreen + minDist) &&
						MathUtils.IsInRange(searchBlue, tempBlue - minDist, tempBlue + minDist)
						)
						return true;
				}

			return false;
		}

		/// <summary>
		/// The keyframe is cloned before Clear, because Clear drops it from the list; the result is
		/// two copies of it at time 0 and 1, with positions 0 and 1, and the full palette range
		/// restored.
		/// </summary>
		public bool CreateDefAnim(int paletteIndex)
		{
			var tf = keyframes[paletteIndex];
			var tfClone = tf.Clone();

			keyframes.Clear();
			usePalettePartStart = 0f;
			usePalettePartEnd = 1f;

			var start = tfClone.Clone();
			start.SetTime((PositionValue)0f);
			start.SetPosition(0f);
			keyframes.Add(start);

			var end = tfClone.Clone();
			end.SetTime((PositionValue)1f);
			end.SetPosition(1f);
			keyframes.Add(end);

			return true;
		}
		/// <summary>
		/// A keyframe not in the list (IndexOf gives -1) falls back to the last keyframe; an empty
		/// list gives an array of default colours.
		/// </summary>
		private ColorRGBW[] GenerateKeyframeColors(Keyframe keyframe, int numOfColors)
		{
			int index = Keyframes.IndexOf(keyframe);

			if (keyframes.Count == 0)
				return new ColorRGBW[numOfColors];

			ColorRGBW[] ledColors = new ColorRGBW[numOfColors];

			if (index == 0)
			{
				Keyframe.FillConstant(ledColors, keyframes[0], usePalettePartStart, usePalettePartEnd);

				return ledColors;
			}
			else if (index == -1)
			{
				Keyframe.FillConstant(ledColors, keyframes.LastItem, usePalettePartStart, usePalettePartEnd);

				return ledColors;
			}

			Keyframe.FillConstant(ledColors, keyframes[index], usePalettePartStart, usePalettePartEnd);

			return ledColors;
		}
		private ColorRGBW[] GenerateColors(double relTime, byte alpha, int numOfColors)
		{
			// A negative time is held at 0, while a time above 1 is brought into range by whole
			// steps; e.g. 2.3 becomes about 0.3, but exactly 1.0 stays 1.0.
			while (relTime < 0)
				relTime = 0;

			while (relTime > 1.0)
				relTime -= 1.0;

			if (keyframes.Count == 0)
				return new ColorRGBW[numOfColors];

			int index = -1;

			for (int i = 0; i < keyframes.Count; i++)
			{
				double tRelTime = relTime;
				var ft = keyframes[i].GetTime();

				if (tRelTime < ft.GetDouble())
				{
					index = i;
					break;
				}
			}

			ColorRGBW[] ledColors = new ColorRGBW[numOfColors];
			
			// Before the first keyframe's time, the first keyframe is drawn unblended at
			// transition 0.
			if (index == 0)
			{
				Keyframe.RenderTransition(ledColors, keyframes[0], keyframes[0], 0.0f, usePalettePartStart, usePalettePartEnd);

				for (int i = 0; i < ledColors.Length; i++)
					ledColors[i].A = (byte)(ledColors[i].A * alpha / 255);

				return ledColors;
			}
			else if (index == -1)
			{
				Keyframe.RenderTransition(ledColors, keyframes.LastItem, keyframes.LastItem, 0.0f, usePalettePartStart, usePalettePartEnd);

				for (int i = 0; i < ledColors.Length; i++)
					ledColors[i].A = (byte)(ledColors[i].A * alpha / 255);

				return ledColors;
			}

			// Keyframes at 0.2 and 0.6 with relTime 0.5 give (0.5 - 0.2) / (0.6 - 0.2) = 0.75;
			// equal times keep 0, avoiding a division by zero.
			double transitionPosition = 0.0;
			
			if (keyframes[index].GetTime() != keyframes[index - 1].GetTime())
				transitionPosition = (relTime - keyframes[index - 1].GetTime().GetDouble()) / (keyframes[index].GetTime().GetDouble() - keyframes[index - 1].GetTime().GetDouble());

			Keyframe.RenderTransition(ledColors, keyframes[index - 1], keyframes[index], (float)transitionPosition, usePalettePartStart, usePalettePartEnd);

			// Integer scaling of alpha by the requested brightness; e.g. A 200 with alpha 128
			// gives 25600 / 255 = 100.
			for (int i = 0; i < ledColors.Length; i++)
				ledColors[i].A = (byte)(ledColors[i].A * alpha / 255);

			return ledColors;
		}
		private void ConvertColorsToPreview(ColorRGBW[] ledColors)
		{
			for (int i = 0; i < ledColors.Length; i++)
				ledColors[i].ConvertToRGBPreview();
		}
	}
}
