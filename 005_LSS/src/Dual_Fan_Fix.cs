global using LdmFileWriter2 = FrameTransport;
global using MoveLineAction = MoveTimelineLineAction;
global using MtcShowCollection = MtcShowGroup;
global using FadeCommand = FadeDurationAction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// A class that encapsulates the Ethernet network service
/// </summary>
public sealed class EthernetDevice : Spectra.TCPOutputDevice
{
    /// <summary>
    /// Handlers called when the Ethernet connection is closed
    /// </summary>
    EventHandler dOnClosed = null;

    /// <summary>
    /// Backing variable for Ethernet object for network comm
    /// </summary>
    private INetworkConnection? mEtherDevice;

    private long mLastSendTime = 0;

    /// <summary>
    /// IP of connected etherDevice
    /// </summary>
    private IPAddress mIPAddress = IPAddress.Parse("192.168.1.15");

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="ipAddress"></param>
    public EthernetDevice(IPAddress ipAddress)
    {
        mIPAddress = ipAddress;
    }

    /// <summary>
    /// Number of connections opened per IP address
    /// </summary>
    public static Dictionary<string, int> ConnectionCounts = new Dictionary<string, int>();

    /// <summary>
    /// Adds given handler to the event chain so that it is called when the device is closed
    /// </summary>
    /// <param name="handler"></param>
    public void AddClosedHandler(EventHandler handler)
    {
        // Lock-free add: Delegate.Combine builds a new delegate, and CompareExchange stores it
        // only if dOnClosed is still the value read; if another thread changed it meanwhile, the
        // loop retries with the newer value.
        EventHandler eventHandlerCurrent = dOnClosed;
        while (true)
        {
            EventHandler eventHandlerPrev = eventHandlerCurrent;
            EventHandler eventHandlerNew = (EventHandler)Delegate.Combine(eventHandlerPrev, handler);
            eventHandlerCurrent = System.Threading.Interlocked.CompareExchange(ref dOnClosed, eventHandlerNew, eventHandlerPrev);
            if (eventHandlerCurrent == eventHandlerPrev)
                break;
        }
    }

    /// <summary>
    /// Removes given event handler from the event chain
    /// </summary>
    /// <param name="handler"></param>
    public void RemoveClosedHandler(EventHandler handler)
    {
        // Same retry loop as AddClosedHandler. If the handler is not in the chain, Delegate.Remove
        // returns the chain unchanged and the loop ends after one pass.
        EventHandler eventHandlerCurrent = dOnClosed;
        while (true)
        {
            EventHandler eventHandlerPrev = eventHandlerCurrent;
            EventHandler eventHandlerNew = (EventHandler)Delegate.Remove(eventHandlerPrev, handler);
            eventHandlerCurrent = System.Threading.Interlocked.CompareExchange(ref dOnClosed, eventHandlerNew, eventHandlerPrev);
            if (eventHandlerCurrent == eventHandlerPrev)
                break;
        }
    }

    /// <summary>
    /// Gets the connection object of the Ethernet device
    /// Null if Ethernet device is not connected
    /// </summary>
    /// <returns></returns>
    public INetworkConnection? GetLink()
    {
        return mEtherDevice;
    }

    /// <summary>
    /// Gets the buffer size of the connection, 4 if not connected
    /// </summary>
    /// <returns></returns>
    public int GetStatusCode()
    {
        // Without a link this returns the fixed value 4 and does not query the connection.
        if (mEtherDevice == null)
            return 4;
        return mEtherDevice.GetBufferSize();
    }

    /// <summary>
    /// Gets IP address of the ethernet device
    /// </summary>
    /// <returns></returns>
    public System.Net.IPAddress? GetAddress()
    {
        return mIPAddress;
    }

    /// <summary>
    /// Gets sockets local port
    /// </summary>
    /// <returns></returns>
    public int GetChannelCount()
    {
        // Returns the connection's local port, or 0 without a link.
        if (mEtherDevice == null)
            return 0;
        return mEtherDevice.GetLocalPort();
    }

