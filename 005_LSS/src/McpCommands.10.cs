/*
 * Maps named remote-control (MCP) tool calls onto application commands. Each handler class carries
 * an Arguments dictionary and reads optional keys into typed values, falling back to fixed
 * defaults when the dictionary or a key is absent. It builds a command object and passes it to
 * ApplicationHost.GetInstance().ExecuteCommand. Any exception, including a failed number
 * conversion, is caught and written to the console with the tool name, so a bad call logs a line
 * and does nothing else. Handlers that touch shared data wrap ExecuteCommand in LockManager's
 * write lock. CanExecuteRelay posts command execution onto the Avalonia UI thread.
 */
using Avalonia.Threading;
using LSS.Commands.Controls.DMXIns;
using LSS.Commands.Controls.Keyboards;
using LSS.Commands.Controls.MCPs;
using LSS.Commands.Controls.MIDIs;
using LSS.Commands.Controls.Reactivos;
using LSS.Data.Controls;
using LSS.Data.Scenes;
using LSS.Data.Timelines;
using LSS.GUI.MainWindow;
using LSS.GUI.Mapping;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Input;

public static partial class McpCommands
{
    private sealed partial class BankEntry
    {
        /// <summary>
        /// Compares by reference, so a bank that holds an equal but separate Payload instance does
        /// not match.
        /// </summary>
        internal bool MatchesBank(BankUC bank)
        {
            return ReferenceEquals(bank.Bank, Payload);
        }
    }

