/*
 * Each nested handler turns one MCP request into one application command. Its Execute reads
 * optional entries from the string-keyed Arguments dictionary, converts them to typed values with
 * fixed defaults, builds a command object and passes it to
 * ApplicationHost.GetInstance().ExecuteCommand. Several handlers hold LockManager's write lock
 * around that call. The timeline handlers first resolve the selected show timeline and its
 * selection, and they stop quietly if either is missing. Every handler catches its own exceptions
 * and writes them to the console, so a bad request never reaches the caller. ControlFilter
 * forwards each Avalonia control type to MatchControl together with its shared include and exclude
 * patterns.
 */
#nullable enable
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using LSS.Commands.Controls.MCPs;
using LSS.Commands.Controls.MIDIs;
using LSS.Commands.Controls.MTCs;
using LSS.Data.Controls;
using LSS.Data.Scenes.StripScene;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static partial class McpCommands
{
    private sealed partial class CommandPayload42
    {
        /// <summary>
        /// Removes the grid at grid_index, using 0 when the key or the whole dictionary is absent;
        /// no lock is taken here.
        /// </summary>
        internal void Execute()
        {
            try
            {
                int gridIndex = 0;
                // The value goes through ToString and then Convert.ToInt32, so a boxed 5 and the
                // string "5" both give 5. "5.0" or "abc" throw FormatException, values past the
                // int range throw OverflowException, and a null entry throws on ToString; all of
                // these end in the catch below and no command runs.
                if (Arguments != null && Arguments.ContainsKey("grid_index"))
                    gridIndex = Convert.ToInt32(Arguments["grid_index"].ToString());
                ApplicationHost.GetInstance().ExecuteCommand(new RemoveGridAction(gridIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                // Failures are only logged with the command name, and the caller gets neither a
                // result nor an exception.
                Console.WriteLine("!!! MCP: remove_grid command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a MIDI device by its numeric index, following the same parse-then-execute pattern.
    /// </summary>
    private sealed class SelectMidiDeviceHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int index = 0;
                if (Arguments != null && Arguments.ContainsKey("index"))
                    index = Convert.ToInt32(Arguments["index"].ToString());

                // No range check happens here, so -1 or an index past the device list reaches
                // SelectMIDIDevice unchanged.
                ApplicationHost.GetInstance().ExecuteCommand(new SelectMIDIDevice(index), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_midi_device command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Removes a library group by group_index, defaulting to group 0 when the argument is missing.
    /// </summary>
    private sealed class CommandPayload55
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int groupIndex = 0;
                if (Arguments != null && Arguments.ContainsKey("group_index"))
                    groupIndex = Convert.ToInt32(Arguments["group_index"].ToString());
                ApplicationHost.GetInstance().ExecuteCommand(new RemoveLibGroupEffect(groupIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_lib_group command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class TimelineMoveResizeEventLineHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            // LIST mode timeline move/resize (single raw track line).
            try
            {
                // All four values are parsed before the timeline is looked up, so one malformed
                // argument aborts in the catch before any state is read; missing ones stay 0.
                int eventAddress = 0;
                long newTime = 0;
                long newDuration = 0;
                int newLine = 0;

                if (Arguments != null && Arguments.ContainsKey("event_address"))
                    eventAddress = Convert.ToInt32(Arguments["event_address"].ToString());
                if (Arguments != null && Arguments.ContainsKey("new_time"))
                    newTime = Convert.ToInt64(Arguments["new_time"].ToString());
                if (Arguments != null && Arguments.ContainsKey("new_duration"))
                    newDuration = Convert.ToInt64(Arguments["new_duration"].ToString());
                if (Arguments != null && Arguments.ContainsKey("new_line"))
                    newLine = Convert.ToInt32(Arguments["new_line"].ToString());

                MainViewModel? ac = ApplicationHost.GetInstance().Context;
                // The context is nullable and is passed straight to GetSelectedShowTimeline, which
                // decides what a missing context yields.
                Timeline? curTimeline = GetSelectedShowTimeline(ac);
                // Without a selected show timeline the handler returns with no log line and no
                // command.
                if (curTimeline == null) return;

                ShowSelection selection;
                // A failed selection lookup is also a silent return, so the move only runs when
                // both a timeline and a selection exist.
                if (!Timeline.TryGetSelection(out selection, curTimeline)) return;

                // The write lock is held for the whole ExecuteCommand call, and the using block
                // releases it even if the command throws.
                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new MoveEffect(selection, eventAddress, newTime, newDuration, newLine, true), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_move_resize_event_line command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class CommandPayload64
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // The value defaults to "auto" only when the key or dictionary is missing; a null
                // entry throws on ToString and is logged.
                string typeStr = Arguments != null && Arguments.ContainsKey("type") ? Arguments["type"].ToString() : "auto";

                MainViewModel? ac = ApplicationHost.GetInstance().Context;
                Timeline? curTimeline = GetSelectedShowTimeline(ac);
                if (curTimeline == null) return;

                ShowSelection selection;
                if (!Timeline.TryGetSelection(out selection, curTimeline)) return;

                // The comparison ignores case, so "Custom" or "CUSTOM" select Custom, while
                // anything else, such as "auto", "fixed" or an empty string, falls back to Auto.
                DurationMode intervalType = typeStr.ToLowerInvariant() == "custom" ? DurationMode.Custom : DurationMode.Auto;

                ApplicationHost.GetInstance().ExecuteCommand(new SetTimelineIntervalAction(selection, intervalType), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_set_interval_type command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class AddLibAnimHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int groupIndex = 0;
                // Without arguments the new animation gets an empty name and the Digital type in
                // group 0.
                string name = "", type = "Digital";

                if (Arguments != null && Arguments.ContainsKey("group_index"))
                    groupIndex = Convert.ToInt32(Arguments["group_index"].ToString());
                if (Arguments != null && Arguments.ContainsKey("name"))
                    name = Arguments["name"].ToString();
                if (Arguments != null && Arguments.ContainsKey("type"))
                    type = Arguments["type"].ToString();

                using (LockManager.Instance.WriteLock())
                {
                    // This comparison is exact and case-sensitive: "Digital" yields a digital
                    // animation, while "digital", "Analog" or any other text yields an analog one.
                    // The animation is created inside the write lock.
                    StripAnimation anim = type == "Digital" ? DigitalAnim.GenerateEmptyAnim() : AnalogAnim.GenerateEmptyAnim();

                    // The add and the ShowLibGroupAction for the same group are wrapped in one
                    // MultiCommand2 labelled "Add animation", so both are submitted as a single
                    // command.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(new AddLibraryAnimationAction(groupIndex, new StripSceneEntry(name, anim)), new ShowLibGroupAction(groupIndex), true, "Add animation"),
                        ActionKind.None, true, false
                    );
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_lib_anim command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class CommandPayload35
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int value = 0;
                if (Arguments != null && Arguments.ContainsKey("value"))
                    value = Convert.ToInt32(Arguments["value"].ToString());

                // The red value is passed through without clamping, so 300 or -1 reaches
                // SetRedAction as given.
                ApplicationHost.GetInstance().ExecuteCommand(new SetRedAction(value), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_live_red command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class CommandPayload50
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // The && chain short-circuits, so ParseBoolean is only called when the key exists;
                // a missing key or dictionary means false and disables.
                bool enabled = Arguments != null && Arguments.ContainsKey("enabled") && ParseBoolean(Arguments["enabled"]);

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeMCPEnabled(enabled), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                var message = "!!! MCP: mcp_enabled command error: " + ex.Message + " !!!";
                System.Console.WriteLine(message);
            }
        }
    }

    private sealed class CommandPayload102
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int stripIndex = 0;
                if (Arguments != null && Arguments.ContainsKey("strip_index"))
                    stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());

                using (LockManager.Instance.WriteLock())
                {
                    // Three commands go out as one "Unselect strip" MultiCommand2: point selection
                    // with -1, segment selection with an invalid Bezier reference, and then the
                    // strip unselect. This call passes false as the third ExecuteCommand argument,
                    // unlike most handlers here.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(new SelectStripPointsAction(-1), new SelectStripSegmentAction(BezierPointRef.Invalid()), new UnselectStripCommand(stripIndex),
                        true, string.Format("Unselect strip")),
                        ActionKind.None, false, false
                    );
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: unselect_strip command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class CommandPayload72
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                long duration = 0;
                if (Arguments != null && Arguments.ContainsKey("duration"))
                    duration = Convert.ToInt64(Arguments["duration"].ToString());

                // The duration is parsed as a 64-bit integer and defaults to 0 when absent.
                ApplicationHost.GetInstance().ExecuteCommand(new StripSceneDurationAction(duration), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_strip_scene_duration command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ChangeReactivoDeviceHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int deviceIndex = 0;
                if (Arguments != null && Arguments.ContainsKey("device_index"))
                    deviceIndex = Convert.ToInt32(Arguments["device_index"].ToString());

                // The command type is fully qualified here instead of being brought in by a using
                // directive.
                ApplicationHost.GetInstance().ExecuteCommand(new LSS.Commands.Controls.Reactivos.ChangeReactivoDevice(deviceIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_reactivo_device command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class CommandPayload27
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int numOfPoints = 0;
                if (Arguments != null && Arguments.ContainsKey("num_of_points"))
                    numOfPoints = Convert.ToInt32(Arguments["num_of_points"].ToString());

                // The checks and the command run under the write lock, so the curve count read
                // below and the change are taken in one locked section.
                using (LockManager.Instance.WriteLock())
                {
                    // While another command is still processing, the request is dropped without a
                    // log line.
                    if (ApplicationHost.GetInstance().CommandIsProcessing)
                        return;
                    List<LedBezierCurve> tempCurveStrips = ApplicationHost.GetInstance().Context.GetSelectedCurves();

                    if (tempCurveStrips.Count == 0)
                        return;

                    // Only the first selected curve is compared. If it has 60 LEDs and
                    // num_of_points is 60, nothing happens; with 80, SetLedCountAction is sent for
                    // all selected segment addresses. A missing num_of_points means 0, which sets
                    // the count to 0 unless the first curve already has 0.
                    int numOfLEDs = tempCurveStrips[0].NumOfLEDs;
                    if (numOfLEDs == numOfPoints)
                        return;

                    ApplicationHost.GetInstance().ExecuteCommand(new SetLedCountAction(ApplicationHost.GetInstance().Context.SelSegAddresses, numOfPoints), ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_curve_leds command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ChangeMtcTimeOffsetHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int showIndex = 0;
                int hour = 0, minute = 0, second = 0, millisecond = 0;

                if (Arguments != null && Arguments.ContainsKey("show_index"))
                    showIndex = Convert.ToInt32(Arguments["show_index"].ToString());
                if (Arguments != null && Arguments.ContainsKey("hour"))
                    hour = Convert.ToInt32(Arguments["hour"].ToString());
                if (Arguments != null && Arguments.ContainsKey("minute"))
                    minute = Convert.ToInt32(Arguments["minute"].ToString());
                if (Arguments != null && Arguments.ContainsKey("second"))
                    second = Convert.ToInt32(Arguments["second"].ToString());
                if (Arguments != null && Arguments.ContainsKey("millisecond"))
                    millisecond = Convert.ToInt32(Arguments["millisecond"].ToString());

                // Missing parts stay 0, so hour=1 and minute=2 give MTCTime(1, 2, 0, 0); no range
                // check on the parts happens in this handler.
                MTCTime time = new MTCTime(hour, minute, second, millisecond);
                ApplicationHost.GetInstance().ExecuteCommand(new ChangeMTCTimeOffset(showIndex, time), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_mtc_time_offset command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class CommandPayload53
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // As with the enabled flag, a missing allow key means false, and ParseBoolean is
                // skipped.
                bool allow = Arguments != null && Arguments.ContainsKey("allow") && ParseBoolean(Arguments["allow"]);

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeMCPAllowControl(allow), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                var message = "!!! MCP: mcp_allow_control command error: " + ex.Message + " !!!";
                System.Console.WriteLine(message);
            }
        }
    }

    private sealed class BackgroundIntensityHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                float intensity = 0;
                if (Arguments != null && Arguments.ContainsKey("intensity"))
                    intensity = Convert.ToSingle(Arguments["intensity"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(new BackgroundIntensityCommand(intensity), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: background_intensity command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class MtcPlayShowHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                long startTime = 0;
                if (Arguments != null && Arguments.ContainsKey("start_time"))
                    startTime = Convert.ToInt64(Arguments["start_time"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(new MTCPlayShow(startTime), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: mtc_play_show command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed partial class ControlFilter
    {
        /// <summary>
        /// Both patterns are read on every Match call, so changing them affects all later matches
        /// by this instance.
        /// </summary>
        public Regex IncludePattern;
        public Regex ExcludePattern;

        /// <summary>
        /// Each Match method forwards its control and both patterns to MatchControl, which alone
        /// decides the result.
        /// </summary>
        internal bool MatchButton(Button button) => MatchControl(button, IncludePattern, ExcludePattern);

        internal bool MatchToggleButton(ToggleButton toggle) => MatchControl(toggle, IncludePattern, ExcludePattern);

        internal bool MatchCheckBox(CheckBox checkBox) => MatchControl(checkBox, IncludePattern, ExcludePattern);

        internal bool MatchSlider(Slider slider) => MatchControl(slider, IncludePattern, ExcludePattern);

        internal bool MatchLssSlider(LSSSlider slider) => MatchControl(slider, IncludePattern, ExcludePattern);

        internal bool MatchNumericUpDown(NumericUpDown numeric) => MatchControl(numeric, IncludePattern, ExcludePattern);

        internal bool MatchTextBox(TextBox textBox) => MatchControl(textBox, IncludePattern, ExcludePattern);

        internal bool MatchComboBox(ComboBox comboBox) => MatchControl(comboBox, IncludePattern, ExcludePattern);

        internal bool MatchTabControl(TabControl tabControl) => MatchControl(tabControl, IncludePattern, ExcludePattern);

        internal bool MatchTabItem(TabItem tabItem) => MatchControl(tabItem, IncludePattern, ExcludePattern);

        /// <summary>
        /// The Alternate variants make the same MatchControl call as their plain counterparts, so
        /// for the same control and patterns they return the same result.
        /// </summary>
        internal bool MatchButtonAlternate(Button button) => MatchControl(button, IncludePattern, ExcludePattern);

        internal bool MatchToggleButtonAlternate(ToggleButton toggle) => MatchControl(toggle, IncludePattern, ExcludePattern);

        internal bool MatchCheckBoxAlternate(CheckBox checkBox) => MatchControl(checkBox, IncludePattern, ExcludePattern);

        internal bool MatchSliderAlternate(Slider slider) => MatchControl(slider, IncludePattern, ExcludePattern);

        internal bool MatchLssSliderAlternate(LSSSlider slider) => MatchControl(slider, IncludePattern, ExcludePattern);
    }
}
