using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using FenbeRa;
using FenbeRa.Testing;

namespace FenbeRa.SystemUtils;

/// <summary>
/// <para>Extracts embedded resources to temporary path, and use them</para>
/// <para>Call ExtractResource() once after program startup</para>
/// <para>And then call ClearAllExtractedFiles() at closing program</para>
/// </summary>
public class TemporaryResourceExtractor
{
    /// <summary>
    /// Maps resource name to the full path it was last extracted to. Entries for non-DLL files are
    /// removed when those files are cleared.
    /// </summary>
    private static Dictionary<string, string> extractedResources;
    private static readonly List<nint> dllHandleList;
    private static string tempPath;

    /// <summary>
    /// The empty argument makes SetDllPath fall back to GetTempPath. This points the native DLL
    /// search at the versioned temp folder before any extraction.
    /// </summary>
    static TemporaryResourceExtractor()
    {
        extractedResources = new Dictionary<string, string>();
        dllHandleList = new List<nint>();
        tempPath = GetTempPath();
        SetDllPath(string.Empty);
    }

    /// <summary>
    ///     Get,Set => Set extract path, defult path is ExtractResource() opertation on
    ///     Temp path
    /// </summary>
    public static string ExtractPath
    {
        get => tempPath;
        // Setting this also redirects the native DLL search. The folder is created at the next
        // extraction, and paths already recorded keep pointing at the old folder.
        set
        {
            tempPath = value;
            SetDllDirectory(value);
        }
    }

    /// <summary>
    ///     Function that determines name is dll file
    /// </summary>
    /// <param name="filename">file name</param>
    /// <returns>file is dll</returns>
    public static bool IsDLLFileName(string filename)
    {
        return Path.GetExtension(filename).ToUpper() == ".DLL";
    }

    /// <summary>
    /// Get all resource file names
    /// </summary>
    /// <param name="assembly">assembly</param>
    public static List<string> GetAllEmbeddedResources(Assembly? assembly = null)
    {
        // GetExecutingAssembly is the assembly containing this class, not the calling app. Pass
        // the app's assembly to list its resources.
        if (assembly == null)
        {
            assembly = Assembly.GetExecutingAssembly();
        }

        var s = new List<string>();
        foreach (var name in assembly.GetManifestResourceNames())
        {
            s.Add(name);
        }

        return s;
    }

    /// <summary>
    ///     Function for extracting embedded resource to the extract path and
    ///     remembering the extracted file path
    /// </summary>
    /// <param name="resName">embedded resource name</param>
    /// <param name="localName">extracted target name</param>
    /// <param name="assembly">assembly object, pass null if not using</param>
    /// <returns>true if the resource was extracted</returns>
    public static bool ExtractResource(string resName, string localName, Assembly? assembly = null)
    {
        if (!ExtractLocalFileWithName(resName, localName, assembly))
        {
            return false;
        }

        // The recorded path uses ExtractPath as it is now; a later change of ExtractPath does not
        // move it.
        var extractedPath = Path.Combine(ExtractPath, localName);
        // Extracting the same resource again replaces its recorded path.
        if (extractedResources.ContainsKey(resName))
        {
            extractedResources[resName] = extractedPath;
        }
        else
        {
            extractedResources.Add(resName, extractedPath);
        }

        return true;
    }

    /// <summary>
    ///     Call when you need to clear local extracted file
    /// </summary>
    /// <param name="resName"></param>
    /// <returns></returns>
    public static void ClearLocalFile(string resName)
    {
        // This checks the resource name, not the local name. A resource whose name ends in .dll is
        // never deleted here and stays recorded.
        if (IsDLLFileName(resName))
        {
            return;
        }

        if (extractedResources.ContainsKey(resName) == false)
        {
            return;
        }

        var loaclFilePath = extractedResources[resName];

        if (File.Exists(loaclFilePath))
        {
            try
            {
                File.Delete(loaclFilePath);
            }
            catch (Exception)
            {
                EZLogger.Error("file delete fail :" + loaclFilePath);
            }
        }

        extractedResources.Remove(resName);
    }

