namespace CommonResources;

/// <summary>
/// The program's resource strings are hidden in the first commit. Each member returns a placeholder
/// made from its own name, so that what is saved under it still reads back.
/// </summary>
public static class Strings
{
    public static string StripTypeLanguagePackage_0 => nameof(StripTypeLanguagePackage_0);
    public static string StripTypeLanguagePackage_1 => nameof(StripTypeLanguagePackage_1);
    public static string StripTypeLanguagePackage_2 => nameof(StripTypeLanguagePackage_2);
    public static string StripTypeLanguagePackage_3 => nameof(StripTypeLanguagePackage_3);
    public static string StripTypeLanguagePackage_4 => nameof(StripTypeLanguagePackage_4);
    public static string StripTypeLanguagePackage_5 => nameof(StripTypeLanguagePackage_5);
    public static string StripTypeLanguagePackage_6 => nameof(StripTypeLanguagePackage_6);
    public static string StripTypeLanguagePackage_7 => nameof(StripTypeLanguagePackage_7);
    public static string StripTypeLanguagePackage_8 => nameof(StripTypeLanguagePackage_8);
    public static string StripTypeLanguagePackage_9 => nameof(StripTypeLanguagePackage_9);
    public static string StripTypeLanguagePackage_10 => nameof(StripTypeLanguagePackage_10);
    public static string StripTypeLanguagePackage_11 => nameof(StripTypeLanguagePackage_11);
    public static string StripTypeLanguagePackage_12 => nameof(StripTypeLanguagePackage_12);
    public static string StripTypeLanguagePackage_13 => nameof(StripTypeLanguagePackage_13);
    public static string StripTypeLanguagePackage_14 => nameof(StripTypeLanguagePackage_14);
    public static string StripTypeLanguagePackage_15 => nameof(StripTypeLanguagePackage_15);
    public static string StripTypeLanguagePackage_16 => nameof(StripTypeLanguagePackage_16);
    public static string StripTypeLanguagePackage_17 => nameof(StripTypeLanguagePackage_17);
    public static string StripTypeLanguagePackage_18 => nameof(StripTypeLanguagePackage_18);
    public static string StripTypeLanguagePackage_19 => nameof(StripTypeLanguagePackage_19);
    public static string StripTypeLanguagePackage_20 => nameof(StripTypeLanguagePackage_20);
    public static string StripTypeLanguagePackage_21 => nameof(StripTypeLanguagePackage_21);
    public static string StripTypeLanguagePackage_22 => nameof(StripTypeLanguagePackage_22);
    public static string StripTypeLanguagePackage_23 => nameof(StripTypeLanguagePackage_23);
    public static string StripTypeLanguagePackage_24 => nameof(StripTypeLanguagePackage_24);
    public static string StripTypeLanguagePackage_25 => nameof(StripTypeLanguagePackage_25);
    public static string StripTypeLanguagePackage_26 => nameof(StripTypeLanguagePackage_26);
    public static string StripTypeLanguagePackage_27 => nameof(StripTypeLanguagePackage_27);
    public static string StripTypeLanguagePackage_28 => nameof(StripTypeLanguagePackage_28);
    public static string StripTypeLanguagePackage_29 => nameof(StripTypeLanguagePackage_29);
    public static string StripTypeLanguagePackage_30 => nameof(StripTypeLanguagePackage_30);
    public static string StripTypeLanguagePackage_31 => nameof(StripTypeLanguagePackage_31);
    public static string StripTypeLanguagePackage_32 => nameof(StripTypeLanguagePackage_32);
    public static string StripTypeLanguagePackage_33 => nameof(StripTypeLanguagePackage_33);
    public static string StripTypeLanguagePackage_34 => nameof(StripTypeLanguagePackage_34);
    public static string StripTypeLanguagePackage_35 => nameof(StripTypeLanguagePackage_35);
    public static string VDISDataSizeExceptionText => nameof(VDISDataSizeExceptionText);
    public static string VDISExceptionText => nameof(VDISExceptionText);
    public static string VDISIdentifierExceptionText => nameof(VDISIdentifierExceptionText);
    public static string VSTRDataSizeExceptionText => nameof(VSTRDataSizeExceptionText);
    public static string VSTRIdentifierExceptionText => nameof(VSTRIdentifierExceptionText);
}