    /// <summary>
    /// Gets host name of the connection
    /// </summary>
    /// <returns></returns>
    public string GetLinkName()
    {
        if (mEtherDevice == null)
            return "";
        return mEtherDevice.GetHostName();
    }

    /// <summary>
    /// Gets timeout of the connection
    /// </summary>
    /// <returns></returns>
    public uint GetFirmwareVersion()
    {
        // Returns the connection timeout, or 0 without a link.
        if (mEtherDevice == null)
            return 0;
        return mEtherDevice.GetTimeout();
    }

    /// <summary>
    /// Gets Device Port
    /// </summary>
    /// <returns></returns>
    public UInt16 GetPortNumber()
    {
        if (mEtherDevice == null)
            return 0;
        return mEtherDevice.GetRemotePort();
    }

    /// <summary>The controller's TCP port (GetChannelCount: the connection's device port; GetPortNumber is its firmware version).</summary>
    public int Port => GetChannelCount();

    /// <summary>
    /// Opens an etherDevice for network communication
    /// </summary>   
    public void Connect()
    {
        mEtherDevice = CreateConnection(mIPAddress);
        // Registers the chain as it is at this moment. Handlers added with AddClosedHandler after
        // Connect are not passed to this connection, but Disconnect still invokes them.
        mEtherDevice.AddStateListener(dOnClosed);

        if (dOnClosed != null)
            EZLogger.Info("");
    }

    /// <summary>
    /// Closes Ethernet device
    /// </summary>
    public void Disconnect()
    {
        EZLogger.Info("Eth. device " + mIPAddress.ToString() + " closed.");

        if (mEtherDevice != null)
        {
            mEtherDevice.Disconnect();
            mEtherDevice.RemoveStateListener(dOnClosed);
        }

        // The link and send time are reset before the closed handlers run, so a handler that calls
        // IsConnected or GetLink sees the device as disconnected. The handlers run even if Connect
        // was never called.
        mEtherDevice = null;
        mLastSendTime = 0;
        dOnClosed?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Gets the write buffer of the connection
    /// Null if device is not connected
    /// </summary>
    /// <returns></returns>
    public byte[]? ReadBuffer()
    {
        if (mEtherDevice == null)
            return null;

        return mEtherDevice.GetWriteBuffer();
    }

    /// <summary>
    /// Determines whether the device is connected
    /// </summary>
    /// <returns></returns>
    public bool IsConnected()
    {
        if (mEtherDevice == null)
            return false;

        return mEtherDevice.IsConnected();
    }

    /// <summary>
    /// Sends a message to the device
    /// </summary>
    /// <param name="kind"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool SendMessage(OutputProtocol.DeviceCommandKind kind, byte[] data)
    {
        // IsConnected returns false whenever mEtherDevice is null, so passing this check means the
        // link exists. Nothing is sent while disconnected.
        if (!IsConnected())
            return false;

        return mEtherDevice.TrySend(kind, data);
    }

    // The names the callers of src/EthernetDevice.cs (left out) use: GetLinkState, GetPayload and
    // GetConnection there, called GetLinkState, GetData/GetDmxData/ReadFrame and GetRelatedDevice.
    public int GetLinkState() => GetStatusCode();
    public byte[]? GetData() => ReadBuffer();
    public byte[]? GetDmxData() => ReadBuffer();
    public byte[]? ReadFrame() => ReadBuffer();
    public INetworkConnection? GetRelatedDevice() => GetLink();

    /// <summary>
    /// Creates a connection object by IP address 
    /// </summary>
    /// <param name="IPAddress"></param>
    /// <returns></returns>
    static private INetworkConnection CreateConnection(System.Net.IPAddress IPAddress)
    {
        // Null leaves the choice of local port to the connection, as for any address missing from
        // ConnectionCounts.
        int? IoLocalPort = null;             // Local port will be chosen randomly

        string ipAddrString = IPAddress.ToString();
        // Only addresses already present in ConnectionCounts get a fixed local port, and nothing
        // in this class adds entries. The stored value is used as the port and then incremented.
        // For example, an entry of 5000 gives 5000 to this connection and 5001 to the next one for
        // that address. The dictionary is static, so all instances share the count.
        if (ConnectionCounts.Keys.Contains(ipAddrString))
        {
            int portNumberIndex = ConnectionCounts[ipAddrString];
            IoLocalPort = portNumberIndex;
            portNumberIndex++;
            ConnectionCounts[ipAddrString] = portNumberIndex;
        }

        return new LedDeviceConnection(IPAddress, IoLocalPort);
    }
}

/// <summary>
/// Passes frames and payloads on to a pixel checker.
/// </summary>
public sealed class FrameTransport
{
    /// <summary>
    /// Reference to the pixel checker
    /// </summary>
    private IPixelChecker mDmxUniverse;

