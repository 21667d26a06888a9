/*
 * Turns MCP tool calls into application commands, with one small holder class per call name. Each
 * holder's Arguments dictionary carries optional snake_case values. A missing key keeps the
 * default written in the method. Values are read by calling ToString and then a Convert method, so
 * a JSON number and a numeric string are both accepted. The handler builds an action object and
 * passes it to ApplicationHost.GetInstance().ExecuteCommand, and some handlers do this inside
 * LockManager's write lock. Any failure is printed to the console under the tool's name and
 * nothing is rethrown. select_bank works on the bank tabs in the main window instead, and the
 * three copier classes forward Arguments to shared static helpers.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using LSS.Commands.Controls.Demos;
using LSS.Commands.Controls.DMXIns;
using LSS.Commands.Controls.MCPs;
using LSS.Commands.Controls.MIDIs;
using LSS.Commands.Controls.MTCs;
using LSS.Commands.Controls.Reactivos;
using LSS.Data.Controls;
using LSS.GUI.MainWindow;
using FenbeRa.Bezier;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

public static partial class McpCommands
{
    private sealed partial class CommandPayload09
    {
        /// <summary>
        /// select_strip: reads only strip_index and sends one MultiCommand2 that clears the current
        /// point, segment and strip selections before choosing the strip. Arguments for this class
        /// is declared in another part of the partial class.
        /// </summary>
        internal void ExecuteSelectStrip()
        {
            try
            {
                // When strip_index is absent or Arguments is null, strip 0 is selected.
                int stripIndex = 0;
                if (Arguments != null && Arguments.ContainsKey("strip_index"))
                {
                    // A value of 3 or "3" both become 3, while "3.5" or "abc" throws
                    // FormatException and ends in the catch below. A null value makes ToString
                    // throw, which is also caught and logged.
                    stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());
                }

                // The using block releases the write lock when ExecuteCommand returns or throws,
                // so an exception caught below never leaves the lock held.
                using (LockManager.Instance.WriteLock())
                {
                    // The three reset actions are placed ahead of SelectStripAction in the bundle.
                    // Its third argument is false here and in select_mapping, while most other
                    // handlers in this file pass true.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(
                            new SelectStripPointsAction(-1),
                            new SelectStripSegmentAction(BezierPointRef.Invalid()),
                            new UnselectAllStripsAction(),
                            new SelectStripAction(stripIndex),
                            true,
                            "Select strip"),
                        ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, so the MCP caller gets no failure signal
                // from this method.
                Console.WriteLine("!!! MCP: select_strip command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// select_sd_card_bank: a one-argument handler that runs without taking the write lock.
    /// </summary>
    private sealed class CommandPayload082
    {
        public Dictionary<string, object> Arguments;

        internal void ExecuteSelectSdCardBank()
        {
            try
            {
                // Defaults to bank 0 when bank_index is not given.
                int bankIndex = 0;
                if (Arguments != null && Arguments.ContainsKey("bank_index"))
                {
                    bankIndex = Convert.ToInt32(Arguments["bank_index"].ToString());
                }

                // The index goes to SelectSDCardBankAction unchecked, so any range check is left
                // to that action.
                ApplicationHost.GetInstance().ExecuteCommand(new SelectSDCardBankAction(bankIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_sd_card_bank command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ChangeReactivoActiveHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// change_reactivo_active: sets the active flag from the "active" argument, which is false
        /// when missing.
        /// </summary>
        internal void ExecuteChangeReactivoActive()
        {
            try
            {
                bool active = false;
                if (Arguments != null && Arguments.ContainsKey("active"))
                {
                    // ParseBoolean, a shared helper of McpCommands, converts the raw argument
                    // object, so its accepted spellings apply to every boolean argument in this
                    // file.
                    active = ParseBoolean(Arguments["active"]);
                }

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeReactivoActive(active), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_reactivo_active command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ChangeMcpBindHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// change_mcp_bind: passes the requested bind address on as text, without checking it here.
        /// </summary>
        internal void ExecuteChangeMcpBind()
        {
            try
            {
                string bindAddress = "127.0.0.1";
                if (Arguments != null && Arguments.ContainsKey("bind_address"))
                {
                    bindAddress = Arguments["bind_address"].ToString();
                }

                // The address is handed to ChangeMCPBind exactly as received, so parsing and
                // validation happen there or later.
                ApplicationHost.GetInstance().ExecuteCommand(new ChangeMCPBind(bindAddress), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_mcp_bind command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ChangeDemoMinDurationHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// change_demo_min_duration: reads demo_index and duration and passes both to
        /// ChangeDemoMinDuration.
        /// </summary>
        internal void ExecuteChangeDemoMinDuration()
        {
            try
            {
                int demoIndex = 0;
                long duration = 0L;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("demo_index"))
                    {
                        demoIndex = Convert.ToInt32(Arguments["demo_index"].ToString());
                    }
                    if (Arguments.ContainsKey("duration"))
                    {
                        // Duration is parsed as a 64-bit integer, so values beyond the int range,
                        // such as 5000000000, are accepted here.
                        duration = Convert.ToInt64(Arguments["duration"].ToString());
                    }
                }

                // If either key is missing, its zero default is used, so a call with no arguments
                // targets demo 0 with duration 0.
                ApplicationHost.GetInstance().ExecuteCommand(new ChangeDemoMinDuration(demoIndex, duration), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_demo_min_duration command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Forwards Arguments to RenderAnimationPreview and returns that helper's dictionary.
    /// </summary>
    private sealed class ArgumentsCopierOne
    {
        public Dictionary<string, object> Arguments;

        internal Dictionary<string, object> CopyArguments()
        {
            // There is no try/catch here, unlike the Execute handlers, so an exception from the
            // helper reaches the caller.
            return RenderAnimationPreview(Arguments);
        }
    }

    /// <summary>
    /// Forwards Arguments to GetControls and returns its dictionary; exceptions are not caught
    /// here.
    /// </summary>
    private sealed class ArgumentsCopierTwo
    {
        public Dictionary<string, object> Arguments;

        internal Dictionary<string, object> CopyArguments()
        {
            return GetControls(Arguments);
        }
    }

    private sealed class CommandPayload14
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// select_mapping: selects a mapping after resetting the output selection, the ME output
        /// strip cell and the CommandIndex to empty or -1, all inside one MultiCommand2.
        /// </summary>
        internal void ExecuteSelectMapping()
        {
            try
            {
                int mappingIndex = 0;
                if (Arguments != null && Arguments.ContainsKey("mapping_index"))
                {
                    mappingIndex = Convert.ToInt32(Arguments["mapping_index"].ToString());
                }

                using (LockManager.Instance.WriteLock())
                {
                    // The bundle is given an empty name, whereas remove_mapping names its bundle
                    // "Remove mapping".
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(
                            new SelectOutputsAction(-1),
                            new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                            new CommandIndex(-1),
                            new SelectMapping(mappingIndex),
                            true,
                            ""),
                        ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_mapping command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// remove_mapping: removes the mapping at mapping_index (0 when not given), as select_mapping
    /// selects one: the output, strip and DMX selections are cleared with it.
    /// </summary>
    private sealed class ArgumentsHolder2
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Takes the write lock and builds one bundle in which the reset actions and
        /// SelectMapping(-1) come before RemoveNetMappingCommand.
        /// </summary>
        internal void Execute()
        {
            try
            {
                int mappingIndex = 0;
                if (Arguments != null && Arguments.ContainsKey("mapping_index"))
                {
                    // Missing mapping_index means mapping 0 is removed, so a call without
                    // arguments still removes something if a mapping exists.
                    mappingIndex = Convert.ToInt32(Arguments["mapping_index"].ToString());
                }

                using (LockManager.Instance.WriteLock())
                {
                    // SelectMapping(-1) is placed ahead of the removal, so no mapping is chosen
                    // when the entry at mappingIndex goes away.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(
                            new SelectOutputsAction(-1),
                            new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                            new CommandIndex(-1),
                            new SelectMapping(-1),
                            new RemoveNetMappingCommand(mappingIndex),
                            true,
                            "Remove mapping"),
                        ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_mapping command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ChangeMidiSpecialCommandHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// change_midi_special_command: builds a ControlBinding from the MIDI channel, number,
        /// threshold parameter and comparison, then replaces the special command at scc_index.
        /// </summary>
        internal void ExecuteChangeMidiSpecialCommand()
        {
            try
            {
                int sccIndex = 0;
                // Defaults: channel 1, number 1, parameter 64, condition "greater", enabled. A
                // call without arguments therefore binds channel 1, number 1 to a greater-than-64
                // test on slot 0.
                int channel = 1;
                int number = 1;
                int parameter = 64;
                string condition = "greater";
                bool isEnabled = true;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("scc_index"))
                    {
                        sccIndex = Convert.ToInt32(Arguments["scc_index"].ToString());
                    }
                    if (Arguments.ContainsKey("channel"))
                    {
                        channel = Convert.ToInt32(Arguments["channel"].ToString());
                    }
                    if (Arguments.ContainsKey("number"))
                    {
                        number = Convert.ToInt32(Arguments["number"].ToString());
                    }
                    if (Arguments.ContainsKey("parameter"))
                    {
                        parameter = Convert.ToInt32(Arguments["parameter"].ToString());
                    }
                    if (Arguments.ContainsKey("condition"))
                    {
                        condition = Arguments["condition"].ToString();
                    }
                    if (Arguments.ContainsKey("is_enabled"))
                    {
                        isEnabled = ParseBoolean(Arguments["is_enabled"]);
                    }
                }

                // Matching ignores case: "LESS" gives Less and "Equal" gives Equal, while
                // "greater", "gt" or any other text falls through to Greater.
                ControlCondition controlCondition = condition.ToLowerInvariant() == "less"
                    ? ControlCondition.Less
                    : condition.ToLowerInvariant() == "equal"
                        ? ControlCondition.Equal
                        : ControlCondition.Greater;
                ControlRegistry controls = ApplicationHost.GetInstance().Context.WEControls;
                // The bound command is a clone of the first entry in the MIDI registry's supported
                // commands. If that list is empty, the indexer throws and the error is logged
                // below.
                CommandBase2 command = controls.MIDI.SupportedCommands[0].Clone();
                // The binding is built before the lock is taken, so only ExecuteCommand runs under
                // the write lock.
                ControlBinding binding = new ControlBinding(new ChannelNumber(channel, number), isEnabled, controlCondition, parameter, command);

                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new ChangeMIDISpecialCommand(sccIndex, binding), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_midi_special_command command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class UseDemoShowHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// use_demo_show: toggles whether a show is used by a demo, from demo_index, show_index and
        /// use.
        /// </summary>
        internal void ExecuteUseDemoShow()
        {
            try
            {
                int demoIndex = 0;
                int showIndex = 0;
                // use defaults to false, so leaving it out turns the show off for that demo rather
                // than on.
                bool use = false;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("demo_index"))
                    {
                        demoIndex = Convert.ToInt32(Arguments["demo_index"].ToString());
                    }
                    if (Arguments.ContainsKey("show_index"))
                    {
                        showIndex = Convert.ToInt32(Arguments["show_index"].ToString());
                    }
                    if (Arguments.ContainsKey("use"))
                    {
                        use = ParseBoolean(Arguments["use"]);
                    }
                }

                // Both indexes are passed unchecked, and the call runs without the write lock.
                ApplicationHost.GetInstance().ExecuteCommand(new UseDemoShow(demoIndex, showIndex, use), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: use_demo_show command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class RemoveLibAnimHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// remove_lib_anim: removes one library animation given as a group index and an index
        /// inside that group.
        /// </summary>
        internal void ExecuteRemoveLibAnim()
        {
            try
            {
                int groupIndex = 0;
                int animIndex = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("group_index"))
                    {
                        groupIndex = Convert.ToInt32(Arguments["group_index"].ToString());
                    }
                    if (Arguments.ContainsKey("anim_index"))
                    {
                        animIndex = Convert.ToInt32(Arguments["anim_index"].ToString());
                    }
                }

                // GridCell2 takes the group first and the animation second, so group_index 1 with
                // anim_index 4 gives GridCell2(1, 4).
                ApplicationHost.GetInstance().ExecuteCommand(new RemoveLibraryAnimationCommand(new GridCell2(groupIndex, animIndex)), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_lib_anim command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class CommandPayload02
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// select_bank: works on the UI instead of the command queue, by calling the banks
        /// control's selection-changed handler with a synthetic event.
        /// </summary>
        internal void ExecuteSelectBank()
        {
            try
            {
                // Returns quietly when BanksView is null, before any argument is read, and nothing
                // is logged.
                if (BanksView == null)
                {
                    return;
                }

                int bankIndex = 0;
                if (Arguments != null && Arguments.ContainsKey("bank_index"))
                {
                    bankIndex = Convert.ToInt32(Arguments["bank_index"].ToString());
                }

                // If the main window has no BanksUC, the method stops here without logging.
                BanksUC banksUC = ApplicationHost.GetInstance().Context.MainOpenedWindow.BanksUC;
                if (banksUC == null)
                {
                    return;
                }

                // Searches the visual tree under BanksUC for a TabControl named "banksTabs". It
                // returns null when no descendant with that name is found, which leads to a silent
                // return below.
                TabControl banksTabs = ApplicationHost.GetInstance().Context.MainOpenedWindow.BanksUC
                    .GetVisualDescendants()
                    .OfType<TabControl>()
                    .FirstOrDefault(tab => tab.Name == "banksTabs");
                if (banksTabs == null)
                {
                    return;
                }

                // The index goes straight to BanksReadonly, so an index the collection rejects
                // throws and is logged by the catch.
                SceneBank bank = ApplicationHost.GetInstance().Context.WEBanks.BanksReadonly[bankIndex];
                if (bank == null)
                {
                    return;
                }

                // The event arguments list no removed items and the chosen bank as the only added
                // item, which is the shape the handler receives for a new tab selection.
                SelectionChangedEventArgs selectionArgs = new SelectionChangedEventArgs(
                    SelectingItemsControl.SelectionChangedEvent,
                    Array.Empty<object>(),
                    new SceneBank[] { bank });
                // Source is set to the tab control because events built in code do not set it
                // themselves.
                selectionArgs.Source = banksTabs;
                // The handler is called directly; this code does not change the TabControl's own
                // selected item.
                banksUC.banksTabs_SelectionChanged(banksTabs, selectionArgs);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_bank error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ChangeMtcDeviceHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// change_mtc_device: sets the MTC device name for the show at show_index.
        /// </summary>
        internal void ExecuteChangeMtcDevice()
        {
            try
            {
                int showIndex = 0;
                // Without device_name an empty string is sent, and it is passed to ChangeMTCDevice
                // as is.
                string deviceName = "";
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("show_index"))
                    {
                        showIndex = Convert.ToInt32(Arguments["show_index"].ToString());
                    }
                    if (Arguments.ContainsKey("device_name"))
                    {
                        deviceName = Arguments["device_name"].ToString();
                    }
                }

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeMTCDevice(showIndex, deviceName), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_mtc_device command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class AddMidiNoteHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// add_midi_note: builds one MidiControlItem and adds it under the write lock.
        /// </summary>
        internal void ExecuteAddMidiNote()
        {
            try
            {
                // Defaults give channel 1, note number 1, note-on and enabled, so an empty call
                // adds exactly that note.
                int channel = 1;
                int number = 1;
                bool isOn = true;
                bool isEnabled = true;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("channel"))
                    {
                        channel = Convert.ToInt32(Arguments["channel"].ToString());
                    }
                    if (Arguments.ContainsKey("number"))
                    {
                        number = Convert.ToInt32(Arguments["number"].ToString());
                    }
                    if (Arguments.ContainsKey("is_on"))
                    {
                        isOn = ParseBoolean(Arguments["is_on"]);
                    }
                    if (Arguments.ContainsKey("is_enabled"))
                    {
                        isEnabled = ParseBoolean(Arguments["is_enabled"]);
                    }
                }

                ControlRegistry controls = ApplicationHost.GetInstance().Context.WEControls;
                // As in change_midi_special_command, the first supported MIDI command is cloned as
                // the note's action. An empty list throws and is logged.
                CommandBase2 command = controls.MIDI.SupportedCommands[0].Clone();
                MidiControlItem note = new MidiControlItem(new ChannelNumber(channel, number), isOn, isEnabled, command);
                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new AddMIDINote(note), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_midi_note command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class SelectDmxInSpecialCommandHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// select_dmxin_special_command: selects the DMX-in special command at index, 0 by default.
        /// </summary>
        internal void ExecuteSelectDmxInSpecialCommand()
        {
            try
            {
                int index = 0;
                if (Arguments != null && Arguments.ContainsKey("index"))
                {
                    index = Convert.ToInt32(Arguments["index"].ToString());
                }

                // The second constructor argument is fixed to true, and no lock is taken.
                ApplicationHost.GetInstance().ExecuteCommand(new SelectDMXInSpecialCommand(index, true), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_dmxin_special_command command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class SelectStartupCommandHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// select_startup_command: selects the startup command at index, 0 by default, with the
        /// second constructor argument fixed to true.
        /// </summary>
        internal void ExecuteSelectStartupCommand()
        {
            try
            {
                int index = 0;
                if (Arguments != null && Arguments.ContainsKey("index"))
                {
                    index = Convert.ToInt32(Arguments["index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new StartupCommandSelection(index, true), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_startup_command command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ArgumentsCopierThree
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Returns RenderStripPreview's dictionary for Arguments; exceptions are not caught here.
        /// </summary>
        internal Dictionary<string, object> CopyArguments()
        {
            return RenderStripPreview(Arguments);
        }
    }

    private sealed class ChangeDemoCountOfIgnoredHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// change_demo_count_of_ignored: sets the count_of_ignored value for the demo at
        /// demo_index; both default to 0.
        /// </summary>
        internal void ExecuteChangeDemoCountOfIgnored()
        {
            try
            {
                int demoIndex = 0;
                int countOfIgnored = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("demo_index"))
                    {
                        demoIndex = Convert.ToInt32(Arguments["demo_index"].ToString());
                    }
                    if (Arguments.ContainsKey("count_of_ignored"))
                    {
                        countOfIgnored = Convert.ToInt32(Arguments["count_of_ignored"].ToString());
                    }
                }

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeDemoCountOfIgnored(demoIndex, countOfIgnored), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_demo_count_of_ignored command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class RemoveMidiNoteHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// remove_midi_note: RemoveMIDINote takes a list, but this handler fills it with at most
        /// one index.
        /// </summary>
        internal void ExecuteRemoveMidiNote()
        {
            try
            {
                // If note_index is missing, the list stays empty and an empty list is passed,
                // rather than index 0 as other handlers use.
                List<int> noteIndexes = new List<int>();
                if (Arguments != null && Arguments.ContainsKey("note_index"))
                {
                    noteIndexes.Add(Convert.ToInt32(Arguments["note_index"].ToString()));
                }

                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new RemoveMIDINote(noteIndexes), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_midi_note command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class RemoveMidiDeviceHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// remove_midi_device: removes the MIDI device at midi_index, 0 by default, without taking
        /// the write lock.
        /// </summary>
        internal void ExecuteRemoveMidiDevice()
        {
            try
            {
                int midiIndex = 0;
                if (Arguments != null && Arguments.ContainsKey("midi_index"))
                {
                    midiIndex = Convert.ToInt32(Arguments["midi_index"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(new RemoveMIDIDevice(midiIndex), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_midi_device command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class CommandPayload122
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// insert_strip_point: inserts a Bezier point at (x, y) at the position named by strip,
        /// object and point index.
        /// </summary>
        internal void ExecuteInsertStripPoint()
        {
            try
            {
                int stripIndex = 0;
                int objectIndex = 0;
                int pointIndex = 0;
                float x = 0f;
                float y = 0f;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index"))
                    {
                        stripIndex = Convert.ToInt32(Arguments["strip_index"].ToString());
                    }
                    if (Arguments.ContainsKey("object_index"))
                    {
                        objectIndex = Convert.ToInt32(Arguments["object_index"].ToString());
                    }
                    if (Arguments.ContainsKey("point_index"))
                    {
                        pointIndex = Convert.ToInt32(Arguments["point_index"].ToString());
                    }
                    if (Arguments.ContainsKey("x"))
                    {
                        // Convert.ToSingle on a string uses the current culture, so "12.5" gives
                        // 12.5f only where the period is the decimal separator; otherwise it
                        // throws or reads the value differently.
                        x = Convert.ToSingle(Arguments["x"].ToString());
                    }
                    if (Arguments.ContainsKey("y"))
                    {
                        y = Convert.ToSingle(Arguments["y"].ToString());
                    }
                }

                // The key is built with both trailing flags false, and a call with no arguments
                // inserts at (0, 0) at strip 0, object 0, point 0.
                SortKey key = new SortKey(stripIndex, objectIndex, pointIndex, false, false);
                ApplicationHost.GetInstance().ExecuteCommand(new InsertStripPointAction(key, new BezierPt(new PointF(x, y))), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: insert_strip_point command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ChangeMcpAllowApplicationExitHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// change_mcp_allow_application_exit: sets from the "allow" argument whether the
        /// application may exit.
        /// </summary>
        internal void ExecuteChangeMcpAllowApplicationExit()
        {
            try
            {
                // allow defaults to false, so a call without the argument sets the value to false.
                bool allow = false;
                if (Arguments != null && Arguments.ContainsKey("allow"))
                {
                    allow = ParseBoolean(Arguments["allow"]);
                }

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeMCPAllowApplicationExit(allow), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_mcp_allow_application_exit command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class TimelineReplaceEffectHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// replace_effect on the timeline: replaces the effect at event_address in the current show
        /// selection. The effect is built from a given scene, the selected scene or an empty
        /// effect.
        /// </summary>
        internal void ExecuteTimelineReplaceEffect()
        {
            try
            {
                int eventAddress = 0;
                // -1 for scene_index and bank_index means "not given" and leads to the fallbacks
                // further down.
                int sceneIndex = -1;
                int bankIndex = -1;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("event_address"))
                    {
                        eventAddress = Convert.ToInt32(Arguments["event_address"].ToString());
                    }
                    if (Arguments.ContainsKey("scene_index"))
                    {
                        sceneIndex = Convert.ToInt32(Arguments["scene_index"].ToString());
                    }
                    if (Arguments.ContainsKey("bank_index"))
                    {
                        bankIndex = Convert.ToInt32(Arguments["bank_index"].ToString());
                    }
                }

                MainViewModel context = ApplicationHost.GetInstance().Context;
                // With no timeline for the selected show, or no selection on it, the method
                // returns without logging.
                Timeline timeline = GetSelectedShowTimeline(context);
                if (timeline == null)
                {
                    return;
                }

                if (!Timeline.TryGetSelection(out ShowSelection selection, timeline))
                {
                    return;
                }

                SceneEffect effect;
                // Both indexes must be zero or more for the explicit scene to be used. scene_index
                // 2 without bank_index leaves bankIndex at -1 and falls back to the selected
                // scene.
                if (sceneIndex >= 0 && bankIndex >= 0)
                {
                    Scene scene = context.WEBanks.FindScene(new SceneKey(sceneIndex, bankIndex));
                    // SceneKey takes the scene index first and the bank index second. If FindScene
                    // finds nothing, an empty SceneEffect is used instead of the selected scene.
                    effect = scene != null ? new SceneEffect(scene) : new SceneEffect();
                }
                else if (context.SelectedScene != null)
                {
                    effect = new SceneEffect(context.SelectedScene);
                }
                else
                {
                    effect = new SceneEffect();
                }

                // Only the ExecuteCommand call is inside the write lock; the timeline, selection
                // and scene are read before the lock is taken.
                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new ReplaceEffectAction(selection, eventAddress, effect), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_replace_effect command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed partial class EmptyArgumentsHolder
    {
        /// <summary>
        /// The only member of this part of EmptyArgumentsHolder.
        /// </summary>
        public Dictionary<string, object> Arguments;
    }
}
