/*
 * Builds a fixed lookup table that maps command-id strings to ChannelLabels objects, one per
 * remote-UI command. The table is built once, the first time the class is used: the initializer
 * evaluates one entry after another, calling Create with an id string, a description string and a
 * list of parameter names. Create fills a fresh ChannelLabels through three setters and hands it
 * back, and the dictionary stores it under the bracketed key. The only state is the Commands
 * dictionary, and callers read entries by key through it. Apart from that first access, which
 * triggers construction, the code requires no particular order of calls.
 */
using System.Collections.Generic;

/// <summary>
/// Catalog of every remote-UI command the server supports, keyed by command id.
/// Each entry holds the command id, a description and its parameter names.
/// </summary>
public static class CommandRegistry
{
    /// <summary>
    /// The index-initializer syntax (["key"] = value) goes through the dictionary's indexer setter,
    /// not Add, so a repeated key does not throw: the later entry silently replaces the earlier
    /// one. Keys use the default string comparer, which is ordinal and case-sensitive.
    /// Commands["select_scene"] returns the entry whose list holds bank_index and scene_index,
    /// while Commands["Select_Scene"] throws KeyNotFoundException, so use TryGetValue for ids that
    /// come from outside. readonly only stops the field from being reassigned; callers can still
    /// add or remove entries. Dictionary enumeration order is not guaranteed, so do not rely on the
    /// listing order below.
    /// </summary>
    public static readonly Dictionary<string, ChannelLabels> Commands =
        new Dictionary<string, ChannelLabels>
        {
            ["set_execution_mode"] = Create(
                "set_execution_mode",
                "Global execution-mode switch (Commands default / Mouse for GUI-click testing).",
                new List<string> { "mode" }),
            ["select_bank"] = Create(
                "select_bank",
                "Command-mode implementation (default): drives the real SelectBank command.",
                new List<string> { "bank_index" }),
            ["select_scene"] = Create(
                "select_scene",
                "Command-mode implementation (default): drives the real SelectScene command.",
                new List<string> { "bank_index", "scene_index" }),
            ["unselect_scene"] = Create(
                "unselect_scene",
                "Command-mode implementation (default): drives the real SelectScene command with sceneIndex -1 (unselect).",
                new List<string> { "bank_index" }),
            ["select_show"] = Create(
                "select_show",
                "Command-mode implementation (default): drives the real SelectShow command.",
                new List<string> { "show_index" }),
            ["select_strip"] = Create(
                "select_strip",
                "Command-mode: strip / mapping selection + editor tool selection.",
                new List<string> { "strip_index" }),
            ["unselect_strip"] = Create(
                "unselect_strip",
                "",
                new List<string> { "strip_index" }),
            ["unselect_all_strips"] = Create(
                "unselect_all_strips",
                "",
                new List<string> { }),
            ["select_strip_points"] = Create(
                "select_strip_points",
                "",
                new List<string> { "point_index" }),
            ["select_editor_tool"] = Create(
                "select_editor_tool",
                "select_editor_tool maps a tool name to the real SelectEditorTool command type.",
                new List<string> { "tool" }),
            ["select_grid"] = Create(
                "select_grid",
                "",
                new List<string> { "grid_index" }),
            ["select_mapping"] = Create(
                "select_mapping",
                "",
                new List<string> { "mapping_index" }),
            ["select_dmx_item"] = Create(
                "select_dmx_item",
                "",
                new List<string> { "dmx_index" }),
            ["select_me_output"] = Create(
                "select_me_output",
                "",
                new List<string> { "output_index" }),
            ["select_me_output_strip"] = Create(
                "select_me_output_strip",
                "Command-mode: select an Ethernet output strip / a strip segment (WriteLock + MultiCommand, GUI-copy).",
                new List<string> { "output_index", "strip_index" }),
            ["select_strip_segment"] = Create(
                "select_strip_segment",
                "",
                new List<string> { "segment_index", "strip_index" }),
            ["select_artnet_device"] = Create(
                "select_artnet_device",
                "",
                new List<string> { "device_index" }),
            ["select_device_detail_mode"] = Create(
                "select_device_detail_mode",
                "",
                new List<string> { "mode" }),
            ["select_selection_group"] = Create(
                "select_selection_group",
                "Command-mode: strip-scene / video / multiscene / library selection + show controls.",
                new List<string> { "group_index" }),
            ["select_video_element"] = Create(
                "select_video_element",
                "",
                new List<string> { "element_index" }),
            ["select_multiscene_scene"] = Create(
                "select_multiscene_scene",
                "",
                new List<string> { "scene_index" }),
            ["select_multiscene_bank"] = Create(
                "select_multiscene_bank",
                "",
                new List<string> { "bank_index" }),
            ["select_multiscene_layer"] = Create(
                "select_multiscene_layer",
                "",
                new List<string> { "layer_index" }),
            ["select_lib_group"] = Create(
                "select_lib_group",
                "",
                new List<string> { "group_index" }),
            ["pause_show"] = Create(
                "pause_show",
                "",
                new List<string> { }),
            ["toggle_show_repeat"] = Create(
                "toggle_show_repeat",
                "",
                new List<string> { "mode" }),
            ["add_strip_points"] = Create(
                "add_strip_points",
                "Command-mode: strip editor drawing/manipulation + timeline editing.",
                new List<string> { "object_index", "strip_index", "x", "y" }),
            ["add_strip_segment"] = Create(
                "add_strip_segment",
                "Command-mode: create strip segments / vertical lines directly (no pointer simulation).",
                new List<string> { "strip_index", "x1", "x2", "y1", "y2" }),
            ["add_vert_lines"] = Create(
                "add_vert_lines",
                "",
                new List<string> { "num_of_leds", "num_of_lines", "strip_index", "x1", "x2", "y1", "y2" }),
            ["remove_strip_points"] = Create(
                "remove_strip_points",
                "",
                new List<string> { "object_index", "point_index", "strip_index" }),
            ["remove_strip_segments"] = Create(
                "remove_strip_segments",
                "",
                new List<string> { "object_index", "strip_index" }),
            ["timeline_set_duration"] = Create(
                "timeline_set_duration",
                "Timeline editing: operate on the currently selected show's timeline.",
                new List<string> { "duration" }),
            ["timeline_add_marker"] = Create(
                "timeline_add_marker",
                "",
                new List<string> { "time" }),
            ["timeline_insert_track"] = Create(
                "timeline_insert_track",
                "",
                new List<string> { "line" }),
            ["set_live_brightness"] = Create(
                "set_live_brightness",
                "Command-mode: live settings + grids CRUD.",
                new List<string> { "value" }),
            ["set_live_red"] = Create(
                "set_live_red",
                "",
                new List<string> { "value" }),
            ["set_live_green"] = Create(
                "set_live_green",
                "",
                new List<string> { "value" }),
            ["set_live_blue"] = Create(
                "set_live_blue",
                "",
                new List<string> { "value" }),
            ["set_live_white"] = Create(
                "set_live_white",
                "",
                new List<string> { "value" }),
            ["set_live_speed"] = Create(
                "set_live_speed",
                "",
                new List<string> { "value" }),
            ["set_live_fade_duration"] = Create(
                "set_live_fade_duration",
                "",
                new List<string> { "value" }),
            ["toggle_grids"] = Create(
                "toggle_grids",
                "",
                new List<string> { "on" }),
            ["remove_grid"] = Create(
                "remove_grid",
                "",
                new List<string> { "grid_index" }),
            ["set_strip_scene_name"] = Create(
                "set_strip_scene_name",
                "Command-mode: scene/video/multi scene rename, video element remove, selection-group CRUD, sound.",
                new List<string> { "name" }),
            ["set_video_scene_name"] = Create(
                "set_video_scene_name",
                "",
                new List<string> { "name" }),
            ["set_multi_scene_name"] = Create(
                "set_multi_scene_name",
                "",
                new List<string> { "name" }),
            ["remove_video_element"] = Create(
                "remove_video_element",
                "",
                new List<string> { "element_index" }),
            ["remove_selection_group"] = Create(
                "remove_selection_group",
                "",
                new List<string> { "group_index" }),
            ["rename_selection_group"] = Create(
                "rename_selection_group",
                "",
                new List<string> { "group_index", "name" }),
            ["play_sound"] = Create(
                "play_sound",
                "",
                new List<string> { "path" }),
            ["stop_sound"] = Create(
                "stop_sound",
                "",
                new List<string> { }),
            ["mcp_enabled"] = Create(
                "mcp_enabled",
                "Command-mode: MCP server settings + library group CRUD.",
                new List<string> { "enabled" }),
            ["mcp_port"] = Create(
                "mcp_port",
                "",
                new List<string> { "port" }),
            ["mcp_token"] = Create(
                "mcp_token",
                "",
                new List<string> { "token" }),
            ["mcp_allow_control"] = Create(
                "mcp_allow_control",
                "",
                new List<string> { "allow" }),
            ["mcp_allow_read_only"] = Create(
                "mcp_allow_read_only",
                "",
                new List<string> { "allow" }),
            ["remove_lib_group"] = Create(
                "remove_lib_group",
                "",
                new List<string> { "group_index" }),
            ["rename_lib_group"] = Create(
                "rename_lib_group",
                "",
                new List<string> { "group_index", "name" }),
            ["show_lib_group"] = Create(
                "show_lib_group",
                "",
                new List<string> { "group_index" }),
            ["hide_lib_group"] = Create(
                "hide_lib_group",
                "",
                new List<string> { "group_index" }),
            ["remove_mapping"] = Create(
                "remove_mapping",
                "Command-mode: mapping CRUD (remove mapping, remove/move DMX item).",
                new List<string> { "mapping_index" }),
            ["remove_dmx_item"] = Create(
                "remove_dmx_item",
                "",
                new List<string> { "address" }),
            ["move_dmx_item"] = Create(
                "move_dmx_item",
                "",
                new List<string> { "address", "new_address" }),
            ["timeline_remove_marker"] = Create(
                "timeline_remove_marker",
                "Command-mode: timeline editing (operates on selected show's timeline) + global preview time.",
                new List<string> { "index" }),
            ["timeline_delete_track"] = Create(
                "timeline_delete_track",
                "",
                new List<string> { "line" }),
            ["timeline_set_interval_type"] = Create(
                "timeline_set_interval_type",
                "",
                new List<string> { "type" }),
            ["set_preview_time"] = Create(
                "set_preview_time",
                "",
                new List<string> { "time" }),
            ["set_strip_name"] = Create(
                "set_strip_name",
                "Command-mode: strip properties (rename, reorder, brightness/glow/density) + rename bank.",
                new List<string> { "name", "strip_index" }),
            ["move_strip"] = Create(
                "move_strip",
                "",
                new List<string> { "new_index", "strip_index" }),
            ["set_max_brightness"] = Create(
                "set_max_brightness",
                "",
                new List<string> { "strip_index", "value" }),
            ["set_glow_size"] = Create(
                "set_glow_size",
                "",
                new List<string> { "strip_index", "value" }),
            ["set_preview_density"] = Create(
                "set_preview_density",
                "",
                new List<string> { "strip_index", "value" }),
            ["rename_bank"] = Create(
                "rename_bank",
                "",
                new List<string> { "bank_index", "name" }),
            ["set_strip_scene_duration"] = Create(
                "set_strip_scene_duration",
                "Command-mode: scene durations + multi-scene layer CRUD.",
                new List<string> { "duration" }),
            ["apply_library_animation"] = Create(
                "apply_library_animation",
                "Applies a library animation to a strip of the strip scene open for edit. Target by group/animation name or index, and strip_index.",
                new List<string> { "group_index", "animation_index", "group_name", "animation_name", "strip_index" }),
            ["set_video_scene_duration"] = Create(
                "set_video_scene_duration",
                "Sets the duration (ms) of the video scene open for edit. Errors if no scene is open.",
                new List<string> { "duration" }),
            ["remove_multiscene_layer"] = Create(
                "remove_multiscene_layer",
                "",
                new List<string> { "layer_index" }),
            ["move_multiscene_layer"] = Create(
                "move_multiscene_layer",
                "",
                new List<string> { "new_index", "orig_index" }),
            ["select_anim_point"] = Create(
                "select_anim_point",
                "Command-mode: anim point / header tab selection + SD card selection.",
                new List<string> { "point_index" }),
            ["select_header_tab"] = Create(
                "select_header_tab",
                "",
                new List<string> { "tab_index" }),
            ["select_sd_card_file"] = Create(
                "select_sd_card_file",
                "",
                new List<string> { "file_index" }),
            ["select_sd_card_scene"] = Create(
                "select_sd_card_scene",
                "",
                new List<string> { "scene_index" }),
            ["select_sd_card_show"] = Create(
                "select_sd_card_show",
                "",
                new List<string> { "show_index" }),
            ["select_sd_card_bank"] = Create(
                "select_sd_card_bank",
                "",
                new List<string> { "bank_index" }),
            ["export_bank_to_sd_card"] = Create(
                "export_bank_to_sd_card",
                "export_bank_to_sd_card: GUI SDCardView.OnExportBankToSDCard -> vm.AssignBank(vm.SelectedBank).",
                new List<string> { "bank_index" }),
            ["clear_sd_card"] = Create(
                "clear_sd_card",
                "clear_sd_card: GUI SDCardView.OnClearSDCard -> vm.Clear().",
                new List<string> {}),
            ["unselect_sd_card_file"] = Create(
                "unselect_sd_card_file",
                "unselect_sd_card_file: GUI SDCardView.OnSlotPointerPressed ctrl-toggle branch.",
                new List<string> { "file_index" }),
            ["export_sd_card_ln2"] = Create(
                "export_sd_card_ln2",
                "export_sd_card_ln2 / export_sd_card_ldm: exact copy of GUI SDCardsWindow.OnExportLN2 / OnExportLDM -> ExportingToFilesWindow dialog.",
                new List<string> {}),
            ["export_sd_card_ldm"] = Create(
                "",
                "",
                new List<string> {}),
            ["flip_x"] = Create(
                "flip_x",
                "",
                new List<string> {}),
            ["flip_y"] = Create(
                "flip_y",
                "",
                new List<string> {}),
            ["invert_direction"] = Create(
                "invert_direction",
                "",
                new List<string> {}),
            ["move_strip_points"] = Create(
                "move_strip_points",
                "",
                new List<string> { "dx", "dy", "object_index", "point_index", "strip_index" }),
            ["insert_strip_point"] = Create(
                "insert_strip_point",
                "",
                new List<string> { "object_index", "point_index", "strip_index", "x", "y" }),
            ["join_strip_segments"] = Create(
                "join_strip_segments",
                "",
                new List<string> { "object_index1", "object_index2", "point_index1", "point_index2", "strip_index" }),
            ["set_video_text_content"] = Create(
                "set_video_text_content",
                "Command-mode: video element operations + workspace new/save.",
                new List<string> { "element_index", "text" }),
            ["set_video_text_size"] = Create(
                "set_video_text_size",
                "",
                new List<string> { "element_index", "size" }),
            ["invert_x_video_element"] = Create(
                "invert_x_video_element",
                "",
                new List<string> { "element_index" }),
            ["invert_y_video_element"] = Create(
                "invert_y_video_element",
                "",
                new List<string> { "element_index" }),
            ["new_workspace"] = Create(
                "new_workspace",
                "",
                new List<string> {}),
            ["save_workspace"] = Create(
                "save_workspace",
                "",
                new List<string> { "path" }),
            ["play_scene"] = Create(
                "play_scene",
                "Command-mode: scene/show play/stop.",
                new List<string> { "bank_index", "scene_index" }),
            ["play_show"] = Create(
                "play_show",
                "",
                new List<string> { "from_highlight", "start_time" }),
            ["stop_show_cmd"] = Create(
                "stop_show_cmd",
                "",
                new List<string> {}),
            ["move_selection_group"] = Create(
                "move_selection_group",
                "Command-mode: selection-group move + show rename/remove.",
                new List<string> { "new_index", "orig_index" }),
            ["rename_show"] = Create(
                "rename_show",
                "",
                new List<string> { "name", "show_index" }),
            ["remove_show"] = Create(
                "remove_show",
                "",
                new List<string> { "show_index" }),
            ["remove_scene"] = Create(
                "remove_scene",
                "Command-mode: scene/strip CRUD.",
                new List<string> { "scene_index" }),
            ["add_strip"] = Create(
                "add_strip",
                "",
                new List<string> { "id", "is_analog", "name" }),
            ["remove_strip"] = Create(
                "remove_strip",
                "",
                new List<string> { "id" }),
            ["set_curve_leds"] = Create(
                "set_curve_leds",
                "Command-mode: strip curve LEDs + color-mapping select.",
                new List<string> { "num_of_points" }),
            ["select_cb_color"] = Create(
                "select_cb_color",
                "",
                new List<string> { "color" }),
            ["background_intensity"] = Create(
                "background_intensity",
                "Command-mode: background intensity.",
                new List<string> { "intensity" }),
            ["open_background"] = Create(
                "open_background",
                "Command-mode: open/close the strip editor background image (exact copy of GUI MappingWindow.OnOpenBackground / OnCloseBackground -> OpenCloseBackground).",
                new List<string> { "file_path" }),
            ["close_background"] = Create(
                "close_background",
                "",
                new List<string> {}),
            ["select_control"] = Create(
                "select_control",
                "Command-mode: select control + select Ethernet/DMX.",
                new List<string> { "control" }),
            ["select_ethernet_dmx"] = Create(
                "select_ethernet_dmx",
                "",
                new List<string> { "type" }),
            ["move_video_element"] = Create(
                "move_video_element",
                "Command-mode: move video element / move Ethernet output.",
                new List<string> { "new_index", "orig_index" }),
            ["move_me_output"] = Create(
                "move_me_output",
                "",
                new List<string> { "dest_index", "output_index" }),
            ["insert_mapping"] = Create(
                "insert_mapping",
                "Command-mode: mapping/output — add device, set IP, add output strip (LSS491 workflow).",
                new List<string> {}),
            ["change_ip_address"] = Create(
                "change_ip_address",
                "",
                new List<string> { "ip" }),
            ["add_artnet_device"] = Create(
                "add_artnet_device",
                "",
                new List<string> { "ip" }),
            ["change_artnet_device_ip"] = Create(
                "change_artnet_device_ip",
                "",
                new List<string> { "device_index", "ip" }),
            ["insert_me_output_strip"] = Create(
                "insert_me_output_strip",
                "Assigns a strip to a device output. Requires a selected mapping (open MappingWindow + select_mapping) and explicit output_index/strip_index (or selected output/strip).",
                new List<string> { "mapping_index", "output_index", "strip_index" }),
            ["change_me_output_strip_type"] = Create(
                "change_me_output_strip_type",
                "",
                new List<string> { "strip_type" }),
            ["change_output_channels"] = Create(
                "change_output_channels",
                "",
                new List<string> { "b", "g", "output_index", "r", "strip_index" }),
            ["add_lib_group"] = Create(
                "add_lib_group",
                "",
                new List<string> { "name" }),
            ["add_lib_anim"] = Create(
                "add_lib_anim",
                "",
                new List<string> { "group_index", "name", "type" }),
            ["library_import"] = Create(
                "library_import",
                "Command-mode: library import/export (exact copy of GUI AnimationLibrary import/export handlers).",
                new List<string> { "file_path" }),
            ["library_export"] = Create(
                "library_export",
                "",
                new List<string> { "file_path" }),
            ["add_video_element"] = Create(
                "add_video_element",
                "Adds a video element to the video scene open for edit. With file_path it attaches an MJPEG (AVI) video source (IGMjpeg); without it adds an empty IGImages layer.",
                new List<string> { "file_path" }),
            ["add_video_scene"] = Create(
                "add_video_scene",
                "Command-mode: add a video scene (exact copy of GUI MainWindow.OnAddVideoSceneClick, MultiCommand + WriteLock).",
                new List<string> {}),
            ["open_video_scene_window"] = Create(
                "open_video_scene_window",
                "Command-mode: open the video scene window for the selected video scene (exact copy of GUI BankUC open).",
                new List<string> {}),
            ["open_mapping_window"] = Create(
                "open_mapping_window",
                "Opens the mapping window (needed to select a mapping before insert_me_output_strip).",
                new List<string> {}),
            ["open_strip_scene_window"] = Create(
                "open_strip_scene_window",
                "Opens the strip-scene window for the last selected strip scene (needed to apply_library_animation / edit a scene).",
                new List<string> {}),
            ["add_video_color_effect"] = Create(
                "add_video_color_effect",
                "Command-mode: add a color-effect video element (exact copy of GUI VideoSceneLayersUC.AddVideoElementDialog_ClickOk, IGColorEffect2D).",
                new List<string> {}),
            ["set_video_effect_type"] = Create(
                "set_video_effect_type",
                "Sets the color-effect type of the selected IGColorEffect2D element. Values: linear/radial/conical/rectangular (or line/circle/cone/rect). Errors if no scene/element selected or unknown type.",
                new List<string> { "effect_type" }),
            ["close_mapping_window"] = Create(
                "close_mapping_window",
                "NOT via window.Close() (the X button) which would show the save-changes message box.",
                new List<string> {}),
            ["close_video_scene_window"] = Create(
                "close_video_scene_window",
                "NOT via window.Close() (the X button) which would show the save-changes message box.",
                new List<string> {}),
            ["close_strip_scene_window"] = Create(
                "close_strip_scene_window",
                "Command-mode: close the strip scene window via \"Save & close\" (exact copy of GUI StripSceneWindow.saveAndCloseButton_OnClick -> OnSaveAndClose).",
                new List<string> {}),
            ["close_multi_scene_window"] = Create(
                "close_multi_scene_window",
                "Command-mode: close the multi scene window via \"Save & close\" (exact copy of GUI MultiSceneWindow.saveAndCloseButton_OnClick -> OnSaveAndClose).",
                new List<string> {}),
            ["answer_dialog"] = Create(
                "answer_dialog",
                "Command-mode: answer a \"Save changes?\" message box (Yes/No/Cancel) via IFullApi<ButtonResult> (same mechanism as close_crash_dialog).",
                new List<string> { "answer" }),
            ["select_anim_frame"] = Create(
                "select_anim_frame",
                "Command-mode: anim frame selection + timeline track move/insert.",
                new List<string> { "frame_index", "strip_id" }),
            ["timeline_move_track"] = Create(
                "timeline_move_track",
                "",
                new List<string> { "dst_line", "src_line" }),
            ["timeline_insert_track_cmd"] = Create(
                "timeline_insert_track_cmd",
                "",
                new List<string> { "line" }),
            ["timeline_activate"] = Create(
                "timeline_activate",
                "Command-mode: timeline activation + time-graph selection.",
                new List<string> {}),
            ["select_time_graph"] = Create(
                "select_time_graph",
                "",
                new List<string> { "event_index", "graph_address" }),
            ["timeline_move_event"] = Create(
                "timeline_move_event",
                "Command-mode: timeline event move/resize (exact copy of GUI Timeline2 event drag handlers).",
                new List<string> { "event_address", "new_line", "new_time" }),
            ["timeline_move_resize_event_line"] = Create(
                "timeline_move_resize_event_line",
                "",
                new List<string> { "event_address", "new_duration", "new_line", "new_time" }),
            ["timeline_move_resize_event"] = Create(
                "timeline_move_resize_event",
                "",
                new List<string> { "event_address", "is_time_changing", "new_duration", "new_time", "orig_duration", "orig_time" }),
            ["timeline_insert_effect"] = Create(
                "timeline_insert_effect",
                "Command-mode: timeline effect CRUD + graph editing (exact copy of GUI TimelineEditor AddTimelineEffects / RemoveTimelineEffects / ReplaceTimelineEffect and TimelineGraphEditor).",
                new List<string> { "bank_index", "duration", "line", "scene_index", "time", "update_timeline_duration" }),
            ["timeline_remove_effect"] = Create(
                "timeline_remove_effect",
                "",
                new List<string> { "event_address", "update_timeline_duration" }),
            ["timeline_replace_effect"] = Create(
                "timeline_replace_effect",
                "",
                new List<string> { "bank_index", "event_address", "scene_index" }),
            ["graph_change_bounds"] = Create(
                "graph_change_bounds",
                "",
                new List<string> { "end_type", "event_address", "graph_address", "new_end_x", "new_max_y", "new_min_y", "new_start_x", "start_type" }),
            ["graph_change_points"] = Create(
                "graph_change_points",
                "",
                new List<string> { "event_address", "graph_address", "points" }),
            ["graph_paste"] = Create(
                "graph_paste",
                "",
                new List<string> { "event_address", "graph_address", "source_graph_address" }),
            ["open_graph_window"] = Create(
                "open_graph_window",
                "",
                new List<string> { "event_address" }),
            ["close_graph_window"] = Create(
                "close_graph_window",
                "",
                new List<string> { "event_address" }),
            ["select_startup_command"] = Create(
                "select_startup_command",
                "Command-mode: startup commands + library animation operations.",
                new List<string> { "index" }),
            ["remove_startup_command"] = Create(
                "remove_startup_command",
                "",
                new List<string> { "index" }),
            ["rename_lib_anim"] = Create(
                "rename_lib_anim",
                "",
                new List<string> { "anim_index", "group_index", "name" }),
            ["remove_lib_anim"] = Create(
                "remove_lib_anim",
                "",
                new List<string> { "anim_index", "group_index" }),
            ["move_lib_anim"] = Create(
                "move_lib_anim",
                "",
                new List<string> { "dst_anim", "dst_group", "src_anim", "src_group" }),
            ["select_effects"] = Create(
                "select_effects",
                "",
                new List<string> { "tea" }),
            ["set_video_element_rect"] = Create(
                "set_video_element_rect",
                "",
                new List<string> { "element_index", "height", "width", "x", "y" }),
            ["select_graph_point"] = Create(
                "select_graph_point",
                "",
                new List<string> { "new_index", "orig_index" }),
            ["select_midi_device"] = Create(
                "select_midi_device",
                "Command-mode: controls subsystem selection/activation (MIDI, MTC, Demo, Keyboard).",
                new List<string> { "index" }),
            ["select_midi_note"] = Create(
                "select_midi_note",
                "",
                new List<string> { "note_index" }),
            ["select_mtc"] = Create(
                "select_mtc",
                "",
                new List<string> { "show_index" }),
            ["select_demo"] = Create(
                "select_demo",
                "",
                new List<string> { "demo_index" }),
            ["activate_demo"] = Create(
                "activate_demo",
                "",
                new List<string> { "activate", "demo_index" }),
            ["rename_demo"] = Create(
                "rename_demo",
                "",
                new List<string> { "demo_index", "name" }),
            ["select_keyboard_command"] = Create(
                "select_keyboard_command",
                "",
                new List<string> { "key_cmd_index" }),
            ["select_artnet_special_command"] = Create(
                "select_artnet_special_command",
                "",
                new List<string> { "index" }),
            ["select_reactivo_command"] = Create(
                "select_reactivo_command",
                "",
                new List<string> { "reactivo_cmd_index" }),
            ["select_dmxin_special_command"] = Create(
                "select_dmxin_special_command",
                "",
                new List<string> { "index" }),
            ["change_demo_selection_mode"] = Create(
                "change_demo_selection_mode",
                "",
                new List<string> { "demo_index", "mode" }),
            ["change_demo_min_duration"] = Create(
                "change_demo_min_duration",
                "",
                new List<string> { "demo_index", "duration" }),
            ["change_demo_repeat_mode"] = Create(
                "change_demo_repeat_mode",
                "",
                new List<string> { "demo_index", "mode" }),
            ["use_demo_bank"] = Create(
                "use_demo_bank",
                "",
                new List<string> { "bank_index", "demo_index", "use" }),
            ["change_dmxin_used_ethernet"] = Create(
                "change_dmxin_used_ethernet",
                "Command-mode: controls subsystem — DMXIn / MTC / Demo / MCP (simple-parameter commands).",
                new List<string> { "used_ethernet" }),
            ["change_mtc_auto_stop"] = Create(
                "change_mtc_auto_stop",
                "",
                new List<string> { "action", "delay", "show_index" }),
            ["change_mtc_time_offset"] = Create(
                "change_mtc_time_offset",
                "",
                new List<string> { "hour", "millisecond", "minute", "second", "show_index" }),
            ["use_demo_show"] = Create(
                "use_demo_show",
                "",
                new List<string> { "demo_index", "show_index", "use" }),
            ["remove_bank_from_demos"] = Create(
                "remove_bank_from_demos",
                "",
                new List<string> { "bank_index" }),
            ["remove_show_from_demos"] = Create(
                "remove_show_from_demos",
                "",
                new List<string> { "show_index" }),
            ["change_mcp_bind"] = Create(
                "change_mcp_bind",
                "",
                new List<string> { "bind_address" }),
            ["change_mcp_allow_application_exit"] = Create(
                "change_mcp_allow_application_exit",
                "",
                new List<string> { "allow" }),
            ["add_midi_note"] = Create(
                "add_midi_note",
                "Command-mode: MIDI note/control/special-command CRUD (exact copy of GUI AddMIDINoteWindow / MIDIDeviceUC / MIDINoteUC / MIDIControlChangeUC).",
                new List<string> { "channel", "is_enabled", "is_on", "number" }),
            ["change_midi_note"] = Create(
                "change_midi_note",
                "",
                new List<string> { "channel", "is_enabled", "is_on", "midi_index", "note_index", "number" }),
            ["remove_midi_note"] = Create(
                "remove_midi_note",
                "",
                new List<string> { "note_index" }),
            ["change_midi_control"] = Create(
                "change_midi_control",
                "",
                new List<string> { "channel", "control_index", "is_enabled", "number" }),
            ["add_midi_special_command"] = Create(
                "add_midi_special_command",
                "",
                new List<string> { "channel", "condition", "is_enabled", "number", "parameter" }),
            ["change_midi_special_command"] = Create(
                "change_midi_special_command",
                "",
                new List<string> { "channel", "condition", "is_enabled", "number", "parameter", "scc_index" }),
            ["remove_midi_special_command"] = Create(
                "remove_midi_special_command",
                "",
                new List<string> { "scc_index" }),
            ["select_midi_special_command"] = Create(
                "select_midi_special_command",
                "",
                new List<string> { "scc_index" }),
            ["change_artnet_address"] = Create(
                "change_artnet_address",
                "Command-mode: Artnet control change / special-command CRUD (exact copy of GUI ArtnetUC).",
                new List<string> { "net", "universe" }),
            ["change_artnet_control"] = Create(
                "change_artnet_control",
                "",
                new List<string> { "control_index", "dmx_address", "is_enabled" }),
            ["learn_artnet_control"] = Create(
                "learn_artnet_control",
                "",
                new List<string> { "control_index", "dmx_address" }),
            ["add_artnet_special_command"] = Create(
                "add_artnet_special_command",
                "",
                new List<string> { "condition", "dmx_address", "is_enabled", "parameter" }),
            ["change_artnet_special_command"] = Create(
                "change_artnet_special_command",
                "",
                new List<string> { "condition", "dmx_address", "is_enabled", "parameter", "scc_index" }),
            ["remove_artnet_special_command"] = Create(
                "remove_artnet_special_command",
                "",
                new List<string> { "artnet_index", "scc_index" }),
            ["learn_artnet_special_command"] = Create(
                "learn_artnet_special_command",
                "",
                new List<string> { "dmx_address", "scc_index" }),
            ["change_dmxin_control"] = Create(
                "change_dmxin_control",
                "Command-mode: DMXIn control change / special-command CRUD (exact copy of GUI DMXInUC).",
                new List<string> { "control_index", "dmx_address", "is_enabled" }),
            ["learn_dmxin_control"] = Create(
                "learn_dmxin_control",
                "",
                new List<string> { "control_index", "dmx_address" }),
            ["add_dmxin_special_command"] = Create(
                "add_dmxin_special_command",
                "",
                new List<string> { "condition", "dmx_address", "is_enabled", "parameter" }),
            ["change_dmxin_special_command"] = Create(
                "change_dmxin_special_command",
                "",
                new List<string> { "condition", "dmx_address", "is_enabled", "parameter", "scc_index" }),
            ["remove_dmxin_special_command"] = Create(
                "remove_dmxin_special_command",
                "",
                new List<string> { "dmx_index", "scc_index" }),
            ["learn_dmxin_special_command"] = Create(
                "learn_dmxin_special_command",
                "",
                new List<string> { "dmx_address", "scc_index" }),
            ["add_keyboard_command"] = Create(
                "add_keyboard_command",
                "Adds a keyboard binding. command_type=scene (scene_index/bank_index) or show (show_index + show_control play/stop).",
                new List<string> { "key", "is_on", "is_enabled", "command_type", "scene_index", "bank_index", "show_index", "show_control" }),
            ["change_keyboard_command"] = Create(
                "change_keyboard_command",
                "Changes a keyboard binding. Same target params as add_keyboard_command plus key_cmd_index.",
                new List<string> { "midi_index", "key_cmd_index", "key", "is_on", "is_enabled", "command_type", "scene_index", "bank_index", "show_index", "show_control" }),
            ["remove_keyboard_command"] = Create(
                "remove_keyboard_command",
                "",
                new List<string> { "key_cmd_index" }),
            ["learn_keyboard_command"] = Create(
                "learn_keyboard_command",
                "",
                new List<string> { "key", "key_cmd_index" }),
            ["add_reactivo_command"] = Create(
                "add_reactivo_command",
                "Command-mode: Reactivo command CRUD (exact copy of GUI ReactivoUC).",
                new List<string> { "condition", "is_enabled", "parameter", "trigger_index" }),
            ["change_reactivo_command"] = Create(
                "change_reactivo_command",
                "",
                new List<string> { "condition", "is_enabled", "parameter", "reactivo_cmd_index", "trigger_index" }),
            ["remove_reactivo_command"] = Create(
                "remove_reactivo_command",
                "",
                new List<string> { "reactivo_cmd_index" }),
            ["change_demo_banks"] = Create(
                "change_demo_banks",
                "Command-mode: Demo bank/show selection CRUD (exact copy of GUI DemoUC).",
                new List<string> { "demo_index", "selection" }),
            ["change_demo_shows"] = Create(
                "change_demo_shows",
                "",
                new List<string> { "demo_index", "selection" }),
            ["change_demo_duration_mode"] = Create(
                "change_demo_duration_mode",
                "",
                new List<string> { "demo_index", "mode" }),
            ["change_demo_count_of_ignored"] = Create(
                "change_demo_count_of_ignored",
                "",
                new List<string> { "count_of_ignored", "demo_index" }),
            ["activate_midi_device"] = Create(
                "activate_midi_device",
                "",
                new List<string> { "activate", "midi_device_index" }),
            ["remove_midi_device"] = Create(
                "remove_midi_device",
                "",
                new List<string> { "midi_index" }),
            ["change_midi_device"] = Create(
                "change_midi_device",
                "",
                new List<string> { "device_name" }),
            ["change_demo_max_duration"] = Create(
                "change_demo_max_duration",
                "",
                new List<string> { "demo_index", "duration" }),
            ["change_mtc_device"] = Create(
                "change_mtc_device",
                "",
                new List<string> { "device_name", "show_index" }),
            ["mtc_play_show"] = Create(
                "mtc_play_show",
                "",
                new List<string> { "start_time" }),
            ["change_lssremote_enabled"] = Create(
                "change_lssremote_enabled",
                "",
                new List<string> { "enabled" }),
            ["change_reactivo_device"] = Create(
                "change_reactivo_device",
                "",
                new List<string> { "device_index" }),
            ["change_reactivo_active"] = Create(
                "change_reactivo_active",
                "",
                new List<string> { "active" }),
            ["add_demo"] = Create(
                "add_demo",
                "",
                new List<string> { "name" }),
            ["remove_demo"] = Create(
                "remove_demo",
                "",
                new List<string> { "demo_index" }),
            ["change_dmxin_dmx_address"] = Create(
                "change_dmxin_dmx_address",
                "",
                new List<string> { "dmx_address" }),
            ["mtc_stop_show"] = Create(
                "mtc_stop_show",
                "",
                new List<string> { "stop_time" }),
            ["add_selection_group"] = Create(
                "add_selection_group",
                "Command-mode: add a selection group (exact copy of GUI SelectionGroupsUC.AddGroupDialog_NameChanged, MultiCommand + WriteLock).",
                new List<string> { "name" }),
            ["insert_dmx_item"] = Create(
                "insert_dmx_item",
                "Command-mode: insert a DMX item (exact copy of GUI DMXUC.insertDMXUC_OnClick, MultiCommand + WriteLock).",
                new List<string> { "dmx_address" }),
            ["remove_artnet_device"] = Create(
                "remove_artnet_device",
                "Command-mode: remove an Art-Net device (exact copy of GUI ArtNetMappingUC.OnRemoveDevice, MultiCommand + WriteLock).",
                new List<string> { "device_index" }),
            ["insert_artnet_strip"] = Create(
                "insert_artnet_strip",
                "Command-mode: insert a strip into an Art-Net device (exact copy of GUI ArtNetMappingUC drag insert, MultiCommand + WriteLock).",
                new List<string> { "device_index", "strip_id" }),
            ["add_startup_command"] = Create(
                "add_startup_command",
                "Command-mode: add a startup command (exact copy of GUI StartupCommandsWindow.addCommand_OnClick, MultiCommand + WriteLock).",
                new List<string> {}),
            ["change_startup_command"] = Create(
                "change_startup_command",
                "Command-mode: change a startup command (exact copy of GUI StartupCommandUC combobox handler, ChangeStartupCommand + WriteLock).",
                new List<string> { "command_index" }),
            ["add_scene_command"] = Create(
                "add_scene_command",
                "Command-mode: add a scene start/end command (exact copy of GUI SceneStartCommandsWindow.addCommand_OnClick, MultiCommand + WriteLock).",
                new List<string> { "bank_index", "location", "scene_index" }),
            ["remove_scene_command"] = Create(
                "remove_scene_command",
                "Command-mode: remove scene start/end commands (exact copy of GUI SceneStartCommandsWindow.removeCommand_OnClick, MultiCommand + WriteLock).",
                new List<string> { "bank_index", "location", "scene_index" }),
            ["add_grid"] = Create(
                "add_grid",
                "Command-mode: add a grid (exact copy of GUI SETAddCartensianGrid.GenerateCmdOfCreateCartesianGrid, AddGrid + MultiCommand).",
                new List<string> { "grid_type" }),
            ["change_grid"] = Create(
                "change_grid",
                "Command-mode: change grid bounds (exact copy of GUI SETResizeGrid.Move, ChangeGrid + WriteLock).",
                new List<string> { "grid_index", "x1", "x2", "y1", "y2" }),
            ["add_multiscene_layer"] = Create(
                "add_multiscene_layer",
                "Command-mode: add a multi-scene layer (exact copy of GUI MultiSceneLayersUC add-layer, AddMultiSceneLayer + MultiCommand).",
                new List<string> { "bank_index", "scene_index" }),
            ["set_show_source"] = Create(
                "set_show_source",
                "Sets a show's synchronizer source (clock/audio/mtc). audio requires file_path (absolute WAV). Errors on unsupported source or missing audio path.",
                new List<string> { "show_index", "source", "file_path", "audio_path" }),
            ["add_show_control_event"] = Create(
                "add_show_control_event",
                "Command-mode: play/stop a show via a ShowControl command (exact behavior of Commands/Shows/ShowControl.cs, WriteLock).",
                new List<string> { "control_type", "repeat", "show_index", "start_time" }),
            ["get_banks_scenes"] = Create(
                "get_banks_scenes",
                "",
                new List<string> { "all", "bounds" }),
            ["get_shows"] = Create(
                "get_shows",
                "",
                new List<string> { }),
            ["get_preview_frames"] = Create(
                "get_preview_frames",
                "width, height, target (\"scene\"/\"show\"), scene_index, bank_index, show_index.",
                new List<string> { }),
            ["get_canvas_preview"] = Create(
                "get_canvas_preview",
                "Params: window (\"mapping\"/\"video_scene\"/\"strip_scene\"/\"multi_scene\"/\"preview\"), width, height, time (ms).",
                new List<string> { }),
            ["get_strip_animation_preview"] = Create(
                "get_strip_animation_preview",
                "Params: strip_id, rel_time (0..1, default 0.5), width, height.",
                new List<string> { }),
            ["get_library_animation_preview"] = Create(
                "get_library_animation_preview",
                "Params: group_index, anim_index, width, height.",
                new List<string> { }),
            ["get_screenshot"] = Create(
                "get_screenshot",
                "Params: window (\"main\"/\"preview\"/\"mapping\"/\"video_scene\"/\"strip_scene\"/\"multi_scene\"), width, height, time.",
                new List<string> { }),
            ["pointer_down"] = Create(
                "pointer_down",
                "",
                new List<string> { }),
            ["pointer_move"] = Create(
                "pointer_move",
                "",
                new List<string> { }),
            ["pointer_up"] = Create(
                "pointer_up",
                "",
                new List<string> { }),
            ["get_window_position"] = Create(
                "get_window_position",
                "",
                new List<string> { }),
            ["get_controls"] = Create(
                "get_controls",
                "",
                new List<string> { }),
        };

