/*
 * Dock window that hosts a new VideoSceneSettingsUC; UC casts Content back, so it throws if
 * Content is replaced by a control of another type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes
{
    public class VideoSceneSettingsDockWindow : ParentDockWindow
    {
        public VideoSceneSettingsDockWindow()
        {
            Content = new VideoSceneSettingsUC();
        }

        public VideoSceneSettingsUC UC
        {
            get { return (VideoSceneSettingsUC)this.Content; }
        }
    }
}
