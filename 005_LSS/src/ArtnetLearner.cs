/*
 * Listens for UDP packets on port 0x1936 and, on each ApplyDelta tick, turns them either into
 * control commands or, while learning, into commands that bind a pending control change or special
 * command to the first changed channel. StartReachOutListener and StopReachOutListener open and
 * close the socket, and ApplyDelta drains whatever is queued on it. The learning state is two
 * lists of indices into the workspace Artnet controller's ControlChanges and SpecialCommands.
 * These lists are guarded by lock(this) and changed by StartLearning, StopLearning and
 * ClearLearning, which then post property-change notifications to the UI. ApplyDelta parses on a
 * clone of the controller and copies the clone's state back at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Avalonia.Collections;
using LSS.Commands;
using LSS.Commands.Controls.Artnets;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Collections;
using FenbeRa.SystemUtils;
using ReactiveUI;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ArtnetLearner : ActionListBase
{
    /// <summary>
    /// Null when not listening or when binding failed; ApplyDelta treats a null socket as having no
    /// packets.
    /// </summary>
    private UdpClient _udpClient;
    /// <summary>
    /// Holds the curTimeMS value of the most recent packet read in ApplyDelta and is compared
    /// against later ticks to detect silence.
    /// </summary>
    private long _lastReadingTimeS;

    /// <summary>
    /// Positions in the workspace Artnet ControlChanges list that are waiting to be learned; only
    /// the first one is bound by incoming packets.
    /// </summary>
    private AvaloniaList<int> _controlChangeLearning = new();
    /// <summary>
    /// Positions in the SpecialCommands list waiting to be learned; ApplyDelta consults these only
    /// when no control change is pending.
    /// </summary>
    private AvaloniaList<int> _specialCmdLearning = new();

    /// <summary>
    /// Builds a new list on every read by looking up each pending index in the current
    /// ControlChanges, so editing the returned list does not change the learning state.
    /// </summary>
    public AvaloniaList<CopyableItem> LearningControlChanges
    {
        get
        {
            lock (this)
            {
                var list = new AvaloniaList<CopyableItem>();

                var ws = ApplicationHost.GetInstance().Context.Workspace;
                var artnetManager = ws.WEControls.Artnet;
                foreach (var index in _controlChangeLearning)
                {
                    var controlChange = artnetManager.ControlChanges[index];
                    list.Add(controlChange);
                }

                return list;
            }
        }
    }

    /// <summary>
    /// Same as LearningControlChanges, but resolves the pending special-command indices against
    /// SpecialCommands.
    /// </summary>
    public AvaloniaList<ControlConditionAction> LearningSpecialCommands
    {
        get
        {
            lock (this)
            {
                var list = new AvaloniaList<ControlConditionAction>();

                var ws = ApplicationHost.GetInstance().Context.Workspace;
                var artnetManager = ws.WEControls.Artnet;
                foreach (var index in _specialCmdLearning)
                {
                    var controlChange = artnetManager.SpecialCommands[index];
                    list.Add(controlChange);
                }

                return list;
            }
        }
    }

    /// <summary>
    /// True when either pending list holds at least one index.
    /// </summary>
    public bool IsLearning
    {
        get
        {
            lock (this)
            {
                if (_controlChangeLearning.Count > 0)
                    return true;
                if (_specialCmdLearning.Count > 0)
                    return true;
                return false;
            }
        }
    }

    /// <summary>
    /// Creates a socket and binds it to port 0x1936 on all local addresses; if binding throws, the
    /// field is set back to null so ApplyDelta reads nothing.
    /// </summary>
    public override void StartReachOutListener()
    {
        lock (this)
        {
            _udpClient = new UdpClient();
            try
            {
                _udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 0x1936));
            }
            catch (Exception)
            {
                _udpClient = null;
                return;
            }
        }
    }

    /// <summary>
    /// Closes and forgets the socket; calling it when no socket is open does nothing.
    /// </summary>
    public override void StopReachOutListener()
    {
        lock (this)
        {
            if (_udpClient == null)
                return;

            _udpClient.Close();
            _udpClient = null;
        }
    }

    /// <summary>
    /// Reads every queued packet, translates the packets into command entries and appends the
    /// entries' parameters to changes.
    /// </summary>
    public override void ApplyDelta(ref List<CommandBase2> changes, long curTimeMS)
    {
        ArtNetController2 artnetManager;
        ArtNetController2 artnetManagerClone;

        // The controller is cloned under the read lock, so the packet parsing below runs without
        // the workspace lock and holds only the learner's own lock.
        using (LockManager.Instance.ReadLock())
        {
            var ws = ApplicationHost.GetInstance().Context.Workspace;
            var controls = ws.WEControls;
            artnetManager = controls.Artnet;
            artnetManagerClone = (ArtNetController2) artnetManager.Clone();
            artnetManagerClone.CopyStateFrom(controls.Artnet);
        }

        // Collects the entries from all packets read in this tick before any of them reach
        // changes.
        var controlChanges = new List<CommandEntry2>();

        lock (this)
        {
            bool receivedPackage = false;

            // Drains every datagram queued on the socket in this call, not just one.
            while (_udpClient != null && _udpClient.Available > 0)
            {
                receivedPackage = true;

                IPEndPoint remoteEP = null;
                var bytes = _udpClient.Receive(ref remoteEP);

                _lastReadingTimeS = curTimeMS;

                // IsLearning takes lock(this) again; the lock is re-entrant for the same thread,
                // so this does not block.
                if (IsLearning)
                {
                    // While learning, packets are not applied as DMX input; only the changed
                    // channels are parsed, and the first of them, nums[0], is bound.
                    var nums = artnetManagerClone.ParseChangedChannels(bytes);

                    // We need at least 1 value
                    if (nums.Count > 0)
                    {
                        // A pending control change takes precedence over a pending special
                        // command; with indices [3, 5] pending, every packet binds index 3 until
                        // the list changes.
                        if (_controlChangeLearning.Count > 0)
                        {
                            var controlChangeIndex = _controlChangeLearning[0];

                            controlChanges.Add(new CommandEntry2(null, new LearnArtnetControlChange(controlChangeIndex, nums[0])));
                        }
                        else if (_specialCmdLearning.Count > 0)
                        {
                            var specialCmdIndex = _specialCmdLearning[0];

                            controlChanges.Add(new CommandEntry2(null, new LearnArtnetSpecialCommand(specialCmdIndex, nums[0])));
                        }
                    }
                }
                else
                {
                    // Outside learning, the packet is parsed into command entries that are added
                    // to controlChanges.
                    artnetManagerClone.ParseDmxPacket(ref controlChanges, bytes);
                }
            }

            // The silence check runs only on ticks that received nothing. For example, a last
            // packet at 5000 and curTimeMS at 6200 give 1200 > 1000, so the clone is reset and
            // that reset is copied back below.
            if (!receivedPackage)
            {
                // Without reception for 1 second, reset the connection state
                if (curTimeMS - _lastReadingTimeS > 1000)
                {
                    // Reset artnet:
                    artnetManagerClone.ResetInitialized();
                }
            }
        }

        // This read lock stays held until the method returns, covering the copy-back and the
        // HasValue checks.
        using var l = LockManager.Instance.ReadLock();

        // Writes the state parsed on the clone back into the shared controller.
        artnetManager.CopyStateFrom(artnetManagerClone);

        RemoveDuplicates(controlChanges);

        var context = ApplicationHost.GetInstance().Context;
        foreach (var c in controlChanges)
        {
            // Entries whose command is a ControlConditionAction are forwarded only when their
            // parameter has a value in the current context; every other entry is forwarded
            // unconditionally.
            if (c.ArtnetCommand is ControlConditionAction)
            {
                if (c.Parameter.HasValue(context))
                    changes.Add(c.Parameter);
            }
            else
            {
                changes.Add(c.Parameter);
            }
        }
    }

    /// <summary>
    /// Replaces any learning in progress with the single control change cc, stored by its position
    /// in ControlChanges.
    /// </summary>
    public void StartLearning(CopyableItem cc)
    {
        lock (this)
        {
            _controlChangeLearning.Clear();
            _specialCmdLearning.Clear();
            
            var ws = ApplicationHost.GetInstance().Context.Workspace;
            var artnetManager = ws.WEControls.Artnet;
            var index = artnetManager.ControlChanges.IndexOf(cc);
            
            _controlChangeLearning.Add(index);
        }
        // The notification is posted after the lock is released; its handler raises change events
        // for all three learning properties.
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    /// <summary>
    /// Replaces learning with positions 0 through cc.Count - 1 of ControlChanges; only the count of
    /// cc is used, not its items.
    /// </summary>
    public void StartLearning(IList<CopyableItem> cc)
    {
        lock (this)
        {
            _controlChangeLearning.Clear();
            _specialCmdLearning.Clear();
            
            for (int i = 0; i < cc.Count; i++)
            {
                _controlChangeLearning.Add(i);
            }
        }
        // ControlChangesLearningStarted raises the same three notifications as LearningChanged.
        UiDispatcher.PostWithWriteLock(ControlChangesLearningStarted, null);
    }

    /// <summary>
    /// Replaces any learning in progress with the single special command cmd, stored by its
    /// position in SpecialCommands.
    /// </summary>
    public void StartLearning(ControlConditionAction cmd)
    {
        lock (this)
        {
            _controlChangeLearning.Clear();
            _specialCmdLearning.Clear();
            
            var ws = ApplicationHost.GetInstance().Context.Workspace;
            var artnetManager = ws.WEControls.Artnet;
                        
            var index = artnetManager.SpecialCommands.IndexOf(cmd);
            
            _specialCmdLearning.Add(index);
        }
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    /// <summary>
    /// Replaces learning with positions 0 through cmds.Count - 1 of SpecialCommands; as in the
    /// control-change overload, only the count is used.
    /// </summary>
    public void StartLearning(IList<ControlConditionAction> cmds)
    {
        lock (this)
        {
            _controlChangeLearning.Clear();
            _specialCmdLearning.Clear();
            
            for (int i = 0; i < cmds.Count; i++)
            {
                _specialCmdLearning.Add(i);
            }
        }
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    /// <summary>
    /// Removes cc's position from the pending control changes and drops every pending special
    /// command.
    /// </summary>
    public void StopLearning(CopyableItem cc)
    {
        lock (this)
        {
            var ws = ApplicationHost.GetInstance().Context.Workspace;
            var artnetManager = ws.WEControls.Artnet;
            var index = artnetManager.ControlChanges.IndexOf(cc);

            _controlChangeLearning.Remove(index);
            _specialCmdLearning.Clear();
        }
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    /// <summary>
    /// Drops every pending control change and removes cmd's position from the pending special
    /// commands.
    /// </summary>
    public void StopLearning(ControlConditionAction cmd)
    {
        lock (this)
        {
            var ws = ApplicationHost.GetInstance().Context.Workspace;
            var artnetManager = ws.WEControls.Artnet;
            var index = artnetManager.SpecialCommands.IndexOf(cmd);

            _controlChangeLearning.Clear();
            _specialCmdLearning.Remove(index);
        }
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    /// <summary>
    /// Ends all learning, so IsLearning becomes false.
    /// </summary>
    public void ClearLearning()
    {
        lock (this)
        {
            _controlChangeLearning.Clear();
            _specialCmdLearning.Clear();
        }
        UiDispatcher.PostWithWriteLock(LearningChanged, null);
    }

    /// <summary>
    /// Runs on the UI dispatcher and raises change notifications so bound views re-read the rebuilt
    /// lists and IsLearning.
    /// </summary>
    void LearningChanged(object value)
    {
        this.RaisePropertyChanged(nameof(LearningControlChanges));
        this.RaisePropertyChanged(nameof(LearningSpecialCommands));
        this.RaisePropertyChanged(nameof(IsLearning));
    }

    void ControlChangesLearningStarted(object value)
    {
        this.RaisePropertyChanged(nameof(LearningControlChanges));
        this.RaisePropertyChanged(nameof(LearningSpecialCommands));
        this.RaisePropertyChanged(nameof(IsLearning));
    }
}
