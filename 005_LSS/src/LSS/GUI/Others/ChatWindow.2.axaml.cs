/*
 * Hosts an online support chat inside an embedded web view, with a loading spinner and fallback
 * messages for when the chat cannot be shown. Window_Loaded gathers window, OS, screen and
 * workspace statistics into a view model, takes the chat address from it and calls
 * LoadChatWebViewAsync. That method waits a minimum time, checks for the WebView2 runtime on
 * Windows, checks network availability and probes the chat host over HTTP, and only then creates
 * the web view. Each failure maps to a titled message shown by ShowWebViewFallback. The spinner is
 * a rotating half-circle arc whose angle is kept in _spinnerAngle and advanced on _spinnerTimer
 * ticks, while ShowLoading and HideLoading toggle loadingPanel and the timer together.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.Authentication;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Threading;
using AvaloniaWebView;
using Microsoft.Win32;
using WebViewCore.Events;

namespace LSS.GUI.Others;

public partial class ChatWindow : Window
{
    /// <summary>
    /// Opened by InstallWebView2_Click in the system browser. The action buttons appear only when a
    /// fallback is shown with showActions set.
    /// </summary>
    private const string WebView2DownloadUrl = "https://developer.microsoft.com/microsoft-edge/webview2/";
    /// <summary>
    /// LoadChatWebViewAsync waits this long before any check, so the spinner stays up for at least
    /// 1.5 seconds even when a check fails at once.
    /// </summary>
    private const int MinimumLoadingMilliseconds = 1500;
    /// <summary>
    /// Pause after a successful navigation before the web view is revealed and the spinner hidden.
    /// </summary>
    private const int HideLoadingAfterNavigationMilliseconds = 250;
    /// <summary>
    /// Limit for the loading timer in LoadChatWebViewAsync. Its message text says 30 seconds, so
    /// the two must change together.
    /// </summary>
    private const int MaxLoadingTimeoutMilliseconds = 30000;
    private const double SpinnerSize = 72;
    /// <summary>
    /// Radius and center of the arc in spinner coordinates. With center 36 and radius 28, every arc
    /// point lies between 8 and 64, inside a 72-unit box.
    /// </summary>
    private const double SpinnerRadius = 28;
    private const double SpinnerCenter = 36;

    /// <summary>
    /// Outcome of the HTTP probe of the chat host. Available is the only kind that lets the web
    /// view be created, and ShowPreflightFallback sends UnknownError to the generic message.
    /// </summary>
    enum ChatHostPreflightResultKind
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

    /// <summary>
    /// Pairs a kind with an optional code such as "HTTP 503 ServiceUnavailable" or
    /// "WebErrorStatus.Timeout", which AppendErrorCode adds to the message. UnknownError results
    /// carry no code.
    /// </summary>
    readonly record struct ChatHostPreflightResult(
        ChatHostPreflightResultKind Kind,
        string ErrorCode = null);

    [AllowNull]
    static ChatWindow _instance;
    /// <summary>
    /// Drives RotateSpinner. ShowLoading starts it and HideLoading stops it.
    /// </summary>
    readonly DispatcherTimer _spinnerTimer;
    [AllowNull]
    string _chatAddress;
    /// <summary>
    /// Current arc start angle in degrees, kept in [0, 360) by RotateSpinner.
    /// </summary>
    double _spinnerAngle;
    string name;

    /// <summary>
    /// Label reported in the chat data by Window_Loaded. A value starting with "LED" is reported as
    /// "Main Window".
    /// </summary>
    public string WindowName
    {
        get => name;
        set => name = value;
    }

    /// <summary>
    /// Creates and shows the window on the first call. Later calls bring the existing instance
    /// forward and restore it if minimized. windowName is applied only when the window is created,
    /// so it is ignored once an instance exists, and a null or empty name leaves WindowName unset.
    /// </summary>
    public static void ShowOrActivate(string windowName = null)
    {
        if (_instance == null)
        {
            _instance = new ChatWindow();

            if (!string.IsNullOrEmpty(windowName))
            {
                _instance.WindowName = windowName;
            }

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
    /// Builds the context text sent to the chat and then loads it. The spinner is shown first, so
    /// loading is visible while workspace statistics are gathered and the chat is checked.
    /// </summary>
    async void Window_Loaded(
        [AllowNull] object sender,
        RoutedEventArgs e)
    {
        ShowLoading();

        var screen = this.Screens.Primary;
        // Stays empty when no primary screen is reported. Otherwise it holds the screen's pixel
        // bounds, e.g. "1920x1080".
        string resString = "";
        if (screen != null)
        {
            var bounds = screen.Bounds;
            resString = $"{bounds.Width}x{bounds.Height}";
        }

        string rawOS = Environment.OSVersion.ToString();
        string os;
        // Prefixes a platform label to the raw OS version string. Other platforms get the raw
        // string alone.
        if (OperatingSystem.IsMacOS())
            os = $"macOS ({rawOS})";
        else if (OperatingSystem.IsWindows())
            os = $"Windows ({rawOS})";
        else
            os = rawOS;

        string currWindowName = this.WindowName;
        if (currWindowName != null && currWindowName.StartsWith("LED"))
            currWindowName = "Main Window";

        string wsInfo = "";

        // Any exception while reading the workspace only replaces the statistics with a
        // placeholder, so the chat still loads.
        try
        {
            // The lock returned here is disposed at the end of the try block, so every count below
            // is read while it is held.
            using var l = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
            var ctx = ApplicationController.GetInstance().Context;
            var strips = ctx.WEStrips;
            var mapping = ctx.WEMapping;
            var banks = ctx.WEBanks;
            var shows = ctx.WEShows;
            var artNet = ctx.WEArtNet;

            int stripsLedCount = 0;
            foreach (var strip in strips.LEDStrips)
            {
                stripsLedCount += strip.NumOfLEDs;
            }

            int banksCount = banks.Count;
            var scenes = banks.AllScenes;
            int sceneCount = scenes.Length;
            int sceneStripScenes = 0, sceneVideoScenes = 0, sceneMultiScenes = 0, scenePixelScenes = 0;
            // Scenes whose GetTarget() returns null are skipped. Target type names outside the
            // four cases are counted only in sceneCount.
            foreach (var scene in scenes)
            {
                if (scene.GetTarget() == null) continue;
                switch (scene.GetTarget().TypeName)
                {
                    case "StripScene":
                        sceneStripScenes++;
                        break;
                    case "SceneVideo":
                        sceneVideoScenes++;
                        break;
                    case "MultiScene":
                        sceneMultiScenes++;
                        break;
                    case "PixelScene":
                        scenePixelScenes++;
                        break;
                }
            }
            int showsCount = shows.Count;
            int showEventsCount = 0;
            bool hasAudio = false, hasMTC = false;
            // Event counts are summed over all shows. hasAudio and hasMTC become true if any show
            // selects that synchronizer type.
            foreach (var show in shows.Shows)
            {
                showEventsCount += show.Timeline.jcb().Count;
                string synchType = show.Synchronization.SelectedSynchronizer.TypeName;
                if (synchType == "SynchronizerAudio")
                {
                    hasAudio = true;
                }
                if (synchType == "SynchronizerMTC")
                {
                    hasMTC = true;
                }
            }

            int mappingsCount = mapping.NetMappingsCount;
            int connectedMappingsCount = 0, dmxChannelsCount = 0, ethernetLEDsCount = 0;
            // Counts connected mappings. The next loop sums DMX link sizes and Ethernet strip LED
            // counts over every mapping, connected or not.
            foreach (var m in mapping.NetMappings)
            {
                if (!m.IsConnected) continue;
                connectedMappingsCount++;
            }
            foreach (var m in mapping.NetMappings)
            {
                if (m.DMX != null)
                {
                    foreach (var link in m.DMX.Items)
                    {
                        dmxChannelsCount += link.Size;
                    }
                }
                if (m.Ethernet != null)
                {
                    foreach (var output in m.Ethernet.Outputs)
                    {
                        foreach (var strip in output.Strips)
                        {
                            ethernetLEDsCount += strip.LEDsCount;
                        }
                    }
                }
            }

            int artNetDevices = 0;
            int artNetStrips = 0;
            // ArtNet counts stay zero when no ArtNet mapping exists.
            if (artNet.Mapping != null)
            {
                artNetDevices = artNet.Mapping.ADevices.Count;
                foreach (var device in artNet.Mapping.ADevices)
                {
                    artNetStrips += device.GetStrips().Count;
                }
            }
            // Reported as active when Loader.GetFlagA() returns false.
            bool artNetLicenseActive = !Loader.GetFlagA();

            // Multi-line summary with one category per line, e.g. "strips: 3 (450 LEDs)".
            wsInfo = $"banks: {banksCount}\n" +
                     $"scenes: {sceneCount} (StripScene: {sceneStripScenes}, SceneVideo: {sceneVideoScenes}, MultiScene: {sceneMultiScenes})\n" +
                     $"shows: {showsCount} (events: {showEventsCount}, music: {(hasAudio ? "yes" : "no")}, MTC: {(hasMTC ? "yes" : "no")})\n" +
                     $"strips: {strips.LEDStrips.Count} ({stripsLedCount} LEDs)\n" +
                     $"mappings: connected {connectedMappingsCount}/{mappingsCount}, DMX Channels: {dmxChannelsCount}, Ethernet LEDs: {ethernetLEDsCount}\n" +
                     $"ArtNet: {artNetDevices} devices, {artNetStrips} strips (license: {(artNetLicenseActive ? "active" : "expired")})";
        }
        catch (Exception)
        {
            wsInfo = "error reading workspace info";
        }

        // The view model supplies the chat address. The collected text goes in Data, next to the
        // label and the product version.
        var vm = new ChatWindowViewModel
        {
            Email = Loader.GetLabel(),
            Version = ApplicationController.GetInstance().Context.Info.ProductVersion,
            Data = $"Window: {currWindowName}\nOS: {os}\nScreen: {resString}\nWorkspace info: {wsInfo}"
        };

        DataContext = vm;
        // Kept for the open-in-browser button. new Uri throws if the address is not an absolute
        // URI.
        _chatAddress = vm.Address;

        await LoadChatWebViewAsync(new Uri(_chatAddress));
    }

    /// <summary>
    /// Resets the view to a clean loading state and runs the checks in order, stopping at the first
    /// one that fails with a fallback message. The web view is created only after every check
    /// passes, so a missing runtime or an unreachable host never reaches the native control.
    /// </summary>
    async Task LoadChatWebViewAsync(Uri chatUri)
    {
        // Clears any earlier fallback or web view, so the method starts from the same state each
        // time.
        webViewFallbackPanel.IsVisible = false;
        webViewHost.Content = null;
        ShowLoading();

        // Guards the preflight phase: if it fires first, the spinner is replaced by the timeout
        // message. The finally block stops it as soon as this method returns, which happens once
        // the web view is created, so navigation itself is tracked by the web view events below.
        var loadingTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(MaxLoadingTimeoutMilliseconds)
        };
        loadingTimer.Tick += (_, _) =>
        {
            loadingTimer.Stop();
            HideLoading();
            ShowWebViewFallback(
                "Chat service timed out",
                "The chat service did not respond within 30 seconds. Check your connection and try again.",
                removeWebView: true);
        };
        loadingTimer.Start();

        try
        {
            try
            {
                // Keeps the spinner up for the minimum time before any check.
                await Task.Delay(MinimumLoadingMilliseconds);

                // Runs only on Windows. This is one of the two cases that show the install and
                // browser buttons.
                if (OperatingSystem.IsWindows() && !IsWebView2RuntimeAvailable())
                {
                    ShowWebViewFallback(
                        "Online chat cannot be displayed",
                        "Microsoft Edge WebView2 Runtime is not installed or cannot be detected on this Windows computer.",
                        showActions: true,
                        removeWebView: true);
                    return;
                }

                // Local check before the HTTP probe. When no interface is up, the probe is
                // skipped.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    ShowOfflineFallback();
                    return;
                }

                // Probes the host before the native control is created, so the fallback can name
                // the kind of failure.
                var reachability = await CheckChatHostAsync(chatUri);
                if (reachability.Kind != ChatHostPreflightResultKind.Available)
                {
                    ShowPreflightFallback(reachability);
                    return;
                }

                try
                {
                    // Created hidden on a white background and revealed only after a successful
                    // navigation.
                    var webView = new WebView
                    {
                        Background = Brushes.White,
                        IsVisible = false
                    };

                    // Every navigation, including later ones inside the chat, hides the view and
                    // shows the spinner again.
                    webView.NavigationStarting += (_, _) =>
                    {
                        webView.IsVisible = false;
                        ShowLoading();
                    };

                    // A failed navigation goes to ShowNavigationFailureFallback, which classifies
                    // the raw platform args. On success the view is revealed after a short delay,
                    // posted at Render priority, and the spinner is hidden in the same posted
                    // step.
                    webView.NavigationCompleted += async (_, args) =>
                    {
                        try
                        {
                            if (!args.IsSuccess)
                            {
                                ShowNavigationFailureFallback(args.RawArgs);
                                return;
                            }

                            await Task.Delay(HideLoadingAfterNavigationMilliseconds);

                            Dispatcher.UIThread.Post(() =>
                            {
                                webView.IsVisible = true;
                                HideLoading();
                            }, DispatcherPriority.Render);
                        }
                        catch (Exception)
                        {
                            // Any exception in this handler only hides the spinner.
                            HideLoading();
                        }
                    };

                    // The control is attached first. The URL is posted at Loaded priority, so
                    // navigation starts after the control has been placed in the host.
                    webViewHost.Content = webView;

                    Dispatcher.UIThread.Post(() =>
                    {
                        webView.Url = chatUri;
                    }, DispatcherPriority.Loaded);
                }
                catch (Exception ex)
                {
                    // Failure to construct the native view shows the exception message together
                    // with the install and browser buttons.
                    HideLoading();
                    ShowWebViewFallback(
                        "Online chat cannot be displayed",
                        "WebView could not be started on this computer.\n\n" + ex.Message,
                        showActions: true,
                        removeWebView: true);
                }
            }
            catch (Exception)
            {
                // Any other failure during the checks only hides the spinner and shows no
                // fallback.
                HideLoading();
            }
        }
        finally
        {
            loadingTimer.Stop();
        }
    }

    /// <summary>
    /// Each Show...Fallback helper below sets a title and message for one failure kind and removes
    /// the web view. All of them except this offline one append the error code when one is present.
    /// </summary>
    void ShowOfflineFallback()
        => ShowWebViewFallback(
            "No internet connection",
            "Check your internet connection and try again.",
            removeWebView: true);

    void ShowCertificateFallback(string errorCode)
        => ShowWebViewFallback(
            "Connection is not trusted",
            AppendErrorCode(
                "The secure certificate for this chat service could not be verified. Check the computer date and time or contact support.",
                errorCode),
            removeWebView: true);

    void ShowDnsFallback(string errorCode)
        => ShowWebViewFallback(
            "Chat service cannot be found",
            AppendErrorCode(
                "The chat service address could not be resolved. Check DNS, VPN, or network settings.",
                errorCode),
            removeWebView: true);

    void ShowTimeoutFallback(string errorCode)
        => ShowWebViewFallback(
            "Connection timed out",
            AppendErrorCode(
                "The chat service did not respond in time. Check your connection and try again.",
                errorCode),
            removeWebView: true);

    void ShowBlockedFallback(string errorCode)
        => ShowWebViewFallback(
            "Connection is blocked",
            AppendErrorCode(
                "The connection to the chat service was blocked or interrupted. Check firewall, proxy, VPN, or security software.",
                errorCode),
            removeWebView: true);

    void ShowProxyFallback(string errorCode)
        => ShowWebViewFallback(
            "Proxy authentication required",
            AppendErrorCode(
                "Sign in to your proxy or network gateway and try again.",
                errorCode),
            removeWebView: true);

    void ShowServiceUnavailableFallback(string errorCode)
        => ShowWebViewFallback(
            "Chat service is unavailable",
            AppendErrorCode(
                "The chat service responded with a server error. Try again later.",
                errorCode),
            removeWebView: true);

    void ShowGenericConnectionFallback(string errorCode)
        => ShowWebViewFallback(
            "Chat connection failed",
            AppendErrorCode(
                "The chat service could not be reached.",
                errorCode),
            removeWebView: true);

    /// <summary>
    /// Maps a preflight kind to its message. Offline can arrive here from socket errors such as an
    /// unreachable network. The caller passes only results that are not Available.
    /// </summary>
    void ShowPreflightFallback(ChatHostPreflightResult result)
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
    /// Classifies a failed navigation by substring tests on the lowercased error text, in a fixed
    /// order where the first match wins. For example "WebErrorStatus: CertificateIsInvalid" matches
    /// "cert" and gives the certificate message. "WebErrorStatus: ConnectionAborted" passes the
    /// earlier tests and matches "connection". Text with none of the keywords gets the generic
    /// message.
    /// </summary>
    void ShowNavigationFailureFallback(object rawArgs)
    {
        var errorCode = TryGetNavigationErrorCode(rawArgs);
        // A null code becomes empty text, which matches no keyword and leads to the generic
        // message.
        var details = (errorCode ?? string.Empty).ToLowerInvariant();

        if (details.Contains("certificate") || details.Contains("cert") || details.Contains("ssl") || details.Contains("tls"))
        {
            ShowCertificateFallback(errorCode);
            return;
        }

        if (details.Contains("hostnamenotresolved") || details.Contains("dns"))
        {
            ShowDnsFallback(errorCode);
            return;
        }

        if (details.Contains("timeout"))
        {
            ShowTimeoutFallback(errorCode);
            return;
        }

        if (details.Contains("proxy"))
        {
            ShowProxyFallback(errorCode);
            return;
        }

        if (details.Contains("connection") || details.Contains("blocked") || details.Contains("reset") || details.Contains("aborted"))
        {
            ShowBlockedFallback(errorCode);
            return;
        }

        ShowGenericConnectionFallback(errorCode);
    }

    /// <summary>
    /// A null, empty or whitespace code leaves the message unchanged. Otherwise the code goes after
    /// a blank line.
    /// </summary>
    static string AppendErrorCode(string message, string? errorCode)
        => string.IsNullOrWhiteSpace(errorCode)
            ? message
            : message + "\n\nError code: " + errorCode;

    /// <summary>
    /// Reads the first non-null value of the listed properties from the platform-specific
    /// navigation args by reflection and returns it as "Name: value", e.g. "StatusCode: 404". It
    /// returns the args type name when none is found, and null only when rawArgs is null.
    /// </summary>
    static string? TryGetNavigationErrorCode(object rawArgs)
    {
        if (rawArgs == null)
        {
            return null;
        }

        var type = rawArgs.GetType();
        string[] propertyNames = { "WebErrorStatus", "StatusCode", "HttpStatusCode" };

        foreach (var propertyName in propertyNames)
        {
            try
            {
                var property = type.GetProperty(propertyName);
                var value = property?.GetValue(rawArgs);
                if (value != null)
                {
                    return $"{propertyName}: {value}";
                }
            }
            catch (Exception)
            {
                // Ignore reflection failures and fall back to the generic type name.
            }
        }

        return type.Name;
    }

    /// <summary>
    /// Switches the window to the message panel. Hiding the spinner and removing the web view are
    /// posted at Render priority, while the hosted control is hidden and the panel text set at
    /// once, so the message appears before the posted work runs. Control properties are set
    /// directly, so callers must be on the UI thread.
    /// </summary>
    void ShowWebViewFallback(string title, string details, bool showActions = false, bool removeWebView = false)
    {
        Dispatcher.UIThread.Post(() =>
        {
            HideLoading();

            if (removeWebView)
            {
                webViewHost.Content = null;
            }
        }, DispatcherPriority.Render);

        if (webViewHost.Content is Control hostedControl)
        {
            hostedControl.IsVisible = false;
        }

        webViewFallbackTitle.Text = title;
        webViewFallbackDetails.Text = details;
        webViewFallbackActions.IsVisible = showActions;
        webViewFallbackPanel.IsVisible = true;
    }

    /// <summary>
    /// Centers the spinner now and again at Render priority, after pending layout, because the
    /// window size may not be final yet. Then it starts the rotation.
    /// </summary>
    void ShowLoading()
    {
        PositionSpinner();
        loadingPanel.IsVisible = true;
        Dispatcher.UIThread.Post(PositionSpinner, DispatcherPriority.Render);
        _spinnerTimer.Start();
    }

    /// <summary>
    /// Stops the rotation together with hiding the panel, so no ticks run while it is hidden.
    /// </summary>
    void HideLoading()
    {
        _spinnerTimer.Stop();
        loadingPanel.IsVisible = false;
    }

    /// <summary>
    /// Advances 6 degrees per tick, so one full turn takes 60 ticks. The modulo keeps the angle
    /// below 360, e.g. 354 becomes 0.
    /// </summary>
    void RotateSpinner()
    {
        _spinnerAngle = (_spinnerAngle + 6) % 360;
        spinnerArc.Data = CreateSpinnerGeometry(_spinnerAngle);
    }

    /// <summary>
    /// Centers spinnerHost on the canvas using the larger of ClientSize and the set Width/Height,
    /// where an unset (NaN) value counts as 0. E.g. an 800-wide window and a 72-wide host give left
    /// = (800 - 72) / 2 = 364. A window smaller than the host clamps to 0.
    /// </summary>
    void PositionSpinner()
    {
        var size = ClientSize;
        var width = Math.Max(size.Width, double.IsNaN(Width) ? 0 : Width);
        var height = Math.Max(size.Height, double.IsNaN(Height) ? 0 : Height);
        var left = Math.Max(0, (width - spinnerHost.Width) / 2);
        var top = Math.Max(0, (height - spinnerHost.Height) / 2);

        Canvas.SetLeft(spinnerHost, left);
        Canvas.SetTop(spinnerHost, top);
    }

    /// <summary>
    /// Builds a half-circle arc from the given angle to that angle plus 180 degrees, clockwise, as
    /// an open, unfilled figure. At 0 degrees it runs from (64, 36) through the bottom point (36,
    /// 64) to (8, 36).
    /// </summary>
    static Geometry CreateSpinnerGeometry(double angleDegrees)
    {
        var start = PointOnCircle(angleDegrees);
        var end = PointOnCircle(angleDegrees + 180);
        var geometry = new StreamGeometry();

        // Disposing the context at method exit completes the geometry before the caller uses it.
        using var context = geometry.Open();
        context.BeginFigure(start, false);
        context.ArcTo(
            end,
            new Size(SpinnerRadius, SpinnerRadius),
            0,
            false,
            SweepDirection.Clockwise);

        return geometry;
    }

    /// <summary>
    /// Converts degrees to a point on the circle of SpinnerRadius around (SpinnerCenter,
    /// SpinnerCenter). Angles grow clockwise on screen because y points down, e.g. 90 degrees gives
    /// (36, 64).
    /// </summary>
    static Point PointOnCircle(double angleDegrees)
    {
        var radians = angleDegrees * Math.PI / 180;
        return new Point(
            SpinnerCenter + SpinnerRadius * Math.Cos(radians),
            SpinnerCenter + SpinnerRadius * Math.Sin(radians));
    }

    void OpenChatInBrowser_Click(object sender, RoutedEventArgs e)
    {
        OpenExternalUrl(_chatAddress);
    }

    void InstallWebView2_Click(object sender, RoutedEventArgs e)
    {
        var url = WebView2DownloadUrl;
        OpenExternalUrl(url);
    }

    /// <summary>
    /// Opens a URL with the OS default handler. UseShellExecute is needed for a URL to be opened by
    /// its handler rather than started as a program. Blank input is ignored and launch failures are
    /// swallowed.
    /// </summary>
    static void OpenExternalUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // If the browser cannot be opened, the fallback remains visible.
        }
    }

    /// <summary>
    /// Sends a GET to the scheme, host and port of the chat address only, dropping path and query,
    /// and stops reading after the headers. Proxy authentication (407) and any status of 500 or
    /// more count as failures. Every other status, including other 4xx codes, counts as available.
    /// </summary>
    static async Task<ChatHostPreflightResult> CheckChatHostAsync(Uri chatUri)
    {
        try
        {
            // Uses a new client for each probe with a 5-second limit. Reaching the limit surfaces
            // as TaskCanceledException, which is caught below as a timeout.
            using var client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(5)
            };

            using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(chatUri.GetLeftPart(UriPartial.Authority)));
            using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);

            if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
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
        catch (Exception ex)
        {
            return ClassifyPreflightException(ex);
        }
    }

    /// <summary>
    /// Checks the exception and its inner chain in priority order: TLS authentication failure
    /// first, then an HTTP status carried by HttpRequestException, then the socket error code.
    /// Anything else, including socket codes not listed, gives UnknownError with no code.
    /// </summary>
    static ChatHostPreflightResult ClassifyPreflightException(Exception exception)
    {
        if (ContainsException<AuthenticationException>(exception))
        {
            return new ChatHostPreflightResult(
                ChatHostPreflightResultKind.CertificateError,
                FormatWebErrorStatus("CertificateIsInvalid"));
        }

        var httpRequestException = FindException<HttpRequestException>(exception);
        if (httpRequestException?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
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

        var socketException = FindException<SocketException>(exception);
        if (socketException != null)
        {
            switch (socketException.SocketErrorCode)
            {
                case SocketError.HostNotFound:
                case SocketError.TryAgain:
                case SocketError.NoData:
                    return new ChatHostPreflightResult(
                        ChatHostPreflightResultKind.DnsError,
                        FormatWebErrorStatus("HostNameNotResolved"));

                case SocketError.TimedOut:
                    return new ChatHostPreflightResult(
                        ChatHostPreflightResultKind.Timeout,
                        FormatWebErrorStatus("Timeout"));

                case SocketError.NetworkDown:
                case SocketError.NetworkUnreachable:
                case SocketError.HostDown:
                case SocketError.HostUnreachable:
                    return new ChatHostPreflightResult(
                        ChatHostPreflightResultKind.Offline,
                        FormatWebErrorStatus("Disconnected"));

                case SocketError.AccessDenied:
                case SocketError.Shutdown:
                    return new ChatHostPreflightResult(
                        ChatHostPreflightResultKind.ConnectionBlocked,
                        FormatWebErrorStatus("CannotConnect"));

                case SocketError.ConnectionRefused:
                    return new ChatHostPreflightResult(
                        ChatHostPreflightResultKind.ConnectionBlocked,
                        FormatWebErrorStatus("CannotConnect"));

                case SocketError.ConnectionAborted:
                    return new ChatHostPreflightResult(
                        ChatHostPreflightResultKind.ConnectionBlocked,
                        FormatWebErrorStatus("ConnectionAborted"));

                case SocketError.ConnectionReset:
                    return new ChatHostPreflightResult(
                        ChatHostPreflightResultKind.ConnectionBlocked,
                        FormatWebErrorStatus("ConnectionReset"));
            }
        }

        return new ChatHostPreflightResult(ChatHostPreflightResultKind.UnknownError);
    }

    /// <summary>
    /// Walks only the InnerException chain from the outer exception inward. It returns the first
    /// exception of the requested type, or null when none matches. For example, an
    /// HttpRequestException wrapping a SocketException yields the SocketException.
    /// </summary>
    static TException FindException<TException>(Exception exception)
        where TException : Exception
    {
        for (var current = exception; current != null; current = current.InnerException)
        {
            if (current is TException match)
            {
                return match;
            }
        }

        return null!;
    }

    static bool ContainsException<TException>(Exception exception)
        where TException : Exception
        => FindException<TException>(exception) != null;

    /// <summary>
    /// E.g. 503 becomes "HTTP 503 ServiceUnavailable".
    /// </summary>
    static string FormatHttpStatusCode(HttpStatusCode statusCode)
        => $"HTTP {(int)statusCode} {statusCode}";

    /// <summary>
    /// E.g. "Timeout" becomes "WebErrorStatus.Timeout".
    /// </summary>
    static string FormatWebErrorStatus(string status)
        => $"WebErrorStatus.{status}";

    /// <summary>
    /// Returns true on any non-Windows system. On Windows the checks run in order and stop at the
    /// first that succeeds: the runtime API, the per-user registry key, the per-machine registry
    /// key, then the installed files.
    /// </summary>
    static bool IsWebView2RuntimeAvailable()
    {
        if (!OperatingSystem.IsWindows())
        {
            return true;
        }

        return HasWebView2RuntimeApi() ||
               HasWebView2RuntimeRegistryKey(Registry.CurrentUser) ||
               HasWebView2RuntimeRegistryKey(Registry.LocalMachine) ||
               HasWebView2RuntimeFiles();
    }

    /// <summary>
    /// Looks up the WebView2 core type by name at run time, so no compile-time reference is needed.
    /// If the assembly cannot be loaded, the type is null and the result is false. A non-blank
    /// version string means a runtime was found.
    /// </summary>
    static bool HasWebView2RuntimeApi()
    {
        try
        {
            var environmentType = Type.GetType("Microsoft.Web.WebView2.Core.CoreWebView2Environment, Microsoft.Web.WebView2.Core");
            var methodInfo = environmentType?.GetMethod("GetAvailableBrowserVersionString", Type.EmptyTypes);
            var version = methodInfo?.Invoke(null, null) as string;

            return !string.IsNullOrWhiteSpace(version);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Looks for a non-blank "pv" value under each listed subkey, in both the native and the
    /// WOW6432Node view. A missing key gives null, and the next subkey is tried.
    /// </summary>
    [SupportedOSPlatform("windows")]
    static bool HasWebView2RuntimeRegistryKey(RegistryKey rootKey)
    {
        string[] subKeys =
        {
            @"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9C2A9F7}",
            @"Software\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9C2A9F7}"
        };

        foreach (var subKey in subKeys)
        {
            try
            {
                using var key = rootKey.OpenSubKey(subKey);
                var version = key?.GetValue("pv") as string;
                if (!string.IsNullOrWhiteSpace(version))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Ignore detection failures and fall back to other checks below.
            }
        }

        return false;
    }

    /// <summary>
    /// Searches each install root, including all subfolders, for msedgewebview2.exe. A root that is
    /// missing or cannot be read is skipped.
    /// </summary>
    static bool HasWebView2RuntimeFiles()
    {
        string[] roots =
        {
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft", "EdgeWebView", "Application"),
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft", "EdgeWebView", "Application"),
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "EdgeWebView", "Application")
        };

        foreach (var root in roots)
        {
            try
            {
                if (System.IO.Directory.Exists(root) &&
                    System.IO.Directory.GetFiles(root, "msedgewebview2.exe", System.IO.SearchOption.AllDirectories).Length > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Ignore a single failed path and keep checking the remaining locations.
            }
        }

        return false;
    }
}
