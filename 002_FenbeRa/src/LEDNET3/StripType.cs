/*
 * Catalog of LED strip types: each StripType pairs an AvTypes value with its color count, two
 * LED-count limits, a color bit count and a localized title. The static constructor builds one
 * shared list, in enum order. GetStrip scans that list to map a type number back to its entry, and
 * gives a fresh NotSet object when nothing matches. Separate static lists group the types into
 * RGBW, LEC2 and LSSSPI sets, and each of these lists is rebuilt on every access. GetBytesPerColor
 * returns 3 or 4 based on the RGBW set alone.
 */
using Avalonia.Collections;
using System.Collections.Generic;

namespace FenbeRa.LEDNET3
{
    public class StripType
    {
        /// <summary>
        /// VSTRHeader stores these values as ushort numbers, so existing numbers must not change. A
        /// new type takes a fresh value and needs its own row in the static constructor.
        /// </summary>
        public enum AvTypes : int
        {
            /// <summary>
            /// 255 has no row in the catalog, so GetStrip returns NotSet for it.
            /// </summary>
            Unknown = 255,
            // The outputs' names for the same "no type chosen yet" value.
            Unset = Unknown,
            /// <summary>
            /// All three names share one value, so no comparison or switch can tell them apart.
            /// </summary>
            Undefined = Unknown,
            D705Normal = 0,
            STRIP_APA102_65536 = 1,
            TM1809HighSpeed = 2,
            TM1809LowSpeed = 3,
            SM16716 = 4,
            WS2801_3x8bit = 5,
            APA102 = 6,
            APA102_double = 7,
            UCS9812 = 8,
            MBI6120 = 9,
            LPD8806 = 10,
            TM1829_H = 11,
            TM1829_L = 12,
            WS2811_RGBW = 13,
            SOLTETIX_RGBW = 14,
            SOLTETIX_RGB = 15,
            DMX_RGBW = 16,
            DMX_RGB = 17,
            STRIP_TM1914_H = 18,
            STRIP_TM1914_L = 19,
            STRIP_LD1510_8b = 20,
            STRIP_LD1510_12b = 21,
            STRIP_LD1510_8b_500Khz = 22,
            STRIP_LD1510_12b_500Khz = 23,
            STRIP_PL9823 = 24,
            STRIP_TM1814 = 25,
            STRIP_SM16823_H = 26,
            STRIP_P9813 = 27,
            STRIP_UCS8903 = 28,
            STRIP_UCS8904 = 29,
            STRIP_MBI6024 = 30,
            STRIP_UCS5603 = 31,
            DALDAREL_STRIP2_RGBW = 32,
            DALDAREL_STRIP2_RGB = 33,
            STRIP_UCS7604_RGBW_8b_800Khz = 34,
            STRIP_UCS7604_RGB_8b_800Khz = 35,
        }

        /// <summary>
        /// The static constructor sets this once and Strips hands it out as is, so any change a
        /// caller makes to that list is seen by GetStrip.
        /// </summary>
        static AvaloniaList<StripType> _strips;

        /// <summary>
        /// The constructor always overwrites these initial values; NotSet passes Unknown and zeros
        /// explicitly.
        /// </summary>
        AvTypes _type = AvTypes.Unknown;
        int _colorCount;
        int _maxLedsCount;
        int _overMaxLedsCount;
        int _colorBitCount = 8;
        string _title = string.Empty;

