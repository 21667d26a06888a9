/*
 * Acts as a frame output that copies the clip's playback items into a render request for the
 * preview control on each presented frame. It then asks the control to redraw, but only while a
 * main window is open and redrawing regularly. The request is stored even when no redraw follows.
 */
using System.Collections.Generic;

using FenbeRa.SystemUtils;

using Avalonia;

using SkiaSharp;

namespace LSS.GUI.MainWindow
{
  public class VideoPreviewPresenter : IFrameOutput
  {
    VideoPreviewUC previewUC;

    internal VideoPreviewPresenter(VideoPreviewUC previewUC)
    {
      this.previewUC = previewUC;
    }

    public bool IsActive => true;

    public void Present(RenderContext frame, LayerTransitionRenderer renderer, ClipState rc, long ctMs)
    {
      MainWindow mw = null;

      using (LockManager.Instance.ReadLock())
      {
        previewUC.SetRequestForRender(new RequestForRender(rc.sourceMedia.GetPlaybackItems()));

        if ((mw = ApplicationHost.GetInstance().Context.MainOpenedWindow) == null)
          return;

        if (!mw.IsRegularRedrawing)
          return;

        previewUC.Redraw();
      }
    }

    public void SendBlackFrame()
    {      
    }

    public void Close()
    {      
    }

    public struct RequestForRender
    {
      public List<ThumbnailPair> previews;

      public RequestForRender()
      {
        previews = new List<ThumbnailPair>();
      }

      public RequestForRender(List<ThumbnailPair> previews)
      {
        // Copies the items into a new list, so later changes to the caller's list leave the stored
        // request unchanged.
        this.previews = new List<ThumbnailPair>();

        foreach (var p in previews)        
          this.previews.Add(p);        
      }
    }
  }
}
