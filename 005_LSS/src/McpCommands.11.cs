/*
 * Nested handler classes that turn a tool call's argument dictionary into one application command.
 * Each class holds an Arguments field that the caller sets before calling its single method. That
 * method reads the keys it knows, uses defaults for missing keys or a null dictionary, builds the
 * command, and runs it through ApplicationHost.GetInstance().ExecuteCommand. Many handlers hold
 * the LockManager write lock only around the work that touches the model. Any exception is caught
 * and written to the console with the tool name, so callers never see it. SelectScene works
 * differently: it finds the bank view in the window and calls its pointer handler directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using LSS.GUI.MainWindow;

public static partial class McpCommands
{
    private sealed partial class CanExecuteRelay
    {
        /// <summary>
        /// Queues the relay's command to run on the Avalonia UI thread and returns at once, without
        /// waiting for it to run.
        /// </summary>
        internal void PostCanExecuteChanged()
        {
            // The handler is created on the first call and kept, so later posts reuse the same
            // delegate that points at ExecuteCommand2.
            if (CanExecuteChangedHandler == null)
                CanExecuteChangedHandler = ExecuteCommand2;
            Dispatcher.UIThread.Post(CanExecuteChangedHandler);
        }

        internal void ExecuteCommand2()
        {
            // CanExecute is checked when the queued call runs on the UI thread, not when it was
            // posted. A command that became disabled in between is skipped without any error.
            if (Command.CanExecute(null))
                Command.Execute(null);
        }
    }

    /// <summary>
    /// Matches a BankUC against the view model's selected bank. ViewModel must be assigned before
    /// IsSelectedBank is called, because the method reads it without a null check.
    /// </summary>
    class BankSelectionCheck
    {
        public MainViewModel ViewModel = null;
        internal bool IsSelectedBank(BankUC bankUC)
        { 
            SceneBank bank = bankUC.Bank;
            // Uses the == operator on SceneBank, so the result is whatever equality that type
            // defines against SelectedBank.
            return bank == this.ViewModel.SelectedBank; 
        }
    }

    /// <summary>
    /// Carries the arguments for learn_dmxin_control. Arguments may stay null, in which case both
    /// values default to 0.
    /// </summary>
    class LearnDmxInControlHandler
    {
        public Dictionary<string, object> Arguments = null;
        internal void LearnDmxInControl()
        {
            try
            {
                int controlIndex = 0;
                int dmxAddress = 0;

                if (Arguments != null)
                {
                    // Each value goes through ToString and then Convert.ToInt32, so a boxed 5 and
                    // the string "5" both become 5. Input such as "2.5" or "abc" throws, the catch
                    // block logs it, and no command is run.
                    if (Arguments.ContainsKey("control_index")) controlIndex = System.Convert.ToInt32(Arguments["control_index"].ToString());
                    if (Arguments.ContainsKey("dmx_address")) dmxAddress = System.Convert.ToInt32(Arguments["dmx_address"].ToString());
                }

                // Unlike the handlers below, this command runs without taking the write lock.
                var command = new LSS.Commands.Controls.DMXIns.LearnDMXInControlChange(controlIndex, dmxAddress);
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: learn_dmxin_control command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Builds a conditional DMX-in entry from the arguments. The defaults are address 1, parameter
    /// 127, condition "greater" and enabled.
    /// </summary>
    class AddDmxInSpecialHandler
    {
        public Dictionary<string, object> Arguments = null;
        internal void AddDmxInSpecial()
        {
            try
            {
                int dmxAddress = 1;
                int parameter = 127;
                string condition = "greater";
                bool isEnabled = true;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("dmx_address")) dmxAddress = System.Convert.ToInt32(Arguments["dmx_address"].ToString());
                    if (Arguments.ContainsKey("parameter")) parameter = System.Convert.ToInt32(Arguments["parameter"].ToString());
                    if (Arguments.ContainsKey("condition")) condition = Arguments["condition"].ToString();
                    // is_enabled is parsed by the shared ParseBoolean helper, not by Convert, so
                    // it accepts whatever forms that helper accepts.
                    if (Arguments.ContainsKey("is_enabled")) isEnabled = McpCommands.ParseBoolean(Arguments["is_enabled"]);
                }

                // The match ignores case, so "LESS" gives Less and "Equal" gives Equal. Any other
                // text, including an empty string or "greater", gives Greater.
                var controlCondition = condition.ToLowerInvariant() == "less"
                    ? LSS.Data.Controls.ControlCondition.Less
                    : condition.ToLowerInvariant() == "equal"
                        ? LSS.Data.Controls.ControlCondition.Equal
                        : LSS.Data.Controls.ControlCondition.Greater;

                var control = ApplicationHost.GetInstance().Context.WEControls.DMXIn;
                // The new entry gets a clone of the DMX-in control's first supported command, not
                // the instance itself. If indexing that collection fails, the exception is caught
                // below and nothing is added.
                var command = control.SupportedCommands[0].Clone();

                // A ControlConditionItem bundles the address, enabled flag, condition, threshold
                // parameter and cloned command into one entry for the add command.
                var info = new ControlConditionItem(dmxAddress, isEnabled, controlCondition, parameter, command);

                // The using block keeps the write lock only while the command runs, and releases
                // it even if ExecuteCommand throws.
                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new LSS.Commands.Controls.DMXIns.AddDMXInSpecialCommand(info), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_dmxin_special_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_bank. A missing bank_index selects bank 0.
    /// </summary>
    class CommandPayload03
    {
        public Dictionary<string, object> Arguments = null;
        internal void SelectBank()
        {
            try
            {
                int bankIndex = 0;
                if (Arguments != null) { if (Arguments.ContainsKey("bank_index")) bankIndex = System.Convert.ToInt32(Arguments["bank_index"].ToString()); }
                LSS.Commands.Controls.SelectBank selectBankControl = new LSS.Commands.Controls.SelectBank(bankIndex);
                ApplicationHost.GetInstance().ExecuteCommand(selectBankControl, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_bank command error: " + ex.Message + " !!!");
                // This return is the last statement, so it only ends the method just as falling
                // through would.
                return;
            }
        }
    }

    /// <summary>
    /// Removes commands from a scene's start or end command list. The scene is given by bank_index
    /// and scene_index, both 0 by default.
    /// </summary>
    class RemoveSceneCommandHandler
    {
        public Dictionary<string, object> Arguments = null;
        internal void RemoveSceneCommand()
        {
            try
            {
                int bankIndex = 0;
                int sceneIndex = 0;
                string location = "start";

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("bank_index")) bankIndex = System.Convert.ToInt32(Arguments["bank_index"].ToString());
                    if (Arguments.ContainsKey("scene_index")) sceneIndex = System.Convert.ToInt32(Arguments["scene_index"].ToString());
                    if (Arguments.ContainsKey("location")) location = Arguments["location"].ToString();
                }

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    var viewModel = ApplicationHost.GetInstance().Context;

                    var refScene = new SceneKey(sceneIndex, bankIndex);
                    // Only "end", in any case, gives the End list. Every other value, including a
                    // misspelling, gives Start.
                    var refLoc = (location.ToLower() == "end") ? CommandListKind.End : CommandListKind.Start;
                    var scene = viewModel.WEBanks.kbc(refScene);
                    // If kbc finds no scene for the key, the method returns without running
                    // anything. Leaving the using block still releases the lock.
                    if (scene == null) return;

                    // RemoveSceneCommand2 gets a one-element list holding 0, while
                    // SelectSceneAction gets an empty list.
                    var list = new System.Collections.Generic.List<int>() { 0 };
                    // The select and remove steps go into one MultiCommand2 labelled "Remove scene
                    // commands". The scene and list are selected first, then the removal runs on
                    // that same key.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new SelectSceneAction(refScene, refLoc, new System.Collections.Generic.List<int>(), true), new RemoveSceneCommand2(refScene, refLoc, list), true, "Remove scene commands"), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_scene_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Changes an existing Art-Net conditional entry. scc_index picks which entry and defaults to
    /// 0; the other defaults match the add handlers.
    /// </summary>
    class ChangeArtnetSpecialHandler
    {
        public Dictionary<string, object> Arguments = null;
        internal void ChangeArtnetSpecial()
        {
            try
            {
                int index = 0;
                int dmxAddress = 1;
                int parameter = 127;
                string condition = "greater";
                bool isEnabled = true;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("scc_index")) index = System.Convert.ToInt32(Arguments["scc_index"].ToString());
                    if (Arguments.ContainsKey("dmx_address")) dmxAddress = System.Convert.ToInt32(Arguments["dmx_address"].ToString());
                    if (Arguments.ContainsKey("parameter")) parameter = System.Convert.ToInt32(Arguments["parameter"].ToString());
                    if (Arguments.ContainsKey("condition")) condition = Arguments["condition"].ToString();
                    if (Arguments.ContainsKey("is_enabled")) isEnabled = McpCommands.ParseBoolean(Arguments["is_enabled"]);
                }

                // Maps the condition text the same way as the add handlers: "less" or "equal" in
                // any case, otherwise Greater.
                var controlCondition = condition.ToLowerInvariant() == "less"
                    ? LSS.Data.Controls.ControlCondition.Less
                    : condition.ToLowerInvariant() == "equal"
                        ? LSS.Data.Controls.ControlCondition.Equal
                        : LSS.Data.Controls.ControlCondition.Greater;

                var control = ApplicationHost.GetInstance().Context.WEControls.Artnet;
                var command = control.SupportedCommands[0].Clone();

                // The Art-Net path builds a ControlConditionAction where the DMX-in path builds a
                // ControlConditionItem, from the same five values.
                var info = new ControlConditionAction(dmxAddress, isEnabled, controlCondition, parameter, command);

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new LSS.Commands.Controls.Artnets.ChangeArtnetSpecialCommand(index, info), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_artnet_special_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handler for select_anim_point. A missing point_index selects point 0.
    /// </summary>
    class CommandPayload032
    {
        public Dictionary<string, object> Arguments = null;
        internal void SelectAnimPoint()
        {
            try
            {
                int index = 0;
                if (Arguments != null) { if (Arguments.ContainsKey("point_index")) index = System.Convert.ToInt32(Arguments["point_index"].ToString()); }
                SelectAnimPointAction selectAnimPointControl = new SelectAnimPointAction(index);
                ApplicationHost.GetInstance().ExecuteCommand(selectAnimPointControl, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_anim_point command error: " + ex.Message + " !!!");
                return;
            }
        }
    }

    class ChangeDmxInAddressHandler
    {
        public Dictionary<string, object> Arguments = null;
        /// <summary>
        /// The dmx_address argument is read into the local controlIndex and passed as the only
        /// argument of ChangeDMXInDMXAddress. The default is 0.
        /// </summary>
        internal void ChangeDmxInAddress()
        {
            try
            {
                int controlIndex = 0;
                if (Arguments != null) { if (Arguments.ContainsKey("dmx_address")) controlIndex = System.Convert.ToInt32(Arguments["dmx_address"].ToString()); }
                LSS.Commands.Controls.DMXIns.ChangeDMXInDMXAddress dmxAddressControl = new LSS.Commands.Controls.DMXIns.ChangeDMXInDMXAddress(controlIndex);
                ApplicationHost.GetInstance().ExecuteCommand(dmxAddressControl, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_dmxin_dmx_address command error: " + ex.Message + " !!!");
                return;
            }
        }
    }

    class CommandPayload45
    {
        public Dictionary<string, object> Arguments = null;
        /// <summary>
        /// A missing name, or a null dictionary, passes an empty string to SetMultiSceneNameAction.
        /// </summary>
        internal void SetMultiSceneName()
        {
            try
            {
                var controlString = Arguments != null && Arguments.ContainsKey("name") ? Arguments["name"].ToString() : "";
                SetMultiSceneNameAction newSceneControl = new SetMultiSceneNameAction(controlString);
                ApplicationHost.GetInstance().ExecuteCommand(newSceneControl, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_multi_scene_name command error: " + ex.Message + " !!!");
                return;
            }
        }
    }

    /// <summary>
    /// Changes which banks a demo applies to. demo_index defaults to 0 and selection defaults to
    /// "current".
    /// </summary>
    class ChangeDemoBanksHandler
    {
        public Dictionary<string, object> Arguments = null;
        internal void ChangeDemoBanks()
        {
            try
            {
                int demoIndex = 0;
                string selection = "current";

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("demo_index")) demoIndex = System.Convert.ToInt32(Arguments["demo_index"].ToString());
                    if (Arguments.ContainsKey("selection")) selection = Arguments["selection"].ToString();
                }

                // The demo is looked up by position before the lock is taken. An index outside
                // Demos throws, the catch logs it, and no command runs.
                var demo = ApplicationHost.GetInstance().Context.WEControls.DemoControl.Demos[demoIndex];
                var info = new DemoBanksViewModel(demo);
                // "all" gives All and "selected" gives Selected, in any case. Anything else gives
                // Current.
                info.Selection = selection.ToLowerInvariant() == "all"
                    ? LSS.Data.Controls.DemoBanksSelection.All
                    : selection.ToLowerInvariant() == "selected"
                        ? LSS.Data.Controls.DemoBanksSelection.Selected
                        : LSS.Data.Controls.DemoBanksSelection.Current;

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new LSS.Commands.Controls.Demos.ChangeDemoBanks(demoIndex, info), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_demo_banks command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Sets the x range, y range and outside behaviour of one graph on a timeline event's effect.
    /// By default it targets the selected event, graph 0, x from 0 to 1 and y from -10 to 10.
    /// </summary>
    class GraphChangeBoundsHandler
    {
        public Dictionary<string, object> Arguments = null;
        internal void GraphChangeBounds()
        {
            try
            {
                // An event_address of -1 is a sentinel: any negative value makes the method use
                // the currently selected event instead of looking one up by address.
                int eventAddress = -1;
                int graphAddress = 0;
                double newStartX = 0.0;
                double newEndX = 1.0;
                double newMinY = -10.0;
                double newMaxY = 10.0;
                string startType = "original";
                string endType = "original";

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("event_address")) eventAddress = System.Convert.ToInt32(Arguments["event_address"].ToString());
                    if (Arguments.ContainsKey("graph_address")) graphAddress = System.Convert.ToInt32(Arguments["graph_address"].ToString());
                    if (Arguments.ContainsKey("new_start_x")) newStartX = System.Convert.ToDouble(Arguments["new_start_x"].ToString());
                    if (Arguments.ContainsKey("new_end_x")) newEndX = System.Convert.ToDouble(Arguments["new_end_x"].ToString());
                    if (Arguments.ContainsKey("new_min_y")) newMinY = System.Convert.ToDouble(Arguments["new_min_y"].ToString());
                    if (Arguments.ContainsKey("new_max_y")) newMaxY = System.Convert.ToDouble(Arguments["new_max_y"].ToString());
                    if (Arguments.ContainsKey("start_type")) startType = Arguments["start_type"].ToString();
                    if (Arguments.ContainsKey("end_type")) endType = Arguments["end_type"].ToString();
                }

                var viewModel = ApplicationHost.GetInstance().Context;
                var editor = McpCommands.GetSelectedShowTimeline(viewModel);
                // Without a selected show timeline there is nothing to change, so the method
                // returns silently. Every later null check also ends the call with no command and
                // no log.
                if (editor == null)
                    return;

                // izn reports whether the editor yields a selection. That selection is used to
                // resolve event_address on the next lines.
                if (!Timeline.izn(out var selection, editor))
                    return;

                EffectBase parentAE = null;

                if (eventAddress >= 0)
                {
                    var aimEvent = Timeline.izl(selection, eventAddress);
                    // The null-conditional operator turns an address that izl cannot resolve into
                    // a null effect, which the check below then handles.
                    parentAE = aimEvent?.Effect;
                }
                else
                {
                    parentAE = McpCommands.GetSelectedEventEffect(viewModel, editor);
                }

                if (parentAE == null)
                    return;

                // GetGraphAt looks up the graph by graph_address on the chosen effect. A null
                // result ends the call.
                var graph = parentAE.GetGraphAt(graphAddress);
                if (graph == null)
                    return;

                // Both ends use the same case-insensitive mapping. For example, "Repeat" gives
                // Repeat, "inverse_repeat" gives InverseRepeat, and any unknown text gives
                // Original.
                var startOutsideType = startType.ToLowerInvariant() == "constant" ? LSS.Data.Timelines.TimeGraphOutsideType.Constant
                                        : startType.ToLowerInvariant() == "repeat" ? LSS.Data.Timelines.TimeGraphOutsideType.Repeat
                                        : startType.ToLowerInvariant() == "inverse_repeat" ? LSS.Data.Timelines.TimeGraphOutsideType.InverseRepeat
                                        : LSS.Data.Timelines.TimeGraphOutsideType.Original;
                var endOutsideType = endType.ToLowerInvariant() == "constant" ? LSS.Data.Timelines.TimeGraphOutsideType.Constant
                                    : endType.ToLowerInvariant() == "repeat" ? LSS.Data.Timelines.TimeGraphOutsideType.Repeat
                                    : endType.ToLowerInvariant() == "inverse_repeat" ? LSS.Data.Timelines.TimeGraphOutsideType.InverseRepeat
                                    : LSS.Data.Timelines.TimeGraphOutsideType.Original;

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    // ChangeTimeGraphAction receives the graph together with all four bounds and
                    // both outside types, labelled "Set graph bounds".
                    ApplicationHost.GetInstance().ExecuteCommand(new ChangeTimeGraphAction(graph, newStartX, newEndX, newMinY, newMaxY, startOutsideType, endOutsideType, "Set graph bounds"), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: graph_change_bounds command error: " + ex.Message + " !!!");
            }
        }
    }

    class CommandPayload66
    {
        public Dictionary<string, object> Arguments = null;
        internal void SetStripName()
        {
            try
            {
                int index = 0;
                string name = "";
                if (Arguments != null)
                {
                    // strip_index is parsed into a temporary first and only then assigned, so a
                    // parse failure leaves index at 0 before the catch takes over.
                    if (Arguments.ContainsKey("strip_index")) { int temp = System.Convert.ToInt32(Arguments["strip_index"].ToString()); { index = temp; } }
                    if (Arguments.ContainsKey("name")) name = Arguments["name"].ToString();
                }
                SetStripNameAction stripNameControl = new SetStripNameAction(index, name);
                ApplicationHost.GetInstance().ExecuteCommand(stripNameControl, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_strip_name command error: " + ex.Message + " !!!");
            }
        }
    }

    class AddArtnetDeviceHandler
    {
        public Dictionary<string, object> Arguments = null;
        /// <summary>
        /// Adds one Art-Net device at the address given by ip.
        /// </summary>
        internal void AddArtnetDevice()
        {
            try
            {
                var controlString = Arguments != null && Arguments.ContainsKey("ip") ? Arguments["ip"].ToString() : "";

                // A missing ip becomes an empty string, which fails to parse like any malformed
                // address. In either case the method returns without logging and without taking
                // the lock.
                if (!IPAddress.TryParse(controlString, out var ip))
                    return;

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    var device = new ControllerConfig();
                    // The new ControllerConfig gets only its IP address here before it is wrapped
                    // in the action.
                    device.SetIpAddress(ip);

                    var lss4Com = new AddArtNetDeviceAction()
                    {
                        NewDevices = new System.Collections.Generic.List<ControllerConfig>()
                        {
                            device
                        }
                    };

                    // CaptureMapping reads the current Art-Net state from the context before
                    // ExecuteCommand runs. It therefore sees the setup without the new device.
                    lss4Com.CaptureMapping(ApplicationHost.GetInstance().Context.WEArtNet);

                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(lss4Com, true, $"Add new Art-Net device on IP {ip}"), ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_artnet_device command error: " + ex.Message + " !!!");
            }
        }
    }

    class LibraryExportHandler
    {
        public Dictionary<string, object> Arguments = null;
        internal void LibraryExport()
        {
            try
            {

                // Either a missing file_path or an explicit empty string falls back to the
                // context's LibsFile path.
                var fileName = Arguments != null && Arguments.ContainsKey("file_path") ? Arguments["file_path"].ToString() : "";

                if (fileName == "")
                    fileName = ApplicationHost.GetInstance().Context.Paths.LibsFile;

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new ExportLibraryFileAction(fileName), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: library_export command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Appends a new segment to a strip and gives it two points. All coordinates default to 0, so
    /// an empty call places both points at (0, 0).
    /// </summary>
    class AddStripSegmentHandler
    {
        public Dictionary<string, object> Arguments = null;
        internal void AddStripSegment()
        {
            try
            {
                int index = 0;
                float x1 = 0f;
                float y1 = 0f;
                float x2 = 0f;
                float y2 = 0f;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index")) index = System.Convert.ToInt32(Arguments["strip_index"].ToString());
                    // Coordinates go through Convert.ToSingle and are then used as
                    // System.Drawing.PointF values.
                    if (Arguments.ContainsKey("x1")) x1 = System.Convert.ToSingle(Arguments["x1"].ToString());
                    if (Arguments.ContainsKey("y1")) y1 = System.Convert.ToSingle(Arguments["y1"].ToString());
                    if (Arguments.ContainsKey("x2")) x2 = System.Convert.ToSingle(Arguments["x2"].ToString());
                    if (Arguments.ContainsKey("y2")) y2 = System.Convert.ToSingle(Arguments["y2"].ToString());
                }
                
                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    // jiw looks up the strip by index. If it returns null, the method returns
                    // inside the lock without running anything.
                    var strip = ApplicationHost.GetInstance().Context.Workspace.jiw(index);
                    if (strip == null)
                        return;

                    // The new reference uses the current segment count as its position, so a strip
                    // with 3 segments gets segment reference 3, just past the last one.
                    var pointRef = new BezierPointRef(index, strip.Segments.Count);
                    // One MultiCommand2 labelled "Add segment" runs these steps in order: it
                    // selects point -1 and BezierPointRef.Invalid(), inserts an empty
                    // LedBezierCurve at the reference, selects that segment, adds the two points
                    // to it, and finally selects point 0. Adding the points depends on the insert
                    // having run first.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                                new SelectStripPointsAction(-1),
                                new SelectStripSegmentAction(BezierPointRef.Invalid()),
                                new InsertStripSegmentCommand(pointRef, new LedBezierCurve()),
                                new SelectStripSegmentAction(pointRef),
                                new AddStripPointsCommand(pointRef,
                                new FenbeRa.Bezier.BezierPt(new System.Drawing.PointF(x1, y1)),
                                new FenbeRa.Bezier.BezierPt(new System.Drawing.PointF(x2, y2))),
                                new SelectStripPointsAction(0),
                                true,
                                "Add segment"), ActionKind.None, true, false);
                    }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_strip_segment command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Adds a conditional Art-Net entry. It reads the same arguments and uses the same defaults as
    /// the DMX-in add handler, but takes its command from the Art-Net control.
    /// </summary>
    class AddArtnetSpecialHandler
    {
        public Dictionary<string, object> Arguments = null;
        internal void AddArtnetSpecial()
        {
            try
            {
                int dmxAddress = 1;
                int parameter = 127;
                string condition = "greater";
                bool isEnabled = true;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("dmx_address")) dmxAddress = System.Convert.ToInt32(Arguments["dmx_address"].ToString());
                    if (Arguments.ContainsKey("parameter")) parameter = System.Convert.ToInt32(Arguments["parameter"].ToString());
                    if (Arguments.ContainsKey("condition")) condition = Arguments["condition"].ToString();
                    if (Arguments.ContainsKey("is_enabled")) isEnabled = McpCommands.ParseBoolean(Arguments["is_enabled"]);
                }

                var controlCondition = condition.ToLowerInvariant() == "less"
                    ? LSS.Data.Controls.ControlCondition.Less
                    : condition.ToLowerInvariant() == "equal"
                        ? LSS.Data.Controls.ControlCondition.Equal
                        : LSS.Data.Controls.ControlCondition.Greater;

                var control = ApplicationHost.GetInstance().Context.WEControls.Artnet;
                var command = control.SupportedCommands[0].Clone();

                var info = new ControlConditionAction(dmxAddress, isEnabled, controlCondition, parameter, command);

                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new LSS.Commands.Controls.Artnets.AddArtnetSpecialCommand(info), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_artnet_special_command command error: " + ex.Message + " !!!");
            }
        }
    }

    class CommandPayload042
    {
        public Dictionary<string, object> Arguments = null;
        /// <summary>
        /// Selects a scene by playing a left mouse press on its list item, so the bank view's own
        /// selection logic runs instead of a dedicated command.
        /// </summary>
        internal void SelectScene()
        {
            try
            {
                var context = ApplicationHost.GetInstance().Context;
                int sceneIdx = 0;
                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("scene_index")) { int temp = System.Convert.ToInt32(Arguments["scene_index"].ToString()); { sceneIdx = temp; } }
                }

                // Find the opened BankUC tied to the SelectedBank
                var tc = context.MainOpenedWindow.GetVisualDescendants().OfType<TabControl>().FirstOrDefault(t => t.Name == "banksTabs");
                // The search only covers the visual tree, so it only finds a bank view that has
                // been created for the selected bank. If none is found, nothing happens.
                var bankUC = tc?.GetVisualDescendants().OfType<BankUC>().FirstOrDefault(b => b.Bank == context.SelectedBank);
                if (bankUC == null) return;

                var scenesListbox = bankUC.FindControl<ListBox>("scenesListbox");
                if (scenesListbox == null) return;

                // ContainerFromIndex returns null for an index that has no realized item
                // container, for example an index past the end. The method then returns silently.
                var container = scenesListbox.ContainerFromIndex(sceneIdx) as Control;
                if (container == null) return;

                // The synthetic event describes a primary mouse pointer pressing the left button
                // at (0, 0) on the container, with no modifier keys and a click count of 1.
                var point = new Avalonia.Input.Pointer(0, PointerType.Mouse, true);
                var args = new Avalonia.Input.PointerPressedEventArgs(
                    container,
                    point,
                    container,
                    new Point(0, 0),
                    0,
                    new Avalonia.Input.PointerPointProperties(
                        Avalonia.Input.RawInputModifiers.LeftMouseButton,
                        Avalonia.Input.PointerUpdateKind.LeftButtonPressed),
                    Avalonia.Input.KeyModifiers.None,
                    1);

                // The handler is called directly, with the container as sender, instead of raising
                // a routed event, so only scene_PointerPressed sees this press.
                bankUC.scene_PointerPressed(container, args);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_scene error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed partial class CommandPayload42
    {
        public System.Collections.Generic.Dictionary<string, object> Arguments = null;
    }
}