    /// <summary>
    /// Last value accepted by SendFrame
    /// </summary>
    private int mDFFMessageStamp;

    /// <summary>
    /// Constructor from IPixelChecker
    /// </summary>
    /// <param name="dmxUniverse"></param>
    public FrameTransport(IPixelChecker dmxUniverse)
    {
        mDmxUniverse = dmxUniverse;
    }

    // The names LightingPlayback (BankRenderer) gives IsValidPayload and Flush.
    public bool SendPacket(byte[] data) => IsValidPayload(data);
    public bool SendingComplete() => Flush();


    /// <summary>
    /// Checks a color against the pixel checker
    /// </summary>
    /// <param name="universe"></param>
    /// <param name="address"></param>
    /// <param name="channel"></param>
    /// <returns></returns>
    public bool SendFrame(byte universe, byte address, byte channel)
    {
        if (!mDmxUniverse.MatchesColor(universe, address, channel))
            return false;

        // The stamp changes only when the pixel checker accepts the frame, so a rejected frame
        // leaves the previous value.
        mDFFMessageStamp = channel;

        return true;
    }

    /// <summary>
    /// Checks a buffer against the pixel checker
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public bool IsValidPayload(byte[] data)
    {
        if (!mDmxUniverse.MatchesBuffer(data))
            return false;

        return true;
    }

    /// <summary>
    /// Flushes the pixel checker
    /// </summary>
    /// <returns></returns>
    public bool Flush()
    {
        mDmxUniverse.Flush();
        // Always reports success. The pixel checker call returns nothing to check.
        return true;
    }
}
/// <summary>
/// A Command to move a line of a timeline.
/// </summary>
public sealed class MoveTimelineLineAction : CommandBase2
{
    /// <summary>
    /// The timeline in which the line is located.
    /// </summary>
    ShowSelection timeline = ShowSelection.Empty;

    /// <summary>
    /// The original pos of the line.
    /// </summary>
    int origPos = -1;

    /// <summary>
    /// The new pos of the line.
    /// </summary>
    int newPos = -1;

    /// <summary>
    /// Default constructor
    /// </summary>
    public MoveTimelineLineAction()
    {
    }

    /// <summary>
    /// Constructor with specfic settings
    /// </summary>
    /// <param name="timeline">The timeline that the action should take place on.</param>
    /// <param name="origPos">The original position of the line.</param>
    /// <param name="newPos">The new position of the line.</param>
    public MoveTimelineLineAction(ShowSelection timeline, int origPos, int newPos)
    {
        this.timeline = timeline;

        this.origPos = origPos;

        this.newPos = newPos;
    }

    /// <summary>
    /// The name of this action
    /// </summary>
    public override string TypeName { get { return "MoveTimelineLine"; } }

    /// <summary>
    /// The type of this action
    /// </summary>
    public override ActionKind ActionType { get { return ActionKind.Edit; } }
    public string Description
    {
        get
        {
            return description5;
        }
    }

    /// <summary>
    /// Generates a description of the action for listing.
    /// </summary>
    /// <returns>The description of the action.</returns>
    public override string GenerateDescription(MainViewModel context)
    {
        return "Move line";
    }

    /// <summary>
    /// Copies the MoveTimelineLineAction onto an existing one.
    /// </summary>
    /// <param name="act">The action to copy. Must be of type MoveTimelineLineAction.</param>
    public override void Copy(CommandBase2 act)
    {
        MoveTimelineLineAction ctla = (MoveTimelineLineAction)act;

        this.timeline = ctla.timeline;

        this.origPos = ctla.origPos;

        this.newPos = ctla.newPos;
    }

