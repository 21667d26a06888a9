/*
 * Runs a single shared HTTP listener on port 80. It answers "/" with a page from a provider
 * callback and turns numeric query parameters on "/setautoplay.html" into brightness, speed and
 * animation callbacks. Start opens the listener and launches a background accept loop, and each
 * request is then handled on its own thread-pool task. As a result, registered callbacks and
 * providers run off the caller's thread and may run concurrently. Stop or Dispose closes the
 * listener, which ends the loop. Any other path, and "/" with a query string, receives 404.
 */
using System;
using System.Net;
using System.Threading.Tasks;

/// <summary>
/// Simple HTTP server that serves a page on "/" and accepts brightness,
/// speed and animation settings on "/setautoplay.html".
/// </summary>
public sealed class ServiceHub : IDisposable
{
    /// <summary>
    /// Null whenever the server is stopped. IsRunning needs it non-null and listening, so Start
    /// resets it to null on failure and Stop always does.
    /// </summary>
    private HttpListener listener;

    /// <summary>Function returning the current status HTML snippet.</summary>
    private Func<string> webserverHtmlStatusText;

    /// <summary>Function returning the main HTML page given the request IP.</summary>
    private Func<string, string> webserverHtmlContent;

    /// <summary>Callbacks invoked when a setautoplay request carries params.</summary>
    private Action<int> webserverOnBrightness;
    private Action<int> webserverOnSpeed;
    private Action<int> webserverOnAnimationIndex;

    /// <summary>
    /// Lazy creates the shared instance on the first GetInstance call, using its default
    /// thread-safe initialization.
    /// </summary>
    private static readonly Lazy<ServiceHub> instance =
        new Lazy<ServiceHub>(() => new ServiceHub());

    public static ServiceHub GetInstance()
    {
        return instance.Value;
    }

    // --- public API ---

    public bool IsRunning()
    {
        return listener != null && listener.IsListening;
    }

    /// <summary>
    /// += and -= combine delegates, so several listeners can be registered and each one receives
    /// the value. Removing a callback that was never added changes nothing.
    /// </summary>
    public void AddBrightnessListener(Action<int> callback)
    {
        webserverOnBrightness += callback;
    }
    public void RemoveBrightnessListener(Action<int> callback)
    {
        webserverOnBrightness -= callback;
    }

    public void AddSpeedListener(Action<int> callback)
    {
        webserverOnSpeed += callback;
    }
    public void RemoveSpeedListener(Action<int> callback)
    {
        webserverOnSpeed -= callback;
    }

    public void AddAnimationListener(Action<int> callback)
    {
        webserverOnAnimationIndex += callback;
    }
    public void RemoveAnimationListener(Action<int> callback)
    {
        webserverOnAnimationIndex -= callback;
    }

    /// <summary>Callback returning the status HTML.</summary>
    public void SetStatusProvider(Func<string> callback)
    {
        webserverHtmlStatusText = callback;
    }

    /// <summary>Callback returning full HTML page given request IP text.</summary>
    public void SetPageProvider(Func<string, string> callback)
    {
        webserverHtmlContent = callback;
    }

    // --- lifecycle ---

