/*
 * Implements a pannable, zoomable view. scaleXY and translateX/Y hold the view state, and the
 * translation is clamped to a range that shrinks to zero as the scale falls to 1. Pointer handlers
 * first hit-test overlay controls: the scrollbar thumbs, the corner square between them, a grid
 * toggle and the tool buttons. Presses on those controls, and right or middle presses, change the
 * view; other events go to the virtual OnScrollGLWidget* hooks. A press snapshots the translation
 * and pointer position, moves derive the translation from that snapshot, and release clears the
 * capture flags. ConvertTo and ConvertFrom map widget pixels to and from a normalized space.
 */
using System.Collections.Generic;
using LSS;
using FenbeRa.SystemUtils;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SkiaSharp;
using Avalonia.Threading;
using System;

namespace LSS.GUI
{
	public partial class ScrollingChildWidgetBase : DockWidget, IViewportProjector
	{
		/// <summary>
		/// Zoom factor. Wheel zoom keeps it within 1..MAX_SCALE, but SetScaleXY and CenterAndZoom
		/// store it unchecked.
		/// </summary>
		protected double scaleXY;
		/// <summary>
		/// Pan offset. The move and zoom handlers clamp it to ±(size/2 - size/(2*scaleXY)), where
		/// size = min(width, height). For example, size 400 at scale 2 allows -100 to 100, and
		/// scale 1 allows only 0.
		/// </summary>
		protected double translateX;
		protected double translateY;
		/// <summary>
		/// Translation at the moment of a consumed left or middle press. Each pan move recomputes
		/// translation from this snapshot instead of accumulating deltas.
		/// </summary>
		protected double mousePressTranslateX;
		protected double mousePressTranslateY;
		/// <summary>
		/// Pointer position and translation captured when the middle button goes down. Each
		/// middle-drag move restores the translation from the snapshot and applies the full offset
		/// from this start point.
		/// </summary>
		protected double middleButtonMouseStartX;
		protected double middleButtonMouseStartY;
		protected double translateXonPressedMiddleButton;
		protected double translateYonPressedMiddleButton;
		/// <summary>
		/// Refreshed from the button state on every press and cleared on release. While it is set,
		/// wheel events are ignored and moves without the left button pan the view.
		/// </summary>
		protected bool isMiddleButtonPressed;

		/// <summary>
		/// Scale and offset used only by the Proj/InvProj methods. They start as the identity
		/// (scale 1, offset 0), and nothing in this class assigns them afterwards.
		/// </summary>
		protected double transformScaleX = 1.0;
		protected double transformScaleY = 1.0;
		protected double transformTranslateX;
		protected double transformTranslateY;

		/// <summary>
		/// Flags set by EnableGridControl and SetGrid, which redraw after each change.
		/// </summary>
		protected bool enableGridControl;
		protected bool grid;
		/// <summary>
		/// pressed marks a consumed left or middle press and turns a following left drag into a
		/// pan. capturedHorizBar and capturedVertBar mark a press on a scrollbar thumb, and the
		/// move handler tests them before pressed.
		/// </summary>
		protected bool pressed;
		protected bool capturedHorizBar;
		protected bool capturedVertBar;
		/// <summary>
		/// Hover state set by the move handler: each branch sets one flag and clears the rest.
		/// highlightedTool holds the hovered button's name, or "" for none.
		/// </summary>
		protected bool highlightedHorizBar;
		protected bool highlightedVertBar;
		protected bool highlightedCenter;
		protected bool highlightedGridControl;
		protected string highlightedTool;

		/// <summary>
		/// Pointer position and translation at the start of a thumb drag. A consumed left press
		/// also overwrites startMouseX/Y.
		/// </summary>
		protected double startMouseX;
		protected double startMouseY;
		protected double startTranslateX;
		protected double startTranslateY;
		protected double startDist;

		/// <summary>
		/// Name of the selected tool button, or "" when there are none. The first added button
		/// becomes selected.
		/// </summary>
		protected string checkedTool;

		protected SKColor SCROLLBAR_COLOR = new SKColor(127, 127, 127);
		protected SKColor SCROLLBAR_HIGHLIGHT_COLOR = new SKColor(160, 160, 160);

		protected int MIN_TOUCH_DELAY = 100;

		/// <summary>
		/// Upper zoom limit applied by ZoomIntoMousePoint. At 30, a size of 400 allows a
		/// translation of about ±193.3.
		/// </summary>
		protected double MAX_SCALE = 30;

		/// <summary>
		/// Scrollbar thickness and gap to the widget edge, in pixels. Both bar rectangles and the
		/// corner square derive from them.
		/// </summary>
		protected double SCROLLBAR_WIDTH = 12;
		protected double SCROLLBAR_MARGIN = 2;

		/// <summary>
		/// Tool buttons in add order. GetToolButtonRect positions each one from its index and the
		/// list count, so adding or clearing a button moves the rest.
		/// </summary>
		protected List<ToolButton> toolButtons = new List<ToolButton>();

		public ScrollingChildWidgetBase() : base()
		{

		}

		/// <summary>
		/// Converts Bounds to single precision. SKRect's four-value constructor reads the arguments
		/// as left, top, right and bottom.
		/// </summary>
		public SKRect WindowBounds
		{
			get { return new SKRect((float)Bounds.X, (float)Bounds.Y, (float)Bounds.Width, (float)Bounds.Height);}
		}

		/// <summary>
		/// Value snapshot of scaleXY and translateX/Y. Equals, == and != compare all three fields
		/// with exact double equality.
		/// </summary>
		public struct Transformation
		{
			public double scaleXY;
			public double translateX;
			public double translateY;

			public Transformation()
			{
				scaleXY = 0;
				translateX = 0;
				translateY = 0;
			}

