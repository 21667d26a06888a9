/*
 * Writes the application's settings from MainViewModel into settings.xml under the configured ini
 * directory, as a control-kind command. Execute opens the file with Init and returns without
 * writing anything if that fails. It then appends one child element per settings group under the
 * root element, closes the file, and logs the path. Booleans and numbers are written with
 * ToString, the strip-scene animation modes as integers, and colors as RGBW hex strings.
 */
using System;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.FileUtils;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

public sealed class SaveSettingsAction : CommandBase2
{
  public override string TypeName
  {
    get
    {
      return "SaveSettings";
    }
  }

  public override string DisplayName
  {
    get
    {
      return "Save settings";
    }
  }

  /// <summary>
  /// The description ignores the settings and is always the fixed display name.
  /// </summary>
  public override string GenerateDescription(MainViewModel appSettings)
  {
    return DisplayName;
  }

  public override ActionKind ActionType
  {
    get
    {
      return ActionKind.Control;
    }
  }

  public override void Execute(MainViewModel appSettings)
  {
    // Member access binds tighter than +, so Fix applies only to the "\\settings.xml" literal, and
    // its result is appended to IniDirectory.
    string filePath = appSettings.Paths.IniDirectory + "\\settings.xml".Fix();
    XmlSaveFile xmlFile = new XmlSaveFile();

    XmlElement mainEl;
    // If Init fails, nothing is written and nothing is logged.
    if (!xmlFile.Init("settings", out mainEl, filePath, new XmlSavingContext()))
      return;

    {         
      //Main
      XmlElement mainWindowEl = xmlFile.XmlDoc.CreateElement("workspace");
      xmlFile.XmlDoc.AppendAttribute(mainWindowEl, "path", appSettings.Paths.SaveWorkspacePath);
      mainEl.AppendChild(mainWindowEl);

      AvaloniaList<string> recentPaths = appSettings.Paths.RecentWorkspaceFiles;

      XmlElement recentEl = xmlFile.XmlDoc.CreateElement("recentWorkspaces");
      // The set ignores case, so "C:\A.ws" followed by "c:\a.ws" writes only the first entry. The
      // first occurrence of each path keeps its place in the list order.
      var recentPathSet = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

      // Proveri da li ima ponovljenih u recent listi... 
      foreach (string path in recentPaths)
      {
        // Null, empty or whitespace-only entries are skipped before the duplicate check.
        if (string.IsNullOrWhiteSpace(path)) continue;
        if (!recentPathSet.Add(path)) continue;
        XmlElement xmlEl = xmlFile.XmlDoc.CreateElement("workspace");
        xmlFile.XmlDoc.AppendAttribute(xmlEl, "path", path);
        recentEl.AppendChild(xmlEl);
      }

      mainEl.AppendChild(recentEl);

      //Main window
      XmlElement windowsEl = xmlFile.XmlDoc.CreateElement("shownTopPanels");
      // bool.ToString gives "True" or "False", and each flag is stored in that form.
      xmlFile.XmlDoc.AppendAttribute(windowsEl, "mainWindow", appSettings.IsTopPanelForMainWindowShown.ToString());
      xmlFile.XmlDoc.AppendAttribute(windowsEl, "mappingWindow", appSettings.IsTopPanelForMappingWindowShown.ToString());
      xmlFile.XmlDoc.AppendAttribute(windowsEl, "stripSceneWindow", appSettings.IsTopPanelForStripSceneWindowShown.ToString());
      xmlFile.XmlDoc.AppendAttribute(windowsEl, "videoSceneWindow", appSettings.IsTopPanelForVideoSceneWindowShown.ToString());
      xmlFile.XmlDoc.AppendAttribute(windowsEl, "multiSceneWindow", appSettings.IsTopPanelForMultiSceneWindowShown.ToString());
      xmlFile.XmlDoc.AppendAttribute(windowsEl, "showTopBars", appSettings.IsMainTopBarsVisible.ToString());
      xmlFile.XmlDoc.AppendAttribute(windowsEl, "showsGrid", appSettings.ShowsGrid.ToString());
      xmlFile.XmlDoc.AppendAttribute(windowsEl, "editMode", appSettings.EditMode.ToString());
      xmlFile.XmlDoc.AppendAttribute(windowsEl, "useNewDesign", appSettings.UseNewDesign.ToString());

      mainEl.AppendChild(windowsEl);

      //Logs
      XmlElement logsEl = xmlFile.XmlDoc.CreateElement("logs");
      xmlFile.XmlDoc.AppendAttribute(logsEl, "runningCounter", appSettings.Info.RunningCounter.ToString());
      mainEl.AppendChild(logsEl);

      //Rendering
      XmlElement renderingEl = xmlFile.XmlDoc.CreateElement("rendering");
      xmlFile.XmlDoc.AppendAttribute(renderingEl, "outputFPS", appSettings.OutputFPS.ToString());
      xmlFile.XmlDoc.AppendAttribute(renderingEl, "videoPreviewSize", appSettings.VideoPreviewSize.ToString());
      xmlFile.XmlDoc.AppendAttribute(renderingEl, "videoPreviewFPS", appSettings.VideoPreviewFPS.ToString());
      mainEl.AppendChild(renderingEl);

      //Editor
      XmlElement editorEl = xmlFile.XmlDoc.CreateElement("editor");
      xmlFile.XmlDoc.AppendAttribute(editorEl, "prioritizeTopLayers", appSettings.PrioritizeTopLayers.ToString());

      mainEl.AppendChild(editorEl);

      //Strip scene
      XmlElement stripSceneEl = xmlFile.XmlDoc.CreateElement("stripSceneSettings");       
      // The animation modes are stored as their underlying integer values, not their names, so the
      // saved numbers follow the enum's numeric values.
      xmlFile.XmlDoc.AppendAttribute(stripSceneEl, "replacingAnimationMode", ((int)appSettings.ReplacingAnimationMode).ToString());
      xmlFile.XmlDoc.AppendAttribute(stripSceneEl, "splitAnimationMode", ((int)appSettings.SplitAnimationMode).ToString());
      xmlFile.XmlDoc.AppendAttribute(stripSceneEl, "isStripScenePreviewEnabled", appSettings.IsStripScenePreviewEnabled.ToString());
      mainEl.AppendChild(stripSceneEl);

      // Show
      XmlElement showEl = xmlFile.XmlDoc.CreateElement("show");
      xmlFile.XmlDoc.AppendAttribute(showEl, "displayScenePreviewInShow", appSettings.DisplayScenePreviewInShow.ToString());
      // Each color is stored as a single RGBW hex string attribute.
      xmlFile.XmlDoc.AppendAttribute(showEl, "waveColor", appSettings.WaveColor.ToRGBWHexStr());
      xmlFile.XmlDoc.AppendAttribute(showEl, "selectedEffectColor", appSettings.SelectedEffectColor.ToRGBWHexStr());
      xmlFile.XmlDoc.AppendAttribute(showEl, "effectForegroundColor", appSettings.EffectForegroundColor.ToRGBWHexStr());
      xmlFile.XmlDoc.AppendAttribute(showEl, "effectBakgroundColor", appSettings.EffectBackgroundColor.ToRGBWHexStr());
      xmlFile.XmlDoc.AppendAttribute(showEl, "enableMusicPreview", appSettings.IsEnabledMusicPreview.ToString());
      xmlFile.XmlDoc.AppendAttribute(showEl, "musicPlaybackLatencyMs", appSettings.MusicPlaybackLatencyMs.ToString());
      mainEl.AppendChild(showEl);

      //Custom colors
      XmlElement colorsEl = xmlFile.XmlDoc.CreateElement("customColors");

      // Each custom color gets its own "color" element in list order, and its attributes are
      // filled by SaveRGBWColor.
      foreach (ColorRGBW cl in appSettings.CustomColors)
      {
        XmlElement xmlEl = xmlFile.XmlDoc.CreateElement("color");
        xmlFile.XmlDoc.SaveRGBWColor(xmlEl, cl);
        colorsEl.AppendChild(xmlEl);
      }

      mainEl.AppendChild(colorsEl);

      //Debug
      XmlElement debugEl = xmlFile.XmlDoc.CreateElement("debug");
      xmlFile.XmlDoc.AppendAttribute(debugEl, "presenterTiming", appSettings.DebugPresenterTiming.ToString());
      mainEl.AppendChild(debugEl);

      // MCP
      XmlElement mcpEl = xmlFile.XmlDoc.CreateElement("mcp");
      xmlFile.XmlDoc.AppendAttribute(mcpEl, "enabled", appSettings.McpEnabled.ToString());
      xmlFile.XmlDoc.AppendAttribute(mcpEl, "port", appSettings.McpPort.ToString());
      // Only McpBindMode2.Network is written as "network". Any other value is written as "local".
      xmlFile.XmlDoc.AppendAttribute(mcpEl, "bind", appSettings.McpBindMode == McpBindMode2.Network ? "network" : "local");
      // The token is written as-is into the file's attribute.
      xmlFile.XmlDoc.AppendAttribute(mcpEl, "token", appSettings.McpToken);
      xmlFile.XmlDoc.AppendAttribute(mcpEl, "allowReadOnly", appSettings.McpAllowReadOnly.ToString());
      xmlFile.XmlDoc.AppendAttribute(mcpEl, "allowControl", appSettings.McpAllowControl.ToString());
      xmlFile.XmlDoc.AppendAttribute(mcpEl, "allowApplicationExit", appSettings.McpAllowApplicationExit.ToString());
      mainEl.AppendChild(mcpEl);

      //App info
      XmlElement appInfoEl = xmlFile.XmlDoc.CreateElement("appinfo");
      xmlFile.XmlDoc.AppendAttribute(appInfoEl, "version", appSettings.Info.ProductVersion);
      xmlFile.XmlDoc.AppendAttribute(appInfoEl, "new_available_version", appSettings.NewAvailableVersion);

      // Each date is written in yyyy-MM-dd form, and only when it has a value. Otherwise the
      // attribute is left out.
      if (appSettings.NewVersionReleaseDate.HasValue)
        xmlFile.XmlDoc.AppendAttribute(appInfoEl, "new_version_release_date", appSettings.NewVersionReleaseDate.Value.ToString("yyyy-MM-dd"));
      if (appSettings.LastNewVersionWindowShownDate.HasValue)
        xmlFile.XmlDoc.AppendAttribute(appInfoEl, "last_new_version_window_shown_date", appSettings.LastNewVersionWindowShownDate.Value.ToString("yyyy-MM-dd"));

      // The last shown server version is omitted when null or empty, while new_available_version
      // above is written unconditionally.
      if (!string.IsNullOrEmpty(appSettings.LastShownServerVersion))
        xmlFile.XmlDoc.AppendAttribute(appInfoEl, "last_shown_server_version", appSettings.LastShownServerVersion);

      mainEl.AppendChild(appInfoEl);
      // Close runs only after every group has been appended, and the log line follows it.
      xmlFile.Close();      
      EZLogger.Info("Save settings " + filePath);
    }
  }
}
