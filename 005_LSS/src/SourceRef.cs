/*
 * Names a source by a kind (None, Video or Mapping) plus an integer index, and makes that pair
 * comparable, hashable and storable as XML. The global alias lets other files use the same struct
 * under the name TypedIndex. Assignment, Clone and CopyFrom all copy just the two value fields.
 * Reset and the parameterless constructor give the same (None, -1) pair as Empty.
 */
global using TypedIndex = SourceRef;
using FenbeRa.Xml;
using System;
using System.Xml;

public struct SourceRef : IXmlPersistable
{
  public static SourceRef Empty = new SourceRef(SourceRef.SourceKind.None, -1);
  private SourceRef.SourceKind _Kind;
  private int _Index;

  public SourceRef()
  {
    this._Kind = SourceRef.SourceKind.None;
    this._Index = -1;
  }

  public SourceRef(SourceRef.SourceKind aKind, int aIndex)
  {
    this._Kind = SourceRef.SourceKind.None;
    this._Index = -1;
    this._Kind = aKind;
    this._Index = aIndex;
  }

  public SourceRef.SourceKind GetKind()
  {
    return this._Kind;
  }

  public void SetKind(SourceRef.SourceKind aKind)
  {
    this._Kind = aKind;
  }

  public int GetIndex()
  {
    return this._Index;
  }

  public void SetIndex(int aIndex)
  {
    this._Index = aIndex;
  }

  public void Reset()
  {
    this._Kind = SourceRef.SourceKind.None;
    this._Index = -1;
  }

  public SourceRef Clone()
  {
    SourceRef sourceRef = new SourceRef();
    sourceRef.CopyFrom(this);
    return sourceRef;
  }

  public void CopyFrom(SourceRef a)
  {
    this._Kind = a._Kind;
    this._Index = a._Index;
  }

  public static bool operator ==(SourceRef a, SourceRef b)
  {
    return a.GetKind() == b.GetKind() && a.GetIndex() == b.GetIndex();
  }

  public static bool operator !=(SourceRef a, SourceRef b)
  {
    return !(a == b);
  }

  public static bool operator <(SourceRef a, SourceRef b)
  {
    // Orders by kind first and by index only within the same kind, using the enum's numeric order
    // None 0, Video 1, Mapping 2: (Video, 5) < (Mapping, 0) is true, and so is (Video, 2) <
    // (Video, 5).
    return a.GetKind() < b.GetKind() || a.GetKind() == b.GetKind() && a.GetIndex() < b.GetIndex();
  }

  public static bool operator >(SourceRef a, SourceRef b)
  {
    return a.GetKind() > b.GetKind() || a.GetKind() == b.GetKind() && a.GetIndex() > b.GetIndex();
  }

  public void Save(XmlSaveFile aFile, XmlElement aParent)
  {
    // Writes the kind by enum name and the index as decimal text into two child elements, which
    // Load reads back by the names Type and Index.
    XmlUtils.AppendElement(aFile.XmlDoc, (XmlNode) aParent, "Type", this._Kind.ToString());
    XmlUtils.AppendElement(aFile.XmlDoc, (XmlNode) aParent, "Index", this._Index.ToString());
  }

  public bool Load(XmlLoadFile aFile, XmlNode aParent)
  {
    // Counts the children it could read as Type or Index and succeeds only when that count reaches
    // two. The count is not kept per name, so two Type children and no Index also return true.
    // Index is read with bounds 0 to int.MaxValue and a default of 0.
    int num = 0;
    foreach (XmlNode childNode in aParent.ChildNodes)
    {
      int aValue;
      if (XmlUtils.TryToLoadEnumAsInt(childNode, "Type", typeof (SourceRef.SourceKind), out aValue))
      {
        this._Kind = (SourceRef.SourceKind) aValue;
        ++num;
      }
      else if (XmlUtils.TryToLoadInt(childNode, "Index", 0, int.MaxValue, 0, ref this._Index))
        ++num;
    }
    return num >= 2;
  }

  public string Describe()
  {
    return "Type: " + this._Kind.ToString() + ", Index: " + this._Index.ToString();
  }

  public int ComputeHash()
  {
    // Hashes the (kind, index) tuple, so pairs equal under == give the same hash.
    return new ValueTuple<SourceRef.SourceKind, int>(this._Kind, this._Index).GetHashCode();
  }

  public enum SourceKind
  {
    None,
    Video,
    Mapping,
  }
}