			public Transformation(double scaleXY, double translateX, double translateY)
			{
				this.scaleXY = 0;
				this.translateX = 0;
				this.translateY = 0;

				this.scaleXY = scaleXY;
				this.translateX = translateX;
				this.translateY = translateY;
			}
			public override bool Equals(Object obj)
			{
				if (obj is Transformation)
				{
					Transformation other = (Transformation)obj;

					return this.scaleXY == other.scaleXY &&
						this.translateX == other.translateX &&
						this.translateY == other.translateY;
				}
				else return false;
			}
			public override int GetHashCode()
			{
				int hash = 17;

				hash = hash * 23 + scaleXY.GetHashCode();
				hash = hash * 23 + translateX.GetHashCode();
				hash = hash * 23 + translateY.GetHashCode();

				return hash;
			}

			public static bool operator ==(Transformation a, Transformation b)
			{
				return a.Equals(b);
			}
			public static bool operator !=(Transformation a, Transformation b)
			{
				return !a.Equals(b);
			}
		}

		/// <summary>
		/// Returns a new snapshot on each call, so later view changes do not alter it.
		/// </summary>
		public Transformation CurrTransformation
		{
			get { return new Transformation(scaleXY, translateX, translateY); }
		}

		/// <summary>
		/// Sets the view to scale 1 with no translation and clears all drag, hover and tool state.
		/// </summary>
		protected override void OnInit()
		{
			base.OnInit();

			// A non-null brush makes the whole area hit-testable for pointer events in Avalonia.
			// Alpha 1 of 255 keeps it nearly invisible.
			Background = new SolidColorBrush(new Color(1, 0, 0, 0), 1);

			translateX = 0;
			translateY = 0;

			startTranslateX = 0;
			startTranslateY = 0;

			mousePressTranslateX = 0;
			mousePressTranslateY = 0;

			scaleXY = 1.0;

			pressed = false;
			capturedHorizBar = false;
			capturedVertBar = false;

			enableGridControl = false;
			grid = false;

			highlightedGridControl = false;
			highlightedHorizBar = false;
			highlightedVertBar = false;
			highlightedCenter = false;
			highlightedTool = "";

			checkedTool = "";

			startDist = 0.0;
		}

		/// <summary>
		/// Drops the tool buttons and resets the view and interaction state to the OnInit values
		/// before the base teardown runs.
		/// </summary>
		protected override void OnDeinit()
		{
			toolButtons.Clear();

			translateX = 0;
			translateY = 0;

			startTranslateX = 0;
			startTranslateY = 0;

			mousePressTranslateX = 0;
			mousePressTranslateY = 0;

			scaleXY = 1.0;

			pressed = false;
			capturedHorizBar = false;
			capturedVertBar = false;

			highlightedGridControl = false;
			highlightedHorizBar = false;
			highlightedVertBar = false;
			highlightedCenter = false;
			highlightedTool = "";

			checkedTool = "";

			enableGridControl = false;
			grid = false;

			base.OnDeinit();
		}

		/// <summary>
		/// Stores the zoom without clamping it, re-clamping the translation or redrawing.
		/// </summary>
		protected void SetScaleXY(double scaleXY)
		{
			this.scaleXY = scaleXY;
		}
		public void EnableGridControl(bool enable)
		{
			enableGridControl = enable;
			Redraw();
		}
		public void SetGrid(bool value)
		{
			grid = value;
			Redraw();
		}

		/// <summary>
		/// The first button added becomes the selected tool. Adding a button shifts the existing
		/// ones left in GetToolButtonRect, so the hover highlight is cleared. No redraw happens
		/// here.
		/// </summary>
		public void AddToolButton(string toolName, SKImage image, SKImage blackImage)
		{
			if (toolButtons.Count == 0)
				checkedTool = toolName;

			toolButtons.Add(new ToolButton(toolName, image, blackImage));
			highlightedTool = "";
		}
		/// <summary>
		/// Same as the image overload, but stores icon names instead of images.
		/// </summary>
		public void AddToolButton(string toolName, string iconOn, string iconOff)
		{
			if (toolButtons.Count == 0)
				checkedTool = toolName;

			toolButtons.Add(new ToolButton(toolName, iconOn, iconOff));
			highlightedTool = "";
		}
		/// <summary>
		/// Selects by name without checking that such a button exists, and does not call
		/// OnToolButtonChecked.
		/// </summary>
		public void CheckToolButton(string toolName)
		{
			checkedTool = toolName;
			Redraw();
		}
		public void ClearToolButtons()
		{
			toolButtons.Clear();
			checkedTool = "";
			highlightedTool = "";
			Redraw();
		}
		public string GetToolButton()
		{
			return checkedTool;
		}
		/// <summary>
		/// Exposes the live list, so callers that add entries through it skip the checkedTool
		/// bookkeeping of AddToolButton.
		/// </summary>
		public List<ToolButton> ToolButtons
		{
			get { return toolButtons; }
		}

		protected double InvConvertX(double x)
		{
			double width = Bounds.Width;
			double height = Bounds.Height;

			double tmp = 0;

			if (tmp < -1 / GetBaseScale())
				tmp = -1 / GetBaseScale();

			if (1 / GetBaseScale() < tmp)
				tmp = 1 / GetBaseScale();
			
			return tmp;
		}

		protected double InvConvertY(double y)
		{
			double width = Bounds.Width;
			double height = Bounds.Height;

			double tmp = 0;

			if (tmp < -1 / GetBaseScale())
				tmp = -1 / GetBaseScale();
			
			if (1 / GetBaseScale() < tmp)
				tmp = 1 / GetBaseScale();
			
			return tmp;
		}