    /// <summary>
    ///     Call if you need local extracted file with path
    /// </summary>
    /// <param name="resName"></param>
    /// <returns></returns>
    public static string GetLocalFileWithPath(string resName)
    {
        if (extractedResources.ContainsKey(resName) == false)
        {
            return string.Empty;
        }

        return extractedResources[resName];
    }

    /// <summary>
    ///     Clearing all extracted embedded files before closing program
    /// </summary>
    public static void ClearAllExtractedFiles()
    {
        // ToList copies the values because the loop removes entries from the dictionary.
        foreach (var filenameToDelete in extractedResources.Values.ToList())
        {
            // DLL files and their entries are left in place.
            if (IsDLLFileName(filenameToDelete))
            {
                continue;
            }

            var deleted = false;
            // Retries once per second until the delete succeeds, so a file still held open blocks
            // this call until it is released.
            while (deleted == false)
            {
                try
                {
                    if (File.Exists(filenameToDelete))
                    {
                        File.Delete(filenameToDelete);
                    }

                    deleted = true;
                }
                catch (Exception E)
                {
                    Thread.Sleep(1000);
                }
            }

            // The entry is found by its path, since the loop holds only values.
            extractedResources.Remove(extractedResources.First(idx => idx.Value == filenameToDelete).Key);
        }
    }

    /// <summary>
    ///     Return of Temp path that had set for operation of app
    /// </summary>
    /// <returns></returns>
    public static string GetTempPath()
    {
        // The folder is named after this library's assembly name and version, so each version
        // extracts into its own folder under the user temp path. It is created if missing.
        var pathname = Path.Combine(Path.GetTempPath(),
            Assembly.GetExecutingAssembly().GetName().Name + "_" + Assembly.GetExecutingAssembly().GetName().Version
                .ToString());
        if (!Directory.Exists(pathname))
        {
            Directory.CreateDirectory(pathname);
        }

        return pathname;
    }
    #region -- Set dll Directory --
    /// <summary>
    /// Set Dll search directory by default path is local process
    /// </summary>
    /// <param name="path">user defined path</param>
    public static void SetDllPath(string path = "")
    {
        // Null or empty selects the versioned temp folder.
        if (string.IsNullOrEmpty(path))
        {
            path = GetTempPath();
        }

        SetDllDirectory(path);
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool SetDllDirectory(string path);

    /// <summary>
    ///     Function extracting embedded resource
    /// </summary>
    private static bool ExtractLocalFileWithName(string embeddedFilename, string localFilename, Assembly? assembly)
    {
        //local extract path
        if (Directory.Exists(ExtractPath) == false)
        {
            Directory.CreateDirectory(ExtractPath);
        }

        var destFile = Path.Combine(ExtractPath, localFilename);
        // An existing DLL is reused without rewriting; every other file is replaced.
        if (File.Exists(destFile) && IsDLLFileName(destFile))
        {
            return true;
        }

        // File.Delete does not throw for a missing file, only for a missing directory, which the
        // step above creates.
        File.Delete(destFile);
        if (assembly == null)
        {
            assembly = Assembly.GetExecutingAssembly(); // 현재 실행중인 어셈블리를 대상으로
        }

        using (var resStream = assembly.GetManifestResourceStream(embeddedFilename))
        {
            // An unknown resource name returns false and nothing is recorded.
            if (resStream == null)
            {
                return false;
            }

            var reader = new BinaryReader(resStream);
            // Reads the whole resource into memory; the int cast limits it to int.MaxValue bytes.
            var bytesInStream = reader.ReadBytes((int)resStream.Length);
            File.WriteAllBytes(destFile, bytesInStream);
            resStream.Close();
        }

        return true;
    }

    #endregion
}
