#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using FenbeRa;
using FenbeRa.DebugHelp;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Exceptions;
using ReactiveUI;

namespace LSS.ExceptionHandler
{
        /// <summary>
        /// Static-only entry points; the class keeps no instance state, and all shared state lives
        /// in the two static fields below.
        /// </summary>
        public sealed class LSSUnhandledExceptionHandler
        {
                /// <summary>
                /// Set by TestCrash and read only by HandleExceptionMac, which prefixes the macOS
                /// report with a test-crash banner; nothing resets it, so every later macOS report
                /// in the same process carries the banner too.
                /// </summary>
                static bool _bTestCrash = false;
                /// <summary>
                /// Initialised with the current thread only on Windows; WriteCrashDumpAndExit reads
                /// its ChildThreadException when building the report.
                /// </summary>
                static UnhandledExceptionHandler ueh = new UnhandledExceptionHandler();

                /// <summary>
                /// Triggers a NullReferenceException to exercise the installed handlers: the flag
                /// is set first so the report is marked, then writing Name through a null reference
                /// throws before the later lines run.
                /// </summary>
                public static void TestCrash()
                {
                        _bTestCrash = true;
                        string test = "---TestCrash---";
                        Trace.WriteLine(test);
                        Show show = null;
                        show.Name = "abc";
                        String n = show.Name;
                        n = n == null ? "" : n;
                        Console.WriteLine(n);
                }

                // The name the AppStartup Main calls.
                public static void RegisterHandlers() => RegisterExceptionHandlers();

                // The names the exception observer and the rename actions call (their repeats,
                // ObservableExceptionHandler.cs and RenameShowAction.2.cs, call WriteCrashDumpAndExit
                // and TestCrash there).
                public static void WriteMiniDumpReport(Exception ex) => WriteCrashDumpAndExit(ex);

                public static void RunTestCrash() => TestCrash();

                /// <summary>
                /// Configures unhandled exception logging and so on
                /// </summary>
                public static void RegisterExceptionHandlers()
                {
                        // The platform check picks one set of hooks; on any other platform, such
                        // as Linux, nothing is registered and unhandled exceptions get the
                        // runtime's default behaviour.
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                                // ReactiveUI sends errors that observable pipelines leave
                                // unhandled to RxApp.DefaultExceptionHandler, so this routes them
                                // to ObservableExceptionHandler.
                                RxApp.DefaultExceptionHandler = new ObservableExceptionHandler();
                                // WriteCrashDumpAndExit is passed to ueh as a delegate together
                                // with the thread that calls RegisterExceptionHandlers.
                                ueh.Init(System.Threading.Thread.CurrentThread, WriteCrashDumpAndExit);
                        }
                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                        {
                                // Process-wide hook for exceptions no catch handles on any thread;
                                // the runtime terminates after the handlers run, so
                                // HandleExceptionMac is the last work done on this path.
                                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                                // Fires when a faulted Task is collected by the garbage collector
                                // without its exception ever being read.
                                System.Threading.Tasks.TaskScheduler.UnobservedTaskException += new EventHandler<System.Threading.Tasks.UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
                        }
                }

                private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
                {
                        // ExceptionObject is typed object, so it is cast to Exception before being
                        // passed on with a label naming the source event.
                        Exception ex = (Exception)e.ExceptionObject;
                        HandleExceptionMac("UnhandledException", ex);
                }

                private static void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
                {
                        HandleExceptionMac("UnobservedTaskException", e.Exception);
                        // Marking the exception observed after the report is written stops the
                        // runtime from escalating it, so the app keeps running on this path.
                        e.SetObserved();
                }

