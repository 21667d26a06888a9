/*
 * Runs an HTTP control endpoint for the desktop application, so that a local client can read
 * status, list the actions registered on MessageBus, run commands or getters by name, poll the
 * outcome of past requests and ask the application to exit. Start builds an HttpListener from the
 * context's enabled flag, bind address and port, then hands each accepted request to a thread-pool
 * handler that routes it by exact path and HTTP method. Every endpoint except /state checks the
 * bearer token first. The routes share one JSON envelope and one job table keyed by a GUID. Stop2
 * and Start share the listener, the cancellation source and the generation counter.
 */
global using DiagnosticsHelper = McpServer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FenbeRa.SystemUtils;

/// <summary>
/// MCP HTTP Server implementation
/// </summary>
public sealed class McpServer
{
    /// <summary>
    /// Internal state
    /// </summary>
    private HttpListener? _listener;
    /// <summary>
    /// Recreated by each Start; Stop2 cancels it so that the accept loop leaves once the listener
    /// stops.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Incremented on every Start call that gets past the enabled check, including one whose
    /// listener then fails to start, and echoed as a string in every response envelope.
    /// </summary>
    private long _generation;
    /// <summary>
    /// Maps the 32-character hex job id to its record; execute requests add entries here and the
    /// jobs endpoint reads them, and nothing shown removes them.
    /// </summary>
    private readonly ConcurrentDictionary<string, JobRecord> _jobs = new ConcurrentDictionary<string, JobRecord>();

    /// <summary>
    /// Lazy&lt;T&gt; with its default mode builds the single instance once, on first access, even
    /// under concurrent callers.
    /// </summary>
    private static readonly Lazy<McpServer> _instance = new Lazy<McpServer>(() => new McpServer());

    /// <summary>
    /// Private, so Instance() is the only way to obtain the server.
    /// </summary>
    private McpServer() { }

    /// <summary>
    /// Get singleton instance
    /// </summary>
    /// <returns>McpServer instance</returns>
    public static McpServer Instance()
    {
        return _instance.Value;
    }

    /// <summary>
    /// Check if server is running
    /// </summary>
    /// <returns>True if server is running</returns>
    public bool IsRunning()
    {
        // False when the listener is null (never started, stopped or failed to start) or has
        // stopped listening.
        return _listener != null && _listener.IsListening;
    }

    /// <summary>
    /// Get current generation
    /// </summary>
    /// <returns>Current generation number</returns>
    public long Generation()
    {
        return _generation;
    }

    /// <summary>
    /// Get the application context
    /// </summary>
    private static MainViewModel? GetContext()
    {
        // Every configuration read goes through here and may return null, so each caller supplies
        // its own default.
        return ApplicationHost.GetInstance().Context;
    }

    /// <summary>
    /// Restart the MCP server
    /// </summary>
    public void Restart()
    {
        // Stop2 must run first because Start does nothing while _listener is non-null; the pair
        // also makes Start read the enabled flag, address and port again.
        Stop2();
        Start();
    }

    /// <summary>
    /// Stop the MCP server
    /// </summary>
    public void Stop2()
    {
        // Cancelling before stopping matters: stopping makes the pending GetContextAsync throw,
        // and the accept loop only breaks out of its catch when the token is already cancelled.
        _cts?.Cancel();

        if (_listener != null)
        {
            // Setting the field to null afterwards is what lets a later Start create a fresh
            // listener.
            _listener.Stop();
            _listener = null;
        }
    }

