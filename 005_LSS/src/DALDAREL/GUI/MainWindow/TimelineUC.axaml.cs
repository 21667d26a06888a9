/*
 * Handles user input for the timeline control: zoom buttons, the horizontal scrollbar, pointer and
 * wheel events, keyboard shortcuts and context-menu commands. It turns that input into changes of
 * the timeline's timing state or into commands run through WindowContext and ApplicationHost. The
 * shared state is timeline.GetTimingState(): elapsedTicks is the horizontal offset in ticks,
 * frameLimit works as ticks per pixel (width times frameLimit gives a span in ticks), frameCount
 * is the vertical offset in pixels, and lastTicks is the time zooms anchor to. Most handlers take
 * LockManager's write lock, change that state, then call UpdateHScrollbar and Redraw.
 * UpdateStartTime stores the startPlayingTime and startVisibleTime fields that ResetHighlightTime
 * and the zoom anchoring read, so it needs to run before them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using LSS;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI;
using LSS.GUI.StripScenes;
using LSS.GUI.Timelines;
using LSS.GUI.Timelines.Editor;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using NP.Utilities;
using SkiaSharp;
using LSS.GUI.VideoScenes;
using System.ComponentModel;

namespace LSS.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
        /// <summary>
        /// Zooms around lastTicks when that time lies within the visible span, otherwise around the
        /// middle of the span. The selected tool converts that time to an x coordinate. Example:
        /// elapsedTicks 1000, startVisibleTime 0, a width of 500 px and frameLimit 10 give a span
        /// of 1000 to 6000 ticks; a lastTicks of 8000 falls outside it, so the anchor becomes 3500.
        /// </summary>
        private void zoomInButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                TimelineTool timelineTool = timelineEditor.SelectedTool;

                long time = timeline.GetTimingState().lastTicks;
                long startTime = timeline.GetTimingState().elapsedTicks + startVisibleTime;
                long endTime = timeline.GetTimingState().elapsedTicks + startVisibleTime +
                               (long) Bounds.Width * timeline.GetTimingState().frameLimit;
                if (time < startTime || endTime < time)
                    time = (startTime + endTime) / 2;

                int mouseSensitive = timelineTool.FromTime(time);
                
                ZoomIn(mouseSensitive);
                UpdateHScrollbar();
                Redraw();
            }
        }

        /// <summary>
        /// Mirrors the zoom-in handler and uses the same anchor choice, but takes the visible width
        /// from ContentRect and then calls ZoomOut.
        /// </summary>
        private void zoomOutButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                TimelineTool timelineTool = timelineEditor.SelectedTool;

                long time = timeline.GetTimingState().lastTicks;
                long startTime = timeline.GetTimingState().elapsedTicks + startVisibleTime;
                long endTime = timeline.GetTimingState().elapsedTicks + startVisibleTime +
                               (long) ContentRect.Width * timeline.GetTimingState().frameLimit;
                if (time < startTime || endTime < time)
                    time = (startTime + endTime) / 2;

                int mouseSensitive = timelineTool.FromTime(time);
                
                ZoomOut(mouseSensitive);
                UpdateHScrollbar();
                Redraw();
            }
        }
        
        private void HorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // An open graph window is closed before the offset changes. Vertical wheel
                // scrolling instead repositions it through UpdateGraphWindowPosSize.
                if (graphWindow.IsOpened)
                    CloseGraphWindow();

                OnHScrollbarMoved((int)horizontalScrollBar.Value);
            }
        }
        
        /// <summary>
        /// Writes the scrollbar value straight into elapsedTicks, so the scrollbar's units are
        /// ticks. The wheel handler also calls this method, passing values it has already clamped
        /// to the scrollbar range.
        /// </summary>
        public void OnHScrollbarMoved(int value)
        {
            // ignoreTimePosChanged guards against re-entry while the offset is being applied; a
            // nested call returns without doing anything.
            if (ignoreTimePosChanged)
                return;
            
            ignoreTimePosChanged = true;

            long newMaximumVisibleTime = value;

            // An unchanged offset clears the guard and skips the redraw.
            if (newMaximumVisibleTime == timeline.GetTimingState().elapsedTicks)
            {
                ignoreTimePosChanged = false;
                return;
            }

            timeline.GetTimingState().elapsedTicks = newMaximumVisibleTime;

            Redraw();

            ignoreTimePosChanged = false;
        }

        /// <summary>
        /// Index 0 sets linear interval mode and index 1 sets ease-in-out on the current selection;
        /// any other index is ignored.
        /// </summary>
        public void OnIntervalTypeChanged(int intervalTypeIndex)
        {
            Timeline.TryGetSelection(out ShowSelection selection, timeline);

            switch (intervalTypeIndex)
            {
                case 0:
                    WindowContext.ExecuteCommand(new SetTimelineIntervalAction(selection, DurationMode.Linear), true);
                    break;
                case 1:
                    WindowContext.ExecuteCommand(new SetTimelineIntervalAction(selection, DurationMode.EaseInOut), true);
                    break;
            }
        }
        
        #region Controller

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            // Closes an open graph window when the control leaves the visual tree, holding the
            // write lock like the other graph-window changes.
            using (LockManager.Instance.WriteLock())
            {
                if (graphWindow.IsOpened)
                    graphWindow.Close();
            }
        }

        /// <summary>
        /// Runs on every layout pass, so the working duration follows size changes of the control.
        /// </summary>
        private void TimelineUC_LayoutUpdated(object? sender, EventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                UpdateWorkingDuration();
            }
        }

        public void OpenTimelineContextMenu()
        {
            // Assigning timelineMenu here matters beyond opening it: the Select All command checks
            // which menu is current to choose between selecting everything and selecting a single
            // track.
            ContextMenu = timelineMenu;
            ContextMenu.Open();
        }

        public override void Redraw()
        {
            // glWidget is null until the rendering surface exists, and redraw requests made before
            // then are dropped.
            if (glWidget == null)
                return;

            glWidget.Redraw();
        }

        protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
        {
            base.OnPointerPressed(mouseEvent);

            using (LockManager.Instance.WriteLock())
            {
                PointerPoint mouseKeys = mouseEvent.GetCurrentPoint(this);

                bool isRightButtonPressed = mouseKeys.Properties.IsRightButtonPressed;
                bool modifyingBounds = (mouseEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (mouseEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta; // On macOS, Cmd is reported as Meta instead of Control
                bool cloning = (mouseEvent.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                // A right-click first clears the context menu and restores trackMenu only when the
                // pointer is over the left panel, so right-clicks elsewhere show no track menu.
                if (isRightButtonPressed)
                {
                    ContextMenu = null;
                    if (leftPanel.Bounds.Contains((float)mouseKeys.Position.X, (float)mouseKeys.Position.Y))
                        ContextMenu = trackMenu;
                }

                // Clicks in the top panel end here, after the context-menu choice above has
                // already been made.
                if (topPanel.Bounds.Contains((float)mouseKeys.Position.X, (float)mouseKeys.Position.Y))
                    return;
                
                // The left panel receives y relative to its own content, which is why
                // TopPanelHeight is subtracted.
                if (leftPanel.Bounds.Contains((float)mouseKeys.Position.X, (float)mouseKeys.Position.Y))
                    leftPanel.MouseDown(timeline, mouseKeys.Position.X, mouseKeys.Position.Y - TopPanelHeight, isRightButtonPressed, modifyingBounds, cloning);
                else if (graphWindow.IsOpened)
                {
                    bool closeWindow = true;
                    if (isRightButtonPressed)
                    {
                        ContextMenu.PlacementRect = new Rect(mouseEvent.GetCurrentPoint(this).Position.X,
                            mouseEvent.GetCurrentPoint(this).Position.Y, 1, 1);
                        ContextMenu.Open(this);
                        return;
                    }
                    
                    // The graph window's rectangle is taken to be centered horizontally over this
                    // control and 20 px below its top in screen coordinates. The press position is
                    // compared against that rectangle, and a press inside it keeps the window
                    // open.
                    Rect contentPosOnScreen = Bounds;
                    PixelPoint contPoint = this.PointToScreen(new Point(0,0));
                    var (x, y) = ((int) (contPoint.X + (contentPosOnScreen.Width - graphWindow.Bounds.Width) / 2), (int) (contPoint.Y + 20));
                    (int X, int Y) point = (x, y);
                    int textBoxPosX = point.X;
                    int textBoxPosY = point.Y;
                    double width = graphWindow.Bounds.Width;
                    double height = graphWindow.Bounds.Height;
                    
                    if (textBoxPosX <= mouseKeys.Position.X && mouseKeys.Position.X < textBoxPosX + width && textBoxPosY <= mouseKeys.Position.Y &&
                        mouseKeys.Position.Y < textBoxPosY + height)
                        closeWindow = false;

                    // Any other press closes the graph window through a command and sets
                    // ignoreNextMouseEvent.
                    if (closeWindow)
                    {
                        WindowContext.ExecuteCommand(new CloseTimeGraphAction(graphWindow.Event.Effect), false);
                        ignoreNextMouseEvent = true;
                    }
                }
            }
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            
            using (LockManager.Instance.WriteLock())
            {
                PointerPoint mouseKeys = e.GetCurrentPoint(this);

                Point lastMouseOffset = mouseKeys.Position;
                bool isRightButtonPressed = e.GetCurrentPoint(this).Properties.IsRightButtonPressed;
                bool modifyingBounds = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta; // On macOS, Cmd is reported as Meta instead of Control
                bool cloning = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                // Inside the left panel the move is forwarded with y shifted by TopPanelHeight.
                // Outside the panel, MouseLeave is called on every move, and the control is
                // redrawn in both cases.
                if (leftPanel.Bounds.Contains((float)mouseKeys.Position.X,
                        (float)mouseKeys.Position.Y))
                    leftPanel.MouseMove(timeline, lastMouseOffset.X, lastMouseOffset.Y - TopPanelHeight,
                        isRightButtonPressed, modifyingBounds, cloning);
                else leftPanel.MouseLeave(timeline);

                Redraw();
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);
            using (LockManager.Instance.WriteLock())
            {
                leftPanel.MouseLeave(timeline);
                Redraw();
            }
        }

        /// <summary>
        /// Ctrl or Cmd with the wheel zooms around lastTicks, or around the middle of the visible
        /// span. Shift zooms around the last stored mouseX. A plain wheel scrolls horizontally when
        /// the X delta dominates, otherwise vertically through frameCount.
        /// </summary>
        protected override void OnPointerWheelChanged(PointerWheelEventArgs wheelEvent)
        {
            using (LockManager.Instance.WriteLock())
            {
                int trackHeight = AppContext.WESettings.TrackHeight;
                Vector wheelDelta = wheelEvent.Delta;
                double eventDeltaX = wheelDelta.X, eventDeltaY = wheelDelta.Y;

                // When both deltas are zero nothing changes, and the method returns before the
                // scrollbar update and redraw.
                if (eventDeltaX == 0 && eventDeltaY == 0)
                    return;

                Rect contentVisibleRegion = ContentRect;

                int mouseSensitive = WindowContext.MouseSensitive;

                int timelineScale = timeline.GetTimingState().frameLimit;

                bool modifyingBounds = (wheelEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (wheelEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta; // On macOS, Cmd is reported as Meta instead of Control
                bool cloning = (wheelEvent.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                if (modifyingBounds)
                {
                    TimelineTool timelineTool = timelineEditor.SelectedTool;

                    long time = timeline.GetTimingState().lastTicks;
                    long startTime = timeline.GetTimingState().elapsedTicks + startVisibleTime;
                    long endTime = timeline.GetTimingState().elapsedTicks + startVisibleTime +
                                   (long) contentVisibleRegion.Width *
                                   timeline.GetTimingState().frameLimit;
                    if (time < startTime || endTime < time)
                        time = (startTime + endTime) / 2;

                    int mouseEventX = timelineTool.FromTime(time);
                    if (0 < wheelDelta.Y)
                        ZoomIn(mouseEventX);
                    else if (wheelDelta.Y < 0)
                        ZoomOut(mouseEventX);
                }
                else if (cloning)
                {
                    if (0 < wheelDelta.Y)
                        ZoomIn(mouseX);
                    else if (wheelDelta.Y < 0)
                        ZoomOut(mouseX);
                }
                else
                {
                    int newZoom;

                    int loadedEventCount = timeline.GetTracks().Count + 1;
                    int oldStartLine = timeline.GetTimingState().frameCount;
                    // Horizontal scrolling moves by mouseSensitive times frameLimit ticks, which
                    // is mouseSensitive pixels. Example: mouseSensitive 5 and frameLimit 100 give
                    // a step of 500 ticks, so from elapsedTicks 300 a positive X delta yields
                    // -200, which is clamped to the scrollbar Minimum.
                    if (Math.Abs(eventDeltaY) < Math.Abs(eventDeltaX))
                    {
                        if (0 < eventDeltaX)
                        {
                            newZoom = (int)(timeline.GetTimingState().elapsedTicks - mouseSensitive * timelineScale);
                            int min = (int)horizontalScrollBar.Minimum;
                            if (newZoom < min)
                                newZoom = min;
                            OnHScrollbarMoved(newZoom);
                        }
                        else if (eventDeltaX < 0)
                        {
                            newZoom = (int)timeline.GetTimingState().elapsedTicks + (mouseSensitive * timelineScale);
                            int max = (int)horizontalScrollBar.Maximum;
                            if (max < newZoom)
                                newZoom = max;
                            OnHScrollbarMoved(newZoom);
                        }
                    }
                    else
                    {
                        // When all rows fit, vertical scrolling is disabled: frameCount is reset
                        // to 0 and the method returns early, skipping UpdateHScrollbar and the
                        // final redraw. Example: 4 tracks give loadedEventCount 5, which at
                        // trackHeight 40 is 200 px; that fits in a 300 px region with a 30 px top
                        // panel, which leaves 270 px.
                        if (loadedEventCount * trackHeight <= contentVisibleRegion.Height - TopPanelHeight)
                        {
                            timeline.GetTimingState().frameCount = 0;
                            UpdateGraphWindowPosSize();
                            Redraw();
                            return;
                        }

                        // Each vertical step is half a track height. Scrolling up stops at 0, and
                        // scrolling down is bounded by the check below.
                        if (0 < eventDeltaY)
                        {
                            timeline.GetTimingState().frameCount -= trackHeight / 2;
                            if (timeline.GetTimingState().frameCount < 0)
                                timeline.GetTimingState().frameCount = 0;
                        }
                        else if (eventDeltaY < 0)
                        {
                            timeline.GetTimingState().frameCount += trackHeight / 2;
                        }
                    }

                    // Caps frameCount so that the last row ends at the bottom of the visible area.
                    // Example: 200 px of rows in 150 px of visible height allows at most 50. This
                    // check also runs after horizontal scrolling.
                    if (loadedEventCount * trackHeight -
                        (contentVisibleRegion.Height - TopPanelHeight) <
                        timeline.GetTimingState().frameCount)
                        timeline.GetTimingState().frameCount =
                            loadedEventCount * trackHeight - (int)(contentVisibleRegion.Height - TopPanelHeight);

                    // The graph window follows the vertical offset.
                    UpdateGraphWindowPosSize();

                    // While a button is held, mouseOffsetLine absorbs the change in frameCount, so
                    // a drag keeps its row offset relative to the scrolled content.
                    if (mouseIsPressed)
                        mouseOffsetLine +=
                            timeline.GetTimingState().frameCount -
                            oldStartLine;

                    // A drag that started on the content is replayed at the pointer position
                    // shifted by the stored offsets, with mouseOffsetTime converted from ticks to
                    // pixels by dividing by frameLimit. This makes the dragged item move with the
                    // scroll even when the pointer stays still.
                    if (clickOnContent)
                        timelineEditor.MouseMove(
                            mouseX +
                            (int)(mouseOffsetTime / timeline.GetTimingState().frameLimit),
                            mouseY + mouseOffsetLine, rightWasDown, modifyingBounds, cloning);
                }

                UpdateHScrollbar();
                Redraw();
            }
        }

        /// <summary>
        /// Escape cancels a pending paste while the drop tool is selected, otherwise it stops a
        /// playing player at lastTicks. Delete goes to the graph window when that window is open.
        /// The Ctrl shortcuts check only isCtrlPressed, and isShiftPressed is not read. Every key,
        /// handled or not, ends with a scrollbar update and a redraw.
        /// </summary>
        public void KeyDown(Key key, bool isCtrlPressed, bool isShiftPressed)
        {
            if (key == Key.Escape)
            {
                TimelinePlayer player = AppContext.TimelinePlayer(timeline);
                // The exact type comparison means a subclass of TimelineDropTool does not count as
                // pasting.
                if (timelineEditor.SelectedTool.GetType() == typeof(TimelineDropTool))
                    StopPasting();
                else if (player.IsPlaying)
                    player.Stop(timeline.GetTimingState().lastTicks);
            }
            else if (key == Key.Delete)
            {
                if (graphWindow.IsOpened)
                    graphWindow.Delete();
                else Delete();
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
        /// The returned title is what OnMenuItemTriggered dispatches on, so the header text must
        /// match the case labels there exactly. A Grid header yields the text of its first
        /// TextBlock descendant. Any other header that is not a string yields an empty string,
        /// which matches no case and falls through to the effect lookup.
        /// </summary>
        private string ExtractTitleFromMenuItem(MenuItem menuItem)
        {
            if (menuItem.Header is Grid grid)
            {
                var textBlock = grid.GetVisualDescendants().OfType<TextBlock>().FirstOrDefault();
                string? text = textBlock?.Text;
                return text ?? string.Empty;
            }

            if (menuItem.Header is string textHeader)
            {
                return textHeader;
            }

            return "";
        }

        private void TimelineContextMenu_Opened(object? sender, EventArgs e)
        {
            // Only the timeline menu cancels the editor's mouse interaction, so a drag in progress
            // does not continue behind that menu.
            if (!timelineMenu.IsVisible)
                return;

            using (LockManager.Instance.WriteLock())
            {
                Editor.CancelMouseInteraction();
            }
        }

        private async void ContextMenu_Click(object? sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem item))
                return;

            string itemTitle = ExtractTitleFromMenuItem(item);
            OnMenuItemTriggered(itemTitle);
        }

        /// <summary>
        /// Dispatches on the display title. Cases that return early, such as an empty selection or
        /// a player that already is a clock player, skip the final Redraw. Titles that are not
        /// listed are treated as effect names.
        /// </summary>
        private void OnMenuItemTriggered(string itemTitle)
        {
            var workspace = ApplicationHost.GetInstance().Context.Workspace;

            switch (itemTitle) 
            {
                case "Edit":
                {
                    IAvaloniaReadOnlyList<TimelineEvent> selectedEvents = this.MainWindowModel.SelectedEvents;
                    if (selectedEvents.Count == 0)
                        return;
                    
                    EffectBase effect = selectedEvents[0].Effect;
                    if (effect == null)
                        return;

                    // The exact type check excludes subclasses of SceneEffect. Strip scenes and
                    // video scenes each get their own editor dialog, whose SceneSaved event is
                    // routed to SceneWindow_Saved; other scene types are ignored.
                    if (effect.GetType() == typeof(SceneEffect))
                    {
                        SceneEffect sevEffect = (SceneEffect)effect;
                        if (sevEffect.Scene is StripScene2 stripScene)
                        {
                            StripSceneWindow stripSceneWindow = new StripSceneWindow(stripScene);
                            stripSceneWindow.OpenDialog(ParentWindow, true);
                            stripSceneWindow.SceneSaved += SceneWindow_Saved;
                        }
                        else if (sevEffect.Scene is VideoScene videoScene)
                        {
                            VideoSceneWindow videoSceneWindow = new VideoSceneWindow(videoScene);
                            videoSceneWindow.OpenDialog(ParentWindow, true);
                            videoSceneWindow.SceneSaved += SceneWindow_Saved;
                        }
                    }

                    break;
                }
                case "Delete":
                {
                    Delete();
                    break;
                }
                case "Copy":
                {
                    Copy();
                    break;
                }
                case "Cut":
                {
                    Cut();
                    break;
                }
                case "Paste":
                {
                    PastePreview();
                    break;
                }
                case "Select All":
                {
                    // The current ContextMenu tells which menu was used: the timeline menu selects
                    // everything, while the track menu selects only the events on the last
                    // highlighted track.
                    if (this.ContextMenu == timelineMenu)
                        SelectAll();
                    else SelectAllEventsOnTrack(leftPanel.LastHighlightedLine);
                    break;
                }
                case "Insert Track Above":
                {
                    if (ApplicationHost.GetInstance().Context.PrioritizeTopLayers)
                        InsertTrack(leftPanel.LastHighlightedLine + 1);
                    else
                        InsertTrack(leftPanel.LastHighlightedLine);
                    break;
                }
                case "Insert Track Bellow":
                {
                    if (ApplicationHost.GetInstance().Context.PrioritizeTopLayers)
                        InsertTrack(leftPanel.LastHighlightedLine);
                    else
                        InsertTrack(leftPanel.LastHighlightedLine + 1);
                    break;
                }
                case "Move Up":
                {
                    if (ApplicationHost.GetInstance().Context.PrioritizeTopLayers)
                        MoveTrack(leftPanel.LastHighlightedLine, leftPanel.LastHighlightedLine + 1);
                    else
                        MoveTrack(leftPanel.LastHighlightedLine, leftPanel.LastHighlightedLine - 1);
                    break;
                }
                case "Move Down":
                {
                    if (ApplicationHost.GetInstance().Context.PrioritizeTopLayers)
                        MoveTrack(leftPanel.LastHighlightedLine, leftPanel.LastHighlightedLine - 1);
                    else
                        MoveTrack(leftPanel.LastHighlightedLine, leftPanel.LastHighlightedLine + 1);
                    break;
                }
                case "Copy graph":
                {
                    CopyGraph();
                    break;
                }
                case "Paste graph":
                {
                    PasteGraph();
                    break;
                }
                case "Open graph":
                {
                    var selected = timelineEditor.MainWindowModel.SelectedEvents;
                    if (selected.Count != 0)
                        WindowContext.ExecuteCommand(new OpenTimeGraphAction(selected[0].Effect), false);
                    break;
                }
                case "Default graph":
                {
                    CreateDefaultGraph();
                    break;
                }
                // Both titles toggle playback through PlayStop.
                case "Enter":
                case "Stop":
                {
                    PlayStop();
                    break;
                }
                case "Clock":
                {
                    TimelinePlayer player = AppContext.TimelinePlayer(timeline);
                    
                    // Nothing happens, not even the redraw, when the player already is a
                    // ClockPlayer.
                    if (player.GetType() == typeof(ClockPlayer))
                        return;

                    var timelineContainer = timeline.GetScenePreview();
                    if (timelineContainer != null)
                    {
                        // Stopping the show and switching the player source to ClockSynchronizer
                        // run as one MultiCommand2 for the show at the preview's index in WEShows.
                        // Without a scene preview, no command is executed.
                        int index = workspace.WEShows.IndexOf(timelineContainer);

                        ApplicationHost.GetInstance().ExecuteCommand(
                            new MultiCommand2(new StopShowAction(0L, true), new SetPlayerSourceAction(index, typeof(ClockSynchronizer), ""), true, ""),
                            ActionKind.None, true, false);
                    }
                    
                    break;
                }
                case "Add marker":
                {
                    AddMarkerOnPreviewTime();
                    break;
                }
                 
                default:
                {
                    // Maps display titles to plugin names. Wave and Brightness map to themselves,
                    // and unlisted titles are passed on unchanged.
                    switch (itemTitle)
                    {
                        case "Shape":
                        {
                            itemTitle = "BasicShapes";
                            break;
                        }
                        case "Editor":
                        {
                            itemTitle = "EditorEffect";
                            break;
                        }
                        case "Gradient":
                        {
                            itemTitle = "ColorChanger";
                            break;
                        }
                        case "Highlight points":
                        {
                            itemTitle = "HighlightPoints";
                            break;
                        }
                        case "Wave":
                        {
                            itemTitle = "Wave";
                            break;
                        }
                        case "Open / close":
                        {
                            itemTitle = "OpenClose";
                            break;
                        }
                        case "Brightness":
                        {
                            itemTitle = "Brightness";
                            break;
                        }
                    }
                    
                    // The plugin is created by name as an EffectBase from the executing assembly,
                    // and a null result inserts nothing.
                    var eventEffect =
                        (EffectBase)PluginUtils.CreatePlugin(itemTitle, typeof(EffectBase), Assembly.GetExecutingAssembly());
                    
                    if (eventEffect != null)
                    {
                        // The preview insert uses the window's current Shift and Ctrl states.
                        InsertPreview(eventEffect, ParentWindow.IsShiftPressed, ParentWindow.IsCtrlPressed, "Insert effect");
                    }
                    break;
                }
            }

            Redraw();
        }
        
        private void SceneWindow_Saved(SceneKey sceneAddress, Scene origScene, Scene newScene)
        {
            // Takes the write lock, like the input handlers, before ParentWindow applies the scene
            // change.
            using (LockManager.Instance.WriteLock())
            {
                ParentWindow.OnSceneChanged(sceneAddress, origScene, newScene);
            }
        }
        
        #endregion        
        
        /// <summary>
        /// True only when a timeline is set and a parent event exists, that is, for a scene event's
        /// inner timeline.
        /// </summary>
        private bool IsTimelineOfSceneEvent()
        {
            if (timeline == null)
                return false;
            
            return parentEvent != null;
        }
        
        /// <summary>
        /// For a scene event's timeline, playback starts at the parent event's time and the visible
        /// range starts at the earliest event time; with no events that minimum stays
        /// long.MaxValue. Otherwise playback starts at the highlighted time.
        /// </summary>
        public void UpdateStartTime()
        {
            if (IsTimelineOfSceneEvent())
            {
                long minTrackStartTime = long.MaxValue;
                foreach (TimelineEvent ev in timeline.GetEvents())
                {
                    if (ev.Time < minTrackStartTime)
                       minTrackStartTime = ev.Time;
                }
                
                startPlayingTime = parentEvent.Time;
                startVisibleTime = minTrackStartTime;
            }
            else
            {
                startPlayingTime = timeline.GetHighlightedTime();
                startVisibleTime = 0;       // Если дело происходит в обычном таймлайне, то сбрасываем это в ноль.
            }
        }
        
        /// <summary>
        /// Uses the startPlayingTime last stored by UpdateStartTime, so that method should run
        /// first. Resets the highlight and the horizontal offset to 0 and moves lastTicks to the
        /// playing start.
        /// </summary>
        public void ResetHighlightTime()
        {
            ApplicationHost.GetInstance().Context.RenderingContext.GetAllowPointers().AllowPointersOnTimeline(timeline);
            ApplicationHost.GetInstance().Context.RenderingContext.GetAllowPointers().AllowPointersAtTime(startPlayingTime);
            
            timeline.SetHighlightedTime(0L);

            timeline.GetTimingState().elapsedTicks = 0L;

            timeline.GetTimingState().lastTicks = startPlayingTime;
        }

        /// <summary>
        /// Fits the zoom to the selection length when custom duration changes are allowed,
        /// otherwise to the work range. A zero duration or an unchanged frameLimit returns without
        /// zooming or touching the scrollbar. The new scale, 1 divided by zoom, is applied around
        /// the x position of lastTicks.
        /// </summary>
        public void UpdateZoom()
        {
            if (timeline == null) 
                return;

            long duration = CanCustomChangingDuration ? timeline.GetSelectionLength() : timeline.GetWorkEndTime() - timeline.GetWorkStartTime();
            if (duration == 0)
                return;

            int zoom = GetMinimalZoom(duration, (int) ContentRect.Width);
            if (zoom == timeline.GetTimingState().frameLimit)
                return;

            ZoomToX(1f / zoom, timelineEditor.SelectedTool.FromTime(timeline.GetTimingState().lastTicks));
            UpdateHScrollbar();
        }

        /// <summary>
        /// Returns the first entry of possibleZooms, in array order, for which the window width
        /// times that entry exceeds the duration plus 10 percent. If no entry does, it returns the
        /// last entry, and it returns 1 if the array is empty. Example: a duration of 10000 and a
        /// width of 1000 need an entry above 11, since 11000 must be less than 1000 times zoom.
        /// </summary>
        public int GetMinimalZoom(long duration, int windowWidth)
        {
            int i;
            int zoom;
            // A zero duration returns the frameLimit of a freshly constructed FrameTimingState.
            if (duration == 0)
            {
                FrameTimingState timingState = new FrameTimingState();
                return timingState.frameLimit;
            }


            zoom = 1;
            for (i = 0; i < possibleZooms.Length; i++)
            {
                zoom = possibleZooms[i];
                if (duration * 11 / 10 < windowWidth * zoom)
                    break;
            }

            return zoom;
        }
    }
}
