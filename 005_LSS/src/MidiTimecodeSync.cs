/*
 * Holds the MIDI timecode settings for one show and turns incoming MTC quarter-frame messages into
 * play and stop commands for that show. ProcessTimecodeMessage assembles eight quarter-frame
 * pieces into a full time inside the TimecodeTracker. Commands follow only when this show is the
 * selected one, uses an MTC synchronizer and is playing on an MTCPlayer: the timecode minus
 * TimeOffset is then compared with the renderer's position, and a restart is queued when the two
 * drift apart. Each MessageEventArgs that gets past the rendering-context check also restarts the
 * tracker's stopwatch, which ProcessAutoStop reads to pause or stop the show once AutoStopDelay
 * milliseconds pass without a new message. Setters raise change events for themselves and their
 * read-only mirrors, and the settings round-trip through XML.
 */
global using MtcShowSettings = MidiTimecodeSync;
using System;
using System.Collections.Generic;
using Avalonia.Collections;
using ReactiveUI;
using FenbeRa.Xml;
using System.Xml;
using LSS.Data;
using Melanchall.DryWetMidi.Multimedia;
using LSS.Data.Controls;
using LSS.GUI.Timelines;
using LSS.Commands.Controls.MTCs;

/// <summary>
/// Each instance is tied to one show by its position in the MTC show list, and keeps its own
/// timecode decoding state between messages.
/// </summary>
public sealed class MidiTimecodeSync : ReactiveObject
{
    #region ***** Variables *****
    public string Title;
    public string Description;
    public string Notes;
    public string Comment;
    public string Tag;
    public string Category;
    public string Source;
    public string Target;
    public long Revision;
    string _DeviceName;

    bool _IsActive;

    PlayShowAction.ShowRepeatMode _RepeatType;
    MTCTime _TimeOffset;

    bool _UsingOutput;
    bool _UsingInput;

    MTCAutoStopAction _AutoStopAction;
    long _AutoStopDelay;

    /// <summary>
    /// Decoding state shared by ProcessTimecodeMessage and ProcessAutoStop: the number of the piece
    /// expected next, the time being assembled, the last completed time, whether playback is
    /// considered running, and the stopwatch and show position captured at the latest message.
    /// </summary>
    private TimecodeTracker _IS = new TimecodeTracker();
    #endregion ***** Variables *****

    #region ***** Properties *****
    /// <summary>
    /// Setting a different value notifies both DeviceName and DeviceNameReadonly so views bound to
    /// either one refresh; assigning the same value raises nothing.
    /// </summary>
    public string DeviceName
    {
        get
        {
            return _DeviceName;
        }
        set
        {
            if (value != this._DeviceName)
            {
                this._DeviceName = value;

                this.RaisePropertyChanged("DeviceName");
                this.RaisePropertyChanged("DeviceNameReadonly");
            }
        }
    }
    public string DeviceNameReadonly
    {
        get
        {
            return _DeviceName;
        }
    }
    /// <summary>
    /// IndexOf gives this object's position in the MTC group's show list, or -1 when it is not in
    /// the list. That same position is used as an index into the workspace show list, so the two
    /// lists must stay in step.
    /// </summary>
    public int ShowIndex
    {
        get
        {
            WEShows wes = ApplicationHost.GetInstance().Context.WEShows;
            MtcShowGroup mtcs = ApplicationHost.GetInstance().Context.WEControls.MTC;
            int index = mtcs.MTCShows.IndexOf(this);

            return index;
        }
    }
    /// <summary>
    /// Reads the show at ShowIndex from the workspace list; callers check that ShowIndex is not -1
    /// first, as IsShowPlaying does.
    /// </summary>
    public ScenePreview Show
    {
        get
        {
            WEShows wes = ApplicationHost.GetInstance().Context.WEShows;
            ScenePreview show = wes.Shows[ShowIndex];
            return show;
        }
    }
    public bool IsActive
    {
        get
        {
            return _IsActive;
        }
        set
        {
            if (value != this._IsActive)
            {
                this._IsActive = value;

                this.RaisePropertyChanged("IsActive");
                this.RaisePropertyChanged("IsActiveReadonly");
            }
        }
    }
    public bool IsActiveReadonly 
    { 
        get 
        { 
            return _IsActive; 
        } 
    }
    /// <summary>
    /// Returns the same field as RepeatType, but no setter raises a change for this name, so
    /// bindings to it are not refreshed when RepeatType changes.
    /// </summary>
    public PlayShowAction.ShowRepeatMode RepeatMode
    {
        get
        {
            return _RepeatType;
        }
    }

