/*
 * Holds the ordered strips of one output in an Ethernet mapping, along with its strip type, cut
 * range and inversion flag, and turns a frame into one flat color array. AddStrip and InsertStrip
 * set this output as each strip's parent and size its channel mapping from the strip type. They
 * also raise change notifications for the count and oversize properties. GetColors walks the
 * strips in order and appends their colors to a reused buffer, then cuts and reverses the result.
 * SaveXml and LoadXml round-trip the type, the inversion flag and the strips.
 */
using System;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.LEDNET3;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// One output of an Ethernet mapping holding a list of strips
/// </summary>
public sealed class EthernetOutput2 : ReactiveObject
{
	bool cutting;
	int cuttingStart;
	int cuttingEnd;
	bool isInverted;
	/// <summary>
	/// Result buffer kept between GetColors calls and reused while its length stays the same, so a
	/// caller may get back the same array as the previous call.
	/// </summary>
	ColorRGBW[] outputColors;
	StripType.AvTypes stripType = StripType.AvTypes.WS2811;
	AvaloniaList<OutputStrip> strips = new AvaloniaList<OutputStrip>();
	/// <summary>
	/// Scratch buffer, cleared at the start of every GetColors call.
	/// </summary>
	IncreasingArray<ColorRGBW> colors = new IncreasingArray<ColorRGBW>();
	EthernetMapping parentMappingEthernet;

	public EthernetOutput2()
	{
	}

	public string Title
	{
		get { return $"Output {Index + 1}"; }
	}

	public int Index
	{
		// Position in the parent's Outputs list; index 0 gives the title "Output 1".
		get { return ParentMappingEthernet.Outputs.IndexOf(this); }
	}

	public bool? IsInverted
	{
		get { return isInverted; }
		set
		{
			// A null value, such as from a three-state binding, leaves the flag unchanged.
			if (!value.HasValue)
				return;
			isInverted = value.Value;
		}
	}

	public bool IsEmpty
	{
		get { return strips.Count == 0; }
	}

	public StripType StripType
	{
		get { return StripType.GetStrip(stripType); }
		set
		{
			stripType = value.Type;
			this.RaisePropertyChanged("StripType");
			this.RaisePropertyChanged("TypeStr");
			this.RaisePropertyChanged("IsOverSize");
			this.RaisePropertyChanged("IsNotOverSize");
		}
	}

	public StripType StripTypeReadonly
	{
		get { return StripType.GetStrip(stripType); }
	}

	public string TypeStr
	{
		get { return StripType.Title; }
	}

	public IAvaloniaReadOnlyList<OutputStrip> Strips
	{
		get { return strips; }
	}

	public EthernetMapping ParentMappingEthernet
	{
		get { return parentMappingEthernet; }
		internal set { parentMappingEthernet = value; }
	}

	/// <summary>
	/// Strips are compared pairwise in list order; the parent mapping is not compared.
	/// </summary>
	public bool IsSameAs(EthernetOutput2 other)
	{
		if (stripType != other.stripType)
			return false;
		if (strips.Count != other.strips.Count)
			return false;
		for (int i = 0; i < other.strips.Count; i++)
		{
			OutputStrip mine = strips[i];
			OutputStrip theirs = other.strips[i];
			if (!mine.IsSameAs(theirs))
				return false;
		}
		if (cutting != other.cutting)
			return false;
		if (cuttingStart != other.cuttingStart)
			return false;
		if (cuttingEnd != other.cuttingEnd)
			return false;
		if (isInverted != other.isInverted)
			return false;
		return true;
	}

	public void AddStrip(OutputStrip strip)
	{
		strip.ParentOutput = this;
		strips.Add(strip);
		// The channel limit comes from the bytes per color of the current strip type.
		strip.OutputChannels.MaxChannels = StripType.GetBytesPerColor(StripType.Type);
		this.RaisePropertyChanged("Strips");
		this.RaisePropertyChanged("IsEmpty");
		this.RaisePropertyChanged("LEDsCount");
		this.RaisePropertyChanged("IsOverSize");
		this.RaisePropertyChanged("IsNotOverSize");
	}

