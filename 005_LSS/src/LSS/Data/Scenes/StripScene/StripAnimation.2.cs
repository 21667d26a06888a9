/*
 * Serves as the shared base for strip animations, holding the strip id and a time offset, with
 * abstract members for rendering, copying, comparing and recolouring. Save writes the TimeOffset
 * element and then a Properties element that the subclass fills through SaveProps. Load reads both
 * back, handing the Properties node to LoadProps.
 */
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Performance;
using FenbeRa.Xml;

namespace LSS.Data.Scenes.StripScene
{
	public abstract class StripAnimation : IXmlPersistable, IPlugin
	{
		abstract public bool IsAnalog { get; }
		abstract public bool IsDigital { get; }
		abstract public string TypeName { get; }

		abstract public ColorRGBW ColorStyle { set; }

		/// <summary>
		/// Starts at -1, and Clear sets it back to -1.
		/// </summary>
		protected int stripId = -1;
		protected PositionValue timeOffset = new PositionValue(0);

		public int StripId
		{
			get { return stripId; }
			set { stripId = value; }
		}
		// The name the strip scene window's copy and paste reads.
		public int Id => StripId;
		public PositionValue TimeOffset
		{
			get { return timeOffset; }
			set { timeOffset = value; }
		}

		abstract public void CopyDataFrom(StripAnimation anim);

		abstract public ColorCell GenerateStripFrame(RenderState2 rc);
		abstract public ColorCell GenerateStripFrame(double relTime, byte alpha, StripLayout ssr);

		abstract public StripAnimation Clone();

		/// <summary>
		/// Copies only the base fields; subclass overrides call this and then copy their own data.
		/// </summary>
		public virtual void Copy(StripAnimation sa)
		{
			timeOffset = sa.timeOffset;
			StripId = sa.stripId;
		}
		public virtual void Clear()
		{
			stripId = -1;
			timeOffset = new PositionValue(0);
		}

		abstract public bool HasMoreThanOneDiff(StripAnimation anim);
		abstract public void Recolor(ColorRGBW color);

		abstract public ColorCell GenerateFrame(RenderState2 rc);
		abstract public ColorRGBW[] GeneratePreview(double relTime, byte alpha, int numOfColors);
		abstract public ColorRGBW[] GenerateGuiControlPreview(PositionValue relTime, byte alpha, int numOfColors);
		abstract public SkiaSharp.SKBitmap GenerateGuiControlPreview(int w, int h);

		#region File save / load

		public virtual void Save(XmlSaveFile saveFile, System.Xml.XmlElement parent)
		{
			PositionValue.SaveElement(saveFile, parent, "TimeOffset", timeOffset);

			var elem = saveFile.XmlDoc.CreateElement("Properties");
			SaveProps(saveFile, elem);
			parent.AppendChild(elem);
		}
		/// <summary>
		/// Succeeds when at least one of TimeOffset or Properties loads, so a node holding only
		/// TimeOffset still returns true.
		/// </summary>
		public virtual bool Load(XmlLoadFile loadFile, System.Xml.XmlNode parent)
		{
			System.Xml.XmlNode tchild = null;

			int numOfRequests = 0;

			foreach (System.Xml.XmlNode child in parent.ChildNodes)
			{
				tchild = child;

				if (PositionValue.TryLoadElement(loadFile, tchild, "TimeOffset", ref timeOffset))
					++numOfRequests;

				if (tchild.Name == "Properties")
					if (LoadProps(loadFile, tchild))
						++numOfRequests;
			}

			return numOfRequests >= 1;
		}

		protected abstract void SaveProps(XmlSaveFile saveFile, System.Xml.XmlElement parent);
		protected abstract bool LoadProps(XmlLoadFile loadFile, System.Xml.XmlNode parent);

		#endregion

		public abstract bool ContaintsColorWithTreshold(ColorRGBW searchColor, byte treshold);
	}
}
