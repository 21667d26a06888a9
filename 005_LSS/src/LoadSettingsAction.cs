/*
 * Reads the settings XML file from the INI directory and pushes its values into the MainViewModel
 * passed in as parent; StartupTask is an alias for this class. It first resets three fields of the
 * rendering machine's default state, then opens the file and returns without applying anything
 * else if that fails. Each top-level child element is matched by name. Most values are gathered
 * into locals that start at built-in defaults and are assigned to parent only after the whole file
 * is read. The unittest path, running counter, custom colors and debug flag go to parent as soon
 * as they are read. Frame-rate and preview values are then corrected, the workspace path is kept
 * only for recognised extensions, and update dates are parsed with fallbacks.
 */
global using StartupTask = LoadSettingsAction;
using System;

/// <summary>
/// Command that loads the application settings from the settings file.
/// </summary>
public sealed class LoadSettingsAction : CommandBase2
{
    public override string TypeName => "LoadSettings";
    public override string DisplayName => "Load settings";
    public override string GenerateDescription(MainViewModel parent) => DisplayName;
    public override ActionKind ActionType => ActionKind.Edit;

    public override CommandBase2 Clone()
    {
        LoadSettingsAction action = new();
        action.Copy(this);

        return action;
    }

    /// <summary>
    /// Execute command
    /// </summary>
    /// <param name="parent">
    /// parent
    /// </param>
    public override void Execute(MainViewModel parent)
    {
        // The rendering default is cloned, changed and assigned back before the file is opened, so
        // this reset takes effect even when loading stops at the Open check.
        ClipState state = parent.RenderingMachine.DefaultRC.CloneState();

        state.sourceIndex = MainViewModel.DefaultTimelineLength;
        state.sourceSubIndex = MainViewModel.DefaultTimelineLength;
        state.zoomLevel = MainViewModel.DefaultPreviewRate;

        parent.RenderingMachine.DefaultRC = state;

        // Paths

        string settings_file = parent.Paths.IniDirectory + FenbeRa.FileUtils.FilePaths.Fix(@"\settings.xml");

        // Stays empty unless a workspace element supplies a path; an empty path fails the
        // extension check below, which clears the workspace.
        string workspace_path = "";

        // MRU list for the workspaces
        Avalonia.Collections.AvaloniaList<string> mru_paths = new Avalonia.Collections.AvaloniaList<string>();

        // Settings

        bool main_top_bars = true;   // default: enabled
        bool shows_grid = false;     // default: disabled (!)
        bool edit_mode = true;       // default: enabled
        // These locals start from MainViewModel constants rather than from parent's current
        // properties and are assigned unconditionally later, so any setting missing from the file
        // resets that property to its constant.
        bool new_design = MainViewModel.AllowMultiSelect;

        bool show_top_panel_for_main_window = false;                     // default: disabled
        bool show_top_panel_for_mapping_window = false;                  // default: disabled
        bool show_top_panel_for_strip_scene_window = false;              // default: disabled
        bool show_top_panel_for_video_scene_window = false;              // default: disabled
        bool show_top_panel_for_multi_scene_window = false;              // default: disabled

        int output_fps = 0;
        int video_preview_size = 0;
        int video_preview_fps = 0;

        bool prioritize_top_layers = true; // default: enabled

        ReplacingAnimationMode2 replacing_animation_mode = MainViewModel.DefaultViewMode;
        SplitAnimationMode2 split_animation_mode = MainViewModel.DefaultScreenMode;
        bool is_stripscene_preview_enabled = MainViewModel.EnableDebugOverlay;

        bool display_scene_preview_in_show = MainViewModel.ShowRulers;

        FenbeRa.Performance.ColorRGBW effect_foreground_color = MainViewModel.DefaultAccentColor;
        FenbeRa.Performance.ColorRGBW effect_background_color = MainViewModel.DefaultDarkColor;
        FenbeRa.Performance.ColorRGBW selected_effect_color = MainViewModel.DefaultHighlightColor;
        FenbeRa.Performance.ColorRGBW wave_color = MainViewModel.DefaultSelectionColor;
        bool is_enabled_music_preview = true; // default: true
        // The latency default depends on the platform: the Windows player constant on Windows, the
        // macOS player constant on macOS, and 300 milliseconds otherwise.
        int music_playback_latency_ms = OperatingSystem.IsWindows()
            ? LSS.GUI.Timelines.WavePlayerWindows.DefaultLatencyMs
            : OperatingSystem.IsMacOS()
                ? LSS.GUI.Timelines.WavePlayerMacOS.DefaultLatencyMs
                : 300; // default: 300
        // Defaults for the mcp element; each one stays in force for any attribute the element
        // lacks, and all of them stay when the element is absent.
        int mcp_port = 47650;
        McpBindMode2 mcp_bind = McpBindMode2.Localhost;
        string mcp_token = "";
        bool mcp_allow_read = true;
        bool mcp_allow_control = true;
        bool mcp_allow_exit = false;
        bool mcp_enabled = false;

        bool result;

        // updates
        string new_available_version = "";
        string new_version_release_date = "";
        string last_new_version_window_show_date = "";
        string last_show_server_version = "";

        FenbeRa.Xml.XmlLoadFile xfile = new FenbeRa.Xml.XmlLoadFile();
        FenbeRa.Xml.XmlLoadingContext xl_context = new FenbeRa.Xml.XmlLoadingContext();

        // When Open fails the method returns here, so nothing after this point is applied and
        // xfile.Close is not reached.
        result = xfile.Open(settings_file, "settings", xl_context);
        if (!result)
            return;

        System.Xml.XmlNode root = xfile.RootNode;

        // Each child is tested against every name with separate ifs, so at most one branch matches
        // a node. When an element name repeats, later values read overwrite earlier ones, while
        // recent workspaces and custom colors accumulate.
        foreach (System.Xml.XmlNode r in root.ChildNodes)
        {
            if (r.Name == "workspace")
            {
                FenbeRa.Xml.XmlUtils.GetNodeAttribute(r, "path", out workspace_path);
            }

            if (r.Name == "recentWorkspaces")
            {
                foreach (System.Xml.XmlNode n in r.ChildNodes)
                {
                    // Comments, whitespace and other non-element nodes are skipped, as are
                    // elements not named workspace.
                    if (n.NodeType != System.Xml.XmlNodeType.Element)
                        continue;

                    if (n.Name != "workspace")
                        continue;

                    string path;
                    // Entries without a path attribute, or whose path is blank, are dropped;
                    // duplicates are kept in file order.
                    result = FenbeRa.Xml.XmlUtils.GetNodeAttribute(n, "path", out path);
                    if (result == false)
                        continue;

                    if (String.IsNullOrWhiteSpace(path))
                        continue;

                    mru_paths.Add(path);
                }
            }

            if (r.Name == "unittest")
            {
                string path = "";
                // The unittest path is written to parent immediately, and only when the attribute
                // is present.
                if (FenbeRa.Xml.XmlUtils.GetNodeAttribute(r, "path", out path))
                    parent.Paths.UnittestPath = path;
            }

            if (r.Name == "shownTopPanels")
            {
                // These five top-panel flags are read straight into their locals, and the lookup
                // result is not checked.
                FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "mainWindow",
                    value: out show_top_panel_for_main_window);

                FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "mappingWindow",
                    value: out show_top_panel_for_mapping_window);

                FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "stripSceneWindow",
                    value: out show_top_panel_for_strip_scene_window);

                FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "videoSceneWindow",
                    value: out show_top_panel_for_video_scene_window);

                FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "multiSceneWindow",
                    value: out show_top_panel_for_multi_scene_window);

                bool x;
                // The next four flags, by contrast, replace their defaults only when the attribute
                // lookup succeeds.
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                        xml_node: r,
                        name: "showTopBars",
                        value: out x))
                {
                    main_top_bars = x;
                }

                bool g;
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "showsGrid",
                    value: out g))
                {
                    shows_grid = g;
                }

                bool e;
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "editMode",
                    value: out e))
                {
                    edit_mode = e;
                }

                bool v;
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "useNewDesign",
                    value: out v))
                {
                    new_design = v;
                }
            }

            if (r.Name == "logs")
            {
                long value;
                // The stored counter is incremented on load, so runningCounter="41" yields
                // RunningCounter 42; the accepted range is 0 to Int64.MaxValue.
                if (FenbeRa.Xml.XmlUtils.GetInt64Attribute(
                        xml_node: r,
                        name: "runningCounter",
                        value_min: 0,
                        value_max: System.Int64.MaxValue,
                        value: out value))
                {
                    parent.Info.RunningCounter = value + 1;
                }
            }

            if (r.Name == "rendering")
            {
                // The three rendering values are read with a lower bound of 0. A zero, whether
                // read from the file or left at its initial value, is replaced by a default after
                // the loop.
                FenbeRa.Xml.XmlUtils.GetInt32Attribute(
                    xml_node: r,
                    name: "outputFPS",
                    value_min: 0,
                    value_max: System.Int32.MaxValue,
                    value: out output_fps);

                FenbeRa.Xml.XmlUtils.GetInt32Attribute(
                    xml_node: r,
                    name: "videoPreviewSize",
                    value_min: 0,
                    value_max: System.Int32.MaxValue,
                    value: out video_preview_size);

                FenbeRa.Xml.XmlUtils.GetInt32Attribute(
                    xml_node: r,
                    name: "videoPreviewFPS",
                    value_min: 0,
                    value_max: System.Int32.MaxValue,
                    value: out video_preview_fps);
            }

            if (r.Name == "editor")
            {
                FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "prioritizeTopLayers",
                    value: out prioritize_top_layers);
            }

            if (r.Name == "stripSceneSettings")
            {
                int new_mode;
                // Enum attributes come back as the underlying int and are cast to the enum type;
                // each mode changes only when parsing succeeds.
                if (FenbeRa.Xml.XmlUtils.GetEnumAttribute(
                        xml_node: r,
                        name: "replacingAnimationMode",
                        enum_type: typeof(ReplacingAnimationMode2),
                        result: out new_mode))
                {
                    replacing_animation_mode = (ReplacingAnimationMode2)new_mode;
                }

                int new_mode_2;
                if (FenbeRa.Xml.XmlUtils.GetEnumAttribute(
                        xml_node: r,
                        name: "splitAnimationMode",
                        enum_type: typeof(SplitAnimationMode2),
                        result: out new_mode_2))
                {
                    split_animation_mode = (SplitAnimationMode2)new_mode_2;
                }

                bool dummy;
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                        xml_node: r,
                        name: "isStripScenePreviewEnabled",
                        value: out dummy))
                {
                    is_stripscene_preview_enabled = dummy;
                }
            }

            if (r.Name == "show")
            {
                bool dummy;
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "displayScenePreviewInShow",
                    value: out dummy))
                {
                    display_scene_preview_in_show = dummy;
                }
                // Each color replaces its default only when the RGBW attribute loads.
                if (FenbeRa.Xml.XmlUtils.GetColorRGBWAttribute(
                    xml_node: r,
                    name: "effectForegroundColor",
                    rgbw: out FenbeRa.Performance.ColorRGBW efc))
                {
                    effect_foreground_color = efc;
                }
                // The attribute name is matched exactly as spelled here; a file with any other
                // spelling keeps the default background color.
                if (FenbeRa.Xml.XmlUtils.GetColorRGBWAttribute(
                    xml_node: r,
                    name: "effectBakgroundColor",
                    rgbw: out FenbeRa.Performance.ColorRGBW ebc))
                {
                    effect_background_color = ebc;
                }
                if (FenbeRa.Xml.XmlUtils.GetColorRGBWAttribute(
                    xml_node: r,
                    name: "selectedEffectColor",
                    rgbw: out FenbeRa.Performance.ColorRGBW sec))
                {
                    selected_effect_color = sec;
                }

                if (FenbeRa.Xml.XmlUtils.GetColorRGBWAttribute(
                    xml_node: r,
                    name: "waveColor",
                    rgbw: out FenbeRa.Performance.ColorRGBW wc))
                {
                    wave_color = wc;
                }

                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                    xml_node: r,
                    name: "enableMusicPreview",
                    value: out bool new_ise_miep))
                {
                    is_enabled_music_preview = new_ise_miep;
                }

                // Latency accepts the full Int32 range, including negative values, and is applied
                // without clamping.
                if (FenbeRa.Xml.XmlUtils.GetInt32Attribute(
                    xml_node: r,
                    name: "musicPlaybackLatencyMs",
                    value_min: Int32.MinValue,
                    value_max: Int32.MaxValue,
                    value: out int new_music_playback_latency_ms))
                {
                    music_playback_latency_ms = new_music_playback_latency_ms;
                }
            }

            if (r.Name == "customColors")
            {
                // Each child that yields a color is appended to parent.CustomColors right away.
                // The list is not cleared first, and children that fail to load are skipped.
                foreach (System.Xml.XmlNode n in r.ChildNodes)
                {
                    FenbeRa.Performance.ColorRGBW rgbw = new FenbeRa.Performance.ColorRGBW();

                    if (FenbeRa.Xml.XmlUtils.TryToLoadRGBWColor(n, "color", ref rgbw))
                    {
                        parent.CustomColors.Add(rgbw);
                    }
                }
            }

            if (r.Name == "debug")
            {
                bool value;
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(
                        xml_node: r,
                        name: "presenterTiming",
                        value: out value))
                {
                    // The debug flag goes to parent directly.
                    parent.DebugPresenterTiming = value;
                }
            }

            if (r.Name == "mcp")
            {
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(r, "enabled", out bool en))
                    mcp_enabled = en;
                // The port is read across the full Int32 range and later applied unchanged.
                if (FenbeRa.Xml.XmlUtils.GetInt32Attribute(
                        r, "port",
                        Int32.MinValue, Int32.MaxValue,
                        out int port))
                    mcp_port = port;
                // Only the exact value network selects Network; any other bind value, including an
                // empty one, selects Localhost.
                if (FenbeRa.Xml.XmlUtils.GetNodeAttribute(r, "bind", out string b))
                    mcp_bind = b == "network" ? McpBindMode2.Network : McpBindMode2.Localhost;
                if (FenbeRa.Xml.XmlUtils.GetNodeAttribute(r, "token", out string t))
                    mcp_token = t;
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(r, "allowReadOnly", out bool ar))
                    mcp_allow_read = ar;
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(r, "allowControl", out bool ac))
                    mcp_allow_control = ac;
                if (FenbeRa.Xml.XmlUtils.GetBoolAttribute(r, "allowApplicationExit", out bool ax))
                    mcp_allow_exit = ax;
            }

            if (r.Name == "appinfo")
            {
                // Update details are stored as raw strings here and parsed after the loop.
                if (FenbeRa.Xml.XmlUtils.GetNodeAttribute(r, "new_available_version", out string av))
                    new_available_version = av;
                if (FenbeRa.Xml.XmlUtils.GetNodeAttribute(r, "new_version_release_date", out string vrd))
                    new_version_release_date = vrd;
                if (FenbeRa.Xml.XmlUtils.GetNodeAttribute(r, "last_new_version_window_shown_date", out string lnvwsd))
                    last_new_version_window_show_date = lnvwsd;
                if (FenbeRa.Xml.XmlUtils.GetNodeAttribute(r, "last_shown_server_version", out string lssv))
                    last_show_server_version = lssv;
            }
        }

        // Zero means unset: outputFPS="0" or a missing attribute becomes
        // MainViewModel.DefaultFrameRate, and the same holds for preview size and preview rate.
        if (output_fps == 0) output_fps = MainViewModel.DefaultFrameRate;
        if (video_preview_size == 0) video_preview_size = MainViewModel.DefaultTimelineLength;
        if (video_preview_fps == 0) video_preview_fps = MainViewModel.DefaultPreviewRate;

        // A second pass raises anything still below 1 to 1, so each of the three values is at
        // least 1 whether it was read or defaulted.
        if (output_fps < 1) output_fps = 1;
        if (video_preview_size < 1) video_preview_size = 1;
        if (video_preview_fps < 1) video_preview_fps = 1;

        // The buffered settings are assigned from here on, after the file has been fully read.
        parent.OutputFPS = output_fps;
        parent.VideoPreviewSize = video_preview_size;
        parent.VideoPreviewFPS = video_preview_fps;

        parent.PrioritizeTopLayers = prioritize_top_layers;
        parent.ReplacingAnimationMode = replacing_animation_mode;
        parent.SplitAnimationMode = split_animation_mode;
        parent.IsStripScenePreviewEnabled = is_stripscene_preview_enabled;

        parent.IsEnabledMusicPreview = is_enabled_music_preview;
        parent.MusicPlaybackLatencyMs = music_playback_latency_ms;

        parent.DisplayScenePreviewInShow = display_scene_preview_in_show;
        parent.EffectForegroundColor = effect_foreground_color;
        parent.EffectBackgroundColor = effect_background_color;
        parent.SelectedEffectColor = selected_effect_color;
        parent.WaveColor = wave_color;

        parent.IsMainTopBarsVisible = main_top_bars;
        parent.ShowsGrid = shows_grid;
        parent.EditMode = edit_mode;
        parent.UseNewDesign = new_design;

        parent.McpEnabled = mcp_enabled;
        parent.McpPort = mcp_port;
        parent.McpBindMode = mcp_bind;
        parent.McpToken = mcp_token;
        parent.McpAllowReadOnly = mcp_allow_read;
        parent.McpAllowControl = mcp_allow_control;
        parent.McpAllowApplicationExit = mcp_allow_exit;

        FenbeRa.SystemUtils.EZLogger.Info("Load settings " + settings_file);

        // process MRU list
        string ext = System.IO.Path.GetExtension(workspace_path);
        // With a recognised extension the workspace path and its directory are set; otherwise both
        // are cleared. The recent list is assigned in either case.
        if (ext == ".ls2" || ext == ".ls4")
        {
            parent.Paths.WorkspacePath = workspace_path;
            parent.Paths.WorkspaceDirectoryPath = System.IO.Path.GetDirectoryName(workspace_path);
            parent.Paths.RecentWorkspaceFiles = mru_paths;
        }
        else
        {
            parent.Paths.WorkspacePath = "";
            parent.Paths.WorkspaceDirectoryPath = "";
            parent.Paths.RecentWorkspaceFiles = mru_paths;
        }

        parent.IsTopPanelForMainWindowShown = show_top_panel_for_main_window;
        parent.IsTopPanelForMappingWindowShown = show_top_panel_for_mapping_window;
        parent.IsTopPanelForStripSceneWindowShown = show_top_panel_for_strip_scene_window;
        parent.IsTopPanelForVideoSceneWindowShown = show_top_panel_for_video_scene_window;
        parent.IsTopPanelForMultiSceneWindowShown = show_top_panel_for_multi_scene_window;

        // parse updates
        if (String.IsNullOrWhiteSpace(new_available_version))
        {
            // A blank available version falls back to the product version of the running
            // application.
            new_available_version = parent.Info.ProductVersion;
        }
        parent.NewAvailableVersion = new_available_version;

        // The release date falls back to DateTime.Now when it is missing or fails TryParse, which
        // uses the current culture's formats.
        if (!String.IsNullOrWhiteSpace(new_version_release_date))
        {
            DateTime dummy;
            if (DateTime.TryParse(
                new_version_release_date,
                out dummy))
            {
                parent.NewVersionReleaseDate = dummy;
            }
            else
            {
                parent.NewVersionReleaseDate = DateTime.Now;
            }
        }
        else
        {
            parent.NewVersionReleaseDate = DateTime.Now;
        }

        // Unlike the release date, a missing or unparsable last-shown date leaves parent's
        // existing value untouched.
        if (!String.IsNullOrWhiteSpace(last_new_version_window_show_date))
        {
            DateTime dummy;
            if (DateTime.TryParse(
                last_new_version_window_show_date,
                out dummy))
            {
                parent.LastNewVersionWindowShownDate = dummy;
            }
        }
        // A blank server version likewise leaves parent's value as it was.
        if (!String.IsNullOrWhiteSpace(last_show_server_version))
        {
            parent.LastShownServerVersion = last_show_server_version;
        }

        // Reached only on the successful path; the early return after a failed Open skips it.
        xfile.Close();

        return;
    }
}
