/*
 * Holds a text string and an optional font family, defaulting to empty text and no font.
 */
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;

public struct TextStyle
{
    public string Text = "";
    public IGTextFontFamily? FontFamily = null;

    public TextStyle()
    {
    }

    public TextStyle(string text, IGTextFontFamily? fontFamily)
    {
        Text = text;
        FontFamily = fontFamily;
    }
}