    /// <summary>
    /// Start listener
    /// </summary>
    public void Start()
    {
        // Makes Start idempotent while a listener exists.
        if (_listener != null)
        {
            // Already started, no-op
            return;
        }

        // A null context counts as disabled.
        if (!(GetContext()?.McpEnabled ?? false))
        {
            // MCP disabled, no-op
            return;
        }

        _cts = new CancellationTokenSource();
        _generation++;

        _listener = new HttpListener();

        var prefix = $"http://{GetContext()?.McpBindAddress ?? "127.0.0.1"}:{GetContext()?.McpPort ?? 47650}/";

        _listener.Prefixes.Add(prefix);

        try
        {
            _listener.Start();
            // The remote actions the server runs are registered on MessageBus only while this flag
            // is set (--test-mode sets it too), so a started server turns it on.
            ApplicationHost.SetInitialized(true);
            // The loop runs in the background with the token of this start, so a later Stop2 ends
            // only this loop.
            _ = Task.Run(() => AcceptLoop(_cts.Token));
            EZLogger.Info($"MCP Server started on {prefix} (generation {_generation})");
        }
        catch (Exception ex)
        {
            // On failure the listener is discarded, so IsRunning reports false and a later Start
            // can try again.
            EZLogger.Error($"Failed to start MCP Server: {ex.Message}");
            _listener = null;
        }
    }

