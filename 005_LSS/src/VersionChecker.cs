using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Helper class for checking if a new version of LSS is available
/// </summary>
public sealed class VersionChecker
{
    /// <summary>
    /// Parses changelog text into list of versions with changelogs
    /// </summary>
    /// <param name="aChangelogText">Changelog text</param>
    /// <returns>List of versions with their dates and changelogs</returns>
    public static List<StampedLabel> ParseReleases(string aChangelogText)
    {
        var vResult = new List<StampedLabel>();
        // CRLF text leaves a trailing '\r' on each line. Trim removes it for matching, but kept
        // changelog lines still carry it.
        var vLines = aChangelogText.Split('\n');

        for (int i = 0; i < vLines.Length; i++) {
            var aLine = vLines[i].Trim();

            // Check if this is a version line
            if (TryParseVersionLine(aLine, out var vVersion, out var vDate)) {
                var vVersionInfo = new StampedLabel();
                vVersionInfo.SetText(vVersion);
                vVersionInfo.SetTimestamp(vDate);

                // Collect changelog lines until next version or end
                var vStart = i + 1;
                // The last version in the text collects every line up to the end. Lines before the
                // first version line belong to no release.
                var vEnd = vLines.Length;

                // Find the end of this version's changelog
                for (int j = i + 1; j < vLines.Length; j++) {
                    var vNextLine = vLines[j].Trim();
                    if (TryParseVersionLine(vNextLine, out _, out _)) {
                        vEnd = j;
                        break;
                    }
                }

                // Collect changelog content (preserve original lines)
                if (vEnd > vStart) {
                    var vChangelogLines = new List<string>();
                    for (int k = vStart; k < vEnd; k++) {
                        var vOriginalLine = vLines[k].Trim();
                        // Only skip empty lines
                        if (!string.IsNullOrEmpty(vOriginalLine))
                        {
                            // The untrimmed line is stored so indentation of nested bullets
                            // survives.
                            vChangelogLines.Add(vLines[k]); // Keep original line with whitespace
                        }
                    }

                    if (vChangelogLines.Count > 0)
                    {
                        // The label stays unset when a version has only blank lines under it.
                        vVersionInfo.SetLabel(string.Join("\n", vChangelogLines));
                    }
                }

                vResult.Add(vVersionInfo);
            }
        }

        return vResult;
    }

    /// <summary>
    /// Tries to parse a version line
    /// </summary>
    /// <param name="aLine">Line to parse</param>
    /// <param name="aVersion">Output version</param>
    /// <param name="aDate">Output date</param>
    /// <returns>True if successful</returns>
    public static bool TryParseVersionLine(string aLine, out string aVersion, out DateTime? aDate)
    {
        // On failure the outputs are "" and null.
        aVersion = "";
        aDate = null;

        if (string.IsNullOrWhiteSpace(aLine))
            return false;

        // Pattern with space and date: "LSS 4.0.0 (16.9.2025)"
        var vReg = new Regex(@"^LSS\s+(\d+\.\d+\.\d+)\s+\((\d{1,2}\.\d{1,2}\.\d{4})\)$");
        var vMatch = vReg.Match(aLine);
        if (vMatch.Success) {
            aVersion = vMatch.Groups[1].Value;
            
            // If the day and month don't form a real date, the line still counts as a version
            // line, with a null date.
            if (System.DateTime.TryParseExact(vMatch.Groups[2].Value, "d.M.yyyy", 
                null, 
                System.Globalization.DateTimeStyles.None, out var vParsedDate))
            {
                aDate = vParsedDate;
            }
            return true;
        }

        // Pattern without space and date: "LSS4.0.0"
        vReg = new Regex(@"^LSS(\d+\.\d+\.\d+)$");
        vMatch = vReg.Match(aLine);
        if (vMatch.Success) {
            aVersion = vMatch.Groups[1].Value;
            return true;
        }

        // Pattern with space but without date: "LSS 4.0.0"
        vReg = new Regex(@"^LSS\s+(\d+\.\d+\.\d+)$");
        vMatch = vReg.Match(aLine);
        if (vMatch.Success) {
            aVersion = vMatch.Groups[1].Value;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Compares two versions
    /// </summary>
    /// <param name="aVersion1">First version</param>
    /// <param name="aVersion2">Second version</param>
    /// <returns>-1 if aVersion1 &lt; aVersion2, 0 if equal, 1 if aVersion1 &gt; aVersion2</returns>
    public static int CompareVersions(string aVersion1, string aVersion2)
    {
        // An empty version sorts before any non-empty one.
        if (string.IsNullOrEmpty(aVersion1) && string.IsNullOrEmpty(aVersion2))
            return 0;

        if (string.IsNullOrEmpty(aVersion1))
            return -1;

        if (string.IsNullOrEmpty(aVersion2))
            return 1;

        try {
            // Compared numerically, so "4.0.9" < "4.0.10". The Version constructor throws on text
            // like "4.0.0-beta", which falls to the catch.
            var vV1 = new Version(aVersion1);
            var vV2 = new Version(aVersion2);
            return vV1.CompareTo(vV2);
        }
        catch {
            // Fallback to string comparison
            return aVersion1.CompareTo(aVersion2);
        }
    }

    /// <summary>
    /// Gets the download URL for the latest version
    /// </summary>
    /// <returns>Download URL</returns>
    public static string GetDownloadUrl()
    {
        if (OperatingSystem.IsWindows()) {
            return "https://downloads.example/download/LSS4.zip";
        }
        else if (OperatingSystem.IsMacOS()) {
            return "https://downloads.example/download/LSS4_MAC.zip";
        }
        // Any other platform, such as Linux, gets the general download page.
        return "https://downloads.example/download/";
    }

    /// <summary>
    /// Opens the specified URL in the default browser
    /// </summary>
    /// <param name="aUrl">URL to open</param>
    public static void OpenUrl(string aUrl)
    {
        // UseShellExecute must be true on .NET for a URL to open in the default handler. Otherwise
        // it is launched as an executable file.
        var vProcess = new ProcessStartInfo {
            FileName = aUrl,
            UseShellExecute = true
        };

        try {
            Process.Start(vProcess);
        }
        catch (Exception vEx) {
            // Failure is logged and never rethrown to the caller.
            FenbeRa.SystemUtils.EZLogger.Error("NewVersionChecker: Failed to open URL - " + vEx.Message);
        }
    }
}
