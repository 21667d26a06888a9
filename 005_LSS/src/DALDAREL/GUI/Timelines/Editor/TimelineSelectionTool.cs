/*
 * Rubber-band selection for the timeline editor. A left-button press records the anchor point and
 * the current scroll position. Each move then rebuilds the rectangle between the anchor and the
 * pointer, asks the base class which events it touches, and replaces the editor's effect selection
 * with theirs through one composite command. Release resets the drag. Draw paints the rectangle
 * only while the tool holds the mouse, and shifts it by how far the timeline has scrolled since
 * the press.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using LSS.GUI.MainWindow;

namespace LSS.GUI.Timelines.Editor
{
    public class TimelineSelectionTool : TimelineTool
    {
        /// <summary>
        /// Latest pointer position during a drag; Draw uses it as the moving corner of the
        /// rectangle.
        /// </summary>
        int mouseOffsetX;
        int mouseOffsetY;
        
        /// <summary>
        /// Anchor point of the press; together with mouseOffsetX/Y it spans the selection
        /// rectangle.
        /// </summary>
        int mouseStartX;
        int mouseStartY;
        
        /// <summary>
        /// Scroll position captured at press time, in the same units Draw computes later (x in
        /// pixels, y as the timeline's Line value), so the difference between them is the scroll
        /// since the press.
        /// </summary>
        int scrollOffsetX;
        int scrollOffsetY;
        
        /// <summary>
        /// Position of each hit event within its own track's clip list, rebuilt on every move;
        /// indexes from different tracks share this one list.
        /// </summary>
        List<int> selectedEventsIndexes = new List<int>();

        
        public TimelineSelectionTool()
        {
            // Init runs the base Init first, which clears the editor reference, so Editor has to
            // be assigned after construction and before any mouse handler runs.
            Init();
        }
        
        protected override void Init()
        {
            base.Init();
            
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            
            mouseStartX = 0;
            mouseStartY = 0;
            
            scrollOffsetX = 0;
            scrollOffsetY = 0;
        }

        protected override void Deinit()
        {
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            
            mouseStartX = 0;
            mouseStartY = 0;
            
            scrollOffsetX = 0;
            scrollOffsetY = 0;
            
            // Selection state is cleared before the base Deinit drops the editor reference.
            selectedEventsIndexes.Clear();
            
            base.Deinit();
        }

        public override void ClearSelection()
        {
            base.ClearSelection();
            
            selectedEventsIndexes.Clear();
            
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            
            mouseStartX = 0;
            mouseStartY = 0;
            
            scrollOffsetX = 0;
            scrollOffsetY = 0;
        }
        
        public override bool CanUse(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            // Right-button presses are left to other handling; any left press is accepted wherever
            // it lands.
            if(isRightButtonPressed)
                return false;

            return true;
        }
        
        public override void MouseDown(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if(isRightButtonPressed)
                return;
                
            var timeline = editor.Timeline;
            
            selectedEventsIndexes.Clear();
            
            mouseOffsetX = x;
            mouseOffsetY = y;
            
            mouseStartX = x;
            mouseStartY = y;
            
            // Timeline scroll time converted to pixels by dividing by ZoomTime, the time per
            // pixel: X=2000, VisibleTime=0 and ZoomTime=10 give 200. Draw recomputes the same
            // value to get the scroll delta.
            scrollOffsetX = (int)((timeline.GetState().X + editor.Window.VisibleTime) / timeline.GetState().ZoomTime);
            scrollOffsetY = timeline.GetState().Line;
        }

        public override void MouseMove(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if(isRightButtonPressed)
                return;
                
            mouseOffsetX = x;
            mouseOffsetY = y;
            
            // Normalize the corners so that dragging up or left works: start (100,50) with the
            // pointer at (40,80) gives x 40..100 and y 50..80.
            int x1 = Math.Min(mouseStartX, x), 
                x2 = Math.Max(mouseStartX, x), 
                y1 = Math.Min(mouseStartY, y), 
                y2 = Math.Max(mouseStartY, y);
            
            var events = GetEventsOnMouse(x1, y1, x2, y2);
            selectedEventsIndexes.Clear();
            
            foreach(var ev in events)
                selectedEventsIndexes.Add( ev.Timeline.GetClips().IndexOf(ev) );
                
            var prj = ApplicationController.GetInstance().Context.Workspace;
            
            var command = new CompositeCommand();
            
            var selectedEffects = new List<Effect>();
            foreach(var ev in events)
                selectedEffects.Add(ev.Effect);
                
            // Each move replaces the whole selection with the events currently inside the
            // rectangle, so shrinking the rectangle deselects events again. The command from
            // GenSelBankCmdIfNeeded and the SelectEffectsAction run together as one command
            // labelled Select effects.
            editor.WindowContext.ExecuteCommand(new CompositeCommand(
                editor.GenSelBankCmdIfNeeded(selectedEffects), new SelectEffectsAction(selectedEffects), true, "Select effects"
                ), false);
        }

        public override void MouseUp(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if(isRightButtonPressed)
            {
                base.MouseUp(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }

            // Release clears the drag coordinates but keeps the scroll offsets until the next
            // press or ClearSelection.
            editor.Window.Redraw();
            
            selectedEventsIndexes.Clear();
            
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            
            mouseStartX = 0;
            mouseStartY = 0;
        }
        
        public override void Reset()
        {
            selectedEventsIndexes.Clear();
            
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            
            mouseStartX = 0;
            mouseStartY = 0;
        }
        
        public override void Draw(SKCanvas canvas, Timeline timeline, MainWindowModel windowModel, bool toolIsCaptured)
        {
            // The rectangle is drawn only while this tool has captured the mouse.
            if(toolIsCaptured == false)
                return;

            // Scroll delta since the press: the current scroll in pixels minus the value stored in
            // MouseDown. For example, stored 200 and now 230 shift both corners 30 pixels left,
            // which keeps the rectangle on the content.
            float x1 = (timeline.GetState().X + editor.Window.VisibleTime) / timeline.GetState().ZoomTime;
            x1 -= scrollOffsetX;
            
            // Change in the timeline's Line value since the press; it is subtracted from both y
            // coordinates.
            int y1 = timeline.GetState().Line;
            y1 -= scrollOffsetY;
            
            // Half-transparent red outline, 2 pixels wide; the using declaration disposes the
            // paint when Draw returns.
            using var paint = new SKPaint
            {   
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 2,
                Color = new SKColor(255, 0, 0, 127)
            };
            
            editor.ConvertY(mouseStartY);
            editor.ConvertY(mouseOffsetY);
            
            canvas.DrawRect(new SKRect(mouseStartX - x1, mouseStartY - y1, mouseOffsetX - x1, mouseOffsetY - y1), paint);
        }
    }
}
