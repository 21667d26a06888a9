/*
 * Tracks the texture-share servers the provider reports and keeps one receiver per server key for
 * the scenes that show them. A monitor reports server lists from its own thread; changed lists are
 * posted to the UI dispatcher and applied under the global write lock, which disposes the
 * receivers of vanished servers and refreshes scene previews. Callers retain and release keys by
 * count, read or copy frames through the receivers, and receivers signal frames back so the
 * previews of the scenes that use their key are rebuilt. A one-second timer restarts idle
 * receivers of published servers, and Dispose tears it all down.
 */
global using TextureServerManager = TextureServerRegistry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Avalonia.Collections;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.SystemUtils;
using ReactiveUI;
using Spectra.Capture.TextureShare;

public sealed class TextureServerRegistry : ReactiveObject, IDisposable
{
    private readonly Func<IReadOnlyList<AvailableTextureServer>> _serverProvider;
    /// <summary>
    /// Retain count per server key; an entry of 0 comes from OpenServer and does not count as
    /// retained.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _refCounts;
    private Timer? _pollTimer;
    private AvaloniaList<AvailableTextureServer> _servers;
    /// <summary>
    /// Keys of the current _servers, replaced together with it; used for membership checks by key.
    /// </summary>
    private HashSet<string> _serverKeys;
    private string? _errorMessage;
    /// <summary>
    /// At most one receiver per server key, created lazily and removed when its server vanishes or
    /// it goes unused.
    /// </summary>
    private readonly ConcurrentDictionary<string, TextureShareReceiver> _receivers;
    private TextureServerMonitor? _monitor;
    /// <summary>
    /// Checked by the timer callback, which can still fire while Dispose runs.
    /// </summary>
    private bool _disposed;

    public event Action<string>? ServerKeyChanged;

    /// <summary>
    /// The servers come from the provider (Spectra's receiver lists those it finds): a monitor
    /// polls it and hands each changed list on, and a timer restarts the idle receivers of the
    /// servers that scenes use.
    /// </summary>
    public TextureServerRegistry(Func<IReadOnlyList<AvailableTextureServer>> serverProvider)
    {
        // Handlers are attached before Start so the first report is not missed; until a report
        // arrives or Refresh runs, the server list is empty. The timer first fires after 1000 ms,
        // then every 1000 ms, on a thread-pool thread.
        _serverProvider = serverProvider;
        _refCounts = new ConcurrentDictionary<string, int>();
        _servers = new AvaloniaList<AvailableTextureServer>();
        _serverKeys = new HashSet<string>();
        _receivers = new ConcurrentDictionary<string, TextureShareReceiver>();
        _monitor = new TextureServerMonitor(serverProvider);
        _monitor.ServersChanged += OnServersChanged;
        _monitor.ServerDiscovered += LogDiscovery;
        _monitor.PollError += OnMonitorError;
        _monitor.Start();
        _pollTimer = new Timer(OnPollTimer, null, 1000, 1000);
    }

    private void OnPollTimer(object? state)
    {
        // The timer works on a copy of the active keys and the concurrent map without taking the
        // lock; a receiver of a key no longer published is skipped, and one that is neither
        // connected nor waiting for a frame gets its sampler restarted.
        if (_disposed)
            return;

        HashSet<string> activeKeys = SnapshotServerKeys();
        foreach (KeyValuePair<string, TextureShareReceiver> pair in _receivers)
        {
            if (!activeKeys.Contains(pair.Key))
                continue;

            TextureShareReceiver receiver = pair.Value;
            if (!receiver.IsConnected && !receiver.IsFrameRequested())
                StartSamplerIfActive(pair.Key);
        }
    }

    private bool StartSamplerIfActive(string serverKey)
    {
        // Rechecks the key because the server set may have changed since the caller's snapshot.
        if (!IsServerActive(serverKey))
            return false;

        if (!_receivers.TryGetValue(serverKey, out TextureShareReceiver? receiver))
            return false;

        return receiver.TryStartSampler();
    }

    public IAvaloniaReadOnlyList<AvailableTextureServer> Servers => _servers;

