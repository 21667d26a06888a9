/*
 * Defines the common contract for strip animations: rendering to frames and previews, recoloring,
 * comparison, copying and XML persistence, with subclasses supplying the specifics. The base owns
 * the strip id and the time offset, and it fixes the outer XML layout. Save writes TimeOffset and
 * a Properties element that subclasses fill through SaveProps. Load reads both back, handing the
 * Properties node to LoadProps.
 */
using FenbeRa.SystemUtils;
using System.Xml;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using FenbeRa.Performance;
using SkiaSharp;

namespace LSS.Data.Scenes.StripScene
{
    public abstract class StripAnimation : IXmlPersistable, IPlugin
    {
        public abstract bool IsAnalog { get; }
        public abstract bool IsDigital { get; }
        

        public abstract string TypeName { get; }

        
        public abstract ColorRGBW ColorStyle { set; }

        public abstract void CopyDataFrom(StripAnimation anim);

        public abstract ColorFrame GenerateStripFrame(ClipState rc);

        public abstract ColorFrame GenerateStripFrame(double relTime, byte alpha, StripPath structure);

        public abstract StripAnimation Clone();

        public StripAnimation()
        {             
        }

        public int StripId
        {
            get { return stripId; }
            set { stripId = value; }
        }

        public PreviewContext TimeOffset
        {
            get { return timeOffset; }
            set { timeOffset = value; }
        }

        /// <summary>
        /// Copies only the base state; subclasses such as DigitalAnim call it and then copy their
        /// own data.
        /// </summary>
        public virtual void Copy(StripAnimation sa)
        {
            this.timeOffset = sa.timeOffset;
            this.StripId = sa.stripId;
        }

        /// <summary>
        /// Returns the strip id and offset to their initial values, -1 and 0.
        /// </summary>
        public virtual void Clear()
        {
            this.stripId = -1;
            this.timeOffset = new PreviewContext(0);
        }

        /// <summary>
        /// TimeOffset is written directly under parent, and the subclass data is nested under a
        /// Properties child.
        /// </summary>
        public virtual void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            PreviewContext.Save(saveFile, parent, "TimeOffset", this.timeOffset);

            XmlElement xmlProperties = saveFile.XmlDoc.CreateElement("Properties");            
            SaveProps(saveFile, xmlProperties);
            parent.AppendChild(xmlProperties);
        }

        /// <summary>
        /// Counts a loaded TimeOffset node and a Properties node whose LoadProps succeeds; returns
        /// true when at least one counted, so a file holding only a time offset still loads.
        /// Existing state is not cleared first.
        /// </summary>
        public virtual bool Load(XmlLoadFile loadFile, XmlNode parent)
        {           
            int loadCount = 0;
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (PreviewContext.TryToLoad(loadFile, node, "TimeOffset", ref this.timeOffset))
                {
                    loadCount++;
                }               
                if (node.Name == "Properties")
                {
                    if (LoadProps(loadFile, node))
                    {
                        loadCount++;
                    }
                }
            }
            return loadCount >= 1;
        }

        public abstract void Recolor(ColorRGBW color);

        public abstract ColorFrame GenerateFrame(ClipState rc);
        
        public abstract bool HasMoreThanOneDiff(StripAnimation anim);

        public abstract ColorRGBW[] GeneratePreview(double relTime, byte alpha, int numOfColors);

        public abstract ColorRGBW[] GenerateGuiControlPreview(PreviewContext relTime, byte alpha, int numOfColors);

        public abstract SKBitmap GenerateGuiControlPreview(int w, int h);

        protected abstract void SaveProps(XmlSaveFile saveFile, XmlElement parent);

        protected abstract bool LoadProps(XmlLoadFile loadFile, XmlNode parent);

        public abstract bool ContaintsColorWithTreshold(ColorRGBW searchColor, byte treshold);

        protected int stripId = -1;
        protected PreviewContext timeOffset = new PreviewContext(0);        
    }
}
