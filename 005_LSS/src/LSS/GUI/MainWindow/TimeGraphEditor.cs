/*
 * Edits and draws the selected time graph of a timeline event inside a graph control. Setting
 * Event caches, for each graph of the effect, a value range and a translate/zoom pair, and
 * OnSelectedGraph copies the selected graph's entries into fields that ConvertPoint and
 * InvConvertPoint use to map between normalized graph coordinates and pixels. MouseDown hit-tests
 * keys and curve handles in pixel space; MouseMove and MouseUp pass the pointer to MouseProcess,
 * which clamps it, can snap it, and submits a cloned graph as an edit command through the window
 * context, flagging the edit made on release. Draw paints either a value grid, the filled curve,
 * keys and handles, or, for graphs without a Y axis, a bar with frame markers. Event must be set
 * before any member that reads the selected graph.
 */
using System.Collections.Generic;
using System;
using System.Timers;
using Avalonia;
using LSS.Data.Timelines;
using LSS.GUI.Controls;
using FenbeRa.Mathematics;

namespace LSS.GUI.MainWindow;

public class TimeGraphEditor
{
    /// <summary>
    /// Which part a press grabbed. Nothing makes drags do nothing, Main moves the selected key's
    /// center, and Left and Right move the two handles of the curve segment that starts at the
    /// selected key.
    /// </summary>
    public enum Captured
    {
        Nothing,
        Main,
        Left,
        Right
    }

    /// <summary>
    /// Index of the selected key in the selected graph; -1 means none, and the accessors below
    /// check for it before reading a key. Init and Deinit set it to 0, not -1.
    /// </summary>
    private int selectedPoint;
    /// <summary>
    /// Set by MouseDown only when the nearest target lies within half the mouse sensitivity;
    /// MouseProcess branches on it, and MouseUp and StopMouseMoving reset it to Nothing.
    /// </summary>
    private Captured capturedType;
    /// <summary>
    /// Last pointer position from any mouse handler, kept even for right-button events;
    /// OutsideMovingTimer_Elapsed replays it through MouseMove.
    /// </summary>
    private double mouseX;
    private double mouseY;
    private double pressMouseX;
    private double pressMouseY;
    /// <summary>
    /// Distance from the grabbed target's screen position to the press position; MouseProcess
    /// subtracts it so the target keeps its offset under the pointer instead of jumping onto it.
    /// </summary>
    private double mouseOffsetX;
    private double mouseOffsetY;
    private double mouseMovingOffsetY;
    /// <summary>
    /// isPressed is true from a left press until release or StopMouseMoving, and
    /// UpdateZoomAndTranslate merges the captured range only while it is set; pointIsDragging is
    /// set by MouseMove and tells MouseUp to submit the release edit.
    /// </summary>
    private bool isPressed;
    private bool pointIsDragging;
    /// <summary>
    /// Value range that dragged centers and handles are clamped to; OnSelectedGraph loads it per
    /// graph from capturedYRanges and the outside timer extends it tick by tick.
    /// </summary>
    private double capturedMinY;
    private double capturedMaxY;
    /// <summary>
    /// Taken from graphWindow.Context in Init and null when Init gets no window.
    /// </summary>
    private WindowContext context;
    private TimelineGraphUC graphWindow;
    private TimelineEvent event_;
    private double width;
    private double height;
    /// <summary>
    /// translateY is the graph value drawn on the bottom edge of the plot and zoomY the fraction of
    /// plot height taken by one value unit; ConvertPoint shows how both are applied.
    /// </summary>
    private double translateY;
    private double zoomY;
    private double repeat;
    
    /// <summary>
    /// MouseMove, MouseUp and StopMouseMoving start and stop movingOutsideTimer; Init replaces
    /// outsideMovingTimer with a 20 ms timer wired to OutsideMovingTimer_Elapsed.
    /// </summary>
    private Timer movingOutsideTimer = new Timer();
    private Timer outsideMovingTimer = new Timer();
    /// <summary>
    /// Per-graph caches filled by the Event setter and keyed by graph snapshot: capturedYRanges
    /// holds Point(minY, maxY) and translateAndZooms holds Point(translateY, zoomY).
    /// </summary>
    Dictionary<TimeGraphCurve, Point> capturedYRanges = new Dictionary<TimeGraphCurve, Point>();
    Dictionary<TimeGraphCurve, Point> translateAndZooms = new Dictionary<TimeGraphCurve, Point>();

    public TimeGraphEditor(TimelineGraphUC graphWindow)
    {
        // Init wires the timer and resets all state; event_ stays null until Event is assigned.
        Init(graphWindow);
    }
    
    public TimelineGraphUC GraphWindow => graphWindow;
    public TimelineUC TimelineUC => graphWindow?.TimelineUC;
    public TimelineEvent Event 
    { 
        get => event_;
        set
        {
            // Assigning the event already shown keeps the caches and the current view.
            if (event_ == value)
                return;
            
            
            // Both caches are cleared first so no entry from the previous event's graphs survives.
            capturedYRanges.Clear();
            translateAndZooms.Clear();

            event_ = value;
            
            for (int i = 0; i < event_.Effect.GraphsCount; i++)
            {
                var timeGraph = event_.Effect.GetGraph(i).CreateSnapshot();

                // GetStep serves as a lower bound unless it equals -1e6, when 0 is used, and
                // GetOffset as an upper bound unless it equals 1e6, when 1 is used; a graph with
                // values in [0.2, 0.8] and both bounds at those values gets the range [0, 1].
                var minY = Math.Min(timeGraph.GetMinimum(), timeGraph.GetStep() == -1e6 ? 0 : timeGraph.GetStep());
                var maxY = Math.Max(timeGraph.GetMaximum(), timeGraph.GetOffset() == 1e6 ? 1 : timeGraph.GetOffset());

                capturedYRanges.Add(timeGraph, new Point(minY, maxY));

                // The division by zpp cancels the range width, so xp ends up equal to minY.
                // Example: minY -1, maxY 3 gives zpp 0.25 and xp -1, so -1 lands on the bottom
                // edge and 3 on the top edge.
                var xp = minY / (maxY - minY);

                var zpp = 1 / (maxY - minY);

                xp /= zpp;
                    
                translateAndZooms.Add(timeGraph, new Point(xp, zpp));
                
            }
            
            // The order matters: OnSelectedGraph reads the caches just filled, and
            // UpdateZoomAndTranslate works from the fields OnSelectedGraph loaded.
            OnSelectedGraph();
            UpdateZoomAndTranslate();
            
        }
    }
    /// <summary>
    /// Grid step for values: scans an ascending list and returns the last entry for which height *
    /// zoomY / entry is still at least 8. It is used for snapping in GetSnapY and for the legend
    /// lines in GetLegendsY.
    /// </summary>
    public double ResolutionY
    {
        get
        {
            List<double> resolutions = new List<double>();

            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();

            // The second list is used when the display unit, taken as an int, is a nonzero
            // multiple of 6; otherwise the default list applies. Both lists ascend, which the
            // early break in the scan relies on.
            if ((int)timeGraph.GetDisplayUnit() % 6 == 0 && (int)timeGraph.GetDisplayUnit() != 0)
            {
                //6 divider
                resolutions.Add(5.555555555555555e-07);
                resolutions.Add(2.777777777777778e-06);
                resolutions.Add(5.555555555555556e-06);
                resolutions.Add(2.777777777777778e-05);
                resolutions.Add(5.555555555555556e-05);
                resolutions.Add(0.0002777777777777778);
                resolutions.Add(0.0005555555555555556);
                resolutions.Add(0.002777777777777778);
                resolutions.Add(0.005555555555555556);
                resolutions.Add(0.03333333333333333);
                resolutions.Add(0.06666666666666667);
                resolutions.Add(0.3333333333333333);
                resolutions.Add(1);
                resolutions.Add(3);
                resolutions.Add(6);
                resolutions.Add(12);
                resolutions.Add(30);
                resolutions.Add(180);
                resolutions.Add(360);
                resolutions.Add(1800);
                resolutions.Add(3600);
                resolutions.Add(18000);
                resolutions.Add(36000);
                resolutions.Add(180000);
                resolutions.Add(360000);
                resolutions.Add(1800000);
            }
            else
            {
                //original divider
                resolutions.Add(1e-6);
                resolutions.Add(5e-6);
                resolutions.Add(1e-5);
                resolutions.Add(5e-5);
                resolutions.Add(1e-4);
                resolutions.Add(5e-4);
                resolutions.Add(1e-3);
                resolutions.Add(5e-3);
                resolutions.Add(1e-2);
                resolutions.Add(5e-2);
                resolutions.Add(1e-1);
                resolutions.Add(5e-1);
                resolutions.Add(1);
                resolutions.Add(2);
                resolutions.Add(5);
                resolutions.Add(10);
                resolutions.Add(20);		
                resolutions.Add(50);	
                resolutions.Add(100);	
                resolutions.Add(500);	
                resolutions.Add(1000);		
                resolutions.Add(5000);	
                resolutions.Add(10000);	
                resolutions.Add(50000);	
                resolutions.Add(100000);	
                resolutions.Add(500000);	
                resolutions.Add(1000000);
            }

            // Starts at the smallest default entry and is returned as is if even the first entry
            // fails the test.
            double res = 1e-6;

            double displayFrameDuration = 8;
            for (int i = 0; i < resolutions.Count; i++)
            {
                double resolution = resolutions[i];
                // Example with the default list, height 200 and zoomY 1: for 20, 200 / 20 = 10 is
                // not below 8, so res becomes 20; for 50, 200 / 50 = 4 is below 8, so the scan
                // stops and returns 20.
                if (displayFrameDuration > height * zoomY / resolution)
                    break;
            
                res = resolution;
            }

            resolutions.Clear();                          
            return res;
            
        }
    }
    
