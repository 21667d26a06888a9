using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Trigger Sync per HTTP vom Gerät.
/// </summary>
public sealed class RemoteTriggerClient : ReactivoTriggerTracker
{

    #region Felder
    /// <summary>
    /// Worker Thread.
    /// </summary>
    private volatile Thread? _worker;

    /// <summary>
    /// Hardware Trigger vom letzten Abruf.
    /// </summary>
    private volatile int[]? _result;

    /// <summary>
    /// Neuer Sync Request steht an.
    /// </summary>
    private volatile bool _requestPending;

    /// <summary>
    /// Das Ergebnis des letzten Abrufs liegt vor.
    /// </summary>
    private volatile bool _resultReady;

    /// <summary>
    /// Geräte-IP-Adresse.
    /// </summary>
    private volatile IPAddress? _targetAddress;

    /// <summary>
    /// Tick of the last accepted request. RequestSync ignores calls that come fewer than 100 ticks
    /// after it. Initialize resets it to 0.
    /// </summary>
    private long _lastRequestTick;
    /// <summary>
    /// Counts completed fetches in a row that gave no trigger array. IsActive turns false at three,
    /// and a successful fetch resets it to 0.
    /// </summary>
    private int _failureCount;
    /// <summary>
    /// Trigger array from the last successful fetch. Failed fetches leave it as it is, so commands
    /// keep using it until Initialize clears it.
    /// </summary>
    private int[]? _lastTriggers;
    private readonly object _sync = new();

    #endregion

    public RemoteTriggerClient()
    {
    }

    /// <summary>
    /// Startet den Trigger-Sync und initialisiert den Sync-Thread.
    /// </summary>
    public override void Start()
    {
        lock (_sync)
        {
            // Only one worker runs at a time, so Start does nothing while _worker is set.
            if (_worker == null)
            {
                var thread = new Thread(WorkerLoop);
                thread.IsBackground = true;
                _worker = thread;
                thread.Start();
            }
        }
    }

    /// <summary>
    /// Beendet den Trigger-Sync und stoppt den Sync-Thread.
    /// </summary>
    public override void Shutdown()
    {
        lock (_sync)
        {
            // Clearing _worker is the stop signal. WorkerLoop compares _worker with its own thread
            // before and after waiting for a request.
            _worker = null;
            Monitor.PulseAll(_sync);
        }
    }

    /// <summary>
    /// Setzt den internen Trigger-Sync-Zustand zurück.
    /// </summary>
    public override void Initialize()
    {
        lock (_sync)
        {
            _result = null;
            _requestPending = false;
            _targetAddress = null;
            _failureCount = 0;
            _lastTriggers = null;
            _lastRequestTick = 0;
        }
    }

    /// <summary>
    /// Fordert den Trigger-Zustand vom Gerät an und hängt die Commands der aktiven Trigger an.
    /// </summary>
    /// <param name="commands">Liste der Commands, an die angehängt wird.</param>
    /// <param name="tick">Aktueller Tick-Count für Rate-Limiting.</param>
    /// <param name="address">IP-Adresse des Geräts.</param>
    /// <param name="sourceId">Quellen-ID.</param>
    /// <param name="device">Gerät mit den Trigger-Commands.</param>
    public override void CollectCommands(ref List<CommandBase2> commands, long tick, IPAddress address, uint sourceId, ReactivoDevice device)
    {
        // RequestSync clears any result not yet taken when it issues a new request. So a result is
        // only taken on a call where the rate limit or a pending request kept RequestSync from
        // issuing one.
        RequestSync(address, tick);

        if (TryTakeResult())
        {
            // Commands are appended only on the call that takes a fresh non-null result. Other
            // calls leave the list unchanged.
            AppendTriggerCommands(ref commands, device);
        }
    }

    /// <summary>
    /// Öffentlicher Entry-Point für den Trigger-Sync.
    /// </summary>
    /// <param name="address">IP-Adresse des Geräts.</param>
    /// <param name="tick">Aktueller Tick-Count für Rate-Limiting.</param>
    public void Refresh(IPAddress address, long tick)
    {
        RequestSync(address, tick);
        // The result is taken only to update _lastTriggers and _failureCount. No commands are
        // produced here.
        TryTakeResult();
    }