		public void ZoomIntoMousePoint(Point mousePosition, double zoomFactor)
		{
			// Keeps the content point under the cursor still while zooming. It records that
			// point's normalized position, changes the scale, finds where ConvertFrom now puts the
			// point, and shifts the translation to cancel the drift. The caller redraws.
			Point calcClick = ConvertTo(mousePosition);

			scaleXY *= zoomFactor;

			if (MAX_SCALE < scaleXY)
				scaleXY = MAX_SCALE;

			if (scaleXY < 1)
				scaleXY = 1;

			double width, height;

			Point mouseMoved = new Point();
			Point newPoint;

			double minCoordX, maxCoordX, minCoordY, maxCoordY;
			double minSize;
			double viewWidth, viewHeight;
			double gridWidth, gridHeight;
			double xRatio, yRatio;

			newPoint = ConvertFrom(calcClick);

			mouseMoved = new Point((double)newPoint.X - mousePosition.X, (double)newPoint.Y - mousePosition.Y);

			width = Bounds.Width;
			height = Bounds.Height;
			minSize = width < height ? width : height;

			minCoordX = -minSize / 2 + minSize/(scaleXY*2);
			maxCoordX = minSize / 2 - minSize/(scaleXY*2);
			minCoordY = -minSize / 2 + minSize/(scaleXY*2);
			maxCoordY = minSize / 2 - minSize/(scaleXY*2);
			gridWidth = maxCoordX - minCoordX;
			gridHeight = maxCoordY - minCoordY;

			viewWidth = scaleXY * width;
			viewHeight = scaleXY * height;

			// At scale 1, or with a zero-size widget, the ratio denominators below would be zero,
			// so the method returns with the translation untouched.
			if(viewWidth <= width || viewHeight <= height)
				return;
			
			// The ratio reduces to minSize/(width*scaleXY), the inverse of how ConvertFrom turns
			// translation into pixels. For example, at 800x400 and scale 2: gridWidth is 200 and
			// viewWidth - width is 800, so xRatio is 0.25 and a 40 px drift moves translateX by
			// 10.
			xRatio = gridWidth / (viewWidth - width);
			yRatio = gridHeight / (viewHeight - height);

			mouseMoved = new Point(mouseMoved.X * xRatio, mouseMoved.Y * yRatio);

			translateX -= mouseMoved.X;
			translateY -= mouseMoved.Y;


			// Zooming out narrows the allowed range, so an offset that was valid before the zoom
			// can be pulled in here. The limits are the offsets at which a scrollbar thumb touches
			// its track end.
			if (translateX < -minSize / 2 + minSize/(scaleXY*2))
				translateX = -minSize / 2 + minSize/(scaleXY*2);

			if (translateY < -minSize / 2 + minSize/(scaleXY*2))
				translateY = -minSize / 2 + minSize/(scaleXY*2);

			if (minSize / 2 - minSize/(scaleXY*2) < translateX)
				translateX = minSize / 2 - minSize/(scaleXY*2);

			if (minSize / 2 - minSize/(scaleXY*2) < translateY)
				translateY = minSize / 2 - minSize/(scaleXY*2);
		}

		public virtual void Render()
		{
		}

