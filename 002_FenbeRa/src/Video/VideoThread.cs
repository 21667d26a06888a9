/*
 * Runs video commands on one background thread. ExecuteCommand adds a VHCommand to a static list,
 * and the thread takes commands off that list and runs each against one shared VideoPanelMethods
 * instance. It records Result and TextResult on the command, then removes it, and a caller that
 * waits polls until its command is gone. Start must run before commands are accepted. Close sets
 * the shared state to Stopped and blocks until the loop exits and FinalizeExecutions has run.
 */
using System;
using FenbeRa.SystemUtils;
using System.Threading;
using FenbeRa.Video;

namespace FenbeRa.Video
{
    public class SetSpeed : VHCommand
    {
        /// <summary>
        /// The speed is handed to the player unchanged; no range check is made here.
        /// </summary>
        double sp;
        public SetSpeed(uint videoID, double speed) : base(videoID) { this.sp = speed; }
        internal override void ExecuteMethod(VideoPanelMethods vm)
        {
            var player = GetPlayer(vm);
            // The player is step-paused first and only then given the new speed.
            player.StepPause();
            player.SetSpeed(sp);
        }
    }

    public class Stop : VHCommand
    {
        public Stop(uint videoID) : base(videoID) { }
        internal override void ExecuteMethod(VideoPanelMethods vm)
        {
            GetPlayer(vm).Stop();
        }
    }

    /// <summary>
    /// Base command: the video thread calls ExecuteMethod and reports the outcome through Result
    /// and TextResult, so a subclass signals failure by throwing.
    /// </summary>
    public class VHCommand
    {
        /// <summary>
        /// Defaults to true, so ExecuteCommand blocks until the thread has removed the command
        /// unless a caller clears it.
        /// </summary>
        bool waitForCommandFinish = true;
        uint probeId = 0;
        /// <summary>
        /// Stays null until the thread runs the command, then becomes true on success or false when
        /// an exception was caught; it can still be null if the thread died first.
        /// </summary>
        bool? result = null;
        string strResult = string.Empty;

        public VHCommand() { WaitForCommandFinish = true; VideoID = 0; }
        public VHCommand(uint videoID) { WaitForCommandFinish = true; VideoID = videoID; }

        public bool WaitForCommandFinish { get { return waitForCommandFinish; } set { waitForCommandFinish = value; } }
        public uint VideoID { get { return probeId; } set { probeId = value; } }
        public bool? Result { get { return result; } set { result = value; } }
        public string TextResult { get { return strResult; } set { strResult = value; } }

        internal virtual void ExecuteFunctionVideo(VideoPanelMethods vm) { }
        /// <summary>
        /// The default passes the same panel object to Execute and then to Operation, so a subclass
        /// that overrides either one runs in that order.
        /// </summary>
        internal virtual void ExecuteMethod(VideoPanelMethods vm) { Execute(vm); Operation(vm); }
        /// <summary>
        /// The command forms of the other versions (Play, Pause, OpenVideo, CloseVideo...); the
        /// thread reaches them through ExecuteMethod.
        /// </summary>
        internal virtual void Execute(VideoContext vhReferences) { }
        internal virtual void Operation(VideoAPI context) { }
        internal VideoPlayer GetVHObjectFromReference(VideoContext vhReferences) { return GetPlayer(vhReferences); }
        internal virtual void ExecuteAsyncCommands(VideoPanelMethods vm) { }
        /// <summary>
        /// A failed lookup throws VHCommandException, which the thread turns into Result false with
        /// the exception text in TextResult.
        /// </summary>
        internal virtual VideoPlayer GetPlayer(VideoPanelMethods probe)
        {
            VideoPlayer prb;
            if (!probe.GetVideoPlayer(VideoID, out prb))
                throw new VHCommandException("Invalid candidateId(-1)");
            return prb;
        }
    }

    /// <summary>
    /// Thread for sending commands to application to control Video Player
    /// </summary>
    public class VideoThread
    {
        enum ThreadStates
        {
            Started = 0,
            Stopped = 1
        }

        /// <summary>
        /// Null until Start; its null check is what makes a second Start call return early.
        /// </summary>
        static SafeThread td = null;
        static ThreadStates ts = ThreadStates.Stopped;
        static object lck = new object();
        /// <summary>
        /// Shared queue of pending commands, guarded by vmCmdTransfer, while the run state ts is
        /// guarded by lck.
        /// </summary>
        static EnhancedList<VHCommand> commandList = new EnhancedList<VHCommand>();
        static VideoPanelMethods vpMethods = new VideoPanelMethods();
        static object vmCmdTransfer = new object();

        /// <summary>
        /// Returns the SafeThread wrapper itself, not lck or vmCmdTransfer, and is null before
        /// Start.
        /// </summary>
        public static object LockObject { get { return td; } }