    public TimecodeTracker Context
    {
        get
        {
            return _IS;

        }
    }

    public PlayShowAction.ShowRepeatMode RepeatType
    {
        get
        {
            return _RepeatType;
        }
        set
        {
            if (value != this._RepeatType)
            {
                this._RepeatType = value;

                this.RaisePropertyChanged("RepeatType");
                this.RaisePropertyChanged("RepeatTypeReadonly");
            }
        }
    }
    
    public PlayShowAction.ShowRepeatMode RepeatTypeReadonly
    {
        get
        {
            return _RepeatType;
        }
    }

    /// <summary>
    /// Timecode that maps to the start of the show: incoming times are reduced by it, and incoming
    /// times before it count as not playing.
    /// </summary>
    public MTCTime TimeOffset
    {
        get
        {
            return this._TimeOffset;
        }
        set
        {
            if (value != this._TimeOffset)
            {
                this._TimeOffset = value;

                this.RaisePropertyChanged("TimeOffset");
                this.RaisePropertyChanged("TimeOffsetReadonly");
            }
        }
    }
    public MTCTime TimeOffsetReadonly
    {
        get
        {
            return this._TimeOffset;
        }
    }

    public bool UsingInput
    {
        get
        {
            return _UsingInput;
        }
        set
        {
            if (value != this._UsingInput)
            {
                this._UsingInput = value;

                this.RaisePropertyChanged("UsingInput");
                this.RaisePropertyChanged("UsingInputReadonly");
            }
        }
    }
    public bool UsingInputReadonly
    {
        get
        {
            return _UsingInput;
        }
    }

    public bool UsingOutput
    {
        get
        {
            return _UsingOutput;
        }
        set
        {
            if (value != this._UsingOutput)
            {
                this._UsingOutput = value;

                this.RaisePropertyChanged("UsingOutput");
                this.RaisePropertyChanged("UsingOutputReadonly");
            }
        }
    }
    public bool UsingOutputReadonly
    {
        get
        {
            return _UsingOutput;
        }
    }

    /// <summary>
    /// Also notifies IsAutoStopActionEnabled, because that property is derived from this value.
    /// </summary>
    public MTCAutoStopAction AutoStopAction
    {
        get
        {
            return _AutoStopAction;
        }
        set
        {
            if (value != this._AutoStopAction)
            {
                this._AutoStopAction = value;

                this.RaisePropertyChanged("AutoStopAction");
                this.RaisePropertyChanged("AutoStopActionReadonly");
                this.RaisePropertyChanged("IsAutoStopActionEnabled");
            }
        }
    }
    public MTCAutoStopAction AutoStopActionReadonly
    {
        get
        {
            return _AutoStopAction;
        }
    }
    public bool IsAutoStopActionEnabled
    {
        get
        {
            bool isEnabled = _AutoStopAction != MTCAutoStopAction.NoAction;
            return isEnabled;
        }
    }

    /// <summary>
    /// Milliseconds without incoming timecode before ProcessAutoStop acts; the value is compared
    /// with the stopwatch's TotalMilliseconds.
    /// </summary>
    public long AutoStopDelay
    {
        get
        {
            return _AutoStopDelay;
        }
        set
        {
            if (value != this._AutoStopDelay)
            {
                this._AutoStopDelay = value;

                this.RaisePropertyChanged("AutoStopDelay");
                this.RaisePropertyChanged("AutoStopDelaySeconds");
            }
        }
    }
    /// <summary>
    /// Converts milliseconds to seconds; for example, the default of 500 gives 0.5.
    /// </summary>
    public double AutoStopDelaySeconds
    {
        get
        {
            double milli = (double)_AutoStopDelay / 1000.0;
            return milli;
        }
    }
    #endregion ***** Properties *****

    #region ***** Methods *****
    /// <summary>
    /// Returns true only when this object is in the MTC list, the main window (if there is one) has
    /// this show's timeline active, and the player found for that timeline is an MTCPlayer that
    /// reports IsPlaying.
    /// </summary>
    private bool IsShowPlaying()
    {
        int mtcshowindex = ShowIndex;
        if (mtcshowindex == -1)
            return false;

        // Without a main window the active-timeline check is skipped, and only the player is
        // tested.
        LSS.GUI.MainWindow.MainWindow mainWindow = ApplicationHost.GetInstance().Context.MainWindow;
        if (mainWindow != null)
        {
            Timeline active = mainWindow.MainWindowModel.ActiveTimeline;
            if (active != this.Show.Timeline)
                return false;
        }

        Timeline tl = this.Show.Timeline;

        TimelinePlayer player; // Find out if show is playing
        player = ApplicationHost.GetInstance().Context.FindPlayer(tl);

        if (player == null)
            return false;

        if (player is MTCPlayer == false)
            return false;

        return player.IsPlaying;
    }
    #endregion ***** Methods *****