    public void Start()
    {
        // The prefix binds port 80 for any host name. Any exception while creating or starting
        // leaves listener null, so IsRunning stays false and a later Start can try again.
        if (IsRunning()) return;

        try
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://*:80/");
            listener.Start();

            _ = Task.Run(() => ListenAsync());
        }
        catch (Exception)
        {
            listener = null;
        }
    }

    public void Stop()
    {
        if (!IsRunning()) return;
        try
        {
            listener.Stop();
            listener = null;
        }
        catch (Exception)
        {
            listener = null;
        }
    }

    public void Dispose()
    {
        Stop();
    }

    // --- background receive loop ---

    private async Task ListenAsync()
    {
        try
        {
            // IsRunning is checked before each accept. Each request goes to its own task, so a
            // slow handler does not hold up the next accept.
            while (IsRunning())
            {
                var context = await listener.GetContextAsync();
                _ = Task.Run(() => HandleRequest(context));
            }
        }
        catch (Exception)
        {
            // listener closed or aborted — silently exit loop
        }
    }

    private void HandleRequest(HttpListenerContext context)
    {
        try
        {
            var request = context.Request;
            var response = context.Response;

            if (request.Url == null)
            {
                response.Close();
                return;
            }

            // Lower-casing makes the path match regardless of case, e.g. "/SetAutoPlay.html"
            // reaches the setautoplay branch.
            string path = request.Url.AbsolutePath.ToLowerInvariant();

            // Root path without params → HTML content
            if (path == "/" || path == string.Empty)
            {
                // A root request with a query string skips this branch and then fails the
                // setautoplay check, e.g. "/?x=1" gets 404.
                bool hasParams = request.QueryString != null && request.QueryString.Count > 0;

                if (!hasParams)
                {
                    // For an IPv4 endpoint the text has the form address:port, so only the part
                    // before the first colon is kept. The fixed fallback is used only when there
                    // is no endpoint.
                    string remoteIp = context.Request.RemoteEndPoint?.ToString().Split(':')[0] ?? "192.168.1.1";

                    // Build IP text
                    string ipText = remoteIp;

                    string htmlBody = null;
                    // Reading the field once into a local keeps the null check and the call on the
                    // same delegate, even if SetPageProvider runs in the meantime.
                    Func<string, string> htmlContent = webserverHtmlContent;
                    if (htmlContent != null)
                    {
                        htmlBody = htmlContent(ipText);
                    }
                    if (htmlBody == null)
                    {
                        htmlBody = "<html><body style=\"background:#1a1a2e;color:#fff;font-family:sans-serif;display:flex;align-items:center;justify-content:center;height:100vh;margin:0;\"><h1>LSS4</h1></body></html>";
                    }

                    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(htmlBody);
                    response.ContentLength64 = buffer.Length;
                    var output = response.OutputStream;
                    output.Write(buffer, 0, buffer.Length);
                    output.Close();
                    return;
                }
            }

            // Setautoplay endpoint
            if (path != "/setautoplay.html")
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            // Parse query params and invoke callbacks
            bool isParams = false;
            var qs = request.QueryString;

            // Each parameter is handled on its own, so one that is missing or not an integer is
            // ignored while the others still apply. Brightness and speed are clamped to 0–255,
            // e.g. 300 becomes 255 and -5 becomes 0. The anim value is passed on unclamped.
            if (qs != null)
            {
                // Brightness
                string brightnessParam = qs["brightness"];
                if (!string.IsNullOrEmpty(brightnessParam) && int.TryParse(brightnessParam, out int brightnessVal))
                {
                    int clamped = Math.Clamp(brightnessVal, 0, 255);
                    webserverOnBrightness?.Invoke(clamped);
                    isParams = true;
                }

                // Speed
                string speedParam = qs["speed"];
                if (!string.IsNullOrEmpty(speedParam) && int.TryParse(speedParam, out int speedVal))
                {
                    int clamped = Math.Clamp(speedVal, 0, 255);
                    webserverOnSpeed?.Invoke(clamped);
                    isParams = true;
                }

                // Animation index
                string animParam = qs["anim"];
                if (!string.IsNullOrEmpty(animParam) && int.TryParse(animParam, out int animIdx))
                {
                    webserverOnAnimationIndex?.Invoke(animIdx);
                    isParams = true;
                }
            }

            // Respond with current status
            if (isParams)
            {
                string statusHtml = webserverHtmlStatusText?.Invoke() ?? "[status]\r\n<hr />";
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(statusHtml);
                response.ContentLength64 = buffer.Length;
                var output = response.OutputStream;
                output.Write(buffer, 0, buffer.Length);
                output.Close();
            }
        }
        catch (Exception)
        {
            // swallow — HTTP request handling is best-effort
        }
    }
}