    /// <summary>
    /// Selects a keyboard command by index. A missing "key_cmd_index" selects index 0.
    /// </summary>
    private sealed class SelectKeyboardHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// key_idx is declared before the try block, so the default of 0 stands whenever the key is
        /// absent.
        /// </summary>
        internal void Execute()
        {
            int key_idx = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("key_cmd_index"))
                {
                    // Numbers arrive as arbitrary objects and are converted through their string
                    // form, so 7 and "7" both give 7. A text such as "seven" throws
                    // FormatException, and a null value throws NullReferenceException on ToString;
                    // either is caught below, and no command runs.
                    key_idx = Convert.ToInt32(Arguments["key_cmd_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new SelectKeyboardCommand(key_idx, true), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: select_keyboard_command command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Turns the MCP read-only permission on or off through ChangeMCPAllowReadOnly.
    /// </summary>
    private sealed class AllowReadOnlyHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // The && chain short-circuits, so ParseBoolean runs only when "allow" is present.
                // A null dictionary or a missing key yields false, which means an empty call
                // always sends false rather than leaving the setting alone.
                bool allow = Arguments != null && Arguments.ContainsKey("allow") && ParseBoolean(Arguments["allow"]);

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeMCPAllowReadOnly(allow), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: mcp_allow_read_only command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Changes the MCP listening port through ChangeMCPPort.
    /// </summary>
    private sealed class ChangeMcpPortHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            // This literal is the value sent when the caller gives no "port" key. A supplied value
            // replaces it, and no range check is done here before the command is built.
            int port = 47650;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("port"))
                {
                    port = Convert.ToInt32(Arguments["port"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeMCPPort(port), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: mcp_port command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Sets the live green value through GreenCommand. A missing "value" sends 0.
    /// </summary>
    private sealed class CommandPayload36
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int value = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("value"))
                {
                    value = Convert.ToInt32(Arguments["value"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new GreenCommand(value), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: set_live_green command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Builds a new reactivo trigger from optional arguments and adds it through
    /// AddReactivoCommand.
    /// </summary>
    private sealed class AddReactivoHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // These are the defaults for each argument the caller leaves out: trigger index 0,
                // parameter 0, condition "greater" and enabled true.
                int address = 0;
                int parameter = 0;
                String cond = "greater";
                bool enabled = true;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("trigger_index"))
                    {
                        address = Convert.ToInt32(Arguments["trigger_index"].ToString());
                    }
                    if (Arguments.ContainsKey("parameter"))
                    {
                        parameter = Convert.ToInt32(Arguments["parameter"].ToString());
                    }
                    if (Arguments.ContainsKey("condition"))
                    {
                        cond = Arguments["condition"].ToString();
                    }
                    if (Arguments.ContainsKey("is_enabled"))
                    {
                        enabled = ParseBoolean(Arguments["is_enabled"]);
                    }
                }

                // Matching ignores case because of ToLowerInvariant, so "LESS" gives
                // ReactivoCondition.less. Any text not listed, for example "between", falls
                // through to greater, the same result as leaving "condition" out.
                var condition = (cond.ToLowerInvariant()) switch
                {
                    "less" => ReactivoCondition.less,
                    "equal" => ReactivoCondition.equal,
                    "press" => ReactivoCondition.press,
                    "release" => ReactivoCondition.release,
                    _ => ReactivoCondition.greater,
                };

                // SupportedCommands.First() throws InvalidOperationException when the collection
                // is empty. That exception is caught below and logged, and no trigger is added.
                var reactivos = ApplicationHost.GetInstance().Context.WEControls.Reactivo;
                // select the first type of registered reactivos.
                var command = reactivos.SupportedCommands.First().Clone();

                // The trigger receives the cloned command, not the entry stored in
                // SupportedCommands.
                var reactivo = new ReactivoTrigger(address, condition, parameter, enabled, command);

                // The write lock is held while the add command executes. The using block releases
                // it even when ExecuteCommand throws.
                using (var reader_lock = LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new AddReactivoCommand(reactivo), ActionKind.None, true, false);
                }
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: add_reactivo_command command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Inserts a track line into the timeline of the selected show. A missing "line" inserts at 0.
    /// </summary>
    private sealed class TimelineInsertTrackHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int line = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("line"))
                {
                    line = Convert.ToInt32(Arguments["line"].ToString());
                }
                var context = ApplicationHost.GetInstance().Context;

                // When no show timeline is selected, the handler returns without running a command
                // or logging anything.
                Timeline evt = GetSelectedShowTimeline(context);
                if (evt == null)
                    return;

                ShowSelection res;
                // The ShowSelection that InsertTimelineLineAction needs comes from this call. When
                // the lookup fails, the handler also returns silently.
                if (!Timeline.TryGetResource(out res, evt))
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(new InsertTimelineLineAction(res, line), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: timeline_insert_track_cmd command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Wraps Arguments so another method can be called on them without parameters.
    /// </summary>
    private sealed class ArgumentCloner
    {
        public Dictionary<string, object> Arguments;

        internal Dictionary<string, object> CloneArguments()
        {
            // Returns whatever RenderScenePreview builds from the stored Arguments.
            return RenderScenePreview(Arguments);
        }
    }

    /// <summary>
    /// Tests whether a bank control shows the bank currently selected in the view model held in
    /// Context.
    /// </summary>
    private sealed class SelectedBankMatcher
    {
        public MainViewModel Context;

        internal bool MatchesSelectedBank(BankUC bank)
        {
            // Reference equality is used, so only the exact SelectedBank instance matches. Context
            // must be set before this is called, or it throws.
            return ReferenceEquals(bank.Bank, Context.SelectedBank);
        }
    }

    /// <summary>
    /// Saves the workspace to the file named by "path" through SaveWorkspaceAction.
    /// </summary>
    private sealed class CommandPayload182
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // A missing "path" passes an empty string to SaveWorkspaceAction, whose handling
                // of it is not decided here.
                string workspace_file = (Arguments != null && Arguments.ContainsKey("path")) ? Arguments["path"].ToString() : "";

                ApplicationHost.GetInstance().ExecuteCommand(new SaveWorkspaceAction(workspace_file, false), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: save_workspace command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Switches the MIDI device by name through ChangeMIDIDevice. A missing "device_name" sends an
    /// empty string.
    /// </summary>
    private sealed class ChangeMidiDeviceHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            string device_name = "";
            try
            {
                device_name = (Arguments != null && Arguments.ContainsKey("device_name")) ? Arguments["device_name"].ToString() : "";

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeMIDIDevice(device_name), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: change_midi_device command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Wraps Arguments so another method can be called on them without parameters.
    /// </summary>
    private sealed class ArgumentSnapshot
    {
        public Dictionary<string, object> Arguments;

        internal Dictionary<string, object> SnapshotArguments()
        {
            // Returns whatever QueryPositions produces for the stored Arguments.
            return QueryPositions(Arguments);
        }
    }

    /// <summary>
    /// Sets the live white value through SetWhiteAction. A missing "value" sends 0.
    /// </summary>
    private sealed class CommandPayload38
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int value = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("value"))
                {
                    value = Convert.ToInt32(Arguments["value"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new SetWhiteAction(value), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: set_live_white command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Removes DMX-in special commands from the DMX-in entry chosen by "dmx_index".
    /// </summary>
    private sealed class RemoveDmxInSpecialHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int dmx_idx = 0;
            // The command takes a list, but this handler fills it with at most one index, the one
            // from "scc_index". When that key is missing, an empty list is passed.
            List<int> scc_idxs = new List<int>();
            try
            {
                if (Arguments != null && Arguments.ContainsKey("dmx_index"))
                {
                    dmx_idx = Convert.ToInt32(Arguments["dmx_index"].ToString());
                }

                if (Arguments != null && Arguments.ContainsKey("scc_index"))
                {
                    scc_idxs.Add(Convert.ToInt32(Arguments["scc_index"].ToString()));
                }
                // The removal runs under the write lock, which is released when the using block
                // ends.
                using (var reader_lock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new RemoveDMXInSpecialCommand(dmx_idx, scc_idxs), ActionKind.None, true, false);
                }
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: remove_dmxin_special_command command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Removes the DMX item at "address" and resets related selections, all as one combined
    /// command.
    /// </summary>
    private sealed class CommandPayload60
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int dmx_address = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("address"))
                {
                    dmx_address = Convert.ToInt32(Arguments["address"].ToString());
                }
                using (var reader_lock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    // MultiCommand2 bundles five steps in this order: CommandIndex(-1), the
                    // removal, then strip-point, strip-segment and whole-strip selection reset
                    // actions. The bundle carries the label "Remove DMX item". Unlike most
                    // handlers here, it passes false as the third ExecuteCommand argument.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                                            new CommandIndex(-1),
                                            new RemoveDmxItemCommand(dmx_address),
                                            new SelectStripPointsAction(-1),
                                            new SelectStripSegmentAction(BezierPointRef.Invalid()),
                                            new UnselectAllStripsAction(),
                                            true, "Remove DMX item"),
                                        ActionKind.None, false, false);
                }
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: remove_dmx_item command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a MIDI special command by "scc_index", defaulting to 0.
    /// </summary>
    private sealed class SelectMidiSpecialHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int scc_idx = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("scc_index"))
                {
                    scc_idx = Convert.ToInt32(Arguments["scc_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new SelectMIDISpecialCommand(scc_idx, true), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: select_midi_special_command command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects one graph of a timeline event in the selected show.
    /// </summary>
    private sealed class SelectTimeGraphHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            // The event index defaults to 0 and the graph address to -1 when their keys are
            // absent.
            int evt_idx = 0, addrs = -1;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("event_index"))
                {
                    evt_idx = Convert.ToInt32(Arguments["event_index"].ToString());
                }
                if (Arguments != null && Arguments.ContainsKey("graph_address"))
                {
                    addrs = Convert.ToInt32(Arguments["graph_address"].ToString());
                }
                var context = ApplicationHost.GetInstance().Context;

                // This follows the same selected-show resolution as the track-insert handler, and
                // it returns silently if there is no timeline or no resource.
                Timeline evt = GetSelectedShowTimeline(context);
                if (evt == null)
                    return;

                ShowSelection res;
                if (!Timeline.TryGetResource(out res, evt))
                    return;

                // The selection, the event index and then the graph address are nested into the
                // ChannelSlot that SelectTimeGraphAction receives. For example, event_index 2 and
                // graph_address 5 give ChannelSlot(ShowHandle(res, 2), 5).
                ShowHandle sl = new ShowHandle(res, evt_idx);
                ChannelSlot sg = new ChannelSlot(sl, addrs);

                ApplicationHost.GetInstance().ExecuteCommand(new SelectTimeGraphAction(sg), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: select_time_graph command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a video element by "element_index", defaulting to 0.
    /// </summary>
    private sealed class CommandPayload22
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int element_idx = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("element_index"))
                {
                    element_idx = Convert.ToInt32(Arguments["element_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new SelectVideoElementAction(element_idx), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: select_video_element command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Selects a selection group by "group_index", defaulting to 0.
    /// </summary>
    private sealed class CommandPayload212
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int grp_idx = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("group_index"))
                {
                    grp_idx = Convert.ToInt32(Arguments["group_index"].ToString());
                }
                ApplicationHost.GetInstance().ExecuteCommand(new GroupSelectAction(grp_idx), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: select_selection_group command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Creates a selection group from the currently selected strips and then selects it, as one
    /// named command.
    /// </summary>
    private sealed class AddSelectionGroupHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                string name = "";
                if (Arguments != null && Arguments.ContainsKey("name"))
                {
                    name = Arguments["name"].ToString();
                }

                // A missing, null-converted or empty name ends the call before the lock is taken,
                // so nothing is created.
                if (String.IsNullOrEmpty(name))
                    return;

                using (var reader_lock = LockManager.Instance.WriteLock())
                {
                    var context = ApplicationHost.GetInstance().Context;

                    // The unique name is produced inside the write lock, so no other locked writer
                    // can add a group between this check and the add.
                    name = context.WESelectionGroups.GenerateUniqueName(name);

                    // The group captures the strip IDs selected at this moment.
                    var group = new HotkeyStrip(name, context.GetSelectedStripIds());

                    // Groups.Count is read while the command is being built, before the add has
                    // run. With 3 existing groups it selects index 3, which is the new group's
                    // position if the add appends it at the end.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new AddLibraryGroupCommand(group),
                                                   new GroupSelectAction(context.WESelectionGroups.Groups.Count),
                                                   true, "Add " + group.Name),
                                                   ActionKind.None, true, false);
                }
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: add_selection_group command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Renames the show at "show_index" to "name". Missing keys give index 0 and an empty name.
    /// </summary>
    private sealed class CommandPayload222
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int idx = 0;
            string name = "";

            try
            {
                if (Arguments != null && Arguments.ContainsKey("show_index"))
                {
                    idx = Convert.ToInt32(Arguments["show_index"].ToString());
                }

                if (Arguments != null && Arguments.ContainsKey("name"))
                {
                    name = Arguments["name"].ToString();
                }

                ApplicationHost.GetInstance().ExecuteCommand(new RenameShowAction(idx, name), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: rename_show command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Moves a multiscene layer from "orig_index" to "new_index". Both default to 0, so an empty
    /// call asks to move layer 0 onto itself.
    /// </summary>
    private sealed class CommandPayload022
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int layerIdx = 0, newIdx = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("orig_index"))
                {
                    layerIdx = Convert.ToInt32(Arguments["orig_index"].ToString());
                }
                if (Arguments != null && Arguments.ContainsKey("new_index"))
                {
                    newIdx = Convert.ToInt32(Arguments["new_index"].ToString());
                }
                ApplicationHost.GetInstance().ExecuteCommand(new MoveLayerAction(layerIdx, newIdx), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: move_multiscene_layer command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Renames the library group at "group_index" through SetLibGroupNameAction. A missing name
    /// sends an empty string.
    /// </summary>
    private sealed class CommandPayload56
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int grp_idx = 0;
                string name = "";
                if (Arguments != null && Arguments.ContainsKey("group_index"))
                {
                    grp_idx = Convert.ToInt32(Arguments["group_index"].ToString());
                }

                if (Arguments != null && Arguments.ContainsKey("name"))
                {
                    name = Arguments["name"].ToString();
                }

                ApplicationHost.GetInstance().ExecuteCommand(new SetLibGroupNameAction(grp_idx, name), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: rename_lib_group command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Removes strip points identified by strip, object and point index, each defaulting to 0.
    /// </summary>
    private sealed class CommandPayload29
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int str_idx = 0, dot_idx = 0, pt_idx = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("strip_index"))
                {
                    str_idx = Convert.ToInt32(Arguments["strip_index"].ToString());
                }
                if (Arguments != null && Arguments.ContainsKey("object_index"))
                {
                    dot_idx = Convert.ToInt32(Arguments["object_index"].ToString());
                }
                if (Arguments != null && Arguments.ContainsKey("point_index"))
                {
                    pt_idx = Convert.ToInt32(Arguments["point_index"].ToString());
                }
                // The three indices are packed into a SortKey in strip, object, point order, with
                // both trailing flags set to false.
                SortKey desc = new SortKey(str_idx, dot_idx, pt_idx, false, false);

                ApplicationHost.GetInstance().ExecuteCommand(new RemoveStripPointsCommand(desc), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: remove_strip_points command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Changes the IP address of the Art-Net device at "device_index", recording the old address
    /// with the new one.
    /// </summary>
    private sealed class ChangeArtNetDeviceIpHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int artnet_device_index = 0;
            string mcp_new_ip = "";
            try
            {
                // A missing "ip" yields an empty string. That fails TryParse below, so the handler
                // returns without logging.
                mcp_new_ip = (Arguments != null && Arguments.ContainsKey("ip")) ? Arguments["ip"].ToString() : "";

                if (Arguments != null && Arguments.ContainsKey("device_index"))
                {
                    artnet_device_index = Convert.ToInt32(Arguments["device_index"].ToString());
                }

                IPAddress newIP;
                // The address is parsed before the lock is taken, so malformed input never holds
                // the write lock.
                if (!System.Net.IPAddress.TryParse(mcp_new_ip, out newIP))
                    return;

                using (
                    var reader_lock = LockManager.Instance.WriteLock())
                {
                    var mapping = ApplicationHost.GetInstance().Context.WEArtNet.Mapping;

                    // The index is checked inside the lock against the device count. With two
                    // devices, -1 or 2 returns silently.
                    if (artnet_device_index < 0 || artnet_device_index >= mapping.ADevices.Count)
                        return;
                    var dev = mapping.ADevices[artnet_device_index];

                    ArtNetDevStripPath devPath = mapping.GetPathToArtNetDevice(dev);

                    // The current address is read before the command runs, so the command and its
                    // description string hold both the old and the new value.
                    var oldIP = dev.GetIpAddress();

                    // The single change command is wrapped in MultiCommand2 to give it a
                    // description naming both addresses. Like the DMX removal, it passes false as
                    // the third ExecuteCommand argument.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new ChangeDeviceIpCommand()
                    {
                        Path = devPath,
                        NewIP = newIP,
                        OldIP = oldIP
                    }, true, $"Change IP address of {oldIP} to {newIP}"), ActionKind.None, false, false);
                }
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: change_artnet_device_ip command error: " + exe.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Plays a scene through SceneControl, chosen by "scene_index" within "bank_index". Both
    /// default to 0.
    /// </summary>
    private sealed class CommandPayload19
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            int scene_idx = 0, bank_idx = 0;
            try
            {
                if (Arguments != null && Arguments.ContainsKey("scene_index"))
                {
                    scene_idx = Convert.ToInt32(Arguments["scene_index"].ToString());
                }
                if (Arguments != null && Arguments.ContainsKey("bank_index"))
                {
                    bank_idx = Convert.ToInt32(Arguments["bank_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new LSS.Commands.Controls.SceneControl(scene_idx, bank_idx, false, true, false), ActionKind.None, true, false);
            }
            catch (System.Exception exe)
            {
                Console.WriteLine("!!! MCP: play_scene command error: " + exe.Message + " !!!");
            }
        }
    }

    private sealed partial class CanExecuteRelay
    {
        /// <summary>
        /// Command is invoked on the UI thread and must be set before Dispatch is called.
        /// </summary>
        public ICommand Command;

        /// <summary>
        /// This delegate is created lazily on the first Dispatch and then reused, so repeated
        /// dispatches post the same delegate instance.
        /// </summary>
        public Action DispatchAction;

        public Action CanExecuteChangedHandler;

        internal void Dispatch()
        {
            // need to dispatch it on the UI thread.
            if (DispatchAction == null)
            {
                DispatchAction = ExecuteCommand;
            }
            // Post queues the delegate and returns at once, so Dispatch does not wait for the
            // command to run or report whether it ran.
            Dispatcher.UIThread.Post(DispatchAction);
        }

        /// <summary>
        /// Runs on the UI thread once the posted work is processed.
        /// </summary>
        internal void ExecuteCommand()
        {
            // CanExecute is checked when the queued work runs, not when it was posted, so a
            // command that became unavailable in between is skipped without notice.
            if (Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