    public double ZoomY => zoomY;
    public double TranslateY => translateY;
    /// <summary>
    /// Half of the MouseSensitive value of the timeline's WindowContext, the same ratio MouseDown
    /// uses as its hit radius.
    /// </summary>
    public double Margin => GraphWindow.TimelineUC.WindowContext.MouseSensitive / 2.0;


    /// <summary>
    /// Minimum and maximum read from the selected channel directly, without the fallbacks the Event
    /// setter applies.
    /// </summary>
    public double SelectedGraphMinY
    {
        get
        {
            TimeGraphChannel timeGraph = event_.Effect.SelectedGraph;
            return timeGraph.GetMinimum();
        }
    }

    public double SelectedGraphMaxY
    {
        get
        {
            TimeGraphChannel timeGraph = event_.Effect.SelectedGraph;
            return timeGraph.GetMaximum();
        }
    }

    /// <summary>
    /// Returns CurveHandles.Unset when no key is selected, otherwise the selected key of a fresh
    /// snapshot.
    /// </summary>
    public CurveHandles SelectedGraphPoint
    {
        get
        {
            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();

            if (selectedPoint == -1)
                return CurveHandles.Unset;
            return timeGraph.GetKey(selectedPoint);
        }
    }
    /// <summary>
    /// SelectedPointIndex and SelectedPoint both write selectedPoint directly, with no command and
    /// no redraw.
    /// </summary>
    public int SelectedPointIndex
    {
        get => selectedPoint;
        set
        {
            if (selectedPoint == value) return;
            
            selectedPoint = value;
        }
    }

    public long SelectedPointTime
    {
        get
        {
            if (selectedPoint == -1)
                return 0;
            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();        

            CurveHandles graphPoint = timeGraph.GetKey(selectedPoint);

            // Key X is a fraction of the event duration: Time 1000, Duration 400 and X 0.25 give
            // 1100. This getter rounds, while the two neighbour getters below truncate through the
            // cast.
            long time = event_.Time + (long)Math.Round(graphPoint.Center.X * event_.Duration);

            return time;
        }
    }

    public long PrevSelPointTime
    {
        get
        {
            if (selectedPoint == -1)
                return 0;
            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();        

            // For the first key the event start stands in for the previous key's time.
            if (selectedPoint <= 0)
                return event_.Time;

            CurveHandles graphPoint = timeGraph.GetKey(selectedPoint - 1);

            long time = event_.Time + (long)(graphPoint.Center.X * event_.Duration);

            return time;
        }
    }

    public long NextSelPointTime
    {
        get
        {
            if (selectedPoint == -1)
                return 0;
            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();        

            // For the last key the event end stands in for the next key's time.
            if (timeGraph.GetPointCount() - 1 <= selectedPoint)
                return event_.Time + event_.Duration;

            CurveHandles graphPoint = timeGraph.GetKey(selectedPoint + 1);

            long time = event_.Time + (long)(graphPoint.Center.X * event_.Duration);
            
            return time;
        }
    }
    
    public double SelectedPointY
    {
        get
        {
            if (selectedPoint == -1)
                return 0;
            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();        

            CurveHandles graphPoint = timeGraph.GetKey(selectedPoint);
            return graphPoint.Center.Y;
        }
        set
        {
            if (selectedPoint == -1)
                return;
            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();        

            CurveHandles graphPoint = timeGraph.GetKey(selectedPoint);

            if (graphPoint.Center.Y == value)
                return;
        
            // Writes the new Y into the snapshot keeping X and then redraws; unlike drags, this
            // goes through no command.
            timeGraph.SetPoint(selectedPoint, new Point(graphPoint.Center.X, value));
            graphWindow.Redraw();
        }
    }

    /// <summary>
    /// Returns GetCenter, the factor ConvertPoint scales X by and the value SetRepeat changes.
    /// </summary>
    public double Repeat
    {
        get
        {
            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();   

            return timeGraph.GetCenter();
        }
    }

    public int SelectedPoint
    {
        get => selectedPoint;
        set
        {
            if (selectedPoint == value)
                return;
            
            selectedPoint = value;
        }
    }

