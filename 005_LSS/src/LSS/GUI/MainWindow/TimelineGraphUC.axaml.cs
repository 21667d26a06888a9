/*
 * Hosts a time-graph editor popup that sits over a timeline and edits the selected graph of one
 * timeline event. Open sizes and places the control inside its parent through its margins, binds
 * it to the event and creates a fresh TimeGraphEditor; Init has to run before the event is stored,
 * because Init clears it. Pointer input inside the drawing widget is converted to widget-relative
 * coordinates and passed to the editor. The spinners and combo box show the selected point and the
 * repeat settings, and edits to them become commands run through the window context. Handlers take
 * a LockManager write lock, and UpdateControls raises ignoreEvents so that its own writes to the
 * controls are not treated as user edits.
 */
#nullable enable

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using DynamicData;
using LSS.Data.Timelines;
using FenbeRa.SystemUtils;
using NP.Utilities;
using SkiaSharp;
using System;
using System.Collections.ObjectModel;

namespace LSS.GUI.MainWindow
{
    public partial class TimelineGraphUC : UserControl
    {
        /// <summary>
        /// The timeline control that owns this popup. Init sets it and caches its WindowContext in
        /// context, and Deinit clears it.
        /// </summary>
        TimelineUC? timelineWindow;

        /// <summary>
        /// Init resets both slider values to -1, and their setters only store the value.
        /// </summary>
        double relSliderY;
        double relSliderZoom;
        /// <summary>
        /// Width of the graph drawing area. Open and UpdateSize never let it fall below MIN_WIDTH.
        /// </summary>
        double graphWidth;

        /// <summary>
        /// True from a press inside ContentRect until the release. Move and release are forwarded
        /// to the editor only while it is set, and the spinner handlers ignore changes while it is
        /// set.
        /// </summary>
        bool pressed;
        /// <summary>
        /// Set by UpdateControls while it writes the controls, so the value-changed handlers return
        /// early.
        /// </summary>
        bool ignoreEvents;
        TimelineEvent event_;
        TimeGraphEditor? editor;
        WindowContext? context;

        public TimelineGraphUC()
        {
            // After each layout pass the editor is resized, but only while the popup is open.
            LayoutUpdated += TimelineGraphUC_LayoutUpdated;
        }

        /// <summary>
        /// Static and shared by every instance: the height used when the selected graph allows Y.
        /// ResizeEditor updates it.
        /// </summary>
        public static double s_rememberHeight = 200;
        public static double BUTTON_WIDTH = 50;
        public static double BUTTON_HEIGHT = 18;
        public static double BUTTON_FONT_SIZE = 10;
        public static double RIGHT_LABEL_WIDTH = 20;
        public static double MIN_WIDTH = 100;
        public static double MIN_HEIGHT = 150;
        /// <summary>
        /// True only when the control is both enabled and visible. Open sets both and Close clears
        /// both.
        /// </summary>
        public bool IsOpened { get { return IsEnabled ? IsVisible : false; } }
        public TimelineEvent Event { get { return event_; } }
        public WindowContext Context
        {
            get { return context; }
        }
        public TimeGraphEditor TimeGraphEditor { get { return editor; } }

        public SKColor BackgroundColor
        {
            get { return new SKColor(25, 25, 25); }
        }
        public string Title
        {
            get { return "Time graph window"; }
        }
        public double RelSliderY
        {
            get { return relSliderY; }
            set
            {
                if (relSliderY == value)
                {
                    return;
                }
                relSliderY = value;
            }
        }
        public double RelSliderZoom
        {
            get { return relSliderZoom; }
            set
            {
                if (relSliderZoom == value)
                {
                    return;
                }

                relSliderZoom = value;
            }
        }
        public TimelineUC? TimelineUC { get { return timelineWindow; } }