    /// <summary>
    /// Builds a fresh list on each read: the keys of the published servers, then any key referenced
    /// by a texture-share element in a video scene that is not already listed. For servers "App -
    /// Main" and a scene using "Cam" that is offline, the list is "App - Main", "Cam".
    /// </summary>
    public IAvaloniaReadOnlyList<string> ServerKeys
    {
        get
        {
            AvaloniaList<string> keys = new AvaloniaList<string>();
            foreach (AvailableTextureServer server in _servers)
                keys.Add(BuildServerKey(server.AppName, server.ServerName));

            BankCollection banks = ApplicationController.GetInstance().Context.WEBanks;
            foreach (SceneBank bank in banks.Banks)
            {
                foreach (SceneItem scene in bank.Scenes)
                {
                    if (scene is VideoScene videoScene)
                    {
                        foreach (SceneElement element in videoScene.Elements)
                        {
                            if (element.IG is IGTextureShare textureShare)
                            {
                                string key = textureShare.ServerKey;
                                if (!keys.Contains(key))
                                    keys.Add(key);
                            }
                        }
                    }
                }
            }
            return keys;
        }
    }

    public int ServerCount => Servers?.Count ?? 0;

    public bool HasServers => ServerCount > 0;

    public string? ErrorMessage
    {
        get => _errorMessage;
        internal set
        {
            // Only a real change raises the notification; UpdateServers clears the message on
            // every call.
            if (_errorMessage == value)
                return;
            _errorMessage = value;
            this.RaisePropertyChanged(nameof(ErrorMessage));
        }
    }

    /// <summary>
    /// Queries the provider synchronously, unlike the monitor path, and applies the result and the
    /// preview requests while holding the write lock.
    /// </summary>
    public void Refresh()
    {
        using (LockManager.Instance.WriteLock())
        {
            // Texture sharing needs Syphon or Spout; on another system there are no servers.
            IReadOnlyList<AvailableTextureServer> servers;
            try { servers = _serverProvider(); }
            catch (PlatformNotSupportedException) { servers = Array.Empty<AvailableTextureServer>(); }
            UpdateServers(servers);
            RefreshScenePreviews();
        }
    }

    // The name the workspace loader refreshes the servers by once a workspace is loaded (its other
    // copy, WorkspaceLoader.2.cs, calls it there to initialise the textures of the scenes).
    public void Restart() => Refresh();

    private bool UpdateServers(IReadOnlyList<AvailableTextureServer>? servers)
    {
        ErrorMessage = null;
        // A null list is treated as no servers, so every receiver is removed.
        List<AvailableTextureServer> newServers = servers == null
            ? new List<AvailableTextureServer>()
            : new List<AvailableTextureServer>(servers);

        // Returning false here skips the notifications and the receiver restarts; the caller uses
        // the result to decide whether to refresh previews.
        if (HasSameServers(_servers, newServers))
            return false;

        HashSet<string> oldKeys = new HashSet<string>();
        foreach (AvailableTextureServer server in _servers)
            oldKeys.Add(BuildServerKey(server.AppName, server.ServerName));

        HashSet<string> newKeys = new HashSet<string>();
        foreach (AvailableTextureServer server in newServers)
            newKeys.Add(BuildServerKey(server.AppName, server.ServerName));

        // For old keys {A, B} and new keys {B, C}: A's receiver is disposed and its retain count
        // dropped, so a later Release of A does nothing; B keeps its receiver.
        foreach (string key in oldKeys)
        {
            if (!newKeys.Contains(key))
            {
                RemoveReceiver(key);
                _refCounts.TryRemove(key, out _);
            }
        }

        // The list and key set are replaced, not mutated, so a copy taken by a reader stays
        // consistent.
        _servers = new AvaloniaList<AvailableTextureServer>(newServers);
        _serverKeys = new HashSet<string>(newKeys);
        // Runs after _serverKeys is updated, so a retained key whose server just reappeared is
        // restarted.
        RestartRetainedReceivers();
        this.RaisePropertyChanged(nameof(Servers));
        this.RaisePropertyChanged(nameof(ServerKeys));
        return true;
    }

    public CaptureSourceBase? GetServerHandle(string appName, string serverName)
    {
        // Joins the names with " - " even when appName is blank, and creates the receiver without
        // taking the lock.
        string serverKey = appName + " - " + serverName;
        return GetOrCreateReceiver(serverKey);
    }