        public static void Start()
        {
            if (td != null)
                return;

            td = new SafeThread(VideoHandlingFunction);
            td.Thread.Name = "Video thread";
            td.Thread.Priority = ThreadPriority.Normal;
            // The state is set to Started before the thread starts, so the loop's first stop check
            // does not exit at once.
            ts = ThreadStates.Started;
            td.Thread.Start();
        }

        public static void Close()
        {
            EZLogger.Error("Closing video thread..");
            lock (lck)
            {
                ts = ThreadStates.Stopped;
            }

            // Sleeps 100 ms, then waits up to 50 ms for the thread to exit, and repeats until it
            // has.
            do
                Thread.Sleep(100);
            while (!td.Thread.Join(50));

            if (td.Thread.ThreadState == System.Threading.ThreadState.Running)
            {
                td.Thread.Abort();
                EZLogger.Error("Video thread closed abruptly..");
            }
        }

        public static bool ExecuteCommand(VHCommand cmd)
        {
            lock (lck)
            {
                // False means only that the thread is not running; a command that ran and failed
                // still yields true, so callers check cmd.Result.
                if (ts != ThreadStates.Started) return false;
            }

            lock (vmCmdTransfer)
            {
                // Blocks while the thread is draining the list, because the thread holds
                // vmCmdTransfer for the whole batch.
                commandList.Add(cmd);
            }

            if (!cmd.WaitForCommandFinish)
                return true;

            do
            {
                lock (vmCmdTransfer)
                {
                    // The thread removes a command only after setting its Result, so once it is
                    // gone the outcome can be read.
                    if (!commandList.Contains(cmd)) return true;
                }
                Thread.Sleep(10);
            } while (td.Thread.IsAlive);
            EZLogger.Error("Video thread closed while waiting for command execution end");
            
            return true;
        }

        private static void VideoHandlingFunction()
        {
            EZLogger.Error(" Video thread.");
            try
            {
                while (true)
                {
                    // The stop flag is checked once per pass, so Close takes effect only after the
                    // current batch and async step finish.
                    lock (lck)
                    {
                        if (ts == ThreadStates.Stopped)
                            break;
                    }

                    lock (vmCmdTransfer)
                    {
                        // Every queued command is run in this pass, and each one is run and then
                        // removed at LastItemIndex, so an exception from one command does not
                        // block those after it.
                        while (commandList.Count > 0)
                        {
                            try
                            {
                                commandList.LastItem.ExecuteMethod(vpMethods);
                                commandList.LastItem.Result = true;
                            }
                            catch (VHCommandException e)
                            {
                                EZLogger.Error(e.ToString());
                                commandList.LastItem.Result = false;
                                commandList.LastItem.TextResult = e.ToString();
                            }
                            catch (Exception e)
                            {
                                EZLogger.Error("  Error while executing command:");
                                EZLogger.Error(e.ToString());
                                commandList.LastItem.Result = false;
                                commandList.LastItem.TextResult = e.ToString();
                            }

                            commandList.RemoveAt(commandList.LastItemIndex);
                        }

                        // Runs under vmCmdTransfer too, so new commands wait until it returns.
                        vpMethods.ExecuteAsyncCommands();

                    }
                    // On the Win32Windows platform the thread spins between passes; elsewhere it
                    // sleeps 1 ms.
                    if (PlatformID.Win32Windows == Environment.OSVersion.Platform)
                        Thread.SpinWait(10000);
                    else
                        Thread.Sleep(1);
                }
            }
            catch (Exception e)
            {
                // An exception that escapes the per-command handlers ends the loop, but the code
                // after the catch still finalizes.
                EZLogger.Error("Loop final exception:" + e.ToString());
            }
            vpMethods.FinalizeExecutions();
            EZLogger.Error(" Video thread closed");
        }
    }

    public struct VideoInfo
    {
        uint width;
        uint height;
        long position;
        double speed;
        double frameRate;
        long framesCount;
        long duration;
        string filePath;

        public VideoInfo()
        {
            width = 0;
            height = 0;
            position = 0;
            // Speed starts at 1 while every other number starts at zero.
            speed = 1;
            frameRate = 0;
            framesCount = 0;
            duration = 0;
            filePath = string.Empty;
        }

        public uint Width { readonly get { return width; } set { width = value; } }
        public uint Height { readonly get { return height; } set { height = value; } }
        public Int64 Position { readonly get { return position; } set { position = value; } }
        public double Speed { readonly get { return speed; } set { speed = value; } }
        public double FrameRate { readonly get { return frameRate; } set { frameRate = value; } }
        public Int64 FramesCount { readonly get { return framesCount; } set { framesCount = value; } }
        public Int64 Duration { readonly get { return duration; } set { duration = value; } }
        public string FilePath { readonly get { return filePath; } set { filePath = value; } }
        /// <summary>
        /// Milliseconds per frame when FrameRate is in frames per second: 25 gives 1000 / 25 = 40.
        /// A zero rate gives double.MaxValue instead of dividing by zero.
        /// </summary>
        public double FrameDuration { get { return (FrameRate == 0.0) ? double.MaxValue : 1000.0 / FrameRate; } }
    }
}
