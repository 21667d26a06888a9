/*
 * Static telemetry front end over Application Insights: one TelemetryClient is built during type
 * initialization, tagged with the entry assembly version, a per-process session GUID, a user hash
 * from user and machine name, and the OS version. Track methods forward to it only while
 * TelemetryOn is set, and TrackException also flushes and then blocks. The global alias lets other
 * files call the class TelemetryReporter.
 */
global using TelemetryReporter = SystemIdentity;
  using Microsoft.ApplicationInsights;
  using Microsoft.ApplicationInsights.Channel;
  using Microsoft.ApplicationInsights.DataContracts;
  using Microsoft.ApplicationInsights.Extensibility;
  using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
  using System;
  using System.Collections.Generic;
  using System.Threading;

internal sealed class SystemIdentity
{
    static bool TelemetryOn = true;

    /// <summary>
    /// Static initializers run in text order, so sessionGuid is set before InitApplicationInsights
    /// reads it through GetSessionId; placing this below TrackingClient would give the client a
    /// null session id.
    /// </summary>
    static string sessionGuid = Guid.NewGuid().ToString();

    static TelemetryClient TrackingClient = InitApplicationInsights();

    public static bool IsTelemetryEnabled()
    {
        return TelemetryOn;
    }

    public static void SetTelemetryEnabled(bool onOff)
    {
        TelemetryOn = onOff;
    }

    public static string GetUserHash()
    {
        return (Environment.UserName + Environment.MachineName).GetHashCode().ToString();
    }

    public static string GetSessionId()
    {
        return sessionGuid;
    }

    /// <summary>
    /// Changes only what GetSessionId returns; the client's session id was copied at initialization
    /// and keeps the old value.
    /// </summary>
    static void SetSessionGuid(string guid)
    {
        sessionGuid = guid;
    }

    private static TelemetryClient InitApplicationInsights()
    {
        // Create a configuration...
        var aiConfiguration = new TelemetryConfiguration();

        aiConfiguration.InstrumentationKey = "YOUR_INSTRUMENTATION_KEY";
        aiConfiguration.TelemetryChannel = new ServerTelemetryChannel();
        aiConfiguration.TelemetryChannel.DeveloperMode = System.Diagnostics.Debugger.IsAttached;

        TelemetryClient t = new TelemetryClient(aiConfiguration);

        t.Context.Component.Version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
        t.Context.Session.Id = GetSessionId();
        t.Context.User.Id = GetUserHash();
        t.Context.Device.OperatingSystem = Environment.OSVersion.ToString();

        return t;
    }

    /// <summary>
    /// Applied whether or not telemetry is enabled.
    /// </summary>
    public static void SetAuthenticatedUser(String id)
    {
        TrackingClient.Context.User.AuthenticatedUserId = id;
    }

    public static void TrackPageView(string pageName)
    {
        if (IsTelemetryEnabled())
        {
            TrackingClient.TrackPageView(pageName);
        }

    }

    public static void TrackMetric(string name, double value, IDictionary<string, string> properties)
    {
        if (IsTelemetryEnabled())
        {
            TrackingClient.TrackMetric(name, value, properties);
        }

    }

    public static void TrackEvent(string eventName, IDictionary<string, string> properties, IDictionary<string, double> metrics)
    {
        if (IsTelemetryEnabled())
        {
            TrackingClient.TrackEvent(eventName, properties, metrics);
        }

    }

    public static void TrackException(Exception ex)
    {
        if (!IsTelemetryEnabled())
        {
            return;
        }

        // Null exceptions are ignored; a real one is sent at once because FlushTelemetry runs
        // after each tracked exception.
        if (ex != null)
        {
            ExceptionTelemetry telemetry = new ExceptionTelemetry(ex);
            TrackingClient.TrackException(telemetry);
            FlushTelemetry();
        }
    }

    // The names the exception handler reads the user hash and session id and reports the
    // exception by (its report labels them "Used and Machine ID" and "Session ID").
    public static string GetBooth() => GetUserHash();

    public static string GetMemBooth() => GetSessionId();

    public static void ExportException(Exception ex) => TrackException(ex);

    // Forces all packets to be sent
    internal static void FlushTelemetry()
    {
        TrackingClient.Flush();

        // Blocks the calling thread five seconds after Flush so buffered items have time to go
        // out, so each reported exception stalls its caller that long.
        Thread.Sleep(5000);
    }
}