    public IReceiverLifecycle? AcquireHandle(string serverKey)
    {
        if (string.IsNullOrWhiteSpace(serverKey))
            return null;

        // The lookup is lock-free; only on a miss is the write lock taken, and GetOrCreateReceiver
        // checks again, so a receiver created by another thread meanwhile is reused.
        if (!_receivers.TryGetValue(serverKey, out TextureShareReceiver? receiver))
        {
            using (LockManager.Instance.WriteLock())
                receiver = GetOrCreateReceiver(serverKey);
        }
        return receiver;
    }

    // The name the texture-share presenter asks by (its other copy, TextureSharePresenter.Presenter.cs,
    // does the same through AcquireHandle's role), issue 6.
    public IReceiverLifecycle? GetReceiver(string serverKey) => AcquireHandle(serverKey);

    /// <summary>
    /// Ensures the receiver exists and a count entry of 0 so Release finds the key, but does not
    /// retain it; the phase reader is started outside the lock.
    /// </summary>
    public IFrameReceiver? OpenServer(string serverKey)
    {
        TextureShareReceiver receiver;
        using (LockManager.Instance.WriteLock())
        {
            receiver = GetOrCreateReceiver(serverKey);
            _refCounts.TryAdd(serverKey, 0);
        }
        receiver.TryStartPhaseReader();
        return receiver;
    }

    public bool TryReadFrame(string serverKey, out byte[]? pixels, out int width, out int height)
    {
        // Unlike TryWriteFrame, a missing receiver is not created here; the result is false with
        // null pixels and zero size.
        if (string.IsNullOrWhiteSpace(serverKey) || !_receivers.TryGetValue(serverKey, out TextureShareReceiver? receiver))
        {
            pixels = null;
            width = 0;
            height = 0;
            return false;
        }
        return receiver.TryReadFrame(out pixels, out width, out height);
    }

    public bool TryWriteFrame(string serverKey, byte[] buffer, int bufferWidth, int bufferHeight, long frameToken, out int width, out int height)
    {
        if (string.IsNullOrWhiteSpace(serverKey))
        {
            width = 0;
            height = 0;
            return false;
        }

        // Creates the receiver on a miss, as AcquireHandle does, so the first copy for a new key
        // may find no frame yet.
        if (!_receivers.TryGetValue(serverKey, out TextureShareReceiver? receiver))
        {
            using (LockManager.Instance.WriteLock())
                receiver = GetOrCreateReceiver(serverKey);
        }
        // The receiver copies into the caller's buffer of the given size and reports the frame's
        // own size through width and height.
        return receiver.TryCopyFrameToBuffer(buffer, bufferWidth, bufferHeight, frameToken, out width, out height);
    }

    // The names the presenters and image generators call these by (TextureServerManager callers).
    public bool TryCopyPreview(string serverKey, byte[] buffer, int bufferWidth, int bufferHeight, long frameToken, out int width, out int height) => TryWriteFrame(serverKey, buffer, bufferWidth, bufferHeight, frameToken, out width, out height);
    public bool ReadPreview(string serverKey, byte[] buffer, int bufferWidth, int bufferHeight, long frameToken, out int width, out int height) => TryWriteFrame(serverKey, buffer, bufferWidth, bufferHeight, frameToken, out width, out height);
    public void RequestTextureServer(string serverKey) => Retain(serverKey);
    public void ReleaseTextureServer(string serverKey) => Release(serverKey);

    /// <summary>
    /// Two Retains give a count of 2; one Release leaves 1, so the key stays retained. The count is
    /// kept even for a key not currently published, but a receiver is only made for a published
    /// one.
    /// </summary>
    public void Retain(string serverKey)
    {
        if (string.IsNullOrWhiteSpace(serverKey))
            return;

        TextureShareReceiver? receiver = null;
        using (LockManager.Instance.WriteLock())
        {
            if (!_refCounts.ContainsKey(serverKey))
                _refCounts[serverKey] = 0;
            _refCounts[serverKey]++;
            if (IsServerAvailable(serverKey))
                receiver = GetOrCreateReceiver(serverKey);
        }

        // The receiver calls run after the lock is released.
        if (receiver != null)
        {
            receiver.SetPaused(true);
            receiver.TryStartSampler();
        }
    }

