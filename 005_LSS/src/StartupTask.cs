/*
 * Loads user preferences from settings.xml in the ini directory and applies them to the shared
 * ActionContext when the command executes. Execute first resets the rendering machine's default
 * render state. It then fills locals with defaults and walks the root's child elements by name.
 * After the loop it writes the collected values to the context, raising frame rates and preview
 * size to at least 1. A few values (unit-test path, running counter, custom colors,
 * presenter-timing flag) go straight to the context during the walk. If the file cannot be opened,
 * Execute returns after the render-state reset and leaves every other context setting as it was.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using System.Xml;
using System.IO;
using FenbeRa.Xml;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Performance;
using LSS.GUI.Timelines;
using Avalonia.Collections;

/// <summary>
/// Declares no fields of its own: identity and presentation come from the property overrides, and
/// all work happens in Execute.
/// </summary>
public sealed class StartupTask : IEditCommand
{
	#region Public Properties
	public override string TypeName
	{
		get
		{
			// Fixed type key, separate from the human-readable DisplayName below.
			return "LoadSettings";
		}
	}

	public override string DisplayName
	{
		get
		{
			return "Load settings";
		}
	}

	/// <summary>
	/// Ignores the context and returns the fixed display name, so every instance describes itself
	/// the same way.
	/// </summary>
	public override string GenerateDescription(ActionContext context)
	{
		return DisplayName;
	}

	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Edit;
		}
	}

	public override IEditCommand Clone()
	{
		// A fresh instance receives inherited state through Copy; this class adds nothing further
		// to copy.
		StartupTask result = new StartupTask();
		result.Copy(this);
		return result;
	}
	#endregion

	#region Public Members
	public override void Execute(ActionContext context)
	{
		// Works on a clone and assigns it back, so the render state is replaced as a whole. This
		// runs before the settings file is opened, so it takes effect even when loading fails.
		RenderState2 renderState = context.RenderingMachine.DefaultRC.Clone();
		renderState.FirstPixel = ActionContext.DefaultPreviewSize;
		renderState.LastPixel = ActionContext.DefaultPreviewSize;
		renderState.Repeat = ActionContext.DefaultPreviewFps;
		context.RenderingMachine.DefaultRC = renderState;

		// These locals keep their defaults when an element or attribute is absent; for the three
		// rendering integers, zero means "not set" and is replaced after the loop.
		string workspacePath = "";
		int outputFPS = 0;
		int videoPreviewSize = 0;
		int videoPreviewFPS = 0;
		bool prioritizeTopLayers = true;

		bool isTopPanelForMainWindowShown = false;
		bool isTopPanelForMappingWindowShown = false;
		bool isTopPanelForStripSceneWindowShown = false;
		bool isTopPanelForVideoSceneWindowShown = false;
		bool isTopPanelForMultiSceneWindowShown = false;
		bool showTopBars = true;
		bool showsGrid = false;
		bool editMode = true;
		bool useNewDesign = ActionContext.DefaultUseNewDesign;

		// Fallback of 300 ms, replaced by the platform player's default on Windows or macOS; a
		// musicPlaybackLatencyMs attribute in the show element overrides either.
		int musicPlaybackLatencyMs = 300;
		if (OperatingSystem.IsWindows())
			musicPlaybackLatencyMs = WavePlayerWindows.DefaultLatencyMs;
		else if (OperatingSystem.IsMacOS())
			musicPlaybackLatencyMs = WavePlayerMacOS.DefaultLatencyMs;

		ColorRGBW waveColor = ActionContext.DefaultWaveColor;
		ColorRGBW effectForegroundColor = ActionContext.DefaultEffectForegroundColor;
		ColorRGBW effectBackgroundColor = ActionContext.DefaultEffectBackgroundColor;
		ColorRGBW selectedEffectColor = ActionContext.DefaultSelectedEffectColor;
		ReplaceMode replacingAnimationMode = ActionContext.DefaultReplacingAnimationMode;
		SplitMode splitAnimationMode = ActionContext.DefaultSplitAnimationMode;
		bool isEnabledMusicPreview = true;
		bool displayScenePreviewInShow = ActionContext.DefaultDisplayScenePreview;

		AvaloniaList<string> recentWorkspaceFiles = new AvaloniaList<string>();
		long runningCounter = 0;

		string newAvailableVersion = "";
		string newVersionReleaseDate = "";
		string lastNewVersionWindowShownDate = "";
		string lastShownServerVersion = "";

		XmlLoadFile file;

		XmlLoadingContext lc;

		string filePath = context.Paths.IniDirectory + FilePaths.Fix(@"\settings.xml");

		file = new XmlLoadFile();

		lc = new XmlLoadingContext();

		// On failure nothing below runs, so the context keeps its previous values and Close is
		// never reached.
		if (!file.Open(filePath, "settings", lc))
			return;

		XmlNode node = file.RootNode;
		// Names are tested with separate ifs, not else-if. If an element name repeats, scalar
		// values from the later element win, while recent workspaces and custom colors accumulate
		// across all of them.
		foreach (XmlNode subnode in node.ChildNodes)
		{
			if (subnode.Name == "workspace")
			{
				XmlUtils.GetNodeAttribute(subnode, "path", out workspacePath);
			}

			if (subnode.Name == "recentWorkspaces")
			{
				foreach (XmlNode workspaceNode in subnode.ChildNodes)
				{
					string path;
					// Skips non-element nodes, other element names and blank paths, so the recent
					// list holds only non-blank paths, in file order.
					if (workspaceNode.NodeType == XmlNodeType.Element &&
						workspaceNode.Name == "workspace" &&
						XmlUtils.GetNodeAttribute(workspaceNode, "path", out path) &&
						!string.IsNullOrWhiteSpace(path))
					{
						recentWorkspaceFiles.Add(path);
					}
				}
			}

			if (subnode.Name == "unittest")
			{
				string unittestPath = "";
				if (XmlUtils.GetNodeAttribute(subnode, "path", out unittestPath))
				{
					context.Paths.UnittestPath = unittestPath;
				}
			}

            if (subnode.Name == "shownTopPanels")
            {
				// These five flags are assigned straight from the out parameter, whereas the
				// guarded reads below change a local only when the read succeeds.
				XmlUtils.GetBoolAttribute(subnode, "mainWindow", out isTopPanelForMainWindowShown);
				XmlUtils.GetBoolAttribute(subnode, "mappingWindow", out isTopPanelForMappingWindowShown);
				XmlUtils.GetBoolAttribute(subnode, "stripSceneWindow", out isTopPanelForStripSceneWindowShown);
				XmlUtils.GetBoolAttribute(subnode, "videoSceneWindow", out isTopPanelForVideoSceneWindowShown);
				XmlUtils.GetBoolAttribute(subnode, "multiSceneWindow", out isTopPanelForMultiSceneWindowShown);

				if (XmlUtils.GetBoolAttribute(subnode, "showTopBars", out bool readShowTopBars))
					showTopBars = readShowTopBars;

				if (XmlUtils.GetBoolAttribute(subnode, "showsGrid", out bool readShowsGrid))
					showsGrid = readShowsGrid;

				if (XmlUtils.GetBoolAttribute(subnode, "editMode", out bool readEditMode))
					editMode = readEditMode;

				if (XmlUtils.GetBoolAttribute(subnode, "useNewDesign", out bool readUseNewDesign))
					useNewDesign = readUseNewDesign;
			}

			if (subnode.Name == "logs")
			{
				// The stored count is incremented before it reaches the context, e.g. 41 in the
				// file gives 42 for this run; nothing is set when the read fails.
				if (XmlUtils.GetInt64Attribute(subnode, "runningCounter", 0, long.MaxValue, out runningCounter))
					context.Info.RunningCounter = runningCounter + 1;
			}

			if (subnode.Name == "rendering")
			{
				XmlUtils.GetInt32Attribute(subnode, "outputFPS", 0, int.MaxValue, out outputFPS);
				XmlUtils.GetInt32Attribute(subnode, "videoPreviewSize", 0, int.MaxValue, out videoPreviewSize);
				XmlUtils.GetInt32Attribute(subnode, "videoPreviewFPS", 0, int.MaxValue, out videoPreviewFPS);
			}

			if (subnode.Name == "editor")
			{
				XmlUtils.GetBoolAttribute(subnode, "prioritizeTopLayers", out prioritizeTopLayers);
			}

			if (subnode.Name == "stripSceneSettings")
			{
				int intValue;
				// Enum values come back as int and are cast to the mode type; a failed read leaves
				// the ActionContext default.
				if (XmlUtils.GetEnumAttribute(subnode, "replacingAnimationMode", typeof(ReplaceMode), out intValue))
					replacingAnimationMode = (ReplaceMode)intValue;

				if (XmlUtils.GetEnumAttribute(subnode, "splitAnimationMode", typeof(SplitMode), out intValue))
					splitAnimationMode = (SplitMode)intValue;
			}

			if (subnode.Name == "show")
			{
				if (XmlUtils.GetBoolAttribute(subnode, "displayScenePreviewInShow", out bool readDisplayScenePreviewInShow))
					displayScenePreviewInShow = readDisplayScenePreviewInShow;

				if (XmlUtils.GetColorRGBWAttribute(subnode, "effectForegroundColor", out ColorRGBW readEffectForegroundColor))
					effectForegroundColor = readEffectForegroundColor;

				if (XmlUtils.GetColorRGBWAttribute(subnode, "effectBakgroundColor", out ColorRGBW readEffectBackgroundColor))
					effectBackgroundColor = readEffectBackgroundColor;

				if (XmlUtils.GetColorRGBWAttribute(subnode, "selectedEffectColor", out ColorRGBW readSelectedEffectColor))
					selectedEffectColor = readSelectedEffectColor;

				if (XmlUtils.GetColorRGBWAttribute(subnode, "waveColor", out ColorRGBW readWaveColor))
					waveColor = readWaveColor;

				if (XmlUtils.GetBoolAttribute(subnode, "enableMusicPreview", out bool readIsEnabledMusicPreview))
					isEnabledMusicPreview = readIsEnabledMusicPreview;

				// Unlike the rendering values, this read accepts the full int range, negatives
				// included.
				if (XmlUtils.GetInt32Attribute(subnode, "musicPlaybackLatencyMs", int.MinValue, int.MaxValue, out int readMusicPlaybackLatencyMs))
					musicPlaybackLatencyMs = readMusicPlaybackLatencyMs;
			}

			if (subnode.Name == "customColors")
			{
				foreach (System.Xml.XmlNode colorNode in subnode.ChildNodes)
				{
					// A new color per child, so a failed load never carries over a previous entry;
					// successful loads are appended to the existing CustomColors without clearing
					// it.
					ColorRGBW newColor = new ColorRGBW();

					if (XmlUtils.TryToLoadRGBWColor(colorNode, "color", ref newColor))
						context.CustomColors.Add(newColor);
				}
			}

			if (subnode.Name == "debug")
			{
				if (XmlUtils.GetBoolAttribute(subnode, "presenterTiming", out bool debugPresenterTiming))
					context.DebugPresenterTiming = debugPresenterTiming;
			}

			if (subnode.Name == "appinfo")
			{
				if (XmlUtils.GetNodeAttribute(subnode, "new_available_version", out string readNewAvailableVersion))
					newAvailableVersion = readNewAvailableVersion;

				if (XmlUtils.GetNodeAttribute(subnode, "new_version_release_date", out string readNewVersionReleaseDate))
					newVersionReleaseDate = readNewVersionReleaseDate;

				if (XmlUtils.GetNodeAttribute(subnode, "last_new_version_window_shown_date", out string readLastNewVersionWindowShownDate))
					lastNewVersionWindowShownDate = readLastNewVersionWindowShownDate;

				if (XmlUtils.GetNodeAttribute(subnode, "last_shown_server_version", out string readLastShownServerVersion))
					lastShownServerVersion = readLastShownServerVersion;
			}
		}

		// Zero is swapped for the ActionContext default, then anything still below 1 becomes 1: 0
		// gives the default, -3 gives 1, 30 stays 30.
		if (outputFPS == 0)
			outputFPS = ActionContext.DefaultOutputFps;

		if (videoPreviewSize == 0)
			videoPreviewSize = ActionContext.DefaultPreviewSize;

		if (videoPreviewFPS == 0)
			videoPreviewFPS = ActionContext.DefaultPreviewFps;

		if (outputFPS < 1)
			outputFPS = 1;

		if (videoPreviewSize < 1)
			videoPreviewSize = 1;

		if (videoPreviewFPS < 1)
			videoPreviewFPS = 1;

		context.OutputFPS = outputFPS;
		context.VideoPreviewSize = videoPreviewSize;
		context.VideoPreviewFPS = videoPreviewFPS;
		context.PrioritizeTopLayers = prioritizeTopLayers;
		context.ReplacingAnimationMode = replacingAnimationMode;
		context.SplitAnimationMode = splitAnimationMode;
		context.IsEnabledMusicPreview = isEnabledMusicPreview;
		context.MusicPlaybackLatencyMs = musicPlaybackLatencyMs;
		context.DisplayScenePreviewInShow = displayScenePreviewInShow;
		context.EffectForegroundColor = effectForegroundColor;
		context.EffectBackgroundColor = effectBackgroundColor;
		context.SelectedEffectColor = selectedEffectColor;
		context.WaveColor = waveColor;
		context.IsMainTopBarsVisible = showTopBars;
		context.ShowsGrid = showsGrid;
		context.EditMode = editMode;
		context.UseNewDesign = useNewDesign;

		// Logged once the main values are applied, before the workspace, top-panel and version
		// fields are set; the following braces only open a scope block.
		EZLogger.Info("Load settings " + filePath);
		{
			// Load all settings.
			string ext = Path.GetExtension(workspacePath);

			// Only a path whose extension is exactly .ls2 or .ls4 is kept; the comparison is
			// case-sensitive, so .LS2 is rejected and both workspace paths are cleared. The recent
			// list is applied in either branch.
			if (ext == ".ls2" || ext == ".ls4")
			{
				context.Paths.WorkspacePath = workspacePath;
				context.Paths.WorkspaceDirectoryPath = Path.GetDirectoryName(workspacePath);
				context.Paths.RecentWorkspaceFiles = recentWorkspaceFiles;
			}
			else
			{
				context.Paths.WorkspacePath = "";
				context.Paths.WorkspaceDirectoryPath = "";
				context.Paths.RecentWorkspaceFiles = recentWorkspaceFiles;
			}

			context.IsTopPanelForMainWindowShown = isTopPanelForMainWindowShown;
			context.IsTopPanelForMappingWindowShown = isTopPanelForMappingWindowShown;
			context.IsTopPanelForStripSceneWindowShown = isTopPanelForStripSceneWindowShown;
			context.IsTopPanelForVideoSceneWindowShown = isTopPanelForVideoSceneWindowShown;
			context.IsTopPanelForMultiSceneWindowShown = isTopPanelForMultiSceneWindowShown;

			// A blank or missing stored version falls back to the running product's version.
			if (string.IsNullOrWhiteSpace(newAvailableVersion))
				newAvailableVersion = context.Info.ProductVersion;

			context.NewAvailableVersion = newAvailableVersion;

			// A missing or unparseable release date becomes the current time, e.g. an empty
			// attribute yields DateTime.Now.
			if (!string.IsNullOrWhiteSpace(newVersionReleaseDate))
			{
				if (DateTime.TryParse(newVersionReleaseDate, out DateTime v))
					context.NewVersionReleaseDate = v;
				else
					context.NewVersionReleaseDate = DateTime.Now;
			}
			else
				context.NewVersionReleaseDate = DateTime.Now;

			// Unlike the release date, a missing or unparseable value leaves the context's
			// previous date unchanged.
			if (!string.IsNullOrWhiteSpace(lastNewVersionWindowShownDate))
			{
				if (DateTime.TryParse(lastNewVersionWindowShownDate, out DateTime v))
					context.LastNewVersionWindowShownDate = v;
			}

			// A blank value leaves the context's previous server version in place.
			if (!string.IsNullOrWhiteSpace(lastShownServerVersion))
				context.LastShownServerVersion = lastShownServerVersion;

			// Reached only when Open succeeded.
			file.Close();
		}
	}
	#endregion
}
