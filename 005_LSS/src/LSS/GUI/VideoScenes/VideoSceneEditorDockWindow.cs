/*
 * Dock window whose content is a new VideoSceneEditorUC, which the UC property exposes.
 */
namespace LSS.GUI.VideoScenes
{
    public class VideoSceneEditorDockWindow : ParentDockWindow
    {
        public VideoSceneEditorDockWindow()
        {
            Content = new VideoSceneEditorUC();
        }

        public VideoSceneEditorUC UC
        {
            get => (VideoSceneEditorUC)Content!;
        }
    }
}
