using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;

/// <summary>
/// Wrapper around the Application Insights library that provides the telemetry feature.
/// </summary>
internal sealed class TelemetryReporter
{
    // Application Insights constants
    private const string InstrumentationKey = "YOUR_INSTRUMENTATION_KEY";

    // enabled state of telemetry reporting
    private static bool enabled = true;

    // session id of user
    private static string sessionId = Guid.NewGuid().ToString();

    // telemetry client that handles tracking
    private static TelemetryClient tc = InitTelemetryClient();

    public static bool IsEnabled() => enabled;

    /// <summary>
    /// Only the Track methods check this flag; SetUserId and FlushAndWait act regardless.
    /// </summary>
    public static void SetEnabled(bool value)
    {
        enabled = value;
    }

    /// <summary>
    /// Gets a string representing the current user, built from the hash code of the
    /// current environment's UserName and MachineName properties.
    /// </summary>
    /// <returns>string representing the user</returns>
    public static string GetUserHash()
    {
        var combinededUniqueMachineUserString = Environment.UserName + Environment.MachineName;

        // Only a hash of the combined user and machine names is sent, not the names themselves.
        var userIdInt = combinededUniqueMachineUserString.GetHashCode();

        return userIdInt.ToString();
    }

    /// <summary>
    /// Gets the session id for reporting.
    /// </summary>
    /// <returns>the session id</returns>
    public static string GetSessionId()
    {
        return sessionId;
    }

    /// <summary>
    /// Reset current session id of user.
    /// </summary>
    /// <param name="s">the new session id</param>
    private static void SetSessionId(string s)
    {
        sessionId = s;
    }

    /// <summary>
    /// Initializes the Telemetry reporting client and assigns all session wide properties.
    /// </summary>
    private static TelemetryClient InitTelemetryClient()
    {
        // Runs from the static initializer of tc. sessionId is declared earlier, and static
        // initializers run in declaration order, so GetSessionId already returns the generated
        // GUID here. Reordering those fields would leave the session id null.
        var config = new TelemetryConfiguration();
        config.InstrumentationKey = InstrumentationKey;
        config.TelemetryChannel = new ServerTelemetryChannel();
        // Developer mode is enabled only while a debugger is attached.
        config.TelemetryChannel.DeveloperMode = System.Diagnostics.Debugger.IsAttached;

        var tc = new TelemetryClient(config);
        tc.Context.Component.Version = Assembly.GetEntryAssembly().GetName().Version.ToString();

        // assign the session ID to the telemetry client to track telemetry events by session
        tc.Context.Session.Id = GetSessionId();

        // user ID of the current user
        tc.Context.User.Id = GetUserHash();

        // the client device and OS
        tc.Context.Device.OperatingSystem = Environment.OSVersion.ToString();

        return tc;
    }

    /// <summary>
    /// Sets a persisted user Id to the telemetry client.
    /// </summary>
    public static void SetUserId(string id)
    {
        // Not gated by the enabled flag; it tags all items tracked afterwards.
        tc.Context.User.AuthenticatedUserId = id;
    }

    /// <summary>
    /// Track when a pageview has been reached in the application.
    /// </summary>
    /// <param name="pageName">the name of the page (arbitrary)</param>
    public static void TrackPage(string pageName)
    {
        if (!IsEnabled())
        {
            return;
        }

        tc.TrackPageView(pageName);
    }

    /// <summary>
    /// Reports a metric to Application Insights.
    /// </summary>
    /// <param name="metricName">the id of the metric</param>
    /// <param name="metric">the number to track</param>
    /// <param name="properties">any additional properties to track</param>
    public static void TrackMetric(string metricName, double metric, IDictionary<string, string> properties)
    {
        if (!IsEnabled())
        {
            return;
        }

        tc.TrackMetric(metricName, metric, properties);
    }

    /// <summary>
    /// Tracks a custom Event for reporting to Application Insights.
    /// </summary>
    /// <param name="eventName">the id of the event</param>
    /// <param name="properties">any additional properties to track</param>
    /// <param name="measurements">any additional measurements to track</param>
    public static void TrackEvent(string eventName, IDictionary<string, string> properties, IDictionary<string, double> measurements)
    {
        if (!IsEnabled())
        {
            return;
        }

        tc.TrackEvent(eventName, properties, measurements);
    }

    /// <summary>
    /// Tracks an exception for reporting to Application Insights.
    /// </summary>
    /// <param name="e">the exception object</param>
    public static void TrackException(Exception e)
    {
        if (!IsEnabled())
        {
            return;
        }

        ExceptionTelemetry sendException;
        // A null exception is silently ignored. Only an exception that is actually reported
        // triggers the flush.
        if (e != null)
        {
            sendException = new ExceptionTelemetry(e);
            tc.TrackException(sendException);

            FlushAndWait();
        }
    }

    internal static void FlushAndWait()
    {
        // Every call blocks the calling thread for 5000 ms, including the UI thread if called from
        // there.
        tc.Flush();

        // give the channel time to send the data
        Thread.Sleep(5000);
    }
}
