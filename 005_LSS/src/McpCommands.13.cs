/*
 * Filter methods pass each typed control to MatchControl with the filter's include and exclude
 * patterns. Each command class reads optional entries from its Arguments dictionary, keeps a
 * default for any missing entry or when Arguments is null, builds a command object and runs it
 * through ApplicationHost's ExecuteCommand. Any exception inside Execute, such as a failed number
 * conversion, is caught and written to the console, so a bad argument ends the call without
 * throwing to the caller.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using LSS.Commands.Controls;
using LSS.Commands.Controls.Artnets;
using LSS.Commands.Controls.Demos;
using LSS.Data.Controls;
using FenbeRa.SystemUtils;

public static partial class McpCommands {

    private sealed partial class ControlFilter {

        /// <summary>
        /// The typed overloads differ only in parameter type; all of them apply the same include
        /// and exclude pair.
        /// </summary>
        internal bool MatchesNumericUpDown(NumericUpDown control) {
            return MatchControl(control, IncludePattern, ExcludePattern);
        }

        internal bool MatchesTextBox(TextBox control) {
            return MatchControl(control, IncludePattern, ExcludePattern);
        }

        internal bool MatchesComboBox(ComboBox control) {
            return MatchControl(control, IncludePattern, ExcludePattern);
        }

        internal bool MatchesTabControl(TabControl control) {
            return MatchControl(control, IncludePattern, ExcludePattern);
        }

        internal bool MatchesTabItem(TabItem control) {
            return MatchControl(control, IncludePattern, ExcludePattern);
        }
    }

    private sealed class ArtnetControlCommand {
        public Dictionary<string, object> Arguments;

        internal void Execute() {
            try {
                int control_index = 0;
                int dmx_address = 0;
                bool is_enabled = true;
                
                if (Arguments != null) {
                    // Values go through ToString before Convert.ToInt32, so both a number and a
                    // numeric string like "12" work, while "abc" throws a FormatException that the
                    // catch below logs.
                    if (Arguments.ContainsKey("control_index")) control_index = Convert.ToInt32(Arguments["control_index"].ToString());
                    if (Arguments.ContainsKey("dmx_address")) dmx_address = Convert.ToInt32(Arguments["dmx_address"].ToString());
                    if (Arguments.ContainsKey("is_enabled")) is_enabled = McpCommands.ParseBoolean(Arguments["is_enabled"]);
                }
                
                var artnetControl = ApplicationHost.GetInstance().Context.WEControls.Artnet;
                // The new control is a clone of the first supported command, so an empty
                // SupportedCommands collection throws here and is logged.
                var newControl = artnetControl.SupportedCommands[0].Clone();
                var newCtx = new CopyableItem(dmx_address, is_enabled, newControl);

                // The write lock covers only ExecuteCommand; the clone and wrapper are built
                // before it is taken, and the using block releases it even if the command throws.
                using (LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new ChangeArtnetControl(control_index, newCtx), ActionKind.None, true, false);
                }
            } catch (Exception exx) {
                Console.WriteLine($"!!! MCP: change_artnet_control command error: {exx.Message} !!!");
            }
        }
    }

    private sealed class ActivateDemoCommand {
        public Dictionary<string, object> Arguments;

        internal void Execute() {
            try {
                int demo_index = 0;
                // With no "activate" entry the request deactivates, and with no arguments at all
                // it targets demo 0.
                bool activate = false;
                if (Arguments != null) {
                    if (Arguments.ContainsKey("demo_index")) demo_index = Convert.ToInt32(Arguments["demo_index"].ToString());
                    if (Arguments.ContainsKey("activate")) activate = McpCommands.ParseBoolean(Arguments["activate"]);
                }

                ApplicationHost.GetInstance().ExecuteCommand(new ActivateDemo(demo_index, activate), ActionKind.None, true, false);
            } catch (Exception exx) {
                Console.WriteLine($"!!! MCP: activate_demo command error: {exx.Message} !!!");
            }
        }
    }

    private sealed class ChangeDemoSelectionModeCommand {
        public Dictionary<string, object> Arguments;

        internal void Execute() {
            try {
                int demo_index = 0;
                string mode = "random";
                if (Arguments != null) {
                    if (Arguments.ContainsKey("demo_index")) demo_index = Convert.ToInt32(Arguments["demo_index"].ToString());
                    if (Arguments.ContainsKey("mode")) mode = Arguments["mode"].ToString();
                }

                // The comparison ignores case, so "Sequential" selects Sequential, while any other
                // text, such as "shuffle", falls back to Random.
                DemoSelectionMode selMode = (mode.ToLowerInvariant() == "sequential") ? DemoSelectionMode.Sequential : DemoSelectionMode.Random;
                
                ApplicationHost.GetInstance().ExecuteCommand(new ChangeDemoSelectionMode(demo_index, selMode), ActionKind.None, true, false);
            } catch (Exception exx) {
                Console.WriteLine($"!!! MCP: change_demo_selection_mode command error: {exx.Message} !!!");
            }
        }
    }
}
