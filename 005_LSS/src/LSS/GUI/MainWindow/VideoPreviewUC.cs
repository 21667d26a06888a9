/*
 * Draws the latest render request as bitmaps on a scrollable Skia canvas. The constructor
 * registers a presenter with the rendering context's view windows. That presenter passes requests
 * in through SetRequestForRender and triggers Redraw.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia;
using SkiaSharp;

using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

using NP.Ava.UniDock;



namespace LSS.GUI.MainWindow
{
  public class VideoPreviewUC : ScrollingChildSkiaWidget
  {
    /// <summary>
    /// Stays null until the first request arrives, so OnRender draws nothing before then.
    /// </summary>
    VideoPreviewPresenter.RequestForRender? requestForRender;

    public VideoPreviewUC()
    {
      var rc = ApplicationHost.GetInstance().RenderingMachine.Context;

      rc.GetViewWindows().Add(new VideoPreviewPresenter(this));
    }    

    public MainWindow MainWindow => (MainWindow)ParentWindow;

    public override bool IsHelpVisible => true;

    public void SetRequestForRender(VideoPreviewPresenter.RequestForRender requestForRender)
    {
      this.requestForRender = requestForRender;
    }

    public override void OnHelp()
    {
      string helpPath = "docs/mainwindow/videopreview/index.html";

      GUIUtils.OpenUrl(helpPath, (Window)ParentWindow);
    }

    protected override void OnInit()
    {
      base.OnInit();
    }

    protected override void OnDeinit()
    {
      base.OnDeinit();
    }

    public override void OnRender(SKCanvas canvas)
    {
      if (!requestForRender.HasValue)
        return;

      // Saves the canvas matrix so the scale and translation used for drawing can be undone by
      // SetMatrix afterwards.
      SKMatrix old = canvas.TotalMatrix;
      // Scale is applied before translate, so the translation offsets are multiplied by the scale
      // factors.
      canvas.Scale((float)transformScaleX, (float)transformScaleY);
      canvas.Translate((float)transformTranslateX, (float)transformTranslateY);

      var previews = requestForRender.Value.previews;

      using (SKPaint paint = new SKPaint())
      {
        paint.Color = SKColors.White;
        paint.Style = SKPaintStyle.Fill;

        foreach (var preview in previews)
        {
          var frame = preview.PreviewFrame;
          var skBitmap = preview.SkBitmap;

          var r = frame.Rect;

          // Stretches each bitmap to fill its preview frame rectangle in the transformed
          // coordinates.
          canvas.DrawBitmap(skBitmap, new SKRect((float)r.Left, (float)r.Top, (float)r.Right, (float)r.Bottom), paint);
        }
      }

      canvas.SetMatrix(old);
    }
  }
}
