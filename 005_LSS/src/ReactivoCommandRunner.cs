/*
 * Sends a project's enabled Reactivo commands to a device through a ReactivoClient, one trigger
 * group at a time, and hands each reply's result to ProcessTrigger for every command in the group.
 * Start creates the client and Shutdown disposes it. CollectCommands is polled with the current
 * ticks and advances the send, wait and retry state kept in the fields. Once every group has been
 * answered or given up, the groups are rebuilt from the project and the cycle starts again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

public sealed class ReactivoCommandRunner : ReactivoTriggerTracker
{
    /// <summary>
    /// Enabled commands sharing one TriggerIndex, sent as a single request.
    /// </summary>
    private sealed class CommandGroup
    {
        public APP_INFO_TYPE InfoType;
        public List<ReactivoTrigger> Commands;
        public int TriggerIndex;
    };



    ReactivoClient Client;
    List<CommandGroup> Triggers = null;
    /// <summary>
    /// Index of the next group in Triggers to send; curSendingTrigger is the group still waiting
    /// for a reply.
    /// </summary>
    int TriggerSendIndex = 0; 
    CommandGroup curSendingTrigger = null;
    long lastCommandTicks;
    int sendingTimeOutCount;
    /// <summary>
    /// Local port for trigger sends; replaced by the port carried in a SET_REMOTE_PORT reply.
    /// </summary>
    int OurPort = 9765;
    long lastSendingTicks;


    public ReactivoCommandRunner()
    {
    }

    public override void Start()
    {
        Client = new ReactivoClient();
    }

    public override void Shutdown()
    {
        if(Client != null)
        {
            Client.Dispose();
            Client = null;
        }

    }

    public override void Initialize()
    {
        OurPort = 9765; // default port
        Triggers = null;
        TriggerSendIndex = 0;
        curSendingTrigger = null;
        lastCommandTicks = 0;
        sendingTimeOutCount = 0;
        lastSendingTicks = 0;
    }

    /// <summary>
    /// Each call reads at most one reply and sends at most one packet: either a resend of the
    /// waiting group or, when nothing is waiting, the next group.
    /// </summary>
    public override void CollectCommands(ref List<CommandBase2> invQueue, long ticksNow, IPAddress outIP, uint outPort, ReactivoDevice projData)
    {
        if (Client == null)
            return;
        if (outIP == null)
            return;
        if (projData == null)
            return;
        // Rebuilds on first use, or when all groups are sent and none awaits a reply. With no
        // enabled commands this rebuilds on every call.
        if ((Triggers == null) || (TriggerSendIndex >= Triggers.Count && curSendingTrigger==null))
        {
            BuildTriggers(projData);
            TriggerSendIndex = 0;
        }
        if (Triggers.Count == 0)
            return;
       
        {
            byte[] Data;
            APP_INFO_TYPE type;
            {
                bool r = Client.TryReceiveAppInfoReply(out type, out Data);
                if (r)
                {
                    // A reply of another type, or one arriving while nothing is pending, is read
                    // and dropped.
                    if ((curSendingTrigger != null) && (type == curSendingTrigger.InfoType))
                    {
                        // the answer is here, so we have finished processing this trigger
                        if (type == APP_INFO_TYPE.SET_REMOTE_PORT)
                        {
                            // The port is read from the first two bytes in machine byte order; a
                            // shorter reply or a port of 0 falls back to 9765.
                            OurPort = (Data.Length >= 2) ? BitConverter.ToUInt16(Data, 0) : 0;
                            if(OurPort<=0)
                                OurPort = 9765;
                        }
                        else if (type == APP_INFO_TYPE.TRIGGER_REACTIVO)
                        {
                            int res = (Data.Length > 2) ? Data[2] : 0; // execution result.
                            foreach (ReactivoTrigger c in curSendingTrigger.Commands)
                            {
                                ProcessTrigger(ref invQueue, c, res);
                            }
                        }
                        curSendingTrigger = null; 
                        sendingTimeOutCount = 0; 
                    }
                }
            }
            // A group sent at 0 and never answered is resent at about 500, 1000 and 1500 ticks. It
            // is dropped at about 2000, so up to four sends in all.
            if( (curSendingTrigger!=null) && ((ticksNow-lastCommandTicks)>500) ) //no reply from reactivo within 500 ms
            {
                // timeout.
                sendingTimeOutCount++;
                if (sendingTimeOutCount > 3)
                {
                    // timeout to many times - give up
                    curSendingTrigger = null; 
                    sendingTimeOutCount = 0; 
                }
                else
                {
                    DoSendTrigger(outIP, outPort, curSendingTrigger);
                    lastCommandTicks = ticksNow;
                }
            }
            if((curSendingTrigger==null) && (TriggerSendIndex<Triggers.Count))
            {
                // New groups go out at least 100 ticks apart; resends leave lastSendingTicks
                // unchanged.
                if(ticksNow-lastSendingTicks>=100)
                {
                    var toSend = Triggers[TriggerSendIndex];
                    TriggerSendIndex++;
                    DoSendTrigger(outIP, outPort, toSend); //toSend is now curSending Trigger! - since we send it.
                    curSendingTrigger = toSend;
                    lastCommandTicks = ticksNow;
                    sendingTimeOutCount = 0;
                    lastSendingTicks = ticksNow;

                }
                
            }
        }
    }

    public override bool IsActive()
    {
        return true;
    }

    public void OnTick(IPAddress destIP, long ticksNow)
    { }
    private void DoSendTrigger(IPAddress outIP, uint outPort, CommandGroup Trigger)
    {
        // SET_REMOTE_PORT is sent from the fixed port 9765. Triggers are sent from OurPort with
        // payload {1, TriggerIndex}, where the cast keeps only the index's low 8 bits.
        if(Trigger.InfoType== APP_INFO_TYPE.SET_REMOTE_PORT)
            Client.SendAppInfo(outIP, 9765, outPort,APP_INFO_TYPE.SET_REMOTE_PORT);
        else 
            Client.SendAppInfo(outIP, OurPort,outPort, APP_INFO_TYPE.TRIGGER_REACTIVO,new byte[] { 1, (byte)Trigger.TriggerIndex });
    }

    private void BuildTriggers(ReactivoDevice projData)
    {
        // Groups follow the order of each index's first enabled command. For example, indices 3,
        // 5, 3 give group 3 with the first and third commands, then group 5 with the second.
        Triggers=new List<CommandGroup>();
        foreach(var t in projData.ReactivoCommands)
        {
            if (!t.IsEnabled) continue;
            bool Found = false;
            foreach (var tr in Triggers)
            {
                if (tr.TriggerIndex == t.TriggerIndex)
                {
                    tr.Commands.Add(t);
                    Found = true;
                    break;
                }
            }
            if(!Found)
            {
                Triggers.Add(new CommandGroup { InfoType = APP_INFO_TYPE.TRIGGER_REACTIVO, TriggerIndex=t.TriggerIndex, Commands=new List<ReactivoTrigger> { t } });
            }
        }
    }

}
