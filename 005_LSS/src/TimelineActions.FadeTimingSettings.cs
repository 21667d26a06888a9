using System.Collections.Generic;
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.SDCards;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class FadeTimingSettings : ReactiveObject
{
	long mFadeInDurationMs = 1000;
	long mDurationMs = 1000;
	long mFadeOutDurationMs = 1000;

	public FadeTimingSettings()
	{ }

	public FadeTimingSettings(long aFadeInDurationMs, long aDurationMs, long aFadeOutDurationMs)
	{
		mFadeInDurationMs = aFadeInDurationMs;
		mDurationMs = aDurationMs;
		mFadeOutDurationMs = aFadeOutDurationMs;
	}

	public long FadeInDurationMs
	{
		get
		{
			return mFadeInDurationMs;
		}
		set
		{
			// One change raises three names because the Ms-only and seconds properties derive from
			// this field.
			if (mFadeInDurationMs == value)
			{
				return;
			}
			mFadeInDurationMs = value;
			this.RaisePropertyChanged("FadeInDurationMs");
			this.RaisePropertyChanged("FadeInDurationMsOnly");
			this.RaisePropertyChanged("FadeInDuration");
		}
	}

	public long DurationMs
	{
		get
		{
			return mDurationMs;
		}
		set
		{
			if (mDurationMs == value)
			{
				return;
			}
			mDurationMs = value;
			this.RaisePropertyChanged("DurationMs");
			this.RaisePropertyChanged("DurationMsOnly");
			this.RaisePropertyChanged("Duration");
		}
	}

	public long FadeOutDurationMs
	{
		get
		{
			return mFadeOutDurationMs;
		}
		set
		{
			mFadeOutDurationMs = value;
			this.RaisePropertyChanged("FadeOutDurationMs");
			this.RaisePropertyChanged("FadeOutDurationMsOnly");
			this.RaisePropertyChanged("FadeOutDuration");
		}
	}

	public long FadeInDurationMsOnly => mFadeInDurationMs;

	public long DurationMsOnly => mDurationMs;

	public long FadeOutDurationMsOnly => mFadeOutDurationMs;

	/// <summary>
	/// This converts milliseconds to seconds, e.g. 1500 ms gives 1.5.
	/// </summary>
	public double FadeInDuration => mFadeInDurationMs / 1000.0;

	public double Duration => mDurationMs / 1000.0;

	public double FadeOutDuration => mFadeOutDurationMs / 1000.0;

	public void SaveToXml(XmlSaveFile aSaveFile, XmlElement aEffectElement)
	{
		XmlUtils.AppendElement(aSaveFile.XmlDoc, aEffectElement, "FadeInDurationMs", FadeInDurationMs.ToString());
		XmlUtils.AppendElement(aSaveFile.XmlDoc, aEffectElement, "DurationMs", DurationMs.ToString());
		XmlUtils.AppendElement(aSaveFile.XmlDoc, aEffectElement, "FadeOutDurationMs", FadeOutDurationMs.ToString());
	}

	public bool LoadFromXml(XmlLoadFile aLoadFile, XmlNode aTLElement)
	{
		int num = 0;
		foreach (XmlNode xmlNode in aTLElement.ChildNodes)
		{
			if (XmlUtils.TryToLoadInt64(xmlNode, "FadeInDurationMs", 0L, long.MaxValue, ref mFadeInDurationMs))
			{
				num++;
			}
			if (XmlUtils.TryToLoadInt64(xmlNode, "DurationMs", 0L, long.MaxValue, ref mDurationMs))
			{
				num++;
			}
			if (XmlUtils.TryToLoadInt64(xmlNode, "FadeOutDurationMs", 0L, long.MaxValue, ref mFadeOutDurationMs))
			{
				num++;
			}
		}
		// This succeeds when at least two of the three values were accepted within 0 to
		// long.MaxValue. A missing value keeps its previous content, 1000 ms by default.
		return num >= 2;
	}

	public FadeTimingSettings Clone()
	{
		FadeTimingSettings p = new FadeTimingSettings();
		p.CopyFrom(this);
		return p;
	}

	public void CopyFrom(FadeTimingSettings aObj)
	{
		// Assignment goes through the setters, so copied values raise change notifications.
		DurationMs = aObj.DurationMs;
		FadeInDurationMs = aObj.mFadeInDurationMs;
		FadeOutDurationMs = aObj.mFadeOutDurationMs;
	}
}
