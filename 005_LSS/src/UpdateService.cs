/*
 * Parses release-notes text into TimedNote entries, compares version strings, chooses a download
 * address for the current operating system and opens addresses with the system shell.
 * ParseReleases uses TryParseVersionLine to find header lines, and the lines between one header
 * and the next become that release's note. The global alias lets the class also be referred to as
 * VersionChecker.
 */
global using VersionChecker = UpdateService;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using FenbeRa.SystemUtils;

public sealed class UpdateService
{
    public static List<TimedNote> ParseReleases(string text)
    {
        List<TimedNote> releases = new List<TimedNote>();
        // The text is split on '\n' only. Any trailing '\r' is stripped by Trim before a line is
        // tested as a header.
        string[] lines = text.Split('\n', StringSplitOptions.None);

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (!TryParseVersionLine(line, out string version, out DateTime? date))
            {
                continue;
            }

            TimedNote release = new TimedNote();
            release.SetCaption(version);
            release.SetTimestamp(date);

            int start = i + 1;
            int end = lines.Length;
            for (int j = start; j < lines.Length; j++)
            {
                if (TryParseVersionLine(lines[j].Trim(), out _, out _))
                {
                    end = j;
                    break;
                }
            }

            if (end > start)
            {
                List<string> notes = new List<string>();
                for (int k = start; k < end; k++)
                {
                    if (!string.IsNullOrEmpty(lines[k].Trim()))
                    {
                        // Note lines are stored untrimmed, so indentation and any trailing '\r'
                        // are kept, while blank lines are dropped. A release with only blank lines
                        // gets no note.
                        notes.Add(lines[k]);
                    }
                }

                if (notes.Count > 0)
                {
                    release.SetNote(string.Join("\n", notes));
                }
            }

            releases.Add(release);
        }

        return releases;
    }

    public static bool TryParseVersionLine(string line, out string version, out DateTime? date)
    {
        version = "";
        date = null;

        if (string.IsNullOrWhiteSpace(line))
        {
            return false;
        }

        // Full form: LSS, whitespace, a three-part version, then a day.month.year date in
        // parentheses. If the date fails to parse, the line still counts as a header and date
        // stays null.
        Match match = Regex.Match(line, "^LSS\\s+(\\d+\\.\\d+\\.\\d+)\\s+\\((\\d{1,2}\\.\\d{1,2}\\.\\d{4})\\)$");
        if (match.Success)
        {
            version = match.Groups[1].Value;
            if (DateTime.TryParseExact(match.Groups[2].Value, "d.M.yyyy", null, DateTimeStyles.None, out DateTime parsed))
            {
                date = parsed;
            }
            return true;
        }

        // Compact form with no space after LSS and no date.
        match = Regex.Match(line, "^LSS(\\d+\\.\\d+\\.\\d+)$");
        if (match.Success)
        {
            version = match.Groups[1].Value;
            return true;
        }

        match = Regex.Match(line, "^LSS\\s+(\\d+\\.\\d+\\.\\d+)$");
        if (match.Success)
        {
            version = match.Groups[1].Value;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Null or empty sorts before any other value. For example, "1.10.0" against "1.9.0" parses to
    /// versions and returns a positive value, because 10 &gt; 9 numerically. If either string fails
    /// Version.Parse, the method falls back to a culture-sensitive string comparison.
    /// </summary>
    public static int CompareVersions(string first, string second)
    {
        if (string.IsNullOrEmpty(first) && string.IsNullOrEmpty(second))
        {
            return 0;
        }
        if (string.IsNullOrEmpty(first))
        {
            return -1;
        }
        if (string.IsNullOrEmpty(second))
        {
            return 1;
        }

        try
        {
            Version firstVersion = Version.Parse(first);
            Version secondVersion = Version.Parse(second);
            return firstVersion.CompareTo(secondVersion);
        }
        catch
        {
            return first.CompareTo(second);
        }
    }

    // The name the new-version window's download button asks by.
    public static string GetReleaseBinariesUrl() => GetDownloadUrl();

    public static string GetDownloadUrl()
    {
        // Windows and macOS each get their own archive; other systems get the download folder.
        if (OperatingSystem.IsWindows())
        {
            return "https://www.downloads.example/download/LSS4.zip";
        }
        if (OperatingSystem.IsMacOS())
        {
            return "https://www.downloads.example/download/LSS4_MAC.zip";
        }
        return "https://www.downloads.example/download/";
    }

    public static void OpenUrl(string url)
    {
        // UseShellExecute lets the operating system open the address with its default handler. A
        // failure is logged rather than thrown.
        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        };

        try
        {
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            EZLogger.Error("NewVersionChecker: Failed to open URL - " + ex.Message);
        }
    }
}
