global using Program = AppStartup;
using System;
using System.Runtime.InteropServices;
using LSS.ExceptionHandler;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Avalonia.WebView.Desktop;
using FenbeRa.SystemUtils;

internal sealed class AppStartup
{
	private static bool _UseNewDesignGui;

	public static bool IsNewGuiEnabled() { return _UseNewDesignGui; }
	private static void SetUseNewDesignGui(bool value) { _UseNewDesignGui = value; }

	/// <summary>
	/// Drops only the last extension: "show.v2.lss" becomes "show.v2". Null or empty input is
	/// returned unchanged.
	/// </summary>
	private static string StripToShortName(string filename)
	{
		if (string.IsNullOrEmpty(filename))
			return filename;

		int dotIndex = filename.LastIndexOf('.');
		if (dotIndex == -1)
			return filename;

		return filename.Substring(0, dotIndex);
	}

	// Initialization code. Don't use any Avalonia, third-party APIs or any
	// SynchronizationContext-reliant code before AppMain is called: things aren't initialized
	// yet and stuff might break.
	// Main for handling STAThread.
	[STAThread]
	public static void Main(string[] args)
	{
		// WebView2 data goes to a per-user folder. Creation failures are ignored and the path is
		// still passed on.
		string webViewUserDataDir = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"LED Strip Studio", "LSS 4", "WebView2");

		try
		{
			Directory.CreateDirectory(webViewUserDataDir);
		}
		catch
		{
			// Ignore directory creation errors
		}

		// Set through the environment before Avalonia or any WebView starts, so WebView2 picks it
		// up.
		Environment.SetEnvironmentVariable(
			"WEBVIEW2_USER_DATA_FOLDER",
			webViewUserDataDir);

		bool testMode = false;
		SetUseNewDesignGui(false);
		var filteredArgs = new List<string>();
		bool enableMcp = false;
		bool enableMcpNetwork = false;
		int? mcpPortOverride = null;

