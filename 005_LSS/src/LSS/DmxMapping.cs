/*
 * Keeps an ordered list of DMX channel slots, each tying a run of consecutive addresses in a
 * 512-byte universe to one strip's colour, and turns them into output frames. BuildOutputFrame
 * fills a new 512-byte array from the render context, and ApplyEffect sends it through the parent
 * device and marks output as active. Reset, Clear, Disconnect and Initialize can blank devices by
 * zeroing the data part of a reusable header-plus-data packet and sending it to connected
 * registered devices. Address helpers test slots for overlap and derive each slot's maximum size,
 * up to four channels; Save and Load round-trip the list as DMXItem elements.
 */
global using DmxMapping = LSS.DmxMapping;
using System;
using System.Collections.Generic;
using Avalonia.Collections;
using ReactiveUI;


namespace LSS;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class DmxMapping : PluginNodeBase
{
	private NetworkDevice parent;
	/// <summary>
	/// Holds the header struct followed by 512 DMX data bytes; Reset and Initialize reuse it to
	/// send blanking packets.
	/// </summary>
	private byte[] packetBuffer;
	private int dataOffset;    // offset of dmx data in buffer
	/// <summary>
	/// InsertItemSorted keeps this in ascending Address order, but Load and CopyFrom append slots
	/// in their source order.
	/// </summary>
	private AvaloniaList<ChannelSlot2> items = new AvaloniaList<ChannelSlot2>();

	private byte[] dmxBuffer = new byte[512];