        /// <summary>
        /// Runs once, before the class is first used. It adds exactly one entry for each value from
        /// 0 to 35, in ascending order, and none for Unknown.
        /// </summary>
        static StripType()
        {
            AvaloniaList<StripType> list = new AvaloniaList<StripType>();
            // The arguments are, in order: type, color count, max LED count, over-max LED count,
            // color bit count and title. For example, the STRIP_UCS8903 row gives 3 colors, 512
            // and 660 LEDs, and 16 bits.
            list.Add(new StripType(AvTypes.D705Normal, 3, 1024, 1320, 5, CommonResources.Strings.StripTypeLanguagePackage_0));
            list.Add(new StripType(AvTypes.STRIP_APA102_65536, 3, 1024, 1320, 16, CommonResources.Strings.StripTypeLanguagePackage_1));
            list.Add(new StripType(AvTypes.TM1809HighSpeed, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_2));
            list.Add(new StripType(AvTypes.TM1809LowSpeed, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_3));
            list.Add(new StripType(AvTypes.SM16716, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_4));
            list.Add(new StripType(AvTypes.WS2801_3x8bit, 4, 128, 128, 8, CommonResources.Strings.StripTypeLanguagePackage_5));
            list.Add(new StripType(AvTypes.APA102, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_6));
            list.Add(new StripType(AvTypes.APA102_double, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_7));
            list.Add(new StripType(AvTypes.UCS9812, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_8));
            list.Add(new StripType(AvTypes.MBI6120, 3, 1024, 1320, 12, CommonResources.Strings.StripTypeLanguagePackage_9));
            list.Add(new StripType(AvTypes.LPD8806, 3, 1024, 1320, 7, CommonResources.Strings.StripTypeLanguagePackage_10));
            list.Add(new StripType(AvTypes.TM1829_H, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_11));
            list.Add(new StripType(AvTypes.TM1829_L, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_12));
            list.Add(new StripType(AvTypes.WS2811_RGBW, 4, 768, 990, 8, CommonResources.Strings.StripTypeLanguagePackage_13));
            list.Add(new StripType(AvTypes.SOLTETIX_RGBW, 4, 768, 990, 8, CommonResources.Strings.StripTypeLanguagePackage_14));
            list.Add(new StripType(AvTypes.SOLTETIX_RGB, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_15));
            list.Add(new StripType(AvTypes.DMX_RGBW, 4, 128, 128, 8, CommonResources.Strings.StripTypeLanguagePackage_16));
            list.Add(new StripType(AvTypes.DMX_RGB, 3, 170, 170, 8, CommonResources.Strings.StripTypeLanguagePackage_17));
            list.Add(new StripType(AvTypes.STRIP_TM1914_H, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_18));
            list.Add(new StripType(AvTypes.STRIP_TM1914_L, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_19));
            list.Add(new StripType(AvTypes.STRIP_LD1510_8b, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_20));
            list.Add(new StripType(AvTypes.STRIP_LD1510_12b, 3, 1024, 1320, 12, CommonResources.Strings.StripTypeLanguagePackage_21));
            list.Add(new StripType(AvTypes.STRIP_LD1510_8b_500Khz, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_22));
            list.Add(new StripType(AvTypes.STRIP_LD1510_12b_500Khz, 3, 1024, 1320, 12, CommonResources.Strings.StripTypeLanguagePackage_23));
            list.Add(new StripType(AvTypes.STRIP_PL9823, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_24));
            list.Add(new StripType(AvTypes.STRIP_TM1814, 4, 768, 990, 8, CommonResources.Strings.StripTypeLanguagePackage_25));
            list.Add(new StripType(AvTypes.STRIP_SM16823_H, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_26));
            list.Add(new StripType(AvTypes.STRIP_P9813, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_27));
            list.Add(new StripType(AvTypes.STRIP_UCS8903, 3, 512, 660, 16, CommonResources.Strings.StripTypeLanguagePackage_28));
            list.Add(new StripType(AvTypes.STRIP_UCS8904, 4, 384, 495, 16, CommonResources.Strings.StripTypeLanguagePackage_29));
            list.Add(new StripType(AvTypes.STRIP_MBI6024, 3, 512, 660, 16, CommonResources.Strings.StripTypeLanguagePackage_30));
            list.Add(new StripType(AvTypes.STRIP_UCS5603, 3, 704, 768, 12, CommonResources.Strings.StripTypeLanguagePackage_31));
            list.Add(new StripType(AvTypes.DALDAREL_STRIP2_RGBW, 4, 768, 990, 8, CommonResources.Strings.StripTypeLanguagePackage_32));
            list.Add(new StripType(AvTypes.DALDAREL_STRIP2_RGB, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_33));
            list.Add(new StripType(AvTypes.STRIP_UCS7604_RGBW_8b_800Khz, 4, 768, 990, 8, CommonResources.Strings.StripTypeLanguagePackage_34)); 
            list.Add(new StripType(AvTypes.STRIP_UCS7604_RGB_8b_800Khz, 3, 1024, 1320, 8, CommonResources.Strings.StripTypeLanguagePackage_35));

            _strips = list;
        }

        /// <summary>
        /// Stores the arguments as given, with no range checks. A null title is accepted because
        /// Title turns it into an empty string.
        /// </summary>
        public StripType(AvTypes type, int colorCount, int maxLedsCount, int overMaxLedsCount, int colorBitCount, string title)
        {
            _type = type;
            _colorCount = colorCount;
            _maxLedsCount = maxLedsCount;
            _overMaxLedsCount = overMaxLedsCount;
            _title = title;
            _colorBitCount = colorBitCount;
        }
        
