/*
 * Holds a time of day as hour, minute, second and a sub-second part that is either a stored
 * millisecond count or a frame number read through an SMPTE frame rate. TimeInt64 converts between
 * these fields and a single millisecond total. Copy, Clone and Clear move or reset all six fields
 * together, and Save and Load write and read them as XML attributes. Equality compares the raw
 * stored fields rather than the derived millisecond value.
 */
using System.Xml;

using FenbeRa.Xml;

namespace LSS.Data.Controls;
public struct MTCTime
{
	private int hour;
	/// <summary>
	/// Total milliseconds since midnight, e.g. 1 h 2 min 3 s 4 ms gives 3600000 + 120000 + 3000 + 4
	/// = 3723004. The getter goes through Milisecond, so a frame-based format contributes its
	/// frame-derived value.
	/// </summary>
	public long TimeInt64
	{
		get
		{
			return this.Hour * 60L * 60L * 1000L + this.Minute * 60L * 1000L + this.Second * 1000L + this.Milisecond;
		}
		// Peels off whole hours, minutes and seconds by integer division, then stores the
		// remainder in the raw milisecond field. Frame and smpte are left untouched, so reading
		// the value back returns the written total only while smpte is None.
		set
		{
			long num = value;
			this.hour = (int)(num / 3600000L);
			num -= this.hour * 3600000L;
			this.minute = (int)(num / 60000L);
			num -= this.minute * 60000L;
			this.second = (int)(num / 1000L);
			num -= this.second * 1000L;
			this.milisecond = (int)num;
		}
	}
	public int Hour
	{
		get
		{
			return this.hour;
		}
		set
		{
			if (this.hour == value)
			{
				return;
			}
			this.hour = value;
		}
	}
	public int HourReadonly
	{
		get
		{
			return this.hour;
		}
	}
	private int minute;
	public int Minute
	{
		get
		{
			return this.minute;
		}
		set
		{
			if (this.minute == value)
			{
				return;
			}
			this.minute = value;
		}
	}
	public int MinuteReadonly
	{
		get
		{
			return this.minute;
		}
	}
	private int second;
	public int Second
	{
		get
		{
			return this.second;
		}
		set
		{
			if (this.second == value)
			{
				return;
			}
			this.second = value;
		}
	}
	public int SecondReadonly
	{
		get
		{
			return this.second;
		}
	}
	private int milisecond;
	public int Milisecond
	{
		// Derives milliseconds from the frame number for frame formats. At 25 fps, frame 12 gives
		// 1000 * 12 / 25 = 480, with integer division truncating. Drop-frame uses the plain 30 fps
		// division, MilisecondMath treats the frame field itself as milliseconds, and any other
		// format yields 0.
		get
		{
			if (this.smpte == SmpteFormat.None)
			{
				return this.milisecond;
			}
			if (this.smpte == SmpteFormat.SMPTE_24FPS)
			{
				return 1000 * this.frame / 24;
			}
			if (this.smpte == SmpteFormat.SMPTE_25FPS)
			{
				return 1000 * this.frame / 25;
			}
			if (this.smpte == SmpteFormat.SMPTE_30FPS)
			{
				return 1000 * this.frame / 30;
			}
			if (this.smpte == SmpteFormat.SMPTE_30FPS_DropFrame)
			{
				return 1000 * this.frame / 30;
			}
			if (this.smpte == SmpteFormat.MilisecondMath)
			{
				return this.frame;
			}
			return 0;
		}
		set
		{
			if (this.milisecond == value)
			{
				return;
			}
			this.milisecond = value;
		}
	}
	public int MilisecondReadonly
	{
		get
		{
			return this.Milisecond;
		}
	}
	private int frame;
	public int Frame
	{
		get
		{
			return this.frame;
		}
		set
		{
			if (this.frame == value)
			{
				return;
			}
			this.frame = value;
		}
	}
	public int FrameReadonly
	{
		get
		{
			return this.frame;
		}
	}
	private SmpteFormat smpte;
	public SmpteFormat SMPTE
	{
		get
		{
			return this.smpte;
		}
		set
		{
			if (this.smpte == value)
			{
				return;
			}
			this.smpte = value;
		}
	}
	public SmpteFormat SMPTEReadonly
	{
		get
		{
			return this.smpte;
		}
	}
	/// <summary>
	/// Marker value with -1 in the hour, minute, second and millisecond fields and format None.
	/// </summary>
	public static MTCTime Notset = new MTCTime(-1, -1, -1, -1);
	/// <summary>
	/// After the reset, the format is finally set to SMPTE_25FPS, so an instance built with new
	/// MTCTime() starts frame-based, while default(MTCTime) keeps format None.
	/// </summary>
	public MTCTime()
	{
		this.hour = 0;
		this.minute = 0;
		this.second = 0;
		this.milisecond = 0;
        this.frame = 0;
		this.smpte = SmpteFormat.None;

        this.hour      = 0;
        this.minute    = 0;
        this.second    = 0;
        this.frame     = 0;
        this.smpte     = SmpteFormat.SMPTE_25FPS;
    }
	public MTCTime(int hour, int minute, int second, int milisecond)
	{
		this.hour = 0;
		this.minute = 0;
		this.second = 0;
		this.milisecond = 0;
        this.frame = 0;
		this.smpte = SmpteFormat.None;

        this.hour = hour;
        this.minute = minute;
        this.second = second;
        this.milisecond = milisecond;
    }
	public MTCTime(int hour, int minute, int second, SmpteFormat smpte, int frame)
	{
		this.hour = 0;
		this.minute = 0;
		this.second = 0;
        this.milisecond = 0;
		this.frame = 0;
        this.smpte = SmpteFormat.None;

        this.hour = hour;
        this.minute = minute;
        this.second = second;
        this.smpte = smpte;
        this.frame = frame;
    }
	public static bool operator ==(MTCTime mtcTime1, MTCTime mtcTime2)
	{
		if (mtcTime1 == null && mtcTime2 == null)
		{
			return true;
		}
		if (mtcTime2 == null)
		{
			return false;
		}
		// All six stored fields must match. Two values with the same effective time but different
		// formats, or a different raw milisecond field, compare unequal.
		return mtcTime1.hour == mtcTime2.hour && mtcTime1.minute == mtcTime2.minute && mtcTime1.second == mtcTime2.second && mtcTime1.milisecond == mtcTime2.milisecond && mtcTime1.frame == mtcTime2.frame && mtcTime1.smpte == mtcTime2.smpte;
	}
	public static bool operator !=(MTCTime addr1, MTCTime addr2)
	{
		return !(addr1 == addr2);
	}
	public void Clear()
	{
		this.hour = 0;
		this.minute = 0;
		this.second = 0;
		this.frame = 0;
		this.milisecond = 0;
		this.smpte = SmpteFormat.None;
    }
	public void Copy(MTCTime time)
	{
		this.Hour = time.hour;
		this.Minute = time.minute;
		this.Second = time.second;
		this.Milisecond = time.milisecond;
		this.SMPTE = time.smpte;
		this.Frame = time.frame;
	}
    /// <summary>
    /// The parameterless constructor's 25 fps default is overwritten by Copy, so the clone carries
    /// the source's format.
    /// </summary>
    public MTCTime Clone()
    {
        MTCTime time = new MTCTime();
        time.Copy(this);
        return time;
    }
	public void Save(XmlSaveFile saveFile, XmlElement parent)
	{
		XmlUtils.AppendAttribute(saveFile.XmlDoc, parent, "Hour", this.hour.ToString());
		XmlUtils.AppendAttribute(saveFile.XmlDoc, parent, "Minute", this.minute.ToString());
		XmlUtils.AppendAttribute(saveFile.XmlDoc, parent, "Second", this.second.ToString());
		XmlUtils.AppendAttribute(saveFile.XmlDoc, parent, "Milisecond", this.milisecond.ToString());
		XmlUtils.AppendAttribute(saveFile.XmlDoc, parent, "Frame", this.frame.ToString());
		// The format is written as its integer enum value, which is what Load reads back through
		// GetEnumAttribute.
		XmlUtils.AppendAttribute(saveFile.XmlDoc, parent, "SMPTE", ((int)this.smpte).ToString());
	}
	public void Load(XmlLoadFile loadFile, XmlNode parent)
	{
		// Resetting first leaves the format at None when the SMPTE attribute is absent or not a
		// valid enum value, because smpte is only assigned when GetEnumAttribute succeeds.
		this.Clear();
		XmlUtils.GetInt32Attribute(parent, "Hour", 0, 2147483647, out this.hour);
		XmlUtils.GetInt32Attribute(parent, "Minute", 0, 2147483647, out this.minute);
		XmlUtils.GetInt32Attribute(parent, "Second", 0, 2147483647, out this.second);
		XmlUtils.GetInt32Attribute(parent, "Milisecond", 0, 2147483647, out this.milisecond);
		XmlUtils.GetInt32Attribute(parent, "Frame", 0, 2147483647, out this.frame);
		int num;
		if (XmlUtils.GetEnumAttribute(parent, "SMPTE", typeof(SmpteFormat), out num))
		{
			this.smpte = (SmpteFormat)num;
		}
	}
}
