/*
 * Static store for process-wide values: an integer level, an enabled flag, a title, a DeviceState
 * mode, a label, a timestamp, a tag and several flags. Each of these is read through a public
 * getter, and every setter is private, so only code inside the partial Loader can change them.
 * GetFlagC is private too, and IsMac_M1_Silicon has no accessor in this part. GetMarkerPath builds
 * a fixed file name under the temp path returned by Path.GetTempPath.
 */
using System;
using System.IO;

internal sealed partial class Loader
{
	/// <summary>
	/// Stays 0 until SetLevel runs.
	/// </summary>
	private static int realSystemID;

	private static bool disableRSIDSTUNAndDSAPI = false;

	/// <summary>
	/// The string fields start null, so GetTitle, GetLabel and GetTag return null until their
	/// setters run.
	/// </summary>
	private static string ajorPacketId = null;

	private static DeviceState osType;

	private static string buildInfo = null;

	/// <summary>
	/// default(DateTime) equals DateTime.MinValue, which GetTimestamp returns until SetTimestamp
	/// runs.
	/// </summary>
	private static DateTime buildTimestamp = default(DateTime);

	private static string buildArchitecture = null;

	private static bool IsDSBugged = false;

	private static bool IsOsSub10_15 = false;

	private static bool IsMac_M1_Silicon = false;

	private static bool flagC;

	public static int GetLevel()
	{
		return realSystemID;
	}

	private static void SetLevel(int value)
	{
		realSystemID = value;
	}

	public static bool GetEnabled()
	{
		return disableRSIDSTUNAndDSAPI;
	}

	private static void SetEnabled(bool value)
	{
		disableRSIDSTUNAndDSAPI = value;
	}

	public static string GetTitle()
	{
		return ajorPacketId;
	}

	private static void SetTitle(string value)
	{
		ajorPacketId = value;
	}

	public static DeviceState GetMode()
	{
		return osType;
	}

	private static void SetMode(DeviceState value)
	{
		osType = value;
	}

	public static string GetLabel()
	{
		return buildInfo;
	}

	private static void SetLabel(string value)
	{
		buildInfo = value;
	}

	public static DateTime GetTimestamp()
	{
		return buildTimestamp;
	}

	private static void SetTimestamp(DateTime value)
	{
		buildTimestamp = value;
	}

	public static string GetTag()
	{
		return buildArchitecture;
	}

	private static void SetTag(string value)
	{
		buildArchitecture = value;
	}

	public static bool GetFlagA()
	{
		return IsDSBugged;
	}

	private static void SetFlagA(bool value)
	{
		IsDSBugged = value;
	}

	public static bool GetFlagB()
	{
		return IsOsSub10_15;
	}

	private static void SetFlagB(bool value)
	{
		IsOsSub10_15 = value;
	}

	private static bool GetFlagC()
	{
		return flagC;
	}

	private static void SetFlagC(bool value)
	{
		flagC = value;
	}

	private static string GetMarkerPath()
	{
		return Path.Combine(Path.GetTempPath(), "WLact9h4pdy31");
	}

	/// <summary>
	/// Holds two public string fields with no checks; both are null after construction.
	/// </summary>
	private sealed class Credentials
	{
		public string Host;

		public string Account;
	}
}