    /// <summary>
    /// Used only by the Commands initializer above, once per entry, while the type initializer
    /// runs. If any step inside it throws at that point, the exception surfaces to the first caller
    /// of CommandRegistry as a TypeInitializationException, and the class stays unusable for the
    /// rest of the process. The three arguments come from the caller positionally, so it matters
    /// which one comes first: the command id, then the description text, then the parameter-name
    /// list. The id is a separate argument from the dictionary key the caller writes in brackets,
    /// and this method never sees that key.
    /// </summary>
    private static ChannelLabels Create(string name, string description, List<string> parameters)
    {
        // Each call builds a new ChannelLabels through its parameterless constructor. As a result,
        // every dictionary value is its own object, and no two keys share an instance created
        // here.
        ChannelLabels command = new ChannelLabels();
        // The first Create argument goes in here unchanged. In most entries it repeats the
        // bracketed key, but this code neither reads the key nor compares the two.
        command.SetPrimary(name);
        // The description goes in unchanged, and many entries pass an empty string here. Some
        // entries, such as get_preview_frames, get_canvas_preview and get_screenshot, leave the
        // parameter list empty and spell out their parameter names in this text instead, for
        // example "width, height, time". A caller that needs those names has to read them from the
        // description, not from the list.
        command.SetSecondary(description);
        // The list reference is passed through as is, with no copy made here. Each entry in the
        // initializer builds its own new List, so this code never gives two commands the same
        // list. The list may be empty, as for pause_show, stop_sound or new_workspace, and its
        // order is whatever the entry wrote: mostly alphabetical, but apply_library_animation and
        // add_keyboard_command list their names in a different order.
        command.SetTags(parameters);
        // The filled object goes back to the initializer, which stores it under the bracketed key.
        // With a duplicate key, that store would replace an object returned by an earlier call.
        return command;
    }
}