    /// <summary>
    /// Accept loop - only listens, no business logic
    /// </summary>
    private async Task AcceptLoop(CancellationToken token)
    {
        // Each pass accepts one connection and dispatches it at once, so a slow request does not
        // hold up the next accept.
        while (!token.IsCancellationRequested)
        {
            try
            {
                // After Stop2 this call throws; the catch then ends the loop if the token is
                // cancelled and otherwise retries.
                var context = await _listener!.GetContextAsync();

                // Spawn HTTP handler on thread pool (not Main Thread)
                _ = Task.Run(() => HandleHttpRequestThreadPool(context), token)
                    .ContinueWith(t =>
                    {
                        // Observe the exception of the thread pool task
                        _ = t.Exception;
                    }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception)
            {
                // Accept loop ending, check if cancelled
                if (token.IsCancellationRequested)
                    break;
            }
        }
    }

    /// <summary>
    /// Handle HTTP request on thread pool
    /// </summary>
    private async Task HandleHttpRequestThreadPool(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;

        string? json = null;
        int statusCode = 0;

        try
        {
            // Routes match the exact path and method, so for example "GET /state/" or "POST
            // /state" falls through to the final 404 branch; /state is the only route served
            // without a token check.
            if (request.Url.AbsolutePath == "/state" && request.HttpMethod == "GET")
            {
                // Threaded: Return running status and generation

                json = SerializeResponse(
                    null,
                    _generation,
                    new
                    {
                        status = "running",
                        confirmation = ApplicationHost.IsInitialized(),
                        mcpEnabled = GetContext()?.McpEnabled ?? false
                    },
                    null);
                statusCode = 200;
            }
            else if (request.Url.AbsolutePath == "/actions" && request.HttpMethod == "GET")
            {
                // Threaded: List available actions with details
                if (!ValidateToken(request, out var tokenError))
                {
                    json = SerializeResponse(null, _generation, null, tokenError);
                    statusCode = 401;
                }
                else
                {
                    // Each registered MessageBus name is listed even when CommandRegistry has no
                    // entry for it; such names get an empty description and an empty parameter
                    // list.
                    var actionNames = MessageBus.GetInstance().GetRegisteredNames();
                    var actions = new List<object>();

                    foreach (var name in actionNames)
                    {
                        ChannelLabels? def;
                        CommandRegistry.Commands.TryGetValue(name, out def);
                        actions.Add(new
                        {
                            name = name,
                            description = def?.GetSecondary() ?? "",
                            paramsSchema = def?.GetTags() ?? new System.Collections.Generic.List<string>()
                        });
                    }

                    json = SerializeResponse(null, _generation, new { actions = actions }, null);
                    statusCode = 200;
                }
            }
            else if (request.Url.AbsolutePath == "/help" && request.HttpMethod == "GET")
            {
                // Threaded: Return API format guide with complete action summary table including argument descriptions
                if (!ValidateToken(request, out var tokenError))
                {
                    json = SerializeResponse(null, _generation, null, tokenError);
                    statusCode = 401;
                }
                else
                {
                    // Builds the same action list as /actions, wrapped with the base URL, an
                    // endpoint map and usage text.
                    var actionNames = MessageBus.GetInstance().GetRegisteredNames();
                    var actionsList = new List<object>();
                    
                    foreach (var name in actionNames)
                    {
                        ChannelLabels? def;
                        CommandRegistry.Commands.TryGetValue(name, out def);
                        actionsList.Add(new
                        {
                            name = name,
                            description = def?.GetSecondary() ?? "",
                            paramsSchema = def?.GetTags() ?? new System.Collections.Generic.List<string>()
                        });
                    }
                    
                    // The base URL here is built the same way as the listener prefix in Start,
                    // from the current context with the same defaults.
                    json = SerializeResponse(null, _generation, new
                    {
                        baseUrl = $"http://{GetContext()?.McpBindAddress ?? "127.0.0.1"}:{GetContext()?.McpPort ?? 47650}/",
                        endpoints = new
                        {
                            state = "GET /state",
                            actions = "GET /actions",
                            help = "GET /help",
                            execute = "POST /execute  {\"Action\":\"<name>\",\"Params\":{...}}  or {\"Action\":\"<getter>\",\"Get\":true}",
                            jobs = "GET /lss4-api/v1/jobs/{id}",
                            exit = "POST /lss4-api/v1/application/exit"
                        },
                        instructions = "GET /actions to list operations; POST /execute with {\"Action\":\"<name>\",\"Params\":{...}} to run a command, or {\"Action\":\"<getter>\",\"Get\":true,\"Params\":{...}} to read data.",
                        actions = actionsList
                    }, null);
                    statusCode = 200;
                }
            }
            else if (request.Url.AbsolutePath == "/execute" && request.HttpMethod == "POST")
            {
                if (!ValidateToken(request, out var tokenError))
                {
                    json = SerializeResponse(null, _generation, null, tokenError);
                    statusCode = 401;
                }
                else
                {
                    // Falls back to UTF-8 when the request declares no charset.
                    var encoding = request.ContentEncoding ?? Encoding.UTF8;
                    var body = await ReadBodyAsync(request.InputStream, encoding);
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Property names match case-insensitively, so {"action":"x","get":true} binds
                    // like {"Action":"x","Get":true}. Malformed JSON or a body over 4 MB throws
                    // and ends in the outer catch as a 500; a literal null body yields a null
                    // requestBody and the 400 branch.
                    var requestBody = JsonSerializer.Deserialize<ActionRequest>(body, options);
                    // Converts the raw JSON values into CLR values (see ConvertJsonElement); with
                    // no Params property, parameters stays null.
                    var parameters = requestBody?.Params != null ? ConvertToDictionary(requestBody.Params) : null;

                    // Echoed back as requestId in the envelope; the empty string when the header
                    // is absent.
                    var headerRequestId = request.Headers["X-Request-Id"] ?? "";

                    // The job is created and stored before the body is validated, so a request
                    // with a missing or empty Action still leaves a failed job under its id.
                    var job = new JobRecord(Guid.NewGuid().ToString("N"), _generation, requestBody?.Action ?? "", headerRequestId);

                    // Until Complete or Fail runs, the record's status is still null, and a
                    // concurrent jobs lookup would show that.
                    _jobs[job.Id()] = job;

                    if (requestBody != null && !string.IsNullOrEmpty(requestBody.Action))
                    {
                        // Get selects the query path, which returns data; otherwise Invoke runs a
                        // command that only reports true or false.
                        if (requestBody.Get)
                        {
                            // GET: call getter function and return data

                            Dictionary<string, object?>? getResult = null;
                            try
                            {
                                // A null or empty parameter set uses the parameterless overload,
                                // so {"Params":{}} behaves like omitting Params.
                                if (parameters != null && parameters.Count > 0)
                                {
                                    getResult = MessageBus.GetInstance().Query(requestBody.Action, parameters);
                                }
                                else
                                {
                                    getResult = MessageBus.GetInstance().Query(requestBody.Action);
                                }
                            }
                            catch (Exception ex)
                            {
                                // After an exception, getResult is null, so the branch below runs
                                // too and its NOT_FOUND Fail overwrites this INTERNAL_ERROR on the
                                // job, and the client gets a 404.
                                getResult = null;
                                job.Fail(new ApiError("INTERNAL_ERROR", ex.Message));
                            }

                            // Any non-null dictionary, even an empty one, counts as success and
                            // returns 200.
                            if (getResult != null)
                            {
                                job.Complete(new { action = requestBody.Action, data = getResult });

                                var jobId = job.Id();
                                var generation = _generation;
                                
                                json = SerializeResponse(
                                    headerRequestId,
                                    generation,
                                    new { jobId = jobId, action = requestBody.Action, data = getResult },
                                    null);
                                statusCode = 200;
                            }
                            else
                            {
                                // A getter returning null and a getter throwing both end here with
                                // the same 404.
                                job.Fail(new ApiError("NOT_FOUND", "Getter not found or failed"));

                                json = SerializeResponse(headerRequestId, _generation, null, new ApiError("NOT_FOUND", "Getter not found or failed"));
                                statusCode = 404;
                            }
                        }
                        else
                        {
                            // Command execution
                            bool success = false;
                            string? errorMessage = null;
                            try
                            {
                                // Same overload choice as the getter path above.
                                if (parameters != null && parameters.Count > 0)
                                {
                                    success = MessageBus.GetInstance().Invoke(requestBody.Action, parameters);
                                }
                                else
                                {
                                    success = MessageBus.GetInstance().Invoke(requestBody.Action);
                                }
                            }
                            catch (Exception ex)
                            {
                                errorMessage = ex.Message;
                            }

                            // An exception takes priority over the boolean: it yields 500, whereas
                            // Invoke returning false yields 404.
                            if (errorMessage != null)
                            {
                                job.Fail(new ApiError("INTERNAL_ERROR", errorMessage));

                                json = SerializeResponse(headerRequestId, _generation, null, new ApiError("INTERNAL_ERROR", errorMessage));
                                statusCode = 500;
                            }
                            else if (success)
                            {
                                // The job's result repeats the response data minus the job id, so
                                // the jobs endpoint can return it later.
                                job.Complete(new { success = true, action = requestBody.Action });

                                var jobId = job.Id();
                                var generation = _generation;
                                
                                json = SerializeResponse(
                                    headerRequestId,
                                    generation,
                                    new { jobId = jobId, success = true, action = requestBody.Action },
                                    null);
                                statusCode = 200;
                            }
                            else
                            {
                                job.Fail(new ApiError("NOT_FOUND", "Action not found or failed"));

                                json = SerializeResponse(headerRequestId, _generation, null, new ApiError("NOT_FOUND", "Action not found or failed"));
                                statusCode = 404;
                            }
                        }
                    }
                    else
                    {
                        // Reached when the body deserialized to null or Action is null or empty.
                        job.Fail(new ApiError("INVALID_ARGUMENT", "Invalid request body"));

                        json = SerializeResponse(headerRequestId, _generation, null, new ApiError("INVALID_ARGUMENT", "Invalid request body"));
                        statusCode = 400;
                    }
                }
            }
            else if (request.Url.AbsolutePath.StartsWith("/lss4-api/v1/jobs/") && request.HttpMethod == "GET")
            {
                if (!ValidateToken(request, out var tokenError))
                {
                    json = SerializeResponse(null, _generation, null, tokenError);
                    statusCode = 401;
                }
                else
                {
                    // Takes everything after the prefix as the id, so "/lss4-api/v1/jobs/abc"
                    // looks up "abc" and "/lss4-api/v1/jobs/" looks up the empty string.
                    var jobId = request.Url.AbsolutePath.Substring("/lss4-api/v1/jobs/".Length);

                    // A known job returns 200 with its status, result and error, whether it
                    // completed or failed.
                    if (_jobs.TryGetValue(jobId, out var job))
                    {
                        json = SerializeResponse(
                            null,
                            _generation,
                            new
                            {
                                jobId = job.Id(),
                                status = job.Status(),
                                result = job.Result(),
                                error = job.Error()
                            },
                            null);
                        statusCode = 200;
                    }
                    else
                    {
                        json = SerializeResponse(null, _generation, null, new ApiError("NOT_FOUND", "Unknown job"));
                        statusCode = 404;
                    }
                }
            }
            else if (request.Url.AbsolutePath == "/lss4-api/v1/application/exit" && request.HttpMethod == "POST")
            {
                if (!ValidateToken(request, out var tokenError))
                {
                    json = SerializeResponse(null, _generation, null, tokenError);
                    statusCode = 401;
                }
                else if (!(GetContext()?.McpAllowApplicationExit ?? false))
                {
                    // Exiting needs both a valid token and the McpAllowApplicationExit setting; a
                    // null context denies it.
                    json = SerializeResponse(null, _generation, null, new ApiError("APPLICATION_EXIT_DENIED", "application.exit not allowed by MCP configuration"));
                    statusCode = 403;
                }
                else
                {
                    json = SerializeResponse(null, _generation, new { accepted = true, generation = _generation }, null);
                    statusCode = 202;

                    // The shutdown is queued on the Avalonia UI thread and not awaited: a classic
                    // desktop lifetime shuts down through the lifetime, and any other case ends
                    // the process with exit code 0.
                    _ = Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        if (ApplicationHost.GetInstance().Context?.Desktop is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                            desktop.Shutdown();
                        else
                            Environment.Exit(0);
                    });
                }
            }
            else
            {
                // Also covers a known path used with the wrong method.
                json = SerializeResponse(null, _generation, null, new ApiError("NOT_FOUND", "Unknown endpoint"));
                statusCode = 404;
            }
        }
        catch (Exception ex)
        {
            // Catches failures from reading the body, JSON parsing and the code above; the
            // exception message goes back to the client.
            json = SerializeResponse(null, _generation, null, new ApiError("INTERNAL_ERROR", ex.Message));
            statusCode = 500;
        }

        // Write response
        if (json != null)
        {
            // The body is always sent as UTF-8, whatever encoding the request used, and
            // Content-Length is set from that byte count.
            var bytes = Encoding.UTF8.GetBytes(json);
            response.ContentType = "application/json";
            response.StatusCode = statusCode;
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            response.Close();
        }
    }