        /// <summary>
        /// Example: with width 300 the control becomes 320 wide (300 + RIGHT_LABEL_WIDTH). A
        /// graphWidth of 80 is raised to 100.
        /// </summary>
        public void Open(TimelineEvent event_, double parentWidth, double parentHeight, double x, double y, double width, double height, double graphWidth)
        {
            if(graphWidth < MIN_WIDTH)
            {
                graphWidth = MIN_WIDTH;
            }
            double widthCorrected, heightCorrected;
            Timeline? timeline = event_.Timeline;
            // Looks up the timeline control that shows this event's timeline through the
            // application context.
            TimelineUC? timelineUC = ApplicationController.GetInstance().Context.TimelineWindowFromTimeline(timeline);
            // Init clears event_ and replaces the editor, so the event must be assigned after this
            // call.
            Init(timelineUC); 

            this.event_ = event_;
            this.editor.Event = event_;

            this.graphWidth = graphWidth;

            Control parentControl = this.GetVisualParent<Control>();
            Rect parentBounds = parentControl.Bounds;

            widthCorrected = 0;
            heightCorrected = 0;

            // A graph that allows Y gets the remembered shared height, and any other graph gets
            // the height passed in.
            if (this.event_.Effect.SelectedGraph.IsAllowedY)
            {
                Width = width + RIGHT_LABEL_WIDTH;
                Height = s_rememberHeight;
                widthCorrected = width + RIGHT_LABEL_WIDTH;
                heightCorrected = s_rememberHeight;
            }
            else
            {
                Width = width + RIGHT_LABEL_WIDTH;
                Height = height;
                widthCorrected = width + RIGHT_LABEL_WIDTH;
                heightCorrected = height;
            }

            // The left and top margins place the control at (x, y), and the right and bottom
            // margins take up the rest of the parent. For example, a parent 800 wide with x 100
            // and Width 320 gives a right margin of 380.
            Margin = new Thickness(x, y, parentWidth - Width - x, parentHeight - Height - y);
            IsEnabled = true;
            IsVisible = true;
            DataContext = event_;

            // Loads the XAML-declared controls. glWidget and the spinners are used only after this
            // call.
            InitializeComponent();

            glWidget.TimelineGraphUC = this;
            
            // The right margin leaves the widget graphWidth + RIGHT_LABEL_WIDTH wide. For example,
            // Width 320 and graphWidth 200 give a margin of 100, so the widget is 220 wide.
            glWidget.Margin = new Thickness(0, 0, Width - graphWidth - RIGHT_LABEL_WIDTH, 0);
            Width = widthCorrected;
            Height = heightCorrected;
            // The controls are refreshed from the selected point before the graph is redrawn.
            UpdateControls();
            Redraw();

        }
        /// <summary>
        /// Recomputes the width and both margins for a new parent size, and keeps the current
        /// Height.
        /// </summary>
        public void UpdateSize(double parentWidth, double parentHeight, double x, double y, double width, double graphWidth)
        {
            if (graphWidth < MIN_WIDTH)
            {
                graphWidth = MIN_WIDTH;
            }

            this.graphWidth = graphWidth;

            Timeline? timeline = event_.Timeline;

            double widthCorrected;

            if (event_.Effect.SelectedGraph.IsAllowedY)
            {
                Width = width + RIGHT_LABEL_WIDTH;
                widthCorrected = width + RIGHT_LABEL_WIDTH;
            }
            else
            {
                Width = width + RIGHT_LABEL_WIDTH;
                widthCorrected = width + RIGHT_LABEL_WIDTH;
            }

            // Height is not changed here, so the bottom margin uses the height set by Open.
            Margin = new Thickness(x, y, parentWidth - Width - x, parentHeight - Height - y);

            glWidget.Margin = new Thickness(0, 0, Width - graphWidth - RIGHT_LABEL_WIDTH, 0);
            Width = widthCorrected;

            UpdateControls();
            Redraw();
        }

        public void Close()
        {
            IsEnabled = false;
            IsVisible = false;
        }

        public Rect ContentRect { get { return glWidget.Bounds; } }

