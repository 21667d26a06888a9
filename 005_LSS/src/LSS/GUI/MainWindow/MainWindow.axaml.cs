/*
 * Main window of the application, which exposes its commands as bindable properties and handles
 * window-level events. Closing first checks the grids for unsaved changes and may show a dialog.
 * InitEmptyWorkspace resets the shared AppContext to a single bank, SD card and grid. A native
 * "Open Recent" submenu under "File" is rebuilt whenever the recent-workspace list changes. The
 * position and size handlers record the window's geometry into AppContext.WESettings or into
 * origPosition and origSize; OnBeforeSaveLayout uses those remembered values to put the window
 * back before the layout is saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow;

public partial class MainWindow : LSSWindow
{
    /// <summary>
    /// Each property below returns the matching command field as ICommand with no setter, so
    /// callers can invoke a command but not replace it.
    /// </summary>
    public ICommand PasteSceneCommand => pasteSceneCommand;

    public ICommand AddBankCommand => addBankCommand;

    public ICommand RenameBankCommand => renameBankCommand;

    public ICommand RemoveBankCommand => removeBankCommand;

    public ICommand AddStripSceneCommand => addStripSceneCommand;

    public ICommand AddVideoSceneCommand => addVideoSceneCommand;

    public ICommand AddMultiSceneCommand => addMultiSceneCommand;

    public ICommand RemoveSceneCommand => removeSceneCommand;

    public ICommand EditSceneCommand => editSceneCommand;

    public ICommand PlayPauseShowCommand => playPauseShowCommand;

    public ICommand PlayFromShowCommand => playFromShowCommand;

    public ICommand StopShowCommand => stopShowCommand;

    public ICommand AddShowCommand => addShowCommand;

    public ICommand RenameShowCommand => renameShowCommand;

    public ICommand RemoveShowCommand => removeShowCommand;

    public ICommand MappingCommand => mappingCommand;

    public ICommand ControlsCommand => controlsCommand;

    public ICommand SceneStartCommandsCommand => sceneStartCommands;

    public ICommand SceneEndCommandsCommand => sceneEndCommands;

    public ICommand StartupCommandsCommand => startupCommands;

    public ICommand WorkspaceSettingsCommand => workspaceSettingsCommand;

    public ICommand SoftwareSettingsCommand => softwareSettingsCommand;

    public ICommand LssSpiSettingsCommand => lssSpiSettingsCommand;

    public ICommand BackgroundCommand => backgroundCommand;

    public ICommand ForegroundCommand => foregroundCommand;

    public ICommand ExportToSDCardCommand => exportToSdCardCommand;

    public ICommand ExportSceneCommand => exportSceneCommand;

    public ICommand ExportBankCommand => exportBankCommand;

    public ICommand ExportShowCommand => exportShowCommand;

    public ICommand ImportSceneCommand => importSceneCommand;

    public ICommand ImportBankCommand => importBankCommand;

    public ICommand ImportShowCommand => importShowCommand;

    public ICommand RenderVideoSceneCommand => renderVideoSceneCommand;

    public ICommand RenderVideoShowCommand => renderVideoShowCommand;

    public ICommand RemoveUnusedScenesButtonCommand => removeUnusedScenesButtonCommand;

    public ICommand ResetCommand => resetCommand;

    public ICommand Layout1Command => layout1Command;

    public ICommand Layout2Command => layout2Command;

    public ICommand Layout3Command => layout3Command;

    public ICommand FullscreenLSSCommand => fullScreenCommand;

    public ICommand EditModeCommand => editModeCommand;

    public ICommand AboutCommand => aboutCommand;

    public ICommand HelpCommand => helpCommand;

    public ICommand FeedbackCommand => feedbackCommand;

    protected override async Task<bool> OnClosing()
    {
        // With no grid changes reported, the method returns true without showing any dialog.
        if (!await AppContext?.WEGrids?.HaveChangesAsync())
        {
            return true;
        }
        AskBeforCloseWindow askBeforCloseWindow = this.GetWindow<AskBeforCloseWindow>();
        AskBeforeCloseResult closeResult = await askBeforCloseWindow.ShowDialog<AskBeforeCloseResult>(this);
        // Only a choice other than Cancel or Save returns true; both of those return false.
        switch (closeResult.CloseActionSelected)
        {
        case CloseAction.Cancel:
            return false;
        case CloseAction.Save:
            return false;
        default:
            return true;
        }
    }

    public override void UpdateControls()
    {
        if (ShowsUC != null)
        {
            ShowsUC.UpdateControls();
        }
    }

    /// <summary>
    /// Being async void, nothing awaits this method, so every exception is caught here and written
    /// only to Debug output; a failed check is never shown to the user.
    /// </summary>
    private async void CheckForNewVersionAsync()
    {
        try
        {
            var (latestVersion, releaseNotes, isNewer) = await AppContext.CheckForUpdate();
            // The dialog appears only when the check reports a newer version; otherwise the method
            // ends silently.
            if (isNewer)
            {
                var message = $"A new version of LSS is available!\n\n" +
                              $"Current version: {AppContext.LSSVersion}\n" +
                              $"Latest version: {latestVersion}\n\n" +
                              $"Release notes:\n{releaseNotes}";

                // MinWidth and MaxWidth are both 500, which fixes the box width however long the
                // release notes are.
                var msgbox = MsBox.Avalonia.MessageBoxManager
                                 .GetMessageBoxStandard(new MsBox.Avalonia.Dto.MessageBoxStandardParams
                                 {
                                     ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.Ok,
                                     ContentTitle = "Update Available",
                                     ContentMessage = message,
                                     Icon = MsBox.Avalonia.Enums.Icon.Info,
                                     WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                     MinWidth = 500,
                                     MaxWidth = 500
                                 });

                await msgbox.ShowWindowDialogAsync(this);
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"Failed checking for update: {ex.Message}");
        }
    }

    /// <summary>
    /// Resets the shared AppContext so the window shows a fresh, unsaved workspace with one bank,
    /// one SD card export setting and one active grid.
    /// </summary>
    private void InitEmptyWorkspace()
    {
        AppContext.hzc();
        // Every step between DisableCommands and EnableCommands runs while the window's commands
        // are disabled.
        AppContext.MainWindow.WindowContext.DisableCommands();
        AppContext.MainWindow.WindowContext.ClearCommands();
        AppContext.Workspace.jjk();
        // Both paths are cleared, so the new workspace has no file location.
        AppContext.Paths.WorkspacePath = "";
        AppContext.Paths.WorkspaceDirectoryPath = "";
        AppContext.MainWindow.Title = AppContext.MainWindow.DefaultTitle;
        AppContext.MainWindow.WindowContext.EnableCommands();
        AppContext.WEBanks.kbk(new SceneBank("Bank 1"));
        AppContext.WESDCards.iag(new ExportSettings("SD card 1"));
        AppContext.WEGrids.jpo(new DefaultGrid2
        {
            IsActive = true
        });
        // Selects the first bank so that BanksUC.UpdateControls has a selection to show.
        AppContext.SelBankIndex = 0;
        BanksUC.UpdateControls();
        AppContext.LastOpenedWindow.WindowContext.UpdateTitle();
        AppContext.ProgressBar.Stop();
        // idb is called only when the indicator returned by ida is enabled.
        if (StatusIndicator.ida().IsEnabled)
        {
            StatusIndicator.ida().idb();
        }
    }

    /// <summary>
    /// Each lookup below returns quietly if it fails: no top level, no native menu, or no "File"
    /// item.
    /// </summary>
    private void InitNativeOpenRecentMenu()
    {
        TopLevel topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null)
        {
            return;
        }

        NativeMenu menu = NativeMenu.GetMenu(topLevel);
        if ((object)menu == null)
        {
            return;
        }

        NativeMenuItem nativeMenuItem = menu.Items.OfType<NativeMenuItem>().FirstOrDefault((NativeMenuItem x) => x.Header == "File");
        if ((object)nativeMenuItem == null)
        {
            return;
        }

        // A "File" item with no submenu gets an empty one so the recent item can be inserted into
        // it.
        if ((object)nativeMenuItem.Menu == null)
        {
            nativeMenuItem.Menu = new NativeMenu();
        }

        this.openRecentNativeSubMenu = new NativeMenu();
        this.openRecentNativeItem = new NativeMenuItem
        {
            Header = "Open Recent",
            Menu = this.openRecentNativeSubMenu
        };

        // The recent item goes right after "Open": if "Open" is at index 0 it is inserted at 1, if
        // at 3 then at 4, and if "Open" is not found it goes to index 1.
        int num = FindNativeMenuItemIndex(nativeMenuItem.Menu, "Open");
        num = ((num >= 0) ? (num + 1) : 1);
        nativeMenuItem.Menu.Items.Insert(num, this.openRecentNativeItem);
        RebuildOpenRecentNativeMenuItems();

        INotifyCollectionChanged notifyCollectionChanged = AppContext?.Paths?.RecentWorkspaceFiles;
        if (notifyCollectionChanged != null)
        {
            // Removing the handler before adding it leaves exactly one subscription even if this
            // method runs more than once.
            notifyCollectionChanged.CollectionChanged -= new NotifyCollectionChangedEventHandler(RecentWorkspaceFiles_CollectionChanged);
            notifyCollectionChanged.CollectionChanged += new NotifyCollectionChangedEventHandler(RecentWorkspaceFiles_CollectionChanged);
        }
    }

    /// <summary>
    /// Returns the index of the first NativeMenuItem whose Header equals the given text, or -1 if
    /// there is none; entries that are not NativeMenuItem are skipped.
    /// </summary>
    private int FindNativeMenuItemIndex(NativeMenu menu, string header)
    {
        for (int i = 0; i < menu.Items.Count; i++)
        {
            NativeMenuItem nativeMenuItem = menu.Items[i] as NativeMenuItem;
            if (nativeMenuItem != null && nativeMenuItem.Header == header)
            {
                return i;
            }
        }

        return -1;
    }

    private void RecentWorkspaceFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // The rebuild is posted to the UI thread because it changes menu items; Post returns at
        // once and the rebuild runs later.
        Dispatcher.UIThread.Post(delegate
        {
            RebuildOpenRecentNativeMenuItems();
        });
    }

    private void RebuildOpenRecentNativeMenuItems()
    {
        // Both menu objects exist only after InitNativeOpenRecentMenu has reached its end, so
        // before that there is nothing to rebuild.
        if (this.openRecentNativeSubMenu == null ||
                            this.openRecentNativeItem == null)
        {
            return;
        }

        this.openRecentNativeSubMenu.Items.Clear();
        // Drops blank paths, keeps the first of any paths that differ only in case, and limits the
        // list to 20 items; for example ["a.lss", "A.LSS", " ", "b.lss"] becomes ["a.lss",
        // "b.lss"].
        List<string>? source = AppContext.Paths.RecentWorkspaceFiles?.Where((string x) => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Take(20)
            .ToList();
        if (source == null || source.Count == 0)
        {
            // An empty list shows a disabled placeholder and also disables the parent "Open
            // Recent" item.
            this.openRecentNativeSubMenu.Items.Add(new NativeMenuItem
            {
                Header = "(no recent files)",
                IsEnabled = false
            });
            this.openRecentNativeItem.IsEnabled = false;
            return;
        }

        this.openRecentNativeItem.IsEnabled = true;
        foreach (string selectedPath in source)
        {
            // Paths whose file no longer exists still appear in the menu but are disabled; each
            // command captures its own selectedPath from its loop iteration.
            NativeMenuItem value = new NativeMenuItem
            {
                Header = selectedPath,
                IsEnabled = File.Exists(selectedPath),
                Command = new RelayCommand(delegate
                {
                    OpenRecentFromNativeMenu(selectedPath);
                })
            };
            this.openRecentNativeSubMenu.Items.Add(value);
        }
    }

    private async void OpenRecentFromNativeMenu(string selectedPath)
    {
        // A null result means there is no file to open, and the method returns without loading.
        string fileToOpen = AppContext.Paths.HandleMissingRecentFileAndShield(selectedPath);

        if (fileToOpen == null)
        {
            return;
        }
        // A successful load records the path as recent; a failed load removes it from the recent
        // list.
        if (await AppContext.LLazyWESettingsAsync.LoadWorkspaceAsync(fileToOpen))
        {
            AppContext.RememberRecentWorkspaceFile(fileToOpen);
        }
        else
        {
            AppContext.RemoveFromRecentWorkspaceFiles(fileToOpen);
        }
    }

    public void RememberOrigPositionAndSize()
    {
        // The layout is updated first so that the position and client size read next are current.
        base.UpdateLayout();
        origPosition = base.Position;
        origSize = base.ClientSize;
    }

    public void SetPositionAndSizeFromSettings(ViewLayoutSettings weSettings)
    {
        // A zero width or height means no usable size is stored, and the window is left unchanged.
        if (weSettings.WindowSize.Width == 0.0 || weSettings.WindowSize.Height == 0.0)
        {
            return;
        }

        // Stored coordinates are truncated to whole pixels, so for example 120.7 becomes 120.
        base.Position = new PixelPoint((int)weSettings.WindowPosition.X, (int)weSettings.WindowPosition.Y);
        base.Width = weSettings.WindowSize.Width;
        base.Height = weSettings.WindowSize.Height;
        base.UpdateLayout();
    }

    /// <summary>
    /// Holds the shared write lock while it reads and changes the window settings. Moves are
    /// ignored until the window is opened and initialized, while it is closing, and while a
    /// workspace is loading.
    /// </summary>
    protected override void OnPositionChanged(Avalonia.Point pos)
    {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            if (!IsOpenedAndPositionAndSizeInitialized || base.IsClosing || AppContext.IsWorkspaceLoading)
            {
                return;
            }
            ViewLayoutSettings wESettings = AppContext.WESettings;
            // An unchanged position returns early, so it never marks the workspace as changed.
            if (wESettings.WindowPosition == pos)
            {
                return;
            }
            wESettings.WindowPosition = pos;
            // When the position is saved with the workspace, a move marks the workspace as
            // changed; otherwise the position is kept in origPosition for OnBeforeSaveLayout.
            if (wESettings.SaveWindowPosition)
            {
                AppContext.MainOpenedWindow.WindowContext.ChangesDetected = true;
            }
            else
            {
                origPosition = new PixelPoint((int)pos.X, (int)pos.Y);
            }
        }
    }

    /// <summary>
    /// Follows the same lock, guards and branches as OnPositionChanged, but for the window size and
    /// origSize.
    /// </summary>
    protected override void OnSizeChanged(Avalonia.Size size)
    {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            if (!IsOpenedAndPositionAndSizeInitialized || base.IsClosing || AppContext.IsWorkspaceLoading)
            {
                return;
            }
            ViewLayoutSettings wESettings = AppContext.WESettings;
            if (wESettings.WindowSize == size)
            {
                return;
            }
            wESettings.WindowSize = size;
            if (wESettings.SaveWindowPosition)
            {
                ApplicationHost.GetInstance().Context.MainOpenedWindow.WindowContext.ChangesDetected = true;
            }
            else
            {
                origSize = size;
            }
        }
    }

    /// <summary>
    /// Under the write lock, when positions are not saved but last position and size are used, the
    /// window is set back to origPosition and origSize before the layout is saved. A zero origSize
    /// width or height means nothing was recorded, and the window is left as it is.
    /// </summary>
    protected override void OnBeforeSaveLayout()
    {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            ViewLayoutSettings wESettings = AppContext.WESettings;
            if (!wESettings.SaveWindowPosition && wESettings.UseLastPositionAndSize && origSize.Width != 0.0 && origSize.Height != 0.0)
            {
                base.Position = origPosition;
                base.Width = origSize.Width;
                base.Height = origSize.Height;
                base.UpdateLayout();
            }
        }
    }
}
