/*
 * Hosts an embedded web chat page in a single-instance window and sends it diagnostic text about
 * the OS, the primary screen and the open workspace. On load, Window_Loaded builds that text into
 * a view model and passes the view model's address to LoadChatWebViewAsync. LoadChatWebViewAsync
 * shows a spinner, waits a minimum time, and then checks three things in order: the WebView2
 * runtime on Windows, a network, and a reachable chat host. Only after those checks does it create
 * the WebView. Each failure it reports, including a failed navigation and the 30-second timer,
 * ends in ShowWebViewFallback with a message chosen by classifying the error. The spinner is a
 * half-circle arc redrawn by a 16 ms dispatcher timer, which ShowLoading starts and HideLoading
 * stops.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Reflection;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using AvaloniaWebView;
using LSS.Data;
using FenbeRa.SystemUtils;
using Microsoft.Win32;
using WebViewCore.Events;

namespace LSS.GUI.Others
{
    public partial class ChatWindow : Window
    {
        /// <summary>
        /// Opened by InstallWebView2_Click through the operating system's default URL handler; the
        /// fallback panel offers it only when showActions is true.
        /// </summary>
        private const string WebView2DownloadUrl = "https://developer.microsoft.com/microsoft-edge/webview2/";
        /// <summary>
        /// Awaited before any check, so the spinner stays visible for at least 1.5 s even when a
        /// check fails at once.
        /// </summary>
        private const int MinimumLoadingMilliseconds = 1500;
        /// <summary>
        /// Pause between a successful navigation and revealing the WebView, so the page has a
        /// moment to paint behind the spinner.
        /// </summary>
        private const int HideLoadingAfterNavigationMilliseconds = 250;
        /// <summary>
        /// The loading timer is stopped in the finally block of LoadChatWebViewAsync, so this limit
        /// covers only the delay and the checks, not the page navigation that finishes later
        /// through events.
        /// </summary>
        private const int MaxLoadingTimeoutMilliseconds = 30000;
        /// <summary>
        /// The spinner is drawn in a 72×72 box around a centre of 36 with radius 28, which leaves
        /// an 8-unit margin to each edge.
        /// </summary>
        private const double SpinnerSize = 72;
        private const double SpinnerRadius = 28;
        private const double SpinnerCenter = SpinnerSize / 2;
        
        /// <summary>
        /// Holds the one live window. ShowOrActivate sets it, and the Closed handler clears it so
        /// that the next call builds a fresh window.
        /// </summary>
        private static ChatWindow? _instance = null;
        /// <summary>
        /// Ticks every 16 ms, about 60 times a second, and advances the arc only while the loading
        /// panel is shown.
        /// </summary>
        private readonly DispatcherTimer _spinnerTimer;
        /// <summary>
        /// Set in Window_Loaded from the view model and reused by the open-in-browser button; while
        /// it is still null, OpenExternalUrl does nothing.
        /// </summary>
        private string? _chatAddress;
        /// <summary>
        /// Start angle of the arc in degrees, kept in the range [0, 360) by RotateSpinner.
        /// </summary>
        private double _spinnerAngle;

        /// <summary>
        /// Reported to the chat as the "Window:" line; any name starting with "LED" is reported as
        /// "Main Window" instead.
        /// </summary>
        public string WindowName { get; set; } = "Chat";

        /// <summary>
        /// windowName is applied only when a new window is created. Later calls ignore it, bring
        /// the existing window forward and restore it if it is minimized.
        /// </summary>
        public static void ShowOrActivate(string? windowName = null)
        {
            if (_instance == null)
            {
                _instance = new ChatWindow();
                if (!string.IsNullOrEmpty(windowName))
                    _instance.WindowName = windowName;

                _instance.Show();
            }
            else
            {
                _instance.Activate();
                if (_instance.WindowState == WindowState.Minimized)
                    _instance.WindowState = WindowState.Normal;
            }
        }


        /// <summary>
        /// The XAML wiring (InitializeComponent) must run first, because the handlers below and the
        /// later methods use the named controls it creates.
        /// </summary>
        public ChatWindow()
        {
            InitializeComponent();
            _spinnerTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(16)
            };
            _spinnerTimer.Tick += SpinnerTimerOnTick;
            // Without this reset, ShowOrActivate would try to activate a window that is already
            // closed.
            Closed += (s, e) => _instance = null;
        }

        /// <summary>
        /// Keeps the spinner centred whenever its host changes size, for example when the window is
        /// resized while loading.
        /// </summary>
        private void SpinnerHostOnSizeChanged(object? sender, SizeChangedEventArgs e)
        {
            PositionSpinner();
        }

        /// <summary>
        /// Runs once when the window loads. It collects the diagnostics, stores the chat address
        /// and starts loading the chat. LoadChatWebViewAsync catches its own exceptions.
        /// </summary>
        private async void Window_Loaded(object? sender, RoutedEventArgs e)
        {
            // Shows the spinner at once while the diagnostics are gathered. LoadChatWebViewAsync
            // calls ShowLoading again, which restarts the timer that is already running.
            ShowLoading();
            
            var platformInfo = Environment.OSVersion.ToString();
            // Windows and macOS get a readable platform prefix in front of the raw version string;
            // any other system reports the raw string alone.
            string fullOsInfo;
            if (OperatingSystem.IsMacOS())
            {
                fullOsInfo = "macOS (" + platformInfo + ")";
            }
            else if (OperatingSystem.IsWindows())
            {
                fullOsInfo = "Windows (" + platformInfo + ")";
            }
            else
            {
                fullOsInfo = platformInfo;
            }
            
            // Reports the size of the primary screen, not the screen the window is on; the field
            // stays empty when no primary screen is known.
            var currentScreen = this.Screens.Primary;
            string screenInfo = "";

            if (currentScreen != null)
            {
                var bounds = currentScreen.Bounds;
                screenInfo = $"{bounds.Width}x{bounds.Height}";
            }
            
            var window = WindowName;
            if (window.StartsWith("LED"))
                window = "Main Window";
            
            var workspaceInfo = "";
            try
            {
                // The write lock is held for the whole summary and released when the try block
                // ends, whether it finishes normally or throws.
                using var _ = LockManager.Instance.WriteLock();
                var strips = ApplicationHost.GetInstance().Context.WEStrips;
                var mapping = ApplicationHost.GetInstance().Context.WEMapping;
                var banks = ApplicationHost.GetInstance().Context.WEBanks;
                var shows = ApplicationHost.GetInstance().Context.WEShows;
                var artnet = ApplicationHost.GetInstance().Context.WEArtNet;

                // Adds up NumOfLEDs over every strip for the "strips:" line, for example strips of
                // 60 and 40 LEDs give "2 (100 LEDs)".
                int totalLeds = 0;
                foreach (var strip in strips.LEDStrips)
                    totalLeds += strip.NumOfLEDs;

                var bankCount = banks.Count;
                var allBankScenes = banks.AllScenes;
                var allScenesCount = allBankScenes.Length;
                int stripSceneCount = 0, videoSceneCount = 0, multiSceneCount = 0, pixelSceneCount = 0;
                // Sorts scenes by the type name of their source. Sources that are null or of
                // another type match no case, so the four counts can add up to less than the total
                // scene count.
                foreach (var scene in allBankScenes)
                {
                    var sceneDataType = scene.GetSource()?.TypeName;
                    switch (sceneDataType)
                    {
                        case "StripScene": stripSceneCount++; break;
                        case "SceneVideo": videoSceneCount++; break;
                        case "MultiScene": multiSceneCount++; break;
                        case "PixelScene": pixelSceneCount++; break;
                    }
                }

                var showCount = shows.Count;
                var totalEvents = 0;
                var hasMusic = false;
                var hasMTC = false;
                // Events are summed across all shows. The music and MTC flags turn on if at least
                // one show uses that synchronizer type, and they never turn off again.
                foreach (var show in shows.Shows)
                {
                    totalEvents += show.Timeline.GetEvents().Count;
                    var syncType = show.Synchronization.SelectedSynchronizer.TypeName;
                    if (syncType == "SynchronizerAudio") hasMusic = true;
                    if (syncType == "SynchronizerMTC") hasMTC = true;
                }

                var mappingCount = mapping.NetMappingsCount;
                var connectedCount = 0;
                int dmxChannels = 0, ethernetLeds = 0;
                // For each mapping it counts connections, adds up DMX universe sizes and counts
                // the LEDs in the Ethernet strip groups; a null DMX or Ethernet section adds
                // nothing.
                foreach (var m in mapping.NetMappings)
                {
                    if (m.IsConnected)
                        connectedCount++;
                    if (m.DmxSection != null)
                    {
                        foreach (var universe in m.DmxSection.Items)
                            dmxChannels += universe.Size;
                    }
                    if (m.Ethernet != null)
                    {
                        foreach (var output in m.Ethernet.Outputs)
                        {
                            foreach (var group in output.Strips)
                                ethernetLeds += group.LEDsCount;
                        }
                    }
                }

                var artnetDevicesCount = 0;
                int totalAStrips = 0;
                // When no ArtNet mapping exists, both ArtNet counts stay 0.
                if (artnet.Mapping != null)
                {
                    artnetDevicesCount = artnet.Mapping.ADevices.Count;
                    foreach (var d in artnet.Mapping.ADevices)
                        totalAStrips += d.GetStrips().Count;
                }
                var licenseActive = !AppState.IsLicensed();
                
                // Builds one line per area, for example "banks: 2\nscenes: 5 (StripScene: 3,
                // SceneVideo: 1, MultiScene: 0, PixelScene: 1)\n...".
                workspaceInfo = $"banks: {bankCount}\nscenes: {allScenesCount} (StripScene: {stripSceneCount}, SceneVideo: {videoSceneCount}, MultiScene: {multiSceneCount}, PixelScene: {pixelSceneCount})\nshows: {showCount} (events: {totalEvents}, music: {(hasMusic ? "yes" : "no")}, MTC: {(hasMTC ? "yes" : "no")})\nstrips: {strips.LEDStrips.Count} ({totalLeds} LEDs)\nmappings: connected {connectedCount}/{mappingCount}, DMX Channels: {dmxChannels}, Ethernet LEDs: {ethernetLeds}\nArtNet: {artnetDevicesCount} devices, {totalAStrips} strips (license: {(licenseActive ? "active" : "expired")})"; 
            }
            catch (Exception)
            {
                // Any exception in the block throws away all partial counts and replaces the whole
                // summary with this fixed text.
                workspaceInfo = "error reading workspace info";
            }
            
            // The diagnostics are joined into Data as "Window", "OS", "Screen" and "Workspace
            // info" lines; the chat address is then read back from the view model's Address.
            var viewModel = new ChatWindowViewModel
            {
                Email = AppState.GetConfigPath(),
                Version = ApplicationHost.GetInstance().Context.Info.ProductVersion,
                Data = $"Window: {window}\nOS: {fullOsInfo}\nScreen: {screenInfo}\nWorkspace info: {workspaceInfo}",
            };
            
            DataContext = viewModel;
            _chatAddress = viewModel.Address;

            // new Uri needs a non-null absolute address, so the view model must supply one.
            await LoadChatWebViewAsync(new Uri(_chatAddress!));
        }

        /// <summary>
        /// Runs the load in fixed steps: reset the UI, arm the timeout, wait the minimum time,
        /// check the runtime, the network and the host, then create the WebView and set its URL.
        /// Each failed check shows a fallback and returns early. Any path that leaves through the
        /// finally block stops the timeout timer.
        /// </summary>
        private async Task LoadChatWebViewAsync(Uri chatUri)
        {
            WebView? webView = null;
            // Built on the first successful navigation and cached with ??=, so later navigations
            // post the same delegate.
            Action? hideLoadingToken = null;
            
            ShowLoading();
            var loadingTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(MaxLoadingTimeoutMilliseconds)
            };
            // Stops itself on the first tick, so it fires at most once. It then shows a timeout
            // message and removes any WebView.
            loadingTimer.Tick += (_, _) =>
            {
                loadingTimer.Stop();
                HideLoading();
                ShowWebViewFallback(
                    "Chat service timed out",
                    "The chat service did not respond within 30 seconds. Check your connection and try again.",
                    showActions: false,
                    removeWebView: true);
            };

            try
            {
                // Clears any earlier fallback panel and WebView, so a reload starts from a blank
                // host.
                webViewFallbackPanel.IsVisible = false;
                webViewHost.Content = null;
                loadingTimer.Start();
                await Task.Delay(MinimumLoadingMilliseconds);

                // The runtime check comes first because on Windows no WebView can be shown without
                // it, whatever the network state.
                if (OperatingSystem.IsWindows() && !IsWebView2RuntimeAvailable())
                {
                    ShowWebViewFallback(
                        "Online chat cannot be displayed",
                        "Microsoft Edge WebView2 Runtime is not installed or cannot be detected on this Windows computer.",
                        showActions: true,
                        removeWebView: true);
                    return;
                }

                // A quick local check with no request. Being on a network does not prove the chat
                // host can be reached, which the preflight below tests.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    ShowOfflineFallback();
                    return;
                }

                // Only a host reported as Available lets the WebView be created. Every other
                // result is routed to a specific message by ShowPreflightFallback.
                var hostPreflight = await CheckChatHostAsync(chatUri);
                if (hostPreflight.Kind != ChatHostPreflightResultKind.Available)
                {
                    ShowPreflightFallback(hostPreflight);
                    return;
                }

                try
                {
                    // Created hidden on a white background, and shown only after a successful
                    // navigation, so a half-loaded page never appears over the spinner.
                    webView = new WebView
                    {
                        Background = Brushes.White,
                        IsVisible = false
                    };
                    // Every new navigation, including a later link or redirect inside the chat,
                    // hides the view again and brings the spinner back.
                    webView.NavigationStarting += (_, _) =>
                    {
                        webView.IsVisible = false;
                        ShowLoading();
                    };
                    webView.NavigationCompleted += async (_, args) =>
                    {
                        // Failed navigations go to keyword classification. The fallback's posted
                        // HideLoading removes the spinner that NavigationStarting showed.
                        if (!args.IsSuccess)
                        {
                            ShowNavigationFailureFallback(args.RawArgs);
                            return;
                        }

                        try
                        {
                            await Task.Delay(HideLoadingAfterNavigationMilliseconds);
                            // Posting at Render priority makes the view appear and the spinner
                            // disappear in the same UI pass.
                            Dispatcher.UIThread.Post(hideLoadingToken ??= () =>
                            {
                                webView.IsVisible = true;
                                HideLoading();
                            }, DispatcherPriority.Render);
                        }
                        catch (Exception)
                        {
                            // Navigation completed, but UI update failed. Hide the loader safely.
                            HideLoading();
                        }
                    };

                    // The control is placed in the host first. Setting Url is deferred to Loaded
                    // priority, so it runs on a later dispatcher pass after that placement.
                    webViewHost.Content = webView;
                    Dispatcher.UIThread.Post(() =>
                    {
                        webView.Url = chatUri;
                    }, DispatcherPriority.Loaded);
                }
                catch (Exception ex)
                {
                    HideLoading();
                    ShowWebViewFallback(
                        "Online chat cannot be displayed",
                        $"WebView could not be started on this computer.\n\n{ex.Message}",
                        showActions: true,
                        removeWebView: true);
                }
            }
            catch (Exception)
            {
                HideLoading();
            }
            finally
            {
                // Runs on every exit, including the early returns for fallbacks, so the 30-second
                // tick can never fire after a check has already shown its own message.
                loadingTimer.Stop();
            }
        }
        
        /// <summary>
        /// Used both when no network interface is available and when the preflight reports an
        /// unreachable network; in both cases no error code is shown.
        /// </summary>
        private void ShowOfflineFallback()
        {
            ShowWebViewFallback(
                "No internet connection",
                "Check your internet connection and try again.",
                showActions: false,
                removeWebView: true);
        }

        /// <summary>
        /// This and the following Show*Fallback helpers differ only in title and text. Each one
        /// hides the action buttons, removes the WebView and adds the optional code through
        /// AppendErrorCode.
        /// </summary>
        private void ShowCertificateFallback(string? errorCode = null)
        {
            ShowWebViewFallback(
                "Connection is not trusted",
                AppendErrorCode(
                    "The secure certificate for this chat service could not be verified. Check the computer date and time or contact support.",
                    errorCode),
                showActions: false,
                removeWebView: true);
        }

        private void ShowDnsFallback(string? errorCode = null)
        {
            ShowWebViewFallback(
                "Chat service cannot be found",
                AppendErrorCode(
                    "The chat service address could not be resolved. Check DNS, VPN, or network settings.",
                    errorCode),
                showActions: false,
                removeWebView: true);
        }

        private void ShowTimeoutFallback(string? errorCode = null)
        {
            ShowWebViewFallback(
                "Connection timed out",
                AppendErrorCode(
                    "The chat service did not respond in time. Check your connection and try again.",
                    errorCode),
                showActions: false,
                removeWebView: true);
        }

        private void ShowBlockedFallback(string? errorCode = null)
        {
            ShowWebViewFallback(
                "Connection is blocked",
                AppendErrorCode(
                    "The connection to the chat service was blocked or interrupted. Check firewall, proxy, VPN, or security software.",
                    errorCode),
                showActions: false,
                removeWebView: true);
        }

        private void ShowProxyFallback(string? errorCode = null)
        {
            ShowWebViewFallback(
                "Proxy authentication required",
                AppendErrorCode(
                    "Sign in to your proxy or network gateway and try again.",
                    errorCode),
                showActions: false,
                removeWebView: true);
        }

        private void ShowServiceUnavailableFallback(string? errorCode = null)
        {
            ShowWebViewFallback(
                "Chat service is unavailable",
                AppendErrorCode(
                    "The chat service responded with a server error. Try again later.",
                    errorCode),
                showActions: false,
                removeWebView: true);
        }

        private void ShowGenericConnectionFallback(string? errorCode = null)
        {
            ShowWebViewFallback(
                "Chat connection failed",
                AppendErrorCode(
                    "The chat service could not be reached.",
                    errorCode),
                showActions: false,
                removeWebView: true);
        }

        /// <summary>
        /// Maps each preflight kind to its message. UnknownError, and any kind not listed, gets the
        /// generic message. Available never arrives here because the caller returns before this
        /// call.
        /// </summary>
        private void ShowPreflightFallback(ChatHostPreflightResult result)
        {
            switch (result.Kind)
            {
                case ChatHostPreflightResultKind.CertificateError:
                    ShowCertificateFallback(result.ErrorCode);
                    break;

                case ChatHostPreflightResultKind.DnsError:
                    ShowDnsFallback(result.ErrorCode);
                    break;

                case ChatHostPreflightResultKind.Timeout:
                    ShowTimeoutFallback(result.ErrorCode);
                    break;

                case ChatHostPreflightResultKind.ConnectionBlocked:
                    ShowBlockedFallback(result.ErrorCode);
                    break;

                case ChatHostPreflightResultKind.ProxyAuthenticationRequired:
                    ShowProxyFallback(result.ErrorCode);
                    break;

                case ChatHostPreflightResultKind.ServiceUnavailable:
                    ShowServiceUnavailableFallback(result.ErrorCode);
                    break;

                case ChatHostPreflightResultKind.Offline:
                    ShowOfflineFallback();
                    break;

                default:
                    ShowGenericConnectionFallback(result.ErrorCode);
                    break;
            }
        }

        /// <summary>
        /// Picks a message by searching the lowercased error code for keywords. The order of the
        /// tests decides ties: a code containing both "tls" and "connection" is treated as a
        /// certificate error. For example "WebErrorStatus: HostNameNotResolved" becomes
        /// "webeerrorstatus: hostnamenotresolved" and goes to DNS. A code that matches no keyword,
        /// or an empty diagnostic when rawArgs is null, gets the generic message.
        /// </summary>
        private void ShowNavigationFailureFallback(object? rawArgs)
        {
            var errorCode = TryGetNavigationErrorCode(rawArgs);
            var diagnostic = (errorCode ?? "").ToLowerInvariant();

            if (diagnostic.Contains("certificate") ||
                diagnostic.Contains("cert") ||
                diagnostic.Contains("ssl") ||
                diagnostic.Contains("tls"))
            {
                ShowCertificateFallback(errorCode);
                return;
            }

            if (diagnostic.Contains("hostnamenotresolved") || diagnostic.Contains("dns"))
            {
                ShowDnsFallback(errorCode);
                return;
            }

            if (diagnostic.Contains("timeout"))
            {
                ShowTimeoutFallback(errorCode);
                return;
            }

            if (diagnostic.Contains("proxy"))
            {
                ShowProxyFallback(errorCode);
                return;
            }

            // Checked last, because "connection" is a broad word and would otherwise catch codes
            // meant for the tests above.
            if (diagnostic.Contains("connection") ||
                diagnostic.Contains("blocked") ||
                diagnostic.Contains("reset") ||
                diagnostic.Contains("aborted"))
            {
                ShowBlockedFallback(errorCode);
                return;
            }

            ShowGenericConnectionFallback(errorCode);
        }

        /// <summary>
        /// A null or blank code leaves the message unchanged. Otherwise the code is added after a
        /// blank line, for example "...try again.\n\nError code: HTTP 503 ServiceUnavailable".
        /// </summary>
        private static string AppendErrorCode(string message, string? errorCode)
        {
            return string.IsNullOrWhiteSpace(errorCode)
                ? message
                : $"{message}\n\nError code: {errorCode}";
        }

        /// <summary>
        /// Reads the raw platform event arguments by reflection and returns the first non-null
        /// value among three property names, formatted as "Name: value". If none exists, it returns
        /// the type name of the arguments, so the result is null only when rawArgs is null.
        /// </summary>
        private static string? TryGetNavigationErrorCode(object? rawArgs)
        {
            if (rawArgs == null)
                return null;

            var argsType = rawArgs.GetType();
            string[] propertyNames = { "WebErrorStatus", "StatusCode", "HttpStatusCode" };

            foreach (var propertyName in propertyNames)
            {
                try
                {
                    var value = argsType.GetProperty(propertyName)?.GetValue(rawArgs);
                    if (value != null)
                        return $"{propertyName}: {value}";
                }
                catch (Exception)
                {
                    // Ignore reflection issues and try the next known property.
                }
            }

            return argsType.Name;
        }

        /// <summary>
        /// Result of the host preflight. ErrorCode is the text later shown after "Error code:" and
        /// is absent for Available and UnknownError.
        /// </summary>
        private readonly record struct ChatHostPreflightResult(
            ChatHostPreflightResultKind Kind,
            string? ErrorCode = null);

        private enum ChatHostPreflightResultKind
        {
            Available,
            Offline,
            CertificateError,
            DnsError,
            Timeout,
            ConnectionBlocked,
            ProxyAuthenticationRequired,
            ServiceUnavailable,
            UnknownError
        }

        private static async Task<ChatHostPreflightResult> CheckChatHostAsync(Uri chatUri)
        {
            using var httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(5)
            };

            try
            {
                using var authorityRequest = new HttpRequestMessage(
                    HttpMethod.Get,
                    new Uri(chatUri.GetLeftPart(UriPartial.Authority)));

                using var response = await httpClient.SendAsync(
                    authorityRequest,
                    HttpCompletionOption.ResponseHeadersRead);

                if (response.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
                {
                    return new ChatHostPreflightResult(
                        ChatHostPreflightResultKind.ProxyAuthenticationRequired,
                        FormatHttpStatusCode(response.StatusCode));
                }

                if ((int)response.StatusCode >= 500)
                {
                    return new ChatHostPreflightResult(
                        ChatHostPreflightResultKind.ServiceUnavailable,
                        FormatHttpStatusCode(response.StatusCode));
                }

                return new ChatHostPreflightResult(ChatHostPreflightResultKind.Available);
            }
            catch (TaskCanceledException)
            {
                return new ChatHostPreflightResult(
                    ChatHostPreflightResultKind.Timeout,
                    FormatWebErrorStatus("Timeout"));
            }
            catch (Exception exception)
            {
                return ClassifyPreflightException(exception);
            }
        }

        /// <summary>
        /// Searches the exception and its inner exceptions in priority order: an authentication
        /// failure, then a 407 status, then a 5xx status, then the socket error code. If none
        /// applies, it returns UnknownError with no code.
        /// </summary>
        private static ChatHostPreflightResult ClassifyPreflightException(Exception exception)
        {
            if (ContainsException<System.Security.Authentication.AuthenticationException>(exception))
            {
                return new ChatHostPreflightResult(
                    ChatHostPreflightResultKind.CertificateError,
                    FormatWebErrorStatus("CertificateIsInvalid"));
            }

            // A status code exists here only when the HttpRequestException carries one; when it is
            // null, both status tests below are skipped.
            var httpRequestException = FindException<HttpRequestException>(exception);
            if (httpRequestException?.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
            {
                return new ChatHostPreflightResult(
                    ChatHostPreflightResultKind.ProxyAuthenticationRequired,
                    FormatHttpStatusCode(httpRequestException.StatusCode.Value));
            }

            if (httpRequestException?.StatusCode is { } statusCode && (int)statusCode >= 500)
            {
                return new ChatHostPreflightResult(
                    ChatHostPreflightResultKind.ServiceUnavailable,
                    FormatHttpStatusCode(statusCode));
            }

            // Socket errors are sorted into DNS, timeout, offline and blocked kinds. A socket
            // error code that is not listed falls through to UnknownError.
            var socketException = FindException<System.Net.Sockets.SocketException>(exception);
            if (socketException is not null)
            {
                switch (socketException.SocketErrorCode)
                {
                    case System.Net.Sockets.SocketError.HostNotFound:
                    case System.Net.Sockets.SocketError.TryAgain:
                    case System.Net.Sockets.SocketError.NoData:
                        return new ChatHostPreflightResult(
                            ChatHostPreflightResultKind.DnsError,
                            FormatWebErrorStatus("HostNameNotResolved"));

                    case System.Net.Sockets.SocketError.TimedOut:
                        return new ChatHostPreflightResult(
                            ChatHostPreflightResultKind.Timeout,
                            FormatWebErrorStatus("Timeout"));

                    // These become Offline, and ShowOfflineFallback shows no error code for them.
                    case System.Net.Sockets.SocketError.NetworkDown:
                    case System.Net.Sockets.SocketError.NetworkUnreachable:
                    case System.Net.Sockets.SocketError.HostDown:
                    case System.Net.Sockets.SocketError.HostUnreachable:
                        return new ChatHostPreflightResult(
                            ChatHostPreflightResultKind.Offline,
                            FormatWebErrorStatus("Disconnected"));

                    case System.Net.Sockets.SocketError.AccessDenied:
                    case System.Net.Sockets.SocketError.Shutdown:
                        return new ChatHostPreflightResult(
                            ChatHostPreflightResultKind.ConnectionBlocked,
                            FormatWebErrorStatus("CannotConnect"));

                    case System.Net.Sockets.SocketError.ConnectionRefused:
                        return new ChatHostPreflightResult(
                            ChatHostPreflightResultKind.ConnectionBlocked,
                            FormatWebErrorStatus("CannotConnect"));

                    case System.Net.Sockets.SocketError.ConnectionAborted:
                        return new ChatHostPreflightResult(
                            ChatHostPreflightResultKind.ConnectionBlocked,
                            FormatWebErrorStatus("ConnectionAborted"));

                    case System.Net.Sockets.SocketError.ConnectionReset:
                        return new ChatHostPreflightResult(
                            ChatHostPreflightResultKind.ConnectionBlocked,
                            FormatWebErrorStatus("ConnectionReset"));
                }
            }

            return new ChatHostPreflightResult(ChatHostPreflightResultKind.UnknownError);
        }

        /// <summary>
        /// Starts at the exception itself and follows InnerException outward-to-inward. It returns
        /// the first exception of type TException or a derived type, or null when the chain ends
        /// without a match.
        /// </summary>
        private static TException? FindException<TException>(Exception exception)
            where TException : Exception
        {
            for (Exception? current = exception; current is not null; current = current.InnerException)
            {
                if (current is TException matchingException)
                {
                    return matchingException;
                }
            }

            return null;
        }

        private static bool ContainsException<TException>(Exception exception)
            where TException : Exception
        {
            return FindException<TException>(exception) is not null;
        }

        /// <summary>
        /// Formats the number and the enum name, for example 503 gives "HTTP 503
        /// ServiceUnavailable".
        /// </summary>
        private static string FormatHttpStatusCode(System.Net.HttpStatusCode statusCode)
        {
            return $"HTTP {(int)statusCode} {statusCode}";
        }

        /// <summary>
        /// Formats a status name, for example "Timeout" gives "WebErrorStatus.Timeout", so
        /// preflight codes read like navigation codes.
        /// </summary>
        private static string FormatWebErrorStatus(string status)
        {
            return $"WebErrorStatus.{status}";
        }

        /// <summary>
        /// Hides the current WebView at once and fills and shows the fallback panel. It then posts
        /// HideLoading, and the removal of the WebView when requested, to Render priority, so the
        /// panel appears before the spinner and the control go away. Every caller passes
        /// removeWebView as true.
        /// </summary>
        private void ShowWebViewFallback(string title, string details, bool showActions, bool removeWebView)
        {
            if (webViewHost.Content is Control webControl)
            {
                webControl.IsVisible = false;
            }

            webViewFallbackTitle.Text = title;
            webViewFallbackDetails.Text = details;
            webViewFallbackActions.IsVisible = showActions;
            
            webViewFallbackPanel.IsVisible = true;
        
            Dispatcher.UIThread.Post(() =>
            {
                HideLoading();
                if (removeWebView)
                {
                    webViewHost.Content = null;
                }
            }, DispatcherPriority.Render);
        }
        
        /// <summary>
        /// Positions the spinner now and again after the next render. On the first call the window
        /// size may not be laid out yet, so the second pass corrects the centre.
        /// </summary>
        private void ShowLoading()
        {
            PositionSpinner();
            loadingPanel.IsVisible = true;
            Dispatcher.UIThread.Post(PositionSpinner, DispatcherPriority.Render);
            _spinnerTimer.Start();
        }

        /// <summary>
        /// Stopping the timer leaves the arc at its last angle; the next ShowLoading continues from
        /// there.
        /// </summary>
        private void HideLoading()
        {
            _spinnerTimer.Stop();
            loadingPanel.IsVisible = false;
        }

        private void SpinnerTimerOnTick(object? sender, EventArgs e)
        {
            RotateSpinner();
        }

        /// <summary>
        /// Turns the arc 6° per tick. At 16 ms per tick one full turn takes 60 ticks, about 0.96 s;
        /// the modulo brings the angle from 354 back to 0.
        /// </summary>
        private void RotateSpinner()
        {
            _spinnerAngle = (_spinnerAngle + 6) % 360;
            spinnerArc.Data = CreateSpinnerGeometry(_spinnerAngle);
        }

        /// <summary>
        /// Centres spinnerHost on the canvas using the larger of ClientSize and the set Width or
        /// Height, with NaN treated as 0. An 800×600 window with a 72×72 host gives left 364 and
        /// top 264. The position is clamped to 0 when the window is smaller than the host.
        /// </summary>
        private void PositionSpinner()
        {
            var width = Math.Max(ClientSize.Width, double.IsNaN(Width) ? 0 : Width);
            var height = Math.Max(ClientSize.Height, double.IsNaN(Height) ? 0 : Height);
            var spinnerLeft = Math.Max(0, (width - spinnerHost.Width) / 2);
            var spinnerTop = Math.Max(0, (height - spinnerHost.Height) / 2);

            Canvas.SetLeft(spinnerHost, spinnerLeft);
            Canvas.SetTop(spinnerHost, spinnerTop);
        }

        /// <summary>
        /// Draws a half circle from the given angle to the angle plus 180° as an open, unfilled
        /// stroke. At angle 0 it runs from (64,36) clockwise through the bottom to (8,36).
        /// </summary>
        private static Avalonia.Media.Geometry CreateSpinnerGeometry(double angleDegrees)
        {
            var start = PointOnCircle(angleDegrees);
            var end = PointOnCircle(angleDegrees + 180);
            var geometry = new Avalonia.Media.StreamGeometry();

            using var context = geometry.Open();
            context.BeginFigure(start, false);
            // Both end points are exactly opposite each other, so two half circles are possible;
            // Clockwise picks which one is drawn.
            context.ArcTo(end, new Size(SpinnerRadius, SpinnerRadius), 0, false, Avalonia.Media.SweepDirection.Clockwise);

            return geometry;
        }

        /// <summary>
        /// Turns degrees into a point on the radius-28 circle around (36,36). Because screen y
        /// grows downward, a larger angle moves the point clockwise on screen; 90° gives (36,64).
        /// </summary>
        private static Point PointOnCircle(double angleDegrees)
        {
            var radians = angleDegrees * Math.PI / 180.0;
            return new Point(
                SpinnerCenter + SpinnerRadius * Math.Cos(radians),
                SpinnerCenter + SpinnerRadius * Math.Sin(radians));
        }

        /// <summary>
        /// Opens the chat address in the system browser, the escape route when the embedded view
        /// cannot load.
        /// </summary>
        private void OpenChatInBrowser_Click(object? sender, RoutedEventArgs e)
        {
            OpenExternalUrl(_chatAddress);
        }

        private void InstallWebView2_Click(object? sender, RoutedEventArgs e)
        {
            OpenExternalUrl(WebView2DownloadUrl);
        }

        /// <summary>
        /// With UseShellExecute the operating system opens the URL in its default handler. A blank
        /// URL does nothing, and a failure to start the handler is ignored.
        /// </summary>
        private static void OpenExternalUrl(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception)
            {
                // Silently ignore if opening URL fails
            }
        }

        /// <summary>
        /// Returns true on every non-Windows system. On Windows it tries four detections in order
        /// and stops at the first one that finds the runtime.
        /// </summary>
        private static bool IsWebView2RuntimeAvailable()
        {
            if (!OperatingSystem.IsWindows())
                return true;

            return HasWebView2RuntimeApi() ||
                   HasWebView2RuntimeRegistryKey(Registry.CurrentUser) ||
                   HasWebView2RuntimeRegistryKey(Registry.LocalMachine) ||
                   HasWebView2RuntimeFiles();
        }

        /// <summary>
        /// Looks up the WebView2 environment type by its assembly-qualified name. If that assembly
        /// cannot be resolved, the chain of ?. yields null and the result is false. A non-empty
        /// version string from the static method means a runtime was found.
        /// </summary>
        private static bool HasWebView2RuntimeApi()
        {
            try
            {
                var envType = Type.GetType("Microsoft.Web.WebView2.Core.CoreWebView2Environment, Microsoft.Web.WebView2.Core");
                var method = envType?.GetMethod("GetAvailableBrowserVersionString", Type.EmptyTypes);
                var version = method?.Invoke(null, null) as string;
                return !string.IsNullOrWhiteSpace(version);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the two listed subkeys under the given root and reports true when either one holds
        /// a non-blank string value named "pv". It is called for both the current user and the
        /// local machine, so up to four keys are read.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static bool HasWebView2RuntimeRegistryKey(RegistryKey rootKey)
        {
            string[] appIdSubKeys =
            {
                @"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9C2A9F7}",
                @"Software\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9C2A9F7}"
            };

            foreach (var subKeyPath in appIdSubKeys)
            {
                try
                {
                    using var subKey = rootKey.OpenSubKey(subKeyPath);
                    if (subKey?.GetValue("pv") is string version && !string.IsNullOrWhiteSpace(version))
                        return true;
                }
                catch (Exception)
                {
                    // Ignore registry access issues and continue with other checks.
                }
            }

            return false;
        }

        /// <summary>
        /// Searches three install roots, including all their subfolders, for the runtime
        /// executable. Missing roots are skipped, and a root that cannot be read is passed over for
        /// the next one.
        /// </summary>
        private static bool HasWebView2RuntimeFiles()
        {
            string[] runtimeRoots =
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft", "EdgeWebView", "Application"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft", "EdgeWebView", "Application"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "EdgeWebView", "Application")
            };

            foreach (var runtimeRoot in runtimeRoots)
            {
                try
                {
                    if (!Directory.Exists(runtimeRoot))
                        continue;

                    var files = Directory.GetFiles(runtimeRoot, "msedgewebview2.exe", SearchOption.AllDirectories);
                    if (files.Length > 0)
                        return true;
                }
                catch (Exception)
                {
                    // Ignore filesystem access issues and try the next known location.
                }
            }

            return false;
        }
    }
}