		protected override void OnPointerWheelChanged(PointerWheelEventArgs wheelEvent)
		{
			// Wheel input is dropped during a middle-button drag, whose moves restore the
			// press-time translation anyway.
			if (isMiddleButtonPressed)
				return;

			// The write lock covers the derived hook and every view change. The early returns
			// inside the using block still release it.
			using (LockManager.Instance.WriteLock())
			{
				// A derived class sets Handled to suppress the default pan and zoom.
				OnScrollGLWidgetPointerWheel(wheelEvent);

				if (wheelEvent.Handled)
					return;

				double width = Bounds.Width;
				double height = Bounds.Height;
				double size = width < height ? width : height;

				Point mousePoint = wheelEvent.GetPosition(this);

				// Ctrl or Meta pans horizontally and takes priority over Shift, which pans
				// vertically. With neither, the wheel zooms.
				bool TranslateX = (wheelEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (wheelEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;
				bool TranslateY = (wheelEvent.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

				double speedFactor;

				if (TranslateX)
				{
					// The wheel delta is divided by 8 and by the scale, then raised to at least
					// one unit in magnitude. For example, Delta.Y 1 at scale 2 gives 0.0625, which
					// becomes 1. A zero delta leaves the offset as it is.
					speedFactor = wheelEvent.Delta.Y / 8;
					speedFactor /= scaleXY;

					if (speedFactor > 0 && speedFactor < 1)
						speedFactor = 1;
					if (speedFactor < 0 && speedFactor > -1)
						speedFactor = -1;

					translateX += speedFactor;

					if (translateX < -size / 2 + size/(scaleXY*2))
						translateX = -size / 2 + size/(scaleXY*2);

					if (size / 2 - size/(scaleXY*2) < translateX)
						translateX = size / 2 - size/(scaleXY*2);

					Redraw();
					return;
				}

				if (TranslateY)
				{
					// Vertical panning reads the horizontal component Delta.X, with the same
					// scaling and one-unit minimum.
					speedFactor = wheelEvent.Delta.X / 8;
					speedFactor /= scaleXY;

					if (speedFactor > 0 && speedFactor < 1)
						speedFactor = 1;

					if (speedFactor < 0 && speedFactor > -1)
						speedFactor = -1;

					translateY += speedFactor;

					if (translateY < -size / 2 + size/(scaleXY*2))
						translateY = -size / 2 + size/(scaleXY*2);

					if (size / 2 - size/(scaleXY*2) < translateY)
						translateY = size / 2 - size/(scaleXY*2);

					Redraw();
					return;
				}

				// Positive Delta.Y zooms in by 1.1 around the cursor and negative zooms out by
				// 1/1.1. A zero vertical delta without modifiers does nothing. OnScale runs after
				// the scale changes and before the redraw.
				double ZERO_SCROLL_THRESHOLD = 0;

				if (ZERO_SCROLL_THRESHOLD < wheelEvent.Delta.Y)
				{
					ZoomIntoMousePoint(mousePoint, 1.1);
					OnScale();
					Redraw();
					return;
				}

				if (wheelEvent.Delta.Y < 0)
				{
					ZoomIntoMousePoint(mousePoint, 1 / 1.1);
					OnScale();
					Redraw();
					return;
				}
			}
		}

		/// <summary>
		/// Hooks for derived classes. The press, move and release hooks receive events that the
		/// overlay controls and view drags did not consume, while the wheel hook runs before every
		/// default wheel action.
		/// </summary>
		protected virtual void OnScrollGLWidgetPointerPressed(PointerPressedEventArgs e)
		{
		}
		protected virtual void OnScrollGLWidgetPointerDoublePressed(PointerPressedEventArgs e)
		{
		}
		protected virtual void OnScrollGLWidgetPointerMoved(PointerEventArgs e)
		{
		}
		protected virtual void OnScrollGLWidgetPointerReleased(PointerReleasedEventArgs e)
		{
		}
		protected virtual void OnScrollGLWidgetPointerWheel(PointerWheelEventArgs e)
		{
		}

		protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
		{
			// When WindowContext disables mouse events, the press is dropped entirely and no drag
			// state starts.
			if (!WindowContext.IsDisableMouseEvents)
			{
				bool isLeftButtonPressed = mouseEvent.GetCurrentPoint(this).Properties.IsLeftButtonPressed;
				bool isRightButtonPressed = mouseEvent.GetCurrentPoint(this).Properties.IsRightButtonPressed;
				// Stored in a field so the move, release and wheel handlers can tell that a
				// middle-button drag is active.
				isMiddleButtonPressed = mouseEvent.GetCurrentPoint(this).Properties.IsMiddleButtonPressed;

				// MousePressOnControls both hit-tests and performs the control action. True means
				// the press belongs to the view rather than the content.
				if (MousePressOnControls(mouseEvent.GetPosition(this).X, mouseEvent.GetPosition(this).Y, isLeftButtonPressed, isRightButtonPressed, isMiddleButtonPressed))
				{
					// The right click has already centered the view and starts no drag.
					if (isRightButtonPressed)
						return;

					// A consumed left or middle press starts a pan from this snapshot. A left
					// press on plain content reaches only the hooks and leaves pressed false.
					pressed = true;
					startMouseX = mouseEvent.GetPosition(this).X;
					startMouseY = mouseEvent.GetPosition(this).Y;

					mousePressTranslateX = translateX;
					mousePressTranslateY = translateY;
				}
				else
				{
					// On a double click, derived classes get the double-press hook and then the
					// ordinary press hook as well.
					if (mouseEvent.ClickCount == 2)
					{
						OnScrollGLWidgetPointerDoublePressed(mouseEvent);
						OnScrollGLWidgetPointerPressed(mouseEvent);
					}
					else
					{
						OnScrollGLWidgetPointerPressed(mouseEvent);
					}
				}
			}
		}
		protected override void OnPointerMoved(PointerEventArgs mouseEvent)
		{
			if(!WindowContext.IsDisableMouseEvents)
			{
				double mx, my;
				bool isLeftButtonPressed = mouseEvent.GetCurrentPoint(this).Properties.IsLeftButtonPressed;

				double width = Bounds.Width;
				double height = Bounds.Height;
				double size = width < height ? width : height;

				// With the left button held, a captured thumb or an active pan takes the move.
				// Otherwise the hover flags are cleared without a redraw and the move goes to the
				// derived hook.
				if (isLeftButtonPressed)
				{
					if (capturedHorizBar)
					{
						Cursor = new Cursor(StandardCursorType.Hand);

						double moveX = mouseEvent.GetPosition(this).X - startMouseX;

						// size/width converts thumb movement into translation units, and
						// subtracting moves the content opposite to the thumb. For example, at
						// 800x400 (size 400), dragging the thumb 80 px right lowers translateX by
						// 40.
						moveX *= size / width;

						translateX = startTranslateX - moveX;

						if (translateX < -size / 2 + size/(scaleXY*2))
							translateX = -size / 2 + size/(scaleXY*2);

						if (size / 2 - size/(scaleXY*2) < translateX)
							translateX = size / 2 - size/(scaleXY*2);
							
						Redraw();
					}
					else if (capturedVertBar)
					{
						Cursor = new Cursor(StandardCursorType.Hand);

						double moveY = mouseEvent.GetPosition(this).Y - startMouseY;

						// Same conversion for the vertical thumb, scaled by size/height.
						moveY *= size / height;

						translateY = startTranslateY - moveY;

						if (translateY < -size / 2 + size/(scaleXY*2))
							translateY = -size / 2 + size/(scaleXY*2);

						if (size / 2 - size/(scaleXY*2) < translateY)
							translateY = size / 2 - size/(scaleXY*2);

						Redraw();
					}
					else if (pressed)
					{
						Cursor = new Cursor(StandardCursorType.Hand);

						// The pointer delta divided by scaleXY is added to the press snapshot; at
						// scale 2, a 100 px drag adds 50. The four clamps then keep both axes in
						// range.
						translateX = mousePressTranslateX + (mouseEvent.GetPosition(this).X - startMouseX) / scaleXY;
						translateY = mousePressTranslateY + (mouseEvent.GetPosition(this).Y - startMouseY) / scaleXY;

						if (translateX < -size / 2 + size/(scaleXY*2))
							translateX = -size / 2 + size/(scaleXY*2);

						if (translateY < -size / 2 + size/(scaleXY*2))
							translateY = -size / 2 + size/(scaleXY*2);

						if (size / 2 - size/(scaleXY*2) < translateX)
							translateX = size / 2 - size/(scaleXY*2);

						if (size / 2 - size/(scaleXY*2) < translateY)
							translateY = size / 2 - size/(scaleXY*2);

						Redraw();
					}
					else
					{
						highlightedGridControl = false;
						highlightedHorizBar = false;
						highlightedVertBar = false;
						highlightedCenter = false;
						highlightedTool = "";

						OnScrollGLWidgetPointerMoved(mouseEvent);
					}
				}
				else
				{
					// Uses the flag recorded at press time, not the button state in this event.
					if (isMiddleButtonPressed)
					{
						mx = mouseEvent.GetPosition(this).X;
						my = mouseEvent.GetPosition(this).Y;

						// Restoring the press-time translation first lets Move apply the whole
						// offset since the press, so the result does not depend on how many move
						// events arrived.
						translateX = translateXonPressedMiddleButton;
						translateY = translateYonPressedMiddleButton;

						Move(middleButtonMouseStartX - mx, middleButtonMouseStartY - my);
						Redraw();
					}
					else
					{
						mx = mouseEvent.GetPosition(this).X;
						my = mouseEvent.GetPosition(this).Y;

						Rect horizBar = GetHorizBarRect();
						Rect vertBar = GetVertBarRect();
						// The fixed corner square where the two bar strips meet: the vertical
						// strip's X and width combined with the horizontal strip's Y and height.
						Rect interBar = new Rect(vertBar.X, horizBar.Y, vertBar.Width, horizBar.Height);
						Rect gridContolBar = GetGridControlRect();

						// Hit-test order is horizontal thumb, vertical thumb, corner, grid toggle,
						// then tool buttons. The first four redraw only when they become the
						// hovered target; tool buttons redraw on every move over them.
						if (horizBar.Contains(new Point(mx, my)))
						{
							if (!highlightedHorizBar)
							{
								highlightedHorizBar = true;
								highlightedVertBar = false;
								highlightedCenter = false;
								highlightedGridControl = false;
								highlightedTool = "";

								Cursor = new Cursor(StandardCursorType.Arrow);

								Redraw();
							}
						}
						else if (vertBar.Contains(new Point(mx, my)))
						{
							if (!highlightedVertBar)
							{
								highlightedHorizBar = false;
								highlightedVertBar = true;
								highlightedCenter = false;
								highlightedGridControl = false;
								highlightedTool = "";

								Cursor = new Cursor(StandardCursorType.Arrow);

								Redraw();
							}
						}
						else if (interBar.Contains(new Point(mx, my)))
						{
							if (!highlightedCenter)
							{
								highlightedHorizBar = false;
								highlightedVertBar = false;
								highlightedCenter = true;
								highlightedGridControl = false;
								highlightedTool = "";

								Cursor = new Cursor(StandardCursorType.Arrow);

								Redraw();
							}
						}
						else if (gridContolBar.Contains(new Point(mx, my)))
						{
							if (!highlightedGridControl)
							{
								highlightedHorizBar = false;
								highlightedVertBar = false;
								highlightedCenter = false;
								highlightedGridControl = true;
								highlightedTool = "";

								Cursor = new Cursor(StandardCursorType.Arrow);

								Redraw();
							}
						}
						else
						{
							for (int ti = 0; ti < toolButtons.Count; ti++)
							{
								ToolButton but = toolButtons[ti];

								Rect toolButtonRect = GetToolButtonRect(ti);

								if (toolButtonRect.Contains(new Point(mx, my)))
								{
									Cursor = new Cursor(StandardCursorType.Arrow);

									highlightedTool = but.name;
									highlightedHorizBar = false;
									highlightedVertBar = false;
									highlightedCenter = false;
									highlightedGridControl = false;
									Redraw();

									return;
								}
							}

							// Content hover goes to the derived hook under the write lock. Any
							// stale overlay highlight is then cleared with a single redraw.
							using (LockManager.Instance.WriteLock())
							{
								OnScrollGLWidgetPointerMoved(mouseEvent);

								if (highlightedGridControl ||
									highlightedHorizBar ||
									highlightedVertBar ||
									highlightedCenter ||
									highlightedTool != "")
								{
									highlightedGridControl = false;
									highlightedHorizBar = false;
									highlightedVertBar = false;
									highlightedCenter = false;
									highlightedTool = "";

									Redraw();
								}
							}
						}
					}
				}
			}
		}
		protected override void OnPointerReleased(PointerReleasedEventArgs e)
		{
			// A middle-button release ends every drag state and returns before the mouse-disable
			// check, so it also runs while events are disabled.
			if (isMiddleButtonPressed)
			{
				Cursor = new Cursor(StandardCursorType.Arrow);
				isMiddleButtonPressed = false;
				
				pressed = false;
				capturedHorizBar = false;
				capturedVertBar = false;

				return;
			}

			if (!WindowContext.IsDisableMouseEvents)
			{
				using (LockManager.Instance.WriteLock())
				{
					// Releasing a thumb drag or pan only redraws; every other release goes to the
					// derived hook.
					if (capturedHorizBar || capturedVertBar || pressed)
					{
						pressed = false;
						capturedHorizBar = false;
						capturedVertBar = false;

						Redraw();
					}
					else
					{
						OnScrollGLWidgetPointerReleased(e);
					}
				}
			}
		}

		protected bool MousePressOnControls(double x, double y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isMiddleButtonPressed)
		{
			// Left presses act on whatever they hit. Right presses always center on the point, and
			// middle presses always start a drag. With no left, right or middle button, it only
			// reports whether an overlay control was hit.
			Rect horizBar = GetHorizBarRect();
			Rect vertBar = GetVertBarRect();
			Rect interBar = new Rect(vertBar.X, horizBar.Y, vertBar.Width, horizBar.Height);
			Rect gridContolBar = GetGridControlRect();

			if (isLeftButtonPressed)
			{
				// The capture flags are reset on every left press. The targets are tested
				// independently rather than as an else-chain, so every target that contains the
				// point takes effect.
				capturedHorizBar = false;
				capturedVertBar = false;
				bool RES1 = false;
				bool RES2 = false;
				bool RES3 = false;

				if (horizBar.Contains(new Point(x, y)))
				{
					// Both thumbs record the press point and translation that the move handler
					// measures from.
					capturedHorizBar = true;
					startMouseX = x;
					startMouseY = y;
					startTranslateX = translateX;
					startTranslateY = translateY;
				}

				if (vertBar.Contains(new Point(x, y)))
				{
					Cursor = new Cursor(StandardCursorType.Arrow);
					capturedVertBar = true;
					startMouseX = x;
					startMouseY = y;
					startTranslateX = translateX;
					startTranslateY = translateY;
				}

				if (interBar.Contains(new Point(x, y)))
				{
					Cursor = new Cursor(StandardCursorType.Arrow);
					// The corner square recenters the view by zeroing the translation.
					translateX = 0;
					translateY = 0;
					RES1 = true;
				}

				if (gridContolBar.Contains(new Point(x, y)))
				{
					Cursor = new Cursor(StandardCursorType.Arrow);

					OnGridControlClicked();
					Redraw();
					RES2 = true;
				}

				// Only the first tool button containing the point is selected.
				for (int ti = 0; ti < toolButtons.Count; ti++)
				{
					ToolButton but = toolButtons[ti];

					Rect toolButtonRect = GetToolButtonRect(ti);

					if (toolButtonRect.Contains(new Point(x, y)))
					{
						Cursor = new Cursor(StandardCursorType.Arrow);

						checkedTool = but.name;
						OnToolButtonChecked(but.name);
						Redraw();

						RES3 = true;
						break;
					}
				}

				return capturedHorizBar || capturedVertBar || RES1 || RES2 || RES3;
			}
			else
			if (isRightButtonPressed)
			{
				// Right press: moves the clicked point toward the widget center.
				Center(x, y);
				Redraw();
				return true;
			}
			else
			if (isMiddleButtonPressed)
			{
				// Middle press: snapshots the pointer and translation for the absolute drag in
				// OnPointerMoved.
				Cursor = new Cursor(StandardCursorType.SizeAll);
				middleButtonMouseStartX = x;
				middleButtonMouseStartY = y;
				translateXonPressedMiddleButton = translateX;
				translateYonPressedMiddleButton = translateY;
				Redraw();
				return true;
			}
			else
			{
				if (horizBar.Contains(new Point(x, y)) ||
					vertBar.Contains(new Point(x, y)) ||
					interBar.Contains(new Point(x, y)) ||
					gridContolBar.Contains(new Point(x, y)))
				{
					Cursor = new Cursor(StandardCursorType.Arrow);
					return true;
				}
				else
					return false;
			}
		}

		protected void OnGridControlClicked()
		{
		}

		protected void OnToolButtonChecked(string toolName)
		{
		}

		protected void Center(double x, double y)
		{
			Point mouseMoved = new Point(x, y);
			Point newPoint;

			double width = Bounds.Width;
			double height = Bounds.Height;
			double minCoordX, maxCoordX, minCoordY, maxCoordY;
			double minSize;
			double viewWidth, viewHeight;
			double gridWidth, gridHeight;
			double xRatio, yRatio;

			newPoint = mouseMoved;

			width = Bounds.Width;
			height = Bounds.Height;
			// Takes the click's offset from the widget center, converts it to translation units
			// with the same ratio as ZoomIntoMousePoint, and subtracts it. For example, at 800x400
			// and scale 2, a click at (600, 200) gives offset (200, 0) and xRatio 0.25. translateX
			// falls by 50, which ConvertFrom maps to 200 px left, bringing the point to the center
			// unless a clamp stops it.
			mouseMoved = new Point(newPoint.X - width / 2, newPoint.Y - height / 2);

			minSize = width < height ? width : height;

			minCoordX = -minSize / 2 + minSize/(scaleXY*2);
			maxCoordX = minSize / 2 - minSize/(scaleXY*2);
			minCoordY = -minSize / 2 + minSize/(scaleXY*2);
			maxCoordY = minSize / 2 - minSize/(scaleXY*2);
			gridWidth = maxCoordX - minCoordX;
			gridHeight = maxCoordY - minCoordY;

			viewWidth = scaleXY * width;
			viewHeight = scaleXY * height;

			// At scale 1 nothing can move, and the ratio denominators would be zero.
			if(viewWidth <= width || viewHeight <= height)
				return;

			xRatio = gridWidth / (viewWidth - width);
			yRatio = gridHeight / (viewHeight - height);

			mouseMoved = new Point(mouseMoved.X * xRatio, mouseMoved.Y * yRatio);

			translateX -= mouseMoved.X;
			translateY -= mouseMoved.Y;

			if (translateX < -minSize / 2 + minSize/(scaleXY*2))
				translateX = -minSize / 2 + minSize/(scaleXY*2);

			if (translateY < -minSize / 2 + minSize/(scaleXY*2))
				translateY = -minSize / 2 + minSize/(scaleXY*2);

			if (minSize / 2 - minSize/(scaleXY*2) < translateX)
				translateX = minSize / 2 - minSize/(scaleXY*2);

			if (minSize / 2 - minSize/(scaleXY*2) < translateY)
				translateY = minSize / 2 - minSize/(scaleXY*2);
		}
		protected void Move(double moveX, double moveY)
		{
			Point mouseMoved = new Point(0, 0);
			Point newPoint;

			double width = Bounds.Width;
			double height = Bounds.Height;
			double minCoordX, maxCoordX, minCoordY, maxCoordY;
			double minSize;
			double viewWidth, viewHeight;
			double gridWidth, gridHeight;
			double xRatio, yRatio;

			newPoint = mouseMoved;

			width = Bounds.Width;
			height = Bounds.Height;
			// Pans by a pixel offset. A positive moveX lowers translateX by moveX*xRatio, shifting
			// the content moveX pixels left, and then clamps. Returns unchanged at scale 1.
			mouseMoved = new Point(newPoint.X + moveX, newPoint.Y + moveY);

			minSize = width < height ? width : height;

			minCoordX = -minSize / 2 + minSize/(scaleXY*2);
			maxCoordX = minSize / 2 - minSize/(scaleXY*2);
			minCoordY = -minSize / 2 + minSize/(scaleXY*2);
			maxCoordY = minSize / 2 - minSize/(scaleXY*2);
			gridWidth = maxCoordX - minCoordX;
			gridHeight = maxCoordY - minCoordY;

			viewWidth = scaleXY * width;
			viewHeight = scaleXY * height;

			if(viewWidth <= width || viewHeight <= height)
				return;

			xRatio = gridWidth / (viewWidth - width);
			yRatio = gridHeight / (viewHeight - height);

			mouseMoved = new Point(mouseMoved.X * xRatio, mouseMoved.Y * yRatio);

			translateX -= mouseMoved.X;
			translateY -= mouseMoved.Y;

			if (translateX < -minSize / 2 + minSize/(scaleXY*2))
				translateX = -minSize / 2 + minSize/(scaleXY*2);

			if (translateY < -minSize / 2 + minSize/(scaleXY*2))
				translateY = -minSize / 2 + minSize/(scaleXY*2);

			if (minSize / 2 - minSize/(scaleXY*2) < translateX)
				translateX = minSize / 2 - minSize/(scaleXY*2);

			if (minSize / 2 - minSize/(scaleXY*2) < translateY)
				translateY = minSize / 2 - minSize/(scaleXY*2);
		}
		/// <summary>
		/// x and y are translation values, not pixels. They and the scale are stored without
		/// clamping before the redraw.
		/// </summary>
		protected void CenterAndZoom(double x, double y, double scaleXY)
		{
			this.scaleXY = scaleXY;

			translateX = x;
			translateY = y;
			Redraw();
		}

		protected Rect GetHorizBarRect()
		{
			double width = Bounds.Width;
			double height = Bounds.Height;

			double margin = SCROLLBAR_MARGIN;
			double barWidth = SCROLLBAR_WIDTH;
			double minSize = width < height ? width : height;

			// The track runs along the bottom edge and stops short of the vertical bar's column,
			// leaving the corner square free.
			Rect domain = new Rect(margin, height - margin - barWidth, width - 2 * margin - barWidth, barWidth);

			double barLength;

			barLength = domain.Width;

			double winCenter = domain.X;

			// Thumb length is track/scaleXY. The thumb is centered at zero translation and shifted
			// by -track*translateX/minSize, so at either clamp limit it touches a track end. For
			// example, at 800x400 the track is 784; scale 2 gives a 392 px thumb at x 198, and
			// translateX -100 moves it to 394, ending at 786, the track end.
			Rect ret = new Rect(winCenter - barLength * translateX / minSize + (barLength - (barLength / scaleXY)) / 2, domain.Y, barLength / scaleXY, domain.Height);
			return ret;
		}

		protected Rect GetVertBarRect()
		{
			double width = Bounds.Width;
			double height = Bounds.Height;

			double margin = SCROLLBAR_MARGIN;
			double barWidth = SCROLLBAR_WIDTH;
			double minSize = width < height ? width : height;

			// Same layout along the right edge, with the thumb driven by translateY.
			Rect domain = new Rect(width - margin - barWidth, margin, barWidth, height - 2 * margin - barWidth);

			double barLength;

			barLength = domain.Height;

			double winCenter = domain.Y;
			
			Rect ret = new Rect(domain.X, winCenter - (barLength * translateY / minSize) + (barLength - (barLength / scaleXY)) / 2, domain.Width, barLength / scaleXY);
			
			return ret;
		}

		public Rect GetGridControlRect()
		{
			double margin = 2;

			Rect vertBarRect = GetVertBarRect();

			Rect middle = new Rect(vertBarRect.X, vertBarRect.Y, vertBarRect.Width, vertBarRect.Height);
			// Only middle.Y (margin*1.5 = 3) feeds the result, so the toggle is a 16 px square at
			// (4, 7) in the top-left corner whatever the view state.
			middle = new Rect(middle.X + margin, margin * 1.5, middle.Width - margin * 2, middle.Height - margin * 2);

			double butSize = 16;
			Rect gridToggleButtonRect = new Rect(butSize / 4, middle.Y + butSize / 4, butSize, butSize);

			return gridToggleButtonRect;
		}

		public Rect GetToolButtonRect(int ti)
		{
			double margin = 2;

			Rect vertBarRect = GetVertBarRect();

			Rect middle = new Rect(vertBarRect.X, vertBarRect.Y, vertBarRect.Width, vertBarRect.Height);
			middle = new Rect(middle.X + margin, margin * 1.5, middle.Width - margin * 2, middle.Height - margin * 2);

			double butSize = 20;
			// Buttons sit 20 px apart in a row at y 8, ending just left of the vertical bar
			// column; index ti lands Count - ti widths left of that edge. For example, width 800
			// with three buttons puts ti 0 at x 718 and ti 2 at x 758, with a right edge of 778.
			Rect toolButtonRect = new Rect(middle.X - butSize / 2 + (ti - toolButtons.Count) * butSize, middle.Y + butSize / 4, butSize, butSize);

			return toolButtonRect;
		}

		public double GetSize()
		{
			// The smaller widget side, which scales the translation clamps and the conversions.
			double width = Bounds.Width;
			double height = Bounds.Height;

			return width < height ? width : height;
		}
		public double GetScaleXY()
		{
			return scaleXY;
		}
		public double GetTranslateX()
		{
			return translateX;
		}
		public double GetTranslateY()
		{
			return translateY;
		}

		public Point GetMousePosition(PointerEventArgs e)
		{
			// Pointer position in normalized coordinates.
			Point point = e.GetPosition(this);
			Point CalcPoint = ConvertTo(point);

			return CalcPoint;
		}

		public Point GetMousePosition(DragEventArgs e)
		{
			Point point = e.GetPosition(this);
			Point CalcPoint = ConvertTo(point);

			return CalcPoint;
		}


		//conversions from - to
		public Point ConvertTo(Point point)
		{
			// Pixel to normalized: undo the center offset and the zoom, remove the translation
			// (scaled by width/minSize or height/minSize), divide by minSize*GetBaseScale and add
			// 0.5. For example, at 800x400, scale 1 and no translation, x 400 gives 0.5 and x 560
			// gives 1.0, so the unit range spans 320 px.
			double width, height, minSize;
			Point ret = default;

			width = Bounds.Width;
			height = Bounds.Height;
			minSize = width < height ? width : height;

			ret = new Point((((point.X - width / 2) / scaleXY - translateX / (minSize / width)) / (minSize * GetBaseScale()) + 1 / 2.0),
				(((point.Y - height / 2) / scaleXY - translateY / (minSize / height)) / (minSize * GetBaseScale()) + 1 / 2.0));

			return ret;
		}
		public Point ConvertFrom(Point point)
		{
			double width, height, minSize;
			Point ret = default;

			width = Bounds.Width;
			height = Bounds.Height;
			minSize = width < height ? width : height;

			// Exact inverse of ConvertTo(Point): ConvertFrom(ConvertTo(p)) returns p for any
			// non-zero scale and size.
			ret = new Point(((point.X - 1 / 2.0) * (minSize * GetBaseScale()) + translateX / (minSize / width)) * scaleXY + width / 2,
				((point.Y - 1 / 2.0) * (minSize * GetBaseScale()) + translateY / (minSize / height)) * scaleXY + height / 2);

			return ret;
		}

		public double ConvertFrom(double x)
		{
			// Maps a pixel width to normalized units through GetConvertedWidth, the opposite
			// direction from the ConvertFrom(Point) overload.
			return GetConvertedWidth(x);
		}

		public double ConvertTo(double x)
		{
			// Maps a normalized width to pixels through GetInvConvertedWidth.
			return GetInvConvertedWidth(x);
		}
		public double GetConvertedWidth(double w)
		{
			// Converting both ends of the span cancels the center and translation terms, leaving
			// w/(scaleXY*minSize*GetBaseScale). For example, minSize 400 at scale 2 turns 64 px
			// into 0.1.
			Point a = new Point(0, 0);
			Point b = new Point(w, 0);

			a = ConvertTo(a);
			b = ConvertTo(b);

			return b.X - a.X;
		}
		public double GetConvertedHeight(double h)
		{
			Point a = new Point(0, 0);
			Point b = new Point(0, h);

			a = ConvertTo(a);
			b = ConvertTo(b);

			return b.Y - a.Y;
		}
		public double GetInvConvertedWidth(double w)
		{
			// Normalized width to pixels, w*minSize*GetBaseScale*scaleXY, the inverse of
			// GetConvertedWidth.
			Point a = new Point(0, 0);
			Point b = new Point(w, 0);

			a = ConvertFrom(a);
			b = ConvertFrom(b);

			return b.X - a.X;
		}
		public double GetInvConvertedHeight(double h)
		{
			Point a = new Point(0, 0);
			Point b = new Point(0, h);

			a = ConvertFrom(a);
			b = ConvertFrom(b);

			return b.Y - a.Y;
		}

		//transformation projections
		public double ProjX(double x)
		{
			// Offset, then scale. InvProjX undoes the steps in reverse order, so
			// InvProjX(ProjX(x)) returns x while transformScaleX is non-zero.
			return (x + transformTranslateX) * transformScaleX;
		}
		public double InvProjX(double x)
		{
			return x / transformScaleX - transformTranslateX;
		}
		public double ProjY(double y)
		{
			return (y + transformTranslateY) * transformScaleY;
		}
		public double InvProjY(double y)
		{
			return y / transformScaleY - transformTranslateY;
		}
		public SKPoint Proj(SKPoint p)
		{
			return new SKPoint((float)ProjX(p.X), (float)ProjY(p.Y));
		}
		public SKPoint InvProj(SKPoint p)
		{
			return new SKPoint((float)InvProjX(p.X), (float)InvProjY(p.Y));
		}
		public double ProjW(double w)
		{
			return w * transformScaleX;
		}
		public double InvProjW(double w)
		{
			return w / transformScaleX;
		}
		public double ProjH(double h)
		{
			return h * transformScaleY;
		}
		public double InvProjH(double h)
		{
			return h / transformScaleY;
		}
		public double ProjSize(double s)
		{
			// Axis-free sizes use the mean of both scales. For example, scales 2 and 4 turn 10
			// into 30, and InvProjSize(30) gives 10 back.
			return s * (transformScaleX + transformScaleY) / 2.0;
		}
		public double InvProjSize(double s)
		{
			return s * 2 / (transformScaleX + transformScaleY);
		}

		protected virtual void OnScale()
		{
		}

		protected double GetBaseScale()
		{
			// Fraction of the smaller widget side that the normalized 0..1 range spans at scale 1,
			// shared by ConvertTo and ConvertFrom.
			double EXTRA_SCALE = 8 / 10.0;
			return EXTRA_SCALE;
		}

		public void Draw()
		{
			// Avalonia visuals must be invalidated on the UI thread. Calls from other threads are
			// posted there and return before the invalidation runs.
			if (Dispatcher.UIThread.CheckAccess())
			{
				InvalidateVisual();
			}
			else
			{
				Dispatcher.UIThread.InvokeAsync(() => {
					InvalidateVisual();
				});
			}
		}

		public partial class ToolButton
		{
			/// <summary>
			/// A button carries either a pair of images or a pair of icon names, depending on the
			/// constructor; the other pair stays null. checkedTool and highlightedTool are matched
			/// against name.
			/// </summary>
			public ToolButton(string name, SKImage image, SKImage blackImage)
			{
				this.name = name;
				this.image = image;
				this.blackImage = blackImage;
			}

			public ToolButton(string name, string iconOn, string iconOff)
			{
				this.name = name;
				this.iconOn = iconOn;
				this.iconOff = iconOff;
			}

			public string name;
			public string iconOn;
			public string iconOff;
			public SKImage image;
			public SKImage blackImage;
		}
	}
}
