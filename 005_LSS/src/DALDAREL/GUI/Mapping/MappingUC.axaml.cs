/*
 * Backs the mapping panel that lists network controllers: it keeps the controller combo box, the
 * address field and the Ethernet and DMX sub-panels in step with the application context, and
 * turns user actions into commands run through WindowContext.ExecuteCommand under the LockManager
 * write lock. Changing a controller's address or removing it first queues a blackout on every
 * output of that controller. A one-shot 50 ms timer then posts the real command back to the UI
 * dispatcher. Tab and combo box changes are ignored while a command is processing or before
 * initialization. The rest finds and opens an external management tool: on macOS from
 * /Applications, on Windows by climbing parent folders from the running executable, bringing an
 * already running copy forward through user32 calls instead of starting another.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Data;
using Avalonia.Interactivity;
using LSS.GUI.Mapping;
using FenbeRa.DMX;
using FenbeRa.Ethernet;
using FenbeRa.GUIUtils;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Avalonia.Controls;
using LEDNET3 = FenbeRa.LEDNET3;
using DMX = FenbeRa.DMX;
using GUIUtils = FenbeRa.GUIUtils;

using FenbeRa;

namespace LSS.GUI.Mapping;
/// <summary>
/// Interaction logic for MappingUC.xaml
/// </summary>
public partial class MappingUC : DockWidget
{
    /// <summary>
    /// Win32 ShowWindow command values: 9 restores a minimized window and 5 shows it at its current
    /// size and position; both are passed to ShowWindowAsync in
    /// TryActivateRunningManagement_Windows.
    /// </summary>
    private const int SW_RESTORE = 9;
    private const int SW_SHOW = 5;

    public MappingUC()
    {
        InitializeComponent();
    }

    #region IsHelpVisible and OnHelp
    /// <summary>
    /// Always true, so help is offered for this panel; OnHelp supplies the page.
    /// </summary>
    public override bool IsHelpVisible
    {
        get
        {
            return true; 
        }
    }

    public override void OnHelp()
    {
        string strAnchor = @"docs/mapping/devicesandoutputs/index.html";

        GUIUtils.GUIUtils.OpenUrl(strAnchor, ParentWindow!);
    }
    #endregion IsHelpVisible and OnHelp

    /// <summary>
    /// Switches to the Ethernet page from code and refreshes that sub-panel at once; SelectDMX only
    /// selects its tab and does not refresh the DMX panel.
    /// </summary>
    public void SelectEthernet()
    {
        ethernetTab.IsSelected = true;
        EthernetUC.UpdateControls();
    }

    public void SelectDMX()
    {
        DMXTab.IsSelected = true;
    }

    /// <summary>
    /// Pushes the context into the controls in order: the combo index from SelMappingIndex, then
    /// the address field, then both sub-panels. Setting SelectedIndex can raise
    /// ComboBox_SelectionChanged, whose IsCommandProcessing check keeps it from issuing another
    /// SelectMapping during a command's refresh.
    /// </summary>
    public override void UpdateControls()
    {
        ipAddressComboBox.SelectedIndex = AppContext.SelMappingIndex;
        // The IP field shows the selected controller's address (none selected: the default).
        ipAddress.IPAddress = AppContext.SelectedMapping?.DeviceAddress!;
        ipAddress.UpdateControls();
        EthernetUC.UpdateControls();
        DMXUC.UpdateControls();
    }

    #region Event Handlers
    /// <summary>
    /// Under the write lock, returns if no controller is selected or the address did not change.
    /// Otherwise it blacks out every output of the selected controller, each from LED 0 over the
    /// sum of its strips' LED counts; for example, strips of 100 and 50 LEDs give a blackout of
    /// 150.
    /// </summary>
    private void ipAddress_Changed(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (AppContext.SelectedMapping is null)
                return;

            if (IPExtension.CompareTo(AppContext.SelectedMapping.DeviceAddress, ipAddress.IPAddress))
                return; // same

            var e131Unit = AppContext.SelectedMapping.Ethernet;

            for (int outputIndex=0; outputIndex < e131Unit.Outputs.Count; outputIndex++)
            {
                var output = e131Unit.Outputs[outputIndex];

                int nLedCount = 0;
                foreach (var strip in output.Strips)
                    nLedCount += strip.LEDsCount;

                e131Unit.QueueBlackout(outputIndex, 0, nLedCount);
            }
        }

        // One-shot timer (AutoReset is false below): the address change runs 50 ms later rather
        // than here, leaving a gap after the blackouts are queued. The command reads
        // ipAddress.IPAddress when it runs, not when the edit happened.
        System.Timers.Timer timer = new(50);

        timer.Elapsed += delegate (object? t, ElapsedEventArgs u)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the command is posted
            // to the UI dispatcher and runs with the write lock taken there.
            UiDispatcher.PostWithWriteLock(delegate (object? state)
            {
                // Changes the address and then reorders the mappings, grouped as one named step.
                WindowContext.ExecuteCommand(
                    new MultiCommand2(
                        new ChangeIpAddressEdit(ipAddress.IPAddress),
                        new OrderMappingsAction(),
                        true,
                        "Change IP address"),
                    false);
            }, null);
        };

        timer.AutoReset = false;
        timer.Start();
    }

    private void webSettingsButton_OnClick(object? sender, RoutedEventArgs args)
    {
        string url = ""!;

        using (LockManager.Instance.WriteLock())
        {
            var mapping = ApplicationHost.GetInstance().Context.SelectedMapping!;
            var ipAddress = mapping.DeviceAddress;

            url = "http://" + ipAddress.ToString();
        }

        try
        {
            // Windows hands the URL straight to the shell; other systems run the open command with
            // the URL as its argument. Start failures are only written to the console.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            else
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "open",  // macOS uses 'open'
                    Arguments = url,
                    UseShellExecute = true
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error opening URL: " + ex.Message);
        }
    }

    /// <summary>
    /// Shows a message in a message box window.
    /// </summary>
    /// <param name="message">The message to display.</param>
    private async Task ShowErrorMsgBox(string message)
    {
        // Modal OK-only box with an empty title, centred on the parent window; awaiting
        // ShowWindowDialogAsync waits until the box is closed.
        var messageBoxStandardWindow = MessageBoxManager.GetMessageBoxStandard(
            new MessageBoxStandardParams()
            {
                ButtonDefinitions = ButtonEnum.Ok,
                ContentTitle = "",
                ContentMessage = message,
                Icon = MsBox.Avalonia.Enums.Icon.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://WELSAVIK/Assets/logo_icon.ico")))
            });

        await messageBoxStandardWindow.ShowWindowDialogAsync(ParentWindow!);
    }

    private static string GetDaldarel4BaseDirectory()
    {
        // Written as System.AppContext because AppContext in this class is the application context
        // property. Falls back to the executing assembly's folder when the base directory is
        // blank; the result is empty if neither is known.
        var baseDir = System.AppContext.BaseDirectory;
        if (string.IsNullOrWhiteSpace(baseDir))
        {
            var asmLoc = System.Reflection.Assembly.GetExecutingAssembly().Location;
            if (!string.IsNullOrWhiteSpace(asmLoc))
                baseDir = Path.GetDirectoryName(asmLoc) ?? string.Empty;
        }
        return baseDir;
    }

    /// <summary>
    /// A folder counts as the repository root if any of these exists in it: Installations/MacOS,
    /// the solution file, the project file, or a .git folder. Checks stop at the first hit.
    /// </summary>
    private static bool LooksLikeRepoRoot(string dir)
    {
        if (Directory.Exists(Path.Combine(dir, "Installations", "MacOS")))
            return true;

        if (File.Exists(Path.Combine(dir, "DALDAREL2022.sln")))
            return true;

        if (File.Exists(Path.Combine(dir, "DALDAREL2022.csproj")))
            return true;  
            
        return Directory.Exists(Path.Combine(dir, ".git"));
    }

    /// <summary>
    /// Climbs from the app directory toward the file system root and returns the parent of the
    /// first folder LooksLikeRepoRoot accepts. For example, starting at /src/repo/bin/Debug and
    /// matching /src/repo returns /src. Returns empty if no base directory is known, no folder
    /// matches, or the match has no parent.
    /// </summary>
    private static string FindRepoRootFromWelsavik()
{
    var dir = GetDaldarel4BaseDirectory();
    if (string.IsNullOrWhiteSpace(dir))
        return string.Empty;

    dir = Path.GetFullPath(dir);

    while (true)
    {
        if (LooksLikeRepoRoot(dir))
        {
            var parent = Directory.GetParent(dir);
            return parent?.FullName ?? string.Empty;
        }

        var d = Directory.GetParent(dir);
        if (d is null)
            return string.Empty;

        dir = d.FullName;
    }
}

    /// <summary>
    /// Debug: Installations/MacOS/DALDAREL-Management.app next to the repository folder.
    /// </summary>
    private static string FindManagementApp_Debug_Mac()
    {
        // Looks under the folder returned by FindRepoRootFromWelsavik; the bundle path is returned
        // only if that directory exists, otherwise empty.
        var projectParentDir = FindRepoRootFromWelsavik();
        if (string.IsNullOrWhiteSpace(projectParentDir))
            return string.Empty;

        var appBundlePath = Path.Combine(
            projectParentDir,
            "Installations",
            "MacOS",
            "DALDAREL-Management.app");

        return Directory.Exists(appBundlePath) ? appBundlePath : string.Empty;
    }

    /// <summary>
    /// Release: /Applications/DALDAREL-Management.app
    /// </summary>
    private static string FindManagementApp_Release_Mac()
    {
        // A .app bundle is a directory, so Directory.Exists is the test; an empty string means not
        // installed.
        return Directory.Exists("/Applications/DALDAREL-Management.app")
                    ? "/Applications/DALDAREL-Management.app"
                    : string.Empty;
    }

    /// <summary>
    /// Launches the bundle with open -a and reports problems through showError instead of throwing.
    /// Returns false for an empty path, a missing bundle or a start failure. A true result only
    /// means the open command was started.
    /// </summary>
    private static async Task<bool> OpenAppBundle_Mac(string appBundlePath, Func<string, Task> showError)
    {
        if (string.IsNullOrWhiteSpace(appBundlePath))
        {
            await showError("Cannot resolve DALDAREL-Management.app path.");
            return false;
        }

        if (!Directory.Exists(appBundlePath))
        {
            await showError("DALDAREL-Management.app was not found:\n" + appBundlePath);
            return false;
        }

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = "open",
                UseShellExecute = false,
            };

            // ArgumentList passes -a and the path as separate arguments, so a bundle path
            // containing spaces stays one argument.
            psi.ArgumentList.Add("-a");
            psi.ArgumentList.Add(appBundlePath);

            Process.Start(psi);
            return true;
        }
        catch (Exception ex)
        {
            await showError("Failed to start DALDAREL-Management.\n\n" + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Windows:
    /// - Repository layout:
    ///   Installations\Windows\InnoSetup\Tools\DALDAREL-Management\DALDAREL-Management.exe
    ///
    /// - Installed:
    ///   tools\DALDAREL-Management\DALDAREL-Management.exe
    ///
    /// We climb up from the executable directory until we find one of the expected paths.
    /// </summary>
    private static string FindManagementExeFromExecutableFolder_Windows()
    {
        // Throws InvalidOperationException if the process path or its folder cannot be determined;
        // the click handler turns that into a message box.
        var exePath = Environment.ProcessPath ?? throw new InvalidOperationException("Cannot determine process path.");
        var exeDir = Path.GetDirectoryName(exePath) ?? throw new InvalidOperationException("Cannot determine executable directory.");

        var dir = exeDir;

        // Tests each folder from the executable's up to the root, checking the repository layout
        // before the install layout at every level. The first existing file wins, and empty is
        // returned once the root has been checked.
        while (true)
        {
            // Repo layout (Debug/Release compilation)
            var repoCandidate = Path.Combine(
                dir,
                "Installations",
                "Windows",
                "InnoSetup",
                "Tools",
                "DALDAREL-Management",
                "DALDAREL-Management.exe");

            if (File.Exists(repoCandidate))
                return repoCandidate;

            // Install layout
            var installCandidate = Path.Combine(
                dir,
                "tools",
                "DALDAREL-Management",
                "DALDAREL-Management.exe");

            if (File.Exists(installCandidate))
                return installCandidate;

            var parent = Directory.GetParent(dir);
            if (parent is null)
                return string.Empty;

            dir = parent.FullName;
        }
    }

    /// <summary>
    /// Canonical form for comparing executable paths: absolute, with trailing separators removed,
    /// and upper-cased so the comparison ignores case. For example, c:\tools\app\ becomes
    /// C:\TOOLS\APP.
    /// </summary>
    private static string NormalizePath(string path)
    {
        return Path.GetFullPath(path)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .ToUpperInvariant();
    }

    /// <summary>
    /// Finds running processes with the executable's file name. For the first one whose main module
    /// path normalizes to the same path, it brings that window to the front. Returns true for such
    /// a match even without a window, and false if nothing matches or the process list cannot be
    /// read.
    /// </summary>
    private static bool TryActivateRunningManagement_Windows(string managementExePath)
    {
        var targetPath = NormalizePath(managementExePath);
        var processName = Path.GetFileNameWithoutExtension(managementExePath);

        Process[] processes;
        try
        {
            processes = Process.GetProcessesByName(processName);
        }
        catch
        {
            return false;
        }

        foreach (var p in processes)
        {
            try
            {
                var exePath = p.MainModule?.FileName;
                if (string.IsNullOrWhiteSpace(exePath))
                    continue;

                if (NormalizePath(exePath) != targetPath)
                    continue;

                var hWnd = p.MainWindowHandle;
                if (hWnd == IntPtr.Zero)
                {
                    // A freshly started process may not have a main window yet. This retries up to
                    // 20 times, 50 ms apart (about one second in all), and refreshes the cached
                    // process data before each read.
                    for (int i = 0; i < 20 && hWnd == IntPtr.Zero; i++)
                    {
                        System.Threading.Thread.Sleep(50);
                        p.Refresh();
                        hWnd = p.MainWindowHandle;
                    }
                }
                    
                // Still no window: the match is still reported as running, so the caller does not
                // start a second copy.
                if (hWnd == IntPtr.Zero)
                    return true;
                    
                // Minimized windows are restored and others are just shown, before asking for the
                // foreground.
                if (IsIconic(hWnd))
                    ShowWindowAsync(hWnd, SW_RESTORE);
                else
                    ShowWindowAsync(hWnd, SW_SHOW);

                SetForegroundWindow(hWnd);
                return true;
            }
            catch
            {
                // Process can exit while scanning; just skip it.
            }
        }

        return false;
    }

    /// <summary>
    /// async void because it is an event handler. Problems found along the way end in a message box
    /// and return, rather than an exception.
    /// </summary>
    private async void openDALDARELManagementButton_OnClick(object? sender, RoutedEventArgs args)
    {
        // ===== macOS =====
        if (OperatingSystem.IsMacOS())
        {
            // On macOS only the /Applications bundle is tried.
            var appBundlePath = FindManagementApp_Release_Mac();

            if (string.IsNullOrWhiteSpace(appBundlePath))
            {
                await ShowErrorMsgBox($"DALDAREL-Management.app is not installed.\n\n");
                return;
            }

            await OpenAppBundle_Mac(appBundlePath, ShowErrorMsgBox);

            return;
        }

        // ===== Windows =====
        string managementPath;

        try
        {
            managementPath = FindManagementExeFromExecutableFolder_Windows();
        }
        catch (Exception ex)
        {
            await ShowErrorMsgBox("Failed to resolve DALDAREL-Management path.\n\n" + ex.Message);
            return;
        }

        // Empty means the folder climb reached the root without a match. The message lists both
        // layouts searched and the current process path.
        if (string.IsNullOrWhiteSpace(managementPath))
        {
            var exePath = Environment.ProcessPath ?? "(unknown)";
            await ShowErrorMsgBox(
                "DALDAREL-Management was not found.\n\n" +
                "Checked up the folder tree for:\n" +
                "- Installations\\Windows\\InnoSetup\\Tools\\DALDAREL-Management\\DALDAREL-Management.exe\n" +
                "- tools\\DALDAREL-Management\\DALDAREL-Management.exe\n\n" +
                "Current process path:\n" + exePath);
            return;
        }

        // If already running, just bring that window to front.
        if (TryActivateRunningManagement_Windows(managementPath))
            return;

        // Start new one
        if (!File.Exists(managementPath))
        {
            await ShowErrorMsgBox("DALDAREL-Management was not found:\n" + managementPath);
            return;
        }

        try
        {
            // The tool is started through the shell, with its own folder as the working directory.
            var workDir = Path.GetDirectoryName(managementPath);
            if (string.IsNullOrWhiteSpace(workDir))
            {
                await ShowErrorMsgBox("Cannot determine working directory:\n" + managementPath);
                return;
            }

            var psi = new ProcessStartInfo
            {
                FileName = managementPath,
                WorkingDirectory = workDir,
                UseShellExecute = true
            };

            Process.Start(psi);
        }
        catch (Exception ex)
        {
            await ShowErrorMsgBox("Failed to start DALDAREL-Management.\n\n" + ex.Message);
        }
    }

    /// <summary>
    /// These user32 imports are called only from TryActivateRunningManagement_Windows, which only
    /// the Windows branch of the click handler reaches.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);

    #region remove event handler
    /// <summary>
    /// Adds a controller (a new mapping at the end of the list) and selects it, through the same
    /// commands as the MCP's insert_mapping.
    /// </summary>
    private void addMappingButton_OnClick(object? sender, RoutedEventArgs args)
    {
        // NetMappings.Count is read before the commands run, so it is both the insert index and
        // the index selected afterwards. With 3 mappings, the new one goes in at 3 and mapping 3
        // is selected. Output, strip, command and mapping selections are cleared first, and the
        // mappings are reordered last.
        using (LockManager.Instance.WriteLock())
        {
            NetMappingManager netMapping = AppContext.WEMapping;
            WindowContext.ExecuteCommand(
                new MultiCommand2(
                    new SelectOutputsAction(-1),
                    new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                    new CommandIndex(-1),
                    new SelectMapping(-1),
                    new InsertMappingCommand(netMapping.NetMappings.Count, new NetworkDevice()),
                    new SelectMapping(netMapping.NetMappings.Count),
                    new OrderMappingsAction(),
                    true,
                    "Insert mapping"),
                false);
        }
    }

    /// <summary>
    /// Queues the same per-output blackout as an address change on the selected controller, then
    /// lets OnRemoveTimedEvent perform the removal 50 ms later.
    /// </summary>
    private void removeButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var e131Unit = AppContext.SelectedMapping.Ethernet;
            for (int outputIndex = 0; outputIndex < e131Unit.Outputs.Count; outputIndex++)
            {
                var output = e131Unit.Outputs[outputIndex];

                int nLedCount = 0;
                foreach (var strip in output.Strips)
                    nLedCount += strip.LEDsCount;

                e131Unit.QueueBlackout(outputIndex, 0, nLedCount);
            }
        }

        System.Timers.Timer timer = new(50);
        timer.Elapsed += new ElapsedEventHandler(OnRemoveTimedEvent);
        timer.AutoReset = false;
        timer.Start();
    }
    #endregion

    /// <summary>
    /// Runs one command for the newly chosen page, after clearing the output, strip and command
    /// selections. It is skipped while a command is processing, before initialization, and unless
    /// exactly one tab was added. A tab other than the Ethernet and DMX tabs does nothing.
    /// </summary>
    [SuppressMessage(category: "Minor Code Smell", checkId: "S2190:Recursion should not be infinite")]
    private void tabControl_SelectionChanged(
        object? sender,
        SelectionChangedEventArgs e)
    {
        using(LockManager.Instance.WriteLock())
        {
            //exit reentrancy
            if (WindowContext.IsCommandProcessing())
                return;

            if (!IsInitialized)
                return; //has not been set up yet since user control has not been initialized

            if (e.AddedItems.Count != 1)
                return;

            if (e.AddedItems[0] == ethernetTab )
            {
                WindowContext.ExecuteCommand(
                    new MultiCommand2(
                        new SelectOutputsAction(-1),
                        new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                        new CommandIndex(-1),
                        new SelectEthernetOrDmxAction(SelectEthernetOrDmxAction.SelectionMode.EthernetPage),
                        true,
                        ""),
                    false);
            } 
            else if (e.AddedItems[0] == DMXTab )
            {

                WindowContext.ExecuteCommand(
                    new MultiCommand2(
                        new SelectOutputsAction(-1),
                        new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                        new CommandIndex(-1),
                        new SelectEthernetOrDmxAction(SelectEthernetOrDmxAction.SelectionMode.DMXPage),
                        true,
                        ""),
                    false);
            }
        }
    }

    /// <summary>
    /// Selects the controller picked in the combo box after clearing the same selections, with the
    /// same processing and initialization guards as the tab handler. SelectedIndex is passed as it
    /// stands, including -1.
    /// </summary>
    private void ComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            //exit reentrancy
            if (WindowContext.IsCommandProcessing())
                return;

            if (!IsInitialized)
                return; //has not been set up yet since user control has not been initialized

            WindowContext.ExecuteCommand(
                new MultiCommand2(
                    new SelectOutputsAction(-1),
                    new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                    new CommandIndex(-1),
                    new SelectMapping(ipAddressComboBox.SelectedIndex),
                    true,
                    ""),
                false);
        }

    }
    #endregion Event Handlers

    #region Timed Events
    /// <summary>
    /// Posts the same address change and reorder as the inline timer handler in ipAddress_Changed,
    /// on the UI dispatcher.
    /// </summary>
    private void OnTimedEvent(object? sender, ElapsedEventArgs e)
    {
        UiDispatcher.PostWithWriteLock(delegate (object? state)
        {
            WindowContext.ExecuteCommand(
                new MultiCommand2(
                    new ChangeIpAddressEdit(ipAddress.IPAddress),
                    new OrderMappingsAction(),
                    true,
                    "Change IP address"),
                false);
        }, null);
    }

    private void OnRemoveTimedEvent(object? sender, ElapsedEventArgs e)
    {
        // The timer fires on a thread-pool thread, so the removal is posted to the UI dispatcher
        // with the write lock.
        UiDispatcher.PostWithWriteLock(RemoveSelectedMapping, null);
    }

    /// <summary>
    /// Removes the selected controller's mapping; the output, strip and command selections are
    /// cleared first, as the tab and controller changes do.
    /// </summary>
    private void RemoveSelectedMapping(object? state)
    {
        // The index is read when the posted callback runs, not when the button was clicked. A
        // value of -1 means no controller is selected, and nothing is removed.
        int index = AppContext.SelMappingIndex;
        if (index == -1)
            return;

        // The mapping selection is cleared to -1 before RemoveNetMappingCommand removes the
        // mapping at the saved index.
        WindowContext.ExecuteCommand(
            new MultiCommand2(
                new SelectOutputsAction(-1),
                new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                new CommandIndex(-1),
                new SelectMapping(-1),
                new RemoveNetMappingCommand(index),
                true,
                "Remove mapping"),
            false);
    }
    #endregion Timed Events
}