    /// <summary>
    /// Returns a copy of the MoveTimelineLineAction object.
    /// </summary>
    /// <returns>The copy of the MoveTimelineLineAction object.</returns>
    public override CommandBase2 Clone()
    {
        MoveTimelineLineAction act = new MoveTimelineLineAction();

        act.Copy(this);

        return act;
    }

    /// <summary>
    /// Clears the internal state of the MoveTimelineLineAction.
    /// </summary>
    public override void Clear()
    {
        timeline.Clear();

        // -1 marks a position as unset, the same as in the default constructor.
        origPos = -1;

        newPos = -1;
    }

    /// <summary>
    /// Executes the Edit Action.
    /// </summary>
    /// <param name="context">The current engine context.</param>
    public override void Execute(MainViewModel context)
    {
        // Execute and InvExecute pass the same two positions in opposite order. Keep them paired
        // if either call changes.
        Timeline t = Timeline.izk(timeline);

        t.iyf(origPos, newPos);
    }

    /// <summary>
    /// Executes the inverse of the Edit Action.
    /// </summary>
    /// <param name="context">The current engine context.</param>
    public override void InvExecute(MainViewModel context)
    {
        Timeline t = Timeline.izk(timeline);

        t.iyf(newPos, origPos);
    }

    /// <summary>
    /// Callback for when the manager has a redraw pending.
    /// </summary>
    /// <param name="context">The current engine context.</param>
    public override void ExecuteCore(MainViewModel context)
    {
        // Both the old main window and the new main view are updated if present. Either may be
        // null.
        LSS.GUI.MainWindow.MainWindow w = context.MainOpenedWindow;

        if (w != null)
        {
            w.RedrawTimeline();
            w.RedrawPreviews();
        }

        LSS.GUI.NewDesign.MainWindow.MainView view = context.NewMainWindow;
        if (view != null)
        {
            // The new view's preview time follows the renderer's current seek position and does
            // not use the moved line.
            view.MainWindowModel.PreviewTime = context.RenderingContext.guv().GetSeekPosition();
        }
    }
}
/// <summary>
/// A Command to indicate that an effect does unselect all shows in SDCard Window
/// </summary>
public sealed class UnselectShowsAction : CommandBase2
{
    /// <summary>
    /// The previusly selected shows that are selected again on undo
    /// </summary>
    private AvaloniaList<ScenePreview> mSelectionToRevert = new AvaloniaList<ScenePreview>();

    /// <summary>
    /// Initializes a new instance of the <see cref="UnselectShowsAction"/> class.
    /// </summary>
    public UnselectShowsAction()
    {
        // Selection changes are kept out of statistics.
        IncludeInStatistics = false;
    }

    /// <summary>
    /// Gets Command display type name.
    /// </summary>
    /// <value>The name.</value>
    public override string TypeName { get { return "UnselectSDCardAllShows"; } }

    /// <summary>
    /// Gets Command name displayed in combobox. 
    /// </summary>
    /// <value>The name.</value>
    public override string DisplayName { get { return "Unselect shows"; } }

    /// <summary>
    /// Gets the type of the action.
    /// </summary>
    /// <value>The type of the action.</value>
    public override ActionKind ActionType { get { return ActionKind.Select; } }

    /// <summary>
    /// Returns a copy of the Command object.
    /// </summary>
    /// <returns></returns>
    public override CommandBase2 Clone()
    {
        UnselectShowsAction act = new UnselectShowsAction();

        act.Copy(this);

        return act;
    }

    /// <summary>
    /// Generates a description of the action for listing.
    /// </summary>
    /// <param name="context">The current engine context.</param>
    /// <returns>Description of the action.</returns>
    public override string GenerateDescription(MainViewModel context)
    {
        return $"Unselect all shows";
    }

