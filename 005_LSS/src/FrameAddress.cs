/*
 * Packs a strip id and a frame index into one small value that can be compared, ordered and saved
 * to XML. Both fields start at -1, the value that Unassigned and Reset also use for "no address".
 * Equality needs both fields to match. Ordering compares the strip id first and the frame index
 * second. Save writes the two fields as child elements, and Load reads them back.
 */
using System.Xml;
using FenbeRa.Xml;
public struct FrameAddress : IXmlPersistable
{
    private int _stripId;
    private int _frameIndex;
    /// <summary>
    /// This is a public static field and not readonly, so any caller can overwrite the shared
    /// sentinel value.
    /// </summary>
    public static FrameAddress Unassigned = new FrameAddress(-1, -1);
    public int GetStripId() => _stripId;
    public void SetStripId(int stripId) => _stripId = stripId;
    public int GetFrameIndex() => _frameIndex;
    public void SetFrameIndex(int frameIndex) => _frameIndex = frameIndex;
    public FrameAddress()
    {
        _stripId = -1;
        _frameIndex = -1;
    }
    public FrameAddress(int stripId, int frameIndex)
    {
        _stripId = -1;
        _frameIndex = -1;
        _stripId = stripId;
        _frameIndex = frameIndex;
    }
    public void Reset()
    {
        _stripId = -1;
        _frameIndex = -1;
    }
    public static bool operator ==(FrameAddress a, FrameAddress b)
    {
        // Two values are equal only when both fields match, which agrees with ComputeHash, since
        // that hashes the same pair.
        if (a._stripId == b._stripId)
        {
            return a.GetFrameIndex() == b.GetFrameIndex();
        }
        return false;
    }
    public static bool operator !=(FrameAddress a, FrameAddress b)
    {
        return !(a == b);
    }
    /// <summary>
    /// The order is lexicographic: (1,5) &lt; (2,0) because strip 1 comes before strip 2, and (2,3)
    /// &lt; (2,4) because the strips tie and the frame indexes decide.
    /// </summary>
    public static bool operator <(FrameAddress a, FrameAddress b)
    {
        if (a.GetStripId() == b.GetStripId())
        {
            return a.GetFrameIndex() < b.GetFrameIndex();
        }
        return a.GetStripId() < b.GetStripId();
    }
    public static bool operator >(FrameAddress a, FrameAddress b)
    {
        if (a.GetStripId() == b.GetStripId())
        {
            return a.GetFrameIndex() > b.GetFrameIndex();
        }
        return a.GetStripId() > b.GetStripId();
    }
    public void Save(XmlSaveFile xmlSaveFile, XmlElement element)
    {
        FenbeRa.Xml.XmlUtils.AppendElement(xmlSaveFile.XmlDoc, element, "StripId", _stripId.ToString());
        FenbeRa.Xml.XmlUtils.AppendElement(xmlSaveFile.XmlDoc, element, "FrameIndex", _frameIndex.ToString());
    }
    public bool Load(XmlLoadFile xmlLoadFile, XmlNode element)
    {
        // num counts successful field reads over all children. A child that loads as StripId skips
        // the FrameIndex check. Two StripId children would also reach 2.
        int num = 0;
        XmlNode element2 = null;
        foreach (XmlNode childNode in element.ChildNodes)
        {
            element2 = childNode;
            // The range passed here is 0 to int.MaxValue.
            if (FenbeRa.Xml.XmlUtils.TryToLoadInt(element2, "StripId", 0, int.MaxValue, ref _stripId))
            {
                num++;
                continue;
            }
            if (FenbeRa.Xml.XmlUtils.TryToLoadInt(element2, "FrameIndex", 0, int.MaxValue, ref _frameIndex))
            {
                num++;
            }
        }
        return num >= 2;
    }
    public string Describe()
    {
        return "stripId: " + _stripId + ", frameIndex: " + _frameIndex;
    }
    public int ComputeHash()
    {
        return (_stripId, _frameIndex).GetHashCode();
    }
}
