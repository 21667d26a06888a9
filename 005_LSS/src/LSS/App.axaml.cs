/*
 * Starts the Avalonia desktop application, chooses between two UI designs and handles workspace
 * files opened through the OS on macOS. RegisterServices sets up the web view and initializes or
 * resets the shared ApplicationController context under its write lock. Initialize loads XAML and
 * adds one of two style sets, picked by Program.IsNewGuiEnabled or the context's UseNewDesign
 * flag, followed by dock styles. OnFrameworkInitializationCompleted shows a splash window and then
 * posts CompleteApplicationStart. CompleteApplicationStart builds the real main window, binds it
 * to the context, shows it and closes the splash.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Egorozh.ColorPicker.Dialog;
using LSS.GUI;
using LSS.GUI.MainWindow;
using MainWindow = LSS.GUI.MainWindow.MainWindow;
using LSS.GUI.NewDesign.Shell;
using FenbeRa;
using FenbeRa.SystemUtils;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;
using FenbeRa.GUIUtils;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Layout;
using AvaloniaWebView;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Platform;


namespace LSS
{
    public class App : Application
    {
        /// <summary>
        /// Set in OnFrameworkInitializationCompleted and closed at the end of
        /// CompleteApplicationStart, so that method relies on it having been assigned first.
        /// </summary>
        SplashWindow splash;

        public App()
        {
            // Only macOS subscribes, so on other platforms nothing in this class receives
            // UrlsOpened.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                // macOS forwards ls4 setup/workspace file opens to Avalonia as UrlOpenedEventArgs.
                UrlsOpened += OnUrlsOpened;
            }
        }
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);

            // Either flag selects the new design, which gets only the ColorPicker Fluent theme and
            // the global styles; the old design gets its own text, window, color-picker dialog and
            // global styles.
            if (Program.IsNewGuiEnabled() || ApplicationController.GetInstance().Context.UseNewDesign)
            {
                Styles.Add(new StyleInclude((Uri?)null) { Source = new Uri("avares://Avalonia.Controls.ColorPicker/Themes/Fluent/Fluent.xaml", UriKind.Absolute) });
                Styles.Add(new StyleInclude((Uri?)null) { Source = new Uri("avares://LSS4/GUINewDesign/Styles/GlobalStyles.axaml", UriKind.Absolute) });
            }
            else
            {
                Styles.Add(new StyleInclude((Uri?)null) { Source = new Uri("avares://NP.Ava.Visuals/Themes/TextStyles.axaml", UriKind.Absolute) });
                Styles.Add(new StyleInclude((Uri?)null) { Source = new Uri("avares://NP.Ava.Visuals/Themes/CustomWindowStyles.axaml", UriKind.Absolute) });
                Styles.Add(new Egorozh.ColorPicker.Dialog.FluentTheme(null));
                Styles.Add(new StyleInclude((Uri?)null) { Source = new Uri("avares://Avalonia.Controls.ColorPicker/Themes/Fluent/Fluent.xaml", UriKind.Absolute) });
                Styles.Add(new OldDesignGlobalStyles());
            }

            // Dock styles are added after either set, so they sit later in Styles than the design
            // styles.
            AddPlatformStyles();
        }

        public override void RegisterServices()
        {
            base.RegisterServices();

            // On Windows this resolves under the local application data folder, for example
            // ...\AppData\Local\LED Strip Studio\LSS 4\WebView2.
            string persistentWebViewRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "LED Strip Studio",
                "LSS 4",
                "WebView2");

            // A failure to create the folder is swallowed, so startup continues without it.
            try
            {
                Directory.CreateDirectory(persistentWebViewRoot);
            }
            catch
            {
            }

            AvaloniaWebViewBuilder.Initialize(null);

            // Initialize runs only when no context exists yet, but ResetApplication runs on every
            // call, and both happen while the write lock is held.
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().Context == null)
                {
                    ApplicationController.GetInstance().Initialize();
                }

                ApplicationController.GetInstance().Context.ResetApplication();
            }
        }
        /// <summary>
        /// The splash becomes the main window first, so the desktop lifetime has a window to show
        /// while the real one is prepared.
        /// </summary>
        public override async void OnFrameworkInitializationCompleted()
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    ApplicationController.GetInstance().Context.Desktop = desktop;
                    splash = new SplashWindow();
                    desktop.MainWindow = splash;

                    // This keeps the splash as the only window for at least one second. The posted
                    // call runs at Background priority, after the UI thread's higher-priority
                    // pending work.
                    await Task.Delay(1000);
                    Avalonia.Threading.Dispatcher.UIThread.Post(
                        () => CompleteApplicationStart(),
                        Avalonia.Threading.DispatcherPriority.Background);
                }
            }

            base.OnFrameworkInitializationCompleted();
        }

        private void AddPlatformStyles()
        {
            Styles.Add(new LSS.GUI.DockStyles());
        }

        private void OnUrlsOpened(object? sender, UrlOpenedEventArgs e)
        {
            // The task is discarded. OnUrlsOpenedAsync catches its own exceptions, so nothing
            // escapes to the event source.
            _ = OnUrlsOpenedAsync(e);
        }

        private async Task OnUrlsOpenedAsync(UrlOpenedEventArgs e)
        {
            try
            {
                foreach (string url in e.Urls ?? Array.Empty<string>())
                {
                    if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) || !uri.IsFile)
                        continue;

                    string path = Uri.UnescapeDataString(uri.LocalPath);
                    await OpenLs4Async(path);
                    break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This method opens nothing itself and completes synchronously. It rejects blank paths,
        /// normalizes the path to a full path (keeping the input if that throws), and accepts only
        /// .ls4 or .lss4bundle files, case-insensitively, that exist. It then stores the path in
        /// Paths.UserActivatedWorkspaceFilePath for other code to act on.
        /// </summary>
        private Task OpenLs4Async(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return Task.CompletedTask;

            try
            {
                path = Path.GetFullPath(path);
            }
            catch
            {
            }

            if (!string.Equals(Path.GetExtension(path), ".ls4", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(Path.GetExtension(path), ".lss4bundle", StringComparison.OrdinalIgnoreCase))
            {
                return Task.CompletedTask;
            }

            if (!File.Exists(path))
                return Task.CompletedTask;

            using (LockManager.Instance.WriteLock())
            {
                try
                {
                    ApplicationController.GetInstance().Context.Paths.UserActivatedWorkspaceFilePath = path;
                }
                catch (Exception)
                {
                }
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// This runs on the UI thread through the Background-priority post from
        /// OnFrameworkInitializationCompleted.
        /// </summary>
        public void CompleteApplicationStart()
        {
            if ((ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop))
            {
                using (LockManager.Instance.WriteLock())
                {
                              Window? mainWindow;
                              if (Program.IsNewGuiEnabled() || ApplicationController.GetInstance().Context.UseNewDesign)
                              {
                                  mainWindow = new ShellWindow();
                              }
                              else
                              {
                                  mainWindow = new GUI.MainWindow.MainWindow();
                              }
                              // The window is registered with McpBridge only while
                              // ApplicationController.IsBusy() reports true.
                              if (ApplicationController.IsBusy())
                              {
                                  System.Console.WriteLine("!!! MCP: Explicitly registering MainWindow in App.axaml.cs !!!");
                                  McpBridge.RegisterComponent(mainWindow);
                              }
                              desktop.MainWindow = mainWindow;

                              // Set window icon on Windows
                              if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                              {
                                  var iconUri = new Uri("avares://LSS4/Assets/logo_icon2.ico");
                                  // The asset stream is disposed when the block ends, after
                                  // WindowIcon has been constructed from it.
                                  using var iconStream = AssetLoader.Open(iconUri);
                                  desktop.MainWindow.Icon = new WindowIcon(iconStream);
                              }

                              // Adjust padding of Label and standard Button styles per platform
                              var buttonStyle = (Styles.FirstOrDefault(s => s is Style && ((Style)s).Selector?.ToString() == "Label") as Style);
                              // Only Style entries placed directly in App.Styles are searched, not
                              // styles inside the StyleInclude entries. buttonStyle holds the
                              // Label selector and textBoxStyle holds Button.standard.
                              var textBoxStyle = (Styles.FirstOrDefault(s => s is Style && ((Style)s).Selector?.ToString() == "Button.standard") as Style);
                              
                              // Both styles must be found or neither is changed. Windows gets zero
                              // padding, macOS gets -2 at the bottom, and other platforms keep
                              // their padding.
                              if (buttonStyle != null && textBoxStyle != null)
                              {
                                  if (OperatingSystem.IsWindows())
                                  {
                                      buttonStyle.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
                                      textBoxStyle.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
                                  }
                                  else if (OperatingSystem.IsMacOS())
                                  {
                                      buttonStyle.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, -2)));
                                      textBoxStyle.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, -2)));
                                  }
                              }

                              // Only Program.IsNewGuiEnabled is checked here. When UseNewDesign
                              // alone chose a ShellWindow, the as cast stores null.
                              if(! Program.IsNewGuiEnabled())
                                  ApplicationController.GetInstance().Context.MainWindow = mainWindow as MainWindow;

                              // The main window is bound to the shared context before it is shown.
                              // The splash closes only after Show, so an application window stays
                              // open throughout.
                              desktop.MainWindow.DataContext = ApplicationController.GetInstance().Context;
                              desktop.MainWindow.Show();
                              splash.Close();
                }
            }
        }
    }
}
