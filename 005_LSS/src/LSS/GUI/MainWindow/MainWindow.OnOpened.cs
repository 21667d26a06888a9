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
    protected override async void OnOpened()
    {
        try
        {
            global::System.Diagnostics.Debug.WriteLine("povedomleniya MainWindow - OnOpened() - started.");
            // Runs without being awaited. Its exceptions are only logged, so a failed save check
            // never stops the rest of startup.
            AppContext.LaunchAsyncAndForget(async delegate
            {
                global::System.Diagnostics.Debug.WriteLine("povedomleniya MainWindow - OnOpened() - CheckForSavingWorkspace started.");
                try
                {
                    await AppContext.CheckForSavingWorkspace(AppContext.MainWindow, forceCheck: true);
                    global::System.Diagnostics.Debug.WriteLine("povedomleniya MainWindow - OnOpened() - CheckForSavingWorkspace finished.");
                }
                catch (Exception ex)
                {
                    global::System.Diagnostics.Debug.WriteLine("povedomleniya - [async] MainWindow.OnOpened() - checkForSavingWorkspace - Exception: " + ex.ToString());
                }
            });
            // The designer previewer skips the update notice and the online version check.
            if (Design.IsDesignMode)
            {
                global::System.Diagnostics.Debug.WriteLine("povedomleniya MainWindow - OnOpened() - Design.IsDesignMode.");
            }
            else
            {
                AppContext.ShowUpdateInfoOnSoftwareOpen();
                // Not awaited. Startup goes on while the check runs, and the method catches its
                // own exceptions.
                CheckForNewVersionAsync();
            }
            relNavigationButtons.HandlesExternalGoBack = true;
            relNavigationButtons.GoBackExecute = delegate
            {
                AppContext.hzc();
            };
            WindowContext.OpenedAsync("LSS [" + AppContext.LSSVersion + "]", SaveLastSessionLayout: true);
            InitNativeOpenRecentMenu();
            // Runs under the shared read lock because other threads may change the settings and
            // bank list.
            AppContext.SelBankIndex = FenbeRa.SystemUtils.LockManager.Instance.ReadLockFunc(delegate
            {
                try
                {
                    // Keeps the saved index only while it is below the bank count. With 3 banks, a
                    // saved index of 3 falls back to 0, and so does any exception.
                    return (AppContext.WESettings.SelBankIndex + 1 <= AppContext.WEBanks.ToArray().Count()) ? AppContext.WESettings.SelBankIndex : 0;
                }
                catch (Exception)
                {
                }
                return 0;
            });
            // An empty workspace is prepared only when no file was opened from the command line.
            if (!AppContext.CommandLineOpenFile())
            {
                CheckLSSVariablesProblemsAndDisplayWarning();
                InitEmptyWorkspace();
            }
            global::System.Diagnostics.Debug.WriteLine("povedomleniya MainWindow - OnOpened() - ArtNetGoService.StartThreadAndCreateService();");
            LSS.Presenters.OutputPresenters.ArtNetGoService.iqs();
            AppContext.LaunchAsyncAndForget(async delegate
            {
                global::System.Diagnostics.Debug.WriteLine("povedomleniya MainWindow - OnOpened() - AppContext.LaunchAsyncAndForget - CheckForAutoLaunch();");
                try
                {
                    if (global::LSS.Presenters.OutputPresenters.PresentationCreatorRegularOutput.CheckForAutoLaunch(out var presentationInfo))
                    {
                        await Task.Delay(200);
                        // The file name is quoted so that a path with spaces reaches the new
                        // process as one argument.
                        AppContext.LaunchInNewProcess("-gop \"" + presentationInfo.FileName + "\"");
                    }
                }
                catch (Exception ex)
                {
                    AppContext.ShowErrMessageBox(ex.ToString());
                }
                AppContext.LastOrMainWindow.WindowContext.UpdateTitle();
                global::System.Diagnostics.Debug.WriteLine("povedomleniya MainWindow - OnOpened() - PasteBankCommand.NotifyCanExecuteChanged();");
                AppContext.MainWindow.PasteBankCommand.NotifyCanExecuteChanged();
                // The old-workspace check starts before the splash closes and is awaited after it,
                // so the splash does not wait for that check.
                Task task = AppContext.CheckForOldWorkspaceVersionAsync();
                AppContext.SplashWindow.CloseSplashAsyncAndForget();
                await task;
            });
            // Forms are unblocked right after the background tasks are launched, not after they
            // finish.
            AppContext.FormsContext.IsBlocked = false;
            LSS.Presenters.OutputPresenters.ArtNetGoService.iqt();
            global::System.Diagnostics.Debug.WriteLine("povedomleniya MainWindow - OnOpened() - finished.");
        }
        catch (Exception exception3)
        {
            // Every failure in this startup sequence ends up in a message box, because an
            // exception escaping this async void method would not reach any caller.
            AppContext.ShowErrMessageBox(exception3.Message + " - " + exception3.StackTrace);
        }
    }
}