    public string RepeatType
    {
        get
        {
            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();	
			
            // Maps the end outside type to the labels RepeatTypes offers; any other type yields an
            // empty string.
            if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.Original)
                return "Original";
            if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.Constant)
                return "Constant";
            if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.Repeat)
                return "Repeat";
            if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.InverseRepeat)
                return "Inverse repeat";
            
            return "";
        }
        set
        {
            
            // Each branch returns without redrawing if the type is already set; otherwise it
            // issues a ChangeTimeGraphAction that copies scale, center, step, offset and start
            // type and replaces only the end type. Nothing is issued when context is null or a
            // command is processing, and an unknown label changes nothing but still redraws.
            TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();
            if (value == "Original")
            {
                if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.Original)
                    return;

                if (context != null && !context.IsCommandProcessing())
                    context.ExecuteCommand(new ChangeTimeGraphAction(timeGraph, timeGraph.GetScale(), timeGraph.GetCenter(), timeGraph.GetStep(), timeGraph.GetOffset(), timeGraph.GetStartOutsideType(), TimeGraphOutsideType.Original, "Set original timing for " + timeGraph.Title), false);
            }
            else
            if (value == "Constant")
            {
                if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.Constant)
                    return;
                if (context != null && !context.IsCommandProcessing())
                    context.ExecuteCommand(new ChangeTimeGraphAction(timeGraph, timeGraph.GetScale(), timeGraph.GetCenter(), timeGraph.GetStep(), timeGraph.GetOffset(), timeGraph.GetStartOutsideType(), TimeGraphOutsideType.Constant, "Set repeat constant for " + timeGraph.Title), false);
            }
            else
            if (value == "Repeat")
            {
                if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.Repeat)
                    return;
                if (context != null && !context.IsCommandProcessing())
                    context.ExecuteCommand(new ChangeTimeGraphAction(timeGraph, timeGraph.GetScale(), timeGraph.GetCenter(), timeGraph.GetStep(), timeGraph.GetOffset(), timeGraph.GetStartOutsideType(), TimeGraphOutsideType.Repeat, "Set repeat normal for " + timeGraph.Title), false);
            }
            else
            if (value == "Inverse repeat")
            {
                if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.InverseRepeat)
                    return;
                if (context != null && !context.IsCommandProcessing())
                    context.ExecuteCommand(new ChangeTimeGraphAction(timeGraph, timeGraph.GetScale(), timeGraph.GetCenter(), timeGraph.GetStep(), timeGraph.GetOffset(), timeGraph.GetStartOutsideType(), TimeGraphOutsideType.InverseRepeat, "Set repeat inverse for " + timeGraph.Title), false);
            }

            if (graphWindow != null)
                graphWindow.Redraw();
        }
    }

    /// <summary>
    /// Builds a new dictionary on each read; keys and values are the four labels the RepeatType
    /// setter accepts.
    /// </summary>
    public Dictionary<string, string> RepeatTypes
    {
        get
        {
            Dictionary<string, string> repeatTypes = new Dictionary<string, string>();
			
            repeatTypes.Add("Constant", "Constant");
            repeatTypes.Add("Repeat", "Repeat");
            repeatTypes.Add("Inverse repeat", "Inverse repeat");
            repeatTypes.Add("Original", "Original");
			
            return repeatTypes;
        }
        
    }

    
    public void Init(TimelineGraphUC graphWindow)
    {
        width = 0;
        height = 0;

        // Creates a new 20 ms timer and hooks the handler; Deinit unhooks the same handler.
        outsideMovingTimer= new Timer(20);
        outsideMovingTimer.Elapsed += OutsideMovingTimer_Elapsed;
        
        event_ = null;

        this.graphWindow = graphWindow;

        // With a null window the context stays null and every member that uses context needs it
        // set.
        this.context = graphWindow?.Context;
        
        selectedPoint = 0;
        
        pressMouseX = 0;
        pressMouseY = 0;
        
        mouseOffsetX = 0;
        mouseOffsetY = 0;
        
        isPressed = false;
        pointIsDragging = false;
        
        zoomY = 1.0;
        translateY = 0.0;
        
        capturedType = Captured.Nothing;
        capturedMinY = 0.0;
        capturedMaxY = 1.0;
        mouseMovingOffsetY = 0;

        mouseX = 0;
        mouseY = 0;
    }

    /// <summary>
    /// Clears the caches and resets the same state as Init, but keeps graphWindow and context;
    /// Event must be assigned again before the editor is used.
    /// </summary>
    public void Deinit()
    {
        capturedYRanges.Clear();
        translateAndZooms.Clear();
        
        outsideMovingTimer.Elapsed -= OutsideMovingTimer_Elapsed;
        
        width = 0;
        height = 0;
        
        mouseX = 0;
        mouseY = 0;

        event_ = null;
        
        selectedPoint = 0;
        
        pressMouseX = 0;
        pressMouseY = 0;
        
        mouseOffsetX = 0;
        mouseOffsetY = 0;
        
        isPressed = false;
        pointIsDragging = false;
        
        zoomY = 1.0;
        translateY = 0.0;
        
        capturedType = Captured.Nothing;
        capturedMinY = 0.0;
        capturedMaxY = 1.0;
        mouseMovingOffsetY = 0;
    }

    public void SetHighlightTimeBySelGraphPoint()
    {
        if (selectedPoint == -1)
            return;
        
        var mainWindowModel = TimelineUC.MainWindowModel;

        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();
        
        var eventStartTime = graphWindow.Event.Time;
        var duration = graphWindow.Event.Duration;
        
        var point = timeGraph.GetKey(selectedPoint);
        // Returns when the snapshot reports the selected index as Unset.
        if (point == CurveHandles.Unset)
            return;
        // Maps key X through scale and center: time = start + round(duration * (scale + X *
        // (center - scale))). Example: start 0, duration 1000, scale 0, center 0.5 and X 0.4 give
        // 200.
        var time = eventStartTime + Math.Round(duration * 
		                                       (timeGraph.GetScale() + point.Center.X * (timeGraph.GetCenter() - timeGraph.GetScale()))); 
        TimelineUC.Timeline.GetState().PlaybackPositionTime = (long)time;
        
        // After setting the playback position the core locker is called in this order: UI params
        // from core, core playback time, core params from UI; preview time, player controls and
        // the timeline are updated afterwards.
        ApplicationController.GetInstance().RenderingMachine.Context.GetCoreParamsDataLocker().SynchUiParamsFromCore(TimelineUC.Timeline);
        ApplicationController.GetInstance().RenderingMachine.Context.GetCoreParamsDataLocker().SetCorePlayBackTime((long)time);
        ApplicationController.GetInstance().RenderingMachine.Context.GetCoreParamsDataLocker().SynchCoreParamsFromUi(TimelineUC.Timeline);
        
        mainWindowModel.PreviewTime = (long)time;
        
        TimelineUC.UpdatePlayerControls();
        TimelineUC.Redraw();
        
    }
    
    /// <summary>
    /// Converts a fraction scaled by center, as ConvertPoint does, to an absolute time, lets the
    /// timeline snap it, and converts back. Example: Time 0, Duration 1000, center 0.5, fx 0.5
    /// gives 250 before snapping; a snapped time x returns x / 500.
    /// </summary>
    private double GetSnapX(double fx)
    {
        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();
        long x = TimelineUC.GetSnapTime(event_.Time + (long)((float)event_.Duration * fx * timeGraph.GetCenter()));
        return (x - event_.Time) / (event_.Duration * timeGraph.GetCenter());
    }
    /// <summary>
    /// Rounds to the nearest multiple of 1 / ResolutionY: with resY 20, fy 0.33 gives round(6.6) =
    /// 7 and returns 0.35.
    /// </summary>
    private double GetSnapY(double fy)
    {
        double resY = ResolutionY;
        return Math.Round(fy * resY) / resY;
    }

    public void SetRepeat(double value)
    {
        
        
        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();	

        // Setting the current center again issues nothing.
        if (value == timeGraph.GetCenter())
            return;
        
        repeat = value;
        
        // Copies every other setting and replaces only the center with the new value; context must
        // be non-null here.
        context.ExecuteCommand(new ChangeTimeGraphAction(timeGraph, timeGraph.GetScale(), repeat, timeGraph.GetStep(), timeGraph.GetOffset(), timeGraph.GetStartOutsideType(), timeGraph.GetEndOutsideType(), "Set repeat for " + timeGraph.Title), false);
        
        graphWindow.Redraw();
    }
    /// <summary>
    /// Each tick extends the captured range toward the side the pointer has left the plot on, so a
    /// drag can reach values beyond the current view.
    /// </summary>
    private void OutsideMovingTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();	
        
        if (mouseY < 0)
        {
            // Above the plot the maximum grows by 0.05 per tick and is capped at GetOffset.
            capturedMaxY += 0.05f;
            double maxY = timeGraph.GetOffset();
            if (maxY < capturedMaxY)
                capturedMaxY = maxY;

            capturedYRanges[timeGraph] = new Point(capturedYRanges[timeGraph].X, capturedMaxY);
            // Replays the last pointer position so the dragged item follows the grown range while
            // the pointer rests outside.
            MouseMove(mouseX, mouseY, false, false);
            
            UpdateZoomAndTranslate();
            return;
        }
		
        if (height < mouseY)
        {
            // Below the plot the minimum shrinks by 0.05 per tick and is floored at GetStep.
            capturedMinY -= 0.05f;
            double minY = timeGraph.GetStep();
            if (capturedMinY < minY)
                capturedMinY = minY;

            capturedYRanges[timeGraph] = new Point(capturedMinY, capturedYRanges[timeGraph].Y);
            MouseMove(mouseX, mouseY, false, false);

            UpdateZoomAndTranslate();
        }
    }

    /// <summary>
    /// Requires an entry for the selected graph's snapshot in both caches, which the Event setter
    /// adds; a missing key makes the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public void OnSelectedGraph()
    {
        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();	

        Point captured = capturedYRanges[timeGraph];
        capturedMinY = captured.X;
        capturedMaxY = captured.Y;
            
        Point translateAndZoom = translateAndZooms[timeGraph];
        translateY = translateAndZoom.X;
        zoomY = translateAndZoom.Y;
    }
    public void UpdateZoomAndTranslate()
    {
        // Recomputes the graph's value range with the same fallbacks as the Event setter.
        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();	
        double minY = Math.Min(timeGraph.GetMinimum(),
            timeGraph.GetStep() == -1e6 ? 0 : timeGraph.GetStep());
        double maxY =
            Math.Min(timeGraph.GetMaximum(), timeGraph.GetOffset() == 1e6 ? 1 : timeGraph.GetOffset());

        // While a press is active the captured range is merged in, so the range still covers
        // values dragged past the graph's own extremes.
        if (isPressed)
        {
            minY = Math.Min(minY, capturedMinY);
            maxY = Math.Max(maxY, capturedMaxY);
        }

        // As in the Event setter, xp reduces to minY and zpp to 1 / (maxY - minY).
        var xp = minY / (maxY - minY);

        var zpp = 1 / (maxY - minY);
        
        xp /= zpp;

        if (zpp < zpp)
        {
            zpp = zpp;
            xp = xp;

            translateAndZooms[timeGraph] = new Point(xp, zpp);
            graphWindow.Redraw();
        }
    }

    /// <summary>
    /// Inverse of SelectedPointTime: x = (time - Time) / Duration, so Time 1000, Duration 400 and
    /// time 1100 give 0.25. X is neither clamped to [0, 1] nor to the neighbouring keys, and Y is
    /// kept.
    /// </summary>
    public void SetSelectedPointTime(int time)
    {
        if (selectedPoint == -1)
            return;
        
        if (time == SelectedPointTime)
            return;
        
        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();

        var refGP = timeGraph.GetKey(selectedPoint);
        
        var x = (double)(time - event_.Time) / event_.Duration;
        
        timeGraph.SetPoint(selectedPoint, new Point(x, refGP.Center.Y));
        
        graphWindow.Redraw();
    }

    /// <summary>
    /// Conversions, ResolutionY and drawing all read width and height, which stay 0 from Init until
    /// the first call.
    /// </summary>
    public void Resize(double width, double height)
    {
        this.width = width;
        this.height = height;
        UpdateZoomAndTranslate();
    }
    
    public void DoubleClick(double x, double y, bool isRightButtonPressed, bool isCtrlPressed)
    {
        
        // Right-button double-clicks add nothing.
        if(isRightButtonPressed)
            return;
        
        TimeGraphCurve timeGraphInp = event_.Effect.SelectedGraph.CreateSnapshot();

        // The returned bool is ignored; automationEvent is passed on to the edit action.
        Timeline.TryGetEffectPosition(out ShowLocator automationEvent, timeGraphInp);
        
        Point point = InvConvertPoint(new Point(x, y));

        
        // Finds the first key whose X exceeds the click X, so insertion keeps keys ordered by X:
        // keys at 0, 0.5 and 1 and a click at 0.7 give index 2; a click past the last key gives
        // index equal to the count.
        int points = timeGraphInp.GetPointCount();
        int index = 0;
        for (; index < points; index++)
        {
            Point tg2 = timeGraphInp.GetKey(index).Center;
            if (point.X < tg2.X)
                break;
        }

        // The insertion happens on a clone, so the snapshot stays unchanged until the command
        // applies.
        TimeGraphCurve timeGraph = (TimeGraphCurve)timeGraphInp.Clone();
        
        timeGraph.InsertPoint(index, point.X, point.Y);
        
        // A double-click comes after its mouse-down, which may already have issued a
        // SelectPointCommand; undoing it leaves a single composite entry for the whole gesture.
        IEditCommand lastCommand = context.GetCurrCommand();
        if (lastCommand != null && lastCommand.GetType() == typeof(SelectPointCommand))
            context.Undo();
        
        // The composite inserts the key and selects its index, passing the previous selection
        // along.
        context.ExecuteCommand(new CompositeCommand(new GraphPointsEditAction(automationEvent, timeGraph), 
            new SelectPointCommand(index, selectedPoint), true, "Add graph point"), true);

        TimelineUC.Editor.SelectedTool.PlayPreviewSample();
    }
    
    
    
    public void MouseDown(double x, double y, bool isRightButtonPressed, bool isCtrlPressed)
    {
        // The pointer is stored before the right-button check so the timer always replays the
        // latest position.
        mouseX = x;
        mouseY = y;

        if (isRightButtonPressed)
            return;
        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();

        isPressed = true;
        pointIsDragging = false;
        mouseMovingOffsetY = 0;
        pressMouseX = x;
        pressMouseY = y;

        capturedType = Captured.Nothing;

        int points = timeGraph.GetPointCount();
        
        bool isAllowedY = timeGraph.IsAllowedY;
        Captured captured = Captured.Nothing;

        Point capturedPoint = new Point(double.NaN,double.NaN);
        int capturedPointIndex = -1;
        
        // Tracks the key nearest the press by squared screen distance; the large start value lets
        // the first key win the first comparison.
        double minDist = 999999999.0;
        double dist;

        for (int i = 0; i < points; i++)
        {
            CurveHandles tg2 = timeGraph.GetKey(i);
            Point pc = ConvertPoint(tg2.Center);

            // Without a Y axis keys are compared by squared horizontal distance only.
            dist = isAllowedY ? 
                MathUtils.DistPow2(pc.X, pc.Y, x, y) :
                Math.Abs(pc.X - x) * Math.Abs(pc.X - x);
            
            if (dist < minDist)
            {
                capturedPointIndex = i;
                capturedPoint = pc;
                minDist = dist;
                captured = Captured.Main;
            }
        }

        var sens = context.MouseSensitive;

        // A key within half the sensitivity is selected: sensitivity 10 gives a radius of 5, and a
        // squared distance of 16 gives 4, which is inside.
        if (Math.Sqrt(minDist) < sens / 2.0)
        {
            if (capturedPointIndex != selectedPoint && capturedPointIndex != -1)
                context.ExecuteCommand(new SelectPointCommand(capturedPointIndex, selectedPoint), false);
            TimelineUC.Editor.SelectedTool.PlayPreviewSample();
        }


        // Handles exist only for a curved key that has a next key, and only when the graph has a Y
        // axis.
        if (selectedPoint != -1 && selectedPoint != timeGraph.GetPointCount() - 1 && isAllowedY)
        {
            CurveHandles tg0 = timeGraph.GetKey(selectedPoint);
            if (tg0.IsCurve)
            {
                CurveHandles tg1 = timeGraph.GetKey(selectedPoint + 1);
                
                var dx = tg1.Center.X - tg0.Center.X;
                
                // The left handle offsets from the selected key with X as a fraction of the
                // segment width dx and Y in value units; the right handle offsets from the next
                // key the same way but is stored on the selected key. DrawPoints computes the same
                // positions.
                Point pl = ConvertPoint(new Point(tg0.Center.X + tg0.LeftHandle.X * dx, tg0.Center.Y + tg0.LeftHandle.Y));

                Point pr = ConvertPoint(new Point(tg1.Center.X + tg0.RightHandle.X * dx, tg1.Center.Y + tg0.RightHandle.Y));

                dist = MathUtils.DistPow2(pl.X, pl.Y, x, y);
                
                // A handle replaces the key only when strictly closer, so on a tie the key stays
                // captured.
                if (dist < minDist)
                {
                    minDist = dist;
                    capturedPoint = pl;
                    captured = Captured.Left;
                }

                dist = MathUtils.DistPow2(pr.X, pr.Y, x, y);
                if (dist < minDist)
                {
                    minDist = dist;
                    capturedPoint = pr;
                    captured = Captured.Right;
                }
            }
        }

        // Beyond the radius nothing is captured, capturedType stays Nothing, and the following
        // drag makes no edit.
        if (Math.Sqrt(minDist) < sens / 2.0)
        {
            capturedType = captured;
            mouseOffsetX = x - capturedPoint.X;
            mouseOffsetY = y - capturedPoint.Y;
        }
    }


    public void MouseMove(double x, double y, bool isRightButtonPressed, bool isCtrlPressed)
    {
        mouseX = x;
        mouseY = y;

        if (isRightButtonPressed)
            return;
        

        if (isPressed == false)
            return;
        
        if(selectedPoint == -1)
            return;

        // Marks that a drag happened so MouseUp submits the release edit.
        pointIsDragging = true;
        

        // mouseRelease false marks this as an intermediate edit.
        MouseProcess(x, y, isCtrlPressed, false);
        
        // While the pointer is above or below the plot the timer runs; once it returns inside, the
        // timer stops.
        if (y < 0 || height < y)
        {
            if (movingOutsideTimer.Enabled == false)
            {
                movingOutsideTimer.Start();
            }
        }
        else
        {
            if (movingOutsideTimer.Enabled)
            {
                movingOutsideTimer.Stop();
            }
        }
    }


    public void MouseUp(double x, double y, bool isRightButtonPressed, bool isCtrlPressed)
    {
        mouseX = x;
        mouseY = y;

        // The timer is stopped before the right-button check so it never runs on after any
        // release.
        if (movingOutsideTimer.Enabled)
        {
            movingOutsideTimer.Stop();
        }
        
        if (isRightButtonPressed)
            return;

        // A press without movement makes no edit.
        if (pointIsDragging)
        {
            pointIsDragging = false;
            MouseProcess(x, y, isCtrlPressed, true);
        }
	
        mouseMovingOffsetY = 0;
        isPressed = false;
        capturedType = Captured.Nothing;
    }

    private void MouseProcess(double x, double y, bool isCtrlPressed, bool mouseRelease)
    {
        TimeGraphCurve timeGraphInp = event_.Effect.SelectedGraph.CreateSnapshot();

        Timeline.TryGetEffectPosition(out ShowLocator automationEvent, timeGraphInp);
        
        TimeGraphCurve timeGraph;
        
        bool isAllowedY = timeGraphInp.IsAllowedY;
        
        if (capturedType == Captured.Main)
        {
            double minX = 0.0;
			
            // The dragged key is kept between its neighbours; the first key is bounded by 0 and
            // the last by 1.
            if (selectedPoint != 0)
            {
                CurveHandles tg0 = timeGraphInp.GetKey(selectedPoint - 1);
                minX = (tg0.Center.X);
            }
			
            double maxX = 1.0;
            if (selectedPoint != timeGraphInp.GetPointCount() - 1)
            {
                CurveHandles tg0 = timeGraphInp.GetKey(selectedPoint + 1);
                maxX = (tg0.Center.X);
            }

            // The grab offset is removed before inversion so the key keeps its position relative
            // to the pointer.
            Point point = InvConvertPoint(new Point(x - mouseOffsetX, y - mouseOffsetY));
            
            // Ctrl inverts the global grid setting: grid on with Ctrl gives no snapping, grid off
            // with Ctrl gives snapping.
            if (isCtrlPressed ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                point = new Point(GetSnapX(point.X), GetSnapY(point.Y));
            
            if (point.X < minX)
                point = new Point(minX, point.Y);
			
            if (maxX < point.X)
                point = new Point(maxX, point.Y);

            // Y is clamped to the captured range; since the outside timer widens that range,
            // holding the pointer outside lets the value go further.
            if (point.Y <= capturedMinY)
                point = new Point(point.X, capturedMinY);

            if (capturedMaxY <= point.Y)
                point = new Point(point.X, capturedMaxY);
			
            // Graphs without a Y axis always store 1 as the key value.
            if (!isAllowedY)
                point = new Point(point.X, 1);

            timeGraph = (TimeGraphCurve)timeGraphInp.Clone();
            timeGraph.SetPoint(selectedPoint, point);
            // mouseRelease is passed through so the release edit is flagged apart from the
            // intermediate edits.
            context.ExecuteCommand(new GraphPointsEditAction(automationEvent, timeGraph) , mouseRelease);
            
            TimelineUC.Editor.SelectedTool.PlayPreviewSample();
			
        }
        else if (capturedType == Captured.Left)
        {
            
            
            // Unlike the key, the handle's X is not bounded; only Y is clamped.
            Point point = InvConvertPoint(new Point(x - mouseOffsetX, y - mouseOffsetY));
            
            if (isCtrlPressed ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                point = new Point(GetSnapX(point.X), GetSnapY(point.Y));
			
            if (point.Y <= capturedMinY)
                point = new Point(point.X, capturedMinY);

            if (capturedMaxY <= point.Y)
                point = new Point(point.X, capturedMaxY);

            timeGraph = (TimeGraphCurve)timeGraphInp.Clone();
            CurveHandles tg0 = timeGraph.GetKey(selectedPoint);
            CurveHandles tg1 = timeGraph.GetKey(selectedPoint + 1);
            var dx = tg1.Center.X - tg0.Center.X;
            // Stored relative to the selected key: key (0.2, 0.5), next key X 0.6 and pointer
            // (0.3, 0.7) give dx 0.4 and handle (0.25, 0.2).
            timeGraph.SetHandle(selectedPoint, new Point((point.X - tg0.Center.X) / dx, point.Y - tg0.Center.Y));


            context.ExecuteCommand(new GraphPointsEditAction(automationEvent, timeGraph), mouseRelease);
            
            TimelineUC.Editor.SelectedTool.PlayPreviewSample();
        }
        else if (capturedType == Captured.Right)
        {
            Point point = InvConvertPoint(new Point(x - mouseOffsetX, y - mouseOffsetY));
            
            if (isCtrlPressed ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline )
                   point = new Point(GetSnapX(point.X), GetSnapY(point.Y));
			
            if (point.Y <= capturedMinY)
                point = new Point(point.X, capturedMinY);

            if (capturedMaxY <= point.Y)
                point = new Point(point.X, capturedMaxY);

            timeGraph = (TimeGraphCurve)timeGraphInp.Clone();
            CurveHandles tg0 = timeGraph.GetKey(selectedPoint);
            CurveHandles tg1 = timeGraph.GetKey(selectedPoint + 1);
            var dx = tg1.Center.X - tg0.Center.X;
            // Stored relative to the next key but written for the selected index: next key (0.6,
            // 0.6), selected key X 0.2 and pointer (0.5, 0.4) give (-0.25, -0.2).
            timeGraph.SetAnchor(selectedPoint, new Point((point.X - tg1.Center.X) / dx, point.Y - tg1.Center.Y));

            context.ExecuteCommand(new GraphPointsEditAction(automationEvent, timeGraph), mouseRelease);
            
            TimelineUC.Editor.SelectedTool.PlayPreviewSample();
        }
    }

    /// <summary>
    /// Ends a drag without the release edit and without clearing pointIsDragging.
    /// </summary>
    public void StopMouseMoving()
    {
        if (movingOutsideTimer.Enabled)
        {
            movingOutsideTimer.Stop();
        }
        
        isPressed = false;
        capturedType = Captured.Nothing;
    }
    /// <summary>
    /// The plot is inset by half a point size left and top and by a full point size at the bottom,
    /// and ends before the right label column.
    /// </summary>
    public Avalonia.Point ConvertPoint(Point point)
    {
        var dp = context.DrawingPointSize;
        
        double left = (dp / 2.0);
        double right = (double)(width - TimelineGraphUC.RIGHT_LABEL_WIDTH - dp / 2.0);
        double top = (dp / 2.0);
        double bottom = (double)(height - dp);


        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();

        // X is scaled by center, so X = 1 lands at left + center * (right - left): width 600,
        // label column 100, point size 10 and center 0.5 give 5 + 0.5 * 490 = 250.
        double x = left + (point.X) * timeGraph.GetCenter() * (double)(right - left);
        // Height 210 and point size 10 give top 5 and bottom 200; with translateY 0 and zoomY 0.5,
        // value 1 maps to 200 - 0.5 * 195 = 102.5.
        double y = bottom - ((point.Y - translateY) * zoomY) * (double)(bottom - top);
        return new Point(x, y);
    }

    public SkiaSharp.SKPoint ConvertPointToSKPoint(Point point)
    {
        Point p = ConvertPoint(point);
        // SkiaSharp takes float coordinates, so the result is narrowed.
        return new SkiaSharp.SKPoint((float)p.X, (float)p.Y);
    }

    /// <summary>
    /// Solves the ConvertPoint equations for graph coordinates; X is clamped to [0, 1] but Y is
    /// not, so callers clamp values themselves.
    /// </summary>
    public Point InvConvertPoint(Point point)
    {
        
        var dp = context.DrawingPointSize;
        
        double left = (dp / 2.0);
        double right = (double)(width - TimelineGraphUC.RIGHT_LABEL_WIDTH - dp / 2.0);
        double top = (dp / 2.0);
        double bottom = (double)(height - dp);

        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();

        double x = (point.X - left) / ((double)(right - left) * timeGraph.GetCenter());
        double y = (-(((point.Y - bottom) / (float)(bottom - top)) / zoomY) + translateY);
        
        
        if (x < 0)
            x = 0;
        if (1 < x)
            x = 1;
        
        return new Point(x, y);
    }


    public void DeleteSelectedPoint()
    {
        if (selectedPoint == -1)
            return;
        
        TimeGraphCurve timeGraphInp = event_.Effect.SelectedGraph.CreateSnapshot();

        Timeline.TryGetEffectPosition(out ShowLocator automationEvent, timeGraphInp);

        // The last remaining key is never removed.
        if (timeGraphInp.GetPointCount() == 1)
            return;

        TimeGraphCurve timeGraph = (TimeGraphCurve)timeGraphInp.Clone();
        timeGraph.RemovePointAt(selectedPoint);

        // The composite first moves the selection to the previous key, or to 0 when the first key
        // is deleted, then removes the key.
        context.ExecuteCommand(new CompositeCommand(new SelectPointCommand(selectedPoint != 0 ? selectedPoint - 1 : 0, selectedPoint),
            new GraphPointsEditAction(automationEvent, timeGraph), true, "Delete graph point"), true);
    }

    public void SetCurveOfSelectedPoint(bool curve)
    {
        if (selectedPoint == -1)
            return;
        
        TimeGraphCurve timeGraphInp = event_.Effect.SelectedGraph.CreateSnapshot();

        Timeline.TryGetEffectPosition(out ShowLocator automationEvent, timeGraphInp);

        // Single-key graphs are left unchanged.
        if (timeGraphInp.GetPointCount() == 1)
            return;
        
        
        TimeGraphCurve timeGraph = (TimeGraphCurve)timeGraphInp.Clone();
        // Passes the flag to SetSelected for the selected index on a clone, then submits it as one
        // edit.
        timeGraph.SetSelected(selectedPoint, curve);
        context.ExecuteCommand(new GraphPointsEditAction(automationEvent, timeGraph), true);
    }

    /// <summary>
    /// Returns Point(value, screen Y) pairs for the horizontal grid lines that DrawBackground
    /// paints and labels.
    /// </summary>
    public List<Point> GetLegendsY()
    {
        double resY = ResolutionY;

        List<Point> legendsY = new List<Point>();

        legendsY.Clear();

        var dp = context.DrawingPointSize;
        
        double top = (dp / 2.0);
        double bottom = (height - dp / 2.0);

        // Values at the top and bottom edges; bottom here is height - dp / 2, slightly lower than
        // the bottom ConvertPoint uses.
        Point p = InvConvertPoint(new Point(0, top));
        double ytopbegin = Math.Round(p.Y * resY);
        p = InvConvertPoint(new Point(0, bottom));
        double ybottombegin = Math.Round(p.Y * resY);

        int ybegin = (int)Math.Round(ybottombegin * resY);
        int yend = (int)Math.Round(ytopbegin * resY);
        // Each index i gives a line at value i / resY, ascending from the bottom index to the top
        // index.
        for (int i = ybegin; i <= yend; i++)
        {
            p = ConvertPoint(new Point(0, i / resY));
            double y = p.Y;
            legendsY.Add(new Point(i / resY, y));
        }
		
        return legendsY;
    }
    
    
    public void Draw(SkiaSharp.SKCanvas canvas, SkiaSharp.SKRect contentRect)
    {
        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();

        // Graphs with a Y axis get the full editor; the rest get a bar whose length shows the
        // center fraction, plus frame markers.
        if (timeGraph.IsAllowedY)
        {
            DrawBackground(canvas, contentRect);
            DrawForeground(canvas, contentRect);
            return;
        }
            
        
            
        float dp = context.DrawingPointSize;
        SkiaSharp.SKColor bgColor = context.GetStyleBackground(event_.Effect.GetType());
        SkiaSharp.SKColor fgColor = context.GetStyleColor(event_.Effect.GetType());
        
        // Position of X = 1, where the foreground bar ends.
        Point pRight = ConvertPoint(new Point(1, 0));
        
        
        float left = (float)(dp / 2.0);
        float right = (float)(width - TimelineGraphUC.RIGHT_LABEL_WIDTH - dp / 2.0);
        {
            using SkiaSharp.SKPaint bgPainter = new SkiaSharp.SKPaint();
            bgPainter.Color = bgColor;
            bgPainter.IsAntialias = true;

            // SKRect's constructor takes left, top, right and bottom, while SKRect.Create below
            // takes x, y, width and height.
            SkiaSharp.SKRect bgRect = new SkiaSharp.SKRect(left, 1.5f * dp, right - left, contentRect.Height - 1.5f * dp);
            canvas.DrawRect(bgRect, bgPainter);
        }
            
        {
            using SkiaSharp.SKPaint fgPainter = new SkiaSharp.SKPaint();
            fgPainter.Color = fgColor;
            fgPainter.IsAntialias = true;
            
            SkiaSharp.SKRect fgRect = SkiaSharp.SKRect.Create(left, 1.5f * dp, (float)pRight.X - left
                , contentRect.Height - 1.5f * dp);
            canvas.DrawRect(fgRect, fgPainter);
        }
        DrawFrames(canvas, contentRect);
    }

    void DrawBackground(SkiaSharp.SKCanvas canvas, SkiaSharp.SKRect contentRect)
    {
        float dp = context.DrawingPointSize;
        SkiaSharp.SKColor bgColor = context.GetStyleBackground(event_.Effect.GetType());
        SkiaSharp.SKColor fgColor = context.GetStyleColor(event_.Effect.GetType());

        var left = (float)(dp / 2.0);
        var right = (float)(width - TimelineGraphUC.RIGHT_LABEL_WIDTH - dp / 2.0);
        using (SkiaSharp.SKPaint painter = new SkiaSharp.SKPaint
               {
                   Color = bgColor,
                   IsAntialias = true,
                   Style = SkiaSharp.SKPaintStyle.Fill,
               })
            
        {
            SkiaSharp.SKRect rect = new SkiaSharp.SKRect(0, 0, (float)(width - TimelineGraphUC.RIGHT_LABEL_WIDTH), (float)height);

            canvas.DrawRect(rect, painter);
        }

        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();


        List<Point> legendsY = GetLegendsY();

        int legendsYCount = legendsY.Count;

        // At least two legend lines are needed to derive the spacing below.
        if (legendsYCount < 2)
            return;

        Point pt0 = legendsY[1];
        Point py0 = legendsY[0];

        float dyyb, dyya;
        int legendPow = 1;
        // Multiplies the spacing by 10 until it reaches 1 and counts the factor: spacing 0.05 goes
        // 0.5, then 5, giving legendPow 100.
        for (dyyb = (float)(pt0.X - py0.X), legendPow = 1, dyya = dyyb; dyya < 1f; dyya *= 10, legendPow *= 10)
        {
        }


        float val = (float)timeGraph.GetDisplayUnit();

        var st = ApplicationController.GetInstance().Context;
        
        var txtSize = 9;

        using (SkiaSharp.SKPaint linesPainter = new SkiaSharp.SKPaint
                   { Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 1, IsAntialias = true })
        {
            foreach (Point legend in legendsY)
            {
                {
                    SkiaSharp.SKColor color;
                    // Every tenth step is brighter: value 0.5 with legendPow 100 gives 50, which
                    // is bright; 0.55 gives 55, which is dim.
                    if ((int)MathF.Round((float)legend.X * legendPow) % 10 == 0)
                        color = new SkiaSharp.SKColor(255, 255, 255, 200);
                    else
                        color = new SkiaSharp.SKColor(255, 255, 255, 120);
                    linesPainter.Color = color;
                    canvas.DrawLine(0, (float)legend.Y
                        , (float)width - (float)TimelineGraphUC.RIGHT_LABEL_WIDTH,
                        (float)legend.Y, linesPainter);
                }
            }
        }
        

        using (SkiaSharp.SKPaint paintLabels = new SkiaSharp.SKPaint
        {
            IsAntialias = true,
            TextAlign = SkiaSharp.SKTextAlign.Left
        })
        {
            SkiaSharp.SKTypeface tf = SkiaSharp.SKTypeface.FromFamilyName("Arial", SkiaSharp.SKFontStyleWeight.Normal,
                SkiaSharp.SKFontStyleWidth.Normal, SkiaSharp.SKFontStyleSlant.Upright);
            paintLabels.Typeface = tf;
            paintLabels.TextSize = txtSize;
            
            string txt;
            foreach (Point legend in legendsY)
            {
                var color = new SkiaSharp.SKColor(255, 255, 255, 200);
                paintLabels.Color = color;
                
                // Labels every fifth step, showing the value times the display unit, 4 pixels
                // below the line.
                if ((int)Math.Round(legend.X * legendPow) % 5 == 0)
                {
                    txt = $"{(legend.X * val)}";
                    canvas.DrawText(txt, (float)width -
                                                 (float)TimelineGraphUC.RIGHT_LABEL_WIDTH + 2, (float)legend.Y + 4,
                        paintLabels);
                }
            }
        }

        // One sample per pixel column of the plot.
        int xPointsCount = (int)(right - left) - 1;

        if (xPointsCount <= 0)
            return;

        SceneEffect video2 = event_.Effect as SceneEffect;
        // A scene effect whose selected graph is its PhaseGraph and has the Original type is drawn
        // as a sawtooth instead of through GetDisplayValue.
        bool isPhaseOverridden = (video2 != null && timeGraph == video2.PhaseGraph && timeGraph.Type == TimeGraphOutsideType.Original);

        {
            using SkiaSharp.SKPaint trainerFormPainter = new SkiaSharp.SKPaint { Color = fgColor, Style = SkiaSharp.SKPaintStyle.Fill };
            using SkiaSharp.SKPath trainerFormPath = new SkiaSharp.SKPath();
            
            if (isPhaseOverridden)
            {
                long selTimeGraphLength = video2.Scene.Duration;
                long eventDuration = video2.Duration;
                var topBegin = ConvertPointToSKPoint(new Point(0, 0));
                // The fill starts at the bottom-left corner and rises to the level of value 0.
                trainerFormPath.MoveTo(0, (float)height);
                trainerFormPath.LineTo(0, (float)topBegin.Y);

                for (int x = 0; x <= xPointsCount; x++)
                {
                    double X0 = (double)x / xPointsCount;
                    double absTime = X0 * eventDuration;
                    // Sawtooth value: event time modulo scene duration, as a fraction; event
                    // duration 3000, scene 1000 and X0 0.5 give 1500, then 500, then 0.5.
                    float retim = ((float)((long)absTime % selTimeGraphLength) / selTimeGraphLength);
                    var graph = ConvertPointToSKPoint(new Point(X0, retim));
                    
                    trainerFormPath.LineTo(left + x, (float)graph.Y);
                }
                
                var eventEnd = ConvertPointToSKPoint(new Point(1, 0));
                trainerFormPath.LineTo(left + xPointsCount, (float)eventEnd.Y);
                
                // The path extends flat from the end to the label column and drops to the bottom
                // so the fill closes.
                trainerFormPath.LineTo((float)width - (float)TimelineGraphUC.RIGHT_LABEL_WIDTH, (float)eventEnd.Y);
                trainerFormPath.LineTo((float)width - (float)TimelineGraphUC.RIGHT_LABEL_WIDTH, (float)height);
                canvas.DrawPath(trainerFormPath, trainerFormPainter);
            }
            else
            {
                // Otherwise the fill follows GetDisplayValue sampled once per column.
                var zero = ConvertPointToSKPoint(new Point(0, timeGraph.GetDisplayValue(0)));
                float prevY = (float)zero.Y;
                trainerFormPath.MoveTo(0, (float)height);
                trainerFormPath.LineTo(0, prevY);
                
                
                for (int x = 0; x < xPointsCount; x++)
                {
                    double fx = (double)x / xPointsCount;

                        
                    var graph = ConvertPointToSKPoint(new Point(fx, timeGraph.GetDisplayValue(fx)));

                    trainerFormPath.LineTo(left + x, (float)graph.Y);
                    prevY = (float)graph.Y;
                    
                }
                
                // The end is sampled just below 1.
                var eventEnd = ConvertPointToSKPoint(new Point(1, timeGraph.GetDisplayValue(0.999999999)));
                float yEventEnd = (float)eventEnd.Y;
                trainerFormPath.LineTo(left + xPointsCount, (float)yEventEnd);
                trainerFormPath.LineTo((float)width - (float)TimelineGraphUC.RIGHT_LABEL_WIDTH, (float)yEventEnd);
                
                trainerFormPath.LineTo((float)width - (float)TimelineGraphUC.RIGHT_LABEL_WIDTH, (float)height);
                
                canvas.DrawPath(trainerFormPath, trainerFormPainter);

            }
        }
        
        using SkiaSharp.SKPaint trainerLinePainter = new SkiaSharp.SKPaint { IsAntialias = true, Color = SkiaSharp.SKColors.White, Style = SkiaSharp.SKPaintStyle.Stroke };
        using SkiaSharp.SKPath trainerLinePath = new SkiaSharp.SKPath();
        
        // The white outline repeats the same samples as the fill, starting at the left edge.
        if (isPhaseOverridden)
        {
            long selTimeGraphLength = video2.Scene.Duration;
            long eventDuration = video2.Duration;
            
            var graphBegin = ConvertPointToSKPoint(new Point(0, timeGraph.GetDisplayValue(0)));
            float prevY = (float)graphBegin.Y;
                    
            trainerLinePath.MoveTo(left, prevY);
            for (int x = 1; x < xPointsCount; x++)
            {
                double X0 = x / (double)xPointsCount;
                double absTime = X0 * eventDuration;
                float retim = ((float)((long)absTime % selTimeGraphLength) / selTimeGraphLength);
                var graphPoint = ConvertPointToSKPoint(new Point(X0, retim));
                float graphY = (float)graphPoint.Y;
                
                trainerLinePath.LineTo(left + x, graphY);
                prevY = graphY;
            }
            canvas.DrawPath(trainerLinePath, trainerLinePainter);
        }
        else
        {
            var graphBegin = ConvertPointToSKPoint(new Point(0, timeGraph.GetDisplayValue(timeGraph.GetScale() + 5e-323)));
            float prevY = (float)graphBegin.Y;
                    
            trainerLinePath.MoveTo(left, prevY);
            for (int x = 1; x < xPointsCount; x++)
            {
                double fx = x / (double)xPointsCount;
                
                var graphPoint = ConvertPointToSKPoint(new Point(fx, timeGraph.GetDisplayValue(fx)));
                float graphY = (float)graphPoint.Y;
                trainerLinePath.LineTo(left + x, graphY);
                prevY = graphY;
            }
            
            canvas.DrawPath(trainerLinePath, trainerLinePainter);
        }
    }

    void DrawForeground(SkiaSharp.SKCanvas canvas, SkiaSharp.SKRect contentRect)
    {
        float dp = context.DrawingPointSize;
        _ = context.GetStyleBackground(event_.Effect.GetType());
        _ = context.GetStyleColor(event_.Effect.GetType());

        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();

        List<Point> legendsY = GetLegendsY();

        int legendsYCount = legendsY.Count;

        // With fewer than two legend lines neither the shade nor the keys are drawn.
        if (legendsYCount < 2)
            return;
        
        
        SceneEffect video2 = event_.Effect as SceneEffect;
        bool isPhaseOverridden = (video2 != null && timeGraph == video2.PhaseGraph && timeGraph.Type == TimeGraphOutsideType.Original);
        
        // Sawtooth graphs show no keys or handles.
        if (isPhaseOverridden)
            return;
        
        // When center is below 1, the plot area right of X = 1 is shaded with translucent black up
        // to the label column.
        if (timeGraph.GetCenter() < 1)
        {
            using SkiaSharp.SKPaint painter = new SkiaSharp.SKPaint();
            painter.IsAntialias = true;
            {
                painter.Color = new SkiaSharp.SKColor(0, 0, 0, 100);

                float left;
                float right;
                {
                    Point pRight = ConvertPoint(new Point(1, 0));
                    left = (float)pRight.X;
                    right = (float)(width - TimelineGraphUC.RIGHT_LABEL_WIDTH);
                }

                SkiaSharp.SKPath path = new SkiaSharp.SKPath();
                {
                    path.MoveTo(left, 0);
                    path.LineTo(left, (float)height);
                    path.LineTo(right, (float)height);
                    path.LineTo(right, 0);
                    path.Close();
                    canvas.DrawPath(path, painter);
                }
            }
        }

        DrawPoints(canvas, contentRect);
    }

    void DrawPoints(SkiaSharp.SKCanvas canvas, SkiaSharp.SKRect contentRect)
    {
        var pointSize = context.DrawingPointSize * 0.8f;

        var left = (float)(pointSize / 2);
        // Uses the width of contentRect rather than the stored width, and draws nothing when that
        // plot is too narrow.
        var right = (float)(contentRect.Width - TimelineGraphUC.RIGHT_LABEL_WIDTH - pointSize / 2f);
        
        if (right - left - 1 <= 0)
            return;
        
        SkiaSharp.SKColor selectedColor = context.GetStyleBackground(Event.Effect.GetType());
        SkiaSharp.SKColor bgColor = new SkiaSharp.SKColor(255, 255, 255, 255);
        SkiaSharp.SKColor bgSelectedColor = new SkiaSharp.SKColor(255, 0, 0, 255);
        

        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();
            
        {
            int pointsCount = timeGraph.GetPointCount();
            for (int i = 0; i < pointsCount; i++)
            {
                CurveHandles graphPoint = timeGraph.GetKey(i);
                    
                Point point = ConvertPoint(graphPoint.Center);
                
                float x = (float)point.X;
                float y = (float)point.Y;
            
                // Each key is a square filled with the style background and outlined red when
                // selected, white otherwise.
                bool isSelected = selectedPoint == i;
               
                using SkiaSharp.SKPaint bgPainter = new SkiaSharp.SKPaint();
                bgPainter.Color = selectedColor;
                bgPainter.Style = SkiaSharp.SKPaintStyle.Fill;
                bgPainter.IsAntialias = true;
                var bgRect = SkiaSharp.SKRect.Create(x - pointSize / 2.0f, y - pointSize / 2.0f, pointSize, pointSize);
                canvas.DrawRect(bgRect, bgPainter);
                  
                using SkiaSharp.SKPaint fgPainter = new SkiaSharp.SKPaint();
                fgPainter.Color = isSelected ? bgSelectedColor : bgColor;
                fgPainter.IsAntialias = false;
                fgPainter.Style = SkiaSharp.SKPaintStyle.Stroke;
                fgPainter.StrokeWidth = 1f;
                var fgRect = SkiaSharp.SKRect.Create(x - pointSize / 2.0f, y - pointSize / 2.0f, pointSize, pointSize);
                canvas.DrawRect(fgRect, fgPainter);
                
            }
        }

        // Handles are drawn only for a selected curved key that has a next key, the same
        // conditions MouseDown hit-tests.
        if (selectedPoint == -1)
            return;

        if (selectedPoint == timeGraph.GetPointCount() - 1)
            return;

        CurveHandles t0 = timeGraph.GetKey(selectedPoint);
        if (t0.IsCurve == false)
            return;

        CurveHandles t1 = timeGraph.GetKey(selectedPoint + 1);
        
        var dx = t1.Center.X - t0.Center.X;
        
        SkiaSharp.SKPoint p0 = ConvertPointToSKPoint(t0.Center);
        SkiaSharp.SKPoint p1 = ConvertPointToSKPoint(t1.Center);
        // Same handle formula as MouseDown, so the drawn handles match what can be grabbed.
        SkiaSharp.SKPoint pl =
            ConvertPointToSKPoint(new Point(t0.Center.X + t0.LeftHandle.X * dx, t0.Center.Y + t0.LeftHandle.Y));
        SkiaSharp.SKPoint pr =
            ConvertPointToSKPoint(new Point(t1.Center.X + t0.RightHandle.X * dx, t1.Center.Y + t0.RightHandle.Y));

        using SkiaSharp.SKPaint linesPainter = new SkiaSharp.SKPaint();
        linesPainter.Color = SkiaSharp.SKColors.White;
        linesPainter.IsAntialias = true;

        // Each handle is joined by a line to the key it is relative to.
        canvas.DrawLine(p0, pl, linesPainter);
        canvas.DrawLine(p1, pr, linesPainter);

 
        using SkiaSharp.SKPaint handlersPainter = new SkiaSharp.SKPaint();
        handlersPainter.Color = SkiaSharp.SKColors.White;
        handlersPainter.IsAntialias = true;
        handlersPainter.Style = SkiaSharp.SKPaintStyle.Stroke;
        
        canvas.DrawRect((float)pl.X - pointSize / 2.0f, (float)pl.Y - pointSize / 2.0f, pointSize, pointSize, handlersPainter);
        canvas.DrawRect((float)pr.X - pointSize / 2.0f, (float)pr.Y - pointSize / 2.0f, pointSize, pointSize, handlersPainter);
        
    }

    void DrawFrames(SkiaSharp.SKCanvas canvas, SkiaSharp.SKRect contentRect)
    {
        float pointSize = context.DrawingPointSize * 0.8f;
        
        float left = (float)(pointSize / 2f);
        
        float right = (float)(contentRect.Width - TimelineGraphUC.RIGHT_LABEL_WIDTH - pointSize / 2f);
        
        if (right - left - 1 <= 0)
            return;
        
        var selectedColor = new SkiaSharp.SKColor(255, 0, 0);
        var deselectedColor = new SkiaSharp.SKColor(255, 255, 255);
        var greyColor = new SkiaSharp.SKColor(255, 255, 255, 127);

        TimeGraphCurve timeGraph = event_.Effect.SelectedGraph.CreateSnapshot();
  
        int pointsCount = timeGraph.GetPointCount();
        for (int i = 0; i < pointsCount; i++)
        {
            CurveHandles point = timeGraph.GetKey(i);
            Point p = ConvertPoint(point.Center);
            
            float x = (float)p.X;
            // The marker line runs from the top down to the level of value 0 plus one point size.
            float pointsLength = (float)ConvertPoint(new Point(0, 0)).Y + pointSize;

            using (SkiaSharp.SKPaint trianglePainter = new SkiaSharp.SKPaint())
            {
                trianglePainter.IsAntialias = true;
                trianglePainter.Color = selectedPoint == i ? selectedColor : deselectedColor;
                
                using SkiaSharp.SKPath trianglePath = new SkiaSharp.SKPath();
                // Each key gets a triangle at the top, filled red when selected and white
                // otherwise, then outlined in white.
                trianglePath.MoveTo(x - pointSize / 2.0f, 0);
                trianglePath.LineTo(x + pointSize / 2.0f, 0);
                trianglePath.LineTo(x, pointSize * 2f);
                trianglePath.Close();
                canvas.DrawPath(trianglePath, trianglePainter);
            }
            {
                using SkiaSharp.SKPaint trianglePainter2 = new SkiaSharp.SKPaint();
                trianglePainter2.IsAntialias = true;
                trianglePainter2.Color = deselectedColor;
                trianglePainter2.Style = SkiaSharp.SKPaintStyle.Stroke;
                
                using SkiaSharp.SKPath trianglePath = new SkiaSharp.SKPath();
                trianglePath.MoveTo(x - pointSize / 2.0f, 0);
                trianglePath.LineTo(x + pointSize / 2.0f, 0);
                trianglePath.LineTo(x, pointSize * 2f);
                trianglePath.Close();
                canvas.DrawPath(trianglePath, trianglePainter2);
            }
            {
                using SkiaSharp.SKPaint linePainter = new SkiaSharp.SKPaint();
                linePainter.IsAntialias = true;
                linePainter.Color = deselectedColor;
                canvas.DrawLine(x, 0, x, pointsLength, linePainter);
            }
        
        }

        float repeat = (float)timeGraph.GetCenter();
        // Copies needed to fill the plot: center 0.4 gives ceil(2.5) = 3, so copies 1 and 2 follow
        // the original keys.
        int repeatCount = (int)(Math.Ceiling(1f / repeat));
	    
        
        if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.Repeat)
        {
            // Plain repeat places key i % n shifted right by the copy number i / n.
            for (int i = pointsCount; i < pointsCount * repeatCount; i++)
            {
                var p0 = timeGraph.GetKey(i % pointsCount);
                var point = ConvertPoint(new Point(p0.Center.X + (i / pointsCount), p0.Center.Y));
		    
                // Markers beyond the label column are skipped.
                if (width - TimelineGraphUC.RIGHT_LABEL_WIDTH < point.X)
                    continue;
			
                var frameX = (float)point.X;
                
                var p = ConvertPointToSKPoint(new Point(0, 0));
                var frameGreyLength = p.Y + pointSize;

                using SkiaSharp.SKPaint linePainter = new SkiaSharp.SKPaint();
                linePainter.IsAntialias = true;
                linePainter.Color = greyColor;
                canvas.DrawLine(frameX, pointSize * 2f, frameX, frameGreyLength, linePainter);
            }
        }
        else if (timeGraph.GetEndOutsideType() == TimeGraphOutsideType.InverseRepeat)
        {
            for (int i = pointsCount; i < pointsCount * repeatCount; i++)
            {
                // Inverse repeat reverses the key order and mirrors X on odd copies: with n 3 and
                // i 3, copy 1 is odd, so key 2 * 3 - 3 - 1 = 2 is drawn at 1 - X + 1.
                bool isEven = (i / pointsCount) % 2 == 0;

                var p0 = timeGraph.GetKey(isEven ? i % pointsCount : (i / pointsCount + 1) * pointsCount - i - 1);
                var point = ConvertPointToSKPoint(new Point((isEven ? p0.Center.X : 1 - p0.Center.X) + i / pointsCount, p0.Center.Y));
		    
                if (width - TimelineGraphUC.RIGHT_LABEL_WIDTH < point.X)
                    continue;
			
                var frameX = (float)point.X;

                var p = ConvertPointToSKPoint(new Point(0, 0));
                var frameGreyLength = p.Y + pointSize;
                
                using SkiaSharp.SKPaint linePainter = new SkiaSharp.SKPaint();
                linePainter.IsAntialias = true;
                linePainter.Color = greyColor;
                canvas.DrawLine(frameX, pointSize * 2f, frameX, frameGreyLength, linePainter);
            }
        }
        
    }
}