        /// <summary>
        /// The wheel event is marked handled unless Ctrl or Meta is held. With either modifier it
        /// keeps bubbling to ancestors.
        /// </summary>
        protected override void OnPointerWheelChanged(PointerWheelEventArgs wheelEvent)
        {
            base.OnPointerWheelChanged(wheelEvent);
            bool handled = (wheelEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                (wheelEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

            if(!handled)
                wheelEvent.Handled = true;
        }

        /// <summary>
        /// Resets all per-open state and creates a new editor bound to this control. context is
        /// null when no timeline control is given.
        /// </summary>
        public void Init(TimelineUC? timelineUC)
        {
            timelineWindow = timelineUC;
            context = timelineWindow?.WindowContext;
            editor = null;
            event_ = null;
            pressed = false;
            ignoreEvents = false;
            relSliderY = -1;
            relSliderZoom = -1;
            graphWidth = 0;
            editor = new TimeGraphEditor(this);
        }
        /// <summary>
        /// Calls Deinit on the editor and drops the references, but keeps the editor object.
        /// </summary>
        public void Deinit()
        {
            ignoreEvents = false;
            pressed = false;
            context = null;
            editor.Deinit();
            event_ = null;
            timelineWindow = null;
            graphWidth = 0;
        }

        public void Redraw()
        {
            glWidget.Redraw();
        }
        
        /// <summary>
        /// The change is ignored while a command is running, before graphTabs exists, or when the
        /// tab already matches the selected graph's index in the effect's graph list.
        /// </summary>
        void graphTabs_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            using (DisposableLock2 lck = LockManager.Instance.WriteLock())
            {
                // If a command is being executed right now, don't process this event at all (ignore it)
                if (timelineWindow.WindowContext.IsCommandProcessing()) 
                {
                    return;
                }

                // If control not yet ready, ignore the event
                if (graphTabs == null) 
                {
                    return;
                }

                int index = event_.Effect.Graphs.IndexOf(event_.Effect.SelectedGraph);
                if (graphTabs.SelectedIndex == index)
                {
                    return;
                }

                ShowLocator graphIfc;

                Timeline.TryGetEffectPosition(out graphIfc, event_.Effect.SelectedGraph);

                // The locator of the selected graph is retargeted to the new tab index, and
                // RestoreGraphCommand applies it. The select-point command is built from 0 and the
                // current selected point index.
                graphIfc.position = graphTabs.SelectedIndex;

                Context.ExecuteCommand(
                    new CompositeCommand(
                        new SelectPointCommand(0, editor.SelectedPointIndex),
                        new RestoreGraphCommand(graphIfc),
                        true,
                        "Select time graph"
                        ),
                    false
                    );
            }
        }

        /// <summary>
        /// The clone of a snapshot is Reset and submitted as the new point set. The selection is
        /// mirrored: with 5 points and point 1 selected, the new index is 5 - 1 - 1 = 3.
        /// </summary>
        void OnInvertX()
        {
            TimeGraphChannel graph = event_.Effect.SelectedGraph;
            TimeGraphChannel ro = graph.CreateSnapshot();
            TimeGraphChannel @do = ro.Clone();
            @do.Reset();

            ShowLocator pathIfc;
            Timeline.TryGetEffectPosition(out pathIfc, graph);

            context.ExecuteCommand(
                new CompositeCommand(
                    new GraphPointsEditAction(pathIfc, @do.CreateSnapshot()),
                    new SelectPointCommand(ro.CreateSnapshot().GetPointCount() - 1 - editor.SelectedPointIndex, editor.SelectedPointIndex),
                    true,
                    "Invert X"
                    ),
                true
                );
        }
        /// <summary>
        /// The clone of a snapshot is Invalidated and submitted as one action labelled "Invert Y".
        /// The selected point is left unchanged.
        /// </summary>
        void OnInvertY()
        {
            TimeGraphChannel graph = event_.Effect.SelectedGraph;
            TimeGraphChannel ro = graph.CreateSnapshot();
            TimeGraphChannel @do = ro.Clone();
            @do.Invalidate();

            ShowLocator pathIfc;
            Timeline.TryGetEffectPosition(out pathIfc, graph);

            context.ExecuteCommand(
                new GraphPointsEditAction(pathIfc, @do.CreateSnapshot(), "Invert Y"),
                true
                );
        }

        /// <summary>
        /// Writes the selected point, the repeat count and the repeat type into the controls.
        /// ignoreEvents is held for the whole method.
        /// </summary>
        public void UpdateControls()
        {
            ignoreEvents = true;

            double yScale, value;
            double low_rel, hi_rel;
            int selIndex = editor.SelectedPointIndex;
            TimeGraphCurve graph = event_.Effect.SelectedGraph.CreateSnapshot();

            CurveHandles point = graph.GetKey(selIndex);
            double low, hi;
            // The time spinner shows percent and is bounded by the neighbouring keys. For example,
            // neighbours at X 0.2 and 0.6 with the point at 0.45 give a minimum of 20, a maximum
            // of 60 and a value of 45. The first point uses 0 as its lower bound and the last
            // point uses 100 as its upper bound.
            if (0 < selIndex)
            {
                var p = graph.GetKey(selIndex - 1);
                low = p.Center.X;

            }
            else
            {
                low = 0.0;
            }
            if (selIndex + 1 < graph.GetPointCount())
            {
                var p = graph.GetKey(selIndex + 1);
                hi = p.Center.X;
            }
            else
            {
                hi = 1.0;
            }
            timeNumericUpDown.Minimum = (decimal)Math.Round(low * 100.0);
            timeNumericUpDown.Maximum = (decimal)Math.Round(hi * 100.0);
            timeNumericUpDown.Value = (decimal)Math.Round(point.Center.X * 100.0);

            value = point.Center.Y;
            low_rel = graph.GetStep();
            hi_rel = graph.GetOffset();

            // Values shown in the value spinner are graph Y values multiplied by Relto_YScale. Its
            // bounds are clamped to fixed limits.
            yScale = graph.Relto_YScale();
            double increment = graph.GetRange();

            valueNumericUpDown.Increment = (decimal)(increment * yScale);
            valueNumericUpDown.Minimum = (decimal)Math.Max(low_rel * yScale, -1073741824);
            valueNumericUpDown.Maximum = (decimal)Math.Min(hi_rel * yScale, 1073741823.5);
            valueNumericUpDown.Value = (decimal)Math.Round(value * yScale);
            // The value is assigned again here. When the scaled increment rounds to 0 or below
            // (for example 0.4), the shown value is multiplied by 100.
            if (Math.Round(increment * yScale) < .1)
            {
                valueNumericUpDown.Value = (decimal)Math.Round(value * yScale * 100);
            }
            else if (Math.Round(increment * yScale) < .1)
            {
                valueNumericUpDown.Value = (decimal)Math.Round(value * yScale * 10);
            }
            else
            {
                valueNumericUpDown.Value = (decimal)Math.Round(value * yScale);
            }

            // The spinner shows the reciprocal of the editor's repeat, so a Repeat of 0.25 shows
            // as 4. It is written only when it differs.
            double newRepeat = 1.0 / editor.Repeat;
            if (repeatNumericUpDown.Value != (decimal)newRepeat)
            {
                 repeatNumericUpDown.Value = (decimal)newRepeat;
            }

            int index = editor.RepeatTypes.Keys.IndexOf(editor.RepeatType);
            if(repeatTypeComboBox.SelectedIndex != index)
                repeatTypeComboBox.SelectedIndex = index;

            SceneEffect phaseEffect = event_.Effect as SceneEffect;
            if(event_.Effect.SelectedGraph == phaseEffect.PhaseGraph)
            {
                // The phase graph gets a fourth entry, "Original". Replacing ItemsSource is why
                // SelectedIndex is set again from the graph's Type right after.
                repeatTypeComboBox.ItemsSource = new ObservableCollection<string>()
                {
                    "Constant", "Repeat", "Inv. repeat", "Original"
                };
            }
            else
            {
                repeatTypeComboBox.ItemsSource = new ObservableCollection<string>()
                {
                    "Constant", "Repeat", "Inv. repeat"
                };

            }
            repeatTypeComboBox.SelectedIndex = (int)event_.Effect.SelectedGraph.Type;
            // The combo box is enabled for the phase graph, or when the shown repeat count is
            // above 1.
            repeatTypeComboBox.IsEnabled = event_.Effect.SelectedGraph == phaseEffect.PhaseGraph || 1.0 < newRepeat;

            // When the phase graph uses the Original type, the time, value and repeat spinners are
            // disabled.
            bool isOrigType = event_.Effect.SelectedGraph == phaseEffect.PhaseGraph
                && event_.Effect.SelectedGraph.Type == TimeGraphOutsideType.Original;
            timeNumericUpDown.IsEnabled = !isOrigType;
            valueNumericUpDown.IsEnabled = !isOrigType;
            repeatNumericUpDown.IsEnabled = !isOrigType;

            ignoreEvents = false;
        }

        /// <summary>
        /// Converts the percent back to X (45 becomes 0.45) while keeping Y, and submits the edited
        /// copy as a GraphPointsEditAction. Nothing is done while dragging, while controls are
        /// being refreshed, or when no point is selected (-1).
        /// </summary>
        void timeNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (DisposableLock2 lck = LockManager.Instance.WriteLock())
            {
                double time = (double)e.NewValue.Value;

                if (pressed || ignoreEvents)
                {
                    return;
                }

                int index = editor.SelectedPointIndex;

                if (index == -1)
                {
                    return;
                }

                TimeGraphCurve graph = event_.Effect.SelectedGraph.CreateSnapshot();

                ShowLocator pathIfc;
                Timeline.TryGetEffectPosition(out pathIfc, graph);

                CurveHandles point = graph.GetKey(index);

                TimeGraphCurve temp = graph.Clone().CreateSnapshot();

                temp.SetPoint(index, new Point(time / 100.0, point.Center.Y));

                context.ExecuteCommand(
                    new GraphPointsEditAction(
                        pathIfc,
                        temp
                        ),
                    false);
            }
        }

