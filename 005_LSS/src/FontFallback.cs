/*
 * Sorts characters into scripts by testing them against fixed tables of inclusive code ranges, and
 * picks a font family for one character or a whole string from a family list the caller passes in.
 * The static constructor fills one range table and one ordered list of family names per script,
 * plus a default name list; later calls only read these shared tables. CountScripts tallies script
 * hits, GetDominantScript and GetDominantNonLatinScript choose the largest tally, and
 * ResolveScriptFamily turns that winner into a family. ResolveCharFamily makes the same choice for
 * a single character, and SplitIntoFontRuns uses it to cut text into runs that share one family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;

/// <summary>
/// Only static members exist, so every method reads the same tables, which the static constructor
/// has filled before any of them runs.
/// </summary>
public sealed class FontFallback
{
	/// <summary>
	/// Read only by IsLatin, which only CountScripts calls, so Latin ranges change script counts
	/// but never how a single character is resolved.
	/// </summary>
	private static List<UnicodeRange> LatinRanges;

	/// <summary>
	/// Last-resort names, used whenever no script family is available; the first entry present in
	/// the caller's list wins, so their order is a priority.
	/// </summary>
	private static List<string> DefaultFamilies;

	/// <summary>
	/// Several entries overlap JapaneseRanges, so an ideograph in a shared range counts for both
	/// scripts in CountScripts.
	/// </summary>
	private static List<UnicodeRange> ChineseRanges;

	/// <summary>
	/// Order is priority: when the preferred name is absent, the first listed name found in the
	/// caller's list is returned. "STHeiti" appears twice, so a matching family shows up twice in
	/// the filtered result.
	/// </summary>
	private static List<string> ChineseFamilies;

	private static List<UnicodeRange> JapaneseRanges;

	private static List<string> JapaneseFamilies;

	private static List<UnicodeRange> DevanagariRanges;

	private static List<string> DevanagariFamilies;

	private static List<UnicodeRange> ArabicRanges;

	private static List<string> ArabicFamilies;

	private static List<UnicodeRange> TibetanRanges;

	private static List<string> TibetanFamilies;

	/// <summary>
	/// Some entries are also in LatinRanges, so such characters count as both Latin and Greek.
	/// </summary>
	private static List<UnicodeRange> GreekRanges;

	private static List<string> GreekFamilies;

	private static List<UnicodeRange> TamilRanges;

	private static List<string> TamilFamilies;

	private static List<UnicodeRange> CyrillicRanges;

	private static List<string> CyrillicFamilies;

	private static List<UnicodeRange> HebrewRanges;

	private static List<string> HebrewFamilies;

	/// <summary>
	/// Each table is built as a local list and then copied with ToList into its field. The order of
	/// ranges in a table does not affect results, because the Is* checks accept a match anywhere;
	/// the order of names does, because the first available name wins.
	/// </summary>
	static FontFallback()
	{
		List<UnicodeRange> list = new List<UnicodeRange>();
		list.Add(new UnicodeRange(0, 127));
		list.Add(new UnicodeRange(128, 255));
		list.Add(new UnicodeRange(256, 383));
		list.Add(new UnicodeRange(384, 591));
		list.Add(new UnicodeRange(592, 687));
		list.Add(new UnicodeRange(688, 767));
		list.Add(new UnicodeRange(7424, 7551));
		list.Add(new UnicodeRange(7552, 7615));
		list.Add(new UnicodeRange(7680, 7935));
		list.Add(new UnicodeRange(8304, 8351));
		list.Add(new UnicodeRange(8448, 8527));
		list.Add(new UnicodeRange(8528, 8591));
		list.Add(new UnicodeRange(11360, 11391));
		list.Add(new UnicodeRange(42784, 43007));
		list.Add(new UnicodeRange(43824, 43887));
		list.Add(new UnicodeRange(64256, 64335));
		list.Add(new UnicodeRange(65280, 65519));
		list.Add(new UnicodeRange(67456, 67519));
		list.Add(new UnicodeRange(122624, 122879));
		List<UnicodeRange> source = list;
		LatinRanges = source.ToList();
		List<string> list2 = new List<string>();
		list2.Add("Arial");
		list2.Add("Tahoma");
		list2.Add("Helvetica");
		List<string> source2 = list2;
		DefaultFamilies = source2.ToList();
		List<UnicodeRange> list3 = new List<UnicodeRange>();
		list3.Add(new UnicodeRange(13312, 19893));
		list3.Add(new UnicodeRange(19968, 25343));
		list3.Add(new UnicodeRange(25344, 30719));
		list3.Add(new UnicodeRange(30720, 36095));
		list3.Add(new UnicodeRange(36096, 40908));
		list3.Add(new UnicodeRange(11904, 12245));
		list3.Add(new UnicodeRange(12688, 12703));
		list3.Add(new UnicodeRange(13312, 19903));
		list3.Add(new UnicodeRange(19968, 40908));
		list3.Add(new UnicodeRange(63744, 64173));
		list3.Add(new UnicodeRange(131072, 136703));
		list3.Add(new UnicodeRange(136704, 143615));
		list3.Add(new UnicodeRange(143616, 148991));
		list3.Add(new UnicodeRange(148992, 155903));
		list3.Add(new UnicodeRange(155904, 161279));
		list3.Add(new UnicodeRange(161280, 168191));
		list3.Add(new UnicodeRange(168192, 173791));
		list3.Add(new UnicodeRange(173824, 177972));
		list3.Add(new UnicodeRange(177984, 178205));
		List<UnicodeRange> source3 = list3;
		ChineseRanges = source3.ToList();
		List<string> list4 = new List<string>();
		list4.Add("Microsoft YaHei");
		list4.Add("Microsoft YaHei UI");
		list4.Add("Microsoft JhengHei");
		list4.Add("Microsoft JhengHei UI");
		list4.Add("SimSun");
		list4.Add("NSimSun");
		list4.Add("Yu Gothic");
		list4.Add("Yu Gothic UI");
		list4.Add("Maru Gothic ProN");
		list4.Add("Mincho ProN");
		list4.Add("Sans");
		list4.Add("Sans CNS");
		list4.Add("Sans GB");
		list4.Add("BiauKaiHK");
		list4.Add("BiauKaiTC");
		list4.Add("Heiti SC");
		list4.Add("Heiti TC");
		list4.Add("Kaiti SC");
		list4.Add("Kaiti TC");
		list4.Add("Libian SC");
		list4.Add("Libian TC");
		list4.Add("LiHei Pro");
		list4.Add("LingWai SC");
		list4.Add("LingWai TC");
		list4.Add("LiSong Pro");
		list4.Add("PingFang HK");
		list4.Add("PingFang SC");
		list4.Add("PingFang TC");
		list4.Add("SimSong");
		list4.Add("Songti SC");
		list4.Add("Songti TC");
		list4.Add("STFangsong");
		list4.Add("STHeiti");
		list4.Add("STHeiti");
		list4.Add("STKaiti");
		list4.Add("STSong");
		list4.Add("Xingkai SC");
		list4.Add("Xingkai TC");
		list4.Add("YuGothic");
		list4.Add("YuKyokasho");
		list4.Add("YuKyokasho Yoko");
		list4.Add("YuMincho");
		list4.Add("YuMincho +36p Kana");
		list4.Add("Yuppy SC");
		list4.Add("Yuppy TC");
		list4.Add("Hei");
		list4.Add("Kai");
		List<string> source4 = list4;
		ChineseFamilies = source4.ToList();
		List<UnicodeRange> list5 = new List<UnicodeRange>();
		list5.Add(new UnicodeRange(12353, 12438));
		list5.Add(new UnicodeRange(12448, 12543));
		list5.Add(new UnicodeRange(13312, 19893));
		list5.Add(new UnicodeRange(19968, 40907));
		list5.Add(new UnicodeRange(63744, 64106));
		list5.Add(new UnicodeRange(11904, 12245));
		list5.Add(new UnicodeRange(65375, 65439));
		list5.Add(new UnicodeRange(12288, 12351));
		list5.Add(new UnicodeRange(12784, 12799));
		list5.Add(new UnicodeRange(12832, 12867));
		list5.Add(new UnicodeRange(12928, 13183));
		list5.Add(new UnicodeRange(65281, 65374));
		List<UnicodeRange> source5 = list5;
		JapaneseRanges = source5.ToList();
		List<string> list6 = new List<string>();
		list6.Add("Microsoft YaHei");
		list6.Add("Microsoft YaHei UI");
		list6.Add("Microsoft JhengHei");
		list6.Add("Microsoft JhengHei UI");
		list6.Add("SimSun");
		list6.Add("NSimSun");
		list6.Add("MS Gothic");
		list6.Add("MS Mincho");
		list6.Add("Yu Gothic");
		list6.Add("Yu Mincho");
		list6.Add("Meiryo UI");
		list6.Add("Meiryo");
		List<string> source6 = list6;
		JapaneseFamilies = source6.ToList();
		List<UnicodeRange> list7 = new List<UnicodeRange>();
		list7.Add(new UnicodeRange(2304, 2431));
		List<UnicodeRange> source7 = list7;
		DevanagariRanges = source7.ToList();
		List<string> list8 = new List<string>();
		list8.Add("Nirmala UI");
		list8.Add("Mangal");
		list8.Add("Kokila");
		list8.Add("Latha");
		List<string> source8 = list8;
		DevanagariFamilies = source8.ToList();
		List<UnicodeRange> list9 = new List<UnicodeRange>();
		list9.Add(new UnicodeRange(1536, 1791));
		list9.Add(new UnicodeRange(1872, 1919));
		list9.Add(new UnicodeRange(2160, 2207));
		list9.Add(new UnicodeRange(2208, 2303));
		list9.Add(new UnicodeRange(64336, 65023));
		list9.Add(new UnicodeRange(65136, 65279));
		list9.Add(new UnicodeRange(69216, 69247));
		list9.Add(new UnicodeRange(126064, 126143));
		list9.Add(new UnicodeRange(126208, 126287));
		list9.Add(new UnicodeRange(126464, 126719));
		List<UnicodeRange> source9 = list9;
		ArabicRanges = source9.ToList();
		List<string> list10 = new List<string>();
		list10.Add("Amiri");
		list10.Add("Amiri Quran");
		list10.Add("Noto Kufi Arabic");
		list10.Add("Noto Naskh Arabic");
		list10.Add("Noto Naskh Arabic UI");
		list10.Add("Noto Sans Arabic");
		list10.Add("Noto Sans Arabic UI");
		list10.Add("Dubai");
		list10.Add("Microsoft Uighur");
		list10.Add("Segoe UI");
		list10.Add("Times New Roman");
		List<string> source10 = list10;
		ArabicFamilies = source10.ToList();
		List<UnicodeRange> list11 = new List<UnicodeRange>();
		list11.Add(new UnicodeRange(3840, 4095));
		List<UnicodeRange> source11 = list11;
		TibetanRanges = source11.ToList();
		List<string> list12 = new List<string>();
		list12.Add("Microsoft Himalaya");
		list12.Add("Tibetan Machine Uni");
		list12.Add("Jomolhari");
		list12.Add("Noto Sans Tibetan");
		list12.Add("Kokonor");
		List<string> source12 = list12;
		TibetanFamilies = source12.ToList();
		List<UnicodeRange> list13 = new List<UnicodeRange>();
		list13.Add(new UnicodeRange(880, 1023));
		list13.Add(new UnicodeRange(7424, 7551));
		list13.Add(new UnicodeRange(7552, 7615));
		list13.Add(new UnicodeRange(7936, 8191));
		list13.Add(new UnicodeRange(8448, 8527));
		list13.Add(new UnicodeRange(43824, 43887));
		list13.Add(new UnicodeRange(65856, 65935));
		list13.Add(new UnicodeRange(65936, 65999));
		list13.Add(new UnicodeRange(119296, 119375));
		List<UnicodeRange> source13 = list13;
		GreekRanges = source13.ToList();
		List<string> list14 = new List<string>();
		list14.Add("Arial");
		list14.Add("Helvetica");
		list14.Add("Verdana");
		list14.Add("Times New Roman");
		list14.Add("Garamond");
		list14.Add("Palatino");
		list14.Add("Palatino Linotype");
		list14.Add("Myriad Pro");
		list14.Add("Bahnschrift");
		list14.Add("Calibri");
		list14.Add("Cambria");
		list14.Add("Cambria Math");
		list14.Add("Candara");
		list14.Add("Constantia");
		list14.Add("Corbel");
		list14.Add("Courier New");
		list14.Add("Georgia");
		list14.Add("Segoe UI");
		List<string> source14 = list14;
		GreekFamilies = source14.ToList();
		List<UnicodeRange> list15 = new List<UnicodeRange>();
		list15.Add(new UnicodeRange(2944, 3071));
		List<UnicodeRange> source15 = list15;
		TamilRanges = source15.ToList();
		List<string> list16 = new List<string>();
		list16.Add("Nirmala UI");
		list16.Add("Latha");
		list16.Add("InaiMathi");
		list16.Add("Bamini");
		list16.Add("TSCu_Paranar");
		list16.Add("Noto Sans Tamil");
		list16.Add("TSCII");
		List<string> source16 = list16;
		TamilFamilies = source16.ToList();
		List<UnicodeRange> list17 = new List<UnicodeRange>();
		list17.Add(new UnicodeRange(1024, 1279));
		list17.Add(new UnicodeRange(1280, 1327));
		list17.Add(new UnicodeRange(11744, 11775));
		list17.Add(new UnicodeRange(42560, 42655));
		list17.Add(new UnicodeRange(7296, 7311));
		list17.Add(new UnicodeRange(7467, 7544));
		list17.Add(new UnicodeRange(65070, 65071));
		List<UnicodeRange> source17 = list17;
		CyrillicRanges = source17.ToList();
		List<string> list18 = new List<string>();
		list18.Add("Arial");
		list18.Add("Times New Roman");
		list18.Add("Calibri");
		list18.Add("Cambria");
		list18.Add("Tahoma");
		list18.Add("Verdana");
		list18.Add("Georgia");
		list18.Add("Palatino Linotype");
		list18.Add("Courier New");
		list18.Add("Segoe UI");
		list18.Add("Sylfaen");
		list18.Add("Liberation Sans");
		list18.Add("DejaVu Serif");
		list18.Add("DejaVu Sans");
		list18.Add("DejaVu Sans Mono");
		list18.Add("PT Serif");
		list18.Add("PT Sans");
		list18.Add("PT Mono");
		list18.Add("Noto Sans");
		list18.Add("Noto Serif");
		list18.Add("Liberation Serif");
		list18.Add("Ubuntu");
		list18.Add("Roboto");
		list18.Add("Droid Sans");
		list18.Add("Droid Serif");
		list18.Add("Source Sans Pro");
		List<string> source18 = list18;
		CyrillicFamilies = source18.ToList();
		List<UnicodeRange> list19 = new List<UnicodeRange>();
		list19.Add(new UnicodeRange(1424, 1535));
		List<UnicodeRange> source19 = list19;
		HebrewRanges = source19.ToList();
		List<string> list20 = new List<string>();
		list20.Add("Arial");
		list20.Add("Times New Roman");
		list20.Add("Calibri");
		list20.Add("Tahoma");
		list20.Add("Verdana");
		list20.Add("Noto Sans Hebrew");
		list20.Add("Noto Serif Hebrew");
		list20.Add("David");
		list20.Add("David CLM");
		list20.Add("David CLM BoldItalic");
		list20.Add("David CLM MediumItalic");
		list20.Add("David Libre");
		list20.Add("Miriam");
		list20.Add("Miriam CLM");
		list20.Add("Miriam Libre");
		list20.Add("Miriam Mono CLM");
		list20.Add("Miriam Mono CLM BoldOblique");
		list20.Add("Narkisim");
		list20.Add("Frank Ruhl");
		list20.Add("Frank Ruehl CLM");
		list20.Add("Frank Ruehl CLM BoldOblique");
		list20.Add("Frank Ruehl CLM MediumOblique");
		list20.Add("Frank Ruhl Hofshi");
		list20.Add("Guttman Haim");
		list20.Add("Adobe Hebrew");
		list20.Add("Taamey Frank CLM");
		list20.Add("Corsiva Hebrew");
		list20.Add("Arial Hebrew");
		list20.Add("SBL Hebrew");
		list20.Add("Cardo");
		list20.Add("Ezra SIL");
		List<string> source20 = list20;
		HebrewFamilies = source20.ToList();
	}

	/// <summary>
	/// Returns the script with the highest count, skipping "other". The comparison is strict, so on
	/// a tie the key the dictionary yields first is kept. For empty text, or text whose only count
	/// is "other", the start value ("", 0) is never replaced and "" is returned.
	/// </summary>
	public static string GetDominantScript(string text)
	{
		Dictionary<string, int> dictionary = CountScripts(text);
		KeyValuePair<string, int> keyValuePair = new KeyValuePair<string, int>("", 0);
		foreach (string key in dictionary.Keys)
		{
			int num2 = dictionary[key];
			if (keyValuePair.Value < num2 && !("other" == key))
			{
				keyValuePair = new KeyValuePair<string, int>(key, num2);
			}
		}
		return keyValuePair.Key;
	}

	/// <summary>
	/// Same as GetDominantScript but also skips "latin". For "Hello мир" the counts are latin 6
	/// (the space is in 0..127) and cyrillic 3, so this returns "cyrillic" where GetDominantScript
	/// would return "latin".
	/// </summary>
	public static string GetDominantNonLatinScript(string text)
	{
		Dictionary<string, int> dictionary = CountScripts(text);
		KeyValuePair<string, int> keyValuePair = new KeyValuePair<string, int>("", 0);
		foreach (string key in dictionary.Keys)
		{
			int num2 = dictionary[key];
			if (keyValuePair.Value < num2 && !("other" == key) && !("latin" == key))
			{
				keyValuePair = new KeyValuePair<string, int>(key, num2);
			}
		}
		return keyValuePair.Key;
	}

	/// <summary>
	/// The script tests run in a fixed order and the first match wins, so an ideograph in a range
	/// shared by Chinese and Japanese always gets the Chinese list. Latin is never tested here, so
	/// a Latin character also in a Greek range takes the Greek list, and plain Latin text falls
	/// through to the null case.
	/// </summary>
	public static IGTextFontFamily? ResolveCharFamily(char character, string preferredName, IList<IGTextFontFamily> families)
	{
		List<IGTextFontFamily> value = null;
		if (IsChinese(character))
		{
			value = FilterFamiliesByNames(ChineseFamilies, families);
		}
		else if (IsJapanese(character))
		{
			value = FilterFamiliesByNames(JapaneseFamilies, families);
		}
		else if (IsDevanagari(character))
		{
			value = FilterFamiliesByNames(DevanagariFamilies, families);
		}
		else if (IsArabic(character))
		{
			value = FilterFamiliesByNames(ArabicFamilies, families);
		}
		else if (IsTibetan(character))
		{
			value = FilterFamiliesByNames(TibetanFamilies, families);
		}
		else if (IsGreek(character))
		{
			value = FilterFamiliesByNames(GreekFamilies, families);
		}
		else if (IsTamil(character))
		{
			value = FilterFamiliesByNames(TamilFamilies, families);
		}
		else if (IsCyrillic(character))
		{
			value = FilterFamiliesByNames(CyrillicFamilies, families);
		}
		else if (IsHebrew(character))
		{
			value = FilterFamiliesByNames(HebrewFamilies, families);
		}
		// value is null only when no script matched. The preferred name is then looked up across
		// all families, and the defaults are used only if it is absent.
		if (value == null)
		{
			IGTextFontFamily? item = FindFamilyByName(preferredName, families);
			if (item != null)
			{
				return item;
			}
			List<IGTextFontFamily> list = FilterFamiliesByNames(DefaultFamilies, families);
			if (list.Count == 0)
			{
				return null;
			}
			return list[0];
		}
		// A script matched but none of its names is in the caller's list. This branch skips the
		// preferred name and goes straight to the first available default, or null when no default
		// is present either.
		if (value.Count == 0)
		{
			List<IGTextFontFamily> list2 = FilterFamiliesByNames(DefaultFamilies, families);
			if (list2.Count == 0)
			{
				return null;
			}
			return list2[0];
		}
		// The preferred name wins only if it is among the script's own families; otherwise the
		// first one in the script list's order is used.
		IGTextFontFamily? item2 = FindFamilyByName(preferredName, value);
		if (item2 != null)
		{
			return item2;
		}
		return value[0];
	}

	/// <summary>
	/// Walks the text one char at a time and starts a new run whenever the resolved family differs,
	/// as tested by !=, from the last run's family. FontName collects the characters of the run,
	/// not a name. For "ab中" with Arial and Microsoft YaHei present and "Arial" preferred, 'a' and
	/// 'b' resolve through the null case to Arial and merge into "ab", while '中' (20013) is Chinese
	/// and gets YaHei, giving two runs. Empty text gives an empty list, and consecutive chars that
	/// resolve to null merge into one run.
	/// </summary>
	public static List<TextFontSelection> SplitIntoFontRuns(string text, string preferredName, IList<IGTextFontFamily> families)
	{
		List<TextFontSelection> list = new List<TextFontSelection>();
		string text2 = text;
		foreach (char c in text2)
		{
			IGTextFontFamily? family = ResolveCharFamily(c, preferredName, families);
			// The Count check must come first so the empty list is never indexed.
			if (list.Count == 0 || (list[list.Count - 1].FontFamily != family))
			{
				list.Add(new TextFontSelection
				{
					FontFamily = family,
					FontName = (c.ToString() ?? "")
				});
				continue;
			}
			// The last element is read out, extended, and written back. The change is kept even
			// when TextFontSelection is a value type, where editing the copy alone would be lost.
			TextFontSelection value = list[list.Count - 1];
			value.FontName += c.ToString();
			list[list.Count - 1] = value;
		}
		return list;
	}

	/// <summary>
	/// Resolves one family for the whole string from its dominant non-Latin script, using the same
	/// fallback chain as ResolveCharFamily. Text with no non-Latin script yields "", which reaches
	/// the default case.
	/// </summary>
	public static IGTextFontFamily? ResolveScriptFamily(string text, string preferredName, IList<IGTextFontFamily> families)
	{
		List<IGTextFontFamily> value;
		// Any value not listed, including "" from text that is only Latin or "other", leaves value
		// null and so takes the preferred-name path below.
		switch (GetDominantNonLatinScript(text))
		{
		case "chinese":
			value = FilterFamiliesByNames(ChineseFamilies, families);
			break;
		case "japanese":
			value = FilterFamiliesByNames(JapaneseFamilies, families);
			break;
		case "devanagari":
			value = FilterFamiliesByNames(DevanagariFamilies, families);
			break;
		case "arabic":
			value = FilterFamiliesByNames(ArabicFamilies, families);
			break;
		case "tibetan":
			value = FilterFamiliesByNames(TibetanFamilies, families);
			break;
		case "greek":
			value = FilterFamiliesByNames(GreekFamilies, families);
			break;
		case "tamil":
			value = FilterFamiliesByNames(TamilFamilies, families);
			break;
		case "cyrillic":
			value = FilterFamiliesByNames(CyrillicFamilies, families);
			break;
		case "hebrew":
			value = FilterFamiliesByNames(HebrewFamilies, families);
			break;
		default:
			value = null;
			break;
		}
		// Without a script list, the preferred name is looked up across all families first, then
		// the first available default, else null.
		if (value == null)
		{
			IGTextFontFamily? item = FindFamilyByName(preferredName, families);
			if (item != null)
			{
				return item;
			}
			List<IGTextFontFamily> list = FilterFamiliesByNames(DefaultFamilies, families);
			if (list.Count == 0)
			{
				return null;
			}
			return list[0];
		}
		// The script's names all missed, so the first default is used without consulting the
		// preferred name, or null if no default is present either.
		if (value.Count == 0)
		{
			List<IGTextFontFamily> list2 = FilterFamiliesByNames(DefaultFamilies, families);
			if (list2.Count == 0)
			{
				return null;
			}
			return list2[0];
		}
		IGTextFontFamily? item2 = FindFamilyByName(preferredName, value);
		if (item2 != null)
		{
			return item2;
		}
		return value[0];
	}

	/// <summary>
	/// The result follows the order of names, not of families, which is what makes the name lists
	/// act as priorities. Names are compared exactly and case-sensitively. A name listed twice, or
	/// several families sharing one name, produce repeated entries. Empty names or families give an
	/// empty list, never null.
	/// </summary>
	public static List<IGTextFontFamily> FilterFamiliesByNames(List<string> names, IList<IGTextFontFamily> families)
	{
		List<IGTextFontFamily> list = new List<IGTextFontFamily>();
		foreach (string item in names)
		{
			string name = item;
			foreach (IGTextFontFamily family in families)
			{
				if (name == family.Name)
				{
					list.Add(family);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the first family whose Name equals name exactly, comparing case-sensitively, or null
	/// if none does.
	/// </summary>
	public static IGTextFontFamily? FindFamilyByName(string name, IList<IGTextFontFamily> families)
	{
		foreach (IGTextFontFamily item in families)
		{
			if (!(name == item.Name))
			{
				continue;
			}
			return item;
		}
		return null;
	}

	/// <summary>
	/// Returns a count per script key, holding only the keys that occurred. Each test runs
	/// independently, so one char in overlapping ranges adds to several scripts and the counts can
	/// total more than the text length. Chars are UTF-16 code units, so a surrogate unit is tested
	/// on its own; it falls in none of the ranges and counts as "other".
	/// </summary>
	public static Dictionary<string, int> CountScripts(string text)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		string text2 = text;
		foreach (char c in text2)
		{
			// flag records whether any script matched, so that "other" is added only when none
			// did.
			bool flag = false;
			if (IsLatin(c))
			{
				Increment(dictionary, "latin");
				flag = true;
			}
			if (IsChinese(c))
			{
				Increment(dictionary, "chinese");
				flag = true;
			}
			if (IsJapanese(c))
			{
				Increment(dictionary, "japanese");
				flag = true;
			}
			if (IsDevanagari(c))
			{
				Increment(dictionary, "devanagari");
				flag = true;
			}
			if (IsArabic(c))
			{
				Increment(dictionary, "arabic");
				flag = true;
			}
			if (IsTibetan(c))
			{
				Increment(dictionary, "tibetan");
				flag = true;
			}
			if (IsGreek(c))
			{
				Increment(dictionary, "greek");
				flag = true;
			}
			if (IsTamil(c))
			{
				Increment(dictionary, "tamil");
				flag = true;
			}
			if (IsCyrillic(c))
			{
				Increment(dictionary, "cyrillic");
				flag = true;
			}
			if (IsHebrew(c))
			{
				Increment(dictionary, "hebrew");
				flag = true;
			}
			if (!flag)
			{
				Increment(dictionary, "other");
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Each Is* check is a linear scan of one table. It is true when ch lies between range.kmo()
	/// and range.kmq(), including both ends. For example 'A' (65) matches the Latin entry 0..127.
	/// </summary>
	private static bool IsLatin(char ch)
	{
		return LatinRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	private static bool IsChinese(char ch)
	{
		return ChineseRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	private static bool IsJapanese(char ch)
	{
		return JapaneseRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	private static bool IsDevanagari(char ch)
	{
		return DevanagariRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	private static bool IsArabic(char ch)
	{
		return ArabicRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	private static bool IsTibetan(char ch)
	{
		return TibetanRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	private static bool IsGreek(char ch)
	{
		return GreekRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	private static bool IsTamil(char ch)
	{
		return TamilRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	private static bool IsCyrillic(char ch)
	{
		return CyrillicRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	private static bool IsHebrew(char ch)
	{
		return HebrewRanges.Any((UnicodeRange range) => ch >= range.kmo() && ch <= range.kmq());
	}

	/// <summary>
	/// Creates the key with 1 on its first occurrence and adds 1 after that.
	/// </summary>
	private static void Increment(Dictionary<string, int> counts, string key)
	{
		if (counts.ContainsKey(key))
		{
			int num = counts[key];
			counts[key] = num + 1;
		}
		else
		{
			counts[key] = 1;
		}
	}
}
