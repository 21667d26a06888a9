/*
 * Holds a value-type address made of a scene key and an element index within that scene. The
 * parameterless constructor and Unset both use SceneKey.Unset and index -1. Comparison orders by
 * scene first and by index only within one scene. Save writes the scene's own elements and a
 * VideoElementIndex child into the same XML element.
 */
global using VideoElementRef = ElementAddress;
using LSS.Data;
using FenbeRa.Xml;
using System.Xml;

#nullable disable warnings

public struct ElementAddress : IXmlPersistable
{
	//---------------------------------------- Properties

	public ElementAddress()
	{
		_sceneAddress = SceneKey.Unset;
		_videoElementIndex = -1;
	}

	public ElementAddress(SceneKey address, int videoElementIndex)
	{
		_sceneAddress = SceneKey.Unset;
		_videoElementIndex = -1;

		_sceneAddress = address;
		_videoElementIndex = videoElementIndex;
	}

	public static ElementAddress Unset = new ElementAddress(SceneKey.Unset, -1);

	public SceneKey GetScene() => _sceneAddress;
	public void SetScene(SceneKey address) { _sceneAddress = address; }

	public int GetVideoElementIndex() => _videoElementIndex;
	public void SetVideoElementIndex(int index) { _videoElementIndex = index; }

	public void Reset()
	{
		SetScene(SceneKey.Unset);
		_videoElementIndex = -1;
	}


	//---------------------------------------------------- COMPARISON Methods

	public static bool operator ==(ElementAddress a, ElementAddress b)
	{
		return a.GetScene() == b.GetScene() && a._videoElementIndex == b._videoElementIndex;
	}

	public static bool operator !=(ElementAddress a, ElementAddress b) => !(a == b);

	public static bool operator <(ElementAddress a, ElementAddress b)
	{
		// Example: two addresses in the same scene with indices 2 and 5 compare by index, so the
		// first is less. In different scenes the indices are ignored.
		if (a.GetScene() == b.GetScene())
			return a._videoElementIndex < b._videoElementIndex;

		return a.GetScene() < b.GetScene();
	}

	public static bool operator >(ElementAddress a, ElementAddress b)
	{
		if (a.GetScene() == b.GetScene())
			return a._videoElementIndex > b._videoElementIndex;

		return a.GetScene() > b.GetScene();
	}


	//---------------------------------------- Load / Save


	public void Save(XmlSaveFile saveFile, XmlElement element)
	{
		_sceneAddress.Save(saveFile, element);
		XmlUtils.AppendElement(saveFile.XmlDoc, element, "VideoElementIndex", _videoElementIndex.ToString());
	}

	public bool Load(XmlLoadFile loadFile, XmlNode node)
	{
		// Success needs a count of at least two: one from the scene load and one from a matching
		// index child. Two matching index children alone also reach two.
		int nAssigned = 0;

		if (_sceneAddress.Load(loadFile, node))
			nAssigned++;

		foreach (XmlNode n in node.ChildNodes)
		{
			if (XmlUtils.TryToLoadInt(n, "VideoElementIndex", 0, int.MaxValue, 0, ref _videoElementIndex))
				nAssigned++;
		}

		return nAssigned >= 2;
	}

	public string Describe()
	{
		return $"sceneAddress: {_sceneAddress.Describe()}, VideoElementIndex: {_videoElementIndex}";
	}

	public int ComputeHash()
	{
		// Hashing the same pair of fields that == compares gives equal addresses equal hashes.
		return (_sceneAddress, _videoElementIndex).GetHashCode();
	}

	//---------------------------------------- Internals

	private SceneKey _sceneAddress;
	private int _videoElementIndex;

    // Names the VideoElementRef callers use (joined from src/VideoElementRef.cs).
    public SceneAddress GetSceneAddress() => GetScene();
    public void SetSceneAddress(SceneAddress SceneAddress) => SetScene(SceneAddress);
    public int ComputeHashCode() => ComputeHash();
}
