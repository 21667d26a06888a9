/*
 * Identifies a file on an SD card by a card index and a file index, where -1 in both means no
 * location, as Empty and Reset use. Index packs both values into one long that the comparison
 * operators use for ordering. Save and Load write and read the two values as child XML elements.
 * The alias FileDragItem names this same struct.
 */
global using FileDragItem = SdFileLocation;
using System;
using System.Xml;
using FenbeRa.Xml;

public struct SdFileLocation : IXmlPersistable
{
    public int RawSdCardIndex;
    public int RawFileIndex;

    public int SDCardIndex
    {
        get
        {
            return RawSdCardIndex;
        }
        set
        {
            RawSdCardIndex = value;
        }
    }

    public int FileIndex
    {
        get
        {
            return RawFileIndex;
        }
        set
        {
            RawFileIndex = value;
        }
    }

    /// <summary>
    /// Used by new SdFileLocation(). default(SdFileLocation) and zeroed arrays skip this
    /// constructor and hold 0, 0 instead of -1, -1.
    /// </summary>
    public SdFileLocation()
    {
        RawSdCardIndex = -1;
        RawFileIndex = -1;
    }

    public SdFileLocation( int sdCardIndex, int fileIndex )
    {
        RawSdCardIndex = sdCardIndex;
        RawFileIndex = fileIndex;
    }

    public static SdFileLocation Empty = new SdFileLocation(-1, -1);

    /// <summary>
    /// The file index goes in bits 16 and up and the card index in the low bits, each shifted by 1
    /// so that -1 becomes 0. Empty gives 0, (0, 0) gives 1 + 65536 = 65537, and (2, 3) gives 3 +
    /// 262144 = 262147. So &lt; and &gt; order by file index first and then by card, while
    /// SDCardIndex + 1 stays below 65536.
    /// </summary>
    public long Index
    {
        get
        {
            return (long)(SDCardIndex + 1) + ((FileIndex + 1) << 16);
        }
    }

    public static bool operator ==(SdFileLocation a, SdFileLocation b)
    {
        return a.SDCardIndex == b.SDCardIndex && a.FileIndex == b.FileIndex;
    }

    public static bool operator !=(SdFileLocation a, SdFileLocation b)
    {
        return !(a == b);
    }

    public static bool operator <(SdFileLocation a, SdFileLocation b)
    {
        return a.Index < b.Index;
    }

    public static bool operator > (SdFileLocation a, SdFileLocation b)
    {
        return a.Index > b.Index;
    }

    public void Reset()
    {
        RawSdCardIndex = -1;
        RawFileIndex = -1;
    }

    public void Save(XmlSaveFile xmlFile, XmlElement parent)
    {
        XmlUtils.AppendElement(xmlFile.XmlDoc, parent, "SDCardIndex", RawSdCardIndex.ToString());
        XmlUtils.AppendElement(xmlFile.XmlDoc, parent, "FileIndex", RawFileIndex.ToString());
    }

    public bool Load(XmlLoadFile xmlFile, XmlNode parent)
    {
        XmlNode node = null;

        int N = 0;
        foreach (XmlNode node_ in parent.ChildNodes)
        {
            node = node_;

            // The card index is accepted from -1 up to int.MaxValue, and the file index from -1 to
            // 255.
            if (XmlUtils.TryToLoadInt(node, "SDCardIndex", -1, int.MaxValue, ref RawSdCardIndex))
                N++;

            if (XmlUtils.TryToLoadInt(node, "FileIndex", -1, 255, ref RawFileIndex))
                N++;
        }

        // True after two successful reads, which need not be one of each element. A missing
        // element leaves its field unchanged.
        return N >= 2;
    }

    public string ToDisplayString()
    {
        return "SD card: " + RawSdCardIndex.ToString() + ", file: " + RawFileIndex.ToString();
    }

    /// <summary>
    /// Hashes the same two fields that == compares, so equal locations give equal hashes.
    /// </summary>
    public int ComputeHash()
    {
        return (RawSdCardIndex, RawFileIndex).GetHashCode();
    }
};
