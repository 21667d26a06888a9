/*
 * Runs a single HTTP server on port 80 that lets remote clients adjust autoplay brightness, speed
 * and animation. Start opens the listener and hands it to a background loop that accepts each
 * connection and processes it on its own task. A request to the root path without a query gets a
 * page from the page provider. A request to /setautoplay.html has its query values parsed, invokes
 * the registered listeners and then returns the status provider's text. Handlers may be added or
 * removed while the server runs.
 */
global using ServiceHub = AutoPlayHttpServer;
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

/// <summary>
/// Lightweight HTTP server for remote autoplay control.
/// Requests to /setautoplay.html are parsed for brightness, speed, and anim query parameters.
/// After parsing, the server's status callback is invoked to return the current status page.
/// </summary>
public sealed class AutoPlayHttpServer : IDisposable
{
    /// <summary>
    /// Lazy creates the single instance on the first GetInstance call and returns the same object
    /// afterwards.
    /// </summary>
    private static readonly Lazy<AutoPlayHttpServer> _instance = new Lazy<AutoPlayHttpServer>(() => new AutoPlayHttpServer());
    private HttpListener _listener;

    private Func<string> _onGetStatus;
    private Func<string, string> _onGetPage;
    private Action<int> _onBrightness;
    private Action<int> _onSpeed;
    private Action<int> _onAnim;

    public static AutoPlayHttpServer GetInstance() => _instance.Value;

    public bool IsRunning() => _listener != null && _listener.IsListening;

    // ---- Event registrations ----

    public void AddBrightnessListener(Action<int> p_handler)
    {
        // Compare-and-swap loop: the combined delegate is stored only if no other thread changed
        // the field meanwhile, otherwise it retries, so concurrent registrations are not lost. The
        // other add and remove methods use the same pattern on their own fields.
        Action<int> old;
        Action<int> cur;
        do
        {
            old = _onBrightness;
            cur = (Action<int>)Delegate.Combine(old, p_handler);
        } while (Interlocked.CompareExchange(ref _onBrightness, cur, old) != old);
    }

    public void RemoveBrightnessListener(Action<int> p_handler)
    {
        Action<int> old;
        Action<int> cur;
        do
        {
            old = _onBrightness;
            cur = (Action<int>)Delegate.Remove(old, p_handler);
        } while (Interlocked.CompareExchange(ref _onBrightness, cur, old) != old);
    }

    public void AddSpeedListener(Action<int> p_handler)
    {
        Action<int> old;
        Action<int> cur;
        do
        {
            old = _onSpeed;
            cur = (Action<int>)Delegate.Combine(old, p_handler);
        } while (Interlocked.CompareExchange(ref _onSpeed, cur, old) != old);
    }

    public void RemoveSpeedListener(Action<int> p_handler)
    {
        Action<int> old;
        Action<int> cur;
        do
        {
            old = _onSpeed;
            cur = (Action<int>)Delegate.Remove(old, p_handler);
        } while (Interlocked.CompareExchange(ref _onSpeed, cur, old) != old);
    }

    public void AddAnimationListener(Action<int> p_handler)
    {
        Action<int> old;
        Action<int> cur;
        do
        {
            old = _onAnim;
            cur = (Action<int>)Delegate.Combine(old, p_handler);
        } while (Interlocked.CompareExchange(ref _onAnim, cur, old) != old);
    }

    public void RemoveAnimationListener(Action<int> p_handler)
    {
        Action<int> old;
        Action<int> cur;
        do
        {
            old = _onAnim;
            cur = (Action<int>)Delegate.Remove(old, p_handler);
        } while (Interlocked.CompareExchange(ref _onAnim, cur, old) != old);
    }

    /// <summary>
    /// Unlike the listeners, each provider is a single handler, and every call replaces the
    /// previous one.
    /// </summary>
    public void SetStatusProvider(Func<string> p_handler)
    {
        _onGetStatus = p_handler;
    }

    public void SetPageProvider(Func<string, string> p_handler)
    {
        _onGetPage = p_handler;
    }

    // ---- Lifecycle ----

    public void Start()
    {
        if (IsRunning())
            return;

        try
        {
            _listener = new HttpListener();
            // Binds every host name on port 80. If creating or starting the listener throws, the
            // field is reset and Start returns silently, leaving IsRunning false.
            _listener.Prefixes.Add($"http://*:{80}/");
            _listener.Start();

            Task.Run(() => ListenerLoop());
        }
        catch (Exception)
        {
            _listener = null;
        }
    }