    /// <summary>
    /// Builds a fresh list on each read: a blank first entry that stands for no device, followed by
    /// the trimmed name of each MIDI input device that DryWetMidi finds.
    /// </summary>
    public AvaloniaList<string> AvailableDevices
    {
        get
        {
            AvaloniaList<string> items = new AvaloniaList<string>();
            // Add a blank value
            items.Add(""); // This is the value that will display when no device is selected
            // End add a blank value

            InputDevice midiDevice;

            // Fill List
            foreach (var device in InputDevice.GetAll())
            {
                midiDevice = device;
                items.Add(midiDevice.Name.Trim());
            }

            // Keeps the stored name selectable when its device is not connected by placing it
            // first. Example: with stored name X and devices A and B, the list reads X, blank, A,
            // B.
            if (!items.Contains(_DeviceName))
            {
                items.Insert(0, _DeviceName);
            }

            return items;
        }
    }
    public bool ReadUsingOutput()
    {
        return _UsingOutput;
    }
    public bool ReadUsingInput()
    {
        return _UsingInput;
    }
    /// <summary>
    /// Restores every setting to its starting value: input listening on, output off, no auto-stop
    /// action and a 500 ms delay.
    /// </summary>
    public void ResetDefaults()
    {
        _DeviceName = "";
        _IsActive = false;
        // Selects the ShowRepeatMode member whose value is 0.
        _RepeatType = 0;
        _TimeOffset = new MTCTime(0, 0, 0, 0);
        _UsingOutput = false;
        _UsingInput = true;
        _AutoStopAction = MTCAutoStopAction.NoAction;
        _AutoStopDelay = 500; // default half second
        _IsActive = false;
    }

