/*
 * Appends timestamped text to log files under the local application data folder, and times code
 * sections with stopwatches keyed by an integer index. The sub path set through SetSubPath is
 * static, so it applies to every later Log call. MultiStopWatch adds each Start/Stop interval to a
 * running total for its index. MakeResult turns those totals into a report only once every
 * configured number of calls, and the Print, Log and Show methods send a report to the console, to
 * debug.txt or to a message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Text;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Enums;
using ReactiveUI;

namespace FenbeRa.Testing;

/// <summary>
/// All files go under LocalApplicationData/DALDARELLogger plus the shared sub path. Write failures
/// are printed to the console and never thrown.
/// </summary>
public class Logger
{
    /// <summary>
    /// Both Log overloads append this after the DALDARELLogger folder. When it is empty, logs go
    /// directly into that folder.
    /// </summary>
    private static string m_SubPath = string.Empty;

    public Logger()
    {
    }

    public static void Log(string name, string logMessage)
    {
        try
        {
            var dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            // If the special folder is missing, the path falls back to empty, so the log folder is
            // built from the root as "/DALDARELLogger/".
            if (Directory.Exists(dir) == false)
            {
                dir = string.Empty;
            }

            dir = dir + "/DALDARELLogger/" + m_SubPath;
            if (Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }

            // Decoding the UTF-8 bytes as ASCII turns every byte above 0x7F into '?', so non-ASCII
            // text becomes question marks. For example, "é" is two UTF-8 bytes and is written as
            // "??".
            var bytes = Encoding.UTF8.GetBytes(logMessage);
            var isoBytes = Encoding.Convert(Encoding.ASCII, Encoding.UTF8, bytes);
            logMessage = Encoding.ASCII.GetString(isoBytes);

            var log = new StreamWriter(dir + "/DALDARELLogger/" + name, true);
            try
            {
                var tempDateTime = System.DateTime.Now;
                // Each entry begins with the current local short date and short time joined by
                // '/', in the format of the current culture.
                log.Write(tempDateTime.ToShortDateString() + "/" + tempDateTime.ToShortTimeString() + "/");
                foreach (var line in logMessage)
                {
                    // A '\n' becomes the platform newline, so a multi-line message spans several
                    // lines, but only its first line carries the timestamp.
                    if (line == '\n')
                    {
                        //여러 줄의 log
                        log.WriteLine(string.Empty);
                    }
                    else
                    {
                        log.Write(line);
                    }
                }

                log.Flush();
            }
            finally
            {
                // The finally block closes the file even when a write throws. The outer catch then
                // prints the exception instead of letting it escape.
                log?.Dispose();
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception : " + ex.ToString());
        }
    }

    public static void Log(string logMessage)
    {
        try
        {
            var dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            if (Directory.Exists(dir) == false)
            {
                dir = string.Empty;
            }

            dir = dir + "/DALDARELLogger/" + m_SubPath;
            if (Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }

            var bytes = Encoding.UTF8.GetBytes(logMessage);
            var isoBytes = Encoding.Convert(Encoding.ASCII, Encoding.UTF8, bytes);
            logMessage = Encoding.ASCII.GetString(isoBytes);

            // Unlike the named overload, this one always appends to debug.txt in the sub path
            // folder. Every MultiStopWatch Log method writes here.
            var log = new StreamWriter(dir + "/" + "debug" + ".txt", true);
            try
            {
                var tempDateTime = System.DateTime.Now;
                log.Write(tempDateTime.ToShortDateString() + "/" + tempDateTime.ToShortTimeString() + "/");
                foreach (var line in logMessage)
                {
                    if (line == '\n')
                    {
                        //여러 줄의 log
                        log.WriteLine(string.Empty);
                    }
                    else
                    {
                        log.Write(line);
                    }
                }

                log.Flush();
            }
            finally
            {
                log?.Dispose();
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception : " + ex.ToString());
        }
    }

    public static void SetSubPath(string subPath)
    {
        m_SubPath = subPath;
    }
}

public class MultiStopWatch
{
    /// <summary>
    /// Report number written as the first line of each report. Only MakeResult advances it, and
    /// only when it emits a report.
    /// </summary>
    private int m_name;
    /// <summary>
    /// Counts MakeResult calls since the last emitted report. Both report builders reset it to
    /// zero.
    /// </summary>
    private int m_processCount;
    /// <summary>
    /// Number of MakeResult calls per report, and also the divisor for the averages.
    /// </summary>
    private int m_iterProcessCount = 1;

    private Dictionary<int, StopWatchMS> m_Dic = new Dictionary<int, StopWatchMS>();

    public MultiStopWatch()
    {
        m_iterProcessCount = 1;
        m_name = 0;
    }

    public MultiStopWatch(int iterProcessCount)
    {
        // Values below 1 are clamped, so a report is still emitted and the average never divides
        // by zero.
        if (iterProcessCount < 1)
        {
            iterProcessCount = 1;
        }

        m_iterProcessCount = iterProcessCount;
    }

    public void Start()
    {
        Start(0);
    }

    public void Stop()
    {
        Stop(0);
    }

    /// <summary>
    /// The first Start on an index creates its timer, and later Start/Stop pairs on that index keep
    /// adding to the same total.
    /// </summary>
    public void Start(int stopWatchIndex)
    {
        StopWatchMS mSWatch = null;
        if (m_Dic.Keys.Contains(stopWatchIndex))
        {
            mSWatch = m_Dic[stopWatchIndex];
        }
        else
        {
            mSWatch = new StopWatchMS();
            m_Dic.Add(stopWatchIndex, mSWatch);
        }

        mSWatch.StartTimer();
    }

    public void Stop(int stopWatchIndex)
    {
        if (m_Dic.Keys.Contains(stopWatchIndex) == false)
        {
            return;
        }

        m_Dic[stopWatchIndex].StopTimer();
    }

    public void PrintResults()
    {
        var result = MakeResult();
        if (result != string.Empty)
        {
            System.Console.WriteLine(result);
        }
    }

    public void PrintEndResults()
    {
        var result = MakeEndResult();
        if (result != string.Empty)
        {
            System.Console.WriteLine(result);
        }
    }

    /// <summary>
    /// The title and report are joined by '\n', which Logger writes as a line break.
    /// </summary>
    public void LogResults(string title)
    {
        var result = MakeResult();
        if (result != string.Empty)
        {
            Logger.Log(title + "\n" + result);
        }
    }

    public void LogResults()
    {
        var result = MakeResult();
        if (result != string.Empty)
        {
            Logger.Log(result);
        }
    }

    public void LogEndResults()
    {
        var result = MakeEndResult();
        if (result != string.Empty)
        {
            Logger.Log(result);
        }
    }

    public void ShowEndResults()
    {
        var messageBox = MsBox.Avalonia.MessageBoxManager
            .GetMessageBoxStandard(String.Empty, MakeEndResult(), ButtonEnum.Ok);

        // The box is shown asynchronously, so this method returns before the user closes it, and
        // the button result is not used.
        var task = ReactiveCommand.CreateFromTask(async () =>
        {
            var res = await messageBox.ShowAsync();
        });
        task.Execute().Subscribe();
    }

    private string MakeResult()
    {
        var result = string.Empty;
        // Example: with an iteration count of 3 and 30 ms accumulated on index 0, the first two
        // calls return empty. The third returns the header followed by "0 10 milliseconds." and
        // zeroes each total.
        m_processCount++;
        if (m_processCount == m_iterProcessCount)
        {
            m_processCount = 0;
            result = result + m_name + "\n";
            m_name++;
            foreach (var bro in m_Dic)
            {
                var name = bro.Key;
                var msWM = bro.Value;
                result = result + name + " " + ((double)msWM.GetElapsed() / m_iterProcessCount) + " milliseconds.\n";
                msWM.SetElapsed(0);
            }
        }

        return result;
    }

    private string MakeEndResult()
    {
        var result = string.Empty;
        // Unlike MakeResult, this reports raw totals without dividing. It keeps the totals, leaves
        // the report number unchanged and restarts the call count.
        m_processCount = 0;
        result = result + m_name + "\n";
        foreach (var bro in m_Dic)
        {
            var name = bro.Key;
            var msWM = bro.Value;
            result = result + name + " " + msWM.GetElapsed() + " milliseconds.\n";
        }

        return result;
    }

    private class StopWatchMS
    {
        private Stopwatch stopWatch;
        private long m_milliseconds;

        public StopWatchMS()
        {
            stopWatch = new Stopwatch();
        }

        public long GetElapsed()
        {
            return m_milliseconds;
        }

        public void SetElapsed(long mill)
        {
            m_milliseconds = mill;
            // Reset also stops the stopwatch, so after each stop the stopwatch measures only the
            // next interval.
            stopWatch.Reset();
        }

        public void StartTimer()
        {
            stopWatch.Start();
        }

        public void StopTimer()
        {
            // ElapsedMilliseconds is whole milliseconds, so each interval is truncated, and an
            // interval under 1 ms adds nothing.
            stopWatch.Stop();
            SetElapsed(GetElapsed() + stopWatch.ElapsedMilliseconds);
        }
    }
}
