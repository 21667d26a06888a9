/*
 * Turns MCP tool requests, each carrying a string-keyed Arguments dictionary, into application
 * commands sent to ApplicationHost.GetInstance().ExecuteCommand. Each nested handler's Execute
 * reads its optional keys, falling back to a fixed default for any key that is absent or for a
 * null dictionary. It then maps text options onto enum values, and in some handlers looks up
 * current state and returns without a message when that state is missing. Some handlers dispatch
 * inside a LockManager write lock and some do not. Any exception is caught and written to the
 * console with the tool name, so callers get no result or error back.
 */
using System;
using System.Collections.Generic;
using LSS.Data.Controls;
using FenbeRa.SystemUtils;

public static partial class McpCommands
{
    private sealed partial class CommandPayload12
    {
        /// <summary>
        /// Chooses a strip-editor tool type by name and selects it. If no "tool" key is given, it
        /// uses "edit", and any unknown name also falls back to SETEdit.
        /// </summary>
        internal void Execute()
        {
            try
            {
                // Arguments["tool"].ToString() throws if the stored value is null; the catch below
                // logs that as a select_editor_tool error.
                string tool = Arguments != null && Arguments.ContainsKey("tool") ? Arguments["tool"].ToString() : "edit";

                string baseName = "LSS.GUI.StripEditor.";
                // Lower-casing makes the match case-insensitive. For example, "Polar_Grid" becomes
                // "polar_grid" and resolves to SETAddPolarGrid.
                string toolName = tool.ToLowerInvariant();

                string typeName = toolName switch
                {
                    "edit" => baseName + "SETEdit",
                    "add" => baseName + "SETAdd",
                    "rectangle" => baseName + "SETAddRectangle",
                    "polygon" => baseName + "SETAddPolygon",
                    "polar_grid" => baseName + "SETAddPolarGrid",
                    "cartesian_grid" => baseName + "SETAddCartesianGrid",
                    "custom_grid" => baseName + "SETAddCustomGrid",
                    "circle" => baseName + "SETAddCircle",
                    "horiz_lines" => baseName + "SETAddHorizLines",
                    "vert_lines" => baseName + "SETAddVertLines",
                    "scale" => baseName + "SETScale",
                    "paste" => baseName + "SETPaste",
                    "rotate" => baseName + "SETRotate",
                    "resize_grid" => baseName + "SETResizeGrid",
                    _ => baseName + "SETEdit",
                };

                // Type.GetType is given a namespace-qualified name without an assembly name, so it
                // searches only the calling assembly and the core library. A null result ends the
                // call with a console message and nothing is executed.
                Type? toolType = Type.GetType(typeName);
                if (toolType == null)
                {
                    Console.WriteLine("!!! MCP: select_editor_tool - unknown tool type " + typeName + " !!!");
                    return;
                }

                using (LockManager.Instance.WriteLock())
                {
                    // The selection command runs while the write lock is held. The lock is
                    // released when the using block disposes it, even if ExecuteCommand throws.
                    ApplicationHost.GetInstance().ExecuteCommand(new SelectEditorTool(toolType), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_editor_tool command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a scene by scene and bank index. Both indexes default to 0 when their keys are
    /// missing.
    /// </summary>
    private sealed class CommandPayload05
    {
        /// <summary>
        /// String-keyed arguments from the tool request. The handler must be given them before
        /// Execute is called, and a null dictionary means every value takes its default.
        /// </summary>
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int sceneIndex = 0;
                int bankIndex = 0;

                // Values are converted through ToString, so a number sent as text such as "3" also
                // works. Non-numeric text makes Convert.ToInt32 throw a FormatException, which is
                // caught and logged.
                if (Arguments != null && Arguments.ContainsKey("scene_index"))
                    sceneIndex = Convert.ToInt32(Arguments["scene_index"].ToString());

                if (Arguments != null && Arguments.ContainsKey("bank_index"))
                    bankIndex = Convert.ToInt32(Arguments["bank_index"].ToString());

                // No range check is done here; whatever integer was parsed, including a negative
                // one, goes straight into SelectSceneAction3.
                ApplicationHost.GetInstance().ExecuteCommand(new SelectSceneAction3(sceneIndex, bankIndex, false, true, false), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_scene command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Changes the repeat mode of one demo. demo_index defaults to 0 and mode defaults to "repeat".
    /// </summary>
    private sealed class ChangeDemoRepeatModeHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int demoIndex = 0;
                string mode = Arguments != null && Arguments.ContainsKey("mode")
                    ? Arguments["mode"].ToString() : "repeat";

                if (Arguments != null && Arguments.ContainsKey("demo_index"))
                    demoIndex = Convert.ToInt32(Arguments["demo_index"].ToString());

                // Only "finite" and "single" get their own values. "repeat", the default, and any
                // other text all map to Continuous, so a misspelled mode silently becomes
                // Continuous.
                DemoRepeatKind repMode = mode.ToLowerInvariant() switch
                {
                    "finite" => DemoRepeatKind.Finite,
                    "single" => DemoRepeatKind.Single,
                    _ => DemoRepeatKind.Continuous
                };

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.Demos.ChangeDemoRepeatMode(demoIndex, repMode), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_demo_repeat_mode command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Replaces one DMX-in special command entry with a new condition item built from the
    /// arguments. Defaults: entry 0, DMX address 1, parameter 127, condition "greater", enabled.
    /// </summary>
    private sealed class ChangeDmxInSpecialCommandHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int sccIndex = 0;
                int dmxAddress = 1;
                int parameter = 127;
                string condition = "greater";
                bool isEnabled = true;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("scc_index"))
                        sccIndex = Convert.ToInt32(Arguments["scc_index"].ToString());
                    if (Arguments.ContainsKey("dmx_address"))
                        dmxAddress = Convert.ToInt32(Arguments["dmx_address"].ToString());
                    if (Arguments.ContainsKey("parameter"))
                        parameter = Convert.ToInt32(Arguments["parameter"].ToString());
                    if (Arguments.ContainsKey("condition"))
                        condition = Arguments["condition"].ToString();
                    if (Arguments.ContainsKey("is_enabled"))
                        isEnabled = ParseBoolean(Arguments["is_enabled"]);
                }

                // "less" maps to LessThan and "equal" to Equal. Everything else, including the
                // default "greater" and any unknown text, maps to Greater.
                ControlCondition cond = condition.ToLowerInvariant() == "less"
                    ? ControlCondition.LessThan
                    : condition.ToLowerInvariant() == "equal"
                        ? ControlCondition.Equal
                        : ControlCondition.Greater;

                // The DMX input device is read from the application context before the write lock
                // below is taken.
                DmxInputDevice dmxin = ApplicationHost.GetInstance().Context.WEControls.DMXIn;
                // The command attached to the new condition item is a clone of the first entry in
                // the device's SupportedCommands. It is not chosen by any argument.
                CommandBase2 cmd = ((IReadOnlyList<CommandBase2>)dmxin.SupportedCommands)[0].Clone();

                // Arguments go to the constructor in the order address, enabled flag, condition,
                // parameter, command, which differs from the order they are read above.
                ControlConditionItem newSCCData = new ControlConditionItem(dmxAddress, isEnabled, cond, parameter, cmd);

                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new LSS.Commands.Controls.DMXIns.ChangeDMXInSpecialCommand(sccIndex, newSCCData), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_dmxin_special_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a reactivo command by index, defaulting to 0, and passes true as the second
    /// constructor argument.
    /// </summary>
    private sealed class SelectReactivoCommandHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int reactivoCmdIndex = 0;

                if (Arguments != null && Arguments.ContainsKey("reactivo_cmd_index"))
                    reactivoCmdIndex = Convert.ToInt32(Arguments["reactivo_cmd_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.Reactivos.SelectReactivoCommand(reactivoCmdIndex, true), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_reactivo_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Switches the output view between Ethernet and DMX. type defaults to "ethernet", and text
    /// other than "dmx" or "ethernet" yields SelectionMode.None.
    /// </summary>
    private sealed class CommandPayload32
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                string typeStr = Arguments != null && Arguments.ContainsKey("type")
                    ? Arguments["type"].ToString() : "ethernet";

                SelectEthernetOrDmxAction.SelectionMode itemType = typeStr.ToLowerInvariant() switch
                {
                    "dmx" => SelectEthernetOrDmxAction.SelectionMode.Dmx,
                    "ethernet" => SelectEthernetOrDmxAction.SelectionMode.Ethernet,
                    _ => SelectEthernetOrDmxAction.SelectionMode.None
                };

                using (LockManager.Instance.WriteLock())
                {
                    // Four actions are bundled into one MultiCommand2 so they run as a single
                    // command. They pass output index -1, an empty strip cell and command index -1
                    // before the mode selection. This call passes false as its third
                    // ExecuteCommand flag, unlike most handlers here.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new SelectOutputsAction(-1),
                        new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                        new CommandIndex(-1),
                        new SelectEthernetOrDmxAction(itemType),
                        true, ""), ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_ethernet_dmx command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Moves events in the current timeline selection to a new time and line. event_address,
    /// new_time and new_line all default to 0.
    /// </summary>
    private sealed class TimelineMoveEventHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int eventAddress = 0;
                int newLine = 0;
                long newTime = 0L;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("event_address"))
                        eventAddress = Convert.ToInt32(Arguments["event_address"].ToString());
                    // new_time is parsed as a 64-bit value, so times beyond the int range are
                    // accepted. The address and line are still limited to int.
                    if (Arguments.ContainsKey("new_time"))
                        newTime = Convert.ToInt64(Arguments["new_time"].ToString());
                    if (Arguments.ContainsKey("new_line"))
                        newLine = Convert.ToInt32(Arguments["new_line"].ToString());
                }

                MainViewModel context = ApplicationHost.GetInstance().Context;
                // If there is no selected show timeline, or no selection in it, the method returns
                // without logging anything. The lock is never taken in that case.
                Timeline timeline = GetSelectedShowTimeline(context);
                if (timeline == null)
                    return;

                if (!Timeline.TryGetSelection(out ShowSelection selection, timeline))
                    return;

                using (LockManager.Instance.WriteLock())
                {
                    // The selection was captured before the lock was acquired, and
                    // MoveElementsAction receives that snapshot together with the chosen event
                    // address.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MoveElementsAction(selection, eventAddress, newTime, newLine, true), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_move_event command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Removes a show by index, defaulting to 0. It runs without taking the write lock.
    /// </summary>
    private sealed class CommandPayload23
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int showIndex = 0;

                if (Arguments != null && Arguments.ContainsKey("show_index"))
                    showIndex = Convert.ToInt32(Arguments["show_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(new RemoveShowCommand(showIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_show command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Adds the zerobank scene identified by bank and scene index as a new layer of the multi-scene
    /// being edited, then selects that layer.
    /// </summary>
    private sealed class AddMultisceneLayerHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int bankIndex = 0;
                int sceneIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("bank_index"))
                        bankIndex = Convert.ToInt32(Arguments["bank_index"].ToString());
                    if (Arguments.ContainsKey("scene_index"))
                        sceneIndex = Convert.ToInt32(Arguments["scene_index"].ToString());
                }

                using (LockManager.Instance.WriteLock())
                {
                    MainViewModel ctx = ApplicationHost.GetInstance().Context;
                    // The scene lookup and the layer count below are read inside the write lock,
                    // so they come from the same state the commands run against.
                    Scene zerobank = ctx.WEBanks.GetZerobankByIndexes(new SceneKey(sceneIndex, bankIndex));
                    // If the scene cannot be found or no multi-scene is open for editing, the
                    // method returns quietly with no console message.
                    if (zerobank == null || ctx.MultiSceneForEdit == null)
                        return;

                    // The layer count is read while the MultiCommand2 is built, before the add
                    // runs. With 3 layers it passes 3, which is the zero-based index a layer
                    // appended at the end would get.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new AddMultiSceneLayerCommand(new SceneItemViewModel(zerobank.ConvertedToAnySceneLayer())),
                        new SelectLayerCommand(((IReadOnlyCollection<SceneItemViewModel>)ctx.MultiSceneForEdit.Layers).Count),
                        true, "Add layer"), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_multiscene_layer command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Turns grids on or off. on is true only when the key is present and ParseBoolean returns
    /// true, so a missing key turns grids off.
    /// </summary>
    private sealed class CommandPayload41
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                bool on = Arguments != null && Arguments.ContainsKey("on") && ParseBoolean(Arguments["on"]);

                if (on)
                    ApplicationHost.GetInstance().ExecuteCommand(new TurnOnGridsAction(), ActionKind.None, true, false);
                else
                    ApplicationHost.GetInstance().ExecuteCommand(new TurnOffGridsAction(), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: toggle_grids command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Opens the time-graph window for one timeline effect, chosen either by event_address or, when
    /// that key is absent, from the current selection.
    /// </summary>
    private sealed class OpenGraphWindowHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // -1 marks "no index given". Any value of 0 or more, including 0, is treated as an
                // explicit event index.
                int effectIndex = -1;

                if (Arguments != null && Arguments.ContainsKey("event_address"))
                    effectIndex = Convert.ToInt32(Arguments["event_address"].ToString());

                MainViewModel context = ApplicationHost.GetInstance().Context;
                Timeline timeline = GetSelectedShowTimeline(context);
                if (timeline == null)
                    return;

                if (!Timeline.TryGetSelection(out ShowSelection selection, timeline))
                    return;

                EffectBase? activeEffect = null;

                if (effectIndex >= 0)
                {
                    // If no event is found at that index, evt is null, activeEffect stays null,
                    // and the method returns below without opening anything.
                    TimelineEvent evt = Timeline.GetEvent(selection, effectIndex);
                    activeEffect = evt?.Effect;
                }
                else
                {
                    // Without an index, the effect comes from GetSelectedEventEffect using the
                    // same context and timeline.
                    activeEffect = GetSelectedEventEffect(context, timeline);
                }

                if (activeEffect == null)
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(new OpenTimeGraphAction(activeEffect), ActionKind.None, false, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: open_graph_window command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Removes the show at show_index, defaulting to 0, from the demos list, without taking the
    /// write lock.
    /// </summary>
    private sealed class RemoveShowFromDemosHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int showIndex = 0;

                if (Arguments != null && Arguments.ContainsKey("show_index"))
                    showIndex = Convert.ToInt32(Arguments["show_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.Demos.RemoveShowFromDemos(showIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_show_from_demos command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Removes the scene at scene_index, defaulting to 0, through RemoveSceneCommand.
    /// </summary>
    private sealed class CommandPayload242
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int sceneIndex = 0;

                if (Arguments != null && Arguments.ContainsKey("scene_index"))
                    sceneIndex = Convert.ToInt32(Arguments["scene_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(new RemoveSceneCommand(sceneIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_scene command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Moves a strip from strip_index to new_index. Both default to 0, so a request with neither
    /// key moves strip 0 onto itself.
    /// </summary>
    private sealed class CommandPayload67
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int stripIndex = 0;
                int newIndex = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index"))
                        stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());
                    if (Arguments.ContainsKey("new_index"))
                        newIndex = Convert.ToInt32(Arguments["new_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new MoveStripAction(stripIndex, newIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: move_strip command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a MIDI note by note_index, defaulting to 0, and passes true as the second
    /// constructor argument.
    /// </summary>
    private sealed class SelectMidiNoteHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int noteIndex = 0;

                if (Arguments != null && Arguments.ContainsKey("note_index"))
                    noteIndex = Convert.ToInt32(Arguments["note_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.MIDIs.SelectMIDINote(noteIndex, true), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_midi_note command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Adds a start or stop command to a zerobank scene and then selects the new entry. location
    /// defaults to "start".
    /// </summary>
    private sealed class AddSceneCommandHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int bankIndex = 0;
                int sceneIndex = 0;
                string location = "start";

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("bank_index"))
                        bankIndex = Convert.ToInt32(Arguments["bank_index"].ToString());
                    if (Arguments.ContainsKey("scene_index"))
                        sceneIndex = Convert.ToInt32(Arguments["scene_index"].ToString());
                    if (Arguments.ContainsKey("location"))
                        location = Arguments["location"].ToString();
                }

                using (LockManager.Instance.WriteLock())
                {
                    MainViewModel ctx = ApplicationHost.GetInstance().Context;
                    // Returns when there are no supported scene commands. This check keeps the [0]
                    // lookup below from indexing an empty list.
                    if (((IReadOnlyCollection<CommandBase2>)ctx.WEBanks.SupportedSceneCommands).Count == 0)
                        return;

                    SceneKey indexes = new SceneKey(sceneIndex, bankIndex);
                    // ToLower here uses the current culture, unlike ToLowerInvariant elsewhere.
                    // Only "end" gives End; any other text gives Start.
                    CommandListKind pos = location.ToLower() == "end"
                        ? CommandListKind.End
                        : CommandListKind.Start;

                    Scene zerobank = ctx.WEBanks.GetZerobankByIndexes(indexes);
                    if (zerobank == null)
                        return;

                    // The selection index is zerobank.StartCommands.Count, read before the add
                    // runs and used whichever list pos names. For example, with 2 start commands
                    // it passes 2.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new AddSceneStartStopCommand(indexes, pos, ((IReadOnlyList<CommandBase2>)ctx.WEBanks.SupportedSceneCommands)[0].Clone()),
                        new SelectSceneAction(indexes, pos, zerobank.StartCommands.Count, true),
                        true, "Add scene commands"), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_scene_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Sets a demo's duration mode. "random" gives Random, while the default "original" and any
    /// other text give Original.
    /// </summary>
    private sealed class ChangeDemoDurationModeHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int demoIndex = 0;
                string mode = Arguments != null && Arguments.ContainsKey("mode")
                    ? Arguments["mode"].ToString() : "original";

                if (Arguments != null && Arguments.ContainsKey("demo_index"))
                    demoIndex = Convert.ToInt32(Arguments["demo_index"].ToString());

                DemoDurationMode durMode = mode.ToLowerInvariant() == "random"
                    ? DemoDurationMode.Random
                    : DemoDurationMode.Original;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.Demos.ChangeDemoDurationMode(demoIndex, durMode), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_demo_duration_mode command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Sets the Ethernet color mapping of one output strip to three constant channel values taken
    /// from r, g and b.
    /// </summary>
    private sealed class ChangeOutputChannelsHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int outputIndex = 0;
                int stripIndex = 0;
                int r = 0;
                int g = 0;
                // Color values default to 0 and are passed through without any clamping, so values
                // outside 0 to 255 reach ConstantParameter unchanged.
                int b = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("output_index"))
                        outputIndex = Convert.ToInt32(Arguments["output_index"].ToString());
                    if (Arguments.ContainsKey("strip_index"))
                        stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());
                    if (Arguments.ContainsKey("r"))
                        r = Convert.ToInt32(Arguments["r"].ToString());
                    if (Arguments.ContainsKey("g"))
                        g = Convert.ToInt32(Arguments["g"].ToString());
                    if (Arguments.ContainsKey("b"))
                        b = Convert.ToInt32(Arguments["b"].ToString());
                }

                using (LockManager.Instance.WriteLock())
                {
                    EthernetMapping ethernet = ApplicationHost.GetInstance().Context.SelectedMapping.Ethernet;
                    // The cell is built as (outputIndex, stripIndex). The same GridCell is used
                    // both to find the strip and to key the mapping change.
                    GridCell id = new GridCell(outputIndex, stripIndex);
                    OutputStrip port = ethernet.StripAt(id);
                    // If the selected mapping has no strip at that cell, the method returns with
                    // no message and nothing changes.
                    if (port == null)
                        return;

                    // A fresh ChannelSetup is reset, capped at 3 channels, and filled in r, g, b
                    // order, so channel position carries the color meaning.
                    ChannelSetup channels = new ChannelSetup();
                    channels.Reset();
                    channels.MaxChannels = 3;
                    channels.AddChannel(new ConstantParameter(r));
                    channels.AddChannel(new ConstantParameter(g));
                    channels.AddChannel(new ConstantParameter(b));

                    ApplicationHost.GetInstance().ExecuteCommand(
                        new ChangeEthernetColorMappingAction(
                            new MappingKey(MappingKey.KeyKind.EthernetStrip, id),
                            channels), ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_output_channels command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed partial class CommandPayload09
    {
        /// <summary>
        /// Argument dictionary for CommandPayload09. It is filled in the same way as the other
        /// handlers' Arguments, with string keys mapped to raw values.
        /// </summary>
        public Dictionary<string, object> Arguments;
    }
}