    /// <summary>
    /// Returns true with error null when access is allowed; otherwise returns false and sets error
    /// to an UNAUTHORIZED ApiError, which the callers send as a 401.
    /// </summary>
    private bool ValidateToken(HttpListenerRequest request, out ApiError? error)
    {
        error = null;
        var expected = GetContext()?.McpToken ?? "";
        // An empty or unset configured token turns authentication off, so every request passes.
        if (string.IsNullOrEmpty(expected))
            return true;

        var authHeader = request.Headers["Authorization"];
        // The scheme is matched case-insensitively, so "bearer abc" is accepted as well as "Bearer
        // abc".
        if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            error = new ApiError("UNAUTHORIZED", "Missing Authorization: Bearer <token>");
            return false;
        }

        // Seven is the length of "Bearer "; surrounding whitespace is trimmed, so "Bearer  abc "
        // yields "abc".
        var token = authHeader.Substring(7).Trim();
        // The token itself is compared exactly and case-sensitively.
        if (token != expected)
        {
            error = new ApiError("UNAUTHORIZED", "Invalid token");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Serialize response to JSON
    /// </summary>
    private static string SerializeResponse(string? requestId, long generation, object? data, ApiError? error)
    {
        // When error is set, data is forced to null even if it was supplied; the generation is a
        // string, so generation 3 serializes as "3".
        var response = new
        {
            protocol = "1.0",
            requestId = requestId ?? "",
            generation = generation.ToString(),
            data = error != null ? (object?)null : data,
            error = error != null ? new { code = error.Code(), message = error.Message() } : null
        };

        return JsonSerializer.Serialize(response);
    }

    /// <summary>
    /// Read all bytes from stream
    /// </summary>
    private static async Task<string> ReadBodyAsync(Stream stream, Encoding encoding)
    {
        // Reads in 8 KB chunks into memory before decoding, so the whole body is decoded at once.
        var buffer = new byte[8192];
        using var result = new MemoryStream();
        int read;

        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            result.Write(buffer, 0, read);
            // Checked after each chunk is written, so the exception fires once the total goes past
            // 4,194,304 bytes, which the handler reports as a 500.
            if (result.Length > 4 * 1024 * 1024) // 4MB limit
                throw new Exception("Request body too large");
        }

        // Decoding waits until all bytes have arrived, so a multi-byte character split across two
        // chunks is decoded correctly.
        return encoding.GetString(result.ToArray());
    }

