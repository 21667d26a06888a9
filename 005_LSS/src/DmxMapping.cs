/*
 * Builds a 512-byte DMX frame from a sorted list of DmxOutput items and sends it through the
 * parent NetMapping, and can push a zeroed frame to every connected device. Each item occupies a
 * run of consecutive channels, one per output channel, from its Address. IsAddressRangeFree,
 * ComputeMaxSize and InsertItemSorted use those runs to keep items from overlapping and in address
 * order. SendControlTelegram sets a pending flag that OnStart later consumes to send a cleared
 * frame. OnEnd, Load and CopyFrom clear the list first, so each replaces the content rather than
 * appending to it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Xml;
using FenbeRa.Performance;
using ReactiveUI;

// DMX source list.
public sealed class DmxMapping : ConnectableNode
{
    private NetMapping _parent;
    /// <summary>
    /// Send buffer holding a DmxHeaderStruct followed by 512 channel bytes; only the bytes after
    /// buffIndex are rewritten later.
    /// </summary>
    private byte[] bufflocal;
    private int buffIndex;
    /// <summary>
    /// Set by SendControlTelegram and cleared by OnStart, so a zeroed frame is sent at most once
    /// per transmission.
    /// </summary>
    private bool transmitFlag;
    private byte[] _dmxtelegram = new byte[512];

    // DmxOutput list
    private AvaloniaList<DmxOutput> _items = new AvaloniaList<DmxOutput>();

    public unsafe DmxMapping() : base()
    {
        bufflocal = new byte[Marshal.SizeOf(typeof(NativeInterop.DmxHeaderStruct)) + 512];

        fixed (byte* p = bufflocal)
        {
            var c = (NativeInterop.DmxHeaderStruct*)p;
            // The header is initialized once here; later code rewrites only the payload, so the
            // header stays the same for every transmit.
            c->Initialize(3u, 512u);
        }

        // Payload offset: the channel bytes start right after the header.
        buffIndex = Marshal.SizeOf(typeof(NativeInterop.DmxHeaderStruct));
    }

    public IAvaloniaReadOnlyList<DmxOutput> Items => _items;

    public override bool IsEmpty => _items.Count == 0;

    public override string TypeName => "DMXMapping";

    public override string DisplayName => "DMX (Analog)";

    public override NetMapping Parent
    {
        get => this._parent;
        set
        {
            // The notification is raised only when the parent really changes.
            if (this._parent == value)
                return;

            this._parent = value;
            this.RaisePropertyChanged(nameof(this.Parent));
        }
    }

    public override bool IsSameAs(ConnectableNode mapping)
    {
        // Throws InvalidCastException if the node is not a DmxMapping; items are compared pairwise
        // in list order, so the same items in a different order do not match.
        var analogMapping = (DmxMapping)mapping;

        if (this._items.Count != analogMapping.Items.Count)
            return false;

        for (var i = 0; i < this._items.Count; i++)
        {
            var item = this._items[i];
            var dstItem = analogMapping._items[i];

            if (!item.IsMatch(dstItem))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Adjust the max size of items.
    /// </summary>
    public void UpdateMaxSizes()
    {
        // Each item's MaxSize is computed with that item itself as the one to ignore, so its own
        // channels never block it.
        DmxOutput previousitem = null;

        foreach (var item in _items)
        {
            previousitem = item;
            item.MaxSize = ComputeMaxSize(previousitem);
        }
    }

    /// <summary>
    /// Check if the address range is free.
    /// </summary>
    public bool IsAddressRangeFree(int address, int numchannels, DmxOutput itemtoignore)
    {
        // Rejects ranges that start below zero or run past channel 512; for example, address 510
        // with 3 channels reaches 513 and fails.
        if (address < 0 || ((address + numchannels) > 512))
            return false;

        DmxOutput checkitem = null;

        // Check for space
        foreach (var item in _items)
        {
            // Ignore the source item.
            if (item == itemtoignore)
                continue;

            checkitem = item;

            // Half-open overlap test: an item at 5 with 3 channels covers 5 to 7, so a request for
            // address 7 with 2 channels gives 5 < 9 and 7 < 8 and is refused.
            if ((checkitem.Address < address + numchannels) &&
                (address < (checkitem.Address + checkitem.OutputChannels.Channels.Count)))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Calculate the number of available channels.
    /// </summary>
    public int ComputeMaxSize(DmxOutput dmxitem)
    {
        // The result is at least 1 and at most 4; each pass tests whether one more channel still
        // fits, for example at address 10 with another item at 12, 2 channels fit, 3 do not, and 2
        // is returned.
        var y = 1;

        // Max DMX channels are 4
        for (; y < 4; y++)
        {
            if (!IsAddressRangeFree(dmxitem.Address, y + 1, dmxitem))
                break;
        }

        return y;
    }

    public byte[] BuildPreviewData(LedStripSet me, IList<LedStrip> controls)
    {
        return null;
    }

    public byte[] BuildPlaybackData(LedStripSet me, IList<LedStrip> controls)
    {
        return null;
    }

    // Add a DMX item.
    public void InsertItemSorted(DmxOutput dmxitem)
    {
        // Finds the first item with a larger address; items with an equal address stay ahead of
        // the new one, so addresses 1, 10, 20 plus a new 10 gives index 2.
        var index = 0;
        DmxOutput checkitem = null;

        // Then insert it sorted
        foreach (var item in _items)
        {
            checkitem = item;

            if (dmxitem.Address < checkitem.Address)
                break;

            index++;
        }

        this._items.Insert(index, dmxitem);
        this.RaisePropertyChanged(nameof(this.Items));
    }

    // Remove the DMX source item.
    public void RemoveItem(DmxOutput dmxitem)
    {
        // Remove from list.
        _items.Remove(dmxitem);

        // Trigger a property change.
        this.RaisePropertyChanged(nameof(Items));
    }

    /// <summary>
    /// Both indices must be valid list positions; the swap does not re-sort by address.
    /// </summary>
    public void SwapItems(int oldIndex, int newIndex)
    {
        var item = _items[oldIndex];
        _items[oldIndex] = _items[newIndex];
        _items[newIndex] = item;

        // Trigger the redraw in this list set.
        this.RaisePropertyChanged(nameof(Items));
    }

    // Send DMX data to outputs - transmit.
    public override void SendControlTelegram(LedStripSet me, IList<LedStrip> controls, EthernetDevice owner, bool cache)
    {
        // Without a parent there is no channel to send on, so nothing is built or flagged.
        if (this._parent == null)
            return;

        transmitFlag = true;

        var protocol = BuildFrame(me, controls);

        // The frame goes out through the parent, while OnStart and ResetAnalogChannelStatus
        // transmit straight to the registered devices.
        _parent.SendPacket(OutputEnums.CommandKind.SEND_DMX_CHANNELS, protocol);
    }

    public override void OnStart()
    {
        if (this._parent == null)
            return;

        // Runs only once after a SendControlTelegram; later calls return until the flag is set
        // again.
        if (!transmitFlag)
            return;

        transmitFlag = false;

        int x;
        byte[] buff;

        List<EthernetDevice> devices = NodeRegistry.GetAll();

        if (devices == null)
            return;

        buff = new byte[512];

        for (x = 0; x < 512; x++)
            buff[x] = 0x00;

        // The payload is zeroed only when at least one device is registered.
        if (NodeRegistry.GetAll().Count != 0)
        {
            for (x = 0; x < 512; x++)
                bufflocal[buffIndex + x] = buff[x];
        }

        foreach (var p in NodeRegistry.GetAll())
        {
            // Null or disconnected devices are skipped, not treated as errors.
            if (p != null && p.IsConnected())
            {
                p.Transmit(OutputEnums.CommandKind.SEND_DMX_CHANNELS, bufflocal);
            }
        }
    }

    // Get data for DMX broadcast.
    public byte[] BuildFrame(LedStripSet me, IList<LedStrip> controls)
    {
        int x;
        // Channels no item covers stay zero.
        byte[] dmxData = new byte[512];

        for (x = 0; x < 512; x++)
            dmxData[x] = 0;

        // copy analog combination buffer.
        foreach (var dmxItem in _items)
        {
            // Items whose strip is not found add nothing to the frame.
            var control = me.FindStrip(dmxItem.AnalogStripIndex);

            if (control == null)
                continue;

            // The colour is the first sync colour of the strip's first item, or black when the
            // strip has no items.
            var current = control.GetItems().Count != 0
                ? control.GetItems()[0].GetSyncColors()[0]
                : new ColorRGBW(0, 0, 0);

            var xx = dmxItem.ColorBalance;

            // Colour balance is applied only when a balance object exists and its index is above
            // zero.
            if (xx != null && 0 < dmxItem.ColorBalanceIndex)
            {
                xx.ApplyColorBalance(ref current);
            }

            var idx = dmxItem.Address;

            for (x = 0; x < dmxItem.OutputChannels.Channels.Count; x++)
            {
                // Writes past channel 512 are dropped, so an item near the end loses its trailing
                // channels without error.
                if (idx + x < 512)
                {
                    var chn = dmxItem.OutputChannels.Channels[x];

                    // The channel object's type picks the byte: R, G, B or W of the colour, or an
                    // EditableColorChannel's own Value; channels of any other type stay zero.
                    if (chn is RedChannel)
                        dmxData[idx + x] = current.R;
                    else if (chn is GreenChannel)
                        dmxData[idx + x] = current.G;
                    else if (chn is BlueSceneType)
                        dmxData[idx + x] = current.B;
                    else if (chn is ListItemView)
                        dmxData[idx + x] = current.W;
                    else if (chn is EditableColorChannel)
                    {
                        var c = chn as EditableColorChannel;
                        dmxData[idx + x] = (byte)c.Value;
                    }
                }
            }
        }

        return dmxData;
    }

    // Find out if we have the strip id in this mapping.
    public bool HasAnalogStrip(int stripid)
    {
        foreach (var item in _items)
        {
            if (item.AnalogStripIndex == stripid)
                return true;
        }

        return false;
    }

    // Get DMX item by aid
    public DmxOutput FindByAnalogStrip(int aid)
    {
        foreach (var item in _items)
        {
            if (item.AnalogStripIndex == aid)
                return item;
        }

        return null;
    }

    // Get the item by address.
    public DmxOutput FindByAddress(int address)
    {
        foreach (var item in _items)
        {
            // Returns the item whose channel run contains the address; items starting above it are
            // skipped.
            if (address < item.Address)
                continue;

            if (address < item.Address + item.OutputChannels.Channels.Count)
                return item;
        }

        return null;
    }

    public override void Save(XmlSaveFile xf, XmlElement parent)
    {
        foreach (var item in _items)
        {
            // Each item is written as its own DMXItem element, in list order.
            XmlElement child = xf.XmlDoc.CreateElement("DMXItem");
            item.Save(xf, child);
            parent.AppendChild(child);
        }
    }

    public override bool Load(XmlLoadFile xf, XmlNode parent)
    {
        // Clears the existing items first, so loading replaces rather than merges.
        OnEnd();

        foreach (XmlNode item in parent.ChildNodes)
        {
            if (item.Name != "DMXItem")
                continue;

            DmxOutput dmxitem = new DmxOutput();

            // Items that fail to load are dropped; loading still reports success, and items are
            // appended in file order rather than through InsertItemSorted.
            if (dmxitem.Load(xf, item))
                _items.Add(dmxitem);
        }

        return true;
    }

    public void SaveXml(XmlSaveFile xf, XmlElement parent)
    {
        Save(xf, parent);
    }

    public bool LoadXml(XmlLoadFile xf, XmlNode parent)
    {
        return Load(xf, parent);
    }

    // Duplicated mapping items.
    public override void CopyFrom(ConnectableNode control)
    {
        // Throws InvalidCastException for a node of another type; the existing items are cleared
        // before the source's items are cloned in.
        DmxMapping source = (DmxMapping)control;
        OnEnd();

        foreach (var item in source._items)
        {
            _items.Add(item.Clone());
        }
    }

    // Duplicate this mapping item and return a clone.
    public override ConnectableNode CreateNew()
    {
        var dmx = new DmxMapping();
        dmx.CopyFrom(this);
        // The copy has its own cloned items but shares this mapping's parent.
        dmx.Parent = this._parent;
        return dmx;
    }

    public override void ResetAnalogChannelStatus()
    {
        // Any transmission still pending is flushed first, then a zeroed payload is sent to every
        // connected device regardless of the flag.
        OnStart();

        int x;

        for (x = 0; x < 512; x++)
            bufflocal[buffIndex + x] = 0;

        NodeRegistry.GetAll();

        foreach (var p in NodeRegistry.GetAll())
        {
            if (p != null && p.IsConnected())
            {
                p.Transmit(OutputEnums.CommandKind.SEND_DMX_CHANNELS, bufflocal);
            }
        }
    }

    // Clear the mapping item
    public override void OnEnd()
    {
        // Clearing the list also runs OnStart, so a pending transmission sends a zeroed frame.
        this._items.Clear();
        this.OnStart();
    }
}