    /// <summary>
    /// Copies the settings through CopyFrom; the new instance creates its own TimecodeTracker, so
    /// decoding state is not shared with the source.
    /// </summary>
    public MidiTimecodeSync Clone()
    {
        MidiTimecodeSync mtc = new MidiTimecodeSync();
        mtc.CopyFrom (this);

        return mtc;
    }
    /// <summary>
    /// Copies the settings fields from mtc without raising change notifications, and leaves this
    /// object's tracker untouched.
    /// </summary>
    public void CopyFrom(MidiTimecodeSync mtc)
    {
        this.ResetDefaults();

        this._DeviceName  = mtc._DeviceName;
        this._IsActive    = mtc._IsActive;
        this._RepeatType  = mtc._RepeatType;

        this._TimeOffset  = mtc._TimeOffset;
        this._UsingOutput = mtc._UsingOutput;
        this._UsingInput  = mtc._UsingInput;

        this._AutoStopAction = mtc._AutoStopAction;
        this._AutoStopDelay  = mtc._AutoStopDelay;

        this._IsActive = mtc._IsActive; 
    }
    /// <summary>
    /// Called for each received message; any payload other than MessageEventArgs is ignored.
    /// Nothing is appended to cmds until a full eight-piece timecode has been assembled.
    /// </summary>
    public void ProcessTimecodeMessage(ref List<CommandEntry2> cmds, XmlPersistableObject cmdObject)
    {
        var rc = ApplicationHost.GetInstance().Context.RenderingContext;
        if (rc == null)
            return;

        if (cmdObject is MessageEventArgs)
        {
            MessageEventArgs mtc = cmdObject as MessageEventArgs;

            LayerTransitionRenderer r = ApplicationHost.GetInstance().Context.RenderingContext.GetRenderer();

            // Runs for every message, even when input is off, so ProcessAutoStop measures time
            // since the latest message and a Pause can return to the show position captured here.
            _IS.stopwatch.Restart();
            _IS.elapsedTicks = r.GetCurrentTime() - r.GetPausedOffset();

            if (this._UsingInput == false) // Is MTC Button off? Return.
                return;
            
            bool isPlaying = _IS.isRunning;
            MessageKind mtcType;
            int value;

            mtcType = mtc.MessageType;
            value = mtc.Value;

            // Quarter-frame pieces must arrive in order 0 to 7, and frameCount holds the number of
            // the piece expected next. Any piece that arrives out of turn resets the count to 0
            // and clears the partial time, so decoding restarts at the next FrameLow.
            switch (mtcType)
            {
                case (MessageKind.FrameLow):
                {
                    if (_IS.frameCount == 0)
                    {
                        _IS.timecodeLast.Clear ();
                        _IS.frameCount++;
                        _IS.timecodeLast.Frame = value & 0xf;
                    }
                    else
                    {
                        _IS.frameCount = 0;
                        _IS.timecodeLast.Clear ();
                    }
                    break;
                }
                case (MessageKind.FrameHigh):
                {
                    if (_IS.frameCount == 1)
                    {
                        _IS.frameCount++;
                        // Frames take only bit 0 from the high piece. Example: a low piece of 9
                        // and a high piece of 1 give 9 | 16 = 25.
                        _IS.timecodeLast.Frame |= ((value & 0x1) << 4);
                    }
                    else
                    {
                        _IS.frameCount = 0;
                        _IS.timecodeLast.Clear ();
                    }
                    break;
                }
                case (MessageKind.SecondLow):
                {
                    if (_IS.frameCount == 2)
                    {
                        _IS.frameCount++;
                        _IS.timecodeLast.Second = value & 0xf;
                    }
                    else
                    {
                        _IS.frameCount = 0;
                        _IS.timecodeLast.Clear ();
                    }
                    break;
                }
                case (MessageKind.SecondHigh):
                {
                    if (_IS.frameCount == 3)
                    {
                        _IS.frameCount++;
                        // Seconds and minutes take two high bits. Example: a low piece of 11 and a
                        // high piece of 3 give 11 | 48 = 59.
                        _IS.timecodeLast.Second |= ((value & 0x3) << 4);
                    }
                    else
                    {
                        _IS.frameCount = 0;
                        _IS.timecodeLast.Clear ();
                    }
                    break;
                }
                case (MessageKind.MinuteLow):
                {
                    if (_IS.frameCount == 4)
                    {
                        _IS.frameCount++;
                        _IS.timecodeLast.Minute = value & 0xf;
                    }
                    else
                    {
                        _IS.frameCount = 0;
                        _IS.timecodeLast.Clear ();
                    }
                    break;
                }
                case (MessageKind.MinuteHigh):
                {
                    if (_IS.frameCount == 5)
                    {
                        _IS.frameCount++;
                        _IS.timecodeLast.Minute |= ((value & 0x3) << 4);
                    }
                    else
                    {
                        _IS.frameCount = 0;
                        _IS.timecodeLast.Clear ();
                    }
                    break;
                }
                case (MessageKind.HourLow):
                {
                    if (_IS.frameCount == 6)
                    {
                        _IS.frameCount++;
                        _IS.timecodeLast.Hour = value & 0xf;
                    }
                    else
                    {
                        _IS.frameCount = 0;
                        _IS.timecodeLast.Clear ();
                    }
                    break;
                }
                case (MessageKind.HourHigh):
                {
                    if (_IS.frameCount == 7)
                    {
                        _IS.frameCount++;
                        _IS.timecodeLast.Hour |= ((value & 0x1) << 4);

                        // Bits 1 and 2 of the last piece carry the SMPTE frame-rate code, 0 to 3.
                        // Example: a value of 7 gives hour bit 1 and rate code 3.
                        _IS.timecodeLast.SMPTE = (SmpteFormat)((value & 0x6) >> 1);

                        // The show counts as playing only when the timecode has reached the offset
                        // and differs from the previous completed time, so an identical repeated
                        // time reads as stopped. Example: an offset of 0:00:10:00 and an incoming
                        // 0:00:09:00 give not playing.
                        if (_TimeOffset.TimeInt64 <= _IS.timecodeLast.TimeInt64)
                        {
                            isPlaying = false;
                            if (_IS.timecodeCurrent != _IS.timecodeLast)
                                isPlaying = true;
                        }
                        else
                        {
                            isPlaying = false;
                        }
                        break;
                    }
                    else
                    {
                        _IS.frameCount = 0;
                        _IS.timecodeLast.Clear ();
                    }
                    break;
                }
                default:
                {
                    _IS.frameCount = 0;
                    _IS.timecodeLast.Clear ();
                    break;
                }
            }          

            // frameCount reaches 8 only after HourHigh completes a full in-order sequence; every
            // earlier piece ends here.
            if (_IS.frameCount != 8)
                return;
           
            // Stored so the next complete time can be compared with this one.
            _IS.timecodeCurrent = _IS.timecodeLast;

            WEShows wes = ApplicationHost.GetInstance().Context.Workspace.WEShows;

            int activeShowIndex = ApplicationHost.GetInstance().Context.SelShowIndex;

            // Commands are produced only for the currently selected show when it uses MTC
            // synchronization; the running flag and counters below are updated for every show.
            if (activeShowIndex == this.ShowIndex)
            {
                if (this.Show.Synchronization.SelectedSynchronizer.GetType() == typeof(MtcSynchronizer))
                {
                    if (this.IsShowPlaying())
                    {
                        long showElapsed = r.GetCurrentTime() - r.GetPausedOffset();

                        Int64 position;
                        Int64 diff;
                        position = _IS.timecodeLast.TimeInt64;
                        // Position within the show. Example: a timecode of 0:01:00:00 with an
                        // offset of 0:00:30:00 gives the TimeInt64 value of 30 seconds; a timecode
                        // before the offset is clamped to the show start.
                        diff = position - _TimeOffset.TimeInt64;
                        if (diff < 0) diff = 0; // Set to the time at the start of the show

                        if (r.GetCurrentSource() != null)
                        {
                            if (isPlaying)
                            {
                                Int64 devia;
                                // While already running, a restart is sent only on large drift; on
                                // the change from stopped to playing, a play command is always
                                // sent.
                                if (_IS.isRunning == true)
                                {
                                    if (showElapsed < diff)
                                    {
                                        devia = diff - showElapsed;
                                    }
                                    else
                                    {
                                        devia = showElapsed - diff;
                                    }

                                    // Example: diff 10000 and showElapsed 9300 give devia 700,
                                    // which is over the limit, so the show is restarted at 10000;
                                    // a gap of 400 is left alone.
                                    if (devia > 500) // Only do this if the show is really off. One half second deviance is acceptable
                                    {
                                        if (r.IsHeld())
                                            cmds.Add(new CommandEntry2(cmdObject, new MTCStopShow()));
                                        cmds.Add(new CommandEntry2(cmdObject, new MTCPlayShow(diff)));
                                    }
                                }
                                else
                                {
                                    if (r.IsHeld())
                                        cmds.Add(new CommandEntry2(cmdObject, new MTCStopShow()));
                                    cmds.Add(new CommandEntry2(cmdObject, new MTCPlayShow(diff)));
                                }
                            }
                            else
                            {
                                // A timecode before the offset, or one that repeats the last time,
                                // queues a stop.
                                cmds.Add(new CommandEntry2(cmdObject, new MTCStopShow()));
                            }
                        }
                    }
                        
                }
            }
            // Reset after every complete sequence so the next FrameLow begins a new time.
            _IS.isRunning = isPlaying;
            _IS.timecodeLast.Clear();
            _IS.frameCount = 0;
        }
    }