    /// <summary>
    /// Unselects all shows
    /// </summary>
    /// <param name="context">Application context</param>
    public override void Execute(MainViewModel context)
    {
        // When a new-design shell exists, the action applies only if its active view is an SD card
        // view. Otherwise it quietly does nothing.
        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            LSS.GUI.NewDesign.SDCards.SDCardView sdCardView = shellWindow?.ActiveView as LSS.GUI.NewDesign.SDCards.SDCardView;
            if (sdCardView != null)
            {
                sdCardView.ViewModel.UnselectAllShows();
            }
        }
        else
        {
            // The legacy path expects LastOpenedWindow to be an SDCardWindow.
            LSS.GUI.SDCards.SDCardWindow SDCardWindow = context.LastOpenedWindow as LSS.GUI.SDCards.SDCardWindow;
            SDCardWindow.SDCardWindowModel.UnselectAllShows();
        }
    }

    /// <summary>
    /// Reverts selection
    /// </summary>
    /// <param name="context">Application context</param>
    public override void InvExecute(MainViewModel context)
    {
        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            LSS.GUI.NewDesign.SDCards.SDCardView sdCardView = shellWindow?.ActiveView as LSS.GUI.NewDesign.SDCards.SDCardView;
            if (sdCardView?.ViewModel != null)
            {
                sdCardView.ViewModel.SelectShows(mSelectionToRevert);
            }
        }
        else
        {
            LSS.GUI.SDCards.SDCardWindow SDCardWindow = context.LastOpenedWindow as LSS.GUI.SDCards.SDCardWindow;
            SDCardWindow.SDCardWindowModel.SelectShows(mSelectionToRevert);
        }
    }

    /// <summary>
    /// Remembers the currently selected shows
    /// </summary>
    /// <param name="context"></param>
    public override void RememberOrigValue(MainViewModel context)
    {
        // Cleared first so that calling this twice does not add the same selection twice.
        mSelectionToRevert.Clear();
        LSS.GUI.NewDesign.Shell.ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            LSS.GUI.NewDesign.SDCards.SDCardView sdCardView = shellWindow?.ActiveView as LSS.GUI.NewDesign.SDCards.SDCardView;
            if (sdCardView?.ViewModel != null)
            {
                // The items are copied into a separate list, so later changes to the view's
                // selection do not alter what undo restores.
                foreach (ScenePreview s in sdCardView.ViewModel.SelectedShows)
                    mSelectionToRevert.Add(s);
            }
        }
        else
        {
            LSS.GUI.SDCards.SDCardWindow SDCardWindow = context.LastOpenedWindow as LSS.GUI.SDCards.SDCardWindow;
            foreach (ScenePreview s in SDCardWindow.SDCardWindowModel.SelectedShows)
                mSelectionToRevert.Add(s);
        }
    }

    /// <summary>
    /// Compares properties of this and action argument.
    /// Actions are equal if they are of the same type.
    /// Property values are disregarded.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public override bool CompareProperty(CommandBase2 other)
    {
        // Any two UnselectShowsAction instances compare equal, because they carry no settings that
        // matter.
        return other.TypeName == this.TypeName;
    }
}
/// <summary>
/// A group of MTC shows.
/// </summary>
public sealed class MtcShowGroup : CommandBase
{
    /// <summary>
    /// The list of show datas contained within this group.
    /// </summary>
    IAvaloniaList<MidiTimecodeSync> mMTCShows = new AvaloniaList<MidiTimecodeSync>();

    /// <summary>
    /// Constructor for streaming.
    /// </summary>
    public MtcShowGroup()
    {
    }

    public override string TypeName { get { return "MTC"; } }

    /// <summary>
    /// The default name for this timeline.
    /// </summary>
    public string DefaultName { get { return "MTC"; } }

    /// <summary>
    /// Gets the list of show datas contained within this group.
    /// </summary>
    public IAvaloniaList<MidiTimecodeSync> MTCShows { get { return mMTCShows; } }

