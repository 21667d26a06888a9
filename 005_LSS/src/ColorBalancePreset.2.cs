/*
 * Converts an RGBW input into a balanced RGBW output using seven calibration colors and four
 * per-channel fade curves, and saves and loads those settings as XML. ApplyColorBalance scales the
 * input so its largest RGB channel is 255, finds the hue segment between two calibration entries,
 * and interpolates from entry 0 toward that segment. It then scales the result back by the
 * original brightness and passes each channel through its fade. Only ResetChannels allocates
 * _RgbColors and _ColorFades; CopyFrom calls it itself, but ApplyColorBalance, SetChannel, SaveXml
 * and LoadXml need it to have run first. NoPreset is a shared marker that is compared by
 * reference.
 */
using Avalonia;
using FenbeRa.Laser;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using System.Collections.Generic;
using System.Xml;

#nullable enable

public sealed class ColorBalancePreset : ReactiveObject
{
	private RgbwColor? _OverridedInputColor;// override input
	private string? _Name;
	private RgbwColor[] _RgbColors;
	private LinearFunction[] _ColorFades;
	public static ColorBalancePreset NoPreset = new ColorBalancePreset() { Name = "None" };

	public string NameReadonly => _Name!;
	/// <summary>
	/// Compares references with the shared NoPreset instance, so a copy that is also named None
	/// still counts as a real preset.
	/// </summary>
	public string ButtonTitle => this == NoPreset ? "Set Color Balanace" : Name;
	public bool IsNone => this == NoPreset;
	public bool IsValid => this != NoPreset;
	public string? Name
	{
		get => _Name;
		set
		{
			if (_Name == value) return;
			_Name = value;
			this.RaisePropertyChanged(nameof(Name));
			this.RaisePropertyChanged(nameof(NameReadonly));
			this.RaisePropertyChanged(nameof(ButtonTitle));
		}
	}
	public RgbwColor? OverridedInputColor
	{
		get => _OverridedInputColor;
		set
		{
			if (_OverridedInputColor == value) return;
			_OverridedInputColor = value;
			this.RaisePropertyChanged(nameof(OverridedInputColor));
			this.RaisePropertyChanged(nameof(OverridedInputColorReadonly));
		}
	}
	public RgbwColor? OverridedInputColorReadonly => _OverridedInputColor;
	public RgbwColor[] RgbColors => _RgbColors;
	public LinearFunction[] ColorFades => _ColorFades;
	public LinearFunction FadeR => _ColorFades[0];
	public LinearFunction FadeG => _ColorFades[1];
	public LinearFunction FadeB => _ColorFades[2];
	public LinearFunction FadeW => _ColorFades[3];

	public static LinearFunction CreateDefaultFade() // default fade function
	{
		// Identity curve on a 0..255 by 0..255 area; __ApplyLoadedFunctions rejects loaded fades
		// whose area differs.
		var result = new LinearFunction(new PixelRect(0, 0, 255, 255));
		result.AddPoint(0, 0);
		result.AddPoint(255, 255);
		return result;
	}
	public void ResetChannels()
	{
		_RgbColors = new RgbwColor[7];
		for (int i = 0; i < _RgbColors.Length; i++)
			_RgbColors[i] = new RgbwColor();
		// Index 0 is the base that every output starts from; indices 1 to 6 are set with three
		// values, each having one or two channels at 255.
		SetChannel(0, new byte[] { 255, 255, 255, 255 });
		SetChannel(1, new byte[] { 255, 0, 0 });
		SetChannel(2, new byte[] { 0, 255, 0 });
		SetChannel(3, new byte[] { 0, 0, 255 });
		SetChannel(4, new byte[] { 0, 255, 255 });
		SetChannel(5, new byte[] { 255, 0, 255 });
		SetChannel(6, new byte[] { 255, 255, 0 });

		_ColorFades = new LinearFunction[4];
		for (int i = 0; i < 4; i++)
			_ColorFades[i] = CreateDefaultFade();
	}

	public void Reset()
	{
		ResetChannels();
	}
	public void CopyFrom(ColorBalancePreset from)
	{
		Reset();
		// Reset leaves _OverridedInputColor alone, so an override already on this object survives
		// when the source has none.
		if (from._OverridedInputColor != null)
			_OverridedInputColor = from.OverridedInputColor!.Clone();
		_Name = from.Name;
		for (int i = 0; i < from._RgbColors.Length; i++)
			_RgbColors[i] = from._RgbColors[i].Clone();
		for (int i = 0; i < from._ColorFades.Length; i++)
			_ColorFades[i] = from._ColorFades[i].Clone();
	}
	public ColorBalancePreset Clone2()
	{
		var result = new ColorBalancePreset();
		result.CopyFrom(this);
		return result;
	}

