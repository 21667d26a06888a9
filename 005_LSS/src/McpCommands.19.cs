/*
 * Turns argument dictionaries from MCP requests into application commands and submits each one
 * through ApplicationHost.ExecuteCommand with ActionKind.None, true and false. Every Execute
 * method reads optional keys and converts numbers by calling ToString on the stored object and
 * then Convert.ToInt32 or ToInt64. When the dictionary or a key is absent, it uses a fixed default
 * instead. Some handlers hold a LockManager write lock while the command runs and release it in a
 * finally block. Two first look up the selected show's timeline and selection, and return quietly
 * if either is missing. Any exception, including one from a malformed argument, is caught and only
 * written to the console.
 */
using System.Collections.Generic;
using System.Linq;

public static partial class McpCommands
{
    private sealed partial class ReservedHandler
    {
        /// <summary>
        /// Builds a SelectEffectsAction from the current timeline selection and the index under the
        /// "tea" key, which defaults to 0 when the key or the dictionary is missing.
        /// </summary>
        internal void ExecuteSelectEffects()
        {
            try
            {
                int effectIndex = 0;
                // The value is turned into text before parsing. A boxed 7 or the string "7" both
                // give 7. "7.5", "abc" or a boolean throws FormatException, and a null value
                // throws NullReferenceException. Either way control lands in the catch below and
                // no command is executed.
                if (Arguments != null && Arguments.ContainsKey("tea"))
                    effectIndex = System.Convert.ToInt32(Arguments["tea"].ToString());

                MainViewModel context = ApplicationHost.GetInstance().Context;
                Timeline timeline = GetSelectedShowTimeline(context);
                // No selected show timeline, or a timeline with no selection, ends the call here
                // without running a command or logging anything.
                if (timeline == null) return;
                if (!Timeline.TryGetSelection(out ShowSelection selection, timeline)) return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SelectEffectsAction(selection, effectIndex),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                // Only the exception message is printed; this void method gives the caller no
                // result or error back.
                System.Console.WriteLine($"!!! MCP: select_effects command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload172
    {
        /// <summary>
        /// Only the element_index key is read from this dictionary.
        /// </summary>
        public Dictionary<string, object> InvertYVideoElementArgs;

        internal void ExecuteInvertYVideoElement()
        {
            try
            {
                // element_index defaults to 0, so a request without it targets index 0 rather than
                // failing.
                int elementIndex = 0;
                if (InvertYVideoElementArgs != null && InvertYVideoElementArgs.ContainsKey("element_index"))
                    elementIndex = System.Convert.ToInt32(InvertYVideoElementArgs["element_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(
                    new InvertYAction(elementIndex),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: invert_y_video_element command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class UseDemoBankHandler
    {
        public Dictionary<string, object> UseDemoBankArgs;

        internal void ExecuteUseDemoBank()
        {
            try
            {
                // Each key is optional on its own. A missing demo_index or bank_index stays 0 and
                // a missing use stays false, so a partial request still runs with those values.
                int demoIndex = 0;
                int bankIndex = 0;
                bool use = false;
                if (UseDemoBankArgs != null)
                {
                    if (UseDemoBankArgs.ContainsKey("demo_index"))
                        demoIndex = System.Convert.ToInt32(UseDemoBankArgs["demo_index"].ToString());
                    if (UseDemoBankArgs.ContainsKey("bank_index"))
                        bankIndex = System.Convert.ToInt32(UseDemoBankArgs["bank_index"].ToString());
                    // use goes through ParseBoolean rather than the ToString and Convert path used
                    // for the two indices.
                    if (UseDemoBankArgs.ContainsKey("use"))
                        use = ParseBoolean(UseDemoBankArgs["use"]);
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.Demos.UseDemoBank(demoIndex, bankIndex, use),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: use_demo_bank command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload322
    {
        public Dictionary<string, object> TimelineAddMarkerArgs;

        internal void ExecuteTimelineAddMarker()
        {
            try
            {
                // time is read as a 64-bit value with Convert.ToInt64, so values beyond the int
                // range are accepted; a missing time means 0.
                long time = 0;
                if (TimelineAddMarkerArgs != null && TimelineAddMarkerArgs.ContainsKey("time"))
                    time = System.Convert.ToInt64(TimelineAddMarkerArgs["time"].ToString());

                MainViewModel context = ApplicationHost.GetInstance().Context;
                // Same timeline and selection guard as ExecuteSelectEffects: without them no
                // marker command is created.
                Timeline timeline = GetSelectedShowTimeline(context);
                if (timeline == null) return;
                if (!Timeline.TryGetSelection(out ShowSelection selection, timeline)) return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new AddTimelineMarkerCommand(selection, time),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: timeline_add_marker command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class AddLibGroupHandler
    {
        public Dictionary<string, object> AddLibGroupArgs;

        internal void ExecuteAddLibGroup()
        {
            try
            {
                // A missing name becomes the empty string, which is passed on unchanged to
                // AddLibraryGroupAction.
                string groupName = AddLibGroupArgs != null && AddLibGroupArgs.ContainsKey("name") ? AddLibGroupArgs["name"].ToString() : "";

                // The write lock is taken before the group count is read below and is held until
                // ExecuteCommand returns. The finally block releases it even when the command
                // throws.
                FenbeRa.SystemUtils.DisposableLock2 groupLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                try
                {
                    // The three steps run as one MultiCommand2 labelled "Add group": selection is
                    // set to -1, the group is added, then selection moves to an index. That index
                    // is Groups.Count, read while the composite is being built and before the add
                    // runs. With 3 existing groups it is 3, one past the last group that existed
                    // beforehand.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(
                            new SelectLibGroupAction(-1),
                            new AddLibraryGroupAction(groupName),
                            new SelectLibGroupAction(ApplicationHost.GetInstance().Context.Library.Groups.Count),
                            true, "Add group"),
                        ActionKind.None, true, false);
                }
                finally { if (groupLock != null) groupLock.Dispose(); }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: add_lib_group command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload26
    {
        public Dictionary<string, object> SelectLibGroupArgs;

        internal void ExecuteSelectLibGroup()
        {
            try
            {
                // group_index defaults to 0 and is passed straight to SelectLibGroupAction.
                int groupIndex = 0;
                if (SelectLibGroupArgs != null && SelectLibGroupArgs.ContainsKey("group_index"))
                    groupIndex = System.Convert.ToInt32(SelectLibGroupArgs["group_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(new SelectLibGroupAction(groupIndex), ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: select_lib_group command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload57
    {
        public Dictionary<string, object> ShowLibGroupArgs;

        internal void ExecuteShowLibGroup()
        {
            try
            {
                // Same parsing as the select handler above, but the index goes to
                // ShowLibGroupAction.
                int groupIndex = 0;
                if (ShowLibGroupArgs != null && ShowLibGroupArgs.ContainsKey("group_index"))
                    groupIndex = System.Convert.ToInt32(ShowLibGroupArgs["group_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(new ShowLibGroupAction(groupIndex), ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: show_lib_group command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload262
    {
        public Dictionary<string, object> RemoveStripArgs;

        internal void ExecuteRemoveStrip()
        {
            try
            {
                // The strip to remove is named by its id key rather than a list position; without
                // the key, id 0 is used.
                int stripId = 0;
                if (RemoveStripArgs != null && RemoveStripArgs.ContainsKey("id"))
                    stripId = System.Convert.ToInt32(RemoveStripArgs["id"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(
                    new RemoveStripAction(stripId),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: remove_strip command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload092
    {
        public Dictionary<string, object> ExportBankToSdCardArgs;

        internal void ExecuteExportBankToSdCard()
        {
            try
            {
                // -1 marks an index that was not given. A missing key, or any negative bank_index,
                // falls back to the bank currently selected in the context.
                int bankIndex = -1;
                if (ExportBankToSdCardArgs != null && ExportBankToSdCardArgs.ContainsKey("bank_index"))
                    bankIndex = System.Convert.ToInt32(ExportBankToSdCardArgs["bank_index"].ToString());

                if (bankIndex < 0)
                    bankIndex = ApplicationHost.GetInstance().Context.SelBankIndex;

                // Bank lookup, scene filtering and the command run all happen under one write
                // lock, released in finally.
                FenbeRa.SystemUtils.DisposableLock2 exportLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                try
                {
                    MainViewModel context = ApplicationHost.GetInstance().Context;
                    // An index past the end of Banks throws here. The finally releases the lock
                    // first, then the outer catch logs the error.
                    SceneBank bank = context.WEBanks.Banks[bankIndex];
                    // Only scenes for which IsNotDigitalTimelineItem returns true are exported,
                    // and they keep their order within the bank.
                    Scene[] activeScenes = bank.Scenes.Where(CommandDispatcher.Instance.IsNotDigitalTimelineItem).ToArray();
                    ExportSettings card = context.WESDCards.FirstCard;
                    // The number of files on the first card, not the number of scenes, sets how
                    // many slots are written.
                    int fileCount = card.Files.Length;

                    var commands = new List<CommandBase2>();
                    // UnselectAllFilesAction is placed first in the list, ahead of every slot
                    // assignment.
                    commands.Add(new UnselectAllFilesAction());

                    int fileIndex;
                    // Slot i gets the i-th kept scene, keyed by that scene's position in the full
                    // bank together with bankIndex. Leftover slots get SceneKey.Unset, and kept
                    // scenes beyond the file count are not written. Example: bank scenes A, B, C,
                    // D with B filtered out and a 5-file card give slot 0 index 0, slot 1 index 2,
                    // slot 2 index 3, and slots 3 and 4 Unset.
                    for (fileIndex = 0; fileIndex < fileCount; fileIndex++)
                    {
                        if (fileIndex < activeScenes.Length)
                            commands.Add(new SetSdCardFileAction(fileIndex, new SceneKey(bank.Scenes.ToList().IndexOf(activeScenes[fileIndex]), bankIndex)));
                        else
                            commands.Add(new SetSdCardFileAction(fileIndex, SceneKey.Unset));
                    }
                    // All steps go into a single MultiCommand2 labelled "Export bank to SD card".
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(commands, true, "Export bank to SD card"), ActionKind.None, true, false);
                }
                finally { if (exportLock != null) exportLock.Dispose(); }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: export_bank_to_sd_card command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class AddStripHandler
    {
        public Dictionary<string, object> AddStripArgs;

        internal void ExecuteAddStrip()
        {
            try
            {
                // id, name and is_analog are each optional, defaulting to 0, the empty string and
                // false. name is taken with ToString and not parsed.
                int stripId = 0;
                string stripName = "";
                bool isAnalog = false;
                if (AddStripArgs != null)
                {
                    if (AddStripArgs.ContainsKey("id"))
                        stripId = System.Convert.ToInt32(AddStripArgs["id"].ToString());
                    if (AddStripArgs.ContainsKey("name"))
                        stripName = AddStripArgs["name"].ToString();
                    // is_analog goes through ParseBoolean, like use in the demo bank handler.
                    if (AddStripArgs.ContainsKey("is_analog"))
                        isAnalog = ParseBoolean(AddStripArgs["is_analog"]);
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new AddStripCommand(stripId, stripName, isAnalog),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: add_strip command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload01
    {
        public Dictionary<string, object> RemoveMultisceneLayerArgs;

        internal void ExecuteRemoveMultisceneLayer()
        {
            try
            {
                // layer_index defaults to 0 and goes directly to RemoveLayerAction.
                int layerIndex = 0;
                if (RemoveMultisceneLayerArgs != null && RemoveMultisceneLayerArgs.ContainsKey("layer_index"))
                    layerIndex = System.Convert.ToInt32(RemoveMultisceneLayerArgs["layer_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(
                    new RemoveLayerAction(layerIndex),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: remove_multiscene_layer command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class RemoveBankFromDemosHandler
    {
        public Dictionary<string, object> RemoveBankFromDemosArgs;

        internal void ExecuteRemoveBankFromDemos()
        {
            try
            {
                // bank_index defaults to 0 here, unlike the SD card export, where a missing index
                // falls back to the selected bank.
                int bankIndex = 0;
                if (RemoveBankFromDemosArgs != null && RemoveBankFromDemosArgs.ContainsKey("bank_index"))
                    bankIndex = System.Convert.ToInt32(RemoveBankFromDemosArgs["bank_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.Demos.RemoveBankFromDemos(bankIndex),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: remove_bank_from_demos command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class SelectArtnetSpecialHandler
    {
        public Dictionary<string, object> SelectArtnetSpecialArgs;

        internal void ExecuteSelectArtnetSpecial()
        {
            try
            {
                // index defaults to 0. The true passed beside it is fixed and not taken from the
                // arguments.
                int commandIndex = 0;
                if (SelectArtnetSpecialArgs != null && SelectArtnetSpecialArgs.ContainsKey("index"))
                    commandIndex = System.Convert.ToInt32(SelectArtnetSpecialArgs["index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.Artnets.SelectArtnetSpecialCommand(commandIndex, true),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: select_artnet_special_command command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload062
    {
        public Dictionary<string, object> SelectSdCardSceneArgs;

        internal void ExecuteSelectSdCardScene()
        {
            try
            {
                // scene_index defaults to 0 and is handed to SelectSDCardSceneAction unchanged.
                int sceneIndex = 0;
                if (SelectSdCardSceneArgs != null && SelectSdCardSceneArgs.ContainsKey("scene_index"))
                    sceneIndex = System.Convert.ToInt32(SelectSdCardSceneArgs["scene_index"].ToString());

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SelectSDCardSceneAction(sceneIndex),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: select_sd_card_scene command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class ChangeMtcAutoStopHandler
    {
        public Dictionary<string, object> ChangeMtcAutoStopArgs;

        internal void ExecuteChangeMtcAutoStop()
        {
            try
            {
                // The defaults give show 0, action "none" and delay 0, which together map to
                // NoAction with no delay.
                int index = 0;
                string action = "none";
                long delay = 0;

                if (ChangeMtcAutoStopArgs != null)
                {
                    if (ChangeMtcAutoStopArgs.ContainsKey("show_index"))
                        index = System.Convert.ToInt32(ChangeMtcAutoStopArgs["show_index"].ToString());
                    if (ChangeMtcAutoStopArgs.ContainsKey("action"))
                        action = ChangeMtcAutoStopArgs["action"].ToString();
                    if (ChangeMtcAutoStopArgs.ContainsKey("delay"))
                        delay = System.Convert.ToInt64(ChangeMtcAutoStopArgs["delay"].ToString());
                }

                LSS.Data.Controls.MTCAutoStopAction act = LSS.Data.Controls.MTCAutoStopAction.NoAction;
                // Matching ignores case, so "Pause" and "PAUSE" both give Pause. "none" and any
                // unknown word, such as "halt", give NoAction rather than an error.
                switch (action.ToLowerInvariant())
                {
                    case "pause": act = LSS.Data.Controls.MTCAutoStopAction.Pause; break;
                    case "stop": act = LSS.Data.Controls.MTCAutoStopAction.Stop; break;
                    default: act = LSS.Data.Controls.MTCAutoStopAction.NoAction; break;
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.MTCs.ChangeMTCAutoStop(index, act, delay),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: change_mtc_auto_stop command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class ToggleShowRepeatHandler
    {
        public Dictionary<string, object> ToggleShowRepeatArgs;

        internal void ExecuteToggleShowRepeat()
        {
            try
            {
                // A missing mode is treated as "on".
                string mode = ToggleShowRepeatArgs != null && ToggleShowRepeatArgs.ContainsKey("mode") ? ToggleShowRepeatArgs["mode"].ToString() : "on";

                SetShowRepeatAction.RepeatSetting setting;
                // Case is ignored, and any word other than off, on or switch also turns repeat on.
                // So "toggle" behaves like "on", not like "switch".
                switch (mode.ToLowerInvariant())
                {
                    case "off": setting = SetShowRepeatAction.RepeatSetting.SwitchOff; break;
                    case "on": setting = SetShowRepeatAction.RepeatSetting.SwitchOn; break;
                    case "switch": setting = SetShowRepeatAction.RepeatSetting.Switch; break;
                    default: setting = SetShowRepeatAction.RepeatSetting.SwitchOn; break;
                }

                // The cast carries the numeric value of the chosen RepeatSetting member into
                // SetRepeatAction.RepeatKind; it does not map by name.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new RepeatShowAction((SetRepeatAction.RepeatKind)setting),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: toggle_show_repeat command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class RemoveKeyboardHandler
    {
        public Dictionary<string, object> RemoveKeyboardArgs;

        internal void ExecuteRemoveKeyboard()
        {
            try
            {
                // The command takes a list. It receives one index when key_cmd_index is given and
                // an empty list when it is not.
                List<int> indices = new List<int>();
                if (RemoveKeyboardArgs != null && RemoveKeyboardArgs.ContainsKey("key_cmd_index"))
                    indices.Add(System.Convert.ToInt32(RemoveKeyboardArgs["key_cmd_index"].ToString()));

                // The write lock covers only the command run and is released in finally.
                FenbeRa.SystemUtils.DisposableLock2 keyboardLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                try
                {
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new LSS.Commands.Controls.Keyboards.RemoveKeyboardCommand(indices),
                        ActionKind.None, true, false);
                }
                finally { if (keyboardLock != null) keyboardLock.Dispose(); }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: remove_keyboard_command command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload52
    {
        public Dictionary<string, object> McpTokenArgs;

        internal void ExecuteMcpToken()
        {
            try
            {
                // A missing token becomes the empty string and is still sent to ChangeMCPToken.
                string token = McpTokenArgs != null && McpTokenArgs.ContainsKey("token") ? McpTokenArgs["token"].ToString() : "";
                ApplicationHost.GetInstance().ExecuteCommand(new LSS.Commands.Controls.MCPs.ChangeMCPToken(token), ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: mcp_token command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class LibraryImportHandler
    {
        public Dictionary<string, object> LibraryImportArgs;

        internal void ExecuteLibraryImport()
        {
            try
            {
                // A missing file_path and an explicitly empty one both fall back to the library
                // file path from the context. A path of only spaces is not treated as empty.
                string filePath = LibraryImportArgs != null && LibraryImportArgs.ContainsKey("file_path") ? LibraryImportArgs["file_path"].ToString() : "";
                if (filePath == "") filePath = ApplicationHost.GetInstance().Context.Paths.LibsFile;
                // The lock is taken after the path is resolved and covers only the import command.
                FenbeRa.SystemUtils.DisposableLock2 importLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                try
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new ImportLibraryAction(filePath), ActionKind.None, true, false);
                }
                finally { if (importLock != null) importLock.Dispose(); }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: library_import command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class ChangeDmxInControlHandler
    {
        public Dictionary<string, object> ChangeDmxInControlArgs;

        internal void ExecuteChangeDmxInControl()
        {
            try
            {
                int controlIndex = 0;
                // The defaults are control 0, DMX address 1 and enabled, and any key can be given
                // on its own.
                int dmxAddress = 1;
                bool isEnabled = true;
                if (ChangeDmxInControlArgs != null)
                {
                    if (ChangeDmxInControlArgs.ContainsKey("control_index"))
                        controlIndex = System.Convert.ToInt32(ChangeDmxInControlArgs["control_index"].ToString());
                    if (ChangeDmxInControlArgs.ContainsKey("dmx_address"))
                        dmxAddress = System.Convert.ToInt32(ChangeDmxInControlArgs["dmx_address"].ToString());
                    if (ChangeDmxInControlArgs.ContainsKey("is_enabled"))
                        isEnabled = ParseBoolean(ChangeDmxInControlArgs["is_enabled"]);
                }

                // The existing entry at controlIndex supplies its command through Clone. The new
                // holder pairs that command with the requested address and enabled flag. An
                // out-of-range index throws here, before the lock is taken.
                DmxInputDevice dmxIn = ApplicationHost.GetInstance().Context.WEControls.DMXIn;
                CommandBase2 supportedCommand = dmxIn.ControlChanges[controlIndex].Command.Clone();
                CommandHolder control = new CommandHolder(dmxAddress, isEnabled, supportedCommand);

                // Only the ChangeDMXInControl run is under the lock; the lookup above is not.
                FenbeRa.SystemUtils.DisposableLock2 controlLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                try
                {
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new LSS.Commands.Controls.DMXIns.ChangeDMXInControl(controlIndex, control),
                        ActionKind.None, true, false);
                }
                finally { if (controlLock != null) controlLock.Dispose(); }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: change_dmxin_control command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class CommandPayload28
    {
        public Dictionary<string, object> SelectCbColorArgs;

        internal void ExecuteSelectCbColor()
        {
            try
            {
                // A missing color becomes "none", and lowercasing means "Red" and "RED" both match
                // red.
                string colorStr = SelectCbColorArgs != null && SelectCbColorArgs.ContainsKey("color") ? SelectCbColorArgs["color"].ToString() : "none";
                string colorString = colorStr.ToLowerInvariant();

                ColorBalancePreset.ColorBalanceKey colorKey;
                // Any name outside the seven listed colors, including "none", selects
                // ColorBalanceKey.None instead of failing.
                switch (colorString)
                {
                    case "white": colorKey = ColorBalancePreset.ColorBalanceKey.White; break;
                    case "red": colorKey = ColorBalancePreset.ColorBalanceKey.Red; break;
                    case "green": colorKey = ColorBalancePreset.ColorBalanceKey.Green; break;
                    case "blue": colorKey = ColorBalancePreset.ColorBalanceKey.Blue; break;
                    case "cyan": colorKey = ColorBalancePreset.ColorBalanceKey.Cyan; break;
                    case "magenta": colorKey = ColorBalancePreset.ColorBalanceKey.Magenta; break;
                    case "yellow": colorKey = ColorBalancePreset.ColorBalanceKey.Yellow; break;
                    default: colorKey = ColorBalancePreset.ColorBalanceKey.None; break;
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new SetColorFadeAction(colorKey),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: select_cb_color command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class RemoveStartupCommandHandler
    {
        public Dictionary<string, object> RemoveStartupCommandArgs;

        internal void ExecuteRemoveStartupCommand()
        {
            try
            {
                int index = 0;
                if (RemoveStartupCommandArgs != null && RemoveStartupCommandArgs.ContainsKey("index"))
                    index = System.Convert.ToInt32(RemoveStartupCommandArgs["index"].ToString());

                // RemoveStartupCommand takes a list of indices; this request always sends exactly
                // one.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new RemoveStartupCommand(new List<int> { index }),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: remove_startup_command command error: {ex.Message} !!!");
            }
        }
    }

    private sealed class LearnDmxInSpecialHandler
    {
        public Dictionary<string, object> LearnDmxInSpecialArgs;

        internal void ExecuteLearnDmxInSpecial()
        {
            try
            {
                // scc_index and dmx_address both default to 0. Unlike the DMX-in control change,
                // the address default here is 0, not 1.
                int sccIndex = 0;
                int dmxAddress = 0;
                if (LearnDmxInSpecialArgs != null)
                {
                    if (LearnDmxInSpecialArgs.ContainsKey("scc_index"))
                        sccIndex = System.Convert.ToInt32(LearnDmxInSpecialArgs["scc_index"].ToString());
                    if (LearnDmxInSpecialArgs.ContainsKey("dmx_address"))
                        dmxAddress = System.Convert.ToInt32(LearnDmxInSpecialArgs["dmx_address"].ToString());
                }

                ApplicationHost.GetInstance().ExecuteCommand(
                    new LSS.Commands.Controls.DMXIns.LearnDMXInSpecialCommand(sccIndex, dmxAddress),
                    ActionKind.None, true, false);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"!!! MCP: learn_dmxin_special_command command error: {ex.Message} !!!");
            }
        }
    }

    private sealed partial class EmptyArgsHolder
    {
        public Dictionary<string, object> Arguments;
    }
}