    /// <summary>
    /// Meant to be called repeatedly. It acts only once at least AutoStopDelay ms have passed since
    /// the last stopwatch restart, then restarts the stopwatch so the next check waits a full delay
    /// again. Example: with a 500 ms delay, a last message 620 ms ago triggers it and one 300 ms
    /// ago does nothing.
    /// </summary>
    public void ProcessAutoStop(ref List<CommandEntry2> cmds)
    {
        var rc = ApplicationHost.GetInstance().Context.RenderingContext;
        if (rc == null)
            return;
        if (this._UsingInput == false) // Is MTC Button off? Return. (No need to set flag)
            return; 

        if (_AutoStopAction == MTCAutoStopAction.NoAction)
            return;

        if (_IS.stopwatch.Elapsed.TotalMilliseconds < this._AutoStopDelay)
            return;
        
        _IS.stopwatch.Restart();

        WEShows wes = ApplicationHost.GetInstance().Context.Workspace.WEShows;

        int activeShowIndex = ApplicationHost.GetInstance().Context.SelShowIndex;

        if (activeShowIndex == this.ShowIndex)
        {
            if (this.Show.Synchronization.SelectedSynchronizer.GetType() == typeof(MtcSynchronizer))
            {
                LayerTransitionRenderer r = rc.GetRenderer();

                // Pause queues a stop that carries the show position stamped at the last message;
                // Stop queues a stop without a position.
                if (_AutoStopAction == MTCAutoStopAction.Pause)
                {
                    if (_IS.isRunning == true && IsShowPlaying() == true)
                    {
                        if (r.IsHeld())
                        {
                            cmds.Add(new CommandEntry2(null, new MTCStopShow(_IS.elapsedTicks)));
                            return;
                        }
                        else 
                            _IS.isRunning = false;
                        // If we can't pause, the show is probably stopped/not playing
                    }
                }
                else if (_AutoStopAction == MTCAutoStopAction.Stop)
                {
                    if (_IS.isRunning == true && IsShowPlaying() == true )
                    {
                        if (r.IsHeld())
                        {
                            cmds.Add(new CommandEntry2(null, new MTCStopShow()));
                            return;
                        }
                        else
                            _IS.isRunning = false;
                        // If we can't pause, the show is probably stopped/not playing
                    }
                }
            }
        }
    }

