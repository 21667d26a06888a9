/*
 * Per-show MIDI timecode settings that notify bound views on change and drive playback from
 * incoming timecode. Each setting has a notifying property plus a Readonly twin over the same
 * field, and each setter raises both names. ProcessTimecode assembles eight quarter-frame messages
 * into one time in lastSendedMTCData and, for the selected show, queues play or stop render items.
 * ApplyAutoStop reads the stopwatch that ProcessTimecode restarts, stopping playback once messages
 * stop arriving. ResetDefaults, CopyFrom and LoadFromXml write fields directly and raise no
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using LSS.Commands.Controls.MTCs;
using LSS.Data;
using LSS.Data.Controls;
using LSS.GUI.Timelines;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class MtcShowSettings : ReactiveObject
{
    public string SpareNoteOne;
    public string SpareNoteTwo;
    public string SpareNoteThree;
    public string SpareNoteFour;
    public string SpareNoteFive;
    public string SpareNoteSix;
    public string SpareNoteSeven;
    public string SpareNoteEight;
    public long SpareCount;

    private string deviceName = "";
    private bool isActive;
    private StartTimeAction.RepeatSetting repeatType;
    private MTCTime timeOffset;
    private bool usingOutput;
    private bool usingInput;
    private MTCAutoStopAction autoStopAction;
    private long autoStopDelay;
    /// <summary>
    /// Decoder state shared by ProcessTimecode and ApplyAutoStop: Position counts accepted
    /// quarter-frames from 0 to 8, StartTime accumulates their bits, CurrentTime keeps the last
    /// complete time, IsRunning records whether playback was requested, and Stopwatch measures time
    /// since the last message.
    /// </summary>
    private PlaybackPosition lastSendedMTCData = new PlaybackPosition();

    public string DeviceName
    {
        get => deviceName;
        set
        {
            // An unchanged value returns early, so bound views get no redundant notification.
            if (value == deviceName)
                return;

            deviceName = value;

            this.RaisePropertyChanged("DeviceName");
            this.RaisePropertyChanged("DeviceNameReadonly");
        }
    }

    public string DeviceNameReadonly => deviceName;

    /// <summary>
    /// Recomputed on every read as this object's position in the MTC collection, giving -1 when it
    /// is not in it.
    /// </summary>
    public int ShowIndex
    {
        get
        {
            WEShows shows = ApplicationController.GetInstance().Context.WEShows;
            MtcShowCollection mtcC = ApplicationController.GetInstance().Context.WEControls.MTC;

            return mtcC.MTCShows.IndexOf(this);
        }
    }

    /// <summary>
    /// Relies on the MTC settings list and the workspace show list sharing positions, so entry N
    /// here belongs to show N.
    /// </summary>
    public Show Show
    {
        get
        {
            WEShows shows = ApplicationController.GetInstance().Context.WEShows;

            return shows.Shows[ShowIndex];
        }
    }

    public bool IsActive
    {
        get => isActive;
        set
        {
            if (isActive == value)
                return;

            isActive = value;

            this.RaisePropertyChanged("IsActive");
            this.RaisePropertyChanged("IsActiveReadonly");
        }
    }

    public bool IsActiveReadonly => isActive;

    public StartTimeAction.RepeatSetting RepeatMode => repeatType;

    public PlaybackPosition Context => lastSendedMTCData;

    public StartTimeAction.RepeatSetting RepeatType
    {
        get => repeatType;
        set
        {
            if (repeatType == value)
                return;

            repeatType = value;

            this.RaisePropertyChanged("RepeatType");
            this.RaisePropertyChanged("RepeatTypeReadonly");
        }
    }

    public StartTimeAction.RepeatSetting RepeatTypeReadonly => repeatType;

    public MTCTime TimeOffset
    {
        get => timeOffset;
        set
        {
            if (timeOffset == value)
                return;

            timeOffset = value;

            this.RaisePropertyChanged("TimeOffset");
            this.RaisePropertyChanged("TimeOffsetReadonly");
        }
    }

    public MTCTime TimeOffsetReadonly => timeOffset;

    public bool UsingInput
    {
        get => usingInput;
        set
        {
            if (usingInput == value)
                return;

            usingInput = value;

            this.RaisePropertyChanged("UsingInput");
            this.RaisePropertyChanged("UsingInputReadonly");
        }
    }

    public bool UsingInputReadonly => usingInput;

    public bool UsingOutput
    {
        get => usingOutput;
        set
        {
            if (usingOutput == value)
                return;

            usingOutput = value;

            this.RaisePropertyChanged("UsingOutput");
            this.RaisePropertyChanged("UsingOutputReadonly");
        }
    }

    public bool UsingOutputReadonly => usingOutput;

    public MTCAutoStopAction AutoStopAction
    {
        get => autoStopAction;
        set
        {
            if (autoStopAction == value)
                return;

            autoStopAction = value;

            this.RaisePropertyChanged("AutoStopAction");
            this.RaisePropertyChanged("AutoStopActionReadonly");
            // IsAutoStopActionEnabled is derived from this field, so it must be notified as well.
            this.RaisePropertyChanged("IsAutoStopActionEnabled");
        }
    }

    public MTCAutoStopAction AutoStopActionReadonly => autoStopAction;

    public bool IsAutoStopActionEnabled => autoStopAction != MTCAutoStopAction.NoAction;

    public long AutoStopDelay
    {
        get => autoStopDelay;
        set
        {
            if (autoStopDelay == value)
                return;

            autoStopDelay = value;

            this.RaisePropertyChanged("AutoStopDelay");
            // The delay is in milliseconds (ApplyAutoStop compares it with TotalMilliseconds), so
            // 500 is shown as 0.5 seconds.
            this.RaisePropertyChanged("AutoStopDelaySeconds");
        }
    }

    public double AutoStopDelaySeconds => (double)autoStopDelay / 1000;

    /// <summary>
    /// True only when this object is in the collection, the open main window (if any) shows this
    /// show's timeline, and the timeline's player is a playing MTCPlayer.
    /// </summary>
    private bool IsOutputActive()
    {
        if (ShowIndex == -1)
            return false;

        LSS.GUI.MainWindow.MainWindow mainWindow = ApplicationController.GetInstance().Context.MainWindow;

        if (mainWindow != null)
        {
            if (mainWindow.MainWindowModel.ActiveTimeline != Show.Timeline)
                return false;
        }

        TimelinePlayer player = ApplicationController.GetInstance().Context.GetTimelinePlayerForTimeline(Show.Timeline);

        if (player == null)
            return false;

        if (!(player is MTCPlayer))
            return false;

        return player.IsPlaying;
    }

    /// <summary>
    /// Devices for in/out. Forced to In mode.
    /// </summary>
    public AvaloniaList<string> AvailableDevices
    {
        get
        {
            // A new list is built on every read, so a device plugged in later appears the next
            // time it is read.
            AvaloniaList<string> devices = new AvaloniaList<string>();

            devices.Add("");

            foreach (Melanchall.DryWetMidi.Multimedia.InputDevice device in Melanchall.DryWetMidi.Multimedia.InputDevice.GetAll())
            {
                devices.Add(device.Name.Trim());
            }

            // A saved name that is not among the current devices goes to the front, so the
            // selection still matches an entry.
            if (!devices.Contains(deviceName))
                devices.Insert(0, deviceName);

            return devices;
        }
    }

    public bool ReadUsingOutput()
    {
        return usingOutput;
    }

    public bool ReadUsingInput()
    {
        return usingInput;
    }

    /// <summary>
    /// Defaults: input on, output off, Loop repeat, zero offset, no auto-stop and a 500 ms delay.
    /// </summary>
    public void ResetDefaults()
    {
        deviceName = "";
        isActive = false;
        repeatType = StartTimeAction.RepeatSetting.Loop;
        timeOffset = new MTCTime(0, 0, 0, 0);
        usingOutput = false;
        usingInput = true;
        autoStopAction = MTCAutoStopAction.NoAction;
        autoStopDelay = 500;
        isActive = false;
    }

    public MtcShowSettings Clone()
    {
        MtcShowSettings mtcData = new MtcShowSettings();

        mtcData.CopyFrom(this);

        return mtcData;
    }

    public void CopyFrom(MtcShowSettings source)
    {

        // Each field is overwritten below anyway. lastSendedMTCData is not copied, so a clone
        // starts with fresh decoder state.
        this.ResetDefaults();

        deviceName = source.deviceName;
        isActive = source.isActive;
        repeatType = source.repeatType;
        timeOffset = source.timeOffset;
        usingOutput = source.usingOutput;
        usingInput = source.usingInput;
        autoStopAction = source.autoStopAction;
        autoStopDelay = source.autoStopDelay;
        isActive = source.isActive;
    }

    public void ProcessTimecode(ref List<RenderItem> toRender, RenderState line)
    {
        if (ApplicationController.GetInstance().Context.RenderingContext == null)
            return;

        if (line is ValueMessage == false)
            return;

        ValueMessage mtcMessage = line as ValueMessage;

        FrameQueue frameQueue = ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue();

        // Every message restarts the stopwatch and records the arrival tick, even when input is
        // off. This is what keeps ApplyAutoStop from firing while timecode flows.
        lastSendedMTCData.Stopwatch.Restart();

        lastSendedMTCData.ElapsedTicks = frameQueue.GetElapsedTicks() - frameQueue.GetUniRecordFrequency();

        if (!usingInput)
            return;

        long curTime;

        MessageKind kind;

        int value;

        bool shouldPlay = lastSendedMTCData.IsRunning;

        kind = mtcMessage.MessageType;
        value = mtcMessage.Value;

        // Quarter-frames are accepted only in strict order, FramesLsb at Position 0 through
        // HoursMsb at Position 7, each adding its nibble to StartTime. For example, frame nibbles
        // 0x5 then 0x1 give 5 | (1 << 4) = 21.
        if (kind == MessageKind.FramesLsb && lastSendedMTCData.Position == 0)
        {
            lastSendedMTCData.StartTime.Clear();

            lastSendedMTCData.Position++;

            lastSendedMTCData.StartTime.Frame = value & 0x0F;
        }
        else if (kind == MessageKind.FramesMsb && lastSendedMTCData.Position == 1)
        {
            lastSendedMTCData.Position++;

            lastSendedMTCData.StartTime.Frame |= (value & 0x01) << 4;
        }
        else if (kind == MessageKind.SecondsLsb && lastSendedMTCData.Position == 2)
        {
            lastSendedMTCData.Position++;

            lastSendedMTCData.StartTime.Second = value & 0x0F;
        }
        else if (kind == MessageKind.SecondsMsb && lastSendedMTCData.Position == 3)
        {
            lastSendedMTCData.Position++;

            lastSendedMTCData.StartTime.Second |= (value & 0x03) << 4;
        }
        else if (kind == MessageKind.MinutesLsb && lastSendedMTCData.Position == 4)
        {
            lastSendedMTCData.Position++;

            lastSendedMTCData.StartTime.Minute = value & 0x0F;
        }
        else if (kind == MessageKind.MinutesMsb && lastSendedMTCData.Position == 5)
        {
            lastSendedMTCData.Position++;

            lastSendedMTCData.StartTime.Minute |= (value & 0x03) << 4;
        }
        else if (kind == MessageKind.HoursLsb && lastSendedMTCData.Position == 6)
        {
            lastSendedMTCData.Position++;

            lastSendedMTCData.StartTime.Hour = value & 0x0F;
        }
        else if (kind == MessageKind.HoursMsbAndTimeCodeType && lastSendedMTCData.Position == 7)
        {
            lastSendedMTCData.Position++;

            // The last piece carries one hour bit and the two-bit SMPTE format: a value of 0x07
            // adds 16 to the hour and sets the format to (0x06 >> 1) = 3.
            lastSendedMTCData.StartTime.Hour |= (value & 0x01) << 4;
            lastSendedMTCData.StartTime.SMPTE = (SmpteFormat)((value & 0x06) >> 1);

            // Play is requested only when the received time is at or past the offset and differs
            // from the previous complete time. A repeated identical time therefore counts as
            // stopped.
            if (this.timeOffset.TimeInt64 <= lastSendedMTCData.StartTime.TimeInt64)
            {
                shouldPlay = lastSendedMTCData.CurrentTime != lastSendedMTCData.StartTime;
            }
            else
            {
                shouldPlay = false;
            }
        }
        else
        {
            // Any out-of-order message resets the decoder and is itself dropped. Even a FramesLsb
            // arriving mid-sequence is discarded, so decoding resumes at the next FramesLsb.
            lastSendedMTCData.Position = 0;
            lastSendedMTCData.StartTime.Clear();
        }

        // Until all eight pieces have arrived nothing is acted on, and shouldPlay computed above
        // is discarded.
        if (lastSendedMTCData.Position != 8)
            return;

        // we got a valid time
        lastSendedMTCData.CurrentTime = lastSendedMTCData.StartTime;

        WEShows shows = ApplicationController.GetInstance().Context.Workspace.WEShows;

        int selShowIndex = ApplicationController.GetInstance().Context.SelShowIndex;

        // Playback is driven only for the show currently selected, and only when it is
        // synchronized by MIDI timecode and its MTC player is playing.
        if (selShowIndex == ShowIndex && Show.Synchronization.SelectedSynchronizer.GetType() == typeof(MidiTimecodeSynchronizer) && IsOutputActive())
        {
            curTime = frameQueue.GetElapsedTicks() - frameQueue.GetUniRecordFrequency();

            // The cue is the received time minus the offset, clamped at zero, in TimeInt64 units.
            // For example, received 6000 with offset 4000 gives a cue of 2000.
            long cueTimeInTicks = lastSendedMTCData.StartTime.TimeInt64 - timeOffset.TimeInt64;

            if (cueTimeInTicks < 0)
                cueTimeInTicks = 0;

            if (frameQueue.GetActivePlayer() != null)
            {
                if (shouldPlay)
                {
                    if (lastSendedMTCData.IsRunning)
                    {
                        // Absolute drift between the frame queue position and the cue. With cue
                        // 1000, a position of 1200 gives 200 and is left alone, while 1800 gives
                        // 800 and forces a stop and a replay at the cue.
                        long delta = curTime < cueTimeInTicks ? cueTimeInTicks - curTime : curTime - cueTimeInTicks;

                        if (500 < delta) // Arbitrary time, just to set tolerance target
                        {
                            if (frameQueue.IsRunning())
                            {
                                toRender.Add(new RenderItem(line, new MTCStopShow()));
                            }

                            toRender.Add(new RenderItem(line, new MTCPlayShow(cueTimeInTicks)));
                        }
                    }
                    else
                    {
                        // Playback was not requested before, so it starts at the cue, after
                        // stopping the frame queue first if it is still running.
                        if (frameQueue.IsRunning())
                        {
                            toRender.Add(new RenderItem(line, new MTCStopShow()));
                        }

                        toRender.Add(new RenderItem(line, new MTCPlayShow(cueTimeInTicks)));
                    }
                }
                else
                {
                    toRender.Add(new RenderItem(line, new MTCStopShow()));
                }
            }
        }

        // After every complete time the result is stored and the decoder is reset for the next
        // eight messages, whether or not this show acted on it.
        lastSendedMTCData.IsRunning = shouldPlay;
        lastSendedMTCData.StartTime.Clear();
        lastSendedMTCData.Position = 0;
    }

    public void ApplyAutoStop(ref List<RenderItem> toRender)
    {
        if (ApplicationController.GetInstance().Context.RenderingContext == null)
            return;

        if (!usingInput)
            return;

        if (autoStopAction == MTCAutoStopAction.NoAction)
            return;

        // Fires once no message has arrived for autoStopDelay ms. The restart below makes the next
        // check wait another full delay.
        if (lastSendedMTCData.Stopwatch.Elapsed.TotalMilliseconds < autoStopDelay)
            return;

        lastSendedMTCData.Stopwatch.Restart();

        WEShows shows = ApplicationController.GetInstance().Context.Workspace.WEShows;

        int selShowIndex = ApplicationController.GetInstance().Context.SelShowIndex;

        if (selShowIndex == ShowIndex)
        {
            if (Show.Synchronization.SelectedSynchronizer.GetType() == typeof(MidiTimecodeSynchronizer))
            {
                FrameQueue frameQueue = ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue();

                if (autoStopAction == MTCAutoStopAction.Pause)
                {
                    if (lastSendedMTCData.IsRunning && IsOutputActive())
                    {
                        if (frameQueue.IsRunning())
                        {
                            // Pause passes the arrival tick of the last message to the stop, while
                            // Stop uses the default stop. Once an item is added IsRunning stays
                            // true; it is cleared only when the frame queue is already seen not
                            // running.
                            toRender.Add(new RenderItem((RenderState)null, new MTCStopShow(lastSendedMTCData.ElapsedTicks)));
                            return;
                        }
                        else
                            lastSendedMTCData.IsRunning = false;
                    }
                }
                else if (autoStopAction == MTCAutoStopAction.Stop)
                {
                    if (lastSendedMTCData.IsRunning && IsOutputActive())
                    {
                        if (frameQueue.IsRunning())
                        {
                            toRender.Add(new RenderItem((RenderState)null, new MTCStopShow()));
                            return;
                        }
                        else
                            lastSendedMTCData.IsRunning = false;
                    }
                }
            }
        }
    }

    #region Save & Restore

    /// <summary>
    /// Booleans are written with ToString, enums as their integer values, and TimeOffset as a
    /// nested element appended after all other settings.
    /// </summary>
    public void SaveToXml(XmlSaveFile xmlFile, XmlElement dataElement)
    {
        _ = ApplicationController.GetInstance().Context.WEShows;

        XmlUtils.AppendElement(xmlFile.XmlDoc, dataElement, "DeviceName", deviceName);
        XmlUtils.AppendElement(xmlFile.XmlDoc, dataElement, "IsActive", isActive.ToString());
        XmlUtils.AppendElement(xmlFile.XmlDoc, dataElement, "RepeatType", ((int)repeatType).ToString());
        XmlUtils.AppendElement(xmlFile.XmlDoc, dataElement, "UsingOutput", usingOutput.ToString());
        XmlUtils.AppendElement(xmlFile.XmlDoc, dataElement, "UsingInput", usingInput.ToString());
        XmlUtils.AppendElement(xmlFile.XmlDoc, dataElement, "AutoStopAction", ((int)autoStopAction).ToString());
        XmlUtils.AppendElement(xmlFile.XmlDoc, dataElement, "AutoStopDelay", autoStopDelay.ToString());

        XmlElement tmpElement = xmlFile.XmlDoc.CreateElement("TimeOffset");

        timeOffset.Save(xmlFile, tmpElement);

        dataElement.AppendChild(tmpElement);
    }

    public void LoadFromXml(XmlLoadFile xmlFile, XmlNode dataNode)
    {
        XmlNode subNode;

        // Defaults come first, so any element missing from the file keeps its default value.
        ResetDefaults();

        foreach (XmlNode node in dataNode.ChildNodes)
        {
            subNode = node;

            if (subNode.Name == "TimeOffset")
            {
                timeOffset.Load(xmlFile, subNode);

                // Loading ends at TimeOffset, so any element after it is not read. SaveToXml
                // writes TimeOffset last, which keeps the two in step.
                return;
            }

            if (XmlUtils.TryToLoadBool(subNode, "IsActive", ref isActive))
                continue;

            if (XmlUtils.TryToLoadString(subNode, "DeviceName", ref deviceName))
                continue;

            if (XmlUtils.TryToLoadEnumAsInt(subNode, "RepeatType", typeof(StartTimeAction.RepeatSetting), out int enumType))
            {
                repeatType = (StartTimeAction.RepeatSetting)enumType;
                continue;
            }

            if (XmlUtils.TryToLoadBool(subNode, "UsingOutput", ref usingOutput))
                continue;

            if (XmlUtils.TryToLoadBool(subNode, "UsingInput", ref usingInput))
                continue;

            if (XmlUtils.TryToLoadEnumAsInt(subNode, "AutoStopAction", typeof(MTCAutoStopAction), out int actionType))
            {
                autoStopAction = (MTCAutoStopAction)actionType;
                continue;
            }

            // AutoStopDelay is accepted only within 0 to Int64.MaxValue.
            if (XmlUtils.TryToLoadInt64(subNode, "AutoStopDelay", 0, Int64.MaxValue, ref autoStopDelay))
                continue;
        }
    }

    #endregion
}
