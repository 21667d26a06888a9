/*
 * Starts the application by parsing command-line flags, initializing the application controller
 * and logger, running the startup and library-loading commands, starting the machines and waiting
 * for the rendering machine's context before running the Avalonia desktop lifetime. When that
 * lifetime returns, Main fades out, stops the machines, saves the library to the same file it
 * loaded and closes the logger. The new-GUI choice is kept in a static field that other code reads
 * through IsNewGuiEnabled.
 */
using Avalonia;
using Avalonia.ReactiveUI;
using Avalonia.WebView.Desktop;
using LSS;
using LSS.ExceptionHandler;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;
using System.Diagnostics;
using System.Threading;

sealed class Program
{
    /// <summary>
    /// Reset to false at the start of Main and set only by one of the three new-GUI flags.
    /// </summary>
    private static bool _newGuiEnabled;

    public static bool IsNewGuiEnabled()
    {
        return _newGuiEnabled;
    }

    private static void SetNewGuiEnabled(bool enabled)
    {
        _newGuiEnabled = enabled;
    }

    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        bool enableTestMode = false;
        SetNewGuiEnabled(false);

        var givenArgs = new List<string>();

        // --test-mode must match exactly, while the new-GUI flags ignore case. Every other
        // argument is kept, in order, in givenArgs.
        foreach (string arg in args)
        {
            if (arg == "--test-mode")
            {
                enableTestMode = true;
            }
            else if (string.Equals(arg, "--new-gui", StringComparison.OrdinalIgnoreCase)
                     || string.Equals(arg, "--gui=new-design", StringComparison.OrdinalIgnoreCase)
                     || string.Equals(arg, "--new-design-gui", StringComparison.OrdinalIgnoreCase))
            {
                SetNewGuiEnabled(true);
            }
            else
            {
                givenArgs.Add(arg);
            }
        }
        
        if (enableTestMode == true)
        {
            ApplicationController.SetBusy(true);
            Console.WriteLine("!!! MCP: Test mode activated via CLI flag !!!");
        }

        {
            string activatedFile = "";
            if (givenArgs.Count > 0)
            {
                // Only the first remaining argument is used, as the file to activate; for example,
                // "--new-gui file1 file2" gives file1.
                activatedFile = givenArgs[0];
            }

            Trace.WriteLine(RuntimeInformation.ProcessArchitecture);
            Trace.WriteLine(RuntimeInformation.OSArchitecture);
            // ----------------LOGGER-----------------
            // initialize logger
            ApplicationController.GetInstance().Initialize();

            // The logger is created after Initialize because its file path is read from the
            // controller's context.
            EZLogger.CreateLogger(ApplicationController.GetInstance().Context.Paths.LogFile, false, EZLogger.LogAll);
            EZLogger.DebugTraceEnabled = true;
            if (enableTestMode== true)
            {
                DiagnosticsHelper.GetInstance().Start();
            }

            EZLogger.Info("----------START APPLICATION---------");

            ApplicationController.GetInstance().ExecuteCommand(new StartupTask(),
                ActionKind.None, true, false);

            ApplicationController.GetInstance().ExecuteCommand(new LibsLoader(ApplicationController.GetInstance().Context.Paths.LibsFile),
                ActionKind.None, true, false);

            // this initialization has to happen after Scene creation
            SetCurrentToDefaultValues();

            ApplicationController.GetInstance().StartMachines();

            // Polls until the rendering machine has a context. Each pass takes and releases the
            // write lock, so the loop also waits on whoever holds it.
            while (ApplicationController.GetInstance().RenderingMachine.Context == null) 
            {  //Wait for the rendering machine to be initialized
                using (LockManager.Instance.WriteLock())
                { }
            }

            LSSUnhandledExceptionHandler.RegisterExceptionHandlers();

            var builder = CreateAppBuilder();

            // The activated file path is stored only on Windows, only when an argument was given,
            // and under the write lock.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && activatedFile != "")
            {
                using (LockManager.Instance.WriteLock())
                {
                    ApplicationController.GetInstance().Context.Paths.UserActivatedWorkspaceFilePath = activatedFile;
                }
            }

            ApplicationController.GetInstance().Context.ProgressBar.Start();
            // Blocks until the desktop lifetime ends. It receives the unfiltered args, flags
            // included.
            builder.StartWithClassicDesktopLifetime(args);

            //fadeout 
            using (LockManager.Instance.WriteLock())
            {
                // The fade duration is lowered to 400 before the fade-out starts.
                ApplicationController.GetInstance().Context.LiveSettings.FadeDuration = 400;
                ApplicationController.GetInstance().RenderingMachine.Context.GetEngine().PerformFadeOut(null, false);

            }
            // Waits 650 ms after starting the fade, then forces a collection and waits for
            // finalizers before the machines are stopped.
            Thread.Sleep(650);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            ApplicationController.GetInstance().StopMachines();
            ApplicationController.GetInstance().ExecuteCommand(new ChangesSavedNotice(),
                 ActionKind.None, true, false);
            ApplicationController.GetInstance().ExecuteCommand(new SaveLibraryCommand(ApplicationController.GetInstance().Context.Paths.LibsFile),
                 ActionKind.None, true, false);
            ApplicationController.GetInstance().Shutdown();
            EZLogger.Info("----------FINISHED---------");
            // Closed last so that every shutdown step above can still log.
            EZLogger.CloseLogger();
        }
    }


    private static void SetCurrentToDefaultValues()
    {
        LightEffectSettings ls = ApplicationController.GetInstance().Context.LiveSettings;

        // Brightness 255, animation speed 100 percent and fade duration 1000 are the starting live
        // settings.
        ls.Brightness = 255;
        ls.AnimationSpeedPerc = 100;
        ls.FadeDuration = 1000;
    }
    

    
    // Avalonia configuration, don't remove.
    public static AppBuilder CreateAppBuilder()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI().UseDesktopWebView(false);
}