                /// <summary>
                /// Builds the macOS crash bundle: creates the crash folder and a timestamped
                /// subfolder, writes Log.txt, saves the workspace, writes CrashLog.txt, zips the
                /// two text files and uploads the zip. Unlike the Windows path it neither deletes
                /// the zip nor exits the process.
                /// </summary>
                static void HandleExceptionMac(string sourceFrom, Exception ex)
                {
                        // Flags the application context that a crash occurred before any file
                        // work, so the flag is set even if a later step throws.
                        ApplicationController.GetInstance().Context.DetectException = true;

                        string product_short_name = ApplicationController.GetInstance().Context.Info.ShortProductName;
                        // Spaces are stripped so the product name can form part of the zip file
                        // name, e.g. "Short Name" becomes "ShortName".
                        product_short_name = product_short_name.Replace(" ", "");

                        string path = ApplicationController.GetInstance().Context.Paths.CrashDirectoryPath;

                        if (!Directory.Exists(path))
                                Directory.CreateDirectory(path);

                        // Subfolder named after the current local time to the second, joined with
                        // forward slashes since this runs on macOS; two crashes within the same
                        // second share one folder.
                        string op = path + "/" + DateTime.Now.ToString("yyyyMMdd__HH_mm_ss");
                        if (!Directory.Exists(op))
                                Directory.CreateDirectory(op);

                        // The zip name repeats the timestamp after the product name and sits
                        // inside the subfolder, e.g. ShortName_<timestamp>DumpCrashFile.zip.
                        string dumpFile = op + "/" + product_short_name + "_" + DateTime.Now.ToString("yyyyMMdd__HH_mm_ss") + "DumpCrashFile.zip";

                        string logFile = op + "/Log.txt";
                        string crashLog = op + "/CrashLog.txt";

                        // The logger's lines are written first, so Log.txt exists even if a
                        // workspace save below throws.
                        File.WriteAllLines(logFile, EZLogger.LogMessagesToStr);
                        // The workspace is saved twice: once to the configured crash workspace
                        // path, then as crash_workspace.ls4 in the timestamped folder; neither
                        // copy is added to the zip.
                        var processor = new SaveWorkspaceAction(ApplicationController.GetInstance().Context.Paths.CrashWorkspaceFile, true);
                        processor.Execute(ApplicationController.GetInstance().Context);

                        string ws_file = op + "/crash_workspace.ls4";
                        processor = new SaveWorkspaceAction(ws_file, true);
                        processor.Execute(ApplicationController.GetInstance().Context);

                        string details = "";
                        if (_bTestCrash)
                        {
                                details += "------- TEST CRASH -------\n";
                        }

                        details += "AppController.Instance.Context.Paths.CrashWorkspaceFile: " + ApplicationController.GetInstance().Context.Paths.CrashWorkspaceFile + "\n";
                        details += "DALDAREL version: " + ApplicationController.GetInstance().Context.Info.ProductVersion + "\n";
                        details += "Time: " + DateTime.Now.ToString() + "\n";
                        details += "Operating System: " + RuntimeInformation.OSDescription + "\n";
                        details += $"OS Architecture: {RuntimeInformation.OSArchitecture}\n";
                        details += $"Process Architecture: {RuntimeInformation.ProcessArchitecture}\n";
                        // CPU brand string from sysctl; RunCLICommand returns its raw output,
                        // trailing newline included, or an empty string if bash cannot be started.
                        details += "CPU Info:" + RunCLICommand("sysctl -n machdep.cpu.brand_string") + "\n";
                        details += "Used and Machine ID: " + SystemIdentity.GetBooth() + "\n";
                        details += "Session ID: " + SystemIdentity.GetMemBooth() + "\n";
                        details += $"Processor Count: {Environment.ProcessorCount}\n";
                        details += $"Is 64-bit OS: {Environment.Is64BitOperatingSystem}\n";
                        details += "Framework Description: " + RuntimeInformation.FrameworkDescription + "\n";
                        details += "Machine Name: " + Environment.MachineName + "\n";
                        details += "User Domain Name: " + Environment.UserDomainName + "\n";
                        details += "User Name: " + Environment.UserName + "\n";
                        details += "GC.GetTotalMemory(false): " + GC.GetTotalMemory(false) + "\n";
                        details += "Memory Usage: " + FormatBytes(Process.GetCurrentProcess().WorkingSet64) + "\n";
                        // sysctl prints a line such as "hw.memsize: 17179869184"; removing the
                        // label and spaces leaves the byte count (long.Parse accepts the trailing
                        // newline), which FormatBytes turns into " 16384.00 MB".
                        details += "System Memory Info: " + FormatBytes(long.Parse(RunCLICommand("sysctl hw.memsize").Replace("hw.memsize:", "").Replace(" ", ""))) + "\n";
                        details += "System Uptime: " + RunCLICommand("uptime") + "\n";
                        // Only the message and stack trace of the outer exception are recorded
                        // here; the detailed ExceptionToString dump is used by the Windows path
                        // only.
                        details += $"{sourceFrom}: {ex.Message}\n\n{ex.StackTrace}\n";
                        File.WriteAllText(crashLog, details);

                        Console.WriteLine("A crash has been logged to " + crashLog);

                        // The zip holds just Log.txt and CrashLog.txt; disposing the archive
                        // writes its central directory, so it must happen before the upload reads
                        // the file.
                        var zip = ZipFile.Open(dumpFile, ZipArchiveMode.Create);
                        List<string> filesToAdd = new List<string> { logFile, crashLog };
                        foreach (var file in filesToAdd)
                        {
                                zip.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Optimal);
                        }
                        zip.Dispose();
                        // The upload runs on the calling thread with no surrounding try, so an
                        // exception from UploadCrashLog propagates out of this handler.
                        UploadCrashLog(dumpFile);
                }

                /// <summary>
                /// Runs a command line through bash -c and returns everything it wrote to standard
                /// output. The command is wrapped in double quotes, so it must not contain double
                /// quotes itself.
                /// </summary>
                private static string RunCLICommand(string command)
                {
                        try
                        {
                                var process = new Process
                                {
                                        StartInfo = new ProcessStartInfo
                                        {
                                                FileName = @"/bin/bash", // Use "bash" instead of "zsh"
                                                Arguments = "-c \"" + command + "\"",
                                                RedirectStandardOutput = true,
                                                UseShellExecute = false,
                                                CreateNoWindow = true,
                                        }
                                };

                                process.Start();
                                // Reading standard output to the end before WaitForExit keeps the
                                // child from blocking on a full pipe, which would otherwise stall
                                // both processes.
                                string output = process.StandardOutput.ReadToEnd();
                                process.WaitForExit();
                                return output;
                        }
                        catch
                        {
                                // Any failure, such as bash not starting, yields an empty string
                                // so report building continues.
                                return "";
                        }
                }

                /// <summary>
                /// Converts bytes to mebibytes with two decimals and a leading space, e.g.
                /// 1,572,864 bytes / 1,048,576 gives " 1.50 MB".
                /// </summary>
                private static string FormatBytes(long bytes)
                {
                        double megabytes = bytes / (1024.0 * 1024.0);
                        return $" {megabytes:F2} MB";
                }

                /// <summary>
                /// Handling unhandled exception. Log the crash and generate the zipped exception log.
                /// </summary>
                /// <param name="ex"></param>
                public static void WriteCrashDumpAndExit(Exception ex)
                {
                        // Sets the crash flag before any file work, as the macOS path does, then
                        // builds the same folder layout with backslash separators plus a Mini.dmp,
                        // and finishes by terminating the process.
                        ApplicationController.GetInstance().Context.DetectException = true;

                        string path = ApplicationController.GetInstance().Context.Paths.CrashDirectoryPath;

                        if (!Directory.Exists(path))
                                Directory.CreateDirectory(path);

                        // creating a new folder.

                        DateTime time = DateTime.Now;
                        StringBuilder sb;

                        // The folder name takes a fresh DateTime.Now rather than time above, so it
                        // and the Time line in CrashLog.txt can differ by a second.
                        string dumpDirName = path + "\\" + DateTime.Now.ToString("yyyyMMdd__HH_mm_ss");
                        if (!Directory.Exists(dumpDirName))
                                Directory.CreateDirectory(dumpDirName);

                        string product_short_name = ApplicationController.GetInstance().Context.Info.ShortProductName;
                        product_short_name = product_short_name.Replace(" ", "");

                        // Mini.dmp, Log.txt and CrashLog.txt all go into the zip below;
                        // crash_workspace.ls4 stays only in the folder.
                        string dumpMDPFileName = dumpDirName + "\\Mini.dmp";
                        string dumpFile = dumpDirName + "\\" + product_short_name + "_" + DateTime.Now.ToString("yyyyMMdd__HH_mm_ss") + "DumpCrashFile.zip";

                        string logFile = dumpDirName + "\\Log.txt";
                        string crashLog = dumpDirName + "\\CrashLog.txt";
                        string workspaceFile = dumpDirName + "\\crash_workspace.ls4";
                        // The log write and both workspace saves sit outside any try, so if one of
                        // them throws, no dump or report is produced.
                        File.WriteAllLines(logFile, EZLogger.LogMessagesToStr);
                        var processor = new SaveWorkspaceAction(ApplicationController.GetInstance().Context.Paths.CrashWorkspaceFile, true);
                        processor.Execute(ApplicationController.GetInstance().Context);

                        processor = new SaveWorkspaceAction(workspaceFile, true);
                        processor.Execute(ApplicationController.GetInstance().Context);

                        // create all the files to zip.

                        try
                        {
                                Directory.CreateDirectory(path);  // if crash wrote some corrupt data to disk that prevents Minidump to create the file.
                                // Minidump failures are swallowed so the text report still gets
                                // written; without Mini.dmp, however, the zip step below throws
                                // and the upload is skipped.
                                MiniDump.MiniDumpToFile(dumpMDPFileName);
                        }
                        catch (Exception)
                        {
                        }

                        SystemIdentity.ExportException(ex);

                        sb = new StringBuilder(1000);
                        sb.AppendLine("DALDAREL version: " + ApplicationController.GetInstance().Context.Info.ProductVersion);
                        sb.AppendLine("OS Version:" + Environment.OSVersion);

                        // WMI query of Win32_VideoController; one line is added per adapter whose
                        // Description property exists, so a machine with two adapters gets two
                        // lines.
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
                        foreach (ManagementObject response in searcher.Get())
                        {
                                PropertyData pd = response.Properties["Description"];
                                if (pd != null)
                                        sb.AppendLine("Graphic card:" + pd.Value);
                        }

                        string sProcessorID = "";
                        try
                        {
                                ManagementObjectCollection searchPID = null;

                                // The loop overwrites sProcessorID, so with several processors the
                                // last one's ID is kept, and any WMI failure leaves it empty.
                                ManagementObjectSearcher searchProcessorID = new ManagementObjectSearcher("Select * From Win32_processor");

                                searchPID = searchProcessorID.Get();

                                foreach (ManagementObject mo in searchPID)
                                {
                                        sProcessorID = (mo["ProcessorID"].ToString());
                                }
                        }
                        catch (Exception)
                        {
                        }

                        sb.AppendLine("Processor ID: " + sProcessorID);
                        sb.AppendLine("Used and Machine ID: " + SystemIdentity.GetBooth());
                        sb.AppendLine("Session ID: " + SystemIdentity.GetMemBooth());
                        sb.AppendLine("Time: " + time.ToString());

                        // Disposed in finally because Process wraps an OS handle, even if reading
                        // the memory size throws.
                        Process currentProcess = Process.GetCurrentProcess();
                        try
                        {
                                long totalMemory = currentProcess.PrivateMemorySize64;
                                // Integer division truncates, e.g. 5,000,000 B gives 4882 KB then
                                // 4 MB, while the exact byte count is printed in parentheses.
                                long totalMemoryInMB = totalMemory / 1024 / 1024;

                                sb.AppendLine(
                                        $"Process PrivateMemorySize64: {totalMemoryInMB.ToString()} MB " +
                                        $"({totalMemory.ToString()} B)"
                                        );
                        }
                        finally
                        {
                                currentProcess.Dispose();
                        }

                        sb.AppendLine("GC.GetTotalMemory(false): " + GC.GetTotalMemory(false));

                        // When ueh has recorded an exception from another thread, it is written
                        // first under its own heading and the exception passed in follows under a
                        // second heading.
                        if (ueh.ChildThreadException != null)
                        {
                                sb.AppendLine("***Child Exception***");
                                ExceptionToString(ueh.ChildThreadException, sb);
                                sb.AppendLine();
                                sb.AppendLine("***Normal Exception***");
                        }

                        // A null ex skips the exception section, leaving only the child-thread
                        // details if there are any.
                        if (ex != null)
                                ExceptionToString(ex, sb);

                        try
                        {
                                // The header line carries a fresh DateTime.Now; if writing fails,
                                // the zip step still runs but CreateEntryFromFile then fails on
                                // the missing file.
                                StreamWriter textWriter = new StreamWriter(crashLog, false);
                                textWriter.WriteLine();
                                textWriter.WriteLine("Crash " + DateTime.Now);
                                textWriter.Write(sb);
                                textWriter.Close();
                        }
                        catch (Exception)
                        {
                                // try block so exceptions thrown here won't exit thread
                        }

                        try
                        {
                                // The archive is closed by Dispose before uploading; after upload
                                // and a log line the local zip is deleted, while the loose files
                                // remain in the timestamped folder. Any failure in zipping or
                                // uploading is logged and skips the remaining steps.
                                var zip = ZipFile.Open(dumpFile, ZipArchiveMode.Create);
                                List<string> filesToAdd = new List<string> { dumpMDPFileName, logFile, crashLog };
                                foreach (var file in filesToAdd)
                                {
                                        zip.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Optimal);
                                }
                                zip.Dispose();
                                UploadCrashLog(dumpFile);

                                EZLogger.Info("CRASH LOG ZIP FILE GENERATED: " + dumpFile);
                                File.Delete(dumpFile);
                        }
                        catch (Exception ie)
                        {
                                EZLogger.Info(ie.ToString());
                        }

                        // Waits five seconds, then terminates with exit code -1 whether or not the
                        // report succeeded.
                        Thread.Sleep(5000);
                        Environment.Exit(-1);
                }

                /// <summary>
                /// Record the Exception Information after taking a crash.
                /// </summary>
                /// <param name="exceptionEx"></param>
                /// <param name="sb"></param>
                private static void ExceptionToString(Exception exceptionEx, StringBuilder sb)
                {
                        // Appends a textual dump of one exception to sb: ToString, message, source
                        // and stack trace, then per-frame details, Data, NullReferenceException
                        // Data, one level of inner exception, and every public property via
                        // reflection.
                        sb.AppendLine("Exception to string:" + exceptionEx.ToString());
                        sb.AppendLine("Exception message: " + exceptionEx.Message);

                        sb.AppendLine("Source: " + exceptionEx.Source);
                        sb.AppendLine("Stack trace:" + exceptionEx.StackTrace);

                        // Passing true requests file and line information, which frames include
                        // only when debug symbols are available.
                        StackTrace trace1 = new System.Diagnostics.StackTrace(exceptionEx, true);
                        var frames = trace1.GetFrames();
                        for (int frame = 0; frame < frames.Length; frame++)
                        {
                                sb.AppendLine("Frame " + (frame + 1) + ": " + frames[frame].ToString());
                        }

                        if (exceptionEx.Data != null)
                        {
                                sb.AppendLine("Data:");
                                for (int i = 0; i < exceptionEx.Data.Count; i++)
                                {
                                        if (exceptionEx.Data[i] != null)
                                                sb.AppendLine(exceptionEx.Data[i].ToString());
                                }
                        }

                        // A second pass over the same frames prints line and column per frame;
                        // both are 0 when no symbol information exists.
                        var st = new StackTrace(exceptionEx, true);

                        sb.AppendLine("Frame count:" + st.FrameCount);
                        for (int i = 0; i < st.FrameCount; i++)
                        {
                                sb.AppendLine("\tFrame:" + (i + 1));
                                sb.AppendLine("\tLine number:" + (st.GetFrame(i).GetFileLineNumber()));
                                sb.AppendLine("\tColumn number:" + (st.GetFrame(i).GetFileColumnNumber()));
                        }
                        sb.AppendLine("Help link:");
                        // AppendLine of a null HelpLink just writes an empty line.
                        sb.AppendLine(exceptionEx.HelpLink);

                        sb.AppendLine();

                        // For a NullReferenceException, each non-null Data key is printed with its
                        // value; a null value leaves the key without a line break, so the next
                        // entry runs onto the same line.
                        if (exceptionEx is NullReferenceException)
                        {
                                sb.AppendLine("NullReferenceException details:");
                                NullReferenceException theNullEx = (NullReferenceException)exceptionEx;
                                foreach (object s in theNullEx.Data.Keys)
                                {
                                        if (s != null)
                                        {
                                                sb.Append(s.ToString() + ":");
                                                if (theNullEx.Data[s] != null)
                                                        sb.AppendLine(theNullEx.Data[s].ToString());
                                        }
                                }
                        }
                        // Everything from the inner exception onward sits in a try with an empty
                        // catch, so a throwing property getter silently cuts the dump short at
                        // that point.
                        try
                        {
                                // Only the first inner exception is described in detail; deeper
                                // nested ones appear only inside its ToString text.
                                if (exceptionEx.InnerException != null)
                                {
                                        sb.AppendLine();
                                        sb.AppendLine("Inner exception:");
                                        sb.AppendLine("Inner Exception to string:" + exceptionEx.InnerException.ToString());
                                        sb.AppendLine("Inner Exception message: " + exceptionEx.InnerException.Message);

                                        sb.AppendLine("Inner Source: " + exceptionEx.InnerException.Source);
                                        sb.AppendLine("Inner Stack trace:" + exceptionEx.InnerException.StackTrace);
                                        // A ReflectionTypeLoadException carries the underlying
                                        // load failures in LoaderExceptions, so each is printed in
                                        // full.
                                        if (exceptionEx.InnerException is ReflectionTypeLoadException)
                                        {
                                                sb.AppendLine();
                                                sb.AppendLine("ReflectionTypeLoadException:");
                                                ReflectionTypeLoadException theRTLex = (ReflectionTypeLoadException)exceptionEx.InnerException;
                                                foreach (Exception earlyEx in theRTLex.LoaderExceptions)
                                                        sb.AppendLine(earlyEx.ToString());
                                        }
                                }
                                // Reflects over every public property of the runtime type,
                                // including Message and StackTrace again, and prints each non-null
                                // value.
                                PropertyInfo[] pInfos = exceptionEx.GetType().GetProperties();
                                sb.AppendLine();
                                sb.AppendLine("Exception properties (" + pInfos.Length + "):");
                                for (int i = 0; i < pInfos.Length; i++)
                                {
                                        var pValue = pInfos[i].GetValue(exceptionEx, null);
                                        if (pValue != null)
                                        {
                                                sb.AppendLine(pInfos[i].Name + ": " + pValue.ToString());
                                                // When the exception itself is a
                                                // ReflectionTypeLoadException, its LoaderExceptions
                                                // array is also expanded, one tabbed line per entry.
                                                if (pInfos[i].Name == "LoaderExceptions")
                                                {
                                                        sb.AppendLine("LoaderExceptions:");
                                                        Exception[] loaderExceptions = (Exception[])pValue;
                                                        foreach (Exception subEx in loaderExceptions)
                                                        {
                                                                sb.AppendLine("\t" + subEx.ToString());
                                                        }
                                                }
                                        }
                                }
                                sb.AppendLine();
                                sb.AppendLine("All properties listed");
                        }
                        catch (Exception)
                        {
                        }
                }

                /// <summary>
                /// Invoke web action to post a PHP to record the exception log.
                /// </summary>
                /// <param name="bundleLogFile"></param>
                /// <returns></returns>
                public static Boolean UploadCrashLog(string bundleLogFile)
                {
                        // Posts the zip as a multipart file upload with WebClient to a fixed HTTP
                        // endpoint, then writes a trace line. It returns true whenever UploadFile
                        // returns; a network or server error throws instead of returning false.
                        string dest;
                        dest = "https://www.crashreports.example/Bugs/crashlogs/upload.php";
                        using (var client = new WebClient())
                        {
                                client.UploadFile(dest, "POST", bundleLogFile);
                                String test = "---UploadFile: " + bundleLogFile;
                                Trace.WriteLine(test);
                        }
                        return true;
                }
        }
}