    /// <summary>
    /// Signalisiert dem Worker-Thread eine neue Sync-Anfrage.
    /// </summary>
    /// <param name="address">IP-Adresse des Geräts.</param>
    /// <param name="tick">Aktueller Tick-Count für Rate-Limiting.</param>
    private void RequestSync(IPAddress address, long tick)
    {
        // Quick check without the lock. The flag is checked again under the lock below.
        if (_requestPending)
        {
            return;
        }

        // Example: with _lastRequestTick at 1000, ticks up to 1099 are ignored and tick 1100
        // issues a request.
        if (tick - _lastRequestTick < 100)
        {
            return;
        }

        _lastRequestTick = tick;

        lock (_sync)
        {
            if (_requestPending)
            {
                return;
            }

            _targetAddress = address;
            // Clearing the previous result means TryTakeResult can only see the answer to this
            // request.
            _result = null;
            _resultReady = false;
            _requestPending = true;
            // Wakes the worker waiting on _sync.
            Monitor.Pulse(_sync);
        }
    }

    /// <summary>
    /// Prüft ob der Worker-Thread ein Ergebnis geliefert hat und übernimmt es.
    /// </summary>
    /// <returns>True wenn gültige Trigger-Daten vorhanden sind.</returns>
    private bool TryTakeResult()
    {
        int[]? result;
        bool ready;

        lock (_sync)
        {
            // While a fetch is running, nothing is taken.
            if (_requestPending)
            {
                return false;
            }

            ready = _resultReady;
            result = _result;

            if (ready)
            {
                // The result is cleared once taken, so the same array is never reported twice.
                _result = null;
                _resultReady = false;
            }
        }

        if (!ready)
        {
            return false;
        }

        // A finished fetch with a null result counts as a failure, and _lastTriggers keeps its
        // previous array.
        if (result == null)
        {
            _failureCount++;
            return false;
        }

        _failureCount = 0;
        _lastTriggers = result;
        return true;
    }

    /// <summary>
    /// Der Haupt-Worker-Thread, der Sync-Anfragen verarbeitet.
    /// </summary>
    private void WorkerLoop()
    {
        while (true)
        {
            IPAddress? address = null;

            lock (_sync)
            {
                // Stop, or a later Start after Stop, has replaced this thread, so it exits.
                if (_worker != Thread.CurrentThread)
                {
                    break;
                }

                // Wait releases the lock while waiting. The loop guards against wakeups that come
                // with no request pending.
                while (!_requestPending)
                {
                    Monitor.Wait(_sync);
                }

                // Checked again because Stop may have run while this thread was waiting.
                if (_worker != Thread.CurrentThread)
                {
                    break;
                }

                address = _targetAddress;
            }

            if (address != null)
            {
                // The fetch runs outside the lock so callers are not blocked while it runs.
                var triggers = FetchTriggers(address);

                lock (_sync)
                {
                    _result = triggers;
                    _resultReady = true;
                    // The pending flag is cleared under the lock together with the result. This
                    // lets TryTakeResult and RequestSync continue.
                    _requestPending = false;
                    Monitor.PulseAll(_sync);
                }
            }
        }
    }

