/// <summary>
/// Holds a font name and an optional font family; the parameterless constructor gives an empty name
/// and a null family.
/// </summary>
public struct TextFontSelection
{
    public string FontName;
    public LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers.IGTextFontFamily? FontFamily;

    public TextFontSelection() { FontName = ""; FontFamily = null; }
    public TextFontSelection(string aName, LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers.IGTextFontFamily? aFFId) { FontName = ""; FontFamily = null; FontName = aName; FontFamily = aFFId; }
}
