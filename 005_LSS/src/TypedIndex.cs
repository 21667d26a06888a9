/*
 * A value pairing a kind (none, video or mapping) with an integer index, with equality, ordering,
 * hashing and XML persistence. Ordering compares the kind first and looks at the index only when
 * the kinds match. The unset state is kind None with index -1, as set by the parameterless
 * constructor, Reset and Empty.
 */
using System;
using System.Xml;
using FenbeRa.Xml;

public struct TypedIndex : IXmlPersistable
{
    private TypedIndex.Type_ kind;
    private int index;

    /// <summary>
    /// default(TypedIndex) and array elements skip this constructor, so they hold None with index
    /// 0.
    /// </summary>
    public TypedIndex()
    {
        kind = TypedIndex.Type_.None;
        index = -1;
    }

    public TypedIndex(TypedIndex.Type_ kind, int index)
    {
        this.kind = kind;
        this.index = index;
    }

    public static TypedIndex Empty = new TypedIndex(TypedIndex.Type_.None, -1);

    public TypedIndex.Type_ GetKind()
    {
        return kind;
    }

    public void SetKind(TypedIndex.Type_ value)
    {
        kind = value;
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }

    public void Reset()
    {
        kind = TypedIndex.Type_.None;
        index = -1;
    }

    public TypedIndex Clone()
    {
        TypedIndex copy = new TypedIndex();
        copy.CopyFrom(this);
        return copy;
    }

    public void CopyFrom(TypedIndex other)
    {
        kind = other.kind;
        index = other.index;
    }

    public static bool operator ==(TypedIndex left, TypedIndex right)
    {
        return left.GetKind() == right.GetKind() && left.GetIndex() == right.GetIndex();
    }

    public static bool operator !=(TypedIndex left, TypedIndex right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Kinds compare by their numeric values, so (Video, 9) &lt; (Mapping, 0) is true, while
    /// (Video, 3) &lt; (Video, 5) falls through to the index.
    /// </summary>
    public static bool operator <(TypedIndex left, TypedIndex right)
    {
        if (left.GetKind() < right.GetKind())
        {
            return true;
        }
        return left.GetKind() == right.GetKind() && left.GetIndex() < right.GetIndex();
    }

    public static bool operator >(TypedIndex left, TypedIndex right)
    {
        if (left.GetKind() > right.GetKind())
        {
            return true;
        }
        return left.GetKind() == right.GetKind() && left.GetIndex() > right.GetIndex();
    }

    /// <summary>
    /// The kind is written by its enum name and the index as decimal text, each in its own child
    /// element.
    /// </summary>
    public void Save(XmlSaveFile file, XmlElement element)
    {
        XmlUtils.AppendElement(file.XmlDoc, element, "Type", kind.ToString());
        XmlUtils.AppendElement(file.XmlDoc, element, "Index", index.ToString());
    }

    /// <summary>
    /// Counts each child read as Type or Index and reports success only when at least two were
    /// read. An element with only one of them still updates that field but returns false.
    /// </summary>
    public bool Load(XmlLoadFile file, XmlNode node)
    {
        int loaded = 0;
        foreach (XmlNode child in node.ChildNodes)
        {
            if (XmlUtils.TryToLoadEnumAsInt(child, "Type", typeof(TypedIndex.Type_), out int typeValue))
            {
                kind = (TypedIndex.Type_)typeValue;
                loaded++;
                continue;
            }
            if (XmlUtils.TryToLoadInt(child, "Index", 0, int.MaxValue, 0, ref index))
            {
                loaded++;
            }
        }
        return loaded >= 2;
    }

    public string Describe()
    {
        return "Type: " + kind.ToString() + ", Index: " + index.ToString();
    }

    /// <summary>
    /// Combines the same two fields that == compares, so equal values give equal hashes.
    /// </summary>
    public int ComputeHash()
    {
        return (kind, index).GetHashCode();
    }

    public enum Type_
    {
        None = 0,
        Video = 1,
        Mapping = 2,
    }
}
