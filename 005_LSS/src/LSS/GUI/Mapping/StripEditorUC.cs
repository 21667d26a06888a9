/*
 * Implements a Skia-drawn scrolling canvas for editing strips. Pointer and key input is taken
 * under the global write lock and handed to the editor context's current tool, together with the
 * pointer position and Shift and Control-or-Meta flags. A left-button press sets a pressed flag
 * that routes later moves to MouseMove instead of MousePreviewMove and lets the release reach
 * MouseUp. The last pointer position is stored so key handlers can pass it to the tool. Rendering
 * runs under the read lock and draws, in order, the background image, tool background, grids,
 * strips and tool foreground.
 */
using Avalonia;
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Skia;
using SkiaSharp;
using System.Reflection.Emit;
using Avalonia.Markup.Xaml;
using LSS.GUI.StripEditor;


using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;

using System.Linq;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using FenbeRa;

namespace LSS.GUI.Mapping
{
  public class StripEditorUC : ScrollingChildSkiaWidget
  {
    #region Event Handling

    /// <summary>
    /// Last pointer position in widget coordinates; it is updated by every pointer handler and
    /// given to the tool on key events, so keys act at the last pointer location.
    /// </summary>
    float mouseX, mouseY;

    /// <summary>
    /// Holds the current tool, the strip colors and the projection window used for drawing; it is
    /// created with this widget as its owner.
    /// </summary>
    StripEditor.EditorContext editorContext;

    /// <summary>
    /// Private copy of the view's preview image, rebuilt only when the background path string
    /// changes.
    /// </summary>
    SKBitmap backgroundBitmap;
    string backgroundPath;

    #endregion // Event Handling

    /// <summary>
    /// The editor starts with the tool of inserting points, the strip editor tab's tool.
    /// </summary>
    public StripEditorUC()
    {
        editorContext = new StripEditor.EditorContext(this);
        editorContext.SetTool(typeof(SETAdd));
    }

    public override bool IsHelpVisible => true;

    public StripEditor.EditorContext EditorContext => this.editorContext;

    public override void OnHelp()
    {
      var url = "docs/mapping/drawing/index.html";

      GUIUtils.OpenUrl(url, this.ParentWindow);
    }

    #region handling pointer based events in the UC

    /// <summary>
    /// True from a left-button press until its release; it chooses between MouseMove and
    /// MousePreviewMove and gates MouseUp.
    /// </summary>
    bool isMousePressed = false;

    /// <summary>
    /// Unlike a single press, a double press is forwarded without checking which button was used or
    /// setting the pressed flag.
    /// </summary>
    protected override void OnScrollGLWidgetPointerDoublePressed(PointerPressedEventArgs e)
    {
      base.Focus();

      var relPoint = this.GetMousePosition(e);

      bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
      // Meta counts as Control, so the Command key on macOS gives the same tool behaviour as
      // Control elsewhere.
      bool isControlPressed = ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta || (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control);

      using (LockManager.Instance.WriteLock())
      {
        this.mouseX = (float)relPoint.X;
        this.mouseY = (float)(relPoint.Y);

        editorContext.Tool.MouseDoubleClick((float)relPoint.X, (float)relPoint.Y, isControlPressed, isShiftPressed);
      }
    }

    protected override void OnScrollGLWidgetPointerPressed(PointerPressedEventArgs e)
    {
      base.Focus();

      var relPoint = this.GetMousePosition(e);

      bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
      bool isControlPressed = ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta || (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control);

      // A press that is not left-button leaves the flag false and returns before the tool is
      // called, so only left-button drags reach MouseDown.
      this.isMousePressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;

      if (!this.isMousePressed)
        return;
      
      using (var writeLock = LockManager.Instance.WriteLock())
      {
        this.mouseX = (float)relPoint.X;
        this.mouseY = (float)(relPoint.Y);

        editorContext.Tool.MouseDown((float)relPoint.X, (float)relPoint.Y, isControlPressed, isShiftPressed);
      }

    }

