/*
 * A dock window whose content is a single CBConfigurationUC.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LSS.GUI;
namespace LSS.GUI.VideoScenes;

public class CBConfigurationDockWindow : ParentDockWindow
{
    public CBConfigurationDockWindow()
    {
        this.Content = new CBConfigurationUC();

    }

    /// <summary>
    /// The cast throws if Content is replaced by another control type.
    /// </summary>
    public CBConfigurationUC UC => (CBConfigurationUC)Content;
}
