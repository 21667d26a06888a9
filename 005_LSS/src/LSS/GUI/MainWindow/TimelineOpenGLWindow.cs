/*
 * Avalonia control that hosts the timeline drawing and routes pointer input and drag-and-drop into
 * the owning TimelineUC. Each pointer handler takes the global write lock, does nothing outside
 * edit mode, and shifts window coordinates by the left panel width and top panel height, so
 * TimelineUC gets content-relative positions. A press inside the top panel sets pressedOnTopPanel,
 * which sends the following moves and the release to the top panel in raw window coordinates until
 * that release clears the flag. Rendering copies the timeline and window model under the read lock
 * and draws from those copies after releasing it.
 */
using System.Text.Json;
using System;
using Avalonia.Input;
using Avalonia.Media;
using SkiaSharp;
using System.Collections.Generic;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
    public class TimelineOpenGLWindow : ChildGLWidget
    {
        /// <summary>
        /// Records whether the pointer moved between press and release; a right-button release with
        /// no movement opens the context menu.
        /// </summary>
        bool isMouseMoving = false;
        /// <summary>
        /// Captured at press and reused by the move and release events of the same gesture.
        /// </summary>
        bool isRightButtonPressed = false;
        /// <summary>
        /// Keeps a gesture that began on the top panel routed there until release.
        /// </summary>
        bool pressedOnTopPanel = false;

        /// <summary>
        /// Shared by all instances and subtracted, together with the panel offsets, from every
        /// pointer position sent to TimelineUC.
        /// </summary>
        static double cursorCorrectionX;
        static double cursorCorrectionY;

        TimelineUC timelineUC;

        public TimelineUC TimelineUC
        {
            get
            {
                return timelineUC;
            }
            // The swap happens under the write lock so it cannot land in the middle of a locked
            // handler; assigning the same instance does nothing.
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    if (timelineUC == value)
                        return;

                    timelineUC = value;
                }
            }
        }
        public TimelineOpenGLWindow() : base()
        {
            // A non-null background lets the control receive pointer events over empty areas; the
            // alpha of 01 keeps it almost invisible.
            Background = SolidColorBrush.Parse("#01010101");
        }
        
        protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
        {
            base.OnPointerPressed(mouseEvent);

            using (LockManager.Instance.WriteLock())
            {
                if (!ApplicationController.GetInstance().Context.EditMode)
                    return;

                var point = mouseEvent.GetCurrentPoint(this);

                // Meta counts as Ctrl, so the Command key works like Control.
                bool isCtrlPressed = (mouseEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control
                    || (mouseEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                bool isShiftPressed = (mouseEvent.KeyModifiers & KeyModifiers.Shift)
                    == KeyModifiers.Shift;

                // A double click goes to MouseDoubleClick and is redrawn at once, and the
                // single-press routing below is skipped.
                if (mouseEvent.ClickCount == 2)
                {
                    isRightButtonPressed = point.Properties.IsRightButtonPressed;

                    timelineUC.MouseDoubleClick
                    (
                        point.Position.X - cursorCorrectionX - timelineUC.LeftPanelWidth,
                        point.Position.Y - cursorCorrectionY - timelineUC.TopPanelHeight,
                        isRightButtonPressed,
                        isCtrlPressed,
                        isShiftPressed
                    );

                    timelineUC.Redraw();
                    mouseEvent.Handled = true;
                }
                else
                {
                    isRightButtonPressed = point.Properties.IsRightButtonPressed;
                    // Top panel bounds are in window coordinates, so the raw point is tested and
                    // passed on without the panel offsets.
                    if (timelineUC.TopPanel.Bounds.Contains((float)point.Position.X, (float)point.Position.Y))
                    {
                        timelineUC.TopPanel.MouseDown(point.Position.X, point.Position.Y,
                            isRightButtonPressed, isCtrlPressed, isShiftPressed);

                        pressedOnTopPanel = true;
                        mouseEvent.Handled = true;

                        return;
                    }

                    timelineUC.MouseDown(
                        point.Position.X - cursorCorrectionX - timelineUC.LeftPanelWidth,
                        point.Position.Y - cursorCorrectionY - timelineUC.TopPanelHeight,
                        isRightButtonPressed,
                        isCtrlPressed,
                        isShiftPressed);
                }

                // Reset on each press routed to TimelineUC; a top-panel press returns before
                // reaching it.
                isMouseMoving = false;
            }
        }

        protected override void OnPointerMoved(PointerEventArgs mouseEvent)
        {
            base.OnPointerMoved(mouseEvent);

            using (LockManager.Instance.WriteLock())
            {
                if (!ApplicationController.GetInstance().Context.EditMode)
                    return;

                var point = mouseEvent.GetCurrentPoint(this);

                bool isCtrlPressed = (mouseEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control
                    || (mouseEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                bool isShiftPressed = (mouseEvent.KeyModifiers & KeyModifiers.Shift)
                    == KeyModifiers.Shift;

                // Moves during a top-panel gesture always count as movement, so releasing one
                // never opens the context menu.
                if (pressedOnTopPanel)
                {
                    timelineUC.TopPanel.MouseMove(point.Position.X, point.Position.Y,
                        isRightButtonPressed, isCtrlPressed, isShiftPressed);

                    isMouseMoving = true;
                    mouseEvent.Handled = true;

                    return;
                }

                // TimelineUC reports whether this counts as movement, which decides on release
                // whether the context menu opens.
                isMouseMoving = timelineUC.MouseMove(
                point.Position.X - cursorCorrectionX - timelineUC.LeftPanelWidth,
                point.Position.Y - cursorCorrectionY - timelineUC.TopPanelHeight,
                isRightButtonPressed, isCtrlPressed, isShiftPressed, true);
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs mouseEvent)
        {
            base.OnPointerReleased(mouseEvent);

            using (LockManager.Instance.WriteLock())
            {
                if (!ApplicationController.GetInstance().Context.EditMode)
                    return;

                var point = mouseEvent.GetCurrentPoint(this);

                bool isCtrlPressed = (mouseEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control
                    || (mouseEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                bool isShiftPressed = (mouseEvent.KeyModifiers & KeyModifiers.Shift)
                    == KeyModifiers.Shift;

                // Ends a top-panel gesture and clears the flag so the next press is routed afresh.
                if (pressedOnTopPanel)
                {
                    timelineUC.TopPanel.MouseUp(point.Position.X, point.Position.Y,
                        isRightButtonPressed, isCtrlPressed, isShiftPressed);

                    pressedOnTopPanel = false;
                    mouseEvent.Handled = true;
                }
                else
                {
                    timelineUC.MouseUp(
                      point.Position.X - cursorCorrectionX - timelineUC.LeftPanelWidth,
                      point.Position.Y - cursorCorrectionY - timelineUC.TopPanelHeight,
                      isRightButtonPressed, isCtrlPressed, isShiftPressed);
                }

                // A right click that did not move opens the timeline context menu after the
                // release has been passed on.
                if (isRightButtonPressed && !isMouseMoving)
                    timelineUC.OpenTimelineContextMenu();

                isMouseMoving = false;
            }
        }

        /// <summary>
        /// Only cloned data is drawn, so pointer handlers waiting for the write lock are not held
        /// up for the whole paint.
        /// </summary>
        public override void OnRender(SKCanvas canvas)
        {  
            TimelineUC timelineUC = null;
            Timeline displayTimeline = null;
            MainWindowModel windowModel = null;

            using (LockManager.Instance.ReadLock())
            {
                // Nothing is drawn unless the main window is the last opened window.
                if (AppContext.LastOpenedWindow is not MainWindow) return;

                timelineUC = (TimelineUC)FindParenByType(typeof(TimelineUC));
                displayTimeline = timelineUC.Timeline?.Clone();
                if (displayTimeline == null || timelineUC.MainWindowModel == null) return;

                // The clone gets the live timeline's show attached, so the copy reaches the same
                // show.
                displayTimeline.AttachShow(timelineUC.Timeline.GetShow());
                windowModel = timelineUC.MainWindowModel.Clone();
            }


            // not to hole locker
            timelineUC.Draw(this, canvas, displayTimeline, windowModel);
        }

        /// <summary>
        /// Builds a one-clip timeline from the dragged scene item and hands its clips to TimelineUC
        /// as the drag selection. Returns false outside edit mode or when no timeline is loaded.
        /// </summary>
        public bool StartDragging(int mouseX, int mouseY, IDataObject dragingObject, bool isCtrlPressed, bool isShiftPressed)
        {
            if (!ApplicationController.GetInstance().Context.EditMode)
                return false;

            // The drag payload is text holding a JSON SceneAddress, used to look the item up in
            // the workspace banks.
            var address = (SceneAddress)JsonSerializer.Deserialize(dragingObject.GetText(), typeof(SceneAddress), (JsonSerializerOptions)null);

            if (timelineUC.Timeline == null) return false;

            SceneItem item = ApplicationController.GetInstance().Context.Workspace.WEBanks.FindItem(address);
            SceneEffect effect = new SceneEffect(item);

            Timeline timeline = new Timeline();

            // The clip starts at 0 and lasts the item's duration, or 1000 when that duration is
            // zero or negative.
            timeline.AddClip(effect, 0, 0L, 0L < item.Duration ? item.Duration : 1000L);

            // When TimelineUC allows it, the range end moves to the end of the new clip.
            if (timelineUC.CanAutoChangingDuration)
                timeline.SetRangeEnd(timeline.GetLatestClipEnd());

            List<TimelineEvent> selectedElements = new List<TimelineEvent>();
            
            foreach (var element in timeline.GetClips())
                selectedElements.Add(element);

            // The undo label is "Insert " followed by the effect name.
            timelineUC.StartDragging(mouseX, mouseY, selectedElements,
                isCtrlPressed, isShiftPressed, "Insert " + effect.Name);

            selectedElements.Clear();

            timelineUC.MouseMove(mouseX, mouseY, false, isCtrlPressed, isShiftPressed, false);
            timelineUC.Redraw();

            return true;
        }

        public void MoveDragging(int mouseX, int mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            if (!ApplicationController.GetInstance().Context.EditMode)
                return;

            // time is mouseX times MsPerPixel plus StartTime plus VisibleTime, floored at 0; step
            // 10, x 30 and an offset of 500 give 800. Ctrl flips the grid setting, so snapping
            // happens when exactly one of the two is on.
            int step = timelineUC.Timeline.GetState().MsPerPixel;
            long ms = timelineUC.Timeline.GetState().StartTime + timelineUC.VisibleTime;
            var time = Math.Max((long)mouseX * step + ms, 0L);

            if (isCtrlPressed ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                time = timelineUC.GetSnapTime(time);

            timelineUC.MouseMove(mouseX, mouseY, false, isCtrlPressed, isShiftPressed, false);
        }

        /// <summary>
        /// Finishes the drop through the editor's MouseUp with an empty name, then redraws; the
        /// payload is not read again.
        /// </summary>
        public void StopDragging(int mouseX, int mouseY, IDataObject dragingObject, bool isCtrlPressed, bool isShiftPressed)
        {
            if (!ApplicationController.GetInstance().Context.EditMode)
                return;

            if (timelineUC.Timeline == null) return;
            string name = "";
            timelineUC.Editor.MouseUp(mouseX, mouseY, false, isCtrlPressed, isShiftPressed, name);
            timelineUC.Redraw();
        }

        /// <summary>
        /// Ends the editor's drag without the edit-mode check the other drag methods make.
        /// </summary>
        public void StopDragging()
        {
            if (timelineUC.Timeline == null) return;
            timelineUC.Editor.StopDragging();
        }
    }
}
