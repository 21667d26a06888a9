/*
 * Dock window that starts with a new VideoAdjustmentsUC as content, exposed through UC.
 */
using NP.Ava.UniDock;

namespace LSS.GUI.VideoScenes
{
  public class VideoAdjustmentsDockWindow : ParentDockWindow
  {
    public VideoAdjustmentsDockWindow()
    {
      Content = new VideoAdjustmentsUC();
    }

    public VideoAdjustmentsUC UC => (VideoAdjustmentsUC) Content;
  }

}
