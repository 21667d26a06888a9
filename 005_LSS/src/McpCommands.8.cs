/*
 * Nested handler classes turn an MCP tool call's argument dictionary into application commands.
 * Each handler reads optional keys from its Arguments field, falls back to fixed defaults for
 * missing keys, builds one command object and passes it to
 * ApplicationHost.GetInstance().ExecuteCommand. Arguments may be null, and then only the defaults
 * are used. Every handler with its own try/catch logs failures to the console instead of throwing,
 * so bad input such as a non-numeric index ends the call quietly. GetBanksScenesHandler is the
 * only handler that returns data: it builds a nested dictionary of banks and scenes, with screen
 * bounds taken from the Avalonia visual tree on request. Three handlers run their command while
 * holding the LockManager write lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using FenbeRa.SystemUtils;
using LSS.Commands.Controls;
using LSS.Commands.Controls.MIDIs;
using LSS.Commands.Controls.Demos;
using LSS.Commands.Controls.Artnets;

public static partial class McpCommands
{
    // Open & Background

    private sealed partial class ArgumentHolder
    {
        /// <summary>
        /// Opens a background file: an absent or empty file_path ends the call before any lock is
        /// taken or command sent.
        /// </summary>
        internal void Execute()
        {
            try
            {
                // The value's ToString() is used, so a non-string JSON value still produces a path
                // string; a null value throws and is logged by the catch below.
                string file_path = Arguments != null && Arguments.ContainsKey("file_path") ? Arguments["file_path"].ToString()! : "";
                if (file_path == "") return;

                // The write lock is held only for the duration of this using block, which covers
                // the ExecuteCommand call.
                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new OpenBackgroundAction(file_path), 
                        ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from conversion, locking or command execution all end here and are
                // reported only on the console.
                Console.WriteLine($"!!! MCP: open_background command error: {ex.Message} !!!");
            }
        }
    }

    // MIDIs

    private sealed class ActivateMidiDeviceHandler
    {
        /// <summary>
        /// Raw MCP arguments keyed by name; this handler reads "midi_device_index" and "activate".
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                // Defaults mean a call with no arguments deactivates device 0 rather than failing.
                int midi_device_index = 0;
                bool activate = false;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("midi_device_index"))
                        midi_device_index = Convert.ToInt32(Arguments["midi_device_index"].ToString());
                    if (Arguments.ContainsKey("activate"))
                        activate = ParseBoolean(Arguments["activate"]);
                }
                ApplicationHost.GetInstance().ExecuteCommand(new ActivateMIDIDevice(midi_device_index, activate), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: activate_midi_device command error: {ex.Message} !!!");
            }
        }
    }

    // Selection Groups

    private sealed class CommandPayload48
    {
        /// <summary>
        /// Raw arguments; "group_index" and "name" are read.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                int group_index = 0;
                // A missing name leaves an empty string, which is passed on as the new group name.
                string name = "";

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("group_index"))
                        group_index = Convert.ToInt32(Arguments["group_index"].ToString());
                    if (Arguments.ContainsKey("name"))
                        name = Arguments["name"].ToString()!;
                }

                ApplicationHost.GetInstance().ExecuteCommand(new SetSelectionGroupName(group_index, name), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: rename_selection_group command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class ChangeMidiNoteHandler
    {
        /// <summary>
        /// Raw arguments for editing one MIDI note mapping.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                // Defaults target mapping 0 of device 0, channel 1, number 1, so a partial call
                // only overrides the keys it supplies.
                int midi_index = 0, note_index = 0, channel = 1, number = 1;
                bool is_on = true, is_enabled = true;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("midi_index"))
                        midi_index = Convert.ToInt32(Arguments["midi_index"].ToString());
                    if (Arguments.ContainsKey("note_index"))
                        note_index = Convert.ToInt32(Arguments["note_index"].ToString());
                    if (Arguments.ContainsKey("channel"))
                        channel = Convert.ToInt32(Arguments["channel"].ToString());
                    if (Arguments.ContainsKey("number"))
                        number = Convert.ToInt32(Arguments["number"].ToString());
                    if (Arguments.ContainsKey("is_on"))
                        is_on = ParseBoolean(Arguments["is_on"]);
                    if (Arguments.ContainsKey("is_enabled"))
                        is_enabled = ParseBoolean(Arguments["is_enabled"]);
                }

                ControlRegistry controls = ApplicationHost.GetInstance().Context.WEControls;
                // The first supported MIDI command is cloned as the note's action; if
                // SupportedCommands is empty the indexer throws and the call is logged as an
                // error.
                var supported = controls.MIDI.SupportedCommands;
                // A clone is passed so that the new MidiControlItem does not share the registry's
                // own command instance.
                var cloned = supported[0].Clone();

                // Channel and number are wrapped together, e.g. channel 2, number 60 gives
                // ChannelNumber(2, 60).
                MidiControlItem n = new MidiControlItem(new ChannelNumber(channel, number), is_on, is_enabled, cloned);

                // Only the ExecuteCommand call runs under the write lock; argument parsing and
                // item construction happen before it is taken.
                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new ChangeMIDINote(midi_index, note_index, n), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: change_midi_note command error: {ex.Message} !!!");
            }
        }
    }

    // Banks & Scenes

    private sealed class GetBanksScenesHandler
    {
        /// <summary>
        /// Raw arguments; the optional "all" and "bounds" flags widen what the result contains.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        /// <summary>
        /// Returns a dictionary with selected_bank_index, selected_scene_index and banks, or a
        /// single "error" entry when the main window is missing or an exception occurs.
        /// </summary>
        internal Dictionary<string, object> Execute()
        {
            Dictionary<string, object> result;
            try
            {
                var ctx = ApplicationHost.GetInstance().Context;
                var mainWindow = ctx.MainOpenedWindow;

                if (mainWindow == null)
                {
                    // This early return produces an error result without writing to the console,
                    // unlike the catch path.
                    return new Dictionary<string, object> { { "error", "MainWindow not found" } };
                }

                // The bank tab control is found by its name "banksTabs"; if absent it stays null
                // and bank bounds are never produced.
                var mainTabControl = mainWindow.GetVisualDescendants().OfType<TabControl>().FirstOrDefault(tc => tc.Name == "banksTabs");
                // -1 is reported when no bank is selected or the selected bank is not in
                // WEBanks.Banks.
                int selectedBankIndex = -1;
                var selectedBank = ctx.SelectedBank;
                if (selectedBank != null)
                {
                    // The index is found by a linear scan comparing each bank to SelectedBank with
                    // ==, stopping at the first match.
                    for (int i = 0; i < ctx.WEBanks.Banks.Count; i++)
                    {
                        if (ctx.WEBanks.Banks[i] == selectedBank)
                        {
                            selectedBankIndex = i;
                            break;
                        }
                    }
                }

                int selectedSceneIndex = -1;
                // The scene is looked up only inside the selected bank's scenes, so a selected
                // scene with no selected bank still reports -1.
                if (ctx.SelectedScene != null && ctx.SelectedBank != null)
                {
                    var sc = ctx.SelectedBank.Scenes;
                    for (int i = 0; i < sc.Count; i++)
                    {
                        if (sc[i] == ctx.SelectedScene) { selectedSceneIndex = i; break; }
                    }
                }

                // Both flags default to false: by default only the selected bank gets a scenes
                // list and no bounds are computed.
                bool includeAllBanks = false;
                bool includeBounds = false;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("all")) includeAllBanks = ParseBoolean(Arguments["all"]);
                    if (Arguments.ContainsKey("bounds")) includeBounds = ParseBoolean(Arguments["bounds"]);
                }

                var banksList = new List<Dictionary<string, object>>();
                var banks = ctx.WEBanks.Banks;

                for (int bIdx = 0; bIdx < banks.Count; bIdx++)
                {
                    var bank = banks[bIdx];
                    // Every bank gets at least its index and name, so the banks list always has
                    // one entry per bank.
                    var bankDict = new Dictionary<string, object>
                    {
                        { "index", bIdx },
                        { "name", bank.NameReadonly }
                    };

                    bool isSelectedBank = (bIdx == selectedBankIndex);
                    // Scene details are built for the selected bank always, and for the other
                    // banks only when "all" is true.
                    bool needDetail = includeAllBanks || isSelectedBank;

                    if (needDetail)
                    {
                        // The bank's user control is searched only for the selected bank, matching
                        // the control whose DataContext is this bank.
                        var selectedBankUC = isSelectedBank
                            ? mainTabControl?.GetVisualDescendants().OfType<LSS.GUI.MainWindow.BankUC>()
                                .FirstOrDefault(b => b.DataContext == bank)
                            : null;

                        // Bounds need all three conditions; if the control is not found this falls
                        // through to the plain names branch below.
                        if (isSelectedBank && includeBounds && selectedBankUC != null)
                        {
                            // TranslatePoint returns a nullable point, so each coordinate falls
                            // back to 0 when the translation to the window fails.
                            var bankPoint = selectedBankUC.TranslatePoint(new Avalonia.Point(0, 0), mainWindow);
                            var bankBounds = selectedBankUC.Bounds;
                            // Bank x and y add the translated origin to Bounds.Left and
                            // Bounds.Top, e.g. origin (100, 40) with Bounds (8, 12, …) gives x 108
                            // and y 52; sizes are truncated to int.
                            bankDict["bounds"] = new Dictionary<string, object>
                            {
                                { "x", (int)(bankPoint?.X ?? 0) + (int)bankBounds.Left },
                                { "y", (int)(bankPoint?.Y ?? 0) + (int)bankBounds.Top },
                                { "width", (int)bankBounds.Width },
                                { "height", (int)bankBounds.Height }
                            };

                            // If the scenes list box is not found, the bank keeps its bounds but
                            // gets no "scenes" key at all.
                            var scenesListbox = selectedBankUC.FindControl<ListBox>("scenesListbox");
                            if (scenesListbox != null)
                            {
                                var scenesArray = new List<Dictionary<string, object>>();
                                for (int sIdx = 0; sIdx < bank.Scenes.Count; sIdx++)
                                {
                                    var scene = bank.Scenes[sIdx];
                                    var sceneDict = new Dictionary<string, object>
                                    {
                                        { "index", sIdx },
                                        { "name", scene.NameReadOnly }
                                    };

                                    // A scene without a container for its index keeps only index
                                    // and name and gets no bounds entry.
                                    var sceneContainer = scenesListbox.ContainerFromIndex(sIdx);
                                    if (sceneContainer != null)
                                    {
                                        var scenePoint = sceneContainer.TranslatePoint(new Avalonia.Point(0, 0), mainWindow);
                                        var sceneBounds = sceneContainer.Bounds;
                                        // Unlike the bank bounds, scene x and y come from the
                                        // translated origin alone, without adding Bounds.Left or
                                        // Bounds.Top.
                                        sceneDict["bounds"] = new Dictionary<string, object>
                                        {
                                            { "x", (int)(scenePoint?.X ?? 0) },
                                            { "y", (int)(scenePoint?.Y ?? 0) },
                                            { "width", (int)sceneBounds.Width },
                                            { "height", (int)sceneBounds.Height }
                                        };
                                    }
                                    scenesArray.Add(sceneDict);
                                }
                                bankDict["scenes"] = scenesArray;
                            }
                        }
                        else if (isSelectedBank)
                        {
                            // The selected bank without bounds still lists every scene by index
                            // and name.
                            var scenesArray = new List<Dictionary<string, object>>();
                            for (int sIdx = 0; sIdx < bank.Scenes.Count; sIdx++)
                            {
                                var scene = bank.Scenes[sIdx];
                                scenesArray.Add(new Dictionary<string, object>
                                {
                                    { "index", sIdx },
                                    { "name", scene.NameReadOnly }
                                });
                            }
                            bankDict["scenes"] = scenesArray;
                        }
                        else if (!isSelectedBank)
                        {
                            // Only reached for non-selected banks when "all" was requested, since
                            // needDetail is false otherwise.
                            var scenesArray = new List<Dictionary<string, object>>();
                            for (int sIdx = 0; sIdx < bank.Scenes.Count; sIdx++)
                            {
                                var scene = bank.Scenes[sIdx];
                                scenesArray.Add(new Dictionary<string, object>
                                {
                                    { "index", sIdx },
                                    { "name", scene.NameReadOnly }
                                });
                            }
                            bankDict["scenes"] = scenesArray;
                        }
                    }

                    banksList.Add(bankDict);
                }

                // The selection indices are reported even when they are -1, so a caller must check
                // them before indexing the banks list.
                result = new Dictionary<string, object>
                {
                    { "selected_bank_index", selectedBankIndex },
                    { "selected_scene_index", selectedSceneIndex },
                    { "banks", banksList }
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: get_banks_scenes error: {ex.Message} !!!");
                // On failure the result holds only the exception message; no partial bank data is
                // returned.
                result = new Dictionary<string, object> { { "error", ex.Message } };
            }

            return result;
        }
    }

    // Artnet

    private sealed class ChangeArtnetAddressHandler
    {
        /// <summary>
        /// Raw arguments; "net" and "universe" are read.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                // Missing values give address net 0, universe 0.
                int net = 0, universe = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("net"))
                        net = Convert.ToInt32(Arguments["net"].ToString());
                    if (Arguments.ContainsKey("universe"))
                        universe = Convert.ToInt32(Arguments["universe"].ToString());
                }

                // The two integers are passed to ArtNetAddress unchecked here, so any range limit
                // is left to that type or to the command.
                var address = new ArtNetAddress(net, universe);
                ApplicationHost.GetInstance().ExecuteCommand(new ChangeArtnetAddress(address), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: change_artnet_address command error: {ex.Message} !!!");
            }
        }
    }

    // Glows

    private sealed class CommandPayload69
    {
        /// <summary>
        /// Raw arguments; "strip_index" and "value" are read.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                int strip_index = 0;
                float value = 0.0f;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index"))
                        strip_index = Convert.ToInt32(Arguments["strip_index"].ToString());
                    if (Arguments.ContainsKey("value"))
                        value = Convert.ToSingle(Arguments["value"].ToString());
                }

                // A single strip index is wrapped in a one-element list, e.g. strip 3 with 0.5
                // sets the glow size of strip 3 only.
                SetGlowSizeCommand n = new SetGlowSizeCommand(new List<int> { strip_index }, value);
                ApplicationHost.GetInstance().ExecuteCommand(n, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: set_glow_size command error: {ex.Message} !!!");
            }
        }
    }

    // Controls

    private sealed class CommandPayload31
    {
        /// <summary>
        /// Raw arguments; "control" names the control panel to select.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                // A missing "control" key behaves like "midi".
                string type = Arguments != null && Arguments.ContainsKey("control") ? Arguments["control"].ToString()! : "midi";
                Type control_type = typeof(MidiDeviceSet);
                // Matching ignores case, so "ArtNet" selects the Art-Net controller; an
                // unrecognised name keeps the MidiDeviceSet default because the switch has no
                // default case.
                switch (type.ToLowerInvariant())
                {
                    case "midi": control_type = typeof(MidiDeviceSet); break;
                    case "mtc": control_type = typeof(MtcShowGroup); break;
                    case "artnet": control_type = typeof(ArtNetController2); break;
                    case "dmxin": control_type = typeof(DmxInputDevice); break;
                    case "demo": control_type = typeof(DemoControl2); break;
                    case "keyboard": control_type = typeof(KeyboardCommandList); break;
                    case "lssremote": control_type = typeof(RemoteDevice); break;
                    case "reactivo": control_type = typeof(ReactivoDevice); break;
                }

                ApplicationHost.GetInstance().ExecuteCommand(new SelectControl(control_type), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_control command error: {ex.Message} !!!");
            }
        }
    }

    // Demo

    private sealed class RenameDemoHandler
    {
        /// <summary>
        /// Raw arguments; "demo_index" and "name" are read.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                int demo_index = 0;
                string name = "";

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("demo_index"))
                        demo_index = Convert.ToInt32(Arguments["demo_index"].ToString());
                    if (Arguments.ContainsKey("name"))
                        name = Arguments["name"].ToString()!;
                }

                // A missing name is passed on as an empty string rather than skipping the rename.
                ApplicationHost.GetInstance().ExecuteCommand(new ChangeDemoName(demo_index, name), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: rename_demo command error: {ex.Message} !!!");
            }
        }
    }

    // Video Text Content

    private sealed class CommandPayload142
    {
        /// <summary>
        /// Raw arguments; "element_index" and "text" are read.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                int element_index = 0;
                string text = "";

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("element_index"))
                        element_index = Convert.ToInt32(Arguments["element_index"].ToString());
                    if (Arguments.ContainsKey("text"))
                        text = Arguments["text"].ToString()!;
                }

                // The element index and text go straight to EditActionCopy; a missing text key
                // sends an empty string.
                ApplicationHost.GetInstance().ExecuteCommand(new EditActionCopy(element_index, text), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: set_video_text_content command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class RemoveDemoHandler
    {
        /// <summary>
        /// Raw arguments; only "demo_index" is read.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                int demo_index = 0;
                // Without a demo_index key the demo at index 0 is targeted, so a missing argument
                // still sends a removal command.
                if (Arguments != null && Arguments.ContainsKey("demo_index"))
                    demo_index = Convert.ToInt32(Arguments["demo_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(new RemoveDemo(demo_index), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: remove_demo command error: {ex.Message} !!!");
            }
        }
    }

    // Timelines

    private sealed class CommandPayload62
    {
        /// <summary>
        /// Raw arguments; "index" names the marker to remove.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                int index = 0;
                if (Arguments != null && Arguments.ContainsKey("index"))
                    index = Convert.ToInt32(Arguments["index"].ToString());

                var ctx = ApplicationHost.GetInstance().Context;
                // Without a selected show timeline the call returns silently, neither logging nor
                // sending a command.
                var timeline = GetSelectedShowTimeline(ctx);
                if (timeline == null) return;

                // The marker is removed relative to the timeline's current selection; no selection
                // means a silent return.
                if (!Timeline.TryGetSelection(out ShowSelection itw, timeline)) return;

                ApplicationHost.GetInstance().ExecuteCommand(new RemoveMarkerAction(itw, index), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: timeline_remove_marker command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class SelectDemoHandler
    {
        /// <summary>
        /// Raw arguments; only "demo_index" is read, defaulting to 0.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                int demo_index = 0;
                if (Arguments != null && Arguments.ContainsKey("demo_index"))
                    demo_index = Convert.ToInt32(Arguments["demo_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(new SelectDemo(demo_index), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_demo command error: {ex.Message} !!!");
            }
        }
    }

    // Grids

    private sealed class AddGridHandler
    {
        /// <summary>
        /// Raw arguments; "grid_type" chooses the shape and defaults to "cartesian".
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                string grid_type = "cartesian";
                if (Arguments != null && Arguments.ContainsKey("grid_type"))
                    grid_type = Arguments["grid_type"].ToString()!;

                using (LockManager.Instance.WriteLock())
                {
                    var ctx = ApplicationHost.GetInstance().Context;
                    // The count is read before the grid is added; it is the index given to the
                    // final select step, e.g. with 3 grids the new one is selected at index 3.
                    int grid_count = ctx.WEGrids.Grids.Count;
                    AnnotationElement? grid = null;
                    // Matching ignores case; an unknown type leaves grid null.
                    switch (grid_type.ToLower())
                    {
                        case "cartesian": grid = new CartesianGridShape(); break;
                        case "polar": grid = new PolarGrid(); break;
                        case "custom": grid = new CustomGridShape(); break;
                    }
                    // Returning here still leaves the using block, so the lock is released without
                    // any command being sent.
                    if (grid == null) return;

                    // Deselect, add and reselect are grouped in one MultiCommand2 labelled "Add
                    // grid" and sent as a single command.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(new SelectGridAction(-1), new AddGridAction(grid), new SelectGridAction(grid_count), true, "Add grid"),
                        ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: add_grid command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload132
    {
        /// <summary>
        /// Raw arguments; only "grid_index" is read, defaulting to 0.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            try
            {
                int grid_index = 0;
                if (Arguments != null && Arguments.ContainsKey("grid_index"))
                    grid_index = Convert.ToInt32(Arguments["grid_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(new SelectGridAction(grid_index), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_grid command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class PointerMoveHandler
    {
        /// <summary>
        /// Raw arguments forwarded unchanged to the pointer event helper.
        /// </summary>
        public Dictionary<string, object>? Arguments;

        internal void Execute()
        {
            // This handler has no try/catch of its own, unlike the others, and passes the fixed
            // event name "pointer_move" with the arguments, which may be null.
            invoke_pointer_event("pointer_move", Arguments);
        }
    }

    private sealed partial class ArgumentsHolder
    {
        /// <summary>
        /// Argument dictionary for this partial class, null until a caller assigns it.
        /// </summary>
        public Dictionary<string, object>? Arguments;
    }
}
