/*
 * Carries out named remote-control actions that arrive as string-keyed argument dictionaries. Most
 * handlers read optional entries and fall back to a default when the dictionary or the key is
 * missing. They build an application command and run it through ApplicationHost.ExecuteCommand
 * with ActionKind.None. Two handlers hold the LockManager write lock around that work. Exceptions
 * are caught and written to the console together with the action name, so a bad argument does not
 * reach the caller; the preview-frame handler is the one exception and has no catch. Small payload
 * classes keep an Arguments dictionary and forward Execute to the matching handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static partial class McpCommands
{
    /// <summary>
    /// Both indexes default to 0. Only one "scc_index" entry is read, so the list passed to
    /// RemoveArtnetSpecialCommand holds at most one index, and it is empty when the key is absent.
    /// </summary>
    private static void remove_artnet_special_command_function(Dictionary<string, Object>? command_parameters_dict)
    {
        try
        {
            int artnet_index = 0;
            List<int> scc_indexes = new List<int>();

            if (command_parameters_dict != null)
            {
                if (command_parameters_dict.ContainsKey("artnet_index"))
                {
                    // Going through ToString lets a boxed number and a numeric string both work: 3
                    // and "3" each give 3. A non-numeric string throws FormatException, and a null
                    // value throws NullReferenceException; the catch below logs both.
                    artnet_index = Convert.ToInt32(command_parameters_dict["artnet_index"].ToString());
                }

                if (command_parameters_dict.ContainsKey("scc_index"))
                {
                    scc_indexes.Add(Convert.ToInt32(command_parameters_dict["scc_index"].ToString()));
                }
            }

            // Both building and executing the command happen inside the write lock. Disposing it
            // at the end of the using block releases the lock even when ExecuteCommand throws.
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                var artnet_special_command1 = new LSS.Commands.Controls.Artnets.RemoveArtnetSpecialCommand(artnet_index, scc_indexes);
                ApplicationHost.GetInstance().ExecuteCommand(artnet_special_command1, ActionKind.None, true, false);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("!!! MCP: remove_artnet_special_command command error: " + ex.Message + " !!!");
        }
    }

    private static void change_lssremote_enabled_function(Dictionary<string, Object>? command_parameters_dict)
    {
        try
        {
            // When "enabled" is missing, the handler sends false and so turns the feature off
            // rather than leaving it as it is.
            bool enabled = false;

            if (command_parameters_dict != null)
            {
                if (command_parameters_dict.ContainsKey("enabled"))
                {
                    enabled = ParseBoolean(command_parameters_dict["enabled"]);
                }
            }

            var lssremote_enabled_command = new LSS.Commands.Controls.LSSRemote.ChangeLSSRemote(enabled);
            ApplicationHost.GetInstance().ExecuteCommand(lssremote_enabled_command, ActionKind.None, true, false);
        }
        catch (Exception ex)
        {
            Console.WriteLine("!!! MCP: change_lssremote_enabled command error: " + ex.Message + " !!!");
        }
    }

    private static void add_demo_function(Dictionary<string, Object>? command_parameters_dict)
    {
        try
        {
            // A missing "name" gives an empty name, and AddDemo still runs with it.
            string name = (command_parameters_dict != null && command_parameters_dict.ContainsKey("name"))
                ? command_parameters_dict["name"].ToString() : "";

            var add_demo_command = new LSS.Commands.Controls.Demos.AddDemo(name);
            ApplicationHost.GetInstance().ExecuteCommand(add_demo_command, ActionKind.None, true, false);
        }
        catch (Exception ex)
        {
            Console.WriteLine("!!! MCP: add_demo command error: " + ex.Message + " !!!");
        }
    }        

    private static void set_max_brightness_function(Dictionary<string, Object>? command_parameters_dict)
    {
        try
        {
            int strip_index = 0;
            float value = 0.0f;

            if (command_parameters_dict != null)
            {
                if (command_parameters_dict.ContainsKey("strip_index"))
                {
                    strip_index = Convert.ToInt32(command_parameters_dict["strip_index"].ToString());
                }
                if (command_parameters_dict.ContainsKey("value"))
                {
                    value = Convert.ToSingle(command_parameters_dict["value"].ToString());
                }
            }

            // The edit takes a list of strips, so the single index is wrapped. For example,
            // {strip_index: 2, value: "0.5"} produces SetMaxBrightnessEdit([2], 0.5f).
            List<int> strips_indexes = new List<int>() { strip_index };
            var ChangeBrightnessCommand = new SetMaxBrightnessEdit(strips_indexes, value);
            ApplicationHost.GetInstance().ExecuteCommand(ChangeBrightnessCommand, ActionKind.None, true, false);

        }
        catch (Exception ex)
        {
            Console.WriteLine("!!! MCP: set_max_brightness command error: " + ex.Message + " !!!");
        }
    }
    
    private static void answer_dialog_function(Dictionary<string, Object>? command_parameters_dict)
    {
        try
        {
            // The answer is lower-cased, and anything other than "no" or "cancel" counts as Yes.
            // "NO" gives No, while "maybe" or a missing key gives Yes.
            string answer = "yes";

            if (command_parameters_dict != null)
            {
                if (command_parameters_dict.ContainsKey("answer"))
                {
                    answer = command_parameters_dict["answer"].ToString().ToLower();
                }
            }

            MsBox.Avalonia.Enums.ButtonResult btn_result = MsBox.Avalonia.Enums.ButtonResult.Yes;

            if (answer == "no")
            {
                btn_result = MsBox.Avalonia.Enums.ButtonResult.No;
            }
            else if (answer == "cancel")
            {
                btn_result = MsBox.Avalonia.Enums.ButtonResult.Cancel;
            }

            var desktop = ApplicationHost.GetInstance().Context.Desktop;

            // Without a desktop lifetime there are no windows to search, so the action quietly
            // does nothing.
            if (desktop == null)
            {
                return;
            }

            // The window list is copied first, so closing a dialog inside the loop does not change
            // the collection being iterated.
            Avalonia.Controls.Window[] windows = desktop.Windows.ToArray();

            // The main window is skipped. The first window whose content is a message box gets the
            // result set and is then closed, and the break means only one dialog is answered per
            // call.
            foreach (var wnd in windows)
            {
                if (wnd is not LSS.GUI.MainWindow.MainWindow)
                {
                    if (wnd.Content is MsBox.Avalonia.Base.IFullApi<MsBox.Avalonia.Enums.ButtonResult> fullMBox)
                    {
                        fullMBox.SetButtonResult(btn_result);
                        fullMBox.Close();

                        Console.WriteLine($"!!! MCP: answer_dialog - answered {answer} on {wnd.GetType().Name} !!!");
                        break;
                    }
                }
            }

        }
        catch (Exception ex)
        {
            Console.WriteLine("!!! MCP: answer_dialog error: " + ex.Message + " !!!");
        }
    }
    


    /// <summary>
    /// Looks up the strip type by title, ignoring case, and returns without any change if no title
    /// matches. It then changes that type on the chosen outputs in one grouped command.
    /// </summary>
    private static void change_me_output_strip_type_function(Dictionary<string, Object>? command_parameters_dict)
    {
        try
        {
            string strip_type = (command_parameters_dict != null && command_parameters_dict.ContainsKey("strip_type"))
                    ? command_parameters_dict["strip_type"].ToString() : "";

            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                var context = ApplicationHost.GetInstance().Context;

                // The null check after the loop, not this initial value, is what detects that no
                // title matched.
                FenbeRa.LEDNET3.StripType strip_type_object = null!;

                var strip_types = context.StripTypes;

                foreach (var st_type in strip_types)
                {
                    if (st_type.Title.ToLowerInvariant() == strip_type.ToLowerInvariant())
                    {
                        strip_type_object = st_type;
                        break;
                    }
                }

                if (strip_type_object == null)
                    return;

                var me_outputs = new List<LedOutput>();

                var sel_me_output = context.SelectedMEOutput;

                // If an output is selected, all selected outputs are targeted. Otherwise a
                // selected strip is used, but only when its parent output has exactly one strip.
                // In any other case the list stays empty and the method returns before executing.
                if (sel_me_output != null)
                {
                    foreach (var me_output in context.SelectedMEOutputs)
                    {
                        me_outputs.Add(me_output);
                    }
                }
                else
                {
                    var sel_strip = context.SelMEOutputStrip;

                    if (sel_strip != null)
                    {
                        if (sel_strip.ParentOutput.Strips.Count == 1)
                        {
                            sel_me_output = sel_strip.ParentOutput;
                            me_outputs.Add(sel_me_output);
                        }
                    }
                }

                var ethernet = context.SelectedMapping.Ethernet;

                MultiCommand2 new_comm;

                new_comm = new MultiCommand2();

                foreach (var me_output1 in me_outputs)
                {
                    // Each action refers to its output by position in the selected mapping's
                    // Ethernet output list.
                    int me_out_index = ethernet.Outputs.IndexOf(me_output1);
                    new_comm.AddCommand(new ChangeStripTypeAction(me_out_index, strip_type_object.Type));
                }

                if (new_comm.Commands.Count == 0)
                    return;

                // The collected actions are wrapped in another MultiCommand2 with the description
                // "Change strip type", so they run as one command.
                ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new_comm, true, "Change strip type"), ActionKind.None, true, false);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("!!! MCP: change_me_output_strip_type command error: " + ex.Message + " !!!");
        }
    }


    private static void change_dmxin_used_ethernet_function(Dictionary<string, Object>? command_parameters_dict)
    {
        try
        {
            int used_ethernet = 0;

            if (command_parameters_dict != null)
            {
                if (command_parameters_dict.ContainsKey("used_ethernet"))
                {
                    used_ethernet = Convert.ToInt32(command_parameters_dict["used_ethernet"].ToString());
                }
            }

            var change_comm = new LSS.Commands.Controls.DMXIns.ChangeDMXInUsedEthernet(used_ethernet);

            ApplicationHost.GetInstance().ExecuteCommand(change_comm, ActionKind.None, true, false);

        }
        catch (Exception ex)
        {
            Console.WriteLine("!!! MCP: change_dmxin_used_ethernet command error: " + ex.Message + " !!!");
        }
    }

    private static Dictionary<string, object>? render_scene_preview_frames_function(Dictionary<string, object>? command_parameters_dict)
    {
        // There is no try/catch here. Exceptions from RenderScenePreviewFrames reach the caller,
        // and a null result is returned unchanged.
        Dictionary<string, object>? rdict = RenderScenePreviewFrames(command_parameters_dict);

        return rdict;
    }

    private static void select_sd_card_file_function(Dictionary<string, Object>? command_parameters_dict)
    {
        try
        {
            // A missing "file_index" selects file 0.
            int file_index = 0;

            if (command_parameters_dict != null)
            {
                if (command_parameters_dict.ContainsKey("file_index"))
                {
                    file_index = Convert.ToInt32(command_parameters_dict["file_index"].ToString());
                }
            }

            var select_file_comm = new SelectSdCardFileAction(file_index);

            ApplicationHost.GetInstance().ExecuteCommand(select_file_comm, ActionKind.None, true, false);
        }
        catch (Exception ex)
        {
            Console.WriteLine("!!! MCP: select_sd_card_file command error: " + ex.Message + " !!!");
        }
    }

    private static void set_execution_mode_function(Dictionary<string, Object>? command_parameters_dict)
    {
        try
        {
            string mode = "commands";

            // Convert.ToString turns a null value into an empty string, so a null value falls back
            // to Commands, just like any word other than "mouse".
            if (command_parameters_dict != null && command_parameters_dict.ContainsKey("mode"))
            {
                mode = Convert.ToString(command_parameters_dict["mode"])!.ToLowerInvariant();
            }

            MessageBus.GetInstance().SetActiveTarget(mode == "mouse" ? ActiveTarget.Mouse : ActiveTarget.Commands);

            // The log reads the target back from the bus instead of echoing the parsed mode.
            Console.WriteLine($"!!! MCP: execution mode set to {MessageBus.GetInstance().GetActiveTarget()} !!!");
        }
        catch (Exception ex)
        {
            Console.WriteLine("!!! MCP: set_execution_mode error: " + ex.Message + " !!!");
        }
    }

    // The payloads the dispatcher posts for these actions (DispatchCommand01, DispatchCommand052,
    // DispatchCommand68, DispatchCommand382, PostChangeLssRemoteEnabled, PostAddDemo,
    // PostChangeDmxInUsedEthernet, PostEmptyArgsHolder, the answer_dialog and get_preview_frames
    // dispatchers) run the handler functions above, which are written under the action names.
    private sealed class CommandPayload012
    {
        /// <summary>
        /// Execute passes the field as it is at call time. A null dictionary is fine, because the
        /// handler then uses its defaults.
        /// </summary>
        public Dictionary<string, object> Arguments;
        internal void Execute() => set_execution_mode_function(Arguments);
    }

    private sealed class CommandPayload052
    {
        public Dictionary<string, object> Arguments;
        internal void Execute() => select_sd_card_file_function(Arguments);
    }

    private sealed class CommandPayload68
    {
        public Dictionary<string, object> Arguments;
        internal void Execute() => set_max_brightness_function(Arguments);
    }

    private sealed class ChangeMeOutputStripTypeHandler
    {
        public Dictionary<string, object> Arguments;
        internal void Execute() => change_me_output_strip_type_function(Arguments);
    }

    private sealed class ChangeLssRemoteEnabledHandler
    {
        public Dictionary<string, object> Arguments;
        internal void Execute() => change_lssremote_enabled_function(Arguments);
    }

    private sealed class AddDemoHandler
    {
        public Dictionary<string, object> Arguments;
        internal void Execute() => add_demo_function(Arguments);
    }

    private sealed class ChangeDmxInUsedEthernetHandler
    {
        public Dictionary<string, object> Arguments;
        internal void Execute() => change_dmxin_used_ethernet_function(Arguments);
    }

    private sealed class AnswerDialogHandler
    {
        public Dictionary<string, object> Arguments;
        internal void Execute() => answer_dialog_function(Arguments);
    }

    private sealed partial class EmptyArgsHolder
    {
        /// <summary>
        /// Forwards to the Art-Net special-command removal handler.
        /// </summary>
        internal void Execute() => remove_artnet_special_command_function(Arguments);
    }

    private sealed class ArgumentsCopier3
    {
        public Dictionary<string, object> Arguments;
        /// <summary>
        /// The null-forgiving operator means a null result from the preview handler comes back as
        /// null despite the non-nullable return type.
        /// </summary>
        internal Dictionary<string, object> CopyArguments() => render_scene_preview_frames_function(Arguments)!;
    }

    // The pointer-move payload calls the pointer handler of McpCommands.2.cs, and the window-position
    // query its GetWindowPosition, by these names.
    static void invoke_pointer_event(string type, Dictionary<string, object> parameters) => HandlePointerAction(type, parameters);
    static Dictionary<string, object> QueryPositions(Dictionary<string, object> parameters) => GetWindowPosition(parameters);
}
