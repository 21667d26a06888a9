/*
 * Handlers for MCP tool calls, each turning a dictionary of snake_case arguments into one
 * application command. Every handler's Execute reads its optional values and falls back to
 * defaults when a key or the whole dictionary is missing. It then converts them, builds an action
 * or a grouped MultiCommand2, and passes it to ApplicationHost.GetInstance().ExecuteCommand.
 * Several handlers hold the LockManager write lock around that call. The two timeline handlers
 * first resolve the selected show, its selection and the target effect, and quietly return when
 * any of these is missing. Every exception from parsing or execution is caught and written to the
 * console with the tool name, and nothing is rethrown, so the caller gets no failure signal.
 */
using LSS.Commands;
using System;
using System.Collections.Generic;

public static partial class McpCommands
{
    #region Command Handlers
    private sealed partial class AddShowControlEvent
    {
        /// <summary>
        /// Reads show_index, control_type, start_time and repeat, which default to 0, 0, 0 and
        /// false, then issues a single ShowControl command under the write lock.
        /// </summary>
        internal void Execute()
        {
            try
            {
                int showIndex = 0;
                int controlType = 0;
                long startTime = 0;
                bool repeat = false;

                // A null Arguments dictionary is accepted and keeps every default, so the command
                // still runs with show 0, control type 0, time 0 and no repeat.
                if (Arguments != null)
                {
                    // Each value is turned into a string before conversion, so a string "5" and a
                    // boxed integer 5 both give 5. "5.5" throws FormatException, and a null entry
                    // throws NullReferenceException on ToString. Either one lands in the catch
                    // below, and no command is issued.
                    if (Arguments.ContainsKey("show_index"))
                        showIndex = Convert.ToInt32(Arguments["show_index"].ToString());
                    if (Arguments.ContainsKey("control_type"))
                        controlType = Convert.ToInt32(Arguments["control_type"].ToString());
                    if (Arguments.ContainsKey("start_time"))
                        startTime = Convert.ToInt64(Arguments["start_time"].ToString());
                    // Convert.ToBoolean on a string accepts only "true" or "false", in any letter
                    // case. "1" or "yes" throws, unlike the ParseBoolean helper that other
                    // handlers use.
                    if (Arguments.ContainsKey("repeat"))
                        repeat = Convert.ToBoolean(Arguments["repeat"].ToString());
                }

                // The using block disposes the lock object whether ExecuteCommand returns or
                // throws, so the lock covers this one command only.
                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    // The integer is cast directly to ShowControl.Type. A C# enum cast does not
                    // check the value, so an undefined number such as 99 is passed through as is.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new LSS.Commands.Controls.ShowControl(
                            showIndex, 
                            (LSS.Commands.Controls.ShowControl.Type)controlType, 
                            startTime, 
                            repeat, 
                            false),
                        ActionKind.None,
                        true,
                        false);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged here. The caller sees neither an exception nor a
                // result.
                Console.WriteLine($"!!! MCP: add_show_control_event command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for move_me_output. It moves one output from output_index to dest_index and
    /// reselects it, all as one grouped command labelled "Move output".
    /// </summary>
    private sealed class CommandPayload34
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Both indices default to 0 and are not range-checked before the command is built.
        /// </summary>
        internal void Execute()
        {
            try
            {
                int outputIndex = 0;
                int destIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("output_index"))
                        outputIndex = Convert.ToInt32(Arguments["output_index"].ToString());
                    if (Arguments.ContainsKey("dest_index"))
                        destIndex = Convert.ToInt32(Arguments["dest_index"].ToString());
                }

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    // The first five actions clear strip-point, segment, strip, output and
                    // mapping-strip selection. Only after that does MoveOutputCommand run, and the
                    // last action selects an output by the adjusted index.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(
                            new SelectStripPointsAction(-1),
                            new SelectStripSegmentAction(BezierPointRef.Invalid()),
                            new UnselectAllStripsAction(),
                            new SelectOutputsAction(-1),
                            new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                            new MoveOutputCommand(outputIndex, destIndex),
                            new SelectOutputsAction(
                                outputIndex < destIndex ? destIndex - 1 : destIndex),
                            true,
                            "Move output"),
                        ActionKind.None,
                        false,
                        false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: move_me_output command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for unselect_sd_card_file. It passes file_index, default 0, to UnselectSdCardAction
    /// under the write lock.
    /// </summary>
    private sealed class CommandPayload10
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int fileIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("file_index"))
                        fileIndex = Convert.ToInt32(Arguments["file_index"].ToString());
                }

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new UnselectSdCardAction(fileIndex),
                        ActionKind.None,
                        false,
                        false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: unselect_sd_card_file command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for join_strip_segments. It joins two points that lie on the same strip.
    /// </summary>
    private sealed class CommandPayload13
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // All five indices default to 0. With no arguments at all, point 0 of object 0 is
                // joined to itself on strip 0.
                int stripIndex1 = 0;
                int objectIndex1 = 0;
                int pointIndex1 = 0;
                int objectIndex2 = 0;
                int pointIndex2 = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index"))
                        stripIndex1 = Convert.ToInt32(Arguments["strip_index"].ToString());
                    if (Arguments.ContainsKey("object_index1"))
                        objectIndex1 = Convert.ToInt32(Arguments["object_index1"].ToString());
                    if (Arguments.ContainsKey("point_index1"))
                        pointIndex1 = Convert.ToInt32(Arguments["point_index1"].ToString());
                    if (Arguments.ContainsKey("object_index2"))
                        objectIndex2 = Convert.ToInt32(Arguments["object_index2"].ToString());
                    if (Arguments.ContainsKey("point_index2"))
                        pointIndex2 = Convert.ToInt32(Arguments["point_index2"].ToString());
                }

                // Both keys take stripIndex1, so only the object and point indices can differ
                // between source and destination. Both trailing flags are false in each key.
                var source = new SortKey(stripIndex1, objectIndex1, pointIndex1, false, false);
                var destination = new SortKey(stripIndex1, objectIndex2, pointIndex2, false, false);

                // This call runs without the LockManager write lock that the selection handlers
                // take.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new JoinPointsAction(source, destination),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: join_strip_segments command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_strip_segment. It wraps strip_index and segment_index, both default 0, in
    /// a BezierPointRef and passes it to SelectStripSegmentAction under the write lock.
    /// </summary>
    private sealed class CommandPayload18
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int stripIndex = 0;
                int segmentIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index"))
                        stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());
                    if (Arguments.ContainsKey("segment_index"))
                        segmentIndex = Convert.ToInt32(Arguments["segment_index"].ToString());
                }

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new SelectStripSegmentAction(
                            new BezierPointRef(stripIndex, segmentIndex)),
                        ActionKind.None,
                        false,
                        false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_strip_segment command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_show. It passes show_index, default 0, to SelectShowAction.
    /// </summary>
    private sealed class CommandPayload08
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int showIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("show_index"))
                        showIndex = Convert.ToInt32(Arguments["show_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SelectShowAction(showIndex),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_show command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_anim_frame. It selects the frame identified by strip_id and frame_index,
    /// both default 0, through a StripFrameKey.
    /// </summary>
    private sealed class SelectAnimFrame
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int stripId = 0;
                int frameIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_id"))
                        stripId = Convert.ToInt32(Arguments["strip_id"].ToString());
                    if (Arguments.ContainsKey("frame_index"))
                        frameIndex = Convert.ToInt32(Arguments["frame_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SelectAnimFrameAction(
                        new StripFrameKey(stripId, frameIndex)),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_anim_frame command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for timeline_remove_effect. It finds an effect on the selected show's timeline and
    /// issues MoveEffectAction for it.
    /// </summary>
    private sealed class TimelineRemoveEffect
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // -1 marks "no address given". Any negative value, whether supplied or the
                // default, makes the handler use the currently selected event's effect instead.
                int eventAddress = -1;
                bool updateTimelineDuration = true;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("event_address"))
                        eventAddress = Convert.ToInt32(Arguments["event_address"].ToString());

                    // Read with ParseBoolean rather than Convert.ToBoolean. When the key is absent
                    // the value stays true.
                    if (Arguments.ContainsKey("update_timeline_duration"))
                        updateTimelineDuration = ParseBoolean(Arguments["update_timeline_duration"]);
                }

                // The effect is found in three steps: the selected show timeline, then its
                // selection through TryGetShowSelection, then the event. Any step that yields
                // nothing ends the handler without logging.
                var ui = ApplicationHost.GetInstance().Context;
                var show = GetSelectedShowTimeline(ui);
                if (show == null)
                    return;

                if (!Timeline.TryGetShowSelection(out var ws, show))
                    return;

                EffectBase effect = null;

                if (eventAddress >= 0)
                {
                    // An address that matches no event gives null through ?., so it reaches the
                    // null check below instead of throwing.
                    var ev = Timeline.GetEventByAddress(ws, eventAddress);
                    effect = ev?.Effect;
                }
                else
                {
                    effect = GetSelectedEventEffect(ui, show);
                }

                if (effect == null)
                    return;

                // Only the command runs under the lock. The show, selection and effect are looked
                // up before it is taken.
                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    // The action passes the show selection, the resolved effect and the duration
                    // flag to MoveEffectAction.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MoveEffectAction(ws, effect, updateTimelineDuration),
                        ActionKind.None,
                        true,
                        false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: timeline_remove_effect command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for remove_strip_segments. It builds a BezierPointRef from strip_index and
    /// object_index, both default 0, and passes it to RemoveStripSegmentsAction without taking the
    /// write lock.
    /// </summary>
    private sealed class CommandPayload30
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int stripIndex = 0;
                int objectIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index"))
                        stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());
                    if (Arguments.ContainsKey("object_index"))
                        objectIndex = Convert.ToInt32(Arguments["object_index"].ToString());
                }

                var index = new BezierPointRef(stripIndex, objectIndex);
                ApplicationHost.GetInstance().ExecuteCommand(
                    new RemoveStripSegmentsAction(index),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: remove_strip_segments command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_me_output. It clears mapping-strip, point, segment and strip selection,
    /// then selects output_index (default 0), grouped under the label "Select output".
    /// </summary>
    private sealed class CommandPayload16
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int outputIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("output_index"))
                        outputIndex = Convert.ToInt32(Arguments["output_index"].ToString());
                }

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                        // The mapping-strip selection is reset first here, whereas move_me_output
                        // resets it last among its clearing actions.
                        ApplicationHost.GetInstance().ExecuteCommand(
                            new MultiCommand2(
                                new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                                new SelectStripPointsAction(-1),
                                new SelectStripSegmentAction(BezierPointRef.Invalid()),
                                new UnselectAllStripsAction(),
                                new SelectOutputsAction(outputIndex),
                                true,
                            "Select output"),
                        ActionKind.None,
                        false,
                        false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_me_output command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for change_reactivo_command. It builds a ReactivoTrigger from the arguments and
    /// applies it to the reactivo command entry at reactivo_cmd_index.
    /// </summary>
    private sealed class ChangeReactivoCommand2
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int index = 0;
                int triggerIndex = 0;
                int parameter = 0;
                // Defaults: condition "greater", trigger, parameter and command index 0, and
                // is_enabled true.
                string conditionStr = "greater";
                bool isEnabled = true;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("reactivo_cmd_index"))
                        index = Convert.ToInt32(Arguments["reactivo_cmd_index"].ToString());
                    if (Arguments.ContainsKey("trigger_index"))
                        triggerIndex = Convert.ToInt32(Arguments["trigger_index"].ToString());
                    if (Arguments.ContainsKey("parameter"))
                        parameter = Convert.ToInt32(Arguments["parameter"].ToString());
                    if (Arguments.ContainsKey("condition"))
                        conditionStr = Arguments["condition"].ToString();
                    // is_enabled goes through ParseBoolean, while the indices and parameter use
                    // Convert.ToInt32 and fail into the catch on non-integer text.
                    if (Arguments.ContainsKey("is_enabled"))
                        isEnabled = ParseBoolean(Arguments["is_enabled"]);
                }

                // The match is case-insensitive through ToLowerInvariant. "LESS" gives Less and
                // "Press" gives Press, while "greater", any unknown word such as "gt", and an
                // empty string all give Greater.
                LSS.Data.Controls.ReactivoCondition condition = 
                    conditionStr.ToLowerInvariant() == "less" ? LSS.Data.Controls.ReactivoCondition.Less :
                    conditionStr.ToLowerInvariant() == "equal" ? LSS.Data.Controls.ReactivoCondition.Equal :
                    conditionStr.ToLowerInvariant() == "press" ? LSS.Data.Controls.ReactivoCondition.Press :
                    conditionStr.ToLowerInvariant() == "release" ? LSS.Data.Controls.ReactivoCondition.Release :
                    LSS.Data.Controls.ReactivoCondition.Greater;

                var ui = ApplicationHost.GetInstance().Context;
                var reactivo = ui.WEControls.Reactivo;
                // The trigger's command is always a Clone() of the first SupportedCommands entry,
                // whatever else is given. The context and reactivo data are read before the write
                // lock is taken.
                var presets = reactivo.SupportedCommands[0].Clone();

                var command = new ReactivoTrigger(triggerIndex, condition, parameter, isEnabled, presets);

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    // reactivo_cmd_index is not range-checked here; the value goes straight into
                    // ChangeReactivoCommand.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new LSS.Commands.Controls.Reactivos.ChangeReactivoCommand(index, command),
                        ActionKind.None,
                        true,
                        false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: change_reactivo_command command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for set_preview_time. It converts time to a long, default 0, and passes it to
    /// SetGlobalPreviewTimeAction.
    /// </summary>
    private sealed class CommandPayload65
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                long time = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("time"))
                        time = Convert.ToInt64(Arguments["time"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SetGlobalPreviewTimeAction(time),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: set_preview_time command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for set_video_scene_name. It passes the name argument to SetVideoSceneNameCommand.
    /// </summary>
    private sealed class CommandPayload44
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // A missing key or a null dictionary gives an empty name. A key that is present
                // with a null value throws on ToString and is logged.
                string name = Arguments != null && Arguments.ContainsKey("name") ? Arguments["name"].ToString() : "";
                ApplicationHost.GetInstance().ExecuteCommand(
                    new SetVideoSceneNameCommand(name),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: set_video_scene_name command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_sd_card_show. It uses SelectShowsAction, which is a separate action from
    /// the SelectShowAction that select_show uses. show_index defaults to 0.
    /// </summary>
    private sealed class CommandPayload07
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int showIndex = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("show_index"))
                        showIndex = Convert.ToInt32(Arguments["show_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SelectShowsAction(showIndex),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_sd_card_show command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_me_output_strip. It selects the mapping strip at the GridCell
    /// (output_index, strip_index), both default 0, under the write lock.
    /// </summary>
    private sealed class CommandPayload17
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int outputIndex = 0;
                int stripIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("output_index"))
                        outputIndex = Convert.ToInt32(Arguments["output_index"].ToString());
                    if (Arguments.ContainsKey("strip_index"))
                        stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());
                }

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                    {
                        // The first SelectMEOutputStripAction is given an empty cell and the last
                        // one the requested cell. Point, segment and strip selection are cleared
                        // between them, all in one group labelled "Select mapping strip".
                        ApplicationHost.GetInstance().ExecuteCommand(
                            new MultiCommand2(
                                new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                                new SelectStripPointsAction(-1),
                                new SelectStripSegmentAction(BezierPointRef.Invalid()),
                                new UnselectAllStripsAction(),
                                new SelectMEOutputStripAction(
                                    new GridCell(outputIndex, stripIndex)),
                                true,
                                "Select mapping strip"),
                            ActionKind.None,
                            false,
                            false);
                    }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_me_output_strip command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_dmx_item. It selects a DMX item of the selected mapping and, when an item
    /// is found, also the LED strip that item is tied to.
    /// </summary>
    private sealed class CommandPayload15
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int dmxIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("dmx_index"))
                        dmxIndex = Convert.ToInt32(Arguments["dmx_index"].ToString());
                }

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    var ui = ApplicationHost.GetInstance().Context;
                    // -1 skips the lookup and leaves item null. Any other value indexes Items
                    // directly, so an out-of-range index throws inside the lock and is logged, and
                    // nothing is executed.
                    ChannelSlot2 item =
                        dmxIndex != -1
                        ? ui.SelectedMapping.DMX.Items[dmxIndex]
                        : null;

                    // item is null either for index -1 or when the stored entry itself is null.
                    // Both cases take the else branch.
                    if (item != null)
                    {
                        var weStrips = ui.WEStrips;
                        // The item's AnalogStripIndex is used as a strip id for FindStripById, not
                        // as a list position. The strip found is then converted to its position in
                        // LEDStrips, which SelectStripAction takes.
                        var strip = weStrips.FindStripById(item.AnalogStripIndex);
                        var index = weStrips.LEDStrips.IndexOf(strip);
                        ApplicationHost.GetInstance().ExecuteCommand(
                            new MultiCommand2(
                                new SelectStripPointsAction(-1),
                                new SelectStripSegmentAction(BezierPointRef.Invalid()),
                                new UnselectAllStripsAction(),
                                new CommandIndex(dmxIndex),
                                new SelectStripAction(index),
                                true,
                                "Select DMX item"),
                            ActionKind.None,
                            false,
                            false);
                    }
                    else
                    {
                        // Without an item the same group runs minus the strip selection.
                        // CommandIndex still receives dmxIndex, so -1 is passed on as given.
                        ApplicationHost.GetInstance().ExecuteCommand(
                            new MultiCommand2(
                                new SelectStripPointsAction(-1),
                                new SelectStripSegmentAction(BezierPointRef.Invalid()),
                                new UnselectAllStripsAction(),
                                new CommandIndex(dmxIndex),
                                true,
                                "Select DMX item"),
                            ActionKind.None,
                            false,
                            false);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_dmx_item command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_multiscene_bank. It passes bank_index, default 0, to SelectBankAction.
    /// </summary>
    private sealed class CommandPayload24
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int settingsIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("bank_index"))
                        settingsIndex = Convert.ToInt32(Arguments["bank_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SelectBankAction(settingsIndex),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_multiscene_bank command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for change_startup_command. It replaces the command held by one startup entry with
    /// the first supported startup command.
    /// </summary>
    private sealed class ChangeStartupCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int commandIndex = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("command_index"))
                        commandIndex = Convert.ToInt32(Arguments["command_index"].ToString());
                }

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    var ui = ApplicationHost.GetInstance().Context;
                    var startupCommands = ui.WEStartupCommands;
                    // Out-of-range indices return without logging. With 3 commands only 0 to 2
                    // proceed, so -1 or 3 do nothing.
                    if (commandIndex < 0 || commandIndex >= startupCommands.Commands.Count)
                        return;

                    // With no supported commands there is nothing to assign, so the handler stops
                    // before touching the entry.
                    if (startupCommands.SupportedCommands.Count == 0)
                        return;

                    var oldCommand = startupCommands.Commands[commandIndex];
                    // The new entry starts as Duplicate() of the existing one, and only its
                    // Command is set, to a Clone() of the first supported command.
                    var newCommand = oldCommand.Duplicate();
                    newCommand.Command = startupCommands.SupportedCommands[0].Clone();

                    // global:: is required because this nested class is also named
                    // ChangeStartupCommand. Written without the prefix, the name would resolve to
                    // the nested class itself.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new global::ChangeStartupCommand(commandIndex, newCommand),
                        ActionKind.None,
                        true,
                        false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: change_startup_command command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for play_sound. It passes path to PlaySound; the path is empty when the key or the
    /// dictionary is missing.
    /// </summary>
    private sealed class CommandPayload49
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                string path = Arguments != null && Arguments.ContainsKey("path") ? Arguments["path"].ToString() : "";
                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.PlaySound(path),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: play_sound command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for play_show. It starts playback at start_time (default 0), optionally from the
    /// highlight (default false, read with ParseBoolean).
    /// </summary>
    private sealed class CommandPayload20
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                long startTime = 0;
                bool fromHighlight = false;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("start_time"))
                        startTime = Convert.ToInt64(Arguments["start_time"].ToString());
                    if (Arguments.ContainsKey("from_highlight"))
                        fromHighlight = ParseBoolean(Arguments["from_highlight"]);
                }

                // The repeat mode is fixed to ShowRepeatMode.Play. No argument can choose another
                // mode.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new PlayShowAction(
                        startTime,
                        fromHighlight,
                        PlayShowAction.ShowRepeatMode.Play),
                    ActionKind.None,
                    true,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: play_show command error: {ex.Message} !!!");
            }
        }
    }

    /// <summary>
    /// Handler for close_graph_window. It resolves an effect exactly as timeline_remove_effect
    /// does, then issues CloseTimeGraphAction for it without the write lock.
    /// </summary>
    private sealed class CloseGraphWindow
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // As in timeline_remove_effect, a negative address selects the effect of the
                // currently selected event.
                int eventAddress = -1;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("event_address"))
                        eventAddress = Convert.ToInt32(Arguments["event_address"].ToString());
                }

                var ui = ApplicationHost.GetInstance().Context;
                var show = GetSelectedShowTimeline(ui);
                if (show == null)
                    return;

                if (!Timeline.TryGetShowSelection(out var ws, show))
                    return;

                EffectBase effect = null;

                if (eventAddress >= 0)
                {
                    var ev = Timeline.GetEventByAddress(ws, eventAddress);
                    effect = ev?.Effect;
                }
                else
                {
                    effect = GetSelectedEventEffect(ui, show);
                }

                // No effect means no command. This includes the case where no event is selected,
                // and nothing is logged.
                if (effect == null)
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new CloseTimeGraphAction(effect),
                    ActionKind.None,
                    false,
                    false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: close_graph_window command error: {ex.Message} !!!");
            }
        }
    }

    private sealed partial class CommandPayload12
    {
        /// <summary>
        /// Holds the raw tool arguments for this handler, keyed by argument name.
        /// </summary>
        public Dictionary<string, object> Arguments;
    }
    #endregion
}