    /// <summary>
    /// Clears the internal data in MtcShowGroup.
    /// </summary>
    public override void Clear2()
    {
        mMTCShows.Clear();
    }
    /// <summary>
    /// Creates a copy of this MtcShowGroup.
    /// </summary>
    /// <returns>The cloned MtcShowGroup.</returns>
    public override CommandBase Clone()
    {
        MtcShowGroup clock = new MtcShowGroup();
        clock.CopyFrom(this);
        return clock;
    }
    /// <summary>
    /// Copies the passed in MtcShowGroup into this one.
    /// </summary>
    /// <remarks>Will overwrite all current data.</remarks>
    public override void CopyFrom(CommandBase t)
    {
        // Existing shows are dropped first, then each source show is added as its own clone rather
        // than the same instance.
        Clear2();

        MtcShowGroup mt = (MtcShowGroup)t;

        foreach (MidiTimecodeSync sdata in mt.MTCShows) mMTCShows.Add(sdata.Clone());
    }
    /// <summary>
    /// Adds a show to the group.
    /// </summary>
    /// <param name="sdata">The show.</param>
    public void AddShow(MidiTimecodeSync sdata)
    {
        mMTCShows.Add(sdata);
        // Only AddShow, InsertShow and RemoveShowAt raise this notification. Clear2, CopyFrom and
        // loading from XML change the list without it.
        this.RaisePropertyChanged("MTCShows");
    }
    /// <summary>
    /// Inserts a show at the given index.
    /// </summary>
    public void InsertShow(int index, MidiTimecodeSync sdata)
    {
        mMTCShows.Insert(index, sdata);
        this.RaisePropertyChanged("MTCShows");
    }
    /// <summary>
    /// Removes the show at the given index.
    /// </summary>
    public void RemoveShowAt(int index)
    {
        mMTCShows.RemoveAt(index);
        this.RaisePropertyChanged("MTCShows");
    }
    public void RemoveShow(int index) => RemoveShowAt(index);
    public void RemoveShowSettings(int index) => RemoveShowAt(index);
    public void AddShowSettings(MidiTimecodeSync sdata) => AddShow(sdata);
    /// <summary>
    /// Lets each show process a timecode message.
    /// </summary>
    /// <param name="c">The list to add commands to.</param>
    /// <param name="source">The message source.</param>
    public override void ReadPayload(ref List<CommandEntry2> c, XmlPersistableObject source)
    {
        // Without a rendering context no show gets the message. With one, shows are asked in list
        // order.
        if (ApplicationHost.GetInstance().Context.RenderingContext == null)
            return;

        foreach (MidiTimecodeSync sdata in mMTCShows)
        {
            sdata.ProcessTimecodeMessage(ref c, source);
        }
    }
    /// <summary>
    /// Lets each show add its auto stop commands.
    /// </summary>
    /// <param name="c">The list to add commands to.</param>
    public void CollectRecords(ref List<CommandEntry2> c)
    {
        // Without a rendering context no auto stop commands are added.
        if (ApplicationHost.GetInstance().Context.RenderingContext == null)
            return;

        foreach (MidiTimecodeSync sdDelta in mMTCShows)
        {
            sdDelta.ProcessAutoStop(ref c);
        }
    }
    /// <summary>
    /// Writes the shows to an XML file.
    /// </summary>
    /// <param name="doc">The file to write to.</param>
    /// <param name="root">The parent element to use as a root for the data.</param>
    public override void SaveToXml(XmlSaveFile doc, XmlElement root)
    {
        _ = ApplicationHost.GetInstance().Context.WEShows;
        // Each show becomes one MTCShow element, written in list order. The loader reads elements
        // in the same order.
        foreach (MidiTimecodeSync s in mMTCShows)
        {
            XmlElement showelm = doc.XmlDoc.CreateElement("MTCShow");

            s.SaveSettings(doc, showelm);

            root.AppendChild(showelm);
        }
    }
    /// <summary>
    /// Reads the shows from an XML file.
    /// </summary>
    /// <param name="file">The file to read from.</param>
    /// <param name="top">The XmlElement containing the data.</param>
    public override void LoadFromXml(XmlLoadFile file, XmlNode top)
    {
        // Loading replaces the current shows. Child elements with any name other than MTCShow are
        // skipped.
        Clear2();
        foreach (XmlNode child in top.ChildNodes)
        {
            if (child.Name != "MTCShow") continue;

            MidiTimecodeSync sdata = new MidiTimecodeSync();

            sdata.LoadSettings(file, child);

            mMTCShows.Add(sdata);
        }
    }
}
/// <summary>
/// An anchor to set Fade duration
/// </summary>
public sealed partial class FadeDurationAction : CommandBase2
{
    /// <summary>
    /// Value of fade duration
    /// </summary>
    private int dFadeDuration;

