/*
 * Lets the user edit the selected mapping: its IP address, its Ethernet and DMX tabs, and which
 * mapping is selected. Edits go through WindowContext.ExecuteCommand as CompositeCommand
 * instances, and the selection handlers do their work under LockManager's write lock. Changing the
 * IP or pressing remove first queues a blackout for the full LED range of every Ethernet output
 * while holding the write lock. A one-shot 50 ms timer then posts the follow-up work to the UI
 * thread. The panel also opens the device's web page and launches or brings forward the separate
 * LSS-Management tool, which is located differently on macOS and Windows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.GUI.NetUtils;
using FenbeRa.Ethernet;
using Avalonia.Threading;
using LSS.GUI.MappingWindow;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using System.Threading.Tasks;
using LSS.Library;
using LSS.Commands;
using LSS.Commands.MainMenuCommands;
using LSS.GUI.ConfigWindow;
using LSS.GUI.CoreUtils;
using LSS.GUI.SettingsWindow;
using FenbeRa;
using MsBox.Avalonia;

namespace LSS.GUI.Mapping;

public partial class MappingUC : DockWidget
{
   /// <summary>
   /// These are Win32 nCmdShow values for ShowWindowAsync: restore a minimized window, or show it
   /// in its current state.
   /// </summary>
   private const int SW_RESTORE = 9;
   private const int SW_SHOW = 5;

   /// <summary>
   /// These Win32 calls are used only by TryActivateRunningManagement_Windows, to bring an already
   /// running LSS-Management window to the front.
   /// </summary>
   [DllImport("user32.dll")]
   private static extern bool SetForegroundWindow(IntPtr hWnd);

   [DllImport("user32.dll")]
   private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

   [DllImport("user32.dll")]
   private static extern bool IsIconic(IntPtr hWnd);

   public override bool IsHelpVisible => true;

   public override void OnHelp()
   {
      var help = "docs/mapping/devicesandoutputs/index.html";
      FenbeRa.GUIUtils.GUIUtils.OpenUrl(help, ParentWindow);
   }

   public MappingUC()
   {
      InitializeComponent(true);
   }

   /// <summary>
   /// Selects the Ethernet tab and then refreshes the Ethernet panel, so it shows the current
   /// mapping's data.
   /// </summary>
   public void SelectEthernet()
   {
      ethernetTab.IsSelected = true;
      this.EthernetUC.UpdateControls();
   }

   public void SelectDMX()
   {
      DMXTab.IsSelected = true;
   }

   /// <summary>
   /// Syncs the mapping combo box to AppContext.SelMappingIndex before refreshing the address
   /// editor and both child panels.
   /// </summary>
   public override void UpdateControls()
   {
      ipAddressComboBox.SelectedIndex = AppContext.SelMappingIndex;
      ipAddress.UpdateControls();
      this.EthernetUC.UpdateControls();
      this.DMXUC.UpdateControls();
   }

   private void ipAddress_Changed(object? sender, RoutedEventArgs e)
   {
      // The mapping checks and the blackout queueing happen under one write lock, so the mapping
      // cannot change between the checks and the requests.
      using (LockManager.Instance.WriteLock())
      {

         if (AppContext.SelectedMapping == null)
            return;

         // Nothing happens if the edited address matches the mapping's current IP according to
         // CompareTo, so re-entering the same address queues no blackout and runs no command.
         if (AppContext.SelectedMapping.IP.CompareTo(ipAddress.IPAddress))
            return;
         var eth = AppContext.SelectedMapping.Ethernet;
         // Each output is blacked out from LED 0 over the sum of its strips' LED counts. For
         // example, strips of 100 and 50 LEDs give AddBlackoutRequest(outputNo, 0, 150).
         for (int outputNo = 0; outputNo < eth.Outputs.Count; outputNo++)
         {
            var output = eth.Outputs[outputNo];
            var size = 0;
            foreach (var strip in output.Strips)
               size += strip.LEDsCount;
            eth.AddBlackoutRequest(outputNo, 0, size);
         }
      }

      // The IP change runs 50 ms later, after the lock is released. The Elapsed handler runs off
      // the UI thread, so the command is posted through UiDispatcher.PostWrite, and
      // ipAddress.IPAddress is read when it runs, not when this handler ran.
      var timer = new System.Timers.Timer(50);

      timer.Elapsed += (s, e) =>
      {
         UiDispatcher.PostWrite(state =>
         {
            // Code to execute on the UI thread
            WindowContext.ExecuteCommand(new CompositeCommand(new ChangeIpAddressCommand(ipAddress.IPAddress),
               new OrderNetMappings(), true, "Change IP address"), false);

         }, null);
      };
      // With AutoReset off, the timer fires only once.
      timer.AutoReset = false;
      timer.Start();
   }
   
    /// <summary>
    /// Builds an http URL from the selected mapping's IP under the write lock, then opens it.
    /// </summary>
    private void webSettingsButton_OnClick(object sender, RoutedEventArgs args)
    {
        string url = "";
        using (LockManager.Instance.WriteLock())
        {
            var mapping = ApplicationController.GetInstance().Context.SelectedMapping;
            url = "http://" + mapping.IP.ToString();
        }
      
        try
        {
            // On Windows, shell-execute opens the URL with the default handler; on other systems
            // the "open" command gets the URL as its argument. A failure is only written to the
            // console.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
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
                    FileName = "open",
                    Arguments = url,
                    UseShellExecute = true
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error opening URL: {ex.Message}");
        }
    }

    /// <summary>
    /// Shows a modal Ok-only box centered on ParentWindow, with the app icon loaded from the avares
    /// asset. The task completes when the box is closed, which lets it serve as the showError
    /// callback for OpenAppBundle_Mac.
    /// </summary>
    private Task ShowErrorMsgBox(string message)
    {
        var uriString = $"avares://LSS4/Assets/logo_icon.ico";

        return MsBox.Avalonia.MessageBoxManager
            .GetMessageBoxStandard(new MsBox.Avalonia.Dto.MessageBoxStandardParams()
            {
                ContentTitle = "",
                ContentMessage = message,
                ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.Ok,
                Icon = MsBox.Avalonia.Enums.Icon.None,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri(uriString)))
            }).ShowWindowDialogAsync(this.ParentWindow);
    }

    /// <summary>
    /// Uses AppContext.BaseDirectory and falls back to the executing assembly's folder. The result
    /// can still be empty, and callers treat empty as "not found".
    /// </summary>
    private static string GetLss4BaseDirectory()
    {
        var baseDir = System.AppContext.BaseDirectory;
        if (string.IsNullOrWhiteSpace(baseDir))
        {
            var asmLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            if (!string.IsNullOrWhiteSpace(asmLocation))
            {
                baseDir = Path.GetDirectoryName(asmLocation) ?? string.Empty;
            }
        }

        return baseDir;
    }

    /// <summary>
    /// Any one marker (an Installations/MacOS folder, either project file, or a .git folder) is
    /// enough to accept the directory.
    /// </summary>
    private static bool LooksLikeRepoRoot(string dir)
    {
        if (Directory.Exists(Path.Combine(dir, "Installations", "MacOS")))
            return true;

        if (File.Exists(Path.Combine(dir, "LSS2022.sln")))
            return true;

        if (File.Exists(Path.Combine(dir, "LSS2022.csproj")))
            return true;

        return Directory.Exists(Path.Combine(dir, ".git"));
    }

    /// <summary>
    /// Walks up from the base directory and returns the parent of the first directory that looks
    /// like a repo root, not that directory itself. For example, if /a/b/LSS/bin/Debug is the base
    /// and /a/b/LSS holds .git, the result is /a/b. It returns empty when no level matches before
    /// the filesystem root.
    /// </summary>
    private static string FindRepoRootFromLss4()
    {
        var dir = GetLss4BaseDirectory();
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

            var up = Directory.GetParent(dir);
            if (up == null)
                return string.Empty;

            dir = up.FullName;
        }
    }

    private static string FindManagementApp_Debug_Mac()
    {
        var repoRoot = FindRepoRootFromLss4();
        if (string.IsNullOrWhiteSpace(repoRoot))
            return string.Empty;

        // The bundle is looked up under the folder returned above, which is the parent of the
        // directory that matched the markers.
        var app = Path.Combine(repoRoot, "Installations", "MacOS", "LSS-Management.app");
        return Directory.Exists(app) ? app : string.Empty;
    }

    private static string FindManagementApp_Release_Mac()
    {
        return Directory.Exists("/Applications/LSS-Management.app") ? "/Applications/LSS-Management.app" : string.Empty;
    }

    /// <summary>
    /// Reports an empty or missing bundle path through showError and returns false. Otherwise it
    /// runs "open -a &lt;bundle&gt;"; ArgumentList passes a path containing spaces as a single
    /// argument. True only means Process.Start did not throw.
    /// </summary>
    private static async Task<bool> OpenAppBundle_Mac(string appBundlePath, Func<string, Task> showError)
    {
        if (string.IsNullOrWhiteSpace(appBundlePath))
        {
            await showError("Cannot resolve LSS-Management.app path.");
            return false;
        }

        if (!Directory.Exists(appBundlePath))
        {
            await showError("LSS-Management.app was not found:\n" + appBundlePath);
            return false;
        }

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = "open",
                UseShellExecute = false
            };

            psi.ArgumentList.Add("-a");
            psi.ArgumentList.Add(appBundlePath);

            Process.Start(psi);
            return true;
        }
        catch (Exception ex)
        {
            await showError("Failed to start LSS-Management.\n\n" + ex.Message);
            return false;
        }
    }

    private static string FindManagementExeFromExecutableFolder_Windows()
    {
        // IMPORTANT:
        // This must come from the *executing* LSS4 (LSS-GUI) install folder, not AppContext.BaseDirectory.
        // In debug, AppContext.BaseDirectory may point at the repo root.
        var procPath = Environment.ProcessPath;
        if (procPath == null)
            throw new InvalidOperationException("Cannot determine process path.");

        var exeFolder = Path.GetDirectoryName(procPath);
        if (exeFolder == null)
            throw new InvalidOperationException("Cannot determine executable directory.");

        // At each level the development layout is checked before the installed layout, and the
        // first existing file wins. Reaching the filesystem root returns empty; the caller reports
        // empty and thrown exceptions differently.
        var dir = exeFolder;
        while (true)
        {
            // DEV LAYOUT: Installations/Windows/InnoSetup/Tools/LSS-Management/LSS-Management.exe
            var dev = Path.Combine(dir, "Installations", "Windows", "InnoSetup", "Tools", "LSS-Management", "LSS-Management.exe");
            if (File.Exists(dev))
                return dev;

            // INSTALLED LAYOUT: tools/LSS-Management/LSS-Management.exe
            var installed = Path.Combine(dir, "tools", "LSS-Management", "LSS-Management.exe");
            if (File.Exists(installed))
                return installed;

            var up = Directory.GetParent(dir);
            if (up == null)
                return string.Empty;

            dir = up.FullName;
        }
    }

    /// <summary>
    /// Makes the path absolute, trims trailing separators and upper-cases it, so comparisons ignore
    /// case and trailing slashes. For example, "c:\Tools\X\" becomes "C:\TOOLS\X".
    /// </summary>
    private static string NormalizePath(string path)
    {
        return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();
    }

    /// <summary>
    /// Returns true when a process with the same file name is running from exactly this path, even
    /// if its window cannot be focused yet. It returns false when no such process exists or process
    /// lookup fails. Same-named executables in other folders are skipped by the module path
    /// comparison.
    /// </summary>
    private static bool TryActivateRunningManagement_Windows(string managementExePath)
    {
        var targetPath = NormalizePath(managementExePath);
        var exeNameNoExt = Path.GetFileNameWithoutExtension(managementExePath);

        Process[] procs;
        try
        {
            procs = Process.GetProcessesByName(exeNameNoExt);
        }
        catch
        {
            return false;
        }

        foreach (var p in procs)
        {
            try
            {
                var modulePath = p.MainModule?.FileName;
                if (string.IsNullOrWhiteSpace(modulePath))
                    continue;

                if (NormalizePath(modulePath) != targetPath)
                    continue;

                var hWnd = p.MainWindowHandle;

                // Polls up to 20 times at 50 ms, about one second, blocking the calling thread,
                // which is the UI thread when called from the click handler.
                if (hWnd == IntPtr.Zero)
                {
                    // Window may not be ready yet; poll briefly.
                    for (int i = 0; i < 20 && hWnd == IntPtr.Zero; i++)
                    {
                        System.Threading.Thread.Sleep(50);
                        p.Refresh();
                        hWnd = p.MainWindowHandle;
                    }
                }

                if (hWnd == IntPtr.Zero)
                    return true; // already running, just can't focus window yet

                // Restore if minimized, otherwise just show/bring forward.
                if (IsIconic(hWnd))
                    ShowWindowAsync(hWnd, SW_RESTORE);
                else
                    ShowWindowAsync(hWnd, SW_SHOW);

                SetForegroundWindow(hWnd);
                return true;
            }
            catch
            {
                // Ignore processes we cannot inspect.
            }
        }

        return false;
    }

    /// <summary>
    /// On macOS only the /Applications bundle is tried. Elsewhere the order is: resolve the
    /// executable path, focus a running instance, confirm the file exists, then start it with its
    /// own folder as the working directory.
    /// </summary>
    private async void openLSSManagementButton_OnClick(object? sender, RoutedEventArgs args)
    {
        if (OperatingSystem.IsMacOS())
        {
            // Release path: /Applications/LSS-Management.app
            var appPath = FindManagementApp_Release_Mac();
            if (string.IsNullOrWhiteSpace(appPath))
            {
                await ShowErrorMsgBox("LSS-Management.app is not installed." + "\n\n");
                return;
            }

            await OpenAppBundle_Mac(appPath, ShowErrorMsgBox);
            return;
        }

        string managementExePath;
        try
        {
            managementExePath = FindManagementExeFromExecutableFolder_Windows();
        }
        catch (Exception ex)
        {
            await ShowErrorMsgBox("Failed to resolve LSS-Management path.\n\n" + ex.Message);
            return;
        }

        // An empty path means the upward search reached the root without finding either layout, so
        // the message lists both layouts and the current process path.
        if (string.IsNullOrWhiteSpace(managementExePath))
        {
            var exeFolder = Environment.ProcessPath ?? "(unknown)";
            await ShowErrorMsgBox(
                "LSS-Management was not found." + "\n\n" +
                "Checked up the folder tree for:" + "\n" +
                "- Installations\\Windows\\InnoSetup\\Tools\\LSS-Management\\LSS-Management.exe" + "\n" +
                "- tools\\LSS-Management\\LSS-Management.exe" + "\n\n" +
                "Current process path:" + "\n" + exeFolder);
            return;
        }

        // If it's already running, just bring it to front and do not start a second instance.
        if (TryActivateRunningManagement_Windows(managementExePath))
            return;

        // Start it if it's not running.
        if (!File.Exists(managementExePath))
        {
            await ShowErrorMsgBox("LSS-Management was not found:\n" + managementExePath);
            return;
        }

        try
        {
            var managementExeWorkingDir = Path.GetDirectoryName(managementExePath);
            if (string.IsNullOrWhiteSpace(managementExeWorkingDir))
            {
                await ShowErrorMsgBox("Cannot determine working directory:\n" + managementExePath);
                return;
            }

            var psi = new ProcessStartInfo
            {
                FileName = managementExePath,
                WorkingDirectory = managementExeWorkingDir,
                UseShellExecute = true
            };

            // Setting the working directory to the executable's folder makes relative file lookups
            // in LSS-Management resolve next to its executable.
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            await ShowErrorMsgBox("Failed to start LSS-Management.\n\n" + ex.Message);
        }
    }

   private void removeButton_OnClick(object? sender, RoutedEventArgs args)
   {
      // This queues the same full-range blackout per output as ipAddress_Changed, but without
      // checking that a mapping is selected.
      using (LockManager.Instance.WriteLock())
      {
         var eth = AppContext.SelectedMapping.Ethernet;
         for (int outputNo = 0; outputNo < eth.Outputs.Count; outputNo++)
         {
            var output = eth.Outputs[outputNo];
            var size = 0;
            foreach (var strip in output.Strips)
               size += strip.LEDsCount;
            eth.AddBlackoutRequest(outputNo, 0, size);
         }
      }

      // After the same 50 ms one-shot delay, the workspace-modified notification is posted to the
      // UI thread.
      var timer = new System.Timers.Timer(50);

      timer.Elapsed += (s, e) =>
      {
         UiDispatcher.PostWrite(state =>
         {
            // Code to execute on the UI thread

            CommandManager.LssWorkspaceModified();

         }, null);
      };
      timer.AutoReset = false;
      timer.Start();
   }

   private void tabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
   {
      // Selection changes raised while a command is being processed, or before the control is
      // initialized, return without issuing a nested command.
      using (LockManager.Instance.WriteLock())
      {
         if (this.WindowContext.IsCommandProcessing())
            return;

         if (IsInitialized == false)
            return;

         // Changing mapping can sometimes temporarily produce empty added/removed lists if the TabStrip is rebuilt
         // while selection isn't changing. Guard against out-of-range access.
         if (e.AddedItems.Count != 1)
            return;

         // Both branches send the same composite, passing -1 and an empty strip address to the
         // first three steps; they differ only in the Ethernet or DMX target given to
         // SelectEthernetOrDmxAction.
         if (e.AddedItems[0] == ethernetTab)
            this.WindowContext.ExecuteCommand(new CompositeCommand(
                  new AddressArgument(-1),
                  new DeviceRemoveCommand(StripAddress.Empty()),
                  new SelectDmxItemAction(-1),
                  new SelectEthernetOrDmxAction(SelectEthernetOrDmxAction.SelectionTarget.Ethernet),
               true, ""), false);
         else if (e.AddedItems[0] == DMXTab)
            this.WindowContext.ExecuteCommand(new CompositeCommand(
                  new AddressArgument(-1),
                  new DeviceRemoveCommand(StripAddress.Empty()),
                  new SelectDmxItemAction(-1),
                  new SelectEthernetOrDmxAction(SelectEthernetOrDmxAction.SelectionTarget.Dmx),
                  true, ""), false);

      }
   }

   /// <summary>
   /// Uses the same guards as the tab handler, then sends the same -1 and empty-address steps
   /// followed by SelectMappingAction with the combo's current index, which is passed as-is even
   /// when it is -1.
   /// </summary>
   private void ComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
   {
      using (LockManager.Instance.WriteLock())
      {
         if (this.WindowContext.IsCommandProcessing())
            return;

         if (!IsInitialized)
            return;

         this.WindowContext.ExecuteCommand(new CompositeCommand(
                  new AddressArgument(-1),
                  new DeviceRemoveCommand(StripAddress.Empty()),
                  new SelectDmxItemAction(-1),
                  new SelectMappingAction(ipAddressComboBox.SelectedIndex),
               true, ""), false);
      }
   }

}
