/*
 * Handlers for MCP commands, each turning an optional argument dictionary into one application
 * command. Every handler starts from defaults, overwrites each default whose key is present by
 * converting the value's string form, and then hands a command object to ApplicationHost's
 * ExecuteCommand. Some first look up the selected show timeline or a strip. Several hold
 * LockManager's write lock around the call. Any exception from parsing through execution is caught
 * and printed to the console with the command's name, so a failed command does not propagate to
 * the caller.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using LSS.Commands.Controls.Artnets;
using LSS.Commands.Controls.MIDIs;
using LSS.Commands.Controls.MTCs;
using LSS.Commands.Controls.Reactivos;
using LSS.GUI.MainWindow;
using FenbeRa.Bezier;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Linq;

public static partial class McpCommands
{
    private sealed partial class ArgumentsHolder
    {
        /// <summary>
        /// Reads device_index, defaulting to 0 when the dictionary or the key is missing, and
        /// issues the ArtNet device selection. Text that is not an integer, such as "1.5", makes
        /// Convert.ToInt32 raise FormatException, which ends in the log line below.
        /// </summary>
        internal void Execute()
        {
            try
            {
                int selectIndex = 0;
                if (Arguments != null)
                {
                    // ContainsKey guards each read, so absent keys keep their defaults. A key that
                    // is present with a null value throws on ToString and is logged.
                    if (Arguments.ContainsKey("device_index"))
                        selectIndex = Convert.ToInt32(Arguments["device_index"].ToString());
                }

                //
                // Select the ArtNet device
                //
                ApplicationHost.GetInstance().ExecuteCommand(
                    new SelectArtNetDeviceCommand(selectIndex)
                    , ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                // Only the exception message is printed; the type and stack trace are dropped.
                Console.WriteLine("!!! MCP: select_artnet_device command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Inserts an ArtNet strip for a device index and strip ID, both defaulting to 0.
    /// </summary>
    private sealed class InsertArtnetStripHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int deviceIndex = 0;
                int stripID = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("device_index"))
                        deviceIndex = Convert.ToInt32(Arguments["device_index"].ToString());
                    if (Arguments.ContainsKey("strip_id"))
                        stripID = Convert.ToInt32(Arguments["strip_id"].ToString());
                }

                // The write lock is held across the whole composite command and released by the
                // using block even when ExecuteCommand throws.
                using (LockManager.Instance.WriteLock())
                {
                    // Selection of strip points, segments, strips and the output grid cell is
                    // cleared first, inside the same composite as the insert, so all five actions
                    // travel as one command with its own label. Unlike most handlers here, this
                    // one passes false as the third ExecuteCommand argument.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(
                            new SelectStripPointsAction(-1),
                            new SelectStripSegmentAction(BezierPointRef.Invalid()),
                            new UnselectAllStripsAction(),
                            new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                            new InsertArtNetStripAction(){DeviceIndex = deviceIndex, StripID = stripID},
                            true, "Insert strips to ArtNet mapping"),
                        ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: insert_artnet_strip command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a multiscene layer by layer_index, defaulting to 0.
    /// </summary>
    private sealed class CommandPayload25
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int selectIndex = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("layer_index"))
                        selectIndex = Convert.ToInt32(Arguments["layer_index"].ToString());
                }

                //
                // Select layer
                //
                ApplicationHost.GetInstance().ExecuteCommand(
                    new SelectLayerCommand(selectIndex)
                    , ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_multiscene_layer command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Sets the selected show timeline's duration from the duration argument, read as a 64-bit
    /// integer that defaults to 0.
    /// </summary>
    private sealed class CommandPayload312
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                long duration = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("duration"))
                        duration = Convert.ToInt64(Arguments["duration"].ToString());
                }

                MainViewModel context = ApplicationHost.GetInstance().Context;
                Timeline wel = GetSelectedShowTimeline(context);
                // With no selected show timeline, the call ends silently: nothing is executed and
                // nothing is logged.
                if (wel == null)
                {
                    return;
                }

                ShowSelection lssIndex;

                // TryGetSelection supplies the ShowSelection passed to the command; if it fails,
                // the handler also returns without a message.
                if (!Timeline.TryGetSelection(out lssIndex, wel))
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SetTimelineDurationCommand(lssIndex, duration),
                    ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_set_duration command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class TimelineMoveTrackHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int srcLine = 0;
                int dstLine = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("src_line"))
                        srcLine = Convert.ToInt32(Arguments["src_line"].ToString());
                    if (Arguments.ContainsKey("dst_line"))
                        dstLine = Convert.ToInt32(Arguments["dst_line"].ToString());
                }

                MainViewModel context = ApplicationHost.GetInstance().Context;
                Timeline wel = GetSelectedShowTimeline(context);
                if (wel == null)
                {
                    return;
                }

                ShowSelection lssIndex;

                if (!Timeline.TryGetSelection(out lssIndex, wel))
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new MoveTimelineLineAction(lssIndex, srcLine, dstLine),
                    ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_move_track command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Sets the live fade duration from value, an integer defaulting to 0; no lock is taken.
    /// </summary>
    private sealed class CommandPayload40
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int value = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("value"))
                        value = Convert.ToInt32(Arguments["value"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new FadeDurationAction(value),
                    ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_live_fade_duration command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Removes a reactivo command by index. The command takes a list, but this handler puts at most
    /// one index into it; with no reactivo_cmd_index key the list is empty and is still passed on.
    /// </summary>
    private sealed class RemoveReactivoHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                List<int> indices = new List<int>();
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("reactivo_cmd_index"))
                    {
                        indices.Add(Convert.ToInt32(Arguments["reactivo_cmd_index"].ToString()));
                    }
                }

                // Removal runs under LockManager's write lock, which the using block releases even
                // when execution throws.
                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new RemoveReactivoCommand(indices),
                        ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_reactivo_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Same shape as the reactivo removal, keyed by scc_index: at most one index, or an empty list
    /// when the key is absent.
    /// </summary>
    private sealed class RemoveMidiSpecialHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                List<int> indices = new List<int>();
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("scc_index"))
                    {
                        indices.Add(Convert.ToInt32(Arguments["scc_index"].ToString()));
                    }
                }

                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new RemoveMIDISpecialCommand(indices),
                        ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_midi_special_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Moves and/or resizes one timeline event. The original and new times and durations are 64-bit
    /// values defaulting to 0, and is_time_changing defaults to true.
    /// </summary>
    private sealed class TimelineMoveResizeEventHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int eventAddress = 0;
                long orig_time = 0;
                long orig_duration = 0;
                long new_time = 0;
                long new_duration = 0;
                bool is_time_changing = true;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("event_address"))
                        eventAddress = Convert.ToInt32(Arguments["event_address"].ToString());
                    if (Arguments.ContainsKey("orig_time"))
                        orig_time = Convert.ToInt64(Arguments["orig_time"].ToString());
                    if (Arguments.ContainsKey("orig_duration"))
                        orig_duration = Convert.ToInt64(Arguments["orig_duration"].ToString());
                    if (Arguments.ContainsKey("new_time"))
                        new_time = Convert.ToInt64(Arguments["new_time"].ToString());
                    if (Arguments.ContainsKey("new_duration"))
                        new_duration = Convert.ToInt64(Arguments["new_duration"].ToString());
                    // The flag goes through ParseBoolean rather than a Convert call, unlike the
                    // numeric values.
                    if (Arguments.ContainsKey("is_time_changing"))
                        is_time_changing = ParseBoolean(Arguments["is_time_changing"]);
                }

                MainViewModel context = ApplicationHost.GetInstance().Context;
                Timeline wel = GetSelectedShowTimeline(context);
                if (wel == null)
                {
                    return;
                }

                ShowSelection lssIndex;

                if (!Timeline.TryGetSelection(out lssIndex, wel))
                    return;

                // The event address is wrapped in a single-element list because the action takes a
                // list of event IDs.
                List<int> eventIDs = new List<int>();

                eventIDs.Add(eventAddress);

                using (LockManager.Instance.WriteLock())
                {
                    // Both the original and the new time and duration are passed, and the last
                    // argument is fixed to true.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new SetEventTimeAndDurationAction(lssIndex, eventIDs, orig_time, orig_duration, new_time, new_duration, is_time_changing, true),
                        ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_move_resize_event command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a show bank by calling the shows panel's own tab-selection handler with a
    /// constructed event, rather than by setting the tab control's selection.
    /// </summary>
    private sealed class CommandPayload072
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // Nothing happens while BanksView is null, and this is checked before any argument
                // is read.
                if (BanksView == null)
                    return;

                int selectIndex = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("show_index"))
                        selectIndex = Convert.ToInt32(Arguments["show_index"].ToString());
                }

                ShowsUC show = ApplicationHost.GetInstance().Context.MainOpenedWindow.ShowsUC;
                if (show == null)
                    return;

                // The tab control is found by name among the panel's visual descendants; if none
                // is named showsTabs, the call ends without effect.
                TabControl? shows_tabs = show.GetVisualDescendants().OfType<TabControl>().FirstOrDefault(t => t.Name == "showsTabs");
                if (shows_tabs != null)
                {
                    // The show is taken from WEShows.Shows at show_index, which defaults to 0; any
                    // exception from this lookup is caught and logged below.
                    ScenePreview sh = ApplicationHost.GetInstance().Context.WEShows.Shows[selectIndex];
                    
                    if (sh != null)
                    {
                        // The event reports sh as the only added item, no removed items, and the
                        // tab control as its source, mirroring a selection change raised by
                        // showsTabs.
                        SelectionChangedEventArgs sourceArgs = new SelectionChangedEventArgs(SelectingItemsControl.SelectionChangedEvent, Array.Empty<object>(), new[] { sh })
                        {
                            Source = shows_tabs
                        };
                        show.showsTabs_SelectionChanged(shows_tabs, sourceArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_bank error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Sets the size of a video text element; element_index defaults to 0 and size to 0.0.
    /// </summary>
    private sealed class CommandPayload152
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int textIndex = 0;
                float size = 0.0f;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("element_index"))
                    {
                        textIndex = Convert.ToInt32(Arguments["element_index"].ToString());
                    }
                    if (Arguments.ContainsKey("size"))
                    {
                        // Convert.ToSingle on a string follows the current culture, so under a
                        // culture with a comma decimal separator the text "12.5" is not read as
                        // twelve and a half.
                        size = Convert.ToSingle(Arguments["size"].ToString());
                    }
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SetIGTextSizeAction(textIndex, size),
                    ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_video_text_size command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Stops MTC show playback at stop_time, a 64-bit value defaulting to 0 that is held in the
    /// local showTime.
    /// </summary>
    private sealed class MtcStopShowHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                long showTime = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("stop_time"))
                        showTime = Convert.ToInt64(Arguments["stop_time"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new MTCStopShow(showTime), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: mtc_stop_show command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Appends new segments to a strip, gives each the same LED count, and places them as vertical
    /// lines spaced evenly from x1 to x2, each running from y2 at its first point to y1 at its
    /// second. The defaults are 10 lines of 60 LEDs with all coordinates at 0.
    /// </summary>
    private sealed class AddVertLinesHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int stripIndex = 0;
                int numLines = 10;
                int numOfLeds = 60;
                float x1 = 0;
                float y1 = 0;
                float x2 = 0;
                float y2 = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index"))
                        stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());
                    if (Arguments.ContainsKey("num_of_lines"))
                        numLines = Convert.ToInt32(Arguments["num_of_lines"].ToString());
                    if (Arguments.ContainsKey("num_of_leds"))
                        numOfLeds = Convert.ToInt32(Arguments["num_of_leds"].ToString());
                    if (Arguments.ContainsKey("x1"))
                        x1 = Convert.ToSingle(Arguments["x1"].ToString());
                    if (Arguments.ContainsKey("y1"))
                        y1 = Convert.ToSingle(Arguments["y1"].ToString());
                    if (Arguments.ContainsKey("x2"))
                        x2 = Convert.ToSingle(Arguments["x2"].ToString());
                    if (Arguments.ContainsKey("y2"))
                        y2 = Convert.ToSingle(Arguments["y2"].ToString());
                }

                using (LockManager.Instance.WriteLock())
                {
                    // The strip is fetched under the write lock. A null strip returns quietly, and
                    // the using block still releases the lock.
                    var strip = ApplicationHost.GetInstance().Context.Workspace.GetStrip(stripIndex);
                    if (strip == null)
                        return;

                    // New segments start at the strip's current segment count, so they are
                    // appended after the existing ones: a strip with 4 segments receives new
                    // segments 4, 5 and 6 when numLines is 3.
                    BezierPointRef firstLineID = new BezierPointRef(stripIndex, strip.Segments.Count);

                    //
                    // Insert all the needed lines
                    //
                    MultiCommand2 bc = new MultiCommand2(true, "");
                    // Point and segment selection is cleared before the new lines are inserted and
                    // later selected.
                    bc.AddCommand(new SelectStripPointsAction(-1));
                    bc.AddCommand(new SelectStripSegmentAction(BezierPointRef.Invalid()));
                    for (int i = 0; i < numLines; i++)
                    {
                        // Each new index gets an empty curve segment and then points at default
                        // BezierPt positions; the real coordinates are set by the second
                        // composite.
                        bc.AddCommand(new InsertStripSegmentCommand(new BezierPointRef(stripIndex, firstLineID.PointIndex + i), new LedBezierCurve()));
                        bc.AddCommand(new AddStripPointsCommand(new BezierPointRef(stripIndex, firstLineID.PointIndex + i), new BezierPt(), new BezierPt()));
                    }

                    //
                    // Assign LEDs to each line
                    //
                    List<BezierPointRef> selected_ids = new List<BezierPointRef>();
                    // When numLines is zero or less, no segments are inserted, and the selection
                    // and LED count actions receive an empty list.
                    for (int i = 0; i < numLines; i++)
                    {
                        selected_ids.Add(new BezierPointRef(stripIndex, firstLineID.PointIndex + i));
                    }
                    // The new segments are selected, and then all of them get the same LED count
                    // in one action.
                    bc.AddCommand(new SelectStripSegmentAction(selected_ids));
                    bc.AddCommand(new SetLedCountAction(selected_ids, numOfLeds));

                    //
                    // Add the points lines
                    //
                    MultiCommand2 bc2 = new MultiCommand2(true, "");

                    // pointIDs and lineLocations are parallel lists: entry k of one names the
                    // point whose new position is entry k of the other.
                    List<SortKey> pointIDs = new List<SortKey>();
                    List<BezierPt> lineLocations = new List<BezierPt>();

                    for (int i = 0; i < numLines; i++)
                    {
                        // The first line sits at x1 and the last at x2; for example, x1 = 0, x2 =
                        // 10 and three lines give offsets 0, 5 and 10. A single line sits at x1,
                        // because the ternary avoids dividing by numLines - 1 = 0.
                        float x_offset = numLines > 1
                            ? ((float)(x2 - x1)) * ((float)i / (float)(numLines - 1))
                            : 0f;

                        // Point 0 of each segment goes to y2 and point 1 to y1, so every line
                        // spans the two y values at one x.
                        pointIDs.Add(new SortKey(stripIndex, firstLineID.PointIndex + i, 0, false, false));
                        lineLocations.Add(new BezierPt(new System.Drawing.PointF(x1 + x_offset, y2)));
                        pointIDs.Add(new SortKey(stripIndex, firstLineID.PointIndex + i, 1, false, false));
                        lineLocations.Add(new BezierPt(new System.Drawing.PointF(x1 + x_offset, y1)));
                    }

                    bc2.AddCommand(new SetPointsCommand(pointIDs, lineLocations, ""));
                    // bc runs before bc2 inside one outer composite labelled "Add vertical lines",
                    // so positions are assigned only after the segments and points exist.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(bc, bc2, true, "Add vertical lines"), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_vert_lines command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a graph point, passing both new_index and orig_index, each defaulting to 0.
    /// </summary>
    private sealed class SelectGraphPointHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int newIndex = 0;
                int origIndex = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("new_index"))
                        newIndex = Convert.ToInt32(Arguments["new_index"].ToString());
                    if (Arguments.ContainsKey("orig_index"))
                        origIndex = Convert.ToInt32(Arguments["orig_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new SelectGraphPointAction(newIndex, origIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_graph_point command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Issues SelectSceneAction3 with -1 as the first argument and bank_index, defaulting to 0, as
    /// the second; the error text calls this command unselect_scene.
    /// </summary>
    private sealed class CommandPayload06
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int selectIndex = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("bank_index"))
                        selectIndex = Convert.ToInt32(Arguments["bank_index"].ToString());
                }

                //
                // Select scene
                //
                ApplicationHost.GetInstance().ExecuteCommand(
                    new SelectSceneAction3(-1, selectIndex, false, true, false)
                    , ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: unselect_scene command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Replaces the MIDI control at control_index with a new binding on the given channel and
    /// number. Channel and number default to 1, and enabled defaults to true.
    /// </summary>
    private sealed class ChangeMidiControlHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int controlIndex = 0;
                int channel = 1;
                int number = 1;
                bool isEnabled = true;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("control_index"))
                        controlIndex = Convert.ToInt32(Arguments["control_index"].ToString());
                    if (Arguments.ContainsKey("channel"))
                        channel = Convert.ToInt32(Arguments["channel"].ToString());
                    if (Arguments.ContainsKey("number"))
                        number = Convert.ToInt32(Arguments["number"].ToString());
                    if (Arguments.ContainsKey("is_enabled"))
                        isEnabled = ParseBoolean(Arguments["is_enabled"]);
                }

                ControlRegistry weControls = ApplicationHost.GetInstance().Context.WEControls;
                // The bound command is a clone of the first supported MIDI command, not that
                // shared entry itself.
                CommandBase2 controlCommand = weControls.MIDI.SupportedCommands[0].Clone();
                MidiControlBinding midiControl = new MidiControlBinding(new ChannelNumber(channel, number), isEnabled, controlCommand);
                // The binding is built before the write lock is taken; only the command execution
                // runs under the lock.
                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new ChangeMIDIControl(controlIndex, midiControl),
                        ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_midi_control command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Renames the strip scene. A missing dictionary or name key yields the empty string, which is
    /// passed on unchanged.
    /// </summary>
    private sealed class CommandPayload43
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                string name = Arguments != null && Arguments.ContainsKey("name") ? Arguments["name"].ToString() : "";
                ApplicationHost.GetInstance().ExecuteCommand(new SetStripSceneNameAction(name), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_strip_scene_name command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Sets the live blue value from value, defaulting to 0.
    /// </summary>
    private sealed class CommandPayload37
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int value = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("value"))
                        value = Convert.ToInt32(Arguments["value"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SetBlueCommand(value),
                    ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_live_blue command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Starts learning an ArtNet special command for scc_index at dmx_address, both defaulting to
    /// 0.
    /// </summary>
    private sealed class LearnArtnetSpecialHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int sccIndex = 0;
                int dmxAddress = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("scc_index"))
                        sccIndex = Convert.ToInt32(Arguments["scc_index"].ToString());
                    if (Arguments.ContainsKey("dmx_address"))
                        dmxAddress = Convert.ToInt32(Arguments["dmx_address"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LearnArtnetSpecialCommand(sccIndex, dmxAddress),
                    ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: learn_artnet_special_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Adds one point at (x, y) to the object at object_index on strip strip_index, all defaulting
    /// to 0; unlike the vertical-line handler, this one takes no write lock.
    /// </summary>
    private sealed class AddStripPointsHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int stripIndex = 0;
                int objectIndex = 0;
                float x = 0;
                float y = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index"))
                        stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());
                    if (Arguments.ContainsKey("object_index"))
                        objectIndex = Convert.ToInt32(Arguments["object_index"].ToString());
                    if (Arguments.ContainsKey("x"))
                        x = Convert.ToSingle(Arguments["x"].ToString());
                    if (Arguments.ContainsKey("y"))
                        y = Convert.ToSingle(Arguments["y"].ToString());
                }

                BezierPointRef objID = new BezierPointRef(stripIndex, objectIndex);

                ApplicationHost.GetInstance().ExecuteCommand(
                    new AddStripPointsCommand(objID, new BezierPt(new System.Drawing.PointF(x, y))),
                    ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_strip_points command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Copy returns whatever CaptureWindowPreview produces from Source; the class holds no other
    /// state.
    /// </summary>
    private sealed class ArgumentsCopier2
    {
        public Dictionary<string, object> Source;

        internal Dictionary<string, object> Copy()
        {
            return CaptureWindowPreview(Source);
        }
    }

    private sealed partial class BankEntry
    {
        /// <summary>
        /// The scene bank this entry carries.
        /// </summary>
        public SceneBank Payload;
    }
}
