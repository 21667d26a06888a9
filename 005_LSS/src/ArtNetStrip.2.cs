public sealed partial class ArtNetStrip : FenbeRa.Xml.IXmlLoadObjectInitAfter
{
    [FenbeRa.Xml.XmlSoltetixSerialized(SaveName = "StripID")]
    private int stripId = 0;

    /// <summary>
    /// Zero-based start address within the universe. The packing code relies on values below 512,
    /// because it subtracts this from 512 to get the room left in the first universe.
    /// </summary>
    [FenbeRa.Xml.XmlSoltetixSerialized(SaveName = "StartDMXAddress", MinValue = 0, MaxValue = 511)]
    private ushort startDmxAddress = 0;

    [FenbeRa.Xml.XmlSoltetixSerialized(SaveName = "Universe", MinValue = 0, MaxValue = 65535)]
    private uint universe = 0;

    /// <summary>
    /// This only has an effect when the output mapping has exactly 3 channels, so that 170 RGB
    /// pixels fill 510 channels.
    /// </summary>
    [FenbeRa.Xml.XmlSoltetixSerialized(SaveName = "SkipLast2Channels")]
    private bool skipLast2Channels = true;

    [FenbeRa.Xml.XmlSoltetixSerialized(SaveName = "CompactPacket")]
    private bool compactPacket = true;

    [FenbeRa.Xml.XmlSoltetixSerialized(SaveName = "OutputChannels")]
    private ChannelMapping outputChannels = new ChannelMapping();

    /// <summary>
    /// The output mapping is set up at construction so that a strip with no saved mapping still has
    /// a usable one.
    /// </summary>
    public ArtNetStrip()
    {
        outputChannels.fdf();
        outputChannels.fdh();
        outputChannels.fds(outputChannels.fdl(typeof(adh)));
    }

    public int GetStripId()
    {
        return stripId;
    }

    public void SetStripId(int value)
    {
        stripId = value;
    } // func

    /// <summary>
    /// Gets the DMX address, 0..511
    /// </summary>
    public ushort GetStartDmxAddress()
    {
        return startDmxAddress;
    } // prop



    /// <summary>
    /// Sets the DMX address, 0..511
    /// </summary>
    public void SetStartDmxAddress(ushort value)
    {
        startDmxAddress = value;
    }// set

    /// <summary>
    /// Gets the universe, 0..65535
    /// </summary>
    public uint GetUniverse()
    {
        return universe;
    } // prop

    /// <summary>
    /// Sets the universe, 0..65535
    /// </summary>
    public void SetUniverse(uint value)
    {
        universe = value;
    }// set

    /// <summary>
    /// Flat channel number across all universes, 512 channels per universe. For example, universe 2
    /// with start address 10 gives 2 * 512 + 10 = 1034.
    /// </summary>
    public uint GetAbsoluteChannelIndex()
    {
        return GetUniverse() * 512 + GetStartDmxAddress();
    }

    /// <summary>
    /// Set to true if the last 2 (empty) channels should be excluded from LSS ATEM packets
    /// </summary>
    public bool GetSkipLast2Channels()
    {
        return skipLast2Channels;
    }// prop

    /// <summary>
    /// Set to true if the last 2 (empty) channels should be excluded from LSS ATEM packets
    /// </summary>
    public void SetSkipLast2Channels(bool value)
    {
        skipLast2Channels = value;
    }

    /// <summary>
    /// Set to true if the packet length should be shortened to 510 channels when the last 2 channels are skipped
    /// </summary>
    public bool GetCompactPacket()
    {
        return compactPacket;
    }// prop

    /// <summary>
    /// Set to true if the packet length should be shortened to 510 channels when the last 2 channels are skipped
    /// </summary>
    public void SetCompactPacket(bool value)
    {
        compactPacket = value;
    }

    public ChannelMapping GetOutputChannels()
    {
        return outputChannels;
    }

    public void SetOutputChannels(ChannelMapping value)
    {
        outputChannels = value;
    }// set

    /// <summary>
    /// Shows "N/A" when the strip type cannot be resolved.
    /// </summary>
    public string GetDisplayName()
    {
        if (gqh() == null)
        {
            return "N/A";
        }
        else
        {
            return gqh().Name;
        }
    }

    /// <summary>
    /// Returns 0 when the strip type is unknown. An analog strip counts as a single LED whatever
    /// its type reports.
    /// </summary>
    public int GetLedCount()
    {
        LedStrip stripType = gqh();

        if (stripType == null)
            return 0;

        if (stripType.IsAnalog)
        {
            return 1;
        }
        else
        {
            return stripType.NumOfLEDs;
        }
    }


    // return a deep copy of the object
    public ArtNetStrip Clone()
    {
        ArtNetStrip tmpResult = new ArtNetStrip();
        tmpResult.CopyFrom(this);
        return tmpResult;
    } // func

    /// <summary>
    /// Throws ArgumentException when the argument is null or not an ArtNetStrip. The channel
    /// mapping is copied into this instance's own mapping rather than shared, so the copy stays
    /// independent of the source.
    /// </summary>
    public void CopyFrom(object a)
    {
        ArtNetStrip src = a as ArtNetStrip;
        if (src == null)
            throw new System.ArgumentException("ArtNetStrip.Copy invalid object");

        stripId = src.stripId;
        startDmxAddress = src.startDmxAddress;
        universe = src.universe;
        outputChannels.fdk(src.outputChannels);
        compactPacket = src.compactPacket;
        skipLast2Channels = src.skipLast2Channels;
    } // func

    public override string ToString()
    {
        return "Strip: " + stripId.ToString() + ", Start DMX: " + startDmxAddress.ToString() + ", Universe: " + universe.ToString();
    } // func

    /// <summary>
    /// There is no extra work after loading, so this always reports success.
    /// </summary>
    public bool InitAfterLoad()
    {
        return true;
    } // func
} // class