        /// <summary>
        /// Builds a new object on each access, so two NotSet results are different references. Test
        /// Type == AvTypes.Unknown instead of comparing objects.
        /// </summary>
        public static StripType NotSet => new StripType(AvTypes.Unknown, 0, 0, 0, 0, string.Empty);

        public AvTypes Type => _type;
        public int ColorCount => _colorCount;
        public int MaxLedsCount => _maxLedsCount;
        public int OverMaxLedsCount => _overMaxLedsCount;
        public int ColorBitCount => _colorBitCount;
        public string Title => _title??string.Empty;

        /// <summary>
        /// Looks only at RGBWTypes membership, not at the catalog's ColorCount, so a new four-color
        /// type must be added to RGBWTypes to get 4. For example, STRIP_UCS8904 gives 4 and DMX_RGB
        /// gives 3. Unknown, or any value missing from that list, also gives 3.
        /// </summary>
        public static byte GetBytesPerColor(AvTypes t)
        {
            // Each call rebuilds the seven-item list and then searches it from the start.
            if (RGBWTypes.Contains(t))
            {
                return 4;
            }
            
            return 3;
        }
        /// <summary>
        /// Returns a new list each time, so a caller can modify its copy without affecting later
        /// calls.
        /// </summary>
        public static List<AvTypes> RGBWTypes
        {
            get
            {
                return new List<AvTypes>
                {
                    AvTypes.WS2811_RGBW,
                    AvTypes.SOLTETIX_RGBW,
                    AvTypes.DMX_RGBW,
                    AvTypes.STRIP_TM1814,
                    AvTypes.STRIP_UCS8904,
                    AvTypes.DALDAREL_STRIP2_RGBW,
                    AvTypes.STRIP_UCS7604_RGBW_8b_800Khz
                };
            }
        }
        
        /// <summary>
        /// Holds exactly the types numbered 0 to 7, as a fresh list on each access.
        /// </summary>
        public static List<AvTypes> LEC2Types
        {
            get
            {
                return new List<AvTypes>
                {
                    AvTypes.D705Normal,
                    AvTypes.STRIP_APA102_65536,
                    AvTypes.TM1809HighSpeed,
                    AvTypes.TM1809LowSpeed,
                    AvTypes.SM16716,
                    AvTypes.WS2801_3x8bit,
                    AvTypes.APA102,
                    AvTypes.APA102_double
                };
            }
        }
        
        /// <summary>
        /// A new list on every access. The DMX, SOLTETIX, LD1510, UCS7604, MBI6024 and DALDAREL types
        /// are absent, so they never match this set.
        /// </summary>
        public static List<AvTypes> LSSSPITypes
        {
            get
            {
                return new List<AvTypes>
                {
                    AvTypes.D705Normal,
                    AvTypes.STRIP_APA102_65536,
                    AvTypes.TM1809HighSpeed,
                    AvTypes.TM1809LowSpeed,
                    AvTypes.SM16716,
                    AvTypes.WS2801_3x8bit,
                    AvTypes.APA102,
                    AvTypes.APA102_double,
                    AvTypes.UCS9812,
                    AvTypes.MBI6120,
                    AvTypes.LPD8806,
                    AvTypes.TM1829_H,
                    AvTypes.TM1829_L,
                    AvTypes.WS2811_RGBW,
                    AvTypes.STRIP_TM1914_H,
                    AvTypes.STRIP_TM1914_L,
                    AvTypes.STRIP_PL9823,
                    AvTypes.STRIP_TM1814,
                    AvTypes.STRIP_SM16823_H,
                    AvTypes.STRIP_P9813,
                    AvTypes.STRIP_UCS8903,
                    AvTypes.STRIP_UCS8904,
                    AvTypes.STRIP_UCS5603,
                };
            }
        }

        /// <summary>
        /// This is the same instance the static constructor built, not a copy.
        /// </summary>
        public static AvaloniaList<StripType> Strips => _strips;

        /// <summary>
        /// Scans in list order, and the first entry with the requested type wins. A number cast
        /// from file data that has no entry, such as 99, ends in NotSet instead of throwing.
        /// </summary>
        public static StripType GetStrip(AvTypes type)
        {
            foreach (StripType t in _strips)
            {
                if (t._type == type)
                {
                    return t;
                }
            }

            // The caller gets an entry with zero counts, so ColorCount and both LED limits read as
            // 0.
            return NotSet;
        }
    }
}