    public FadeDurationAction()
    {
    }

    /// <summary>
    /// Constructor from FadeDuration value provided on input
    /// </summary>
    /// <param name="aFadeDuration"></param>
    public FadeDurationAction(int aFadeDuration)
    {
        dFadeDuration = aFadeDuration;
    }

    /// <summary>
    /// Name of action
    /// </summary>
    public override string TypeName { get { return "SetFadeDuration"; } }

    /// <summary>
    /// User-friendly name for the action 
    /// </summary>
    public override string DisplayName { get { return "Fade Duration"; } }

    /// <summary>
    /// Action type for the command
    /// </summary>
    public override ActionKind ActionType { get { return ActionKind.Control; } }

    /// <summary>
    /// Sets the fade duration from parameter 0
    /// </summary>
    /// <param name="valueIndex"></param>
    /// <param name="aVal"></param>
    /// <returns></returns>
    public override bool MatchesParameter(int valueIndex, double aVal)
    {
        switch (valueIndex)
        {
            case 0:
                // The input is scaled by 10000 and rounded. For example, 1.5 becomes 15000 and
                // 0.25 becomes 2500. Math.Round rounds halves to even, so 0.00005 becomes 0.
                // Inputs above about 214748.3647 do not fit in an int.
                dFadeDuration = (int)System.Math.Round(aVal * 10000.0);
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Generates a description
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public override string GenerateDescription(MainViewModel context)
    {
        return "FadeDuration";
    }

    /// <summary>
    /// Clears state of the fade duration anchor
    /// </summary>
    public override void Clear()
    {
        dFadeDuration = 0x0;
    }

    /// <summary>
    /// Copies state from argument to this fade duration anchor
    /// </summary>
    /// <param name="act"></param>
    public override void Copy(CommandBase2 act)
    {
        Clear();
        this.dFadeDuration = ((FadeDurationAction)act).dFadeDuration;
    }

    /// <summary>
    /// Clones this fade duration anchor
    /// </summary>
    /// <returns></returns>
    public override CommandBase2 Clone()
    {
        FadeDurationAction result = new FadeDurationAction();
        result.Copy(this);

        return result;
    }

    /// <summary>
    /// Executes this anchor
    /// </summary>
    /// <param name="context"></param>
    public override void Execute(MainViewModel context)
    {
        // The value is written straight to the live settings. InvExecute does nothing, so undo
        // leaves the new duration in place.
        context.LiveSettings.FadeDurationInt = dFadeDuration;
    }

    /// <summary>
    /// No implementation for the revert case
    /// </summary>
    /// <param name="context"></param>
    public override void InvExecute(MainViewModel context)
    {
    }

    /// <summary>
    /// Triggers window redraw
    /// </summary>
    /// <param name="context"></param>
    public override void ExecuteCore(MainViewModel context)
    {
        if (context.MainWindow != null)
        {
            // Previews are redrawn only for windows that are not already redrawing regularly. This
            // check is made separately for the old and the new window.
            if (!context.MainWindow.IsRegularRedrawing)
            {
                context.MainWindow.RedrawPreviews();
            }
        }

        if (context.NewMainWindow != null && !context.NewMainWindow.IsRegularRedrawing)
        {
            context.NewMainWindow.RedrawPreviews();
        }
    }

    /// <summary>
    /// No implementation for the load function
    /// </summary>
    /// <param name="file"></param>
    /// <param name="from"></param>
    /// <returns></returns>
    public override bool Load(XmlLoadFile file, XmlNode from)
    {
        // Nothing is read from the file, so dFadeDuration keeps the value the instance already
        // had, and the load always reports success.
        return true;
    }
}
