/*
 * A static logger that stamps each message with the time and the level's initial, writes it to an
 * auto-flushed file, and keeps the latest lines in memory. CreateLogger stores the file name,
 * append mode and level mask, then opens the file and moves the state from Stopped to Running;
 * CloseLogger returns it to Stopped. Each level method bumps its counter and calls WriteLogMsg,
 * which can also echo the text to Trace or the Console. Opening, closing, writing and GetMessages
 * all run under lockObj.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FenbeRa.SystemUtils;
public class EZLogger
{
    public struct LogMessage
    {
        public Level level;
        public string message;

        public LogMessage(Level level, string message)
        {
            this.level = level;
            this.message = message;
        }
    }

    public enum State
    {
        Stopped,
        Running,
        Paused
    }

    /// <summary>
    /// Each value is a single bit, so levels combine into a mask; for example Warning | Error is
    /// 0x18, and All sets every bit.
    /// </summary>
    public enum Level : ushort
    {
        Debug = 0x01,
        Info = 0x02,
        Success = 0x04,
        Warning = 0x08,
        Error = 0x10,
        Fatal = 0x20,

        All = 0xFFFF
    }

    private static Func<System.DateTime> getCurrentTimeFunc;

    private static StreamWriter _logWriter = null;
    private static string _logFilename;
    private static bool _bAppend = true;
    /// <summary>
    /// Mask of the levels that get written; a message passes only if all of its bits are set here.
    /// </summary>
    private static Level _logLevels = Level.All;

    private static State _state = State.Stopped;
    private static uint _debugMessageCount = 0;
    private static uint _infoMessageCount = 0;
    private static uint _successMessageCount = 0;
    private static uint _warningMessageCount = 0;
    private static uint _errorMessageCount = 0;
    private static uint _fatalMessageCount = 0;
    private static object lockObj = new object();
    private static List<LogMessage> _logMessages = new List<LogMessage>();
    /// <summary>
    /// Cap on _logMessages; past it, the oldest lines are dropped from the front.
    /// </summary>
    private static int maxNumberOfLogMessages = 10000;
    /// <summary>
    /// Starts true, so messages count as available before the first GetMessages call; GetMessages
    /// clears it and each stored line sets it again.
    /// </summary>
    static bool _newMessagesArrived = true;

    static bool _debugTrace = false;
    static bool _consoleTrace = false;


    public EZLogger()
    {
    }

    /// <summary>
    /// Creates logger fo given name, 
    /// </summary>
    /// <param name="logFilename"></param>
    /// <param name="bAppend">whther to append or overwrite</param>
    /// <param name="logLevels"></param>
    /// <returns></returns>
    public static bool CreateLogger(string logFilename, bool bAppend, Level logLevels)
    {
        // These fields are kept even if opening fails, so a later CreateLogger(name, append)
        // reuses the level mask given here.
        _logFilename = logFilename;
        _bAppend = bAppend;
        _logLevels = logLevels;

        return TryOpenLogger();
    }

    /// <summary>
    /// The start-up's name for every level at once.
    /// </summary>
    public const Level LogAll = Level.All;

    /// <summary>
    /// Creates the logger and keeps the levels already set (all of them unless Levels was changed).
    /// </summary>
    public static bool CreateLogger(string logFilename, bool bAppend)
    {
        return CreateLogger(logFilename, bAppend, _logLevels);
    }

    public static bool CloseLogger()
    {
        return TryCloseLogger();
    }

    /// <summary>
    /// Gets set logging levels
    /// </summary>
    public static Level Levels
    {
        get { return _logLevels; }
        set { _logLevels = value; }
    }

    public static State LoggerState
    {
        get { return _state; }
    }

    public static Func<DateTime> GetCurrentTimeFunc { get { return getCurrentTimeFunc; } set { getCurrentTimeFunc = value; } }

    public static bool NewMessagesAvailable { get => _newMessagesArrived; }

    public static bool DebugTraceEnabled { get => _debugTrace; set => _debugTrace = value; }

    public static bool ConsoleTraceEnabled { get => _consoleTrace; set => _consoleTrace = value; }

    /// <summary>
    /// Returns the live list, not a copy; it changes as WriteLogMsg adds and trims lines, whereas
    /// GetMessages takes a copy under the lock.
    /// </summary>
    public static List<LogMessage> LogMessages => _logMessages;

    public static List<string> LogMessagesToStr
    {
        get
        {
            // Reads the list without taking lockObj and puts the level name in front of each
            // already formatted line.
            var l = new List<string>();
            foreach (var lm in _logMessages)
                l.Add($"{lm.level}  {lm.message}");
            return l;
        }

    }







    /// <summary>
    /// tries to create output strim by opening log file, and prepares writer
    /// </summary>
    /// <returns>returns true if logger is in operating state, where read/write acces operations could be done</returns>
    private static bool TryOpenLogger()
    {
        // Only a Stopped logger with a non-empty file name can open; any other case returns false
        // without touching the file.
        lock (lockObj)
        {
            //	check operating state
            if (LoggerState != State.Stopped)
                return false;

            //	try to create log file
            if (String.IsNullOrEmpty(_logFilename))
                return false;

            // Overwrite mode deletes the file first, so the existence check below then picks
            // CreateText; a failed delete returns false and leaves the state Stopped.
            if (_bAppend == false)
            {
                try
                {
                    System.IO.File.Delete(_logFilename);
                }
                catch (System.Exception e1)
                {
                    return false;
                }
            }

            // A missing file is created and an existing one is opened for appending; if either
            // fails, _logWriter is left null and the state stays Stopped.
            if (System.IO.File.Exists(_logFilename) == false)
                try
                {
                    _logWriter = System.IO.File.CreateText(_logFilename);
                }
                catch (System.Exception e1)
                {
                    _logWriter = null;
                    return false;
                }
            else
            {
                try
                {
                    _logWriter = System.IO.File.AppendText(_logFilename);
                }
                catch (System.Exception e1)
                {
                    _logWriter = null;
                    return false;
                }
            }


            //	logger is in operating state
            _logWriter.AutoFlush = true;
            // AutoFlush was set just above, so each WriteLine reaches the file at once.
            _state = State.Running;
            return true;
        }
    }

    /// <summary>
    /// tries to close log file
    /// </summary>
    /// <returns>returns true if logger is stopped, where read/write acces operations cannot be done</returns>
    private static bool TryCloseLogger()
    {
        // Only a Running logger is closed; if Close throws, false is returned and the state stays
        // Running.
        lock (lockObj)
        {
            //	check operating state
            if (_state != State.Running)
                return false;

            try
            {
                _logWriter.Close();
                _logWriter = null;
            }
            catch (System.Exception e1_1)
            {
                return false;
            }

            _state = State.Stopped;
            return true;
        }
    }





    //	LOG Messages
    /// <summary>
    /// The text to show or throw for a log message. The messages are written in English and no
    /// other language is loaded, so the text comes back as given.
    /// </summary>
    public static string Translate(string text)
    {
        return text;
    }

    public static bool Debug(string msg)
    {
        // The counter rises before WriteLogMsg runs, so the counters include messages that were
        // filtered out or sent while the logger was stopped; closing the logger does not reset
        // them.
        _debugMessageCount++;
        return WriteLogMsg(Level.Debug, msg);
    }

    public static bool Info(string msg, bool logAlsofunctionName)
    {
        // Seen from GetMyCallingMethod, frame 2 is the method that called Info, so that method's
        // "Type::Method" is put in front of the text.
        if (logAlsofunctionName)
            msg = $"{DebugUtils.GetMyCallingMethod()}  {msg}";
        return Info(msg);
    }

    public static bool Info(string msg)
    {
        _infoMessageCount++;
        return WriteLogMsg(Level.Info, msg);
    }

    public static bool LogFunctionNameInfo()
    {
        _infoMessageCount++;
        return WriteLogMsg(Level.Info, DebugUtils.GetMyCallingMethod());
    }


    public static bool Success(string msg)
    {
        _successMessageCount++;
        return WriteLogMsg(Level.Success, msg);
    }

    public static bool Warning(string msg)
    {
        _warningMessageCount++;
        return WriteLogMsg(Level.Warning, msg);
    }

    public static bool Error(string msg, bool logAlsofunctionName)
    {
        if (logAlsofunctionName)
            msg = $"{DebugUtils.GetMyCallingMethod()}  {msg}";
        return Error(msg);
    }

    public static bool Error(string msg)
    {
        _errorMessageCount++;
        return WriteLogMsg(Level.Error, msg);
    }

    public static bool Fatal(string msg)
    {
        _fatalMessageCount++;
        return WriteLogMsg(Level.Fatal, msg);
    }



    /// <summary>
    /// Adds the counter of each level whose bit is set in the mask; Warning | Error gives the
    /// warning count plus the error count, and Level.All gives the total of all six.
    /// </summary>
    public static uint GetMessageCount(Level levelMask)
    {
        uint res = 0;

        if ((levelMask & Level.Debug) != 0)
            res += _debugMessageCount;

        if ((levelMask & Level.Info) != 0)
            res += _infoMessageCount;

        if ((levelMask & Level.Success) != 0)
            res += _successMessageCount;

        if ((levelMask & Level.Warning) != 0)
            res += _warningMessageCount;

        if ((levelMask & Level.Error) != 0)
            res += _errorMessageCount;

        if ((levelMask & Level.Fatal) != 0)
            res += _fatalMessageCount;

        return res;
    }

    public static LogMessage[] GetMessages()
    {
        lock (lockObj)
        {
            // Copies the list into a new array under the lock, so the caller gets a snapshot that
            // later writes cannot change.
            var arr = new LogMessage[_logMessages.Count];
            _logMessages.CopyTo(arr);
            _newMessagesArrived = false;
            return arr;
        }
    }


    private static bool WriteLogMsg(Level level, string msg)
    {
        lock (lockObj)
        {
            // The Trace and Console echo happens before the state checks, so the raw text is
            // printed even when nothing goes to the file.
            if (_debugTrace == true)
                System.Diagnostics.Trace.WriteLine(msg);

            if (_consoleTrace == true)
                Console.WriteLine(msg);

            // Stopped returns false, while Paused or a level outside the mask returns true without
            // storing anything, so true means the message was accepted, not that it was written.
            if (LoggerState == State.Stopped)
                return false;

            if (LoggerState == State.Paused || (_logLevels & level) != level)
                return true;

            // Format output


            System.DateTime t = DateTime.Now;
            if (GetCurrentTimeFunc != null)
                t = GetCurrentTimeFunc();
            // The line is the timestamp, the first letter of the level name (Debug gives D,
            // Warning gives W) and the message, separated by single spaces.
            string line = string.Format("{0} {1} {2}", t.ToString("dd/MM/yyyy HH:mm:ss.fff"), level.ToString().Substring(0, 1), msg);
            _logMessages.Add(new LogMessage(level, line));
            while (_logMessages.Count > maxNumberOfLogMessages)
                _logMessages.RemoveAt(0);
            _newMessagesArrived = true;
            _logWriter.WriteLine(line);
            return true;
        }
    }
}
