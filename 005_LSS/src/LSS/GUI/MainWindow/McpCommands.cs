/*
 * Connects named actions on the MessageBus singleton to the main window's commands and to handlers
 * on the CommandDispatcher singleton, all inside one static method that takes the main window as
 * its argument. Each ICommand property of the window is wrapped in a new CanExecuteRelay. The
 * relay's Dispatch and PostCanExecuteChanged delegates are then passed under the action's name to
 * Register and RegisterUi. Next, the method stores the window's banks control in the shared
 * BanksView member and binds a long list of further names directly to CommandDispatcher.Instance
 * members, most through RegisterUi and a smaller group through Register. Nothing here sends a
 * message; the method only fills the bus's registrations, so the window's command properties must
 * already be assigned when it runs, and any property that is still null leaves its action unbound.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System;
using System.Collections.Generic;
using FenbeRa;
using static System.Net.Mime.MediaTypeNames;
using System.Text.Json;
using Avalonia;
using LSS.GUI.MainWindow;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using ReactiveUI;
using System.Windows;
using System.Windows.Input;
using Avalonia.Media.Imaging;
using Avalonia.Input.Raw;
using DynamicData;
using Avalonia.Controls.Platform;
using Avalonia.VisualTree;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Input;
using NP.Ava.UniDock;
using Avalonia.Media.TextFormatting.Unicode;
using Avalonia.ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using Avalonia.Media;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Avalonia.Rendering;

public static partial class McpCommands
    {
            /// <summary>
            /// Each command property of mainWindow is read once, at call time, so a command object
            /// assigned to the window afterwards is never seen by the relays built here. BanksView
            /// is captured from the window the same way, and because McpCommands is a static class
            /// it is shared by every user of the class and replaced on each call.
            /// </summary>
            private static void RegisterBindings(LSS.GUI.MainWindow.MainWindow mainWindow)
            {
                // The relay is declared outside the loop but replaced with a new instance on every
                // pass, so each pair of registered delegates is bound to its own relay and its own
                // command rather than to whichever entry came last.
                McpCommands.CanExecuteRelay relay = null;

                // Holds the key of the entry being registered. It is assigned only after the null
                // check, so a skipped entry never reaches either registration call.
                string actionName = null;
                // Maps each action name to a command property of the window. The collection
                // initializer calls Add for every pair, so a repeated key would throw
                // ArgumentException before any registration happens, and every key must stay
                // unique. To expose another window command, add one pair here; that alone gives it
                // both a Register entry for Dispatch and a RegisterUi entry for
                // PostCanExecuteChanged.
                foreach (var finalCommand in new Dictionary<string, ICommand> {
                { "new", mainWindow.NewCommand },
                { "open", mainWindow.OpenCommand },
                { "save", mainWindow.SaveCommand },
                { "save_as", mainWindow.SaveAsCommand },
                { "import_lss", mainWindow.ImportLSSCommand },
                { "export_lss", mainWindow.ExportLSSCommand },
                { "undo", mainWindow.UndoCommand },
                { "redo", mainWindow.RedoCommand },
                { "cut_scene", mainWindow.CutSceneCommand },
                { "copy_scene", mainWindow.CopySceneCommand },
                { "paste_scene", mainWindow.PasteSceneCommand },
                { "add_bank", mainWindow.AddBankCommand },
                { "rename_bank", mainWindow.RenameBankCommand },
                { "remove_bank", mainWindow.RemoveBankCommand },
                { "add_strip_scene", mainWindow.AddStripSceneCommand },
                { "add_video_scene", mainWindow.AddVideoSceneCommand },
                { "add_multi_scene", mainWindow.AddMultiSceneCommand },
                { "remove_scene", mainWindow.RemoveSceneCommand },
                { "edit_scene", mainWindow.EditSceneCommand },
                { "play_pause_show", mainWindow.PlayPauseShowCommand },
                { "play_from_show", mainWindow.PlayFromShowCommand },
                { "stop_show", mainWindow.StopShowCommand },
                { "add_show", mainWindow.AddShowCommand },
                { "rename_show", mainWindow.RenameShowCommand },
                { "remove_show", mainWindow.RemoveShowCommand },
                { "mapping", mainWindow.MappingCommand },
                { "controls", mainWindow.ControlsCommand },
                { "scene_start_cmds", mainWindow.SceneStartCommandsCommand },
                { "scene_end_cmds", mainWindow.SceneEndCommandsCommand },
                { "startup_cmds", mainWindow.StartupCommandsCommand },
                { "workspace_settings", mainWindow.WorkspaceSettingsCommand },
                { "software_settings", mainWindow.SoftwareSettingsCommand },
                { "lss_spi_settings", mainWindow.LssSpiSettingsCommand },
                { "background", mainWindow.BackgroundCommand },
                { "foreground", mainWindow.ForegroundCommand },
                { "export_sd_card", mainWindow.ExportToSDCardCommand },
                { "export_scene", mainWindow.ExportSceneCommand },
                { "export_bank", mainWindow.ExportBankCommand },
                { "export_show", mainWindow.ExportShowCommand },
                { "import_scene", mainWindow.ImportSceneCommand },
                { "import_bank", mainWindow.ImportBankCommand },
                { "import_show", mainWindow.ImportShowCommand },
                { "render_video_scene", mainWindow.RenderVideoSceneCommand },
                { "render_video_show", mainWindow.RenderVideoShowCommand },
                { "remove_unused_scenes", mainWindow.RemoveUnusedScenesButtonCommand },
                { "reset", mainWindow.ResetCommand },
                { "layout1", mainWindow.Layout1Command },
                { "layout2", mainWindow.Layout2Command },
                { "layout3", mainWindow.Layout3Command },
                { "fullscreen", mainWindow.FullscreenLSSCommand },
                { "edit_mode", mainWindow.EditModeCommand },
                { "about", mainWindow.AboutCommand },
                { "help", mainWindow.HelpCommand },
                { "feedback", mainWindow.FeedbackCommand }})
                {
                    // The relay is created before the null check, so a skipped entry still
                    // allocates one, which is then dropped at the continue below. For a non-null
                    // entry, Command holds the window's property value as it was at the moment of
                    // this call.
                    relay = new() {
                        Command = finalCommand.Value
                    };
                    // A window property that has not been assigned yet arrives here as null. Such
                    // an entry is kept off the bus entirely instead of being bound to a relay
                    // whose Command is null.
                    if (finalCommand.Value == null)
                    {
                        // The skip is reported only on the console. A later message sent under
                        // this key gets whatever MessageBus does for a name that received no
                        // handler from this loop.
                        Console.WriteLine("!!! MCP: SKIPPED null command for action '" + finalCommand.Key + "' !!!");
                        continue;
                    }

                    actionName = finalCommand.Key;
                    // Dispatch is passed as a method group, so the delegate captures this
                    // particular relay instance. That capture is how each name reaches its own
                    // command, even though the local variable is reassigned on the next pass.
                    MessageBus.GetInstance().Register(actionName, relay.Dispatch);
                    // The same key is registered a second time, through RegisterUi with the
                    // relay's PostCanExecuteChanged. Every non-null window command therefore ends
                    // up with two entries under one name, one for each registration method, both
                    // pointing at the same relay.
                    MessageBus.GetInstance().RegisterUi(actionName, relay.PostCanExecuteChanged);
                }

                // This assignment comes before any CommandDispatcher binding, so the static
                // BanksView already refers to this window's BanksUC once the bindings below exist.
                // Calling the method with another window overwrites it.
                BanksView = mainWindow.BanksUC;
                // From here on, handlers come directly from CommandDispatcher.Instance with no
                // relay around them, so each name is bound to the dispatcher member exactly as
                // written. set_execution_mode is passed to Register only.
                MessageBus.GetInstance().Register("set_execution_mode", CommandDispatcher.Instance.DispatchCommand01);
                // The bank, scene and show selection names each get two handlers under one key,
                // one through Register and one through RegisterUi. This matches the two-entry
                // pattern the relay loop gives the window commands.
                MessageBus.GetInstance().Register("select_bank", CommandDispatcher.Instance.DispatchCommand02);
                MessageBus.GetInstance().RegisterUi("select_bank", CommandDispatcher.Instance.DispatchCommand03);
                MessageBus.GetInstance().Register("select_scene", CommandDispatcher.Instance.DispatchCommand04);
                MessageBus.GetInstance().RegisterUi("select_scene", CommandDispatcher.Instance.DispatchCommand05);
                // unselect_scene follows the same two-handler pattern. Its Register side is the
                // named RequestUnselectScene rather than a numbered dispatcher member.
                MessageBus.GetInstance().Register("unselect_scene", CommandDispatcher.Instance.RequestUnselectScene); 
                MessageBus.GetInstance().RegisterUi("unselect_scene", CommandDispatcher.Instance.DispatchCommand06);
                MessageBus.GetInstance().Register("select_show", CommandDispatcher.Instance.DispatchCommand07);
                MessageBus.GetInstance().RegisterUi("select_show", CommandDispatcher.Instance.DispatchCommand08);
                
                // Every binding from here down to the read-only queries uses RegisterUi alone,
                // with no Register counterpart in this method. The strip selection names come
                // first, including unselect_all_strips, which takes no target.
                MessageBus.GetInstance().RegisterUi("select_strip", CommandDispatcher.Instance.DispatchCommand09);
                MessageBus.GetInstance().RegisterUi("unselect_strip", CommandDispatcher.Instance.DispatchCommand10);
                MessageBus.GetInstance().RegisterUi("unselect_all_strips", CommandDispatcher.Instance.RequestUnselectAllStrips);
                // Strip point, editor tool and grid selection follow. Each is a separate key with
                // its own dispatcher member.
                MessageBus.GetInstance().RegisterUi("select_strip_points", CommandDispatcher.Instance.DispatchCommand11);
                MessageBus.GetInstance().RegisterUi("select_editor_tool", CommandDispatcher.Instance.DispatchCommand12);
                MessageBus.GetInstance().RegisterUi("select_grid", CommandDispatcher.Instance.DispatchCommand13);
                
                // Mapping selection stands alone. It is grouped apart from the DMX and output
                // selections below only by layout.
                MessageBus.GetInstance().RegisterUi("select_mapping", CommandDispatcher.Instance.DispatchCommand14);
                
                // Selection of a DMX item, an output and a strip within that output are three
                // distinct keys. Keep each name matched to the dispatcher member it calls here
                // when reordering.
                MessageBus.GetInstance().RegisterUi("select_dmx_item", CommandDispatcher.Instance.DispatchCommand15);
                MessageBus.GetInstance().RegisterUi("select_me_output", CommandDispatcher.Instance.DispatchCommand16);
                MessageBus.GetInstance().RegisterUi("select_me_output_strip", CommandDispatcher.Instance.DispatchCommand17);
                
                // Segment, Art-Net device, device detail mode, selection group and video element
                // selections. Each name maps to exactly one RegisterUi handler in this method.
                MessageBus.GetInstance().RegisterUi("select_strip_segment", CommandDispatcher.Instance.DispatchCommand18);
                MessageBus.GetInstance().RegisterUi("select_artnet_device", CommandDispatcher.Instance.DispatchCommand19);
                MessageBus.GetInstance().RegisterUi("select_device_detail_mode", CommandDispatcher.Instance.DispatchCommand20);
                MessageBus.GetInstance().RegisterUi("select_selection_group", CommandDispatcher.Instance.DispatchCommand21);
                MessageBus.GetInstance().RegisterUi("select_video_element", CommandDispatcher.Instance.DispatchCommand22);
                
                // Multi-scene selection is split across three keys: scene, bank and layer. A
                // library group selection follows them.
                MessageBus.GetInstance().RegisterUi("select_multiscene_scene", CommandDispatcher.Instance.DispatchCommand23);
                
                MessageBus.GetInstance().RegisterUi("select_multiscene_bank", CommandDispatcher.Instance.DispatchCommand24);
                MessageBus.GetInstance().RegisterUi("select_multiscene_layer", CommandDispatcher.Instance.DispatchCommand25);
                MessageBus.GetInstance().RegisterUi("select_lib_group", CommandDispatcher.Instance.DispatchCommand26);
                
                // pause_show and toggle_show_repeat are keys separate from play_pause_show and the
                // other show keys in the dictionary, so they reach dispatcher members instead of
                // window commands.
                MessageBus.GetInstance().RegisterUi("pause_show", CommandDispatcher.Instance.RequestPauseShow);
                MessageBus.GetInstance().RegisterUi("toggle_show_repeat", CommandDispatcher.Instance.RequestToggleShowRepeat);
                
                // Strip geometry edits: adding points, segments and vertical lines, and removing
                // points or segments. Each is a single RegisterUi binding.
                MessageBus.GetInstance().RegisterUi("add_strip_points", CommandDispatcher.Instance.RequestAddStripPoints);
                MessageBus.GetInstance().RegisterUi("add_strip_segment", CommandDispatcher.Instance.DispatchCommand27);
                MessageBus.GetInstance().RegisterUi("add_vert_lines", CommandDispatcher.Instance.DispatchCommand28);
                MessageBus.GetInstance().RegisterUi("remove_strip_points", CommandDispatcher.Instance.DispatchCommand29);
                MessageBus.GetInstance().RegisterUi("remove_strip_segments", CommandDispatcher.Instance.DispatchCommand30);
                // The first timeline bindings cover duration, adding a marker and inserting a
                // track. Their counterparts for removing markers, deleting tracks and moving items
                // are bound further down.
                MessageBus.GetInstance().RegisterUi("timeline_set_duration", CommandDispatcher.Instance.DispatchCommand31);
                MessageBus.GetInstance().RegisterUi("timeline_add_marker", CommandDispatcher.Instance.DispatchCommand32);
                MessageBus.GetInstance().RegisterUi("timeline_insert_track", CommandDispatcher.Instance.DispatchCommand33);
                // The live adjustment keys, one per channel or parameter (brightness, red, green,
                // blue, white, speed, fade duration), are each bound to a separate dispatcher
                // member. A message can therefore change one of these values without touching the
                // others.
                MessageBus.GetInstance().RegisterUi("set_live_brightness", CommandDispatcher.Instance.DispatchCommand34);
                MessageBus.GetInstance().RegisterUi("set_live_red", CommandDispatcher.Instance.DispatchCommand35);
                MessageBus.GetInstance().RegisterUi("set_live_green", CommandDispatcher.Instance.DispatchCommand36);
                MessageBus.GetInstance().RegisterUi("set_live_blue", CommandDispatcher.Instance.DispatchCommand37);
                MessageBus.GetInstance().RegisterUi("set_live_white", CommandDispatcher.Instance.DispatchCommand38);
                MessageBus.GetInstance().RegisterUi("set_live_speed", CommandDispatcher.Instance.DispatchCommand39);
                MessageBus.GetInstance().RegisterUi("set_live_fade_duration", CommandDispatcher.Instance.DispatchCommand40);
                // Grid visibility and grid removal. Adding and changing grids are bound near the
                // end of the list.
                MessageBus.GetInstance().RegisterUi("toggle_grids", CommandDispatcher.Instance.DispatchCommand41);
                MessageBus.GetInstance().RegisterUi("remove_grid", CommandDispatcher.Instance.DispatchCommand42);
                // Scene names are set through one key per scene kind (strip, video, multi), each
                // with its own handler, rather than through a shared key.
                MessageBus.GetInstance().RegisterUi("set_strip_scene_name", CommandDispatcher.Instance.DispatchCommand43);
                MessageBus.GetInstance().RegisterUi("set_video_scene_name", CommandDispatcher.Instance.DispatchCommand44);
                MessageBus.GetInstance().RegisterUi("set_multi_scene_name", CommandDispatcher.Instance.DispatchCommand45);
                // Video element removal, followed by removing and renaming selection groups.
                // Adding a selection group is bound later under add_selection_group.
                MessageBus.GetInstance().RegisterUi("remove_video_element", CommandDispatcher.Instance.DispatchCommand46);
                MessageBus.GetInstance().RegisterUi("remove_selection_group", CommandDispatcher.Instance.DispatchCommand47);
                MessageBus.GetInstance().RegisterUi("rename_selection_group", CommandDispatcher.Instance.DispatchCommand48);
                // play_sound and stop_sound are a pair of keys. stop_sound goes to the named
                // RequestStopSound member.
                MessageBus.GetInstance().RegisterUi("play_sound", CommandDispatcher.Instance.DispatchCommand49);
                MessageBus.GetInstance().RegisterUi("stop_sound", CommandDispatcher.Instance.RequestStopSound);
                
                // The MCP settings keys (enabled flag, port, token and the two allow flags) are
                // bound like any other action. Those settings are therefore also changed by
                // messages that reach CommandDispatcher through the bus.
                MessageBus.GetInstance().RegisterUi("mcp_enabled", CommandDispatcher.Instance.DispatchCommand50);
                MessageBus.GetInstance().RegisterUi("mcp_port", CommandDispatcher.Instance.DispatchCommand51);
                MessageBus.GetInstance().RegisterUi("mcp_token", CommandDispatcher.Instance.DispatchCommand52);
                MessageBus.GetInstance().RegisterUi("mcp_allow_control", CommandDispatcher.Instance.DispatchCommand53);
                MessageBus.GetInstance().RegisterUi("mcp_allow_read_only", CommandDispatcher.Instance.DispatchCommand54);
                // Library group management (remove, rename, show, hide), followed by mapping and
                // DMX item removal and DMX item movement.
                MessageBus.GetInstance().RegisterUi("remove_lib_group", CommandDispatcher.Instance.DispatchCommand55);
                MessageBus.GetInstance().RegisterUi("rename_lib_group", CommandDispatcher.Instance.DispatchCommand56);
                MessageBus.GetInstance().RegisterUi("show_lib_group", CommandDispatcher.Instance.DispatchCommand57);
                MessageBus.GetInstance().RegisterUi("hide_lib_group", CommandDispatcher.Instance.DispatchCommand58);
                MessageBus.GetInstance().RegisterUi("remove_mapping", CommandDispatcher.Instance.DispatchCommand59);
                MessageBus.GetInstance().RegisterUi("remove_dmx_item", CommandDispatcher.Instance.DispatchCommand60);
                MessageBus.GetInstance().RegisterUi("move_dmx_item", CommandDispatcher.Instance.DispatchCommand61);
                // These timeline bindings pair with the earlier add-marker and insert-track keys:
                // removing a marker and deleting a track.
                MessageBus.GetInstance().RegisterUi("timeline_remove_marker", CommandDispatcher.Instance.DispatchCommand62);
                MessageBus.GetInstance().RegisterUi("timeline_delete_track", CommandDispatcher.Instance.DispatchCommand63);

                // The interval type for the timeline has its own key, separate from the other
                // timeline edits.
                MessageBus.GetInstance().RegisterUi("timeline_set_interval_type", CommandDispatcher.Instance.DispatchCommand64);
                
                // Preview time, strip name, strip movement, and the display values for maximum
                // brightness, glow size and preview density. Each gets its own key and handler.
                MessageBus.GetInstance().RegisterUi("set_preview_time", CommandDispatcher.Instance.DispatchCommand65);
                MessageBus.GetInstance().RegisterUi("set_strip_name", CommandDispatcher.Instance.DispatchCommand66);
                MessageBus.GetInstance().RegisterUi("move_strip", CommandDispatcher.Instance.DispatchCommand67);
                MessageBus.GetInstance().RegisterUi("set_max_brightness", CommandDispatcher.Instance.DispatchCommand68);
                MessageBus.GetInstance().RegisterUi("set_glow_size", CommandDispatcher.Instance.DispatchCommand69);
                MessageBus.GetInstance().RegisterUi("set_preview_density", CommandDispatcher.Instance.DispatchCommand70);
                // rename_bank is also a key in the dictionary above. Unless the window's
                // RenameBankCommand was null, this key therefore already holds a RegisterUi entry
                // from the relay loop and receives a second one here; how the bus treats both
                // depends on MessageBus.
                MessageBus.GetInstance().RegisterUi("rename_bank", CommandDispatcher.Instance.DispatchCommand71);
                // Durations are set per scene kind. The strip scene uses a numbered member, and
                // the video scene uses the named SetVideoSceneDuration two bindings later.
                MessageBus.GetInstance().RegisterUi("set_strip_scene_duration", CommandDispatcher.Instance.DispatchCommand72);
                // apply_library_animation is bound to a named member of the dispatcher. Its
                // message goes there directly, not through any relay.
                MessageBus.GetInstance().RegisterUi("apply_library_animation", CommandDispatcher.Instance.ApplyLibraryAnimation);
                MessageBus.GetInstance().RegisterUi("set_video_scene_duration", CommandDispatcher.Instance.SetVideoSceneDuration);
                // Multi-scene layer removal and movement. Adding a layer is bound later under
                // add_multiscene_layer.
                MessageBus.GetInstance().RegisterUi("remove_multiscene_layer", CommandDispatcher.Instance.DispatchCommand012);
                MessageBus.GetInstance().RegisterUi("move_multiscene_layer", CommandDispatcher.Instance.DispatchCommand022);
                
                // Selection keys for an animation point, a header tab and the SD card file, scene,
                // show and bank. Each maps to one numbered dispatcher member.
                MessageBus.GetInstance().RegisterUi("select_anim_point", CommandDispatcher.Instance.DispatchCommand032);
                MessageBus.GetInstance().RegisterUi("select_header_tab", CommandDispatcher.Instance.DispatchCommand042);
                MessageBus.GetInstance().RegisterUi("select_sd_card_file", CommandDispatcher.Instance.DispatchCommand052);
                MessageBus.GetInstance().RegisterUi("select_sd_card_scene", CommandDispatcher.Instance.DispatchCommand062);
                MessageBus.GetInstance().RegisterUi("select_sd_card_show", CommandDispatcher.Instance.DispatchCommand072);
                MessageBus.GetInstance().RegisterUi("select_sd_card_bank", CommandDispatcher.Instance.DispatchCommand082);
                // export_bank_to_sd_card is a key separate from export_sd_card in the dictionary.
                // It reaches a dispatcher member, whereas export_sd_card reaches
                // ExportToSDCardCommand through its relay.
                MessageBus.GetInstance().RegisterUi("export_bank_to_sd_card", CommandDispatcher.Instance.DispatchCommand092);
                // SD card clearing, unselecting a file, and the two export variants each go to
                // their own named or numbered member, so the variants stay independent of each
                // other.
                MessageBus.GetInstance().RegisterUi("clear_sd_card", CommandDispatcher.Instance.PostClearSdCard);
                MessageBus.GetInstance().RegisterUi("unselect_sd_card_file", CommandDispatcher.Instance.DispatchCommand102);
                MessageBus.GetInstance().RegisterUi("export_sd_card_ln2", CommandDispatcher.Instance.PostExportSdCardLn2);
                MessageBus.GetInstance().RegisterUi("export_sd_card_ldm", CommandDispatcher.Instance.PostExportSdCardLdm);
                // flip_x and flip_y are separate keys, so a message flips one axis only.
                MessageBus.GetInstance().RegisterUi("flip_x", CommandDispatcher.Instance.PostFlipX);
                MessageBus.GetInstance().RegisterUi("flip_y", CommandDispatcher.Instance.PostFlipY);
                
                // Direction inversion, followed by moving and inserting strip points and joining
                // strip segments.
                MessageBus.GetInstance().RegisterUi("invert_direction", CommandDispatcher.Instance.PostInvertDirection);
                MessageBus.GetInstance().RegisterUi("move_strip_points", CommandDispatcher.Instance.DispatchCommand112);
                MessageBus.GetInstance().RegisterUi("insert_strip_point", CommandDispatcher.Instance.DispatchCommand122);
                MessageBus.GetInstance().RegisterUi("join_strip_segments", CommandDispatcher.Instance.DispatchCommand132);
                // Video text content and size, then per-axis inversion of a video element. As with
                // flip_x and flip_y, each axis has its own key.
                MessageBus.GetInstance().RegisterUi("set_video_text_content", CommandDispatcher.Instance.DispatchCommand142);
                MessageBus.GetInstance().RegisterUi("set_video_text_size", CommandDispatcher.Instance.DispatchCommand152);
                MessageBus.GetInstance().RegisterUi("invert_x_video_element", CommandDispatcher.Instance.DispatchCommand162);
                MessageBus.GetInstance().RegisterUi("invert_y_video_element", CommandDispatcher.Instance.DispatchCommand172);
                // new_workspace and save_workspace are keys distinct from new and save in the
                // dictionary. They reach dispatcher members instead of the window's NewCommand and
                // SaveCommand relays.
                MessageBus.GetInstance().RegisterUi("new_workspace", CommandDispatcher.Instance.PostNewWorkspace);
                MessageBus.GetInstance().RegisterUi("save_workspace", CommandDispatcher.Instance.DispatchCommand182);
                // play_scene and play_show start playback through dispatcher members.
                // stop_show_cmd is a different key from stop_show in the dictionary, so the two
                // names reach different targets: PostStopShow here and StopShowCommand through its
                // relay.
                MessageBus.GetInstance().RegisterUi("play_scene", CommandDispatcher.Instance.DispatchCommand192);
                MessageBus.GetInstance().RegisterUi("play_show", CommandDispatcher.Instance.DispatchCommand202);
                MessageBus.GetInstance().RegisterUi("stop_show_cmd", CommandDispatcher.Instance.PostStopShow);
                // Selection group movement, then rename_show, remove_show and remove_scene. Those
                // three names are also dictionary keys, so each one here adds a second RegisterUi
                // entry under a name the relay loop may already have registered.
                MessageBus.GetInstance().RegisterUi("move_selection_group", CommandDispatcher.Instance.DispatchCommand212);
                MessageBus.GetInstance().RegisterUi("rename_show", CommandDispatcher.Instance.DispatchCommand222);
                MessageBus.GetInstance().RegisterUi("remove_show", CommandDispatcher.Instance.DispatchCommand232);
                MessageBus.GetInstance().RegisterUi("remove_scene", CommandDispatcher.Instance.DispatchCommand242);

                // Strip addition and removal are single RegisterUi bindings, with one key for each
                // direction.
                MessageBus.GetInstance().RegisterUi("add_strip", CommandDispatcher.Instance.DispatchCommand252);
                MessageBus.GetInstance().RegisterUi("remove_strip", CommandDispatcher.Instance.DispatchCommand262);
                
                // Curve LED count, colour selection and background intensity. open_background and
                // close_background follow as keys separate from the background relay key above.
                MessageBus.GetInstance().RegisterUi("set_curve_leds", CommandDispatcher.Instance.DispatchCommand272);
                MessageBus.GetInstance().RegisterUi("select_cb_color", CommandDispatcher.Instance.DispatchCommand282);
                MessageBus.GetInstance().RegisterUi("background_intensity", CommandDispatcher.Instance.DispatchCommand292);
                MessageBus.GetInstance().RegisterUi("open_background", CommandDispatcher.Instance.DispatchCommand302);
                MessageBus.GetInstance().RegisterUi("close_background", CommandDispatcher.Instance.PostCloseBackground);
                // Control selection, Ethernet DMX selection, and movement of video elements and
                // outputs.
                MessageBus.GetInstance().RegisterUi("select_control", CommandDispatcher.Instance.DispatchCommand312);
                MessageBus.GetInstance().RegisterUi("select_ethernet_dmx", CommandDispatcher.Instance.DispatchCommand322);
                MessageBus.GetInstance().RegisterUi("move_video_element", CommandDispatcher.Instance.DispatchCommand332);
                MessageBus.GetInstance().RegisterUi("move_me_output", CommandDispatcher.Instance.DispatchCommand342);
                // insert_mapping goes to a named member; the mapping key in the dictionary goes to
                // the window's MappingCommand instead. The IP address and Art-Net device bindings
                // follow.
                MessageBus.GetInstance().RegisterUi("insert_mapping", CommandDispatcher.Instance.PostInsertMapping);
                MessageBus.GetInstance().RegisterUi("change_ip_address", CommandDispatcher.Instance.DispatchCommand352);
                MessageBus.GetInstance().RegisterUi("add_artnet_device", CommandDispatcher.Instance.DispatchCommand362);
                MessageBus.GetInstance().RegisterUi("change_artnet_device_ip", CommandDispatcher.Instance.DispatchCommand372);
                // Output strip insertion and type change, then channel changes. Each goes to its
                // own member.
                MessageBus.GetInstance().RegisterUi("insert_me_output_strip", CommandDispatcher.Instance.HandleInsertMeOutputStrip);
                MessageBus.GetInstance().RegisterUi("change_me_output_strip_type", CommandDispatcher.Instance.DispatchCommand382);
                MessageBus.GetInstance().RegisterUi("change_output_channels", CommandDispatcher.Instance.DispatchPayloadPa);
                // Library group and animation additions, then library import and export. These
                // keys are distinct from the import_* and export_* keys in the dictionary.
                MessageBus.GetInstance().RegisterUi("add_lib_group", CommandDispatcher.Instance.DispatchPayloadVq);
                MessageBus.GetInstance().RegisterUi("add_lib_anim", CommandDispatcher.Instance.DispatchPayloadUm);
                MessageBus.GetInstance().RegisterUi("library_import", CommandDispatcher.Instance.DispatchPayloadWe);
                MessageBus.GetInstance().RegisterUi("library_export", CommandDispatcher.Instance.DispatchPayloadUd);
                // Video element and video scene additions, effect changes, and the opening and
                // closing of editor windows. add_video_scene is also a dictionary key, so it may
                // already hold a RegisterUi entry from the relay loop in addition to this one.
                MessageBus.GetInstance().RegisterUi("add_video_element", CommandDispatcher.Instance.AddVideoElement);
                MessageBus.GetInstance().RegisterUi("add_video_scene", CommandDispatcher.Instance.TriggerAddVideoScene);
                MessageBus.GetInstance().RegisterUi("open_video_scene_window", CommandDispatcher.Instance.TriggerOpenVideoSceneWindow);
                MessageBus.GetInstance().RegisterUi("open_mapping_window", CommandDispatcher.Instance.OpenMappingWindow);
                MessageBus.GetInstance().RegisterUi("open_strip_scene_window", CommandDispatcher.Instance.OpenStripSceneWindow);
                MessageBus.GetInstance().RegisterUi("add_video_color_effect", CommandDispatcher.Instance.AddVideoColorEffect);
                MessageBus.GetInstance().RegisterUi("set_video_effect_type", CommandDispatcher.Instance.SetVideoEffectType);
                MessageBus.GetInstance().RegisterUi("close_mapping_window", CommandDispatcher.Instance.TriggerCloseMappingWindow);
                MessageBus.GetInstance().RegisterUi("close_video_scene_window", CommandDispatcher.Instance.CloseVideoSceneWindow);
                MessageBus.GetInstance().RegisterUi("close_strip_scene_window", CommandDispatcher.Instance.CloseStripSceneWindow);
                MessageBus.GetInstance().RegisterUi("close_multi_scene_window", CommandDispatcher.Instance.TriggerCloseMultiSceneWindow);
                
                // answer_dialog is bound through RegisterUi. Closing and querying dialogs go
                // through Register near the end of the method.
                MessageBus.GetInstance().RegisterUi("answer_dialog", CommandDispatcher.Instance.DispatchPayloadWo);
                // Animation frame selection, followed by timeline track and event edits.
                // timeline_insert_track_cmd is a different key from the earlier
                // timeline_insert_track, so the two names reach different members.
                MessageBus.GetInstance().RegisterUi("select_anim_frame", CommandDispatcher.Instance.DispatchPayloadNs);
                MessageBus.GetInstance().RegisterUi("timeline_move_track", CommandDispatcher.Instance.DispatchPayloadRv);
                MessageBus.GetInstance().RegisterUi("timeline_insert_track_cmd", CommandDispatcher.Instance.DispatchPayloadSt);
                MessageBus.GetInstance().RegisterUi("timeline_activate", CommandDispatcher.Instance.TriggerTimelineActivate);
                // Time graph selection, then event moves and resizes. Moving a line and moving a
                // whole event are separate keys.
                MessageBus.GetInstance().RegisterUi("select_time_graph", CommandDispatcher.Instance.DispatchPayloadTd);
                MessageBus.GetInstance().RegisterUi("timeline_move_event", CommandDispatcher.Instance.DispatchPayloadOo);
                MessageBus.GetInstance().RegisterUi("timeline_move_resize_event_line", CommandDispatcher.Instance.DispatchPayloadUk);
                MessageBus.GetInstance().RegisterUi("timeline_move_resize_event", CommandDispatcher.Instance.DispatchPayloadRz);
                // Timeline effects are inserted, removed and replaced through three keys, each
                // with its own member.
                MessageBus.GetInstance().RegisterUi("timeline_insert_effect", CommandDispatcher.Instance.DispatchPayloadVf);
                MessageBus.GetInstance().RegisterUi("timeline_remove_effect", CommandDispatcher.Instance.DispatchPayloadNt);
                MessageBus.GetInstance().RegisterUi("timeline_replace_effect", CommandDispatcher.Instance.DispatchPayloadPz);
                // Graph bounds, graph points and graph paste each have their own key.
                MessageBus.GetInstance().RegisterUi("graph_change_bounds", CommandDispatcher.Instance.DispatchPayloadTz);
                MessageBus.GetInstance().RegisterUi("graph_change_points", CommandDispatcher.Instance.DispatchPayloadVl);
                
                MessageBus.GetInstance().RegisterUi("graph_paste", CommandDispatcher.Instance.DispatchPayloadQk);
                
                // The graph window is opened and closed through a pair of keys, in the same way as
                // the other editor windows above.
                MessageBus.GetInstance().RegisterUi("open_graph_window", CommandDispatcher.Instance.DispatchPayloadOt);
                MessageBus.GetInstance().RegisterUi("close_graph_window", CommandDispatcher.Instance.DispatchPayloadOg);
                
                // Startup command selection and removal. Adding and changing startup commands are
                // bound further down.
                MessageBus.GetInstance().RegisterUi("select_startup_command", CommandDispatcher.Instance.DispatchPayloadPr);
                MessageBus.GetInstance().RegisterUi("remove_startup_command", CommandDispatcher.Instance.DispatchPayloadWi);
                // Library animation rename, removal and move, then effects selection and the
                // rectangle of a video element.
                MessageBus.GetInstance().RegisterUi("rename_lib_anim", CommandDispatcher.Instance.DispatchPayloadQp);
                MessageBus.GetInstance().RegisterUi("remove_lib_anim", CommandDispatcher.Instance.DispatchPayloadPm);
                MessageBus.GetInstance().RegisterUi("move_lib_anim", CommandDispatcher.Instance.DispatchPayloadQw);
                MessageBus.GetInstance().RegisterUi("select_effects", CommandDispatcher.Instance.DispatchPayloadVm);
                MessageBus.GetInstance().RegisterUi("set_video_element_rect", CommandDispatcher.Instance.PostSetVideoElementRect);
                // Graph point selection is bound next to the other graph keys only by layout; it
                // goes to its own named member.
                MessageBus.GetInstance().RegisterUi("select_graph_point", CommandDispatcher.Instance.PostSelectGraphPoint);
                
                // MIDI device, MIDI note and MTC selection. The device and note management keys
                // follow later in the list.
                MessageBus.GetInstance().RegisterUi("select_midi_device", CommandDispatcher.Instance.PostSelectMidiDevice);
                MessageBus.GetInstance().RegisterUi("select_midi_note", CommandDispatcher.Instance.PostSelectMidiNote);
                MessageBus.GetInstance().RegisterUi("select_mtc", CommandDispatcher.Instance.PostSelectMtc);

                // Demo selection, activation and renaming, followed by the keyboard, Art-Net,
                // reactive and DMX-in special-command selection keys.
                MessageBus.GetInstance().RegisterUi("select_demo", CommandDispatcher.Instance.PostSelectDemo);
                MessageBus.GetInstance().RegisterUi("activate_demo", CommandDispatcher.Instance.PostActivateDemo);
                MessageBus.GetInstance().RegisterUi("rename_demo", CommandDispatcher.Instance.PostRenameDemo);
                MessageBus.GetInstance().RegisterUi("select_keyboard_command", CommandDispatcher.Instance.PostSelectKeyboard);
                MessageBus.GetInstance().RegisterUi("select_artnet_special_command", CommandDispatcher.Instance.PostSelectArtnetSpecial);
                MessageBus.GetInstance().RegisterUi("select_reactivo_command", CommandDispatcher.Instance.PostSelectReactivo);
                MessageBus.GetInstance().RegisterUi("select_dmxin_special_command", CommandDispatcher.Instance.PostSelectDmxInSpecial);
                // The demo options (selection mode, minimum duration, repeat mode) and bank usage
                // each have their own key. The maximum duration and other demo options are bound
                // further down.
                MessageBus.GetInstance().RegisterUi("change_demo_selection_mode", CommandDispatcher.Instance.PostChangeDemoSelectionMode);
                MessageBus.GetInstance().RegisterUi("change_demo_min_duration", CommandDispatcher.Instance.PostChangeDemoMinDuration);
                MessageBus.GetInstance().RegisterUi("change_demo_repeat_mode", CommandDispatcher.Instance.PostChangeDemoRepeatMode);
                MessageBus.GetInstance().RegisterUi("use_demo_bank", CommandDispatcher.Instance.PostUseDemoBank);
                
                // DMX-in Ethernet choice, the MTC auto-stop flag and time offset, demo show usage,
                // and removal of a bank from the demos.
                MessageBus.GetInstance().RegisterUi("change_dmxin_used_ethernet", CommandDispatcher.Instance.PostChangeDmxInUsedEthernet);
                MessageBus.GetInstance().RegisterUi("change_mtc_auto_stop", CommandDispatcher.Instance.PostChangeMtcAutoStop);
                MessageBus.GetInstance().RegisterUi("change_mtc_time_offset", CommandDispatcher.Instance.PostChangeMtcTimeOffset);
                MessageBus.GetInstance().RegisterUi("use_demo_show", CommandDispatcher.Instance.PostUseDemoShow);
                MessageBus.GetInstance().RegisterUi("remove_bank_from_demos", CommandDispatcher.Instance.PostRemoveBankFromDemos);
                
                // Removal of a show from the demos, then the MCP bind and application-exit
                // settings. As with the other MCP keys, these are ordinary RegisterUi bindings.
                MessageBus.GetInstance().RegisterUi("remove_show_from_demos", CommandDispatcher.Instance.PostRemoveShowFromDemos);
                MessageBus.GetInstance().RegisterUi("change_mcp_bind", CommandDispatcher.Instance.PostChangeMcpBind);
                MessageBus.GetInstance().RegisterUi("change_mcp_allow_application_exit", CommandDispatcher.Instance.PostChangeMcpAllowApplicationExit);

                // MIDI note add, change and remove, control change, and the four special-command
                // actions. Each action has its own key.
                MessageBus.GetInstance().RegisterUi("add_midi_note", CommandDispatcher.Instance.PostAddMidiNote);
                MessageBus.GetInstance().RegisterUi("change_midi_note", CommandDispatcher.Instance.PostChangeMidiNote);
                MessageBus.GetInstance().RegisterUi("remove_midi_note", CommandDispatcher.Instance.PostRemoveMidiNote);
                MessageBus.GetInstance().RegisterUi("change_midi_control", CommandDispatcher.Instance.PostChangeMidiControl);
                MessageBus.GetInstance().RegisterUi("add_midi_special_command", CommandDispatcher.Instance.PostAddMidiSpecial);
                MessageBus.GetInstance().RegisterUi("change_midi_special_command", CommandDispatcher.Instance.PostChangeMidiSpecial);
                MessageBus.GetInstance().RegisterUi("remove_midi_special_command", CommandDispatcher.Instance.PostRemoveMidiSpecial);
                MessageBus.GetInstance().RegisterUi("select_midi_special_command", CommandDispatcher.Instance.PostSelectMidiSpecial);
                // The Art-Net address and control bindings, including learning a control, and the
                // Art-Net special-command actions.
                MessageBus.GetInstance().RegisterUi("change_artnet_address", CommandDispatcher.Instance.PostChangeArtnetAddress);
                MessageBus.GetInstance().RegisterUi("change_artnet_control", CommandDispatcher.Instance.PostArtnetControl);
                MessageBus.GetInstance().RegisterUi("learn_artnet_control", CommandDispatcher.Instance.PostEmptyArgumentsHolder);
                MessageBus.GetInstance().RegisterUi("add_artnet_special_command", CommandDispatcher.Instance.PostAddArtnetSpecial);
                MessageBus.GetInstance().RegisterUi("change_artnet_special_command", CommandDispatcher.Instance.PostChangeArtnetSpecial);
                MessageBus.GetInstance().RegisterUi("remove_artnet_special_command", CommandDispatcher.Instance.PostEmptyArgsHolder);
                MessageBus.GetInstance().RegisterUi("learn_artnet_special_command", CommandDispatcher.Instance.PostLearnArtnetSpecial);
                // The DMX-in control and special-command bindings mirror the Art-Net set: change,
                // learn, add, change, remove and learn.
                MessageBus.GetInstance().RegisterUi("change_dmxin_control", CommandDispatcher.Instance.PostChangeDmxInControl);
                MessageBus.GetInstance().RegisterUi("learn_dmxin_control", CommandDispatcher.Instance.PostLearnDmxInControl);
                MessageBus.GetInstance().RegisterUi("add_dmxin_special_command", CommandDispatcher.Instance.PostAddDmxInSpecial);
                MessageBus.GetInstance().RegisterUi("change_dmxin_special_command", CommandDispatcher.Instance.PostChangeDmxInSpecial);
                MessageBus.GetInstance().RegisterUi("remove_dmxin_special_command", CommandDispatcher.Instance.PostRemoveDmxInSpecial);
                MessageBus.GetInstance().RegisterUi("learn_dmxin_special_command", CommandDispatcher.Instance.PostLearnDmxInSpecial);
                // Keyboard commands are added and changed through members that take their
                // arguments directly. Removing and learning go to Post* members.
                MessageBus.GetInstance().RegisterUi("add_keyboard_command", CommandDispatcher.Instance.AddKeyboardCommandFromArgs);
                MessageBus.GetInstance().RegisterUi("change_keyboard_command", CommandDispatcher.Instance.ChangeKeyboardCommandFromArgs);
                MessageBus.GetInstance().RegisterUi("remove_keyboard_command", CommandDispatcher.Instance.PostRemoveKeyboard);
                MessageBus.GetInstance().RegisterUi("learn_keyboard_command", CommandDispatcher.Instance.PostLearnKeyboard);
                // Reactive command add, change and remove.
                MessageBus.GetInstance().RegisterUi("add_reactivo_command", CommandDispatcher.Instance.PostAddReactivo);
                MessageBus.GetInstance().RegisterUi("change_reactivo_command", CommandDispatcher.Instance.PostChangeReactivo);
                MessageBus.GetInstance().RegisterUi("remove_reactivo_command", CommandDispatcher.Instance.PostRemoveReactivo);
                // Demo bank and show lists, duration mode and the count of ignored items.
                MessageBus.GetInstance().RegisterUi("change_demo_banks", CommandDispatcher.Instance.PostChangeDemoBanks);
                MessageBus.GetInstance().RegisterUi("change_demo_shows", CommandDispatcher.Instance.PostChangeDemoShows);
                MessageBus.GetInstance().RegisterUi("change_demo_duration_mode", CommandDispatcher.Instance.PostChangeDemoDurationMode);
                MessageBus.GetInstance().RegisterUi("change_demo_count_of_ignored", CommandDispatcher.Instance.PostChangeDemoCountOfIgnored);
                // MIDI device activation, removal and change, then the maximum demo duration and
                // the MTC device.
                MessageBus.GetInstance().RegisterUi("activate_midi_device", CommandDispatcher.Instance.PostActivateMidiDevice);
                MessageBus.GetInstance().RegisterUi("remove_midi_device", CommandDispatcher.Instance.PostRemoveMidiDevice);
                MessageBus.GetInstance().RegisterUi("change_midi_device", CommandDispatcher.Instance.PostChangeMidiDevice);
                MessageBus.GetInstance().RegisterUi("change_demo_max_duration", CommandDispatcher.Instance.PostChangeDemoMaxDuration);
                MessageBus.GetInstance().RegisterUi("change_mtc_device", CommandDispatcher.Instance.PostChangeMtcDevice);
                // mtc_play_show and mtc_stop_show are keys separate from the show playback keys
                // above, so MTC-driven playback reaches its own members.
                MessageBus.GetInstance().RegisterUi("mtc_play_show", CommandDispatcher.Instance.PostMtcPlayShow);
                // The remote-enabled flag and the reactive device and active flag, then adding and
                // removing demos and the DMX-in address.
                MessageBus.GetInstance().RegisterUi("change_lssremote_enabled", CommandDispatcher.Instance.PostChangeLssRemoteEnabled);
                MessageBus.GetInstance().RegisterUi("change_reactivo_device", CommandDispatcher.Instance.PostChangeReactivoDevice);
                MessageBus.GetInstance().RegisterUi("change_reactivo_active", CommandDispatcher.Instance.PostChangeReactivoActive);
                MessageBus.GetInstance().RegisterUi("add_demo", CommandDispatcher.Instance.PostAddDemo);
                MessageBus.GetInstance().RegisterUi("remove_demo", CommandDispatcher.Instance.PostRemoveDemo);
                MessageBus.GetInstance().RegisterUi("change_dmxin_dmx_address", CommandDispatcher.Instance.PostChangeDmxInAddress);
                MessageBus.GetInstance().RegisterUi("mtc_stop_show", CommandDispatcher.Instance.PostMtcStopShow);
                // Selection group addition, DMX item insertion, Art-Net device removal and Art-Net
                // strip insertion.
                MessageBus.GetInstance().RegisterUi("add_selection_group", CommandDispatcher.Instance.PostAddSelectionGroup);
                MessageBus.GetInstance().RegisterUi("insert_dmx_item", CommandDispatcher.Instance.PostInsertDmxItem);
                MessageBus.GetInstance().RegisterUi("remove_artnet_device", CommandDispatcher.Instance.PostRemoveArtnetDevice);
                MessageBus.GetInstance().RegisterUi("insert_artnet_strip", CommandDispatcher.Instance.PostInsertArtnetStrip);
                // Startup commands are added and changed, then scene commands are added and
                // removed.
                MessageBus.GetInstance().RegisterUi("add_startup_command", CommandDispatcher.Instance.AddStartupCommandFromArgs);
                MessageBus.GetInstance().RegisterUi("change_startup_command", CommandDispatcher.Instance.PostChangeStartupCommand);
                MessageBus.GetInstance().RegisterUi("add_scene_command", CommandDispatcher.Instance.PostAddSceneCommand);
                MessageBus.GetInstance().RegisterUi("remove_scene_command", CommandDispatcher.Instance.PostRemoveSceneCommand);

                // Grid addition and change, the counterparts of toggle_grids and remove_grid
                // above, followed by adding a multi-scene layer.
                MessageBus.GetInstance().RegisterUi("add_grid", CommandDispatcher.Instance.PostAddGrid);
                MessageBus.GetInstance().RegisterUi("change_grid", CommandDispatcher.Instance.PostChangeGrid);
                MessageBus.GetInstance().RegisterUi("add_multiscene_layer", CommandDispatcher.Instance.PostAddMultisceneLayer);
                // Show source and show control event are the last of the RegisterUi-only bindings.
                MessageBus.GetInstance().RegisterUi("set_show_source", CommandDispatcher.Instance.SetShowSourceFromArgs);
                MessageBus.GetInstance().RegisterUi("add_show_control_event", CommandDispatcher.Instance.PostAddShowControlEvent);


                // The read-only queries and app-level actions switch back to Register, with no
                // RegisterUi counterpart in this method. The count and progress queries each take
                // one handler.
                MessageBus.GetInstance().Register("get_bank_count", CommandDispatcher.Instance.GetBankCount);
                MessageBus.GetInstance().Register("get_scene_count", CommandDispatcher.Instance.GetSceneCount);
                MessageBus.GetInstance().Register("get_progress", CommandDispatcher.Instance.GetProgressState);
                // get_banks_scenes has a single handler. Each query name below it is handed to
                // Register twice, first with a Dispatch…Query member and then with a Get… member,
                // so both delegates are passed under one key in the order written; keep each pair
                // together and in this order when editing.
                MessageBus.GetInstance().Register("get_banks_scenes", CommandDispatcher.Instance.DispatchQuery);
                MessageBus.GetInstance().Register("get_shows", CommandDispatcher.Instance.DispatchBankQuery);
                MessageBus.GetInstance().Register("get_shows", CommandDispatcher.Instance.GetShows);
                // Preview and canvas queries follow the same two-handler pattern, each with its
                // own Dispatch…Query member first.
                MessageBus.GetInstance().Register("get_preview_frames", CommandDispatcher.Instance.DispatchWindowQuery);
                MessageBus.GetInstance().Register("get_preview_frames", CommandDispatcher.Instance.GetPreviewFrames);
                MessageBus.GetInstance().Register("get_canvas_preview", CommandDispatcher.Instance.DispatchPreviewQuery);
                MessageBus.GetInstance().Register("get_canvas_preview", CommandDispatcher.Instance.GetCanvasPreview);
                // The strip and library animation preview queries also take a pair of handlers
                // each, registered in the same order as the pairs above.
                MessageBus.GetInstance().Register("get_strip_animation_preview", CommandDispatcher.Instance.DispatchCanvasQuery);
                MessageBus.GetInstance().Register("get_strip_animation_preview", CommandDispatcher.Instance.GetStripAnimationPreview);
                MessageBus.GetInstance().Register("get_library_animation_preview", CommandDispatcher.Instance.DispatchStripQuery);
                MessageBus.GetInstance().Register("get_library_animation_preview", CommandDispatcher.Instance.GetLibraryAnimationPreview);
                // get_screenshot follows the same pairing of a Dispatch…Query member with its Get…
                // member.
                MessageBus.GetInstance().Register("get_screenshot", CommandDispatcher.Instance.DispatchLibraryQuery);
                MessageBus.GetInstance().Register("get_screenshot", CommandDispatcher.Instance.GetScreenshot);
                
                // Crash dialog closing, application quit and the crash dialog state query are
                // single Register bindings, unlike the paired queries above.
                MessageBus.GetInstance().Register("close_crash_dialog", CommandDispatcher.Instance.CloseCrashDialog);
                MessageBus.GetInstance().Register("quit_app", CommandDispatcher.Instance.QuitApp);
                MessageBus.GetInstance().Register("is_crash_dialog_open", CommandDispatcher.Instance.GetCrashDialogState);
                // The dialog type query and dialog closing are handled here through Register,
                // while answering a dialog was bound earlier through RegisterUi.
                MessageBus.GetInstance().Register("get_open_dialog_type", CommandDispatcher.Instance.GetOpenDialogType);
                MessageBus.GetInstance().Register("close_dialog", CommandDispatcher.Instance.CloseDialog);
                // The three pointer keys are bound to the Post* members named here, one member per
                // key.
                MessageBus.GetInstance().Register("pointer_down", CommandDispatcher.Instance.PostLayoutUpdate);
                MessageBus.GetInstance().Register("pointer_move", CommandDispatcher.Instance.PostStateUpdate);
                MessageBus.GetInstance().Register("pointer_up", CommandDispatcher.Instance.PostSettingsUpdate);
                // get_window_position uses the same Dispatch…Query then Get… pairing as the other
                // queries.
                MessageBus.GetInstance().Register("get_window_position", CommandDispatcher.Instance.DispatchPositionQuery);
                MessageBus.GetInstance().Register("get_window_position", CommandDispatcher.Instance.GetWindowPosition);

            // This console line comes right before the final bindings, so its appearance in the
            // output shows that registration reached get_controls.
            Console.WriteLine("!!! MCP: Registering get_controls !!!");
            // get_controls ends the method with one more query pair, the dispatch member first and
            // GetControls second.
            MessageBus.GetInstance().Register("get_controls", CommandDispatcher.Instance.DispatchControlsQuery);
            MessageBus.GetInstance().Register("get_controls", CommandDispatcher.Instance.GetControls);

            }
            
        }
