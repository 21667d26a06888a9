global using FrameAddress = StripFrameKey;
using System;
using System.Xml;

using FenbeRa.Xml;

/// <summary>
/// The coordinate in a two dimensional lightest matrix.
/// </summary>
public struct StripFrameKey : IXmlPersistable
{
    /// <summary>
    /// A parameterless constructor does not run for default(StripFrameKey) or for new array
    /// elements, which hold 0, 0 rather than -1, -1.
    /// </summary>
    private int _stripId = -1;

    private int _frameIndex = -1;

    /// The default empty coordinate.
    public static StripFrameKey Unassigned = new StripFrameKey(-1, -1);

    /// <summary>
    /// Default constructor that constructs an empty coordinate.
    /// </summary>
    public StripFrameKey()
    {
        this._stripId = -1;
        this._frameIndex = -1;
    }

    public StripFrameKey(int stripId, int frameIndex)
    {
        this._stripId = -1;
        this._frameIndex = -1;
        this._stripId = stripId;
        this._frameIndex = frameIndex;
    }

    /// <summary>
    /// Id of a strip group in a display layout.
    /// </summary>
    public int GetStripId()
    {
        return this._stripId;
    }

    /// <summary>
    /// Set the id of a strip group in a display layout.
    /// </summary>
    public void SetStripId(int stripId)
    {
        this._stripId = stripId;
    }

    /// <summary>
    /// Index of a frame in the output image.
    /// </summary>
    public int GetFrameIndex()
    {
        return this._frameIndex;
    }

    /// <summary>
    /// Set the index of a frame in the output image.
    /// </summary>
    public void SetFrameIndex(int frameIndex)
    {
        this._frameIndex = frameIndex;
    }

    /// <summary>
    /// Reset to an empty coordinate.
    /// </summary>
    public void Reset()
    {
        this._stripId = -1;
        this._frameIndex = -1;
    }

    /// <summary>
    /// Override to check if two coordinates are the same.
    /// </summary>
    public static bool operator ==(StripFrameKey c1, StripFrameKey c2)
    {
        // Both fields take part, so (3, 0) and (3, 1) differ.
        return c1._stripId == c2._stripId &&
               c1.GetFrameIndex() == c2.GetFrameIndex();
    }

    /// <summary>
    /// Override to check if two coordinates are not the same.
    /// </summary>
    public static bool operator !=(StripFrameKey c1, StripFrameKey c2)
    {
        return !(c1 == c2);
    }

    /// <summary>
    /// Override to compare two coordinates.
    /// </summary>
    public static bool operator <(StripFrameKey c1, StripFrameKey c2)
    {
        // Ordering is by strip id first, then by frame index. For example (1, 9) < (2, 0), and (2,
        // 3) < (2, 5).
        return (c1.GetStripId() == c2.GetStripId()) ? (c1.GetFrameIndex() < c2.GetFrameIndex()) : (c1.GetStripId() < c2.GetStripId());
    }

    /// <summary>
    /// Override to compare two coordinates.
    /// </summary>
    public static bool operator >(StripFrameKey c1, StripFrameKey c2)
    {
        return (c1.GetStripId() == c2.GetStripId()) ? (c1.GetFrameIndex() > c2.GetFrameIndex()) : (c1.GetStripId() > c2.GetStripId());
    }

    /// <summary>
    /// Save the coordinate.
    /// </summary>
    public void Save(XmlSaveFile xmlSaveFile, XmlElement coordNode)
    {
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, coordNode, "StripId", "" + this._stripId);
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, coordNode, "FrameIndex", "" + this._frameIndex);
    }

    /// <summary>
    /// Load the coordinate.
    /// </summary>
    public bool Load(XmlLoadFile xmlLoadFile, XmlNode coordNode)
    {
        int matches = 0;
        foreach (XmlNode node in coordNode.ChildNodes)
        {
            // Because of else-if, a node matched as StripId is not tried as FrameIndex. Negative
            // values are outside 0..Int32.MaxValue and are not loaded.
            if (XmlUtils.TryToLoadInt(node, "StripId", 0, Int32.MaxValue, ref this._stripId))
                matches++;
            else if (XmlUtils.TryToLoadInt(node, "FrameIndex", 0, Int32.MaxValue, ref this._frameIndex))
                matches++;
        }

        // At least two matched elements are needed for success.
        return matches >= 2;
    }

    /// <summary>
    /// Return the debug string.
    /// </summary>
    public string ToDisplayString()
    {
        return "stripId: " + this._stripId.ToString() + ", frameIndex: " + this._frameIndex.ToString();
    }

    /// <summary>
    /// Returns the hash code.
    /// </summary>
    public int ComputeHashCode()
    {
        // The hash uses the same two fields as ==, so keys that compare equal also hash equally.
        return (this._stripId, this._frameIndex).GetHashCode();
    }

    // Names the FrameAddress callers use (joined from src/FrameAddress.cs).
    public string Describe() => ToDisplayString();
    public int ComputeHash() => ComputeHashCode();

    // Names the strip animation views use for the frame index, the strip id and the empty key.
    public int ind => GetFrameIndex();
    public int FrameIndex => GetFrameIndex();
    public int Index => GetFrameIndex();
    public int GetActiveIndex() => GetFrameIndex();
    public int GetIndex() => GetFrameIndex();
    public int sil => GetStripId();
    public int StripIndex => GetStripId();
    public int CueId => GetStripId();
    public int AnimId => GetStripId();
    public int GetActiveStripIndex() => GetStripId();
    public int GetStripIndex() => GetStripId();
    public static StripFrameKey Empty => Unassigned;
    public static StripFrameKey Default => Unassigned;
    public static StripFrameKey NONE => Unassigned;
}
