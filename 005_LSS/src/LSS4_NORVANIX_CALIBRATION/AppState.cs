global using AppState = LSS4_NORVANIX_CALIBRATION.AppState;
global using Loader = LSS4_NORVANIX_CALIBRATION.AppState;
using LSS.GUI;
using System;
using System.IO;

namespace LSS4_NORVANIX_CALIBRATION
{
    internal static partial class AppState
    {
        /// <summary>
        /// The activation level: 0 is no activation (the ArtNet mapping shows its deactivated
        /// menu), Full an activated copy (no demo watermark on the preview). Nothing else names a
        /// level.
        /// </summary>
        public enum LogLevel
        {
            None,
            Full,
        }

        private static int errorCount;
        private static bool isEnabled;
        private static string lastMessage;
        private static LogLevel currentLevel;
        private static string configPath;
        private static DateTime lastChecked;
        private static string sessionToken;
        private static bool isLicensed;
        private static bool isTrial;
        private static bool isHiden;

        private static LSSCommandWindow commandWindow;

        public static int GetErrorCount()
        {
            return errorCount;
        }

        private static void SetErrorCount(int value)
        {
            errorCount = value;
        }

        public static bool IsEnabled()
        {
            return isEnabled;
        }

        private static void SetEnabled(bool value)
        {
            isEnabled = value;
        }

        public static string GetLastMessage()
        {
            return lastMessage;
        }

        private static void SetLastMessage(string value)
        {
            lastMessage = value;
        }

        public static LogLevel GetCurrentLevel()
        {
            return currentLevel;
        }

        private static void SetCurrentLevel(LogLevel value)
        {
            currentLevel = value;
        }

        public static string GetConfigPath()
        {
            return configPath;
        }

        private static void SetConfigPath(string value)
        {
            configPath = value;
        }

        public static DateTime GetLastChecked()
        {
            return lastChecked;
        }

        private static void SetLastChecked(DateTime value)
        {
            lastChecked = value;
        }

        public static string GetSessionToken()
        {
            return sessionToken;
        }

        private static void SetSessionToken(string value)
        {
            sessionToken = value;
        }

        public static bool IsLicensed()
        {
            return isLicensed;
        }

        private static void SetLicensed(bool value)
        {
            isLicensed = value;
        }

        public static bool IsTrial()
        {
            return isTrial;
        }

        private static void SetTrial(bool value)
        {
            isTrial = value;
        }

        public static bool SendBoolSetting(bool isCustom)
        {
            return (bool)LSSCommandTemplate.GetMainCommand(MainCommand.Custom_Pre, isCustom);
        }

        public static bool ReadStatus()
        {
            return (bool)LSSCommandTemplate.GetMainCommand(MainCommand.Custom_Pre, null);
        }

        public static bool SendSettingText(string imageNest)
        {
            return (bool)LSSCommandTemplate.GetMainCommand(MainCommand.Set_norvanix_preset, imageNest);
        }

        public static bool SendLookupText(string imageNest)
        {
            return (bool)LSSCommandTemplate.GetMainCommand(MainCommand.Go_norvanix_preset, imageNest);
        }

        public static void StartSession()
        {
            LSSCommandTemplate.GetMainCommand(MainCommand.Refresh_clicked_custom_selected_preset, null);
        }

        private static void LSSCommandWindowCloseCommandWindow(object? sender, EventArgs e)
        {
            LSSCommandTemplate.CloseCommandWindow(commandWindow);
        }

        public static bool SendFlagSetting(bool isSelect)
        {
            return (bool)LSSCommandTemplate.GetMainCommand(MainCommand.Select_norvanix_background, isSelect);
        }

        public static void StopSession()
        {
            LSSCommandTemplate.GetMainCommand(MainCommand.Go_full_screen, null);
        }

        public static void ResetSession()
        {
            LSSCommandTemplate.GetMainCommand(MainCommand.Go_hls_video_live, null);
        }

        private static void SetNORVANIXValues(string norvanixPar)
        {
            LSSCommandTemplate.GetMainCommand(MainCommand.Set_norvanix_values, norvanixPar);
        }

        private static bool IsNORVANIX()
        {
            return (bool)LSSCommandTemplate.GetMainCommand(MainCommand.Is_norvanix, null);
        }

        private static bool IsHidden()
        {
            return isHiden;
        }

        private static void SetHidden(bool value)
        {
            isHiden = value;
        }

        private static string GetNORVANIXRootPath()
        {
            return Path.Combine(Path.GetTempPath(), "WLact9h4pdy" + Convert.ToString(31));
        }

        // The names the Loader callers use (src/Loader.cs, left out: the same state under other names).
        public static int GetLevel() => GetErrorCount();
        public static bool GetEnabled() => IsEnabled();
        public static string GetTitle() => GetLastMessage();
        public static LogLevel GetMode() => GetCurrentLevel();
        public static string GetLabel() => GetConfigPath();
        public static DateTime GetTimestamp() => GetLastChecked();
        public static bool GetFlagA() => IsLicensed();
        public static bool GetFlagB() => IsTrial();
        public static bool QueryWithFlag(bool isCustom) => SendBoolSetting(isCustom);
        public static bool QueryDefault() => ReadStatus();
        public static void ReloadConfig() => StopSession();

        // The ArtNet activation menu's purchase entries (buy, buy more universes, renew): no shop
        // can be reached from here, so nothing is bought and the activation stays as it is.
        public static void RebuildIndex() { }
        public static void SyncRecords() { }
        public static void FlushBuffers() { }

        private sealed class PathPair
        {
            public string Source;
            public string Target;
        }
    }
}
