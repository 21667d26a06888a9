/*
 * Describes one Art-Net output: the workspace strip it sends (by id), its DMX universe and start
 * address, two packing flags and its output channel setup. The serialization attributes save all
 * of these. The name and channel count are looked up live from the workspace strip on each call,
 * so they follow edits to that strip. When the id matches no strip they fall back to "N/A" and 0.
 */
using System;
using FenbeRa.Xml;

public sealed partial class ArtNetStrip : IXmlLoadObjectInitAfter
{
  [XmlSoltetixSerialized(SaveName ="StripID")]
  int _StripID;
  [XmlSoltetixSerialized(SaveName = "StartDMXAddress", MinValue = 0, MaxValue = 511)]
  ushort _StartDMXAddress = 0;
  [XmlSoltetixSerialized(SaveName = "Universe", MinValue = 0, MaxValue = 65535)]
  uint _Universe = 0;

  [XmlSoltetixSerialized(SaveName = "SkipLast2Channels")]
  bool _SkipLast2Channels = true;

  [XmlSoltetixSerialized(SaveName ="CompactPacket")]
  bool _CompactPacket = true;

  [XmlSoltetixSerialized(SaveName = "OutputChannels")]
  ChannelSetup _OutChannels = new ChannelSetup();

  /// <summary>
  /// Starts from the default channel list, with the PlaceholderScene channel moved to the trash.
  /// </summary>
  public ArtNetStrip()
  {
    _OutChannels.Reset();
    _OutChannels.AddDefaultChannels();
    _OutChannels.MoveToTrash(_OutChannels.FindChannel(typeof(PlaceholderScene)));
  }

  public int GetStripId()
  {
    return _StripID;
  }
  public void SetStripId(int newId)
  {
    _StripID = newId;
  }

  public ushort GetStartAddress()
  {
    return _StartDMXAddress;
  }

  public void SetStartAddress(ushort newStart)
  {
    _StartDMXAddress = newStart;
  }

  public uint GetUniverse()
  {
    return _Universe;
  }

  public void SetUniverse(uint newUniverse)
  {
    _Universe = newUniverse;
  }

  /// <summary>
  /// Flattens universe and start address into one index with 512 channels per universe: universe 2,
  /// start 10 gives 2 * 512 + 10 = 1034. At the saved maxima of 65535 and 511 the result is
  /// 33,554,431, which still fits in a uint.
  /// </summary>
  public uint GetAbsoluteAddress() => GetUniverse() * 512 + GetStartAddress();

  public bool GetSkipLast2Channels()
  {
    return _SkipLast2Channels;
  }

  public void SetSkipLast2Channels(bool newSkip)
  {
    _SkipLast2Channels = newSkip;
  }

  public bool GetCompactPacket()
  {
    return _CompactPacket;
  }
  public void SetCompactPacket(bool packed)
  {
    _CompactPacket = packed;
  }

  public ChannelSetup GetOutputChannels()
  {
    return _OutChannels;
  }
  /// <summary>
  /// Stores the given object itself, whereas CopyFrom copies channels into the existing setup.
  /// </summary>
  public void SetOutputChannels(ChannelSetup newOutput)
  {
    _OutChannels = newOutput;
  }

  /// <summary>
  /// The workspace strip this output sends, found by its id; null when no strip has it.
  /// </summary>
  public LedStrip GetTargetStrip()
  {
    return ApplicationHost.GetInstance().Context.WEStrips.FindStripById(_StripID);
  }

  public string GetOutputName()
  {
    // Looks up the target twice, once to test it and once to read the name.
    if (GetTargetStrip() == null)
      return "N/A";

    return GetTargetStrip().Name;
  }

  public int GetChannelCount()
  {
    LedStrip targetSettings = GetTargetStrip();
    if (targetSettings == null)
      return 0;

    // An analog strip counts as one channel; any other strip gives its LED count.
    if (!targetSettings.IsAnalog)
      return targetSettings.NumOfLEDs;
    else
      return 1;
  }

  public ArtNetStrip Duplicate()
  {
    // The new strip first builds its default channels, and CopyFrom then overwrites them with this
    // strip's channels.
    ArtNetStrip res = new ArtNetStrip();
    res.CopyFrom(this);

    return res;
  }
  public void CopyFrom(object obj)
  {
    ArtNetStrip strip = obj as ArtNetStrip;
    // Null or any other type throws here, before any field changes.
    if (strip == null)
      throw new ArgumentException("ArtNetStrip.Copy invalid object");

    _StripID = strip._StripID;
    _StartDMXAddress = strip._StartDMXAddress;
    _Universe = strip._Universe;
    _OutChannels.CopyFrom(strip._OutChannels);
    _CompactPacket = strip._CompactPacket;
    _SkipLast2Channels = strip._SkipLast2Channels;
  }

  public override string ToString()
  {
    return "Strip: " + _StripID + ", Start DMX: " + _StartDMXAddress + ", Universe: " + _Universe;
  }

  public bool InitAfterLoad()
  {
    return true;
  }

  // Names the callers of src/ArtNetStrip.2.cs use (that copy is left out).
  public ArtNetStrip Clone() => Duplicate();

  public string GetDisplayName() => GetOutputName();
}