	public void InsertStrip(int index, OutputStrip strip)
	{
		strip.ParentOutput = this;
		strips.Insert(index, strip);
		strip.OutputChannels.MaxChannels = StripType.GetBytesPerColor(StripType.Type);
		this.RaisePropertyChanged("Strips");
		this.RaisePropertyChanged("IsEmpty");
		this.RaisePropertyChanged("LEDsCount");
		this.RaisePropertyChanged("IsOverSize");
		this.RaisePropertyChanged("IsNotOverSize");
	}

	public void RemoveStrip(int index)
	{
		OutputStrip strip = strips[index];
		strip.ParentOutput = null;
		strips.RemoveAt(index);
		this.RaisePropertyChanged("Strips");
		this.RaisePropertyChanged("IsEmpty");
		this.RaisePropertyChanged("LEDsCount");
		this.RaisePropertyChanged("IsOverSize");
		this.RaisePropertyChanged("IsNotOverSize");
	}

	public bool Cutting
	{
		get { return cutting; }
		set { cutting = value; }
	}

	public int CuttingStart
	{
		get { return cuttingStart; }
		set { cuttingStart = value; }
	}

	public int CuttingEnd
	{
		get { return cuttingEnd; }
		set { cuttingEnd = value; }
	}

	public int LEDsCount
	{
		get
		{
			int count = 0;
			// With strips of 60 and 50 LEDs the total is 110, so a type whose MaxLedsCount is 100
			// makes IsOverSize true.
			foreach (OutputStrip strip in Strips)
				count += strip.LEDsCount;
			return count;
		}
	}

	public bool IsOverSize
	{
		get { return StripType.MaxLedsCount < LEDsCount; }
	}

	public bool IsNotOverSize
	{
		get { return !IsOverSize; }
	}

	public void Reset()
	{
		// Restores the defaults without raising change notifications.
		stripType = StripType.AvTypes.WS2811;
		cutting = false;
		cuttingStart = 0;
		cuttingEnd = 0;
		isInverted = false;
		strips.Clear();
	}

	public void CopyFrom(EthernetOutput2 source)
	{
		Reset();
		stripType = source.stripType;
		cutting = source.cutting;
		cuttingStart = source.cuttingStart;
		cuttingEnd = source.cuttingEnd;
		isInverted = source.isInverted;
		foreach (OutputStrip strip in source.strips)
		{
			// Each strip is cloned and then reparented, so the copy shares no strips with the
			// source.
			OutputStrip copy = strip.Clone();
			strips.Add(copy);
			copy.ParentOutput = this;
		}
	}

	public EthernetOutput2 Clone()
	{
		EthernetOutput2 copy = new EthernetOutput2();
		copy.CopyFrom(this);
		return copy;
	}