		// Extract command line flags
		for (int i = 0; i < args.Length; i++)
		{
			var arg = args[i];
			if (arg == "--test-mode")
			{
				testMode = true;
			}
			else if (arg == "--mcp")
			{
				enableMcp = true;
			}
			else if (arg == "--mcp-network")
			{
				enableMcpNetwork = true;
			}
			else if (string.Equals(arg, "--mcp-port", StringComparison.OrdinalIgnoreCase))
			{
				// --mcp-port consumes the next argument only when it parses as an integer.
				// Otherwise the flag is dropped and that argument is handled on the next pass.
				if (i + 1 < args.Length && int.TryParse(args[i + 1], out int parsed))
				{
					mcpPortOverride = parsed;
					i++;
				}
			}
			else if (string.Equals(arg, "--new-gui", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(arg, "--gui=new-design", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(arg, "--new-design-gui", StringComparison.OrdinalIgnoreCase))
			{
				SetUseNewDesignGui(true);
			}
			else
			{
				// Unrecognised arguments are kept. The first one is taken as the workspace file.
				filteredArgs.Add(arg);
			}
		}

		if (testMode)
		{
			ApplicationHost.SetInitialized(true);
			Console.WriteLine("!!! MCP: Test mode activated via CLI flag !!!");
		}

		var passArgs = new List<string>();
		foreach (var v in filteredArgs)
		{
			passArgs.Add(v);
		}

		string file = "";
		if (passArgs.Count > 0)
		{
			file = passArgs[0];
		}

		System.Diagnostics.Trace.WriteLine(System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture);
		System.Diagnostics.Trace.WriteLine(System.Runtime.InteropServices.RuntimeInformation.OSArchitecture);

		/* initialize all stuffs */
		ApplicationHost.GetInstance().StartSubsystems();
		// The logger is created after StartSubsystems because the log file path comes from the
		// context.
		EZLogger.CreateLogger(ApplicationHost.GetInstance().Context.Paths.LogFile, false);
		EZLogger.DebugTraceEnabled = true;
		EZLogger.Info("----------START APPLICATION---------");

		// Settings load before the command-line overrides below, so --mcp, --mcp-network and
		// --mcp-port take precedence over stored values.
		ApplicationHost.GetInstance().ExecuteCommand(
			new LoadSettingsAction(), ActionKind.None, true, false);
		ApplicationHost.GetInstance().ExecuteCommand(
			new ImportLibraryAction(ApplicationHost.GetInstance().Context.Paths.LibsFile), ActionKind.None, true, false);
		// The installed fonts, which text elements fall back on (FontFallback).
		ApplicationHost.GetInstance().Context.RefreshFontFamilies();

		if (mcpPortOverride != null)
		{
			ApplicationHost.GetInstance().Context.McpPort = mcpPortOverride.Value;
		}

		if (enableMcpNetwork)
		{
			ApplicationHost.GetInstance().Context.McpBindMode = McpBindMode2.Network;
		}

		if (enableMcp)
		{
			ApplicationHost.GetInstance().Context.McpEnabled = true;
		}

		// The server starts when it is enabled either in the settings or by the flag.
		if (ApplicationHost.GetInstance().Context.McpEnabled || enableMcp)
		{
			McpServer.Instance().Start();
		}

		// Runs after the settings load, so every start uses brightness 255, speed 100% and a 1000
		// ms fade.
		InitializeLiveSettingsForStartup();

		ApplicationHost.GetInstance().StartMachines();

		// Blocks until the rendering machine has its context, which later steps dereference. Each
		// pass takes and releases the write lock.
		while (ApplicationHost.GetInstance().RenderingMachine.Context == null)
		{
			using (LockManager.Instance.WriteLock())
			{
			}
		}

		LSS.ExceptionHandler.LSSUnhandledExceptionHandler.RegisterHandlers();
		var appBuilder = BuildAppBuilder();
		// The workspace path from the command line is applied only on Windows.
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == true && file != "")
		{
			/* large lock for overall configuration */
			using (LockManager.Instance.WriteLock())
			{
				ApplicationHost.GetInstance().Context.Paths.UserActivatedWorkspaceFilePath = file;
			}
		}

		ApplicationHost.GetInstance().Context.ProgressBar.Start();
		// Returns only when the desktop lifetime ends; everything below is shutdown.
		appBuilder.StartWithClassicDesktopLifetime(args);

		/* locked section for fading out the preview */
		using (LockManager.Instance.WriteLock())
		{
			// A shorter fade so the 650 ms sleep below covers it: a 400 ms fade plus a 250 ms
			// margin.
			ApplicationHost.GetInstance().Context.LiveSettings.FadeDuration = 400;

			/* fade out the preview first */
			ApplicationHost.GetInstance().RenderingMachine.Context.GetLiveData().Goto(null, false);
		}

		/* sleep for the fade out duration plus a bit extra for flight render to complete */
		Thread.Sleep(650);

		/* after the flight render everything will be mostly idle, this forces the handles to be released */
		System.GC.Collect();
		// Runs before StopMachines so that finalizers release their handles first.
		System.GC.WaitForPendingFinalizers();

		/* exit all threads */
		ApplicationHost.GetInstance().StopMachines();
		// Settings and the library are saved after the machines stop. The logger closes last so
		// these steps can still log.
		ApplicationHost.GetInstance().ExecuteCommand(
			new SaveSettingsAction(), ActionKind.None, true, false);
		ApplicationHost.GetInstance().ExecuteCommand(
			new ExportLibraryFileAction(ApplicationHost.GetInstance().Context.Paths.LibsFile), ActionKind.None, true, false);
		ApplicationHost.GetInstance().StopSubsystems();

		EZLogger.Info("----------FINISHED---------");
		EZLogger.CloseLogger();
	}

	/// <summary>
	/// Ends the log as the end of Main does, for the exits that end the process before Main
	/// returns (the exit button).
	/// </summary>
	public static void WriteLogFile()
	{
		EZLogger.Info("----------FINISHED---------");
		EZLogger.CloseLogger();
	}

	private static void InitializeLiveSettingsForStartup()
	{
		var liveSettings = ApplicationHost.GetInstance().Context.LiveSettings;
		liveSettings.Brightness = 255;
		liveSettings.AnimationSpeedPerc = 100;
		liveSettings.FadeDuration = 1000;
	}

	// Avalonia configuration, don't remove; also used by visual designer.
	public static AppBuilder BuildAppBuilder() =>
		Avalonia.AppBuilder.Configure<LSS.App>()
			.UsePlatformDetect()
			.LogToTrace()
			.UseReactiveUI()
			.UseDesktopWebView();
}
