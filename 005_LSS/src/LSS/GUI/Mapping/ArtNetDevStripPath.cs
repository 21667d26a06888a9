/*
 * Identifies a device, and optionally a strip within it, by two indices where -1 means not set. It
 * supplies value equality, hashing and ordering over those indices, along with the XML persistence
 * hooks.
 */
using System;
using System.Linq;

using FenbeRa.Xml;

using System.Buffers.Text;
using System.Xml;

namespace LSS.GUI.Mapping
{
  public class ArtNetDevStripPath : IXmlPersistable
  {
    public int devIndex = -1;
    public int stripIndex = -1;

    public ArtNetDevStripPath()
    {
    }

    public ArtNetDevStripPath(int devIndex, int stripIndex)
    {
      this.devIndex = devIndex;
      this.stripIndex = stripIndex;
    }

    public static ArtNetDevStripPath NotSet = new ArtNetDevStripPath(-1, -1);

    public bool IsSet => devIndex >= 0;

    public bool IsJustDevice => devIndex >= 0 && stripIndex < 0;

    /// <summary>
    /// Shifts both indices up by one and packs them into a key ordered by strip first, then by
    /// device, while devIndex stays below 65535. Example: dev 2 with strip 1 gives 3 + (2 &lt;&lt;
    /// 16) = 131075, and dev 2 with no strip gives 3.
    /// </summary>
    public long Index => (devIndex + 1) + ((stripIndex + 1) << 16);

    public static bool operator ==(ArtNetDevStripPath sp1, ArtNetDevStripPath sp2)
    {
      // Two nulls are equal and one null is not; otherwise both indices must match.
      if (sp1 is null || sp2 is null)
        return ReferenceEquals(sp1, sp2);

      if (sp1.devIndex == sp2.devIndex)
        return sp1.stripIndex == sp2.stripIndex;

      return false;
    }

    public static bool operator !=(ArtNetDevStripPath sp1, ArtNetDevStripPath sp2)
    {
      return !(sp1 == sp2);
    }

    /// <summary>
    /// Both operands must be non-null, because ordering reads their packed Index.
    /// </summary>
    public static bool operator <(ArtNetDevStripPath sp1, ArtNetDevStripPath sp2)
    {
      return sp1.Index < sp2.Index;
    }

    public static bool operator >(ArtNetDevStripPath sp1, ArtNetDevStripPath sp2)
    {
      return sp1.Index > sp2.Index;
    }

    public void Clear()
    {
      devIndex = -1;
      stripIndex = -1;
    }

    public void Save(XmlSaveFile saveFile, XmlElement parent)
    {
    }

    public bool Load(XmlLoadFile loadFile, XmlNode parent)
    {
      return false;
    }

    public ArtNetDevStripPath Clone() => new ArtNetDevStripPath(devIndex, stripIndex);

    public override bool Equals(object obj)
    {
      ArtNetDevStripPath otherDevPath = null;

      // Since obj is typed as object, this is a reference comparison rather than the overloaded
      // operator.
      if (this == obj)
        return true;
      if (obj == null)
        return false;

      otherDevPath = obj as ArtNetDevStripPath;
      if (otherDevPath is not null)
      {
        if (devIndex == otherDevPath.devIndex)
          return stripIndex == otherDevPath.stripIndex;
      }

      return false;
    }

    public override int GetHashCode()
    {
      // Mixes both indices so that paths equal under Equals get equal hashes.
      int h = 17;

      h = h * 31 + devIndex.GetHashCode();
      h = h * 31 + stripIndex.GetHashCode();

      return h;
    }

    public override string ToString() => $"{devIndex}:{stripIndex}";
  }
}
