/*
 * Dock window whose content is a new VideoSceneLayersUC, which the UC property exposes.
 */
namespace LSS.GUI.VideoScenes
{
    public class VideoSceneLayersDockWindow : ParentDockWindow
    {
        public VideoSceneLayersDockWindow()
        {
            Content = new VideoSceneLayersUC();
        }

        public VideoSceneLayersUC UC
        {
            get => (VideoSceneLayersUC)Content!;
        }
    }
}
