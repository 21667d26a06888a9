/*
 * Holds a pair of indexes that marks a location, where -1 in both means none; == compares both
 * fields, and < and > compare the packed key from SortKey.
 */
using FenbeRa.Xml;
using System.Xml;

public struct ExampleLocation : IXmlPersistable {
    public int FirstIndex;
    public int SecondIndex;

    public ExampleLocation() {
        FirstIndex = -1;
        SecondIndex = -1;
    }

    public ExampleLocation(int firstIndex, int secondIndex) {
        FirstIndex = -1;
        SecondIndex = -1;

        FirstIndex = firstIndex;
        SecondIndex = secondIndex;
    }

    public static ExampleLocation Empty = new ExampleLocation(-1, -1);

    /// <summary>
    /// Packs both indexes into one number, each shifted up by one so -1 becomes 0, with SecondIndex
    /// in the upper bits: Empty gives 0 and (2, 3) gives 3 + (4 &lt;&lt; 16) = 262147, so
    /// SecondIndex decides the order as long as FirstIndex + 1 stays below 65536.
    /// </summary>
    public long SortKey() {
        long toReturn = (this.FirstIndex + 1);

        toReturn += (this.SecondIndex + 1) << 16;

        return toReturn;
    }

    public static bool operator ==(ExampleLocation cs1, ExampleLocation cs2) {
        return cs1.FirstIndex == cs2.FirstIndex && cs1.SecondIndex == cs2.SecondIndex;
    }

    public static bool operator !=(ExampleLocation cs1, ExampleLocation cs2) {
        return (!(cs1 == cs2));
    }

    public static bool operator <(ExampleLocation cs1, ExampleLocation cs2) {
        return cs1.SortKey() < cs2.SortKey();
    }

    public static bool operator >(ExampleLocation cs1, ExampleLocation cs2) {
        return cs1.SortKey() > cs2.SortKey();
    }

    public void Reset() {
        FirstIndex = -1;
        SecondIndex = -1;
    }

    public void Save(XmlSaveFile xmlFile, XmlElement parent) {
    }

    public bool Load(XmlLoadFile xmlFile, XmlNode parent) {
        return false;
    }
}