	public unsafe DmxMapping()
	{
		packetBuffer = new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(dje_zWAPRBTME4VGCSDTAYCT4LPQCUXBA_ejd.dje_zEE38Z7BC_ejd)) + 512];
		fixed (
			byte* ptr = packetBuffer)
		{
			// The header is written in place at the start of the pinned buffer, so the 512 bytes
			// after it stay free for channel data.
			dje_zWAPRBTME4VGCSDTAYCT4LPQCUXBA_ejd.dje_zEE38Z7BC_ejd* header = (dje_zWAPRBTME4VGCSDTAYCT4LPQCUXBA_ejd.dje_zEE38Z7BC_ejd*)(void*)ptr;
			(*header).qrj(3u, 512u);
		}
		dataOffset = System.Runtime.InteropServices.Marshal.SizeOf(typeof(dje_zWAPRBTME4VGCSDTAYCT4LPQCUXBA_ejd.dje_zEE38Z7BC_ejd));
	}

	public IAvaloniaReadOnlyList<ChannelSlot2> Items => items;

	public override bool IsEmpty => items.Count == 0;

	public override string TypeName => "DMXMapping";

	public override string DisplayName => "DMX (Analog)";

	public override NetworkDevice Parent
	{
		get
		{
			return parent;
		}
		set
		{
			if (parent != value)
			{
				parent = value;
				this.RaisePropertyChanged("Parent");
			}
		}
	}

	public override bool IsEqualTo(PluginNodeBase node)
	{
		// The cast throws InvalidCastException for any other node type. Slots are compared
		// pairwise by position, so the same slots in a different order count as unequal.
		DmxMapping other = (DmxMapping)node;
		if (items.Count != other.Items.Count)
		{
			return false;
		}
		for (int i = 0; i < items.Count; i++)
		{
			ChannelSlot2 item = items[i];
			ChannelSlot2 otherItem = other.items[i];
			if (!item.IsSameSlot(otherItem))
			{
				return false;
			}
		}
		return true;
	}

	public void UpdateMaxSizes()
	{
		ChannelSlot2 slot = default(ChannelSlot2);
		foreach (ChannelSlot2 item in items)
		{
			slot = item;
			// Assigns through to the stored slot, so each item's MaxSize is recomputed against the
			// current layout of the list.
			slot.MaxSize = ComputeMaxSize(slot);
		}
	}

	public bool IsAddressRangeFree(int address, int count, ChannelSlot2 ignored)
	{
		ChannelSlot2 slot = default(ChannelSlot2);
		// Rejects ranges that start below 0 or run past the last channel, e.g. address 511 with
		// count 2 ends at 513.
		if (address < 0 || 512 < address + count)
		{
			return false;
		}
		foreach (ChannelSlot2 item in this.items)
		{
			slot = item;
			if (ignored == slot)
			{
				continue;
			}
			// Half-open overlap test. Example: a slot at 10 with 3 channels covers 10 to 12, so a
			// request at 12 with count 2 overlaps and one at 13 does not.
			if (slot.Address < address + count && address < slot.Address + slot.OutputChannels.Channels.Count)
			{
				return false;
			}
		}
		return true;
	}

	public int ComputeMaxSize(ChannelSlot2 slot)
	{
		int result;
		// Starts at 1 even if the slot's own address is taken, then grows while the next larger
		// range from slot.Address is free, ignoring the slot itself. Example: with another slot at
		// 13, a slot at 10 finds sizes 2 and 3 free and 4 blocked, giving 3.
		int num = (result = 1);
		while (num < 4 && IsAddressRangeFree(slot.Address, num + 1, slot))
		{
			result = num + 1;
			num++;
		}
		return result;
	}

	public byte[] BuildDmxFrame(RenderContext context, IList<LedStrip> strips)
	{
		return null;
	}

	public byte[] BuildDmxPreviewFrame(RenderContext context, IList<LedStrip> strips)
	{
		return null;
	}

	public void InsertItemSorted(ChannelSlot2 newItem)
	{
		ChannelSlot2 slot = default(ChannelSlot2);
		int num = 0;
		foreach (ChannelSlot2 item in this.items)
		{
			// Stops before the first slot with a strictly larger address, so an equal address goes
			// after existing ones: addresses 1, 5, 9 plus a new 5 gives index 2. The scan assumes
			// the list is already sorted.
			if (newItem.Address < (slot = item).Address)
			{
				break;
			}
			num++;
		}
		this.items.Insert(num, newItem);
		this.RaisePropertyChanged("Items");
	}

	public void RemoveItem(ChannelSlot2 item)
	{
		items.Remove(item);
		this.RaisePropertyChanged("Items");
	}

	public void SwapItems(int first, int second)
	{
		// Both indices must be valid, and the swap can leave the list out of address order.
		ChannelSlot2 value = items[first];
		items[first] = items[second];
		items[second] = value;
		this.RaisePropertyChanged("Items");
	}

	/// <summary>
	/// The device and preview arguments are not used; the frame goes only through parent.
	/// </summary>
	public override void ApplyEffect(RenderContext context, IList<LedStrip> strips, EthernetDevice device, bool preview)
	{
		if (parent == null)
		{
			return;
		}
		outputActive = true;
		byte[] buffer = BuildOutputFrame(context, strips);
		parent.SendPacket(OutputProtocol.DeviceCommandKind.Dmx, buffer);
	}

	/// <summary>
	/// Set by ApplyEffect and cleared by Reset, so only the first Reset after output sends a
	/// blanking packet.
	/// </summary>
	private bool outputActive = false;

	public override void Reset()
	{
		if (parent == null)
		{
			return;
		}
		if (!outputActive)
		{
			return;
		}
		outputActive = false;
		List<EthernetDevice> devices = DeviceRegistry.GetDevices();
		if (devices == null)
		{
			return;
		}
		byte[] array = new byte[512];
		for (int i = 0; i < 512; i++)
		{
			array[i] = 0;
		}
		// The data bytes are zeroed only when at least one device is registered; the header keeps
		// the values set in the constructor.
		if (DeviceRegistry.GetDevices().Count > 0)
		{
			for (int i = 0; i < 512; i++)
			{
				packetBuffer[dataOffset + i] = array[i];
			}
		}
		foreach (EthernetDevice item in DeviceRegistry.GetDevices())
		{
			if (item != null && item.IsConnected())
			{
				// Sends the whole header-plus-data buffer, not the bare 512-byte frame that
				// ApplyEffect passes to parent.
				item.SendMessage(OutputProtocol.DeviceCommandKind.Dmx, packetBuffer);
			}
		}
	}

	// The name the callers of the global DmxMapping (src/DmxMapping.cs, left out) use.
	public byte[] BuildFrame(RenderContext context, IList<LedStrip> strips) => BuildOutputFrame(context, strips);
	// The names the export jobs give it (TimelineOutputJob, LightingPlayback; their left-out repeat
	// ShowLdmExporter calls BuildFrame at the same step).
	public byte[] BuildPacket(RenderContext context, IList<LedStrip> strips) => BuildOutputFrame(context, strips);
	public byte[] DMXFromCommandPak(RenderContext context, IList<LedStrip> strips) => BuildOutputFrame(context, strips);
	// The .ls2 importer's name (src/WorkspaceImporter.cs) for InsertItemSorted.
	public void AddOutput(ChannelSlot2 item) => InsertItemSorted(item);

	public byte[] BuildOutputFrame(RenderContext context, IList<LedStrip> strips)
	{
		int i;
		// Channels that no slot covers, or whose type matches none of the cases below, stay 0.
		byte[] array = new byte[512];
		for (int j = 0; j < 512; j++)
		{
			array[j] = 0;
		}
		FenbeRa.Performance.ColorRGBW color;
		ColorFrame frame;
		ColorBalancePreset balance;
		ConstantParameter constant;
		foreach (ChannelSlot2 item in items)
		{
			// A slot whose strip index yields no frame writes nothing, and where addresses
			// overlap, later slots overwrite earlier ones.
			frame = context.hos(item.AnalogStripIndex);
			if (frame != null)
			{
				// Only the first colour of the first strip is used; a frame without strips gives
				// black.
				color = ((frame.GetStrips().Count > 0) ? frame.GetStrips()[0].GetColors()[0] : new FenbeRa.Performance.ColorRGBW(0, 0, 0));
				balance = item.ColorBalance;
				if (balance != null && 0 < item.ColorBalanceIndex)
				{
					balance.ApplyColorBalance(ref color);
				}
				// Address is used directly as a zero-based index, and channels past 511 are
				// dropped. Example: Address 10 with Red, Green and a constant 255 on colour (200,
				// 100, 50, 0) writes 200, 100 and 255 to bytes 10, 11 and 12.
				int num = item.Address;
				for (i = 0; i < item.OutputChannels.Channels.Count; i++)
				{
					if (num + i < 512)
					{
						OptionalValue channel = item.OutputChannels.Channels[i];
						if (channel is RedSwatch)
						{
							array[num + i] = color.R;
						}
						else if (channel is GreenItem)
						{
							array[num + i] = color.G;
						}
						else if (channel is BlueSwatch)
						{
							array[num + i] = color.B;
						}
						else if (channel is PlaceholderScene)
						{
							array[num + i] = color.W;
						}
						else if (channel is ConstantParameter constantChannel)
						{
							constant = constantChannel as ConstantParameter;
							array[num + i] = (byte)constant.Value;
						}
					}
				}
			}
		}
		return array;
	}

	public bool HasStripIndex(int stripIndex)
	{
		ChannelSlot2 slot = default(ChannelSlot2);
		foreach (ChannelSlot2 item in this.items)
		{
			slot = item;
			if (slot.AnalogStripIndex != stripIndex)
			{
				continue;
			}
			return true;
		}
		return false;
	}

	public ChannelSlot2 FindByStripIndex(int stripIndex)
	{
		ChannelSlot2 slot = default(ChannelSlot2);
		foreach (ChannelSlot2 item in this.items)
		{
			slot = item;
			if (slot.AnalogStripIndex != stripIndex)
			{
				continue;
			}
			ChannelSlot2 found = slot;
			return found;
		}
		return null;
	}

	public ChannelSlot2 FindByAddress(int address)
	{
		ChannelSlot2 slot = default(ChannelSlot2);
		foreach (ChannelSlot2 item in this.items)
		{
			slot = item;
			// Returns the first slot whose channel run holds the address; for example, 11 matches
			// a slot at 10 with 3 channels.
			if (slot.Address > address)
			{
				continue;
			}
			if (address < slot.Address + slot.OutputChannels.Channels.Count)
			{
				ChannelSlot2 found = slot;
				return found;
			}
		}
		return null;
	}

	public override void Save(FenbeRa.Xml.XmlSaveFile pXmlFile, System.Xml.XmlElement xmlRoot)
	{
		ChannelSlot2 slot = default(ChannelSlot2);
		System.Xml.XmlElement xmlElement = default(System.Xml.XmlElement);
		foreach (ChannelSlot2 item in items)
		{
			System.Xml.XmlElement metadataXmlRoot = pXmlFile.XmlDoc.CreateElement("DMXItem");
			slot = item;
			xmlElement = metadataXmlRoot;
			slot.SaveXml(pXmlFile, xmlElement);
			xmlRoot.AppendChild(xmlElement);
		}
	}

	public override bool Load(FenbeRa.Xml.XmlLoadFile pXmlFile, System.Xml.XmlNode xmlRoot)
	{
		System.Xml.XmlNode xmlNode = default(System.Xml.XmlNode);
		ChannelSlot2 slot = default(ChannelSlot2);
		// Clear also runs Reset, which sends a blanking packet if output was active.
		Clear();
		foreach (System.Xml.XmlNode childNode in xmlRoot.ChildNodes)
		{
			xmlNode = childNode;
			if (xmlNode.Name != "DMXItem")
			{
				continue;
			}

			ChannelSlot2 newSlot = new ChannelSlot2();
			slot = newSlot;
			// A slot whose LoadXml fails is dropped. The method still returns true, and it does
			// not re-sort the list by address.
			if (slot.LoadXml(pXmlFile, xmlNode))
			{
				items.Add(slot);
			}
		}
		return true;
	}

	public void SaveXml(FenbeRa.Xml.XmlSaveFile pXmlFile, System.Xml.XmlElement xmlRoot)
	{
		Save(pXmlFile, xmlRoot);
	}

	public bool LoadXml(FenbeRa.Xml.XmlLoadFile pXmlFile, System.Xml.XmlNode xmlRoot)
	{
		return Load(pXmlFile, xmlRoot);
	}

	public override void CopyFrom(PluginNodeBase node)
	{
		ChannelSlot2 slot = default(ChannelSlot2);
		DmxMapping source = (DmxMapping)node;
		Clear();
		foreach (ChannelSlot2 item in source.items)
		{
			slot = item;
			this.items.Add(slot.Clone());
		}
	}

	public override PluginNodeBase Clone()
	{
		DmxMapping copy = new DmxMapping();
		copy.CopyFrom(this);
		// Parent is set after CopyFrom, so the Reset inside CopyFrom's Clear sees a null parent
		// and sends nothing.
		copy.Parent = parent;
		return copy;
	}

	// Like Reset: a device that was sent DMX is blanked.
	public override void Disconnect() => Reset();

	public override void Initialize()
	{
		// Reset blanks only if output was active; the loop below then zeroes the data and sends it
		// to every connected registered device regardless.
		Reset();
		for (int i = 0; i < 512; i++)
		{
			packetBuffer[dataOffset + i] = 0;
		}
		List<EthernetDevice> devices = DeviceRegistry.GetDevices();
		foreach (EthernetDevice item in DeviceRegistry.GetDevices())
		{
			if (item != null && item.IsConnected())
			{
				item.SendMessage(OutputProtocol.DeviceCommandKind.Dmx, packetBuffer);
			}
		}
	}

	public override void Clear()
	{
		items.Clear();
		// Removes the items without raising an Items property notification, unlike
		// InsertItemSorted and RemoveItem.
		Reset();
	}
}
