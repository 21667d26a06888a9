using System;
using System.Xml;
using FenbeRa.Xml;

[ByteTag(1)]
public struct FileDragItem : IXmlPersistable
{
	public int SdCardIndexValue = -1;

	public int FileIndexValue = -1;

	public static FileDragItem Unset = new FileDragItem(-1, -1);

	// The name the SD card file view compares a dragged layer against.
	public static FileDragItem Empty => Unset;

	public FileDragItem()
	{
	}

	public FileDragItem(int sdCardIndex, int fileIndex)
	{
		this.SdCardIndexValue = sdCardIndex;
		this.FileIndexValue = fileIndex;
	}

	public void Reset()
	{
		this.SdCardIndexValue = -1;
		this.FileIndexValue = -1;
	}

	public void Save(XmlSaveFile xmlSaveFile, XmlElement xmlElement)
	{
		XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlElement, "SDCardIndex", this.SdCardIndexValue.ToString());
		XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlElement, "FileIndex", this.FileIndexValue.ToString());
	}

	/// <summary>
	/// Returns true only once two values have been read. The card index is accepted from -1 to
	/// int.MaxValue and the file index from -1 to 255.
	/// </summary>
	public bool Load(XmlLoadFile xmlLoadFile, XmlNode parentNode)
	{
		int num = 0;
		foreach (XmlNode xmlNode in parentNode.ChildNodes)
		{
			if (XmlUtils.TryToLoadInt(xmlNode, "SDCardIndex", -1, int.MaxValue, ref this.SdCardIndexValue))
			{
				num++;
			}
			if (XmlUtils.TryToLoadInt(xmlNode, "FileIndex", -1, 255, ref this.FileIndexValue))
			{
				num++;
			}
		}
		return num >= 2;
	}

	public string Describe()
	{
		return "SD card: " + this.SdCardIndexValue.ToString() + ", file: " + this.FileIndexValue.ToString();
	}

	public int SDCardIndex
	{
		get
		{
			return this.SdCardIndexValue;
		}
		set
		{
			this.SdCardIndexValue = value;
		}
	}

	public int FileIndex
	{
		get
		{
			return this.FileIndexValue;
		}
		set
		{
			this.FileIndexValue = value;
		}
	}

	public long Index
	{
		get
		{
			// Packs both parts into one ordering key, with the file in the upper bits so it
			// outranks the card; each part is shifted by one so Unset (-1, -1) gives 0. Example:
			// card 2, file 3 gives 3 + (4 << 16) = 262147.
			return (long)(this.SdCardIndexValue + 1) + ((this.FileIndexValue + 1) << 16);
		}
	}

	public static bool operator ==(FileDragItem a, FileDragItem b)
	{
		return a.SDCardIndex == b.SDCardIndex && a.FileIndex == b.FileIndex;
	}

	public static bool operator !=(FileDragItem a, FileDragItem b)
	{
		return !(a == b);
	}

	public static bool operator <(FileDragItem a, FileDragItem b)
	{
		return a.Index < b.Index;
	}

	public static bool operator >(FileDragItem a, FileDragItem b)
	{
		return a.Index > b.Index;
	}

	public int ComputeHash()
	{
		// Hashes the same two fields that == compares, so equal items hash alike.
		return new ValueTuple<int, int>(this.SdCardIndexValue, this.FileIndexValue).GetHashCode();
	}
}