	public void SetChannel(int channel, byte[] values)
	{
		// Out-of-range channels are ignored, and arrays whose length is not 3 or 4 change nothing.
		if (!Arrays.IsInArrayRange(channel, _RgbColors.Length))
			return;

		if (values.Length == 3)
			_RgbColors[channel].SetChannels(values[0], values[1], values[2]);

		if (values.Length == 4)
			_RgbColors[channel].SetChannels(values[0], values[1], values[2], values[3]);
	}

	public void ApplyColorBalance(ref ColorRGBW rawInputs)
	{
		int chQ0R, chQ0G, chQ0B, chQ0W;
		// check color overrides
		chQ0R = rawInputs.R;
		chQ0G = rawInputs.G;
		chQ0B = rawInputs.B;
		chQ0W = rawInputs.W;
		if (OverridedInputColor != null)
		{
			chQ0R = OverridedInputColor.channels[0];
			chQ0G = OverridedInputColor.channels[1];
			chQ0B = OverridedInputColor.channels[2];
			chQ0W = OverridedInputColor.channels[3];
		}
		// Black RGB returns with rawInputs untouched, W included, even when an override is set;
		// this exit also keeps maxRGB nonzero for the divisions below.
		if (chQ0R + chQ0G + chQ0B == 0)
			return; /// <=== QUICK EXIT

		// normalize values to max possible range
		int maxRGB = chQ0R;
		if (chQ0G > maxRGB)
			maxRGB = chQ0G;
		if (chQ0B > maxRGB)
			maxRGB = chQ0B;
		// Example: (100, 50, 0, 20) has maxRGB 100 and becomes (255, 127, 0, 51); W is not
		// clamped, so a W above maxRGB scales past 255.
		chQ0R = 255 * chQ0R / maxRGB;
		chQ0G = 255 * chQ0G / maxRGB;
		chQ0B = 255 * chQ0B / maxRGB;
		chQ0W = 255 * chQ0W / maxRGB;

		// identify current segment & lerp
		RgbwColor colorFrom = null!; // lerp, from
		RgbwColor colorTo = null!; // lerp, to
		int lerpSpan = 0; // lerp, span
		int lerpPos = 0; // lerp, position

		// calculate lerp target segments
		if (chQ0G >= chQ0B && chQ0G >= chQ0R)
		{
			if (chQ0R >= chQ0B)
			{
				colorFrom = _RgbColors[2];
				colorTo = _RgbColors[6];
				lerpSpan = 255 - chQ0B;
				if (lerpSpan == 0)
					lerpPos = 0;
				else
					lerpPos = 255 * (chQ0R - (255 - lerpSpan)) / lerpSpan;
			}
			else
			{
				colorFrom = _RgbColors[4];
				colorTo = _RgbColors[2];
				lerpSpan = 255 - chQ0R;
				if (lerpSpan == 0)
					lerpPos = 0;
				else
					lerpPos = 255 * (255 - chQ0B) / lerpSpan;
			}
		}
		else
		{
			if (chQ0R >= chQ0B)
			{
				if (chQ0G >= chQ0B)
				{
					// Example: normalized (255, 127, 0) lands here with lerpSpan 255 and lerpPos
					// 255*(255-127)/255 = 128, about halfway from index 6 toward index 1.
					colorFrom = _RgbColors[6];
					colorTo = _RgbColors[1];
					lerpSpan = 255 - chQ0B;
					if (lerpSpan == 0)
						lerpPos = 0;
					else
						lerpPos = 255 * (255 - chQ0G) / lerpSpan;
				}
				else
				{
					colorFrom = _RgbColors[1];
					colorTo = _RgbColors[5];
					lerpSpan = 255 - chQ0G;
					if (lerpSpan == 0)
						lerpPos = 0;
					else
						lerpPos = 255 * (chQ0B - (255 - lerpSpan)) / lerpSpan;
				}
			}
			else
			{
				if (chQ0R >= chQ0G)
				{
					colorFrom = _RgbColors[5];
					colorTo = _RgbColors[3];
					lerpSpan = 255 - chQ0G;
					if (lerpSpan == 0)
						lerpPos = 0;
					else
						lerpPos = 255 * (255 - chQ0R) / lerpSpan;
				}
				else
				{
					colorFrom = _RgbColors[3];
					colorTo = _RgbColors[4];
					lerpSpan = 255 - chQ0R;
					if (lerpSpan == 0)
						lerpPos = 0;
					else
						lerpPos = 255 * (chQ0G - (255 - lerpSpan)) / lerpSpan;
				}
			}
		}

		// lerp R,G,B,W 
		rawInputs.R = (byte)_ColorFades[0].GetValue((maxRGB * _Lerp(
			_RgbColors[0][0],
			colorFrom[0],
			colorTo[0],
			lerpSpan,
			lerpPos) + 127) / 0xff);
		// Each channel is scaled back by maxRGB/255, with +127 for rounding, before its fade. With
		// default channels and fades, input (100, 50, 0) gives R (100*255+127)/255 = 100 and G
		// (100*127+127)/255 = 50, which is the original RGB.
		rawInputs.G = (byte)_ColorFades[1].GetValue((maxRGB * _Lerp(
			_RgbColors[0][1],
			colorFrom[1],
			colorTo[1],
			lerpSpan,
			lerpPos) + 127) / 0xff);
		rawInputs.B = (byte)_ColorFades[2].GetValue((maxRGB * _Lerp(
			_RgbColors[0][2],
			colorFrom[2],
			colorTo[2],
			lerpSpan,
			lerpPos) + 127) / 0xff);
		rawInputs.W = (byte)_ColorFades[3].GetValue((maxRGB * _Lerp(
			_RgbColors[0][3],
			colorFrom[3],
			colorTo[3],
			lerpSpan,
			lerpPos) + 127) / 0xff);
	}
	/// <summary>
	/// Blends from toward to by pos/255, then moves from A toward that blend by span/255,
	/// truncating at each integer division. Span 0 returns A, so a grey input yields the index-0
	/// color scaled by its brightness.
	/// </summary>
	private int _Lerp(int A, int from, int to, int span, int pos)
	{
		return A + span * (from - A + pos * (to - from) / 255) / 255;
	}