        /// <summary>
        /// Divides the shown value by Relto_YScale to get graph Y, keeps X, submits the edited
        /// copy, and then updates the editor's zoom and translation.
        /// </summary>
        void valueNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (DisposableLock2 lck = LockManager.Instance.WriteLock())
            {
                double value = (double)e.NewValue.Value;

                if (pressed || ignoreEvents)
                {
                    return;
                }

                int index = editor.SelectedPointIndex;

                if (index == -1)
                {
                    return;
                }

                TimeGraphCurve graph = event_.Effect.SelectedGraph.CreateSnapshot();

                ShowLocator pathIfc;
                Timeline.TryGetEffectPosition(out pathIfc, graph);

                CurveHandles point = graph.CreateSnapshot().GetKey(index);

                TimeGraphCurve temp = graph.Clone().CreateSnapshot();

                temp.SetPoint(index, new Point(point.Center.X, value / graph.Relto_YScale()));

                context.ExecuteCommand(
                    new GraphPointsEditAction(
                        pathIfc,
                        temp
                        ),
                    false);

                editor.UpdateZoomAndTranslate();
            }
        }

        /// <summary>
        /// Stores the reciprocal of the shown count, so 4 becomes a Repeat of 0.25. A value of 0
        /// gives positive infinity, which is passed on as is.
        /// </summary>
        void repeatNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (DisposableLock2 lck = LockManager.Instance.WriteLock())
            {
                double value = (double)e.NewValue.Value;

                if (pressed || ignoreEvents)
                {
                    return;
                }

                if (editor.Repeat == 1 / value)
                {
                    return;
                }

                editor.SetRepeat(1 / value);
            }
        }

        void repeatTypeComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            using (DisposableLock2 lck = LockManager.Instance.WriteLock())
            {
                if (repeatTypeComboBox == null)
                {
                    return;
                }

                // The selected index is read before the pressed and ignoreEvents check.
                int index = repeatTypeComboBox.SelectedIndex;

                if (pressed || ignoreEvents)
                {
                    return;
                }

                // Picks the index-th key of RepeatTypes in enumeration order. An index of -1 or
                // past the end leaves the type as the empty string, and that is assigned.
                string type = "";
                foreach (string key in editor.RepeatTypes.Keys)
                {
                    if (index == 0)
                    {
                        type = key;
                        break;
                    }
                    index--;
                }
                editor.RepeatType = type;
            }
        }

        /// <summary>
        /// The effect's selection changes first, then the editor is notified both before and after
        /// the controls are refreshed.
        /// </summary>
        public void SelectGraph(TimeGraphChannel graph)
        {
            event_.Effect.SelectGraph(graph);

            editor.OnSelectedGraph();
            UpdateControls();
            editor.OnSelectedGraph();
        }

        protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
        {
            // The press is marked handled before the base handler runs.
            mouseEvent.Handled = true;
            base.OnPointerPressed(mouseEvent);

            using (DisposableLock2 lck = LockManager.Instance.WriteLock())
            {
                // Despite its name, this flag is true when Ctrl or Meta is held.
                bool shiftKey = ((mouseEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control)
                    ||
                    ((mouseEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);

                PointerPoint currPosit = mouseEvent.GetCurrentPoint(this);

                bool isRCbutton = currPosit.Properties.IsRightButtonPressed;
                // A double click goes to DoubleClick only inside ContentRect and does not change
                // pressed.
                if (mouseEvent.ClickCount == 2)
                {
                    Rect rect1 = ContentRect;
                    if(!rect1.Contains(currPosit.Position))
                    {
                        return;
                    }

                    editor.DoubleClick(currPosit.Position.X - rect1.X, currPosit.Position.Y - rect1.Y, currPosit.Properties.IsRightButtonPressed, shiftKey);
                    return;
                }

                pressed = false;

                Rect rect = ContentRect;

                if (rect.Contains(currPosit.Position) == false)
                {
                    return;
                }

                pressed = true;
                // A right press opens the context menu at the pointer and skips MouseDown. pressed
                // stays set, so moves and the release are still forwarded.
                if (isRCbutton == true)
                {
                    ContextMenu.PlacementRect = new Rect(currPosit.Position.X, currPosit.Position.Y, 1, 1);
                    ContextMenu.Open(this);
                    return;
                }

                // Coordinates are made relative to the widget. For example, a pointer at (130, 40)
                // with ContentRect at (10, 20) gives (120, 20).
                editor.MouseDown(currPosit.Position.X - rect.X, currPosit.Position.Y - rect.Y, currPosit.Properties.IsRightButtonPressed, shiftKey);
            }
        }

        protected override void OnPointerMoved(PointerEventArgs mouseEvent)
        {
            base.OnPointerMoved(mouseEvent);

            using (DisposableLock2 lck = LockManager.Instance.WriteLock())
            {
                // There is no bounds check after the press, so dragging outside the widget keeps
                // reaching the editor.
                if (pressed == false)
                {
                    return;
                }

                PointerPoint currPosit = mouseEvent.GetCurrentPoint(this);
                bool mRC = currPosit.Properties.IsRightButtonPressed;
                bool altmod = ((mouseEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control) ||
                    ((mouseEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);

                Rect rect = ContentRect;

                editor.MouseMove(currPosit.Position.X - rect.Left, currPosit.Position.Y - rect.Top, mRC, altmod);
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs mouseEvent)
        {
            base.OnPointerReleased(mouseEvent);

            using (DisposableLock2 lck = LockManager.Instance.WriteLock())
            {
                if (pressed == false)
                {
                    return;
                }

                // pressed is cleared before MouseUp is forwarded, so later moves are ignored.
                pressed = false;

                PointerPoint currPosit = mouseEvent.GetCurrentPoint(this);
                bool mRC = currPosit.Properties.IsRightButtonPressed;
                bool shiftKey = ((mouseEvent.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control)
                    ||
                    ((mouseEvent.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);

                Rect rect = ContentRect;

                editor.MouseUp(currPosit.Position.X - rect.Left, currPosit.Position.Y - rect.Top, mRC, shiftKey);
            }
        }

        public void Delete()
        {
            editor.DeleteSelectedPoint();
        }

        void ContextMenu_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem menuItem = sender as MenuItem;
                // The menu item's header text picks the action.
                OnPointMenuItemTriggered(ObjUtils.ToStr(menuItem.Header));
            }
        }
        /// <summary>
        /// Matches the header label exactly. Unknown labels do nothing, and the graph-level items
        /// are forwarded to the owning timeline control.
        /// </summary>
        public void OnPointMenuItemTriggered(string item)
        {
            if (item == "Delete")
            {
                editor.DeleteSelectedPoint();
            }
            else if (item == "Line")
            {
                editor.SetCurveOfSelectedPoint(false);
            }
            else if (item == "Curve")
            {
                editor.SetCurveOfSelectedPoint(true);
            }
            else if (item == "Default graph")
            {
                timelineWindow.CreateDefaultGraph();
            }
            else if (item == "Copy graph")
            {
                timelineWindow.CopyGraph();
            }
            else if (item == "Paste graph")
            {
                timelineWindow.PasteGraph();
            }
            else if (item == "Invert X")
            {
                OnInvertX();
            }
            else if (item == "Invert Y")
            {
                OnInvertY();
            }
        }

        public void ResizeEditor()
        {
            if (editor == null)
            {
                return;
            }

            // The editor takes the widget's size. The height is remembered, and the graph redrawn,
            // only when the selected graph allows Y.
            Rect rect = ContentRect;
            editor.Resize(rect.Width, rect.Height);
            if (!event_.Effect.SelectedGraph.IsAllowedY)
            {
                return;
            }
            s_rememberHeight = Bounds.Height;
            Redraw();
        }
        void TimelineGraphUC_LayoutUpdated(object? sender, EventArgs e)
        {

            if (IsOpened == true)
            {
                ResizeEditor();
            }
        }

        public void Draw(SKCanvas canvas)
        {
            using (var paintArea = new SKPaint() { Color = BackgroundColor, IsAntialias = true })
            {
                // The background leaves out the right label strip, while the editor below draws
                // across the whole widget.
                canvas.DrawRect(new SKRect(0, 0, (float)ContentRect.Width - (float)RIGHT_LABEL_WIDTH, (float)ContentRect.Height), paintArea);
            }

            editor.Draw(canvas, new SKRect(0, 0, (float)ContentRect.Width, (float)ContentRect.Height));
        }
    }
}