    /// <summary>
    /// Makes a new dictionary with the same keys, each value converted one level deep by
    /// ConvertJsonElement.
    /// </summary>
    private static Dictionary<string, object?> ConvertToDictionary(Dictionary<string, JsonElement> element)
    {
        var dict = new Dictionary<string, object?>();
        foreach (var kvp in element)
        {
            dict[kvp.Key] = ConvertJsonElement(kvp.Value);
        }
        return dict;
    }

    /// <summary>
    /// Maps JSON scalars to CLR values; objects and arrays are not converted and come back as
    /// JsonElement.
    /// </summary>
    private static object? ConvertJsonElement(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                // Uses the narrowest type that fits: 5 becomes int, 3000000000 becomes long, and
                // 1.5 or 1e30 becomes double.
                if (element.TryGetInt32(out int intValue))
                    return intValue;
                if (element.TryGetInt64(out long longValue))
                    return longValue;
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            case JsonValueKind.Null:
                return null;
            default:
                // Objects, arrays and any other kind are returned as the JsonElement itself.
                return element;
        }
    }

    /// <summary>
    /// The JSON body of POST /execute.
    /// </summary>
    public sealed class ActionRequest
    {
        /// <summary>
        /// The MessageBus name to invoke or query; null or empty makes the request a 400.
        /// </summary>
        public string? Action { get; set; }

        /// <summary>
        /// Raw JSON values, which the handler converts before calling MessageBus.
        /// </summary>
        public Dictionary<string, JsonElement>? Params { get; set; }

        /// <summary>
        /// Defaults to false when the property is absent, which selects command execution.
        /// </summary>
        public bool Get { get; set; }
    }

    /// <summary>
    /// Records the outcome of one /execute request; id, generation, action and request id are fixed
    /// at construction, and status, result and error change only through Complete and Fail.
    /// </summary>
    public sealed class JobRecord
    {
        private readonly string _jobId;
        private readonly long _generation;
        private readonly string _action;
        private readonly string _requestId;
        /// <summary>
        /// Null until the first Complete or Fail, then "completed" or "failed".
        /// </summary>
        private string? _status;
        private object? _result;
        private ApiError? _error;

        public JobRecord(string jobId, long generation, string action, string requestId)
        {
            _jobId = jobId;
            _generation = generation;
            _action = action;
            _requestId = requestId;
        }

        public string Id() { return _jobId; }

        public long Generation() { return _generation; }

        public string Action2() { return _action; }

        public string RequestId() { return _requestId; }

        public string? Status() { return _status; }

        private void SetStatus(string? status) { _status = status; }

        public object? Result() { return _result; }

        private void SetResult(object? result) { _result = result; }

        public ApiError? Error() { return _error; }

        private void SetError(ApiError? error) { _error = error; }

        /// <summary>
        /// Leaves any earlier error in place; only status and result change.
        /// </summary>
        public void Complete(object? result)
        {
            SetStatus("completed");
            SetResult(result);
        }

        /// <summary>
        /// Leaves any earlier result in place, and a second Fail replaces the first error.
        /// </summary>
        public void Fail(ApiError error)
        {
            SetStatus("failed");
            SetError(error);
        }
    }

    /// <summary>
    /// An immutable pair of a machine-readable code and a message, placed in the envelope's error
    /// object.
    /// </summary>
    public sealed class ApiError
    {
        private readonly string _code;
        private readonly string _message;

        public ApiError(string code, string message)
        {
            _code = code;
            _message = message;
        }

        public string Code() { return _code; }

        public string Message() { return _message; }
    }
}