	public void SaveXml(XmlSaveFile saveFile, XmlElement element)
	{
		XmlUtils.AppendElement(saveFile, element, "Name", _Name);

		for (int i = 0; i < _RgbColors.Length; i++)
		{
			var colorElem = saveFile.XmlDoc.CreateElement("ColorChannels");
			_RgbColors[i].SaveXml(saveFile, colorElem);
			element.AppendChild(colorElem);
		}
		for (int i = 0; i < _ColorFades.Length; i++)
		{
			var laserFunc = saveFile.XmlDoc.CreateElement("ColorFade");
			_ColorFades[i].Save(saveFile.XmlDoc, laserFunc);
			element.AppendChild(laserFunc);
		}
	}
	public bool LoadXml(XmlLoadFile loadFile, XmlNode element)
	{
		// Counts a loaded Name; the result is true when that count plus the number of
		// ColorChannels read equals 8, as with one Name and seven channels.
		int loadedCount = 0;

		int pos = 0;
		var funcs = new List<LinearFunction>();
		foreach (XmlNode node in element.ChildNodes)
		{
			if (XmlUtils.TryToLoadString(node, "Name", ref _Name))
				loadedCount++;
			if (node.Name == "ColorChannels")
			{

				// Returns false on an eighth channel or a failed channel load; channels already
				// read stay overwritten and no fades are applied.
				if (pos >= 7)
					return false;
				if (!_RgbColors[pos].LoadXml(loadFile, node))
					return false;
				pos++;
			}
			if (node.Name == "ColorFade")
			{
				// Fades that fail to load are dropped; fade problems never change the return value
				// and are only logged.
				var laserFunc = CreateDefaultFade();
				if (laserFunc.Load(node))
					funcs.Add(laserFunc);
			}
		}
		__ApplyLoadedFunctions(funcs);
		return (loadedCount + pos) == 8;
	}

	private void __ApplyLoadedFunctions(List<LinearFunction> funcs)
	{
		// All or nothing: unless exactly four fades loaded and each covers the area 0,0,255,255,
		// the current fades are kept.
		if (funcs.Count != 4)
		{
			EZLogger.Error("ApplyLoadedFunctions - not enough functions");
			return;
		}

		for (int i = 0; i < funcs.Count; i++)
		{
			if (funcs[i].AreaRect.X != 0 ||
				funcs[i].AreaRect.Y != 0 ||
				funcs[i].AreaRect.Width != 255 ||
				funcs[i].AreaRect.Height != 255)
			{
				EZLogger.Error("ApplyLoadedFunctions - function invalid (" + i + ")");
				return;
			}
		}
		// rewrite
		for (int i = 0; i < _ColorFades.Length; i++)
		{
			_ColorFades[i] = funcs[i];
		}
	}
}
