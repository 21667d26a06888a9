
/*
 * Puts a VideoPreviewUC into a dockable window and calls its Deinit when the dock window raises
 * its remove event.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia;
using NP.Ava.UniDock;

namespace LSS.GUI.MainWindow
{
  public class VideoPreviewDockWindow : ParentDockWindow
  {
    public VideoPreviewDockWindow()
    {
      Content = new VideoPreviewUC();
      RemoveEvent += VideoPreviewDockWindow_RemoveEvent;
    }

    public VideoPreviewUC VideoPreviewUC => (VideoPreviewUC)Content;    

    private void VideoPreviewDockWindow_RemoveEvent(IRemovable obj)
    {
      (Content as VideoPreviewUC).Deinit();
    }
  }
}