    public void Stop()
    {
        if (!IsRunning()) return;

        try
        {
            // Once the field is null, IsRunning is false and the listener loop stops at its next
            // check or when its pending wait fails.
            _listener.Stop();
            _listener = null;
        }
        catch (Exception)
        {
            _listener = null;
        }
    }

    // ---- Internal listener loop ----

    private async Task ListenerLoop()
    {
        while (IsRunning())
        {
            try
            {
                var context = await _listener.GetContextAsync();
                var capturedCtx = context;
                // Each request goes to the thread pool without being awaited, so a slow request
                // does not hold up accepting the next one.
                _ = Task.Run(() => ProcessRequest(capturedCtx));
            }
            catch (Exception)
            {
                break;
            }
        }
    }

    private void ProcessRequest(HttpListenerContext context)
    {
        try
        {
            var request = context.Request;
            var response = context.Response;

            if (request.Url == null)
            { response.Close(); return; }

            // Lower-casing makes path matching case-insensitive, e.g. /SetAutoPlay.html is treated
            // as /setautoplay.html.
            string path = request.Url.AbsolutePath.ToLowerInvariant();

            // A root request that carries query parameters skips this block and, because its path
            // is not /setautoplay.html, gets a 404; /?speed=5 is rejected this way.
            if (path == "/" || path == string.Empty)
            {
                bool hasParams = request.QueryString != null && request.QueryString.Count > 0;
                if (!hasParams)
                {
                    string remoteIp = context.Request.RemoteEndPoint?.ToString().Split(':')[0]
                                      ?? "192.168.1.1";

                    string page = _onGetPage?.Invoke(remoteIp)
                        ?? "<html><body style=\"background:#1a1a2e;color:#fff;font-family:sans-serif;display:flex;align-items:center;justify-content:center;height:100vh;margin:0;\"><h1>LSS4</h1></body></html>";

                    byte[] buffer = Encoding.UTF8.GetBytes(page);
                    response.ContentLength64 = buffer.Length;
                    using (Stream output = response.OutputStream)
                        output.Write(buffer, 0, buffer.Length);
                    return;
                }
            }

            if (path != "/setautoplay.html")
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            // Set once any parameter parses as an integer, and decides between a status reply and
            // an empty one.
            bool anyParam = false;

            if (request.QueryString != null)
            {
                var query = request.QueryString;

                string bStr = query["brightness"];
                if (!string.IsNullOrEmpty(bStr) && int.TryParse(bStr, out int br))
                {
                    // Brightness and speed are clamped to 0..255, so 300 becomes 255 and -4
                    // becomes 0; anim below is passed on unclamped. Listeners run in the order
                    // brightness, speed, anim.
                    int clampedBr = Math.Clamp(br, 0, 255);
                    _onBrightness?.Invoke(clampedBr);
                    anyParam = true;
                }

                string sStr = query["speed"];
                if (!string.IsNullOrEmpty(sStr) && int.TryParse(sStr, out int sp))
                {
                    int clampedSp = Math.Clamp(sp, 0, 255);
                    _onSpeed?.Invoke(clampedSp);
                    anyParam = true;
                }

                string aStr = query["anim"];
                if (!string.IsNullOrEmpty(aStr) && int.TryParse(aStr, out int a))
                {
                    _onAnim?.Invoke(a);
                    anyParam = true;
                }
            }

            // After updating state, return current status
            if (anyParam)
            {
                // Falls back to a fixed placeholder when no status provider is set.
                string html = _onGetStatus?.Invoke() ?? "[status]\r\n<hr />";
                byte[] buffer = Encoding.UTF8.GetBytes(html);
                response.ContentLength64 = buffer.Length;
                using (Stream output = response.OutputStream)
                    output.Write(buffer, 0, buffer.Length);
            }
            else
            {
                // With no valid parameter, the response is closed with the default status and no
                // body.
                response.Close();
            }
        }
        catch (Exception)
        {
            // suppress per-request exceptions
        }
    }

    /// <summary>
    /// Disposing only stops the listener, and the instance can be started again afterwards.
    /// </summary>
    public void Dispose()
    {
        Stop();
    }
}