    public void Release(string serverKey)
    {
        if (string.IsNullOrWhiteSpace(serverKey))
            return;

        TextureShareReceiver? receiver = null;
        using (LockManager.Instance.WriteLock())
        {
            // A key never retained or opened is ignored, so an extra Release cannot drive the
            // count below its entry.
            if (!_refCounts.ContainsKey(serverKey))
                return;
            _refCounts[serverKey]--;
            // At zero or below the entry is removed; an entry of 0 from OpenServer goes to -1 and
            // is removed too. The receiver is not disposed here; it is only handed
            // SetPaused(false) outside the lock.
            if (_refCounts[serverKey] <= 0)
            {
                _refCounts.TryRemove(serverKey, out _);
                if (_receivers.TryGetValue(serverKey, out TextureShareReceiver? existing))
                    receiver = existing;
            }
        }
        receiver?.SetPaused(false);
    }

    private TextureShareReceiver GetOrCreateReceiver(string serverKey)
    {
        // The check-then-add relies on the caller's write lock to keep two threads from creating
        // two receivers for one key.
        if (_receivers.TryGetValue(serverKey, out TextureShareReceiver? existing))
            return existing;

        TextureShareReceiver receiver = new TextureShareReceiver(serverKey);
        // Both events are subscribed here so that RemoveReceiver and Dispose can detach the same
        // handlers.
        receiver.ConnectionChanged += OnReceiverConnectionChanged;
        receiver.FrameReady += OnReceiverFrameReady;
        _receivers[serverKey] = receiver;
        return receiver;
    }

