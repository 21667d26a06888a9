/*
 * Exposes derived state and lookup helpers to the UI. Inverse demo flags and Windows theme flags
 * are computed on each read, so the UI learns of changes only through the Raise methods or the
 * property setters. Example and example-group selection setters also notify every property
 * computed from the same backing field. ResolveCommand and LocateCommand convert between a command
 * object and a ControlSlot (list kind, index and, for scene lists, a scene key). Dictionaries
 * keyed by Timeline hold legacy views, new-design views and players. The font family list is
 * filled from SkiaSharp's font manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Avalonia.Collections;
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;
using LSS.GUI.Controls;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using LSS.GUI.StartupCommands;
using LSS.GUI.Timelines;
using Microsoft.Win32;
using ReactiveUI;
using SkiaSharp;

public sealed partial class MainViewModel : ReactiveObject
{
    /// <summary>
    /// Computed from IsSomeDemoActive and has no notification of its own, so bindings refresh only
    /// when RaiseDemoPropertiesChanged is called after the demo state changes.
    /// </summary>
    public bool IsNoDemoActive => !IsSomeDemoActive;

    public bool IsNoDemoDefined => !IsSomeDemoDefined;

    /// <summary>
    /// Raises the notifications about demo selection change
    /// </summary>
    public void RaiseDemoPropertiesChanged()
    {
        // All six names are raised together because the index, name and both flag pairs derive
        // from the same demo state and have no setters that could notify individually.
        this.RaisePropertyChanged(nameof(ActiveDemoIndex));
        this.RaisePropertyChanged(nameof(this.IsSomeDemoActive));
        this.RaisePropertyChanged(nameof(this.IsNoDemoActive));
        this.RaisePropertyChanged(nameof(this.IsSomeDemoDefined));
        this.RaisePropertyChanged(nameof(this.IsNoDemoDefined));
        this.RaisePropertyChanged(nameof(ActiveDemoName));
    }

    /// <summary>
    /// Returns the backing list itself; RefreshFontFamilies and EnsureFontFamily change it in
    /// place, so bound views see item changes on one collection instance.
    /// </summary>
    public AvaloniaList<IGTextFontFamily> FontFamilies => fontFamilies;

    /// <summary>
    /// Returns true if Windows is in Dark mode, false otherwise
    /// </summary>
    public bool IsSystemInDarkMode
    {
        get
        {
            // On Windows 10 or later the registry value decides. Non-Windows systems, older
            // Windows, a missing key, a non-integer value or any exception all give false.
            if (OperatingSystem.IsWindows())
            {
                // try reading windows registry to check for the mode

                if (!IsWindows10OrGreater)
                {
                    return false;
                }

                try
                {
                    using RegistryKey? key = Registry.CurrentUser.OpenSubKey(
                        @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");

                    // OpenSubKey gives null when the key does not exist; the pattern test skips
                    // the read in that case.
                    if (key is { })
                    {
                        // AppsUseLightTheme is a DWORD where 0 means apps use the dark theme, so a
                        // stored 0 gives true here and a stored 1 gives false.
                        var value = key.GetValue("AppsUseLightTheme");
                        if (value is int i)
                            return i == 0;
                    }
                }
                catch
                {
                    // ignored
                }

                return false;
            }

            return false;
        }
    }

    /// <summary>
    /// Returns true if Windows is in Light mode, false otherwise
    /// </summary>
    public bool IsSystemInLightMode
    {
        get
        {
            // Mirrors IsSystemInDarkMode but with the opposite fallback on Windows: older versions
            // or an unreadable value count as light mode. Off Windows this still returns false, so
            // both flags can be false at once.
            if (OperatingSystem.IsWindows())
            {
                // try reading windows registry to check for the mode

                if (!IsWindows10OrGreater)
                {
                    return true;
                }

                try
                {
                    using RegistryKey? key = Registry.CurrentUser.OpenSubKey(
                        @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");

                    if (key is { })
                    {
                        var value = key.GetValue("AppsUseLightTheme");
                        // A nonzero value such as 1 means light theme and yields true.
                        if (value is int i)
                            return i != 0;
                    }
                }
                catch
                {
                    // ignored
                }

                return true;
            }

            return false;
        }
    }

    public bool IsWindows10OrGreater
    {
        get
        {
            if (OperatingSystem.IsWindows())
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // Only the major number is compared: 10.0.x passes and 6.1.x (Windows 7)
                    // fails. Windows 11 also reports major version 10, so it passes as well.
                    var version = Environment.OSVersion.Version;
                    return version.Major >= 10; // Windows 10 is version 10.0
                }

                return false;
            }

            return false;
        }
    }

    /// <summary>
    /// The result depends on the calling thread. It is true only when read on the thread stored in
    /// RenderingMachine.Thread, so it must be read on the thread whose work it is meant to govern.
    /// </summary>
    public bool UseParallel => RenderingMachine.Thread == System.Threading.Thread.CurrentThread;

    public IAvaloniaReadOnlyList<int> SelStripIndexes => selectedStrips;

    public int SelExampleListItemIndex
    {
        get => sceneIndex;
        set
        {
            // An unchanged value returns early, so no notifications are raised. Otherwise the
            // readonly mirror and the resolved item are notified too, since both read sceneIndex.
            if (sceneIndex == value)
                return;
            sceneIndex = value;
            this.RaisePropertyChanged(nameof(SelExampleListItemIndex));
            this.RaisePropertyChanged(nameof(SelExampleListItemIndexReadonly));
            this.RaisePropertyChanged(nameof(SelExampleListItem));
        }
    }

    // -1 is used as the invalid value
    public int SelExampleListItemIndexReadonly => sceneIndex;

    /// <summary>
    /// Any index outside 0..Count-1 gives null instead of throwing; with three examples, both 3 and
    /// the invalid -1 give null.
    /// </summary>
    public ExampleWorkspaceObject? SelExampleListItem =>
        (0 <= sceneIndex && sceneIndex < WEExamples.ExampleList.Count)
            ? WEExamples.ExampleList[sceneIndex]
            : null;

    /// <summary>
    /// the path of the selected example group in the examples
    /// </summary>
    public ChannelSlot3 SelExampleGroupObjectPath
    {
        get => outputRouter;
        set
        {
            // SelExampleGroup, SelExampleGroupObject and IsAnyExampleGroupSelected are all
            // computed from outputRouter, so a changed path must notify each of them.
            if (outputRouter == value)
                return;
            outputRouter = value;
            this.RaisePropertyChanged(nameof(SelExampleGroupObjectPath));
            this.RaisePropertyChanged(nameof(SelExampleGroup));
            this.RaisePropertyChanged(nameof(SelExampleGroupObject));
            this.RaisePropertyChanged(nameof(IsAnyExampleGroupSelected));
        }
    }

    public WorkspaceExample? SelExampleGroup => WEExamples.GetGroup(outputRouter);

    public ExampleWorkspaceObject? SelExampleGroupObject => WEExamples.GetObject(outputRouter);

    /// <summary>
    /// A ChannelIndex of -1 marks "no group selected". The group and object lookups pass the same
    /// path to WEExamples.
    /// </summary>
    public bool IsAnyExampleGroupSelected => outputRouter.ChannelIndex != -1;

    /// <summary>
    /// Both flags are plain fields with no change notification, so a binding does not see a value
    /// set from code.
    /// </summary>
    public bool DetectException
    {
        get => detectExceptionFlag;
        set => detectExceptionFlag = value;
    }

    public bool DebugPresenterTiming
    {
        get => debugTimingFlag;
        set => debugTimingFlag = value;
    }

    /// <summary>
    /// The type of LastOpenedWindow decides which list the index refers to: the active control's
    /// commands, the startup command list, or, for any other window, none. Only the startup branch
    /// treats -1 as "no selection"; other indices go straight to the list.
    /// </summary>
    public CommandBase2? GetCommandByIndex(int itemIndex)
    {
        if (LastOpenedWindow is ControlsWindow)
        {
            return ActiveControl.GetCommandAt(itemIndex);
        }
        else if (LastOpenedWindow is StartupCommandsWindow)
        {
            if (itemIndex == -1)
                return null;

            IAvaloniaReadOnlyList<CommandEntry> commands = WEStartupCommands.Commands;
            return commands[itemIndex].Command;
        }

        return null;
    }

    /// <summary>
    /// The inverse of GetCommandByIndex under the same window rules. It matches by == on the
    /// command and returns -1 when the command is not found or another window is open.
    /// </summary>
    public int GetIndexOfCommand(CommandBase2 wme)
    {
        if (LastOpenedWindow is ControlsWindow)
        {
            return ActiveControl.IndexOfCommand(wme);
        }
        else if (LastOpenedWindow is StartupCommandsWindow)
        {
            IAvaloniaReadOnlyList<CommandEntry> commands = WEStartupCommands.Commands;

            for (var i = 0; i < commands.Count; i++)
            {
                CommandEntry commandElem = commands[i];

                if (commandElem.Command == wme)
                    return i;
            }
            return -1;
        }

        return -1;
    }

    /// <summary>
    /// The inverse of LocateCommand. Key picks the list and Slot gives the index. For start and
    /// stop commands, Kind is the scene key used to find the scene in the banks. Device kinds read
    /// from the single control registered for that type in WEControls. Unlisted kinds return null.
    /// </summary>
    public CommandBase2? ResolveCommand(ControlSlot wme)
    {
        switch (wme.Key)
        {
            case CommandListKind.CommandForEdit:
                {
                    // Slot is ignored for the command being edited; LocateCommand stores -1 there.
                    return commandForEdit;
                }
            case CommandListKind.StartupCommands:
                {
                    return WEStartupCommands.Commands[wme.Slot].Command;
                }
            case CommandListKind.StartCommands:
                {
                    Scene scene = WEBanks.GetSceneByKey(wme.Kind);
                    return scene.StartCommands[wme.Slot].Command;
                }
            case CommandListKind.StopCommands:
                {
                    Scene scene = WEBanks.GetSceneByKey(wme.Kind);
                    return scene.StopCommands[wme.Slot].Command;
                }
            case CommandListKind.MidiDevices:
                {
                    CommandBase midiSel = WEControls.GetControlByType(typeof(MidiDeviceSet));
                    return midiSel.GetCommandAt(wme.Slot);
                }
            case CommandListKind.ArtNet:
                {
                    CommandBase artNetSel = WEControls.GetControlByType(typeof(ArtNetController2));
                    return artNetSel.GetCommandAt(wme.Slot);
                }
            case CommandListKind.DmxInput:
                {
                    CommandBase dmxSel = WEControls.GetControlByType(typeof(DmxInputDevice));
                    return dmxSel.GetCommandAt(wme.Slot);
                }
            case CommandListKind.Keyboard:
                {
                    CommandBase keyboardSel = WEControls.GetControlByType(typeof(KeyboardCommandList));
                    return keyboardSel.GetCommandAt(wme.Slot);
                }
            case CommandListKind.Reactivo:
                {
                    CommandBase reactivoSel = WEControls.GetControlByType(typeof(ReactivoDevice));
                    return reactivoSel.GetCommandAt(wme.Slot);
                }
        }

        return null;
    }

    /// <returns>
    /// the slot of the passed command, or ControlSlot.Empty if the command is not found
    /// </returns>
    public ControlSlot LocateCommand(CommandBase2 wme)
    {
        // Lists are searched in a fixed order: the command being edited, the startup commands,
        // each scene's start and then stop commands bank by bank, and then the device controls.
        // The first match wins, so a command held in two lists resolves to the earlier one.
        if (wme == commandForEdit)
        {
            return new ControlSlot(CommandListKind.CommandForEdit, -1);
        }

        var commands = WEStartupCommands.Commands;
        for (var i = 0; i < commands.Count; i++)
        {
            CommandEntry command = commands[i];
            if (command.Command == wme)
            {
                return new ControlSlot(CommandListKind.StartupCommands, i);
            }
        }

        AvaloniaList<SceneBank> banks = WEBanks.Banks;
        for (var bankIndex = 0; bankIndex < banks.Count; bankIndex++)
        {
            IAvaloniaReadOnlyList<Scene> scenes = banks[bankIndex].Scenes;

            for (var si = 0; si < scenes.Count; si++)
            {
                Scene scene = scenes[si];

                int cmd_index = scene.GetStartCommandIndex(wme);

                if (cmd_index != -1)
                {
                    // SceneKey takes the scene index first and the bank index second. A start
                    // command at position 0 of the third scene in bank 1 becomes SceneKey(2, 1),
                    // StartCommands, 0, and ResolveCommand later passes this key back to
                    // WEBanks.GetSceneByKey.
                    return new ControlSlot(new SceneKey(si, bankIndex),
                        CommandListKind.StartCommands, cmd_index);
                }

                cmd_index = scene.GetStopCommandIndex(wme);

                if (cmd_index != -1)
                {
                    return new ControlSlot(new SceneKey(si, bankIndex),
                        CommandListKind.StopCommands, cmd_index);
                }
            }
        }

        // The type pattern skips this device when no control of that type is registered or the
        // control is not that class.
        if (WEControls.GetControlByType(typeof(MidiDeviceSet)) is MidiDeviceSet midiDevices)
        {
            var index = midiDevices.IndexOfCommand(wme);
            if (index != -1)
            {
                return new ControlSlot(CommandListKind.MidiDevices, index);
            }
        }

        if (WEControls.GetControlByType(typeof(ArtNetController2)) is ArtNetController2 artNet)
        {
            var index = artNet.IndexOfCommand(wme);
            if (index != -1)
            {
                return new ControlSlot(CommandListKind.ArtNet, index);
            }
        }

        if (WEControls.GetControlByType(typeof(DmxInputDevice)) is DmxInputDevice dmxInput)
        {
            var index = dmxInput.IndexOfCommand(wme);
            if (index != -1)
            {
                return new ControlSlot(CommandListKind.DmxInput, index);
            }
        }

        if (WEControls.GetControlByType(typeof(KeyboardCommandList)) is KeyboardCommandList keyboard)
        {
            var index = keyboard.IndexOfCommand(wme);
            if (index != -1)
            {
                return new ControlSlot(CommandListKind.Keyboard, index);
            }
        }

        if (WEControls.GetControlByType(typeof(ReactivoDevice)) is ReactivoDevice reactivo)
        {
            var index = reactivo.IndexOfCommand(wme);
            if (index != -1)
            {
                return new ControlSlot(CommandListKind.Reactivo, index);
            }
        }

        // Returned when no list holds the command, as the returns note describes.
        return ControlSlot.Empty;
    }

    /// <summary>
    /// selectedStrips holds positions in WEStrips.LEDStrips, not ids. This maps each position to
    /// its strip's Id in selection order, so the positions must still be valid for the current
    /// strip list.
    /// </summary>
    public IList<int> GetSelectedStripIds()
    {
        AvaloniaList<LedStrip> strips = WEStrips.LEDStrips;

        IList<int> toRet = new List<int>();

        foreach (int index in selectedStrips)
        {
            LedStrip strip = strips[index];
            toRet.Add(strip.Id);
        }

        return toRet;
    }

    public TimelineUC? GetMainWindowTimeline(Timeline? renderer)
    {
        // A null timeline or one with no registered view gives null rather than a
        // KeyNotFoundException.
        return renderer == null || !legacyTimelineViews.ContainsKey(renderer)
            ? null
            : legacyTimelineViews[renderer];
    }

    public TimelinePlayer? GetTimelinePlayer(Timeline? renderer)
    {
        return renderer == null || !timelinePlayers.ContainsKey(renderer)
            ? null
            : timelinePlayers[renderer];
    }

    // The name the MTC show settings call.
    public TimelinePlayer? FindPlayer(Timeline? timeline) => GetTimelinePlayer(timeline);

    /// <summary>
    /// Replaces the player only for a timeline already registered by AddTimelinePlayer; null or
    /// unknown timelines are ignored. Passing null stores null for a registered timeline.
    /// </summary>
    public void SetTimelinePlayer(Timeline? renderer, TimelinePlayer? player)
    {
        if (renderer == null)
            return;

        if (!timelinePlayers.ContainsKey(renderer))
            return;

        var cur_player = timelinePlayers[renderer];
        if (ReferenceEquals(cur_player, player))
            return;

        timelinePlayers[renderer] = player!;
    }

    public void AddMainWindowTimeline(Timeline renderer, TimelineUC tuc)
    {
        // Dictionary.Add throws if this timeline already has a view. The new-design map uses the
        // indexer instead and overwrites.
        legacyTimelineViews.Add(renderer, tuc);
    }

    public void RemoveMainWindowTimeline(Timeline renderer)
    {
        legacyTimelineViews.Remove(renderer);
    }

    public TimelineUC2? GetNewDesignTimeline(Timeline? renderer)
    {
        return renderer == null || !newDesignTimelines.ContainsKey(renderer)
            ? null
            : newDesignTimelines[renderer];
    }

    public void SetNewDesignTimeline(Timeline renderer, TimelineUC2 tuc)
    {
        newDesignTimelines[renderer] = tuc;
    }

    public void RemoveNewDesignTimeline(Timeline renderer)
    {
        newDesignTimelines.Remove(renderer);
    }

    /// <summary>
    /// The player comes from the plugin of the preview's synchronization. Add throws for a timeline
    /// that already has a player, so RemoveTimelinePlayer must run before a timeline is registered
    /// again.
    /// </summary>
    public void AddTimelinePlayer(Timeline renderer)
    {
        ScenePreview preview = renderer.GetScenePreview();
        PluginBase plugin = preview.Synchronization.GetPlugin();
        TimelinePlayer tp = plugin.CreatePlayer(preview);

        timelinePlayers.Add(renderer, tp);
    }

    public void RemoveTimelinePlayer(Timeline renderer)
    {
        timelinePlayers.Remove(renderer);
    }

    public void ClearTimelinePlayers()
    {
        timelinePlayers.Clear();
    }

    private IEnumerable<string> GetInstalledFontNames()
    {
        // Uses System.Drawing's installed font collection and copies the family names into a list.
        var fonts = new System.Drawing.Text.InstalledFontCollection();
        return fonts.Families.Select(f => f.Name).ToList();
    }

    /// <summary>
    /// Returns the names of the font files in the system font folders.
    /// </summary>
    /// <returns>font names</returns>
    private IEnumerable<string> GetFontFilesInSystemFolders()
    {
        // Files from three fixed folders are gathered into one list and reduced to names without
        // extension, so "Arial.ttf" becomes "Arial".
        var paths = new[]
        {
            "/Library/Fonts",
            "/System/Library/Fonts",
            "~/Library/Fonts"
        }.SelectMany(p => Directory.GetFiles(p).Where(f => !p.Contains("OTF"))).ToList();
        var names = paths.Select(Path.GetFileNameWithoutExtension).ToList();

        return names;
    }


    /// <summary>
    /// Returns the names of available system fonts.
    /// </summary>
    public static IReadOnlyList<string> GetAvailableFontFamilies()
    {
        // Skia's default manager lists the family names. Blank names are dropped, and
        // case-insensitive duplicates are removed keeping the first spelling, so "arial", "Arial"
        // and " " leave only "arial". The rest are sorted with the default string comparer.
        var fontManager = SKFontManager.Default;
        var fontFamilies = fontManager.GetFontFamilies();

        // Return the list of font family names
        return fontFamilies.Where(f => !string.IsNullOrWhiteSpace(f))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(f => f)
            .ToList();
    }

    private IEnumerable<string> GetFontFamilyNames()
    {
        return GetAvailableFontFamilies();
    }

    public void RefreshFontFamilies()
    {
        var fonts = GetFontFamilyNames();

        fonts = fonts.OrderBy(f => f).ToList();

        // The list is cleared and refilled rather than replaced, so bindings keep the same
        // collection; each Add raises its own collection change.
        FontFamilies.Clear();

        foreach (var font in fonts)
        {
            FontFamilies.Add(new IGTextFontFamily(font));
        }
    }

    /// <summary>
    /// The name is added only when no entry matches it exactly with case-sensitive ==. It is
    /// appended at the end without re-sorting, so a font named by content but not installed still
    /// appears as a choice.
    /// </summary>
    public void EnsureFontFamily(string fontName)
    {
        foreach (IGTextFontFamily elem in FontFamilies)
        {
            if (elem.Name == fontName)
                return;
        }

        fontFamilies.Add(new IGTextFontFamily(fontName));
    }

    /// <summary>
    /// This is just a notification
    /// </summary>
    public void RaiseTimecodeChanged()
    {
        this.RaisePropertyChanged(nameof(CurrentTimecodeText));
    }

    /// <summary>
    /// Raises all five player-related properties together because they are read from the same
    /// player selection and file.
    /// </summary>
    public void RaiseMusicPlayerChanged()
    {
        this.RaisePropertyChanged(nameof(MusicPlayerFile));
        this.RaisePropertyChanged(nameof(MusicPlayerFilePath));
        this.RaisePropertyChanged(nameof(IsClockPlayerSelected));
        this.RaisePropertyChanged(nameof(IsMusicPlayerSelected));
        this.RaisePropertyChanged(nameof(IsMTCPlayerSelected));
    }
}
