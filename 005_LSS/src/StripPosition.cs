/*
 * Identifies a strip by its scene address and its index within that scene, with -1 meaning no
 * strip. Equality and ordering compare the scene address first and the strip index second.
 * ComputeHash combines the same two fields, so equal positions hash alike. Save writes the scene
 * address and then a StripIndex element into the parent, and Load reads both back from that
 * parent.
 */
using FenbeRa.Xml;
using System;
using System.Xml;

public struct StripPosition : IXmlPersistable
{
    private SceneAddress sceneAddress;
    private int stripIndex;

    public StripPosition() { sceneAddress = SceneAddress.Undefined; stripIndex = -1; }

	public StripPosition(SceneAddress aSceneAdd, int aStripIndex)
    {
        sceneAddress = SceneAddress.Undefined;
        stripIndex = -1;
        sceneAddress = aSceneAdd;
        stripIndex = aStripIndex;
    }

    /// <summary>
    /// Same value as a default-constructed position, and the value Reset restores.
    /// </summary>
    public static StripPosition Empty = new StripPosition(SceneAddress.Undefined, -1);

    public SceneAddress GetSceneAddress() { return sceneAddress; }
    public void SetSceneAddress(SceneAddress value) { sceneAddress = value; }

    public int GetStripIndex() { return stripIndex; }
    public void SetStripIndex(int value) { stripIndex = value; }

    public void Reset()
    {
        SetSceneAddress(SceneAddress.Undefined);
        SetStripIndex(-1);
    }

    // operator ==
    public static bool operator ==(StripPosition obj1, StripPosition obj2)
    {
        if (obj1.GetSceneAddress() == obj2.GetSceneAddress() && obj1.GetStripIndex() == obj2.GetStripIndex())
            return true;
        else
            return false;
    }
    // operator !=
    public static bool operator !=(StripPosition obj1, StripPosition obj2)
    {
        return !(obj1 == obj2);
    }
    // operator <
    public static bool operator <(StripPosition obj1, StripPosition obj2)
    {
        // Ordering is by scene first. Positions in the same scene compare by index (2 < 5), while
        // positions in different scenes are decided by scene address alone, whatever their
        // indices.
        if (obj1.GetSceneAddress() == obj2.GetSceneAddress())
        {
            if (obj1.GetStripIndex() < obj2.GetStripIndex())
                return true;
            else
                return false;
        }
        else
            return obj1.GetSceneAddress() < obj2.GetSceneAddress();
    }
    // operator >
    public static bool operator >(StripPosition obj1, StripPosition obj2)
    {
        if (obj1.GetSceneAddress() == obj2.GetSceneAddress())
        {
            if (obj1.GetStripIndex() > obj2.GetStripIndex())
                return true;
            else
                return false;
        }
        else
            return obj1.GetSceneAddress() > obj2.GetSceneAddress();
    }

    public void Save(XmlSaveFile xmlSaveFile, XmlElement parent)
    {
        sceneAddress.Save(xmlSaveFile, parent);
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, parent, "StripIndex", stripIndex.ToString());
    }

    public bool Load(XmlLoadFile xmlLoadFile, XmlNode parent)
    {
        int entryCnt = 0;

        if (sceneAddress.Load(xmlLoadFile, parent))
            entryCnt++;

        foreach (XmlNode xmlNode in parent.ChildNodes)
        {
            // Only StripIndex values from 0 to int.MaxValue are accepted.
            if (XmlUtils.TryToLoadInt(xmlNode, "StripIndex", 0, Int32.MaxValue, ref stripIndex))
                entryCnt++;
        }

        // Counts the scene address and each StripIndex entry read; at least two are needed to
        // report success.
        return (entryCnt >= 2);
    }

    public string Describe()
    {
        return "sceneAddress: " + GetSceneAddress().GetStringRepr() + ", stripIndex: " + GetStripIndex().ToString();
    }

    public int ComputeHash()
    {
        return (sceneAddress, stripIndex).GetHashCode();
    }
}
