/*
 * Turns MCP event argument dictionaries into application commands. Each nested handler holds an
 * Arguments dictionary of string keys to boxed values. It reads the keys it knows through ToString
 * and Convert, uses a default for any absent key, builds one action or a MultiCommand2 that groups
 * several, and passes it to ApplicationHost.GetInstance().ExecuteCommand. Handlers that work on
 * the timeline first resolve the selected show timeline and its selection, and return quietly when
 * either is missing. Some handlers run the command inside LockManager's write lock; every handler
 * with a try block catches any exception and prints it to the console with the event name instead
 * of propagating it. ArgumentsProvider and ArgumentsCopier return dictionaries instead of running
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Net;
using FenbeRa.SystemUtils;
using LSS.Commands.Controls.Artnets;
using LSS.Commands.Controls.MTCs;
using LSS.Commands.Controls.Demos;
using LSS.Commands.Controls.Keyboards;
using LSS.Data.Controls;

public static partial class McpCommands
{
    /// <summary>
    /// Handle learn Artnet control change
    /// MCP Event: learn_artnet_control
    /// </summary>
    private sealed partial class EmptyArgumentsHolder
    {
        /// <summary>
        /// Reads control_index and dmx_address, each defaulting to 0 when Arguments is null or the
        /// key is absent, then executes a LearnArtnetControlChange built from the two values.
        /// </summary>
        internal void Execute()
        {
            try
            {
                int control_index = 0, dmx_address = 0;

                if (Arguments != null)
                {
                    // Values arrive boxed, so each is turned into a string before Convert.ToInt32.
                    // A boxed 7 or the string "7" becomes 7. The text "7.5" or "abc" throws
                    // FormatException, and a key mapped to null throws on ToString. Either way
                    // control lands in the catch below and no command runs.
                    if (Arguments.ContainsKey("control_index")) control_index = Convert.ToInt32(Arguments["control_index"].ToString());
                    if (Arguments.ContainsKey("dmx_address")) dmx_address = Convert.ToInt32(Arguments["dmx_address"].ToString());
                }

                // Create the command
                var command = new LearnArtnetControlChange(control_index, dmx_address);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                // Failures are only written to the console. The caller gets no error back, so from
                // outside a malformed request cannot be told apart from a successful one.
                Console.WriteLine("!!! MCP: learn_artnet_control command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ArgumentsProvider
    {
        /// <summary>
        /// Delegate that produces the dictionary. It must be assigned before GetArguments is
        /// called, because invoking an unset delegate throws NullReferenceException.
        /// </summary>
        public Func<Dictionary<string, object>> ArgumentsSource;

        /// <summary>
        /// Invokes the delegate on every call and caches nothing, so two calls can return different
        /// dictionaries if the source changes between them.
        /// </summary>
        internal Dictionary<string, object> GetArguments()
        {
            return ArgumentsSource.Invoke();
        }
    }

    /// <summary>
    /// Handle invert X video element
    /// MCP Event: invert_x_video_element
    /// </summary>
    private sealed class CommandPayload162
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // element_index defaults to 0 when absent, so a request without it acts on the
                // first element instead of being rejected.
                int element_index = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("element_index")) element_index = Convert.ToInt32(Arguments["element_index"].ToString());
                }

                // Create the command
                var command = new InvertXAction(element_index);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: invert_x_video_element command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle timeline insert track
    /// MCP Event: timeline_insert_track
    /// </summary>
    private sealed class CommandPayload33
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // line is the timeline row passed to InsertTimelineLineAction; when the key is
                // absent it is 0.
                int line = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("line")) line = Convert.ToInt32(Arguments["line"].ToString());
                }

                // Arguments are parsed before the context is read, so a bad line value fails and
                // is logged before any timeline lookup happens.
                var context = ApplicationHost.GetInstance().Context;
                var timeline = GetSelectedShowTimeline(context);
                // With no selected show timeline, the request is dropped without any log message.
                if (timeline == null) return;

                // TryGetSelection supplies the selection the action works on. When it returns
                // false, the handler also returns silently, so only thrown exceptions ever reach
                // the console.
                if (!Timeline.TryGetSelection(out var selection, timeline)) return;

                // Create and execute the command
                ApplicationHost.GetInstance().ExecuteCommand(new InsertTimelineLineAction(selection, line), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_insert_track command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle move video element
    /// MCP Event: move_video_element
    /// </summary>
    private sealed class CommandPayload332
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // Both indexes default to 0, so a request that sends only orig_index moves that
                // element to position 0.
                int orig_index = 0, new_index = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("orig_index")) orig_index = Convert.ToInt32(Arguments["orig_index"].ToString());
                    if (Arguments.ContainsKey("new_index")) new_index = Convert.ToInt32(Arguments["new_index"].ToString());
                }

                // Create the command
                var command = new MoveElementAction(orig_index, new_index);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: move_video_element command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle pointer down
    /// MCP Event: pointer_down
    /// </summary>
    private sealed class PointerDownCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            // Shares HandlePointerEvent with PointerUpCommand, and only the event name differs. No
            // try/catch surrounds this call, so any exception from HandlePointerEvent propagates
            // to whoever invoked Execute.
            HandlePointerEvent("pointer_down", Arguments);
        }
    }

    /// <summary>
    /// Handle move strip points
    /// MCP Event: move_strip_points
    /// </summary>
    private sealed class CommandPayload11
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // The three indexes together address one point: strip, then object within it, then
                // point within that object.
                int strip_index = 0, object_index = 0, point_index = 0;
                float dx = 0.0f, dy = 0.0f;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index")) strip_index = Convert.ToInt32(Arguments["strip_index"].ToString());
                    if (Arguments.ContainsKey("object_index")) object_index = Convert.ToInt32(Arguments["object_index"].ToString());
                    if (Arguments.ContainsKey("point_index")) point_index = Convert.ToInt32(Arguments["point_index"].ToString());
                    // dx and dy are parsed with Convert.ToSingle from their string form, which
                    // follows the current culture's decimal separator, so whether "0.5" parses
                    // depends on that culture.
                    if (Arguments.ContainsKey("dx")) dx = Convert.ToSingle(Arguments["dx"].ToString());
                    if (Arguments.ContainsKey("dy")) dy = Convert.ToSingle(Arguments["dy"].ToString());
                }

                // Create the command
                var key = new SortKey(strip_index, object_index, point_index, false, false);
                // The SortKey addresses the point with both of its flags false. The PointF carries
                // the offset, so dx 1.5 and dy -2 give PointF(1.5, -2).
                var command = new MoveStripPointsAction(key, new System.Drawing.PointF(dx, dy));

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: move_strip_points command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle set live speed
    /// MCP Event: set_live_speed
    /// </summary>
    private sealed class CommandPayload39
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int value = 0;

                if (Arguments != null)
                {
                    // value is parsed as an integer, so a speed sent as "1.5" throws
                    // FormatException and is logged instead of being rounded.
                    if (Arguments.ContainsKey("value")) value = Convert.ToInt32(Arguments["value"].ToString());
                }

                // Create the command
                var command = new SetSpeedAction(value);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_live_speed command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle select MTC
    /// MCP Event: select_mtc
    /// </summary>
    private sealed class SelectMtcCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int show_index = 0;

                if (Arguments != null)
                {
                    // show_index defaults to 0, so SelectMTC receives index 0 when the key is
                    // absent.
                    if (Arguments.ContainsKey("show_index")) show_index = Convert.ToInt32(Arguments["show_index"].ToString());
                }

                // Create the command
                var command = new SelectMTC(show_index);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_mtc command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle change demo shows
    /// MCP Event: change_demo_shows
    /// </summary>
    private sealed class ChangeDemoShowsCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int demo_index = 0;
                // The default "none" maps to DemoShowsSelection.None in the switch below, so
                // omitting selection clears it instead of leaving it unchanged.
                string selection = "none";

                if (Arguments != null)
                {
                    // demo_index picks the entry in Demos and is also passed to ChangeDemoShows.
                    // The same index therefore both reads the demo and tells the command which one
                    // to change.
                    if (Arguments.ContainsKey("demo_index")) demo_index = Convert.ToInt32(Arguments["demo_index"].ToString());
                    if (Arguments.ContainsKey("selection")) selection = Arguments["selection"].ToString();
                }

                // Create the command
                var demo = ApplicationHost.GetInstance().Context.WEControls.DemoControl.Demos[demo_index];
                // The demo looked up by demo_index is wrapped in a ShowSelectionViewModel. Any
                // exception from that lookup or from this constructor reaches the catch, and
                // nothing is executed.
                var demoShows = new ShowSelectionViewModel(demo);

                // Set the selection
                var demoShowsSelection = selection.ToLowerInvariant() switch
                {
                    "all" => DemoShowsSelection.All,
                    "selected" => DemoShowsSelection.Selected,
                    _ => DemoShowsSelection.None
                };

                // Matching is case-insensitive through ToLowerInvariant. "ALL" gives All and
                // "Selected" gives Selected. Any other text, including a misspelling, silently
                // falls to None.
                demoShows.Selection = demoShowsSelection;

                // Only the execution runs under the write lock; the demo lookup and view-model
                // setup above run without it. The using disposes the lock even if ExecuteCommand
                // throws.
                using (var lockObject = LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new ChangeDemoShows(demo_index, demoShows), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_demo_shows command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle graph paste
    /// MCP Event: graph_paste
    /// </summary>
    private sealed class GraphPasteCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // track_index starts at -1, which stands for "no explicit event". It is filled
                // from the event_address key, not from a key named track_index, and if it stays
                // negative the lookup below uses the selected event.
                int track_index = -1, graph_address = 0, source_graph_address = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("event_address")) track_index = Convert.ToInt32(Arguments["event_address"].ToString());
                    if (Arguments.ContainsKey("graph_address")) graph_address = Convert.ToInt32(Arguments["graph_address"].ToString());
                    // source_graph_address picks the graph copied out of the track, and
                    // graph_address picks the destination slot. Both default to 0, so by default
                    // graph 0 is pasted onto slot 0.
                    if (Arguments.ContainsKey("source_graph_address")) source_graph_address = Convert.ToInt32(Arguments["source_graph_address"].ToString());
                }

                // Create the command based on parameters
                var context = ApplicationHost.GetInstance().Context;
                var timeline = GetSelectedShowTimeline(context);
                if (timeline == null) return;

                if (!Timeline.TryGetSelection(out var selection, timeline)) return;

                EffectBase track = null;
                // With event_address 2, event 2 of the selection is fetched and its Effect is
                // used. Without the key, GetSelectedEventEffect supplies the effect of the
                // selected event instead.
                if (track_index >= 0)
                {
                    var item = Timeline.GetEvent(selection, track_index);
                    // A missing event gives a null track, which the check below turns into a
                    // silent return.
                    track = item != null ? item.Effect : null;
                }
                else
                {
                    track = GetSelectedEventEffect(context, timeline);
                }

                if (track == null) return;

                var graph = track.GetGraphAt(source_graph_address);
                // A track with no graph at source_graph_address also ends the call without
                // logging.
                if (graph == null) return;

                // For the handle, a negative track_index becomes 0. Without event_address the
                // paste therefore addresses event 0 of the selection; with event_address 2 it
                // addresses event 2.
                var handle = new ShowHandle(selection, track_index >= 0 ? track_index : 0);
                var slot = new ChannelSlot(handle, graph_address);

                using (var lockObject = LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new GraphPasteAction(slot, graph), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: graph_paste command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle insert DMX item (strip)
    /// MCP Event: insert_dmx_item
    /// </summary>
    private sealed class InsertDmxItemCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int dmx_address = 0;

                if (Arguments != null)
                {
                    // dmx_address is stored on the new item after construction, so an absent key
                    // inserts the item at address 0.
                    if (Arguments.ContainsKey("dmx_address")) dmx_address = Convert.ToInt32(Arguments["dmx_address"].ToString());
                }

                // Create the command
                using (var lockObject = LockManager.Instance.WriteLock())
                {
                    // The lock is taken before the context is read. The selection check, the DMX
                    // item count and the execution therefore all see the same state, and returning
                    // from inside the using still releases the lock.
                    var context = ApplicationHost.GetInstance().Context;
                    // Both a selected strip and a selected mapping are required; otherwise the
                    // request is dropped without logging.
                    if (context.SelectedStrip == null || context.SelectedMapping == null) return;

                    var items = context.SelectedMapping.DMX;
                    // The new DMX entry refers to the selected strip by its Id, with 0 as the
                    // second constructor value.
                    var newItem = new ChannelSlot2(context.SelectedStrip.Id, 0);
                    newItem.Address = dmx_address;

                    // The insert is wrapped in a MultiCommand2 whose description includes the
                    // strip name. The second CommandIndex carries the current item count, for
                    // example 3 when the mapping holds 3 items, which is one past the last
                    // existing index. Unlike the single-action handlers, this call passes false as
                    // the third ExecuteCommand argument.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new CommandIndex(-1),
                        new InsertDmxItemAction(newItem),
                        new CommandIndex(items.Items.Count),
                        true,
                        "Insert " + context.SelectedStrip.Name + " to DMX"),
                        ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: insert_dmx_item command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed class ArgumentsCopier
    {
        public Dictionary<string, object> Arguments;

        internal Dictionary<string, object> GetArguments()
        {
            // Returns whatever BuildTimelineState derives from the stored Arguments, which are
            // passed as they are, null included.
            return BuildTimelineState(Arguments);
        }
    }

    /// <summary>
    /// Handle pointer up
    /// MCP Event: pointer_up
    /// </summary>
    private sealed class PointerUpCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            // Same shape as PointerDownCommand with "pointer_up" as the event name. There is no
            // local error handling, so exceptions propagate.
            HandlePointerEvent("pointer_up", Arguments);
        }
    }

    /// <summary>
    /// Handle timeline delete track
    /// MCP Event: timeline_delete_track
    /// </summary>
    private sealed class CommandPayload63
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int line = 0;

                if (Arguments != null)
                {
                    // line names the row given to DeleteLineAction; an absent key means row 0.
                    if (Arguments.ContainsKey("line")) line = Convert.ToInt32(Arguments["line"].ToString());
                }

                var context = ApplicationHost.GetInstance().Context;
                var timeline = GetSelectedShowTimeline(context);
                if (timeline == null) return;

                // A missing timeline and a failed selection both end the call silently, before any
                // command is built.
                if (!Timeline.TryGetSelection(out var selection, timeline)) return;

                // Create and execute the command
                ApplicationHost.GetInstance().ExecuteCommand(new DeleteLineAction(selection, line), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_delete_track command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle rename library animation
    /// MCP Event: rename_lib_anim
    /// </summary>
    private sealed class RenameLibAnimCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int group_index = 0, anim_index = 0;
                // name defaults to the empty string, so a request without the name key still
                // builds the rename action, with an empty name.
                string name = "";

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("group_index")) group_index = Convert.ToInt32(Arguments["group_index"].ToString());
                    if (Arguments.ContainsKey("anim_index")) anim_index = Convert.ToInt32(Arguments["anim_index"].ToString());
                    // Strings are taken through ToString directly, so a non-string value such as a
                    // number is used as its text form.
                    if (Arguments.ContainsKey("name")) name = Arguments["name"].ToString();
                }

                // Create the command
                var command = new RenameLibAnimAction(new GridCell2(group_index, anim_index), name);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: rename_lib_anim command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle set strip preview density
    /// MCP Event: set_preview_density
    /// </summary>
    private sealed class CommandPayload70
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int strip_index = 0;
                float density = 0.0f;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("strip_index")) strip_index = Convert.ToInt32(Arguments["strip_index"].ToString());
                    // The density comes from the "value" key, not from a key named density. It is
                    // parsed as a float in the current culture, like the other float arguments.
                    if (Arguments.ContainsKey("value")) density = Convert.ToSingle(Arguments["value"].ToString());
                }

                // Create the command
                var command = new SetPreviewDensityAction(new List<int> { strip_index }, density);

                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_preview_density command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle select multiscene scene
    /// MCP Event: select_multiscene_scene
    /// </summary>
    private sealed class CommandPayload232
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int scene_index = 0;

                if (Arguments != null)
                {
                    // scene_index defaults to 0 when the key is absent.
                    if (Arguments.ContainsKey("scene_index")) scene_index = Convert.ToInt32(Arguments["scene_index"].ToString());
                }

                // Create the command
                var command = new SelectSceneAction2(scene_index);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_multiscene_scene command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle remove video element
    /// MCP Event: remove_video_element
    /// </summary>
    private sealed class CommandPayload46
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int element_index = 0;

                if (Arguments != null)
                {
                    // element_index defaults to 0, so a request without it passes index 0 to
                    // RemoveVideoElementAction.
                    if (Arguments.ContainsKey("element_index")) element_index = Convert.ToInt32(Arguments["element_index"].ToString());
                }

                // Create the command
                var command = new RemoveVideoElementAction(element_index);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_video_element command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle select strip points
    /// MCP Event: select_strip_points
    /// </summary>
    private sealed class CommandPayload112
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int point_index = 0;

                if (Arguments != null)
                {
                    // Only point_index is read; unlike move_strip_points, no strip or object index
                    // is taken.
                    if (Arguments.ContainsKey("point_index")) point_index = Convert.ToInt32(Arguments["point_index"].ToString());
                }

                // Create the command
                var command = new SelectStripPointsAction(point_index);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_strip_points command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle select header tab
    /// MCP Event: select_header_tab
    /// </summary>
    private sealed class CommandPayload04
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int tab_index = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("tab_index")) tab_index = Convert.ToInt32(Arguments["tab_index"].ToString());
                }

                // The write lock covers only the execution; parsing tab_index happens before it is
                // taken.
                using (var lockObject = LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new SelectHeaderTabAction(tab_index), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_header_tab command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle move selection group
    /// MCP Event: move_selection_group
    /// </summary>
    private sealed class CommandPayload21
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int orig_index = 0, new_index = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("orig_index")) orig_index = Convert.ToInt32(Arguments["orig_index"].ToString());
                    // Both indexes default to 0, as in move_video_element, so a lone orig_index
                    // moves that group to position 0.
                    if (Arguments.ContainsKey("new_index")) new_index = Convert.ToInt32(Arguments["new_index"].ToString());
                }

                // Create the command
                var command = new MoveSelectionGroup(orig_index, new_index);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: move_selection_group command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle move library animation
    /// MCP Event: move_lib_anim
    /// </summary>
    private sealed class MoveLibAnimCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int src_group = 0, src_anim = 0, dst_group = 0, dst_anim = 0;

                if (Arguments != null)
                {
                    // The four values form a source and a destination GridCell2, and absent ones
                    // default to 0. A request carrying only dst_group 2 therefore moves cell (0,
                    // 0) to (2, 0).
                    if (Arguments.ContainsKey("src_group")) src_group = Convert.ToInt32(Arguments["src_group"].ToString());
                    if (Arguments.ContainsKey("src_anim")) src_anim = Convert.ToInt32(Arguments["src_anim"].ToString());
                    if (Arguments.ContainsKey("dst_group")) dst_group = Convert.ToInt32(Arguments["dst_group"].ToString());
                    if (Arguments.ContainsKey("dst_anim")) dst_anim = Convert.ToInt32(Arguments["dst_anim"].ToString());
                }

                // Create the command
                var src = new GridCell2(src_group, src_anim);
                var dst = new GridCell2(dst_group, dst_anim);
                var command = new MoveLibAnimAction(src, dst);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: move_lib_anim command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle learn keyboard command change
    /// MCP Event: learn_keyboard_command
    /// </summary>
    private sealed class LearnKeyboardCommandHandler
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int key_cmd_index = 0, key = 0;

                if (Arguments != null)
                {
                    if (Arguments.ContainsKey("key_cmd_index")) key_cmd_index = Convert.ToInt32(Arguments["key_cmd_index"].ToString());
                    // key is cast straight to Avalonia.Input.Key with no range check, so any
                    // integer is accepted, including values that match no named key.
                    if (Arguments.ContainsKey("key")) key = Convert.ToInt32(Arguments["key"].ToString());
                }

                // Create the command
                var command = new LearnKeyboardCommand(key_cmd_index, (Avalonia.Input.Key)key);

                // Execute the command
                ApplicationHost.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: learn_keyboard_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle change IP address
    /// MCP Event: change_ip_address
    /// </summary>
    private sealed class ChangeIpAddressCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                // A null Arguments or a missing ip key gives the empty string, which
                // IPAddress.TryParse rejects.
                string ip = Arguments != null && Arguments.ContainsKey("ip") ? Arguments["ip"].ToString() : "";

                // Text that does not parse makes the handler return silently, without logging.
                // IPAddress.TryParse accepts both IPv4 and IPv6 notation.
                if (!IPAddress.TryParse(ip, out var address)) return;

                using (var lockObject = LockManager.Instance.WriteLock())
                {
                    // ChangeIpAddressEdit and OrderMappingsAction are grouped into one
                    // MultiCommand2 labelled "Change IP address", with the edit listed first.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new ChangeIpAddressEdit(address),
                        new OrderMappingsAction(),
                        true,
                        "Change IP address"),
                        ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_ip_address command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Handle remove Art-Net device
    /// MCP Event: remove_artnet_device
    /// </summary>
    private sealed class RemoveArtnetDeviceCommand
    {
        public Dictionary<string, object> Arguments;

        internal void Execute()
        {
            try
            {
                int device_index = 0;

                if (Arguments != null)
                {
                    // device_index defaults to 0 when absent.
                    if (Arguments.ContainsKey("device_index")) device_index = Convert.ToInt32(Arguments["device_index"].ToString());
                }

                using (var lockObject = LockManager.Instance.WriteLock())
                {
                    // The output strip selection is first set to an empty GridCell, then the
                    // device at device_index is removed. Both run inside one MultiCommand2
                    // labelled "Remove Art-Net device", while the write lock is held.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                        new RemoveArtNetDeviceAction { DeviceIndex = device_index },
                        true,
                        "Remove Art-Net device"),
                        ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_artnet_device command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed partial class ArgumentHolder
    {
        /// <summary>
        /// Holds only the argument dictionary.
        /// </summary>
        public Dictionary<string, object> Arguments;
    }
}
