/*
 * Runs a small JSON-over-HTTP endpoint on localhost port 7777 that exposes the command router to
 * outside tools. The shared instance from GetInstance is started with Start, which opens the
 * listener and launches a background accept loop. Each accepted request is handed to
 * HandleRequestAsync on the thread pool, so requests are served concurrently. Stop2 cancels the
 * loop's token and stops the listener. The handler maps three method-and-path pairs to router
 * calls or application state and sends every answer as a UTF-8 body with a status code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FenbeRa.SystemUtils;

public sealed class DiagnosticsHelper
{
	/// <summary>
	/// Request body for POST /execute, deserialized case-insensitively, so "action", "params" and
	/// "get" all bind. Get chooses between a result-returning call and a success-only call.
	/// </summary>
	public sealed class ActionRequest
	{
		private string action;

		private Dictionary<string, object> parameters;

		private bool get;

		public string Action
		{
			get
			{
				return action;
			}
			set
			{
				action = value;
			}
		}

		public Dictionary<string, object> Params
		{
			get
			{
				return parameters;
			}
			set
			{
				parameters = value;
			}
		}

		public bool Get
		{
			get
			{
				return get;
			}
			set
			{
				get = value;
			}
		}
	}

	private const int Port = 7777;

	/// <summary>
	/// Lazy defers construction until the first GetInstance call and makes that first creation
	/// thread-safe.
	/// </summary>
	private static readonly Lazy<DiagnosticsHelper> instance = new Lazy<DiagnosticsHelper>(() => new DiagnosticsHelper());

	private HttpListener listener;

	private CancellationTokenSource cancellationSource;

	public static DiagnosticsHelper GetInstance()
	{
		return instance.Value;
	}

	public void Start()
	{
		// A non-null listener means the server is already started, so a second Start does nothing.
		if (listener != null)
		{
			return;
		}
		cancellationSource = new CancellationTokenSource();
		listener = new HttpListener();
		listener.Prefixes.Add($"http://localhost:{Port}/");
		try
		{
			listener.Start();
			// The loop runs on the thread pool so Start returns at once; it reads the listener
			// field, so that field must be set before this line.
			Task.Run(() => ListenLoopAsync(cancellationSource.Token));
			EZLogger.Info($"MCP Server started on port {Port}");
		}
		catch (Exception ex)
		{
			EZLogger.Error("Failed to start MCP Server: " + ex.Message);
		}
	}

	public void Stop2()
	{
		cancellationSource?.Cancel();
		listener?.Stop();
		// Clearing the field lets a later Start build a fresh listener, since a stopped
		// HttpListener is not restarted here.
		listener = null;
	}

	private async Task ListenLoopAsync(CancellationToken cancellationToken)
	{
		while (!cancellationToken.IsCancellationRequested)
		{
			try
			{
				// When Stop2 stops the listener, this await throws; the catch below then sees the
				// cancelled token and ends the loop. Other failures are ignored and the loop keeps
				// accepting.
				HttpListenerContext context = await listener.GetContextAsync();
				_ = Task.Run(() => HandleRequestAsync(context), cancellationToken);
			}
			catch (Exception)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					break;
				}
			}
		}
	}

	private async Task HandleRequestAsync(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		// Defaults apply to any path or method not matched below, giving a 404 with the plain text
		// "Not Found".
		string body = "Not Found";
		int statusCode = 404;
		try
		{
			if (request.Url.AbsolutePath == "/actions" && request.HttpMethod == "GET")
			{
				IEnumerable<string> names = CommandRouter.GetInstance().GetRegisteredNames();
				body = JsonSerializer.Serialize(new ActionHolder<IEnumerable<string>>(names));
				statusCode = 200;
			}
			else if (request.Url.AbsolutePath == "/execute" && request.HttpMethod == "POST")
			{
				using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
				{
					string json = await reader.ReadToEndAsync();
					JsonSerializerOptions options = new JsonSerializerOptions
					{
						PropertyNameCaseInsensitive = true
					};
					ActionRequest actionRequest = JsonSerializer.Deserialize<ActionRequest>(json, options);
					if (actionRequest != null && !string.IsNullOrEmpty(actionRequest.Action))
					{
						// Empty or missing Params fall through to the parameterless overload, so
						// {"action":"x","params":{}} calls the same overload as omitting params.
						if (actionRequest.Get)
						{
							Dictionary<string, object> result = null;
							if (actionRequest.Params != null && actionRequest.Params.Count > 0)
							{
								result = CommandRouter.GetInstance().InvokeWithResult(actionRequest.Action, actionRequest.Params);
							}
							else
							{
								result = CommandRouter.GetInstance().InvokeWithResult(actionRequest.Action);
							}
							// A null result is the router's signal that the getter is missing or
							// failed, reported as 400.
							if (result != null)
							{
								body = JsonSerializer.Serialize(new ActionResultPair<string, Dictionary<string, object>>(actionRequest.Action, result));
								statusCode = 200;
							}
							else
							{
								body = JsonSerializer.Serialize(new ErrorActionPair<string, string>("Getter not found or failed", actionRequest.Action));
								statusCode = 400;
							}
						}
						else
						{
							bool success = false;
							if (actionRequest.Params != null && actionRequest.Params.Count > 0)
							{
								success = CommandRouter.GetInstance().TryInvoke(actionRequest.Action, actionRequest.Params);
							}
							else
							{
								success = CommandRouter.GetInstance().TryInvoke(actionRequest.Action);
							}
							body = JsonSerializer.Serialize(new ResultPair<bool, string>(success, actionRequest.Action));
							// The body always echoes the success flag and action name; only the
							// status code changes, 200 or 400.
							statusCode = success ? 200 : 400;
						}
					}
					else
					{
						body = JsonSerializer.Serialize(new ErrorBox<string>("Invalid request body"));
						statusCode = 400;
					}
				}
			}
			else if (request.Url.AbsolutePath == "/state" && request.HttpMethod == "GET")
			{
				body = JsonSerializer.Serialize(new StatusTestModePair<string, bool>("running", ApplicationController.IsBusy()));
				statusCode = 200;
			}
		}
		catch (Exception ex)
		{
			// Any exception from parsing, reading or the router becomes a 500 whose body holds
			// only the exception message.
			body = JsonSerializer.Serialize(new ErrorBox<string>(ex.Message));
			statusCode = 500;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(body);
		response.ContentType = "application/json";
		response.StatusCode = statusCode;
		// Content length is set from the encoded byte count, not the string length, because
		// non-ASCII characters take more than one UTF-8 byte.
		response.ContentLength64 = bytes.Length;
		await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
		response.Close();
	}
}