    /// <summary>
    /// Ruft den Trigger-Zustand per HTTP GET /Trigger.json von der angegebenen IP-Adresse ab.
    /// </summary>
    /// <param name="address">Ziel-IP-Adresse.</param>
    /// <returns>Trigger-Array falls erfolgreich, null bei Fehlern.</returns>
    private int[]? FetchTriggers(IPAddress address)
    {
        try
        {
            var host = address.ToString();

            using var client = new TcpClient();

            // The 500 ms timeouts are set after Connect, so they do not limit the connect itself.
            client.Connect(address, 80);
            client.SendTimeout = 500;
            client.ReceiveTimeout = 500;

            var encoding = System.Text.Encoding.ASCII;
            // Connection: close asks the server not to keep the connection open after this
            // response.
            var request = $"GET /Trigger.json HTTP/1.1\r\nHost: {host}\r\nConnection: close\r\n\r\n";
            var requestBytes = encoding.GetBytes(request);

            var stream = client.GetStream();
            stream.Write(requestBytes, 0, requestBytes.Length);
            stream.Flush();

            var received = new List<byte>();
            var buffer = new byte[4096];
            var finished = false;
            // The read phase is capped at about 500 ms. Whatever has arrived by then is parsed.
            var deadline = Environment.TickCount64 + 500;

            while (!finished)
            {
                // Reads only bytes already buffered, so the loop never blocks between its
                // terminator and deadline checks.
                while (client.Available > 0)
                {
                    var read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        finished = true;

                        break;
                    }

                    received.AddRange(buffer.Take(read));
                }

                if (finished)
                {
                    break;
                }

                var text = System.Text.Encoding.ASCII.GetString(received.ToArray());

                // This is the zero-size last chunk of a chunked body with no trailers. A response
                // without it is read until the deadline.
                if (text.EndsWith("\r\n0\r\n\r\n", StringComparison.Ordinal))
                {
                    finished = true;

                    break;
                }

                if (Environment.TickCount64 > deadline)
                {
                    break;
                }

                Thread.Sleep(2);
            }

            var response = System.Text.Encoding.ASCII.GetString(received.ToArray());

            var headerEnd = response.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (headerEnd < 0)
            {
                return null;
            }

            var headers = response.Substring(0, headerEnd);
            // Any header text containing "chunked", in any case, selects chunk decoding.
            var isChunked = headers.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;

            // The + 4 skips the blank line that ends the headers.
            var body = isChunked ? DecodeChunked(response, headerEnd + 4) : response.Substring(headerEnd + 4);

            return ParseHardwareTriggers(body);
        }
        catch
        {
            // Any network or parse exception becomes a null result, which TryTakeResult counts as
            // a failure.
            return null;
        }
    }

    /// <summary>
    /// Dekodiert chunked Transfer-Encoding.
    /// </summary>
    /// <param name="response">Vollständiger HTTP-Response-String.</param>
    /// <param name="bodyStart">Startindex des Body.</param>
    /// <returns>Dekodierter Body-String.</returns>
    private string DecodeChunked(string response, int bodyStart)
    {
        // Each chunk is a hex size with optional ";extensions", then CRLF, the data and CRLF. For
        // example, "1A\r\n" is followed by 26 characters. ASCII decoding gives one character per
        // byte, so sizes match string lengths.
        var builder = new System.Text.StringBuilder();
        var position = bodyStart;

        while (position < response.Length)
        {
            var lineEnd = response.IndexOf("\r\n", position, StringComparison.Ordinal);
            if (lineEnd < 0)
            {
                break;
            }

            var sizeText = response.Substring(position, lineEnd - position).Trim();
            var extensionStart = sizeText.IndexOf(';');
            if (extensionStart >= 0)
            {
                sizeText = sizeText.Substring(0, extensionStart).Trim();
            }

            // Decoding stops at an empty size line, a zero or unreadable size, or a truncated
            // chunk. The text decoded so far is returned.
            if (sizeText.Length == 0)
            {
                break;
            }

            var chunkSize = 0;
            if (!int.TryParse(sizeText, System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out chunkSize)
                || chunkSize == 0)
            {
                break;
            }

            var dataStart = lineEnd + 2;
            if (dataStart + chunkSize > response.Length)
            {
                break;
            }

            builder.Append(response, dataStart, chunkSize);
            // The + 2 skips the CRLF after the chunk data.
            position = dataStart + chunkSize + 2;
        }

        return builder.ToString();
    }

    /// <summary>
    /// Extrahiert das hw-Feld als int-Array aus dem JSON-Body.
    /// </summary>
    /// <param name="json">JSON-String.</param>
    /// <returns>Trigger-Array falls erfolgreich, null bei Fehlern.</returns>
    private int[]? ParseHardwareTriggers(string json)
    {
        try
        {
            var root = Newtonsoft.Json.Linq.JObject.Parse(json);
            var token = root["hw"];

            // A missing, non-array or empty "hw" field counts as a failed fetch.
            if (token == null || token.Type != Newtonsoft.Json.Linq.JTokenType.Array)
            {
                return null;
            }

            var array = (Newtonsoft.Json.Linq.JArray)token;
            if (array.Count == 0)
            {
                return null;
            }

            var values = new int[array.Count];
            for (var i = 0; i < array.Count; i++)
            {
                // An element that cannot convert to int throws, and the catch below then rejects
                // the whole array.
                values[i] = (int)array[i];
            }

            return values;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Fügt die Commands der aktiven Trigger an die Command-Liste an.
    /// </summary>
    /// <param name="commands">Command-Liste.</param>
    /// <param name="device">Gerät mit den Trigger-Commands.</param>
    private void AppendTriggerCommands(ref List<CommandBase2> commands, ReactivoDevice device)
    {
        if (device == null || _lastTriggers == null)
        {
            return;
        }

        foreach (var trigger in device.ReactivoCommands)
        {
            if (!trigger.IsEnabled)
            {
                continue;
            }

            // Triggers whose index lies outside the last array are skipped rather than throwing.
            if (trigger.TriggerIndex >= 0 && trigger.TriggerIndex < _lastTriggers.Length)
            {
                ProcessTrigger(ref commands, trigger, _lastTriggers[trigger.TriggerIndex]);
            }
        }
    }

    /// <summary>
    /// Gibt an, ob weniger als drei Abrufe in Folge fehlgeschlagen sind.
    /// </summary>
    public override bool IsActive()
    {
        // Also true before any fetch, since the count starts at 0.
        return _failureCount < 3;
    }
}
