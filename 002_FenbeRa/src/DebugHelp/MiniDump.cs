/*
 * Writes a minidump of the current process to a file on Windows, using the native
 * MiniDumpWriteDump function from dbghelp.dll.
 */
using FenbeRa.SystemUtils;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace FenbeRa.DebugHelp
{
    public class MiniDump
    {
        private enum MINIDUMP_TYPE
        {
            MiniDumpNormal = 0x00000000,
            MiniDumpWithDataSegs = 0x00000001,
            MiniDumpWithFullMemory = 0x00000002,
            MiniDumpWithHandleData = 0x00000004
        }

        [DllImport("dbghelp.dll")]
        static extern bool MiniDumpWriteDump(IntPtr hProcess, int ProcessId, IntPtr hFile, MINIDUMP_TYPE DumpType, IntPtr ExceptionParam, IntPtr UserStreamParam, IntPtr CallbackParam);
        /// <summary>
        /// Returns false on platforms other than Windows, or when the file cannot be created, in
        /// which case the error is logged through EZLogger. File.Create replaces any existing file
        /// at that path.
        /// </summary>
        public static bool MiniDumpToFile(string fileToDump)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == false)
            {
                return false;
            }

            FileStream dumpFileStream = null;
            try
            {
               dumpFileStream = File.Create(fileToDump);
            }
            catch (Exception ex)
            {
                EZLogger.Error("Could not get stream to the dump file. " + ex.ToString());
                return false;
            }

            Process process = Process.GetCurrentProcess();
            // Dump type 0 selects MiniDumpNormal, and the exception, user-stream and callback
            // parameters are all passed as null pointers.
            MiniDumpWriteDump(process.Handle, process.Id, dumpFileStream.SafeFileHandle.DangerousGetHandle(), 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            dumpFileStream.Close();
            return true;
        }
    }
}