    protected override void OnScrollGLWidgetPointerMoved(PointerEventArgs e)
    {
      using (LockManager.Instance.WriteLock())
      {
        // set cursor for this canvas each time the mouse is moved
        if (this.Cursor != editorContext.Tool.Cursor)
          this.Cursor = editorContext.Tool.Cursor; 

        if (isMousePressed)
        {
          Avalonia.Point relPoint = GetMousePosition(e);

          bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
          bool isControlPressed = ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta || (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control);

          this.mouseX = (float)relPoint.X;
          this.mouseY = (float)relPoint.Y;

          // MousePos is kept current in both branches, so tools see the pointer while hovering as
          // well as while dragging.
          editorContext.MousePos = new System.Drawing.PointF(this.mouseX, mouseY);

          editorContext.Tool.MouseMove((float)relPoint.X, (float)relPoint.Y, isControlPressed, isShiftPressed);
        }
        else
        {
          var relPoint = this.GetMousePosition(e);

          bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
          bool isControlPressed = ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta || (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control);

          this.mouseX = (float)relPoint.X;
          this.mouseY = (float)relPoint.Y;

          editorContext.MousePos = new System.Drawing.PointF(this.mouseX, mouseY);

          this.editorContext.Tool.MousePreviewMove((float)relPoint.X, (float)relPoint.Y, isControlPressed, isShiftPressed);
        }

      } // using (LockManager.Instance.WriteLock())
    }
    protected override void OnScrollGLWidgetPointerReleased(PointerReleasedEventArgs e)
    {
      var relPoint = this.GetMousePosition(e);

      bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
      bool isControlPressed = ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta || (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control);

      // A release without a recorded left press is ignored, for example a press that began outside
      // this widget.
      if (!this.isMousePressed)
        return;

      this.isMousePressed = false;

      using (LockManager.Instance.WriteLock())
      {
        this.mouseX = (float)relPoint.X;
        this.mouseY = (float)relPoint.Y;

        editorContext.Tool.MouseUp((float)relPoint.X, (float)relPoint.Y, isControlPressed, isShiftPressed);

        // Only an exact SETPaste type matches, not a subclass; StopPasting runs after MouseUp so
        // the paste tool sees the release first.
        if (editorContext.Tool.GetType() == typeof(SETPaste))
          editorContext.StopPasting();
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);


      // Keys already consumed by the base handler are not passed to the tool.
      if (e.Handled)
        return;
      
      using (LockManager.Instance.WriteLock())
      {
        // Keys reach the tool only while some strip is selected; returning inside the using block
        // still releases the lock.
        if (!AppContext.IsSomeStripSelected)
          return;

        bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
        bool isControlPressed = ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta || (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control);

        this.editorContext.Tool.KeyDown(e, this.mouseX, this.mouseY, isControlPressed, isShiftPressed);
      }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);

      using (LockManager.Instance.WriteLock())
      {
        if (!AppContext.IsSomeStripSelected)
          return;
        
        bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
        bool isControlPressed = ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta || (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control);

        this.editorContext.Tool.KeyRelease(e, this.mouseX, this.mouseY, isControlPressed, isShiftPressed);
      }

    }

    protected override void OnPointerEntered(PointerEventArgs e)
    {
      this.Cursor = this.editorContext.Tool.Cursor;
      base.OnPointerEntered(e);
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
      // Outside the canvas the cursor returns to the default, and OnPointerEntered restores the
      // tool's cursor.
      this.Cursor = Cursor.Default;
      base.OnPointerExited(e);
    }

    #endregion // handling pointer and keyboard events in the UC

    #region Rendering

