/*
 * Holds a time code either as hours, minutes, seconds and milliseconds, or as hours, minutes and
 * seconds plus a frame count in an SMPTE frame rate. The frame rate decides how Milisecond is
 * read: with no format set it returns the stored millisecond field, otherwise it converts the
 * frame count. TimeInt64 folds the whole time into one millisecond total and splits a total back
 * into fields. Instances are compared field by field, copied through Copy and Clone, and stored as
 * XML attributes on a given element.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml;
using FenbeRa.Xml;

namespace LSS.Data.Controls
{
    [ByteMarker(1)]
    public struct MTCTime  
    {
        int hour;
        int minute;
        int second;
        int milisecond;

        int frame;

        SmpteFormat smpte;

        /// <summary>
        /// The default constructor ends with a 25 fps format, unlike Clear, which leaves the format
        /// unset.
        /// </summary>
        public MTCTime()
        {
            hour = 0;
            minute = 0;
            second = 0;
            milisecond = 0;
            frame = 0;
            smpte = SmpteFormat.Notset;
            hour = 0;
            minute = 0;
            second = 0;
            frame = 0;
            smpte = SmpteFormat.MTC_FPS_25;
        }

        /// <summary>
        /// This constructor leaves the format unset, so Milisecond returns the given milliseconds
        /// as they are.
        /// </summary>
        public MTCTime(int hour, int minute, int second, int milisecond)
        {
            this.hour = 0;
            this.minute = 0;
            this.second = 0;
            this.milisecond = 0;
            this.frame = 0;
            this.smpte = SmpteFormat.Notset;
            this.hour = hour; 
            this.minute = minute;
            this.second = second;
            this.milisecond = milisecond;
        }

        /// <summary>
        /// With this constructor the millisecond field stays 0, and the sub-second part comes from
        /// frame and smpte.
        /// </summary>
        public MTCTime(int hour, int minute, int second, SmpteFormat smpte, int frame)
        {
            this.hour = 0;
            this.minute = 0;
            this.second = 0;
            this.milisecond = 0;
            this.frame = 0;
            this.smpte = SmpteFormat.Notset;
            this.hour = hour; 
            this.minute = minute;
            this.second = second;
            this.smpte = smpte;
            this.frame = frame;
        }

        // I need a static instance of this structure to be able to check if one instance is really set.
        public static MTCTime Notset = new MTCTime(-1, -1, -1, -1);

        /// <summary>
        /// The getter sums the fields in milliseconds using the derived Milisecond, so it reflects
        /// frames when a format is set; for example 1 h 2 min 3 s at 25 fps with frame 12 gives
        /// 3,600,000 + 120,000 + 3,000 + 480 = 3,723,480.
        /// </summary>
        public long TimeInt64
        {
            get { return hour * 60L * 60L * 1000L + minute * 60L * 1000L + second * 1000L + Milisecond; }
            // The setter peels off whole hours, minutes and seconds in turn and puts the remainder
            // in the millisecond field, leaving frame and smpte as they are: 3,723,456 becomes 1
            // h, 2 min, 3 s and 456 ms.
            set
            {
                long val = value;
                hour = (int)(val / (60 * 60 * 1000));
                val = val - hour * (60L * 60 * 1000);
                minute = (int)(val / (60 * 1000));
                val = val - minute * (60L * 1000);
                second = (int)(val / 1000);
                val = val - second * (1000L);
                milisecond = (int)val;
            }
        }
        public int Hour
        {
            get { return hour; }
            set { if (hour == value) return; hour = value; }
        }

        public int HourReadonly
        {
            get { return hour; }
        }

        public int Minute
        {
            get { return minute; }
            set { if (minute == value) return; minute = value; }
        }

        public int MinuteReadonly
        {
            get { return minute; }
        }

        public int Second
        {
            get { return second; }
            set { if (second == value) return; second = value; }
        }

        public int SecondReadonly
        {
            get { return second; }
        }

        /// <summary>
        /// Frames become milliseconds by truncating integer division, so frame 12 at 25 fps gives
        /// 12000 / 25 = 480 and frame 29 at 30 fps gives 29000 / 30 = 966; 30 fps drop uses the 30
        /// fps formula, MSeconds treats frame as milliseconds, and any other format returns 0.
        /// </summary>
        public int Milisecond
        {
            get 
            {
                if (smpte == SmpteFormat.Notset)
                    return milisecond;

                if (smpte == SmpteFormat.MTC_FPS_24)
                    return (1000 * frame) / (24);
                else if (smpte == SmpteFormat.MTC_FPS_25)
                    return (1000 * frame) / (25);
                else if (smpte == SmpteFormat.MTC_FPS_30)
                    return (1000 * frame) / (30);
                else if (smpte == SmpteFormat.MTC_FPS_30_Drop)
                    return (1000 * frame) / (30);
                else if (smpte == SmpteFormat.MSeconds)
                    return frame;
                else
                    return 0;
            }
            // The setter writes only the stored field, which the getter ignores whenever a format
            // is set.
            set { if (milisecond == value) return; milisecond = value; }
        }

        /// <summary>
        /// Unlike the other read-only accessors, this one goes through the derived getter rather
        /// than the raw field.
        /// </summary>
        public int MilisecondReadonly
        {
            get { return Milisecond; }
        }

        public int Frame
        {
            get { return frame; }
            set { if (frame == value) return; frame = value; }
        }

        public int FrameReadonly
        {
            get { return frame; }
        }

        public SmpteFormat SMPTE
        {
            get { return smpte; }
            set { if (smpte == value) return; smpte = value; }
        }

        public SmpteFormat SMPTEReadonly
        {
            get { return smpte; }
        }

        /// <summary>
        /// All six stored fields are compared, so two times with the same millisecond total that
        /// store it differently, such as in frames versus milliseconds, are not equal.
        /// </summary>
        public static bool operator ==(MTCTime mtcTime1, MTCTime mtcTime2)
        {
            if (mtcTime1 == null || mtcTime2 == null)
                return false;

            return mtcTime1.hour == mtcTime2.hour && 
                   mtcTime1.minute == mtcTime2.minute && 
                   mtcTime1.second == mtcTime2.second && 
                   mtcTime1.milisecond == mtcTime2.milisecond &&
                   mtcTime1.frame == mtcTime2.frame &&
                   mtcTime1.smpte == mtcTime2.smpte; 
        }

        public static bool operator !=(MTCTime addr1, MTCTime addr2)
        {
            return !(addr1 == addr2);
        }

        public void Clear()
        {
            hour = minute = second = frame = milisecond = 0;

            smpte = SmpteFormat.Notset;
        }

        /// <summary>
        /// Copies raw fields through the setters, including the stored milliseconds rather than the
        /// derived value.
        /// </summary>
        public void Copy(MTCTime time)
        {
            Hour = time.hour;
            Minute = time.minute;
            Second = time.second;
            Milisecond = time.milisecond;
            SMPTE = time.smpte;
            Frame = time.frame;
        }

        /// <summary>
        /// The new instance starts with the default constructor's 25 fps format, which Copy
        /// replaces with this one's.
        /// </summary>
        public MTCTime Clone()
        {
            var newTime = new MTCTime();

            newTime.Copy(this);

            return newTime;
        }

        /// <summary>
        /// Writes the raw fields, with the format as its integer value, as attributes on parent
        /// under the names Load reads back.
        /// </summary>
        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            saveFile.XmlDoc.AppendAttribute(parent, "Hour", hour.ToString());
            saveFile.XmlDoc.AppendAttribute(parent, "Minute", minute.ToString());
            saveFile.XmlDoc.AppendAttribute(parent, "Second", second.ToString());
            saveFile.XmlDoc.AppendAttribute(parent, "Milisecond", milisecond.ToString());
            saveFile.XmlDoc.AppendAttribute(parent, "Frame", frame.ToString());
            saveFile.XmlDoc.AppendAttribute(parent, "SMPTE", ((int)smpte).ToString());
        }

        public void Load(XmlLoadFile loadFile, XmlNode parent)
        {
            // Clear runs first so the format stays unset when the SMPTE attribute is missing or
            // unreadable, in which case Milisecond returns the stored field.
            Clear();

            parent.GetInt32Attribute("Hour", 0, int.MaxValue, out hour);
            parent.GetInt32Attribute("Minute", 0, int.MaxValue, out minute);
            parent.GetInt32Attribute("Second", 0, int.MaxValue, out second);
            parent.GetInt32Attribute("Milisecond", 0, int.MaxValue, out milisecond);
            parent.GetInt32Attribute("Frame", 0, int.MaxValue, out frame);

            if (parent.GetEnumAttribute("SMPTE", typeof(SmpteFormat), out int val))
                smpte = (SmpteFormat)val;
        }   
    }
}
