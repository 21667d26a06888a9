using Avalonia.Controls;

namespace LSS.GUI
{
    /// <summary>
    /// A selector of the colour area's component, shown by its content's name; the global styles
    /// (OldDesignGlobalStyles.axaml) give its horizontal template.
    /// </summary>
    public class ColorAreaComponentSelectorControl : ContentControl
    {
    }
}
