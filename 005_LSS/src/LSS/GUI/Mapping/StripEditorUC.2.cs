/*
 * A scrolling, Skia-drawn editor surface that passes pointer and key input to the active tool in
 * editorContext and draws the mapping scene around that tool's draw hooks. Every input handler
 * that reaches the tool takes the LockManager write lock, and rendering takes the read lock. The
 * last pointer position is kept in mouseX and mouseY so that key handlers, which get no position,
 * can pass one on. isMousePressed links a left-button press to its moves and its release.
 * Rendering draws the background image, then the tool background, grids, strips and finally the
 * tool foreground.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Input.GestureRecognizers;
using Avalonia.Interactivity;
using LSS;
using LSS.GUI;
using LSS.GUI.StripEditor;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using SkiaSharp;
using Spectra;
using System;
using System.Collections.Generic;
using PointF = System.Drawing.PointF;
using System.Linq;

namespace LSS.GUI.Mapping;

public class StripEditorUC : ScrollingChildSkiaWidget
{
	/// <summary>
	/// These hold the last pointer position written by the pointer handlers. KeyDown and KeyRelease
	/// receive this position because key events carry none.
	/// </summary>
	private float mouseX;

	private float mouseY;

	private EditorContext editorContext;

	/// <summary>
	/// This is a private copy of the preview image. It is rebuilt only when the background path
	/// changes, and backgroundPath records the path it was built from.
	/// </summary>
	private SKBitmap backgroundBitmap;

	private string backgroundPath;

	/// <summary>
	/// This is set only by a left-button press. It routes moves to MouseMove instead of
	/// MousePreviewMove and lets a release through to the tool.
	/// </summary>
	private bool isMousePressed;

	public override bool IsHelpVisible => true;

	public EditorContext EditorContext => editorContext;

	public override void OnHelp()
	{
		string url = "docs/mapping/drawing/index.html";
		GUIUtils.OpenUrl(url, ParentWindow);
	}

	protected override void OnScrollGLWidgetPointerDoublePressed(PointerPressedEventArgs e)
	{
		Focus();

		Point point = GetMousePosition(e);

		bool alt = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
		// ctrl is true for either the Control or the Meta modifier.
		bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

		using (LockManager.Instance.WriteLock())
		{
			mouseX = (float)point.X;
			mouseY = (float)point.Y;

			editorContext.Tool.MouseDoubleClick((float)point.X, (float)point.Y, ctrl, alt);
		}
	}

	protected override void OnScrollGLWidgetPointerPressed(PointerPressedEventArgs e)
	{
		Focus();
		Point point = GetMousePosition(e);

		bool alt = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
		bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

		// A press with any other button stores false and returns before the tool is called. The
		// later release is then ignored too.
		isMousePressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;

		if (!isMousePressed)	  
		{
			return;
		}

		using (LockManager.Instance.WriteLock())
		{
			mouseX = (float)point.X;
			mouseY = (float)point.Y;

			editorContext.Tool.MouseDown((float)point.X, (float)point.Y, ctrl, alt);
		}
	}

	protected override void OnScrollGLWidgetPointerMoved(PointerEventArgs e)
	{
		using (LockManager.Instance.WriteLock())
		{
			// The cursor is synced on every move because the active tool may change its cursor.
			if (Cursor != editorContext.Tool.Cursor)
			{
                Cursor = editorContext.Tool.Cursor;
            }

			bool alt;
			bool ctrl;

			// Both branches refresh editorContext.MousePos. A held left button means a drag goes
			// to MouseMove; otherwise the move is a hover sent to MousePreviewMove.
			if (isMousePressed)

			{
				Point point = GetMousePosition(e);

				alt = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
				ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

				mouseX = (float)point.X;
                mouseY = (float)point.Y;
				editorContext.MousePos = new PointF(mouseX, mouseY);

				editorContext.Tool.MouseMove((float)point.X, (float)point.Y, ctrl, alt);

				return;
            }

			{
                Point point = GetMousePosition(e);

                alt = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
                ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                mouseX = (float)point.X;
                mouseY = (float)point.Y;
				editorContext.MousePos = new PointF(mouseX, mouseY);

                editorContext.Tool.MousePreviewMove((float)point.X, (float)point.Y, ctrl, alt);
            }
		}
	}

	protected override void OnScrollGLWidgetPointerReleased(PointerReleasedEventArgs e)
	{
		Point point = GetMousePosition(e);

		bool alt = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
		bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

		// A release with no matching left press is dropped. The flag is cleared before the tool's
		// MouseUp runs.
		if (!isMousePressed)
		{
			return;
		}
		isMousePressed = false;
		using (LockManager.Instance.WriteLock())
		{
			mouseX = (float)point.X;
			mouseY = (float)point.Y;

			editorContext.Tool.MouseUp((float)point.X, (float)point.Y, ctrl, alt);

			// When the paste tool is active, pasting ends after a single press and release.
			if (editorContext.Tool.GetType() == typeof(SETPaste))
			{
				editorContext.StopPasting();
			}
		}
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);

		// Keys already handled by the base class never reach the tool.
		if (e.Handled)
		{
			return;
		}

		using (LockManager.Instance.WriteLock())
		{
			// Key input goes to the tool only while at least one strip is selected.
			if (!AppContext.IsSomeStripSelected)
			{
				return;
			}

			bool alt = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
			bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;


			editorContext.Tool.KeyDown(e, mouseX, mouseY, ctrl, alt);
		}
	}

	protected override void OnKeyUp(KeyEventArgs e)
	{
		base.OnKeyUp(e);

		using (LockManager.Instance.WriteLock())
		{
			if (!AppContext.IsSomeStripSelected)
			{
				return;
			}

			bool alt = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
			bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;


			editorContext.Tool.KeyRelease(e, mouseX, mouseY, ctrl, alt);
		}
	}

	protected override void OnPointerEntered(PointerEventArgs e)
	{
		Cursor = editorContext.Tool.Cursor;
		base.OnPointerEntered(e);
	}

	protected override void OnPointerExited(PointerEventArgs e)
	{
		// The default cursor is restored on leave, and OnPointerEntered puts the tool's cursor
		// back.
		Cursor = Cursor.Default;
		
		
		base.OnPointerExited(e);
	}

	public override void OnRender(SKCanvas canvas)
	{
		using (LockManager.Instance.ReadLock())
		{
			StripEditorUC ed = editorContext.GetEditorWindow();

			GridCollection gs = ApplicationController.GetInstance().Context.WEGrids;
			ActionContext wec = ApplicationController.GetInstance().Context;

			PreviewViews v = ApplicationController.GetInstance().Context.WEViews;


			// The preview image is copied only when the background path differs from the cached
			// one. A null PreviewImage clears the bitmap.
			if (v.BackgroundPath != backgroundPath)
			{
				backgroundPath = v.BackgroundPath;

				if (v.PreviewImage != null)
				{
					backgroundBitmap = new SKBitmap(v.PreviewImage.Info);
					v.PreviewImage.CopyTo(backgroundBitmap);
				}
				else
				{
					backgroundBitmap = null;
				}
			}

			editorContext.UpdateBoundsAndScale(this);

			if (backgroundBitmap != null)
			{
				using (SKPaint paint = new SKPaint())
				{
					paint.IsAntialias = true;
					paint.FilterQuality = SKFilterQuality.Medium;

					// BackgroundIntensityInt is a percentage mapped to alpha 0–255. For example,
					// 50 gives 127.5, which the byte cast truncates to 127.
					paint.Color = SKColors.White.WithAlpha((byte)(v.BackgroundIntensityInt * 255f / 100f));
				
					// s is width divided by height. The image is fitted and centred in the unit
					// square, and the square's corners are then projected through ed.Proj.
					float s = (float)backgroundBitmap.Width / backgroundBitmap.Height;

					if (s < 1)
					{
						// For a portrait image the width is s and each side margin is (1-s)/2. A
						// 600x800 image gives s = 0.75, so it spans x from 0.125 to 0.875 and y
						// from 0 to 1.
						SKPoint n1 = ed.Proj(new SKPoint((1f - s) / 2f, 0f));
						SKPoint n2 = ed.Proj(new SKPoint(1f - (1f - s)/2f, 1f));

						canvas.DrawBitmap(backgroundBitmap, SKRect.Create(n1.X, n1.Y, n2.X - n1.X, n2.Y - n1.Y), paint);
					}
					else
					{
						// For a landscape image the height is 1/s and the top and bottom margins
						// are (s-1)/(2s). A 1600x900 image gives s ≈ 1.778, a margin ≈ 0.219 and a
						// height of 0.5625.
						SKPoint n1 = ed.Proj(new SKPoint(0f, (s - 1f) / (2f*s)));
						SKPoint n2 = ed.Proj(new SKPoint(1f, 1 - (s - 1f) / (2f*s)));

						canvas.DrawBitmap(backgroundBitmap, SKRect.Create(n1.X, n1.Y, n2.X - n1.X, n2.Y - n1.Y), paint);
					}
				}
			}
			editorContext.Tool.DrawBackground(canvas);

			Type tp = editorContext.Tool.GetType();

			// While a grid tool is active, the default grid and every non-FixedGrid grid are drawn
			// with selection highlighting, whatever their active state or GridsEnabled. Otherwise
			// only active grids are drawn, unhighlighted, and only when GridsEnabled is set.
			if (tp == typeof(SETAddCartesianGrid) || tp == typeof(SETAddPolarGrid) || tp == typeof(SETAddCustomGrid) || 
				tp == typeof(SETAddPolarGrid) || tp == typeof(SETResizeGrid))
			{
				DrawGrid(gs.DefaultGrid, canvas, wec.IsGridSelected(gs.DefaultGrid));

				foreach (PlotElement grid in gs.Grids)
				{
					if (grid is FixedGrid)
					{
						continue;
					}

					DrawGrid(grid, canvas, wec.IsGridSelected(grid));
				}
			}
			else
			{
				if (gs.GridsEnabled)
				{
					foreach (PlotElement grid in gs.Grids)
					{
						if (grid.IsActive)
						{
							DrawGrid(grid, canvas, false);
						}
					}
				}
			}

			DrawStrips(canvas);

			editorContext.Tool.DrawForeground(canvas);
		}
	}

	private void DrawStrips(SKCanvas canvas)
	{
		StripEditorUC ed = editorContext.GetEditorWindow();
		LedStrip strp;
		int i;

		ActionContext ctx = ApplicationController.GetInstance().Context;

		AvaloniaList<LedStrip> strips = ctx.WEStrips.LEDStrips;

		for (i = 0; i < strips.Count; i++)
		{
			strp = strips[i];
			// The strip colour depends on digital versus analog and on whether the strip is in
			// SelectedStrips. The selected-segment colour depends only on digital versus analog.
			editorContext.Tool.DrawSegments(strp.Segments, canvas, this, strp.IsDigital ? ctx.SelectedStrips.Contains(strp) ? editorContext.DigitalSelColor : editorContext.DigitalColor : 
				ctx.SelectedStrips.Contains(strp) ? editorContext.AnalogSelColor : editorContext.AnalogColor,
				strp.IsDigital ? editorContext.DigitalSelSegColor : editorContext.AnalogSelSegColor);
		}
	}

	private void DrawGrid(PlotElement grid, SKCanvas canvas, bool isSelected)
	{
		StripEditorUC ed = editorContext.GetEditorWindow();

		using (SKPaint paint = new SKPaint())
		{
			paint.StrokeWidth = 1;

			// Selected grids are red and unselected grids are grey, with the brighter shade used
			// when the grid is active.
			if (isSelected)
			{
				paint.Color = grid.IsActive ? new SKColor(255, 0, 0) : new SKColor(190, 0, 0);
			}
			else
			{
				paint.Color = grid.IsActive ? new SKColor(160, 160, 160) : new SKColor(96, 96, 96);
			}

			if (grid.ViewMode == GridViewMode.Edges)
			{
				SKPoint[] edgePoints = grid.GetEdgePoints(ed);

				// Lines mode joins the points in consecutive pairs, so GetEdgePoints returns start
				// and end pairs. The other view mode draws only the end handles as single points.
				canvas.DrawPoints(SKPointMode.Lines, edgePoints, paint);
			}
			else
			{
				SKPoint[] gridPoints = grid.GetEndHandles(ed);

				canvas.DrawPoints(SKPointMode.Points, gridPoints, paint);
			}
		}
	}
}
