/*
 * Packs a group, animation and key index plus two flags into one value type that orders and
 * compares, with -1 in every index marking an invalid key. Under the PointAddress alias the same
 * fields serve as strip, segment and point, with the flags as right and left control point.
 * Equality compares all five fields. CompareTo ranks by a weighted sum that includes the flags,
 * while the <, >, <= and >= operators rank by ToUInt64, which leaves the flags out.
 */
global using PointAddress = SortKey;
using LSS; using LSS.GUI; using LSS.GUI.NewDesign.Shell; using LSS.GUI.NewDesign.VideoSceneWindow;

public struct SortKey : System.IComparable<SortKey>
{
    /// <summary>
    /// Explicit parameterless constructor, so new SortKey() yields the invalid key.
    /// default(SortKey) skips constructors and has all indices 0.
    /// </summary>
    public SortKey()
    {
        groupIndex = -1;
        animIndex = -1;
        keyIndex = -1;
        isReversed = false;
        isHidden = false;
    }

    /// <summary>
    /// The flags are optional and default to false.
    /// </summary>
    public SortKey(int group, int anim, int key, bool reversed = false, bool hidden = false)
    {
        groupIndex = -1;
        animIndex = -1;
        keyIndex = -1;
        isReversed = false;
        isHidden = false;
        groupIndex = group;
        animIndex = anim;
        keyIndex = key;
        isReversed = reversed;
        isHidden = hidden;
    }

    /// <summary>
    /// Group indices up to this limit keep the ToUInt64 and CompareTo encodings from overlapping
    /// the fields below them.
    /// </summary>
    public static int MaxGroupIndex()
    {
        return 2047;
    }

    public static int MaxAnimIndex()
    {
        return 2047;
    }

    /// <summary>
    /// With key at most 4095, key+1 is at most 4096, which fits below bit 24 in ToUInt64. Times 8,
    /// it also stays under 2^32 in CompareTo.
    /// </summary>
    public static int MaxKeyIndex()
    {
        return 4095;
    }

    /// <summary>
    /// All indices at -1 and both flags false. Its ToUInt64 is 0, so it sorts before any key with
    /// non-negative indices.
    /// </summary>
    public static SortKey CreateInvalid()
    {
        return new SortKey(-1, -1, -1);
    }

    public void Reset()
    {
        groupIndex = -1;
        animIndex = -1;
        keyIndex = -1;
        isReversed = false;
        isHidden = false;
    }

    // As a point address (PointAddress) the key is strip, segment and point, and the two flags
    // mark the right and the left control point (SETool: new PointAddress(strip, seg, pt,
    // isRightControl, !isRightControl)); the callers' names for them:
    public int egb => groupIndex;
    public int egc => animIndex;
    public int egd { get => keyIndex; set => keyIndex = value; }
    public int StripIndex => groupIndex;
    public int stripIndex => groupIndex;
    public int StripID => groupIndex;
    public int SchemaIndex => groupIndex;
    public int SegIndex => animIndex;
    public int SegInd => animIndex;
    public int segIndex => animIndex;
    public int ElementIndex => animIndex;
    public int MappingGroupName => animIndex;
    public int PtIndex => keyIndex;
    public int PtInd => keyIndex;
    public int ptIndex => keyIndex;
    public int PointIndex => keyIndex;
    public bool IsRight => isReversed;
    public bool IsLeft => isHidden;
    public static SortKey None() => CreateInvalid();
    public static SortKey Empty() => CreateInvalid();
    public static SortKey Invalid() => CreateInvalid();
    public static SortKey Undefined() => CreateInvalid();
    public static SortKey egj() => CreateInvalid();
    public void egk() => Reset();

    /// <summary>
    /// Each index is shifted up by one so -1 encodes as 0. Group sits at bit 44, animation at bit
    /// 24 and key at bit 0. Example: (0, 0, 0) gives 2^44 + 2^24 + 1. The flags are not encoded.
    /// </summary>
    public ulong ToUInt64()
    {
        long groupPart = (long)(groupIndex + 1) << 44;
        long animPart = (long)(animIndex + 1) << 24;
        long keyPart = keyIndex + 1;
        return (ulong)(groupPart + animPart + keyPart);
    }

    /// <summary>
    /// All five fields must match, so keys that differ only in a flag are unequal.
    /// </summary>
    public static bool operator == (SortKey left, SortKey right)
    {
        return left.groupIndex == right.groupIndex
            && left.animIndex == right.animIndex
            && left.keyIndex == right.keyIndex
            && left.isReversed == right.isReversed
            && left.isHidden == right.isHidden;
    }

    /// <summary>
    /// Same shifted-by-one indices, weighted 2^48, 2^32 and 8, with isReversed adding 4 and
    /// isHidden adding 2. Equal indices are therefore ordered by the flags: (0, 0, 0, true) ranks
    /// above (0, 0, 0, false).
    /// </summary>
    public int CompareTo(SortKey other)
    {
        long own = (groupIndex + 1) * 281474976710656L + (animIndex + 1) * 4294967296L + (keyIndex + 1) * 8L + (isReversed ? 4 : 0) + (isHidden ? 2 : 0);
        long others = (other.groupIndex + 1) * 281474976710656L + (other.animIndex + 1) * 4294967296L + (other.keyIndex + 1) * 8L + (other.isReversed ? 4 : 0) + (other.isHidden ? 2 : 0);

        if (own == others)
            return 0;
        if (own < others)
            return -1;
        return 1;
    }

    public static bool operator != (SortKey left, SortKey right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Ranks by ToUInt64, so flags do not affect this operator.
    /// </summary>
    public static bool operator < (SortKey left, SortKey right)
    {
        return left.ToUInt64() < right.ToUInt64();
    }

    public static bool operator > (SortKey left, SortKey right)
    {
        return left.ToUInt64() > right.ToUInt64();
    }

    /// <summary>
    /// True when ToUInt64 is smaller or when all fields, flags included, are equal.
    /// </summary>
    public static bool operator <= (SortKey left, SortKey right)
    {
        if (left < right)
            return true;
        return left == right;
    }

    public static bool operator >= (SortKey left, SortKey right)
    {
        if (left > right)
            return true;
        return left == right;
    }

    /// <summary>
    /// Public mutable fields; the named accessors above read these same three indices and two
    /// flags.
    /// </summary>
    public int groupIndex;
    public int animIndex;
    public int keyIndex;
    public bool isReversed;
    public bool isHidden;
}