    /// <summary>
    /// Compares by key only: the lists match when the counts agree and each updated key is among
    /// the current ones. A server whose other fields changed under the same key is seen as
    /// unchanged.
    /// </summary>
    private bool HasSameServers(AvaloniaList<AvailableTextureServer> current, List<AvailableTextureServer> updated)
    {
        if (current == null || current.Count != updated.Count)
            return false;

        Dictionary<string, AvailableTextureServer> byKey = new Dictionary<string, AvailableTextureServer>();
        foreach (AvailableTextureServer server in current)
            byKey[BuildServerKey(server.AppName, server.ServerName)] = server;

        foreach (AvailableTextureServer server in updated)
        {
            if (!byKey.ContainsKey(BuildServerKey(server.AppName, server.ServerName)))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Checks on the monitor thread whether the reported list differs from the applied key set;
    /// null counts as empty. Keys {A, B} against [B, A] give equal counts and full membership, so
    /// no change.
    /// </summary>
    private bool HasServerListChanged(IReadOnlyList<AvailableTextureServer>? servers)
    {
        using (LockManager.Instance.ReadLock())
        {
            if (_serverKeys.Count != (servers != null ? servers.Count : 0))
                return true;
            if (servers == null)
                return false;

            foreach (AvailableTextureServer server in servers)
            {
                if (!_serverKeys.Contains(BuildServerKey(server.AppName, server.ServerName)))
                    return true;
            }
            return false;
        }
    }

    private void OnReceiverConnectionChanged(string serverKey)
    {
        if (!_receivers.TryGetValue(serverKey, out TextureShareReceiver? receiver))
            return;
        // An active receiver keeps its state; any other connection change moves it to pending.
        if (receiver.State == EntryStatus.Active)
            return;
        receiver.ApplyState(EntryStatus.Pending);
    }

    private void OnReceiverFrameReady(string serverKey)
    {
        bool frameReady;
        // The ready flag is consumed under the lock, and the scene work is posted to the UI
        // dispatcher.
        using (LockManager.Instance.WriteLock())
        {
            if (!_receivers.TryGetValue(serverKey, out TextureShareReceiver? receiver))
                return;
            frameReady = receiver.ConsumeFrameReady();
        }
        UiDispatcher.Post2(_ => UpdateScenesForServer(serverKey, frameReady), null);
    }

    private void UpdateScenesForServer(string serverKey, bool frameReady)
    {
        // Looks the receiver up again because it may have been removed between posting and
        // running.
        if (!_receivers.TryGetValue(serverKey, out TextureShareReceiver? receiver))
            return;

        // Called before the test so it runs even when a frame was already consumed.
        bool markedReady = receiver.TryMarkReady();
        if (frameReady || markedReady)
        {
            BankCollection banks = ApplicationController.GetInstance().Context.WEBanks;
            foreach (SceneBank bank in banks.Banks)
            {
                foreach (SceneItem scene in bank.Scenes)
                {
                    bool usesServer = false;
                    if (scene is VideoScene videoScene)
                    {
                        foreach (SceneElement element in videoScene.Elements)
                        {
                            if (element.IG is IGTextureShare textureShare && textureShare.ServerKey == serverKey)
                            {
                                usesServer = true;
                                // One matching element is enough for the scene.
                                break;
                            }
                        }
                    }

                    if (usesServer)
                    {
                        // An existing preview is cleared before the forced rebuild.
                        if (scene.PreviewImage != null)
                            scene.ClearPreviews();
                        scene.UpdateScenePreview(true);
                    }
                }
            }
            // After the previews are rebuilt, the receiver may be disposed if nothing still needs
            // it.
            ReleaseIfUnused(serverKey);
        }
    }

    /// <summary>
    /// Asks for one square frame of the configured preview size per distinct key that a scene uses
    /// and that is currently published. A key used by three elements yields one request because
    /// requested.Add returns false after the first; blank keys are skipped.
    /// </summary>
    public void RefreshScenePreviews()
    {
        using (LockManager.Instance.WriteLock())
        {
            HashSet<string> requested = new HashSet<string>();
            HashSet<string> activeKeys = GetActiveServerKeys();
            BankCollection banks = ApplicationController.GetInstance().Context.WEBanks;
            foreach (SceneBank bank in banks.Banks)
            {
                foreach (SceneItem scene in bank.Scenes)
                {
                    if (scene is VideoScene videoScene)
                    {
                        foreach (SceneElement element in videoScene.Elements)
                        {
                            if (element.IG is IGTextureShare textureShare)
                            {
                                string serverKey = textureShare.ServerKey;
                                if (!string.IsNullOrWhiteSpace(serverKey) && activeKeys.Contains(serverKey) && requested.Add(serverKey))
                                {
                                    TextureShareReceiver receiver = GetOrCreateReceiver(serverKey);
                                    int size = ApplicationController.GetInstance().Context.VideoPreviewSize;
                                    receiver.RequestFrame(size, size);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private HashSet<string> GetActiveServerKeys()
    {
        return SnapshotServerKeys();
    }

    private bool IsServerAvailable(string serverKey)
    {
        return IsServerActive(serverKey);
    }

    internal bool IsServerActive(string serverKey)
    {
        return _serverKeys.Contains(serverKey);
    }

    /// <summary>
    /// Returns a copy so callers can iterate it while the field is replaced by UpdateServers.
    /// </summary>
    private HashSet<string> SnapshotServerKeys()
    {
        return new HashSet<string>(_serverKeys);
    }

    /// <summary>
    /// Mirrors Retain for every key with a positive count whose server is published.
    /// </summary>
    private void RestartRetainedReceivers()
    {
        foreach (KeyValuePair<string, int> pair in _refCounts)
        {
            if (pair.Value <= 0)
                continue;

            if (IsServerAvailable(pair.Key))
            {
                TextureShareReceiver receiver = GetOrCreateReceiver(pair.Key);
                receiver.SetPaused(true);
                receiver.TryStartSampler();
            }
        }
    }

    /// <summary>
    /// A receiver survives if its key is retained, a frame is requested, or its access flag was
    /// set. The flag is consumed, so a receiver touched once survives only until the next check;
    /// when a frame is requested the flag is left unconsumed.
    /// </summary>
    private void ReleaseIfUnused(string serverKey)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (!_receivers.TryGetValue(serverKey, out TextureShareReceiver? receiver))
                return;
            if (IsRetained(serverKey))
                return;
            if (receiver.IsFrameRequested() || receiver.ConsumeAccessFlag())
                return;
            RemoveReceiver(serverKey);
        }
    }

    private bool IsRetained(string serverKey)
    {
        // A missing entry and the 0 entry from OpenServer both mean not retained.
        if (!_refCounts.TryGetValue(serverKey, out int count))
            return false;
        return count > 0;
    }

    /// <summary>
    /// Unlike UpdateScenesForServer, rebuilds the preview of every video scene with any
    /// texture-share element, whatever its key.
    /// </summary>
    private void RefreshTextureSharePreviews()
    {
        BankCollection banks = ApplicationController.GetInstance().Context.WEBanks;
        foreach (SceneBank bank in banks.Banks)
        {
            foreach (SceneItem scene in bank.Scenes)
            {
                bool usesTextureShare = false;
                if (scene is VideoScene videoScene)
                {
                    foreach (SceneElement element in videoScene.Elements)
                    {
                        if (element.IG is IGTextureShare)
                            usesTextureShare = true;
                    }
                }

                if (usesTextureShare)
                {
                    if (scene.PreviewImage != null)
                        scene.ClearPreviews();
                    scene.UpdateScenePreview(true);
                }
            }
        }
    }

    public void Dispose()
    {
        // Set first so a timer callback already in flight returns early.
        _disposed = true;
        _pollTimer?.Dispose();
        _pollTimer = null;
        // The timer and monitor are stopped before the receivers go, so no new list or restart
        // arrives while they are disposed; a second call finds both null and the maps empty.
        _monitor?.Dispose();
        _monitor = null;
        using (LockManager.Instance.WriteLock())
        {
            foreach (KeyValuePair<string, TextureShareReceiver> pair in _receivers)
            {
                // Handlers are detached before disposal so a late event from a disposing receiver
                // does not reach the registry.
                pair.Value.ConnectionChanged -= OnReceiverConnectionChanged;
                pair.Value.FrameReady -= OnReceiverFrameReady;
                pair.Value?.Dispose();
            }
            _receivers.Clear();
            _refCounts.Clear();
        }
    }

    private void RemoveReceiver(string serverKey)
    {
        // TryRemove makes the removal atomic, so only one caller disposes a given receiver.
        if (!_receivers.TryRemove(serverKey, out TextureShareReceiver? receiver))
            return;

        receiver.ConnectionChanged -= OnReceiverConnectionChanged;
        receiver.FrameReady -= OnReceiverFrameReady;
        receiver.Dispose();
    }

    internal static string BuildServerKey(string appName, string serverName)
    {
        // A blank app name leaves just the server name: "" and "Main" give "Main", "App" and
        // "Main" give "App - Main".
        if (string.IsNullOrWhiteSpace(appName))
            return serverName;
        return appName + " - " + serverName;
    }

    internal static void SplitServerKey(string serverKey, out string appName, out string serverName)
    {
        // Splits at the first separator only: "App - Out - 2" gives app "App" and server "Out -
        // 2". A key without the separator yields an empty app name, matching BuildServerKey's
        // blank-app form.
        int separatorIndex = serverKey.IndexOf(" - ", StringComparison.Ordinal);
        if (separatorIndex >= 0)
        {
            appName = serverKey.Substring(0, separatorIndex);
            int start = separatorIndex + 3;
            serverName = serverKey.Substring(start, serverKey.Length - start);
            return;
        }
        appName = string.Empty;
        serverName = serverKey;
    }

    private void OnServersChanged(IReadOnlyList<AvailableTextureServer>? servers)
    {
        // A copy is taken so the posted work applies the list as reported at this moment.
        IReadOnlyList<AvailableTextureServer> snapshot = servers != null
            ? new List<AvailableTextureServer>(servers)
            : Array.Empty<AvailableTextureServer>();

        // The cheap check runs on the monitor thread under the read lock; the change is applied
        // later on the UI thread.
        if (!HasServerListChanged(snapshot))
            return;

        UiDispatcher.Post2(_ =>
        {
            bool changed;
            using (LockManager.Instance.WriteLock())
                changed = UpdateServers(snapshot);
            // UpdateServers may find nothing to do if Refresh already applied the same set before
            // this ran.
            if (changed)
                RefreshScenePreviews();
        }, null);
    }

    private void OnMonitorError(Exception error)
    {
        // Posted because setting ErrorMessage raises a property change; the next UpdateServers
        // clears it.
        UiDispatcher.Post2(_ => ErrorMessage = "Texture server monitor error: " + error.Message, null);
    }

    private static void LogDiscovery(AvailableTextureServer server)
    {
        EZLogger.Info($"Texture server discovered: {server.AppName} / {server.ServerName} (UUID: {server.Uuid})");
    }
}
