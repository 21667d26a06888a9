using System;
using System.Xml;
using FenbeRa.Xml;

/// <summary>
/// Represents a reference to a scene container that has a video element
/// </summary>
public struct VideoElementRef : IXmlPersistable
{
    /// <summary>
    /// Starts out equal to Unset, so a default-constructed reference compares equal to Unset.
    /// </summary>
    SceneAddress sceneAddress = SceneAddress.DefaultValue;

    /// <summary>
    /// -1 marks "no video element"; loaded values are limited to 0 and above.
    /// </summary>
    int videoElementIndex = -1;

    /// <summary>
    /// Constructor
    /// </summary>
    public VideoElementRef()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public VideoElementRef(SceneAddress SceneAddress, int VideoElementIndex)
    {
        sceneAddress = SceneAddress;
        videoElementIndex = VideoElementIndex;
    }

    /// <summary>
    /// A video element reference that contains an empty scene address and an index of -1. Since 
    /// SceneAddress.DefaultValue is an empty struct -1 is an invalid index, so the two values 
    /// combined form an invalid video element reference
    /// </summary>
    public static VideoElementRef Unset = 
        new VideoElementRef(SceneAddress.DefaultValue, -1);

    /// <summary>
    /// The reference to the scene containing the video
    /// </summary>
    /// <returns></returns>
    public SceneAddress GetSceneAddress() { return sceneAddress; }

    public void SetSceneAddress(SceneAddress SceneAddress) 
    {
        sceneAddress = SceneAddress;
    }

    /// <summary>
    /// The index within the scene's container of the video
    /// </summary>
    /// <returns></returns>
    public int GetVideoElementIndex() { return videoElementIndex; }

    public void SetVideoElementIndex(int VideoElementIndex) 
    {
        videoElementIndex = VideoElementIndex;
    }

    /// <summary>
    /// Called to set back to the default value
    /// </summary>
    public void Reset()
    {
        // Restores the same two values as Unset, so after Reset the reference compares equal to
        // Unset.
        SetSceneAddress(SceneAddress.DefaultValue);
        videoElementIndex = -1;
    }

    /// <summary>
    /// Two video element references are equal if their scene addresses and video element indices are equal
    /// </summary>
    /// <param name="l"></param>
    /// <param name="r"></param>
    /// <returns></returns>
    public static bool operator ==(VideoElementRef l, VideoElementRef r)
    {
        // Equality needs both parts to match; the same index under another scene is a different
        // reference.
        return l.GetSceneAddress() == r.GetSceneAddress() 
            && l.GetVideoElementIndex() == r.GetVideoElementIndex();
    }

    /// <summary>
    /// Two video element references are not equal if they are not equal by the == operator
    /// </summary>
    /// <param name="l"></param>
    /// <param name="r"></param>
    /// <returns></returns>
    public static bool operator !=(VideoElementRef l, VideoElementRef r)
    {
        return ! (l == r);
    }

    /// <summary>
    /// Of two video addresses, l is less than r if 
    /// the scene address of "l" is less than the scene address
    /// of "r" or if the scene address of "l" and the scene address
    /// of "r" are equal and l has a lower video element index than "r"
    /// </summary>
    /// <param name="l"></param>
    /// <param name="r"></param>
    /// <returns></returns>
    public static bool operator <(VideoElementRef l, VideoElementRef r)
    {
        // Orders by scene first and by index only within one scene; for example, scene A index 5
        // comes before scene B index 0 when A is less than B.
        if(l.GetSceneAddress() == r.GetSceneAddress())
        {
            return l.GetVideoElementIndex() < r.GetVideoElementIndex();
        }

        // Scene addresses that differ decide the order on their own, whatever the indices are.
        return l.GetSceneAddress() < r.GetSceneAddress();
    }

    /// <summary>
    /// Of two video addresses, l is greater than r if 
    /// the scene address of "l" is greater than the scene address
    /// of "r" or if the scene addresses are equal and l has a higher video element index than "r"
    /// </summary>
    /// <param name="l"></param>
    /// <param name="r"></param>
    /// <returns></returns>
    public static bool operator >(VideoElementRef l, VideoElementRef r)
    {
        if (l.GetSceneAddress() == r.GetSceneAddress())
        {
            return l.GetVideoElementIndex() > r.GetVideoElementIndex();
        }

        return l.GetSceneAddress() > r.GetSceneAddress();
    }

    /// <summary>
    /// The scene address is written into the same element, ahead of the VideoElementIndex child.
    /// </summary>
    public void Save(FenbeRa.Xml.XmlSaveFile saveFile, XmlElement elementToSaveInto)
    {
        sceneAddress.Save(saveFile, elementToSaveInto);

        XmlUtils.AppendElement(saveFile.XmlDoc, elementToSaveInto,
            "VideoElementIndex", videoElementIndex.ToString());
    }

    public bool Load(FenbeRa.Xml.XmlLoadFile loadFile, XmlNode elementToLoadFrom)
    {
        int loadedFields = 0;

        // Reads the scene address from the same element that Save wrote it into.
        if(sceneAddress.Load(loadFile, elementToLoadFrom))
        {
            loadedFields++;
        }

        // Each child named VideoElementIndex that loads counts once, so a repeated element can add
        // to the count more than once.
        foreach (XmlNode subElement in elementToLoadFrom.ChildNodes)
        {
            // Accepted values run from 0 to Int32.MaxValue, so an Unset index of -1 saved earlier
            // may not load back as -1.
            if (XmlUtils.TryToLoadInt(subElement, "VideoElementIndex", 
                0, Int32.MaxValue, 0, ref videoElementIndex))
            {
                loadedFields++;
            }
        }

        // Success needs two counted reads; a scene address with no index, or the reverse, returns
        // false, but fields already read stay changed.
        return loadedFields >= 2;
    }

    /// <summary>
    /// Generate a string for readable display for debugging
    /// </summary>
    /// <returns></returns>
    public string Describe()
    {
        return "sceneAddress: " + sceneAddress.ToDisplayString() 
            + ", VideoElementIndex: " + videoElementIndex.ToString();
    }

    /// <summary>
    /// Hashes the same two values that == compares, so equal references give equal hash codes.
    /// </summary>
    public int ComputeHashCode()
    {
        return new ValueTuple<SceneAddress, int>
            (
                GetSceneAddress(), GetVideoElementIndex()
            ).GetHashCode();
    }
}