    #region I Save & Load

    /// <summary>
    /// Writes each setting as a child element: booleans as their ToString text, enums as integer
    /// values, the delay as a number, and the offset as a nested TimeOffset element filled by
    /// MTCTime.Save.
    /// </summary>
    public void SaveSettings(FenbeRa.Xml.XmlSaveFile file, System.Xml.XmlElement node)
    {
        WEShows wes = ApplicationHost.GetInstance().Context.WEShows;
       
        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, node, "DeviceName", _DeviceName);

        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, node, "IsActive", _IsActive.ToString ());

        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, node, "RepeatType", ((int) _RepeatType).ToString ());

        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, node, "UsingOutput", this._UsingOutput.ToString());
        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, node, "UsingInput", this._UsingInput.ToString());

        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, node, "AutoStopAction", ((int)_AutoStopAction).ToString());
        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, node, "AutoStopDelay", _AutoStopDelay.ToString());
      
        System.Xml.XmlElement time = file.XmlDoc.CreateElement ("TimeOffset");

        _TimeOffset.Save(file , time);

        node.AppendChild (time);
    }

    /// <summary>
    /// Matches child elements by name in any order; ResetDefaults runs first, so any element that
    /// is absent keeps its default value.
    /// </summary>
    public void LoadSettings(FenbeRa.Xml.XmlLoadFile file, System.Xml.XmlNode node)
    {
        ResetDefaults ();

        int x;

        foreach (System.Xml.XmlNode a in node.ChildNodes)
        {
            if (a.Name == "TimeOffset")
            {
                _TimeOffset.Load(file, a);
                return;
            }

            if (FenbeRa.Xml.XmlUtils.TryToLoadBool (a, "IsActive", ref this._IsActive))
                continue;

            if (FenbeRa.Xml.XmlUtils.TryToLoadString (a , "DeviceName" , ref this._DeviceName))
                continue;

            // The helper yields the stored integer, which is cast back to the enum type.
            if (FenbeRa.Xml.XmlUtils.TryToLoadEnumAsInt(a, "RepeatType", typeof(PlayShowAction.ShowRepeatMode), out x))
            {
                _RepeatType = (PlayShowAction.ShowRepeatMode)x;
                continue;
            }

            if (FenbeRa.Xml.XmlUtils.TryToLoadBool (a , "UsingOutput" , ref this._UsingOutput))
                continue;
          
            if (FenbeRa.Xml.XmlUtils.TryToLoadBool (a , "UsingInput", ref this._UsingInput))
                continue;
           
            if (FenbeRa.Xml.XmlUtils.TryToLoadEnumAsInt(a, "AutoStopAction", typeof(MTCAutoStopAction), out x))
            {
                _AutoStopAction = (MTCAutoStopAction)x;
                continue;
            }
          
            // Has no continue after it, so it is tried for every child that no earlier check
            // matched; 0 and Int64.MaxValue are passed as the bounds.
            FenbeRa.Xml.XmlUtils.TryToLoadInt64 (a , "AutoStopDelay" , 0 , Int64.MaxValue , ref this._AutoStopDelay);
        }
    }
    #endregion I Save & Load

    // Names the MtcShowSettings callers use (joined from src/MtcShowSettings.cs).
    public void SaveToXml(XmlSaveFile xmlFile, XmlElement dataElement) => SaveSettings(xmlFile, dataElement);
    /// <summary>
    /// Forwards unchanged to LoadSettings, as SaveToXml does to SaveSettings.
    /// </summary>
    public void LoadFromXml(XmlLoadFile xmlFile, XmlNode dataNode) => LoadSettings(xmlFile, dataNode);
}