    /// <summary>
    ///  Method to draw the actual segments in view
    /// </summary>
    public override void OnRender(SKCanvas canvas)
    {
      // The read lock is held for the whole frame, so the write-locked input handlers cannot
      // change the model partway through drawing.
      using (LockManager.Instance.ReadLock())
      {
        var window = editorContext.GetEditorWindow();

        var grids = ApplicationHost.GetInstance().Context.WEGrids;
        var context = ApplicationHost.GetInstance().Context;

        var viewConfig = ApplicationHost.GetInstance().Context.WEViews;

        // When the path changes and PreviewImage is null, the background bitmap is dropped and no
        // image is drawn.
        if (viewConfig.BackgroundPath != this.backgroundPath)
        {
          this.backgroundPath = viewConfig.BackgroundPath;

          if (viewConfig.PreviewImage != null)
          {
            this.backgroundBitmap = new SKBitmap(viewConfig.PreviewImage.Info);
            viewConfig.PreviewImage.CopyTo(this.backgroundBitmap);
          }
          else
            this.backgroundBitmap = null;
        }

        // Bounds and scale are refreshed before any point is projected through the window.
        this.editorContext.UpdateBoundsAndScale(this);

        if (this.backgroundBitmap != null)
        {
          using (SKPaint paint = new SKPaint())
          {
            paint.IsAntialias = true;
            paint.FilterQuality = SKFilterQuality.Medium;
            // Intensity is a percentage turned into alpha; for example 50 gives 127.5, cast to
            // 127.
            paint.Color = SKColors.White.WithAlpha((byte)(viewConfig.BackgroundIntensityInt * 255.0f / 100.0f));

            // The image is fitted into the unit square while keeping its aspect ratio. A wide
            // image spans x from 0 to 1 and is inset vertically by (W-H)/(2W); for 400x200 the
            // inset is 200/800 = 0.25, so y runs from 0.25 to 0.75. A square image fills the whole
            // square.
            if (backgroundBitmap.Width >= backgroundBitmap.Height)
            {
              SKPoint canvasLeftTop = window.Proj(new SKPoint(0, (backgroundBitmap.Width - backgroundBitmap.Height) / (2.0f * backgroundBitmap.Width)));
              SKPoint canvasRightBottom = window.Proj(new SKPoint(1, 1.0f - (backgroundBitmap.Width - backgroundBitmap.Height) / (2.0f * backgroundBitmap.Width)));

              canvas.DrawBitmap(backgroundBitmap, SKRect.Create(canvasLeftTop.X, canvasLeftTop.Y, canvasRightBottom.X - canvasLeftTop.X, canvasRightBottom.Y - canvasLeftTop.Y), paint);
            }
            else
            {
              // A tall image is handled the same way with the axes swapped; for 200x400, x runs
              // from 0.25 to 0.75 and y from 0 to 1.
              SKPoint canvasLeftTop = window.Proj( new SKPoint((backgroundBitmap.Height - backgroundBitmap.Width)/(2.0f*backgroundBitmap.Height), 0));
              SKPoint canvasRightBottom = window.Proj(new SKPoint(1.0f - (backgroundBitmap.Height - backgroundBitmap.Width) / (2.0f * backgroundBitmap.Height), 1));

              canvas.DrawBitmap(backgroundBitmap, SKRect.Create(canvasLeftTop.X, canvasLeftTop.Y, canvasRightBottom.X - canvasLeftTop.X, canvasRightBottom.Y - canvasLeftTop.Y), paint);
            }
          }
        }
                        
        editorContext.Tool.DrawBackground(canvas);

        Type toolType = this.editorContext.Tool.GetType();

        // add and resize grid are the only two env where the user is allowed to manipulate a
        // grid or a new grid
        if ((toolType == typeof(SETAddCartesianGrid)) || (toolType == typeof(SETAddPolarGrid)) ||
          (toolType == typeof(SETAddCustomGrid)) || (toolType == typeof(SETAddPolarGrid)) ||
          (toolType == typeof(SETResizeGrid)))
        {
          // In grid-editing tools the default grid is drawn first and DefaultGrid2 entries are
          // skipped in the loop so it is not drawn twice. Every grid is shown whether or not it is
          // active, with selection highlighting.
          DrawGrid(grids.DefaultGrid, canvas, context.IsGridSelected2(grids.DefaultGrid));

          foreach (AnnotationElement grid in grids.Grids)
          {
            if (grid is DefaultGrid2)
              continue;

            DrawGrid(grid, canvas, context.IsGridSelected2(grid));
          }
        }
        else
        {
          // In other tools grids appear only when grids are enabled, and only active ones are
          // drawn, never highlighted.
          if (grids.GridsEnabled)
          {
            foreach (AnnotationElement grid in grids.Grids)
            {
              if (grid.IsActive)
                DrawGrid(grid, canvas, false);
            }
          }
        }

        {
          List<int> selectedStrips = new List<int>();

          foreach (BezierPointRef segAddr in context.SelSegAddresses)
          {
            if (!selectedStrips.Contains(segAddr.StripIndex))
              selectedStrips.Add(segAddr.StripIndex);
          }

          // Strips are drawn after the grids and before the tool foreground, so tool overlays sit
          // on top of them.
          DrawStrips(canvas);

          editorContext.Tool.DrawForeground(canvas);

        }

      } // using (LockManager.Instance.ReadLock())
    }

    /// <summary>
    /// Each strip is drawn by the current tool with two colors. The base color depends on whether
    /// the strip is digital and whether it is in the selected strips. The selected-segment color
    /// depends only on digital versus analog.
    /// </summary>
    void DrawStrips(SKCanvas canvas)
    {
      var window = editorContext.GetEditorWindow();

      var context = ApplicationHost.GetInstance().Context;

      var workBench = context.WEStrips;
      var strips = workBench.LEDStrips;

      for (int stripIndex = 0; stripIndex < strips.Count; stripIndex++)
      {
        var strip = strips[stripIndex];

        this.editorContext.Tool.DrawSegments(
          strip.Segments,  
          canvas,
          this,
          strip.IsDigital ?
            (context.SelectedStrips.Contains(strip) ?
            editorContext.DigitalSelColor :
            editorContext.DigitalColor) :
          (context.SelectedStrips.Contains(strip) ?
            editorContext.AnalogSelColor :
            editorContext.AnalogColor),
          strip.IsDigital ?
            editorContext.DigitalSelSegColor :
            editorContext.AnalogSelSegColor
          );
      }
    }

    /// <summary>
    ///  Helper function to draw the individual grid
    /// </summary>
    void DrawGrid(AnnotationElement grid, SKCanvas canvas, bool isSelected)
    {
      // Selected grids are red, bright if active and darker if inactive; unselected grids are
      // light gray if active and dark gray otherwise.
      var window = editorContext.GetEditorWindow();

      using (var gridPaint = new SKPaint())
      {
        gridPaint.StrokeWidth = 1;

        if (isSelected)
          gridPaint.Color = grid.IsActive ? new SKColor(255, 0, 0) : new SKColor(190, 0, 0);
        else
          gridPaint.Color = grid.IsActive ? new SKColor(160, 160, 160) : new SKColor(96, 96, 96);

        // In Lines mode the draw points are taken in consecutive pairs as line segments; otherwise
        // the hit points are drawn as single dots.
        if (grid.ViewMode == GridViewMode.Lines)
        {
          var draw_pnts = grid.GetDrawPoints(window);

          canvas.DrawPoints(SKPointMode.Lines, draw_pnts, gridPaint);
        }
        else
        {
          var pnt_lst = grid.GetHitPoints(window);

          canvas.DrawPoints(SKPointMode.Points, pnt_lst, gridPaint);
        }

      }
    }
    #endregion //Rendering

  }
}
