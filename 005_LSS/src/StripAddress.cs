/*
 * Value type that locates a strip by scene key and by strip index within that scene, with
 * SceneKey.Unset and -1 meaning not set. Equality compares both parts, ordering goes by scene
 * first and index second, and Save and Load write and read the pair as XML under a parent element.
 */
global using StripPosition = StripAddress;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using System.Xml;

public struct StripAddress : IXmlPersistable
{
    private SceneKey m_SceneAddress;
    private int m_StripIndex;

    /// <summary>
    /// default(StripAddress) and new array elements skip this constructor, so their index is 0
    /// rather than -1.
    /// </summary>
    public StripAddress()
    {
        m_SceneAddress = SceneKey.Unset;
        m_StripIndex = -1;
    }

    public StripAddress(SceneKey scene, int strip)
    {
        m_SceneAddress = scene;
        m_StripIndex = strip;
    }

    /// <summary>
    /// Empty returns a copy of this field, so mutating calls made through Empty leave it unchanged.
    /// </summary>
    public static StripAddress Default = new StripAddress(SceneKey.Unset, -1);

    // The name the StripPosition callers give Default.
    public static StripAddress Empty => Default;

    public SceneKey GetScene()
    {
        return this.m_SceneAddress;
    }

    public void SetScene(SceneKey sceneAddress)
    {
        this.m_SceneAddress = sceneAddress;
    }

    public int GetStripIndex()
    {
        return this.m_StripIndex;
    }

    public void SetStripIndex(int stripIndex)
    {
        this.m_StripIndex = stripIndex;
    }

    public void Reset()
    {
        SetScene(SceneKey.Unset);
        m_StripIndex = -1;
    }

    #region operator ==
    public static bool operator ==(StripAddress a, StripAddress b)
    {
        return (a.GetScene() == b.GetScene()) && (a.m_StripIndex == b.m_StripIndex);
    }
    public static bool operator !=(StripAddress a, StripAddress b)
    {
        return !(a == b);
    }
    #endregion

    #region operator <
    /// <summary>
    /// With equal scenes the index decides, e.g. (s, 2) &lt; (s, 5); with different scenes the
    /// scene comparison decides whatever the indices are.
    /// </summary>
    public static bool operator <(StripAddress a, StripAddress b)
    {
        if (a.GetScene() == b.GetScene())
        {
            return a.m_StripIndex < b.m_StripIndex;
        }
        else
        {
            return a.GetScene() < b.GetScene();
        }
    }
    #endregion

    #region operator >
    public static bool operator >(StripAddress a, StripAddress b)
    {
        if (a.GetScene() == b.GetScene())
        {
            return a.m_StripIndex > b.m_StripIndex;
        }
        else
        {
            return a.GetScene() > b.GetScene();
        }
    }
    #endregion

    public void Save(XmlSaveFile xmlSaveFile, XmlElement parentElement)
    {
        m_SceneAddress.Save(xmlSaveFile, parentElement);
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, parentElement, "StripIndex", m_StripIndex.ToString());
    }

    public bool Load(XmlLoadFile xmlLoadFile, XmlNode parentNode)
    {
        // n counts successful reads: one for the scene key and one for each StripIndex child the
        // loader accepts with bounds 0 and int.MaxValue.
        int n = 0;
        // scene address
        if (m_SceneAddress.Load(xmlLoadFile, parentNode))
            n++;

        // strip index
        foreach (XmlNode node in parentNode.ChildNodes)
        {
            if (XmlUtils.TryToLoadInt(node, "StripIndex", 0, int.MaxValue, ref m_StripIndex))
                n++;
        }

        // At least two reads must succeed, typically the scene key plus one strip index.
        return (n >= 2);
    }

    public string ToDisplayString()
    {
        return "sceneAddress: " + m_SceneAddress.Describe() + ", stripIndex: " + m_StripIndex.ToString();
    }

    public int ComputeHash()
    {
        // Combines the scene key's and the index's hashes through a value tuple.
        return (m_SceneAddress, m_StripIndex).GetHashCode();
    }
}
