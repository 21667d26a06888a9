/*
 * Timeline control handlers for zooming, scrolling, pointer, keyboard and context-menu input, plus
 * start-time and zoom setup. Most handlers take the global write lock and then change the shared
 * timing state from timeline.GetState(). TotalTicks acts as the horizontal scroll offset, Capacity
 * as ticks per pixel, Count as the vertical pixel offset and LastTicks as the playhead. After
 * changing that state, handlers call UpdateHScrollbar and Redraw. Context-menu clicks are
 * dispatched by the text of the clicked item, and unrecognized titles are turned into effect
 * plugin names.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.StripScenes;
using LSS.GUI.Timelines;
using LSS.GUI.Timelines.Editor;
using LSS.GUI.VideoScenes;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using System;
using System.Linq;
using System.Reflection;

namespace LSS.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
        /// <summary>
        /// Zooms in around the playhead when it is on screen, otherwise around the middle of the
        /// visible span, then syncs the scrollbar and repaints.
        /// </summary>
        private void zoomInButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                TimelineTool tool = timelineEditor.SelectedTool;
                long time = timeline.GetState().LastTicks;

                var rect = Bounds;
                // The visible span runs from the scroll offset plus startVisibleTime over the
                // control width times ticks per pixel. For example, TotalTicks 1000,
                // startVisibleTime 0, width 500 and Capacity 20 give 1000..11000.
                long min = timeline.GetState().TotalTicks + startVisibleTime;
                long max = timeline.GetState().TotalTicks + startVisibleTime + (long)rect.Width * timeline.GetState().Capacity;

                // With that span, a playhead at 20000 falls outside it, so the anchor becomes
                // (1000 + 11000) / 2 = 6000.
                if (time < min || max < time)
                    time = (min + max) / 2;

                // ZoomIn takes a pixel position, so the anchor time is converted through the
                // active tool.
                int x = tool.FromTime(time);

                ZoomIn(x);
                UpdateHScrollbar();
                Redraw();
            }
        }

        /// <summary>
        /// Same anchoring as the zoom-in button, but it measures the span with ContentRect and
        /// calls ZoomOut.
        /// </summary>
        private void zoomOutButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                TimelineTool tool = timelineEditor.SelectedTool;
                long time = timeline.GetState().LastTicks;

                var rect = ContentRect;
                long min = timeline.GetState().TotalTicks + startVisibleTime;
                long max = timeline.GetState().TotalTicks + startVisibleTime + (long)rect.Width * timeline.GetState().Capacity;

                if (time < min || max < time)
                    time = (min + max) / 2;

                int x = tool.FromTime(time);

                ZoomOut(x);
                UpdateHScrollbar();
                Redraw();
            }
        }

        /// <summary>
        /// Any scroll-bar drag closes an open graph window first, then applies the new position as
        /// the scroll offset.
        /// </summary>
        private void HorizontalScrollBar_Scroll(object? sender, ScrollEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (graphWindow.IsOpened)
                    CloseGraphWindow();

                OnHScrollbarMoved((int)horizontalScrollBar.Value);
            }
        }

        /// <summary>
        /// Writes the scroll-bar value into TotalTicks and repaints. The flag makes any call that
        /// arrives while one is in progress return at once, and the flag is cleared on both exit
        /// paths.
        /// </summary>
        public void OnHScrollbarMoved(int value)
        {
            if (ignoreTimePosChanged)
                return;

            ignoreTimePosChanged = true;

            long newStart = value;
            // An unchanged offset skips the repaint, but the flag must still be reset, or every
            // later call would be ignored.
            if (newStart == timeline.GetState().TotalTicks)
            {
                ignoreTimePosChanged = false;
                return;
            }

            timeline.GetState().TotalTicks = newStart;
            Redraw();


            ignoreTimePosChanged = false;
        }

        /// <summary>
        /// Index 0 switches the selected show to time-based intervals and index 1 to frame-based
        /// ones. Any other index does nothing.
        /// </summary>
        public void OnIntervalTypeChanged(int intervalTypeIndex)
        {
            ShowSelection shownTimelineSerializable;

            Timeline.TryGetSelection(out shownTimelineSerializable, timeline);

            switch (intervalTypeIndex)
            {
                case 0:
                    WindowContext.ExecuteCommand(new SetTimelineIntervalAction(shownTimelineSerializable, IntervalMode.byTime), true);

                    break;
                case 1:
                    WindowContext.ExecuteCommand(new SetTimelineIntervalAction(shownTimelineSerializable, IntervalMode.byFrame), true);

                    break;
            }
        }

        protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
        }

        /// <summary>
        /// Closes the graph window under the lock when the control leaves the visual tree, so the
        /// window is not left open without its timeline.
        /// </summary>
        protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);

            using (LockManager.Instance.WriteLock())
            {
                if (graphWindow.IsOpened)
                    graphWindow.Close();
            }
        }

        /// <summary>
        /// Recomputes the working duration after every layout pass, under the write lock.
        /// </summary>
        private void TimelineUC_LayoutUpdated(object? sender, EventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                UpdateWorkingDuration();
            }
        }

        /// <summary>
        /// Makes the timeline menu the control's current context menu before opening it.
        /// OnMenuItemTriggered reads this property to decide how "Select All" behaves.
        /// </summary>
        public void OpenTimelineContextMenu()
        {
            this.ContextMenu = this.timelineMenu;
            this.ContextMenu.Open();
        }

        /// <summary>
        /// Repainting is delegated to the GL widget. Before that widget exists, the call does
        /// nothing.
        /// </summary>
        public override void Redraw()
        {
            if (glWidget == null)
                return;

            glWidget.Redraw();
        }

        /// <summary>
        /// Routes a press by region: the top panel is ignored and the left track panel gets the
        /// click. Elsewhere it only acts while a graph window is open, closing that window when the
        /// click lands outside it.
        /// </summary>
        protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
        {
            base.OnPointerPressed(mouseEvent);

            using (LockManager.Instance.WriteLock())
            {
                var currPoint = mouseEvent.GetCurrentPoint(this);
                var mousePos = currPoint.Position;

                var right = currPoint.Properties.IsRightButtonPressed;
                var ctrlPressed = (mouseEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (mouseEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;
                var shiftPressed = (mouseEvent.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                // A right click clears the context menu and sets the track menu only when the
                // pointer is over the left panel. This decides which menu the "Select All" item
                // later acts on.
                if (right)
                {
                    this.ContextMenu = null;
                    if (leftPanel.Bounds.Contains((float)mousePos.X, (float)mousePos.Y))
                        this.ContextMenu = trackMenu;
                }


                if (topPanel.Bounds.Contains((float)mousePos.X, (float)mousePos.Y))
                {
                    return;
                }

                if (leftPanel.Bounds.Contains((float)mousePos.X, (float)mousePos.Y))
                {
                    // The left panel uses coordinates below the top panel, so the Y value is
                    // shifted up by TopPanelHeight.
                    leftPanel.MouseDown(timeline,
                        mousePos.X, mousePos.Y - TopPanelHeight,
                        right, ctrlPressed, shiftPressed);
                    return;
                }

                if (!graphWindow.IsOpened)
                    return;

                bool openGraphWindow = true;



                if (right)
                {
                    ContextMenu.PlacementRect = new Avalonia.Rect(mousePos.X, mousePos.Y, 1, 1);
                    ContextMenu.Open(this);
                    return;
                }

                var topLeft = new Avalonia.Point(0, 0);


                // Places the graph window's expected area horizontally centered on this control
                // and 20 pixels below its top edge, in screen coordinates.
                var topLeftScreen = Avalonia.VisualExtensions.PointToScreen(this, topLeft);

                var pos = new Avalonia.Point(
                    (int)(topLeftScreen.X + (Bounds.Width - graphWindow.Bounds.Width) / 2),
                    (int)(topLeftScreen.Y + 20)
                    );

                double x = pos.X;
                double y = pos.Y;
                var width = graphWindow.Bounds.Width;
                var height = graphWindow.Bounds.Height;

                // A press inside that area keeps the graph window open.
                if (x <= mousePos.X && mousePos.X < x + width
                    && y <= mousePos.Y && mousePos.Y < y + height)
                    openGraphWindow = false;


                // A press elsewhere closes the graph for the window's effect through an undoable
                // command. It also sets ignoreNextMouseEvent so the same click does not reach
                // other mouse handling.
                if (openGraphWindow)
                {
                    WindowContext.ExecuteCommand(new CloseTimeGraphAction(graphWindow.Event.Effect), false);

                    ignoreNextMouseEvent = true;
                }
            }
        }

        /// <summary>
        /// Passes pointer movement to the left panel for hover and drag while the pointer is over
        /// it, and tells the panel the pointer left otherwise. It repaints on every move.
        /// </summary>
        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);

            using (LockManager.Instance.WriteLock())
            {
                var currPoint = e.GetCurrentPoint(this);

                var mousePos = currPoint.Position;

                bool right = e.GetCurrentPoint(this).Properties.IsRightButtonPressed;
                bool ctrlPressed = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;
                bool shiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                var skRect = leftPanel.Bounds;

                if (skRect.Contains((float)mousePos.X, (float)mousePos.Y))
                {
                    leftPanel.MouseMove(timeline, mousePos.X, mousePos.Y - TopPanelHeight, right, ctrlPressed, shiftPressed);
                }
                else
                {
                    leftPanel.MouseLeave(timeline);
                }

                Redraw();
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
        }

        /// <summary>
        /// Clears the left panel's hover state when the pointer leaves the control, so no track
        /// stays highlighted.
        /// </summary>
        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);


            using (LockManager.Instance.WriteLock())
            {
                leftPanel.MouseLeave(this.timeline);
                Redraw();
            }
        }

        /// <summary>
        /// Ctrl or Meta with the wheel zooms around the playhead and Shift zooms around the mouse.
        /// A plain wheel scrolls horizontally when its X delta is larger, and vertically otherwise.
        /// </summary>
        protected override void OnPointerWheelChanged(PointerWheelEventArgs wheelEvent)
        {
            base.OnPointerWheelChanged(wheelEvent);

            using (LockManager.Instance.WriteLock())
            {
                // The configured track height sets both the total content height and the vertical
                // step, which is half a track per wheel notch.
                int NewTrackHeight = AppContext.WESettings.TrackHeight;
                int deltaTrackHeight = NewTrackHeight;

                Avalonia.Vector delta = wheelEvent.Delta;

                double deltaX = delta.X;
                double deltaY = delta.Y;

                // A zero delta on both axes changes nothing, so the method returns before any
                // state is touched or repainted.
                if (deltaX == 0 && deltaY == 0)
                    return;

                Avalonia.Rect rect = ContentRect;
                int MouseSensitive2 = WindowContext.MouseSensitive;
                int zoom = timeline.GetState().Capacity;

                bool ctrlPresssed = (wheelEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (wheelEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;
                bool shiftPresssed = (wheelEvent.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                // Uses the same anchor rule as the zoom buttons: the playhead if it is visible,
                // otherwise the midpoint of the visible span.
                if (ctrlPresssed)
                {
                    TimelineTool tool = timelineEditor.SelectedTool;
                    long time = timeline.GetState().LastTicks;

                    long min = timeline.GetState().TotalTicks + startVisibleTime;
                    long max = timeline.GetState().TotalTicks + startVisibleTime + (long)rect.Width * timeline.GetState().Capacity;

                    if (time < min || max < time)
                        time = (min + max) / 2;

                    int x = tool.FromTime(time);

                    if (0 < wheelEvent.Delta.Y)
                        ZoomIn(x);
                    else if (wheelEvent.Delta.Y < 0)
                        ZoomOut(x);

                    UpdateHScrollbar();
                    Redraw();
                    return;
                }

                if (shiftPresssed)
                {
                    if (0 < deltaY)
                        ZoomIn(mouseX);
                    else if (deltaY < 0)
                        ZoomOut(mouseX);
                }
                else
                {
                    // The content height is one row more than the track count.
                    int lines = timeline.GetTracks().Count + 1;
                    int oldTopWE = timeline.GetState().Count;

                    if (Math.Abs(deltaY) < Math.Abs(deltaX))
                    {
                        if (0 < deltaX)
                        {

                            // Scrolling right moves the offset back by MouseSensitive
                            // ticks-per-pixel steps. For example, sensitivity 10 at Capacity 20
                            // subtracts 200 ticks, clamped to the scroll bar minimum.
                            int value1 = (int)(timeline.GetState().TotalTicks - MouseSensitive2 * zoom);
                            int min = (int)horizontalScrollBar.Minimum;
                            if (value1 < min)
                                value1 = min;
                            OnHScrollbarMoved(value1);
                        }
                        else if (deltaX < 0)
                        {
                            // The opposite direction adds the same amount and clamps to the scroll
                            // bar maximum.
                            int value1 = (int)timeline.GetState().TotalTicks + MouseSensitive2 * zoom;
                            int max = (int)horizontalScrollBar.Maximum;
                            if (max < value1)
                                value1 = max;
                            OnHScrollbarMoved(value1);
                        }
                    }
                    else
                    {
                        // When every row already fits below the top panel, there is nothing to
                        // scroll, so the vertical offset is reset to 0.
                        if (lines * deltaTrackHeight <= rect.Height - TopPanelHeight)
                        {
                            timeline.GetState().Count = 0;

                            UpdateGraphWindowPosSize();

                            Redraw();
                            return;
                        }

                        if (0 < deltaY)
                        {
                            // Wheel up lowers the vertical offset by half a track height and
                            // clamps it at 0. Wheel down raises it by the same step.
                            timeline.GetState().Count -= deltaTrackHeight / 2;
                            if (timeline.GetState().Count < 0)
                                timeline.GetState().Count = 0;
                        }
                        else if (deltaY < 0)
                            timeline.GetState().Count += deltaTrackHeight / 2;
                    }

                    // Caps the offset so the last row cannot scroll above the bottom edge. For
                    // example, 5 tracks give 6 rows; at 30 px each that is 180 px, and with 120 px
                    // visible the offset is capped at 60.
                    if (lines * deltaTrackHeight - (rect.Height - TopPanelHeight) < timeline.GetState().Count)
                        timeline.GetState().Count = lines * deltaTrackHeight - (int)(rect.Height - TopPanelHeight);

                    UpdateGraphWindowPosSize();

                    // During a drag, the drag's line offset follows the scroll change, so the
                    // dragged item stays under the pointer.
                    if (mouseIsPressed)
                        mouseOffsetLine += timeline.GetState().Count - oldTopWE;

                    // Replays a mouse move to the editor with the time and line offsets applied,
                    // so an ongoing content drag updates for the new scroll position.
                    if (clickOnContent)
                        timelineEditor.MouseMove(mouseX + (int)(mouseOffsetTime / timeline.GetState().Capacity), mouseY + mouseOffsetLine, rightWasDown, ctrlPresssed, shiftPresssed);
                }

                UpdateHScrollbar();
                Redraw();
            }
        }

        /// <summary>
        /// Escape first cancels a pending paste, and only stops playback at the playhead when no
        /// paste is active. Delete goes to the graph window when one is open. Every key, handled or
        /// not, ends with a scroll-bar update and a repaint.
        /// </summary>
        public void KeyDown(Key key, bool isCtrlPressed, bool isShiftPressed)
        {
            if (key == Key.Escape)
            {
                TimelinePlayer player = AppContext.GetTimelinePlayer(timeline);

                if (timelineEditor.SelectedTool.GetType() == typeof(TimelineDropTool))
                {
                    StopPasting();
                }
                else if (player.IsPlaying)
                {
                    player.Stop(timeline.GetState().LastTicks);
                }
            }
            else if (key == Key.Delete)
            {
                if (graphWindow.IsOpened)
                    graphWindow.Delete();
                else
                    Delete();
            }
            else if (key == Key.C && isCtrlPressed)
            {
                Copy();
            }
            else if (key == Key.X && isCtrlPressed)
            {
                Cut();
            }
            else if (key == Key.V && isCtrlPressed)
            {
                PastePreview();
            }
            else if (key == Key.A && isCtrlPressed)
            {
                SelectAll();
            }

            UpdateHScrollbar();
            Redraw();
        }

        public void KeyUp(Key key, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        /// <summary>
        /// Reads a menu item's label: the first TextBlock inside a Grid header, or the header
        /// itself when it is a string. Any other header gives an empty string. OnMenuItemTriggered
        /// dispatches on this text, so changing a label changes which action runs.
        /// </summary>
        private string ExtractTitleFromMenuItem(MenuItem menuItem)
        {
            var headerText = menuItem.Header as Avalonia.Controls.Grid;
            if (headerText != null)
            {
                var textBlock = headerText.GetVisualDescendants().OfType<Avalonia.Controls.TextBlock>().FirstOrDefault();
                return textBlock?.Text ?? string.Empty;
            }

            var header = menuItem.Header as string;
            if (header != null)
            {
                return header;
            }


            return "";
        }

        /// <summary>
        /// Cancels any mouse interaction in the editor when the timeline menu opens, so a drag
        /// started before the menu does not continue behind it.
        /// </summary>
        private void TimelineContextMenu_Opened(object? sender, EventArgs e)
        {
            if (!timelineMenu.IsVisible)
                return;

            using (LockManager.Instance.WriteLock())
                Editor.CancelMouseInteraction();
        }

        private async void ContextMenu_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            MenuItem? menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            {
                OnMenuItemTriggered(ExtractTitleFromMenuItem(menuItem));
            }


        }

        /// <summary>
        /// Runs the action matching a menu label. Any title without its own branch is treated as an
        /// effect to insert. The method repaints afterwards unless a branch returned early.
        /// </summary>
        private void OnMenuItemTriggered(string itemTitle)
        {
            var ws = ApplicationController.GetInstance().Context.Workspace;

            // Edit opens the scene editor for the first selected event, but only when its effect
            // is exactly a SceneEffect. The editor type depends on whether the scene is a strip
            // scene or a video scene.
            if (itemTitle == "Edit")
            {
                var events = MainWindowModel.SelectedEvents;
                if (events.Count == 0)
                    return;
                Effect? effect = events[0].Effect;
                if (effect == null)
                    return;

                if (effect.GetType() == typeof(SceneEffect))
                {
                    SceneEffect t = (SceneEffect)effect;
                    var scene = t.Scene;

                    if (scene is LedStripScene)
                    {
                        LedStripScene s = (scene as LedStripScene);

                        StripSceneWindow form = new StripSceneWindow(s);
                        form.OpenDialog(this.ParentWindow, true);

                        // Saving the scene is routed through SceneWindow_Saved to the parent
                        // window under the write lock.
                        form.SceneSaved += SceneWindow_Saved;
                    }
                    else if (scene is VideoScene)
                    {
                        VideoScene s = (scene as VideoScene);

                        VideoSceneWindow form = new VideoSceneWindow(s);
                        form.OpenDialog(this.ParentWindow, true);

                        form.SceneSaved += SceneWindow_Saved;
                    }
                }
            }
            else if (itemTitle == "Delete")
                Delete();
            else if (itemTitle == "Copy")
                Copy();
            else if (itemTitle == "Cut")
                Cut();
            else if (itemTitle == "Paste")
                PastePreview();
            else if (itemTitle == "Select All")
            {
                // The current context menu shows whether the click came from the timeline area or
                // the track panel. In the track panel, only events on the last highlighted track
                // are selected.
                if (this.ContextMenu == timelineMenu)
                    SelectAll();
                else
                    SelectAllEventsOnTrack(leftPanel.LastHighlightedLine);
            }
            else if (itemTitle == "Insert Track Above")
            {
                // PrioritizeTopLayers reverses the track order, so "above" means index + 1. For
                // example, with track 3 highlighted, the new track goes to index 4, or to index 3
                // when the flag is off.
                if (ApplicationController.GetInstance().Context.PrioritizeTopLayers)
                    InsertTrack(leftPanel.LastHighlightedLine + 1);
                else
                    InsertTrack(leftPanel.LastHighlightedLine);
            }
            else if (itemTitle == "Insert Track Bellow")
            {
                if (ApplicationController.GetInstance().Context.PrioritizeTopLayers)
                    InsertTrack(leftPanel.LastHighlightedLine);
                else
                    InsertTrack(leftPanel.LastHighlightedLine + 1);
            }
            else if (itemTitle == "Move Up")
            {
                // Moving a track follows the same reversal: up is +1 when top layers are
                // prioritized and -1 otherwise. Move Down is the mirror.
                if (ApplicationController.GetInstance().Context.PrioritizeTopLayers)
                    MoveTrack(leftPanel.LastHighlightedLine, leftPanel.LastHighlightedLine + 1);
                else
                    MoveTrack(leftPanel.LastHighlightedLine, leftPanel.LastHighlightedLine - 1);
            }
            else if (itemTitle == "Move Down")
            {
                if (ApplicationController.GetInstance().Context.PrioritizeTopLayers)
                    MoveTrack(leftPanel.LastHighlightedLine, leftPanel.LastHighlightedLine - 1);
                else
                    MoveTrack(leftPanel.LastHighlightedLine, leftPanel.LastHighlightedLine + 1);
            }
            else if (itemTitle == "Copy graph")
                CopyGraph();
            else if (itemTitle == "Paste graph")
                PasteGraph();
            else if (itemTitle == "Open graph")
            {
                // Opens the graph of the first selected event only. With no selection, nothing
                // happens.
                var events = timelineEditor.MainWindowModel.SelectedEvents;
                if (events.Count > 0)
                {
                    WindowContext.ExecuteCommand(new OpenTimeGraphAction(events[0].Effect), false);
                }
            }
            else if (itemTitle == "Default graph")
                CreateDefaultGraph();
            else if (itemTitle == "Enter" || itemTitle == "Stop")
            {
                PlayStop();
            }
            else if (itemTitle == "Clock")
            {
                // Nothing happens when the clock player is already active. Otherwise the show's
                // index in the workspace list is used to stop the show and switch its source to
                // the clock synchronizer in one composite command.
                TimelinePlayer player = AppContext.GetTimelinePlayer(timeline);
                if (player.GetType() == typeof(ClockPlayer))
                    return;
                var clockTimeline = timeline.GetShow();
                if (clockTimeline != null)
                {
                    int index = ws.WEShows.IndexOf(clockTimeline);

                    ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(new StopShowAction(0, true), new SetPlayerSourceAction(index, typeof(ClockSynchronizer), ""), true, ""), ActionKind.None, true, false);
                }
            }
            else if (itemTitle == "Add marker")
            {
                AddMarkerOnPreviewTime();
            }
            else
            {
                // Maps menu labels to the plugin names that CreatePlugin looks up in the executing
                // assembly. Other titles are passed on unchanged.
                if (itemTitle == "Shape")
                    itemTitle = "BasicShapes";
                else if (itemTitle == "Editor")
                    itemTitle = "EditorEffect";
                else if (itemTitle == "Gradient")
                    itemTitle = "ColorChanger";
                else if (itemTitle == "Highlight points")
                    itemTitle = "HighlightPoints";
                else if (itemTitle == "Wave")
                    itemTitle = "Wave";
                else if (itemTitle == "Open / close")
                    itemTitle = "OpenClose";
                else if (itemTitle == "Brightness")
                    itemTitle = "Brightness";

                var efect = PluginUtils.CreatePlugin(itemTitle, typeof(Effect), Assembly.GetExecutingAssembly()) as Effect;
                // A plugin that is not an Effect is not inserted. The current Shift and Ctrl state
                // of the parent window is passed on to the preview insert.
                if (efect != null)
                    InsertPreview(efect, ParentWindow.IsShiftPressed, ParentWindow.IsCtrlPressed, "Insert effect");
            }

            Redraw();
        }

        private void SceneWindow_Saved(SceneAddress sceneAddress, SceneItem origScene, SceneItem newScene)
        {
            using (LockManager.Instance.WriteLock())
            {
                ParentWindow.OnSceneChanged(sceneAddress, origScene, newScene);
            }
        }


        /// <summary>
        /// True only when a timeline is set and a parent event exists, which means this control
        /// shows the inner timeline of a scene event.
        /// </summary>
        bool IsTimelineOfSceneEvent()
        {
            if (this.timeline == null)
                return false;

            return this.parentEvent != null;
        }

        /// <summary>
        /// For a scene event's timeline, playback starts at the parent event's time and the visible
        /// start is the earliest clip time; with no clips, that value stays long.MaxValue. For
        /// other timelines, playback starts at the range start and the visible start is 0.
        /// </summary>
        public void UpdateStartTime()
        {
            if (IsTimelineOfSceneEvent())
            {
                long minTime = long.MaxValue;
                foreach (var ev in timeline.GetClips())
                {
                    long currTime = ev.Time;
                    if (currTime < minTime)
                        minTime = currTime;
                }

                startPlayingTime = parentEvent.Time;
                startVisibleTime = minTime;
            }
            else
            {
                startPlayingTime = timeline.GetRangeStart();
                startVisibleTime = 0;
            }
        }

        /// <summary>
        /// Resets the renderer's highlights, moves the mouse time and the playhead to
        /// startPlayingTime, and scrolls back to offset 0 with range start 0.
        /// </summary>
        public void ResetHighlightTime()
        {
            ApplicationController.GetInstance().Context.RenderingContext.GetRenderer().ResetHighlightedIndexes(timeline);
            ApplicationController.GetInstance().Context.RenderingContext.GetRenderer().SetMouseTime(startPlayingTime);
            timeline.SetRangeStart(0);
            timeline.GetState().TotalTicks = 0;
            timeline.GetState().LastTicks = startPlayingTime;
        }

        /// <summary>
        /// Fits the whole duration into the content width. The duration is the range end when
        /// custom durations are allowed, otherwise end minus start. A zero duration or an unchanged
        /// zoom leaves everything as it is.
        /// </summary>
        public void UpdateZoom()
        {
            if (timeline == null)
                return;

            var duration = CanCustomChangingDuration ? timeline.GetRangeEnd() : timeline.GetEnd() - timeline.GetStart();

            if (duration == 0)
                return;

            var rect = ContentRect;
            int zoom = GetMinimalZoom(duration, (int)rect.Width);

            if (zoom == timeline.GetState().Capacity)
                return;

            // ZoomToX takes a scale factor, the inverse of ticks per pixel, and keeps the
            // playhead's pixel position fixed.
            ZoomToX(1.0f / zoom, timelineEditor.SelectedTool.FromTime(timeline.GetState().LastTicks));

            UpdateHScrollbar();
        }

        /// <summary>
        /// Returns the first entry of possibleZooms whose width times zoom exceeds the duration
        /// plus 10%, or the last entry if none does. For example, 10000 ticks in 500 px needs more
        /// than 11000 / 500 = 22 ticks per pixel. A zero duration returns the default capacity of a
        /// new TimingState, and an empty zoom list returns 1.
        /// </summary>
        public int GetMinimalZoom(long duration, int windowWidth)
        {
            int zoom;

            if (duration == 0)
            {
                var tl = new TimingState();
                return tl.Capacity;
            }

            zoom = 1;
            for (int i = 0; i < possibleZooms.Length; i++)
            {
                var z = possibleZooms[i];
                zoom = z;
                if (duration * 11 / 10 < windowWidth * z)
                    break;
            }

            return zoom;
        }
    }
}
