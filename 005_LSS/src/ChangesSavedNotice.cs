/*
 * Writes the application's settings to settings.xml in the ini directory when run as a control
 * command. Execute reads each value from the ActionContext and builds one child element per
 * settings group under a "settings" root, in a fixed order. Each group is appended to the root as
 * soon as it is filled. Scalar values become attributes through ToString, the two strip scene
 * modes are stored as integers and colors as hex strings. If the save file cannot be initialised,
 * the method returns before building anything; otherwise it closes the save file and logs the
 * path.
 */
global using SaveSettingsAction = ChangesSavedNotice;
using System;
using System.Collections.Generic;
using System.Xml;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using FenbeRa.FileUtils;

public sealed class ChangesSavedNotice : IEditCommand
{
    public override String TypeName
    {
        get
        {
            return "SaveSettings";
        }
    }

    public override String DisplayName
    {
        get { return "Save settings"; }
    }

    /// <summary>
    /// The description ignores appData and is always the fixed display name.
    /// </summary>
    public override String GenerateDescription(ActionContext appData)
    {
        return DisplayName;
    }

    /// <summary>
    /// Marked as a control action, unlike point edits, which report ActionKind.Edit.
    /// </summary>
    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Control;
        }
    }


    public override void Execute(ActionContext appData)
    {
        // The file name carries its own leading separator and goes through FilePaths.Fix before it
        // is appended to IniDirectory by plain string concatenation.
        String fname = appData.Paths.IniDirectory + FilePaths.Fix("\\settings.xml");

        XmlSaveFile saveFile = new XmlSaveFile();
        XmlElement root;
        // When Init fails, Execute returns with no element built and no log entry; root is only
        // usable after a successful Init.
        if (!saveFile.Init("settings", out root, fname, new XmlSavingContext()))
            return;

        var workspaceElem = saveFile.XmlDoc.CreateElement("workspace");
        // The current workspace path is stored as the path attribute of a top-level workspace
        // element, separate from the recent list below.
        XmlUtils.AppendAttribute(saveFile.XmlDoc, workspaceElem, "path", appData.Paths.SaveWorkspacePath);
        root.AppendChild(workspaceElem);

        var recentWorkspaces = appData.Paths.RecentWorkspaceFiles;
        var recentWorkspacesElem = saveFile.XmlDoc.CreateElement("recentWorkspaces");
        // Recent paths are de-duplicated without regard to case, and blank or whitespace-only
        // entries are dropped; the first occurrence keeps its place. For example, "A.ws", "",
        // "a.WS", "B.ws" yields two workspace children, A.ws and B.ws. An empty list still
        // produces an empty recentWorkspaces element.
        var seenRecentWorkspacePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string path in recentWorkspaces)
        {
            var normalizedPath = path;

            if (String.IsNullOrWhiteSpace(normalizedPath))
                continue;

            if (!seenRecentWorkspacePaths.Add(normalizedPath))
                continue;

            var recentWorkspaceElem = saveFile.XmlDoc.CreateElement("workspace");
            XmlUtils.AppendAttribute(
                saveFile.XmlDoc,
                recentWorkspaceElem,
                "path",
                normalizedPath);
            recentWorkspacesElem.AppendChild(recentWorkspaceElem);
        }
        root.AppendChild(recentWorkspacesElem);

        // Besides the per-window top panel flags, this element also carries top bar visibility,
        // grid display, edit mode and the new-design switch. Each value is written with ToString,
        // so its text form depends on the property's type.
        XmlElement shownTopPanelsElem = saveFile.XmlDoc.CreateElement("shownTopPanels");
        XmlUtils.AppendAttribute(saveFile.XmlDoc, shownTopPanelsElem, "mainWindow"
            , appData.IsTopPanelForMainWindowShown.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, shownTopPanelsElem, "mappingWindow"
            , appData.IsTopPanelForMappingWindowShown.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, shownTopPanelsElem, "stripSceneWindow"
            , appData.IsTopPanelForStripSceneWindowShown.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, shownTopPanelsElem, "videoSceneWindow"
            , appData.IsTopPanelForVideoSceneWindowShown.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, shownTopPanelsElem, "multiSceneWindow"
            , appData.IsTopPanelForMultiSceneWindowShown.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, shownTopPanelsElem, "showTopBars"
            , appData.IsMainTopBarsVisible.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, shownTopPanelsElem, "showsGrid"
            , appData.ShowsGrid.ToString());
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            shownTopPanelsElem,
            "editMode",
            appData.EditMode.ToString());
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            shownTopPanelsElem,
            "useNewDesign",
            appData.UseNewDesign.ToString());
        root.AppendChild(shownTopPanelsElem);

        XmlElement logsElem = saveFile.XmlDoc.CreateElement("logs");
        XmlUtils.AppendAttribute(saveFile.XmlDoc, logsElem, "runningCounter", appData.Info.RunningCounter.ToString());
        root.AppendChild(logsElem);

        XmlElement renderingElem = saveFile.XmlDoc.CreateElement("rendering");
        XmlUtils.AppendAttribute(saveFile.XmlDoc, renderingElem, "outputFPS", appData.OutputFPS.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, renderingElem, "videoPreviewSize", appData.VideoPreviewSize.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, renderingElem, "videoPreviewFPS", appData.VideoPreviewFPS.ToString());
        root.AppendChild(renderingElem);

        XmlElement editorElem = saveFile.XmlDoc.CreateElement("editor");
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            editorElem,
            "prioritizeTopLayers",
            appData.PrioritizeTopLayers.ToString());
        root.AppendChild(editorElem);

        XmlElement stripSceneSettingsElem = saveFile.XmlDoc.CreateElement("stripSceneSettings");
        // Both strip scene modes are cast to int before formatting, so the file holds their
        // numeric values rather than their names; renumbering those enum members changes what a
        // saved number refers to.
        XmlUtils.AppendAttribute(saveFile.XmlDoc, stripSceneSettingsElem, "replacingAnimationMode"
            , ((int)appData.ReplacingAnimationMode).ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, stripSceneSettingsElem, "splitAnimationMode"
            , ((int)appData.SplitAnimationMode).ToString());
        root.AppendChild(stripSceneSettingsElem);

        XmlElement showElem = saveFile.XmlDoc.CreateElement("show");
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            showElem,
            "displayScenePreviewInShow",
            appData.DisplayScenePreviewInShow.ToString());
        // The show colors go through ToRGBWHexStr, while the custom colors below are written by
        // XmlUtils.SaveRGBWColor.
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            showElem,
            "waveColor",
            appData.WaveColor.ToRGBWHexStr());
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            showElem,
            "selectedEffectColor",
            appData.SelectedEffectColor.ToRGBWHexStr());
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            showElem,
            "effectForegroundColor",
            appData.EffectForegroundColor.ToRGBWHexStr());
        // The attribute key is used exactly as spelled here; changing it changes the key under
        // which this color lands in the file.
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            showElem,
            "effectBakgroundColor",
            appData.EffectBackgroundColor.ToRGBWHexStr());
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            showElem,
            "enableMusicPreview",
            appData.IsEnabledMusicPreview.ToString());
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            showElem,
            "musicPlaybackLatencyMs",
            appData.MusicPlaybackLatencyMs.ToString());
        root.AppendChild(showElem);

        XmlElement customColorsElem = saveFile.XmlDoc.CreateElement("customColors");

        // One color child is created per custom color, in the collection's enumeration order; with
        // no custom colors an empty customColors element is still appended.
        foreach (var color in appData.CustomColors)
        {
            var elem = saveFile.XmlDoc.CreateElement("color");

            XmlUtils.SaveRGBWColor(saveFile.XmlDoc, elem, color);

            customColorsElem.AppendChild(elem);
        }

        root.AppendChild(customColorsElem);

        XmlElement debugElem = saveFile.XmlDoc.CreateElement("debug");
        XmlUtils.AppendAttribute(
            saveFile.XmlDoc,
            debugElem,
            "presenterTiming",
            appData.DebugPresenterTiming.ToString());
        root.AppendChild(debugElem);

        // MCP: any bind mode other than Network is saved as "local".
        XmlElement mcpElem = saveFile.XmlDoc.CreateElement("mcp");
        // Port and the permission flags are written with ToString, and the token is written as the
        // string from McpToken.
        XmlUtils.AppendAttribute(saveFile.XmlDoc, mcpElem, "enabled", appData.McpEnabled.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, mcpElem, "port", appData.McpPort.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, mcpElem, "bind", appData.McpBindMode == McpBindMode2.Network ? "network" : "local");
        XmlUtils.AppendAttribute(saveFile.XmlDoc, mcpElem, "token", appData.McpToken);
        XmlUtils.AppendAttribute(saveFile.XmlDoc, mcpElem, "allowReadOnly", appData.McpAllowReadOnly.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, mcpElem, "allowControl", appData.McpAllowControl.ToString());
        XmlUtils.AppendAttribute(saveFile.XmlDoc, mcpElem, "allowApplicationExit", appData.McpAllowApplicationExit.ToString());
        root.AppendChild(mcpElem);

        XmlElement appInfoElem = saveFile.XmlDoc.CreateElement("appinfo");

        // Version and new_available_version are always written; the three attributes after them
        // appear only when their source value is present.
        XmlUtils.AppendAttribute(saveFile.XmlDoc, appInfoElem
            , "version", appData.Info.ProductVersion);

        XmlUtils.AppendAttribute(saveFile.XmlDoc, appInfoElem
            , "new_available_version", appData.NewAvailableVersion);

        // A null date leaves the attribute out entirely; a present date is written as four-digit
        // year, month and day joined by hyphens, with no time part.
        if (appData.NewVersionReleaseDate != null)
        {
            XmlUtils.AppendAttribute(saveFile.XmlDoc, appInfoElem
            , "new_version_release_date", appData.NewVersionReleaseDate.Value.ToString("yyyy-MM-dd"));
        }

        if (appData.LastNewVersionWindowShownDate != null)
        {
            XmlUtils.AppendAttribute(saveFile.XmlDoc, appInfoElem
            , "last_new_version_window_shown_date", appData.LastNewVersionWindowShownDate.Value.ToString("yyyy-MM-dd"));
        }

        // Unlike new_available_version, this attribute is skipped when the value is null or empty.
        if (!String.IsNullOrEmpty(appData.LastShownServerVersion))
        {
            XmlUtils.AppendAttribute(saveFile.XmlDoc, appInfoElem,
                "last_shown_server_version", appData.LastShownServerVersion);
        }

        root.AppendChild(appInfoElem);


        // Close runs only after every group has been appended to root.
        saveFile.Close();

        EZLogger.Info("Save settings " + fname);
    }

}