	/// <summary>
	/// Collect colors of all strips of this output for the given frame
	/// </summary>
	/// <returns>Colors or null when the cut range is empty</returns>
	public ColorRGBW[] GetColors(FrameState frame)
	{
		colors.Clear();
		foreach (OutputStrip strip in Strips)
		{
			int stripId = strip.StripID;
			// A strip whose id the frame doesn't know adds no colors, so the strips after it move
			// forward in the output.
			if (frame.FindStripById(stripId) == null)
				continue;
			ColorCell cell = frame.GetLedController().GetColorCell(stripId);
			if (cell == null)
			{
				// Without a color cell, the strip adds LEDsCount default colors so that later
				// strips keep their positions.
				for (int i = 0; i < strip.LEDsCount; i++)
					colors.Add(new ColorRGBW());
				continue;
			}
			ChannelMapping channels = strip.OutputChannels;
			foreach (PixelGroup group in cell.GetPixelGroups())
			{
				// Color balance is applied before appending, and channel remapping runs only on
				// the range just appended and only when the frame reports changes.
				strip.ApplyColorBalance(group.GetColors());
				int start = colors.Count;
				group.AppendColors(colors);
				if (frame.GetHasChanges())
					channels.RemapColors(colors.Items, start, group.GetColors().Length);
			}
		}

		if (cutting)
		{
			// Both bounds are clamped into 0..Count and written back to the fields. With 50
			// colors, start 10 and end 80 become 10 and 50, so 40 colors are copied; an empty or
			// reversed range returns null.
			MathUtils.PutToRange(ref cuttingStart, 0, colors.Count);
			MathUtils.PutToRange(ref cuttingEnd, 0, colors.Count);
			if (cuttingEnd - cuttingStart <= 0)
				return null;
			int length = cuttingEnd - cuttingStart;
			if (outputColors == null || outputColors.Length != length)
				outputColors = new ColorRGBW[length];
			Array.Copy(colors.Items, cuttingStart, outputColors, 0, length);
		}
		else if (outputColors == null || outputColors.Length != colors.Count)
		{
			outputColors = colors.ToArray();
		}
		else
		{
			Array.Copy(colors.Items, outputColors, outputColors.Length);
		}
		// Inversion runs after cutting, so only the cut slice is reversed.
		if (isInverted)
			ReverseArray(ref outputColors, outputColors.Length);
		return outputColors;
	}

	protected void ReverseArray(ref ColorRGBW[] array, int count)
	{
		// Swaps the first count elements in place; with an odd count the middle element stays
		// where it is.
		for (int i = 0; i < count / 2; i++)
		{
			ColorRGBW temp = array[i];
			array[i] = array[count - i - 1];
			array[count - i - 1] = temp;
		}
	}

	public void SaveXml(XmlSaveFile file, XmlElement element)
	{
		XmlUtils.AppendAttribute(file.XmlDoc, element, "Inverted", isInverted.ToString());
		// The strip type is stored as its integer enum value.
		XmlUtils.AppendAttribute(file.XmlDoc, element, "Type", ((int)stripType).ToString());
		XmlElement stripsElement = file.XmlDoc.CreateElement("Strips");
		foreach (OutputStrip strip in Strips)
		{
			XmlElement stripElement = file.XmlDoc.CreateElement("Strip");
			strip.SaveXml(file, stripElement);
			stripsElement.AppendChild(stripElement);
		}
		element.AppendChild(stripsElement);
	}

	public bool LoadXml(XmlLoadFile file, XmlNode node)
	{
		Reset();
		// Reset runs first, so a missing or bad Type or Inverted attribute returns false and
		// leaves the output empty.
		if (!XmlUtils.GetInt32Attribute(node, "Type", 0, int.MaxValue, out int type))
			return false;
		stripType = (StripType.AvTypes)type;
		if (!XmlUtils.GetBoolAttribute(node, "Inverted", out isInverted))
			return false;
		int stripsNodes = 0;
		foreach (XmlNode child in node.ChildNodes)
		{
			if (child.Name == "Strips")
			{
				foreach (XmlNode stripNode in child.ChildNodes)
				{
					OutputStrip strip = new OutputStrip();
					// Strips that fail to load are skipped, and the rest are kept.
					if (strip.LoadXml(file, stripNode))
					{
						strip.ParentOutput = this;
						strips.Add(strip);
					}
				}
				// Success needs at least one Strips element, even if that element has no strips.
				stripsNodes++;
			}
		}
		foreach (OutputStrip strip in strips)
		{
			// Aligns each loaded strip's channel limit with the loaded strip type.
			int bytesPerColor = StripType.GetBytesPerColor(StripType.Type);
			if (bytesPerColor != strip.OutputChannels.MaxChannels)
				strip.OutputChannels.MaxChannels = bytesPerColor;
		}
		return stripsNodes >= 1;
	}
}
