using System;
using System.Security.Cryptography.X509Certificates;

namespace FenbeRa.SystemUtils;
public static class DateTimeUtils
{
    public static string DFSlovak => "dd.MM.yyyy HH:mm:ss";
    public static string DFSlovak00 => "d.M.yyyy HH:mm:ss";
    public static string DFEnglish => "MM/dd/yyyy HH:mm:ss";
    public static string DFEnglishDash => "MM-dd-yyyy HH:mm:ss";


    /// <summary>
    /// Get start end end dates of previou week
    /// </summary>
    /// <param name="startDay"></param>
    /// <param name="endDay"></param>
    /// <param name="today"></param>
    public static void GetPreviousWeekStartEnd(out DateTime startDay, out DateTime endDay, DateTime? today = null)
    {
        if (today is null) today = DateTime.Today;

        DayOfWeek fdow = DayOfWeek.Monday;              // every week starts on monday

        // Any time of day on today is kept here, so startDay carries it.
        DateTime dt = today.Value;
        // Walks back to Monday; when today is already Monday, the loop does not run.
        while (dt.DayOfWeek != fdow)
            dt = dt.AddDays(-1);

        // Monday of the previous week, e.g. today Wednesday 10th gives start Monday 1st and end
        // Sunday 7th at 23:59:59.
        startDay = dt.AddDays(-7);
        endDay = dt.AddDays(-1);
        endDay = new DateTime(endDay.Year, endDay.Month, endDay.Day, 23, 59, 59);
    }

    /// <summary>
    /// Get start end end dates of current week
    /// </summary>
    /// <param name="startDay"></param>
    /// <param name="endDay"></param>
    /// <param name="today"></param>
    public static void GetCurrentWeekStartEnd(out DateTime startDay, out DateTime endDay, DateTime? today = null)
    {
        if (today is null) today = DateTime.Today;

        DayOfWeek fdow = DayOfWeek.Monday;              // every week starts on monday

        DateTime dt = today.Value.Date;
        while (dt.DayOfWeek != fdow)
            dt = dt.AddDays(-1);

        startDay = dt;
        // The end is the next Monday at 00:00, one week after the start, so it is an exclusive
        // bound, unlike the previous-week end.
        endDay = dt.AddDays(7);
    }

    /// <summary>
    /// Returns timny now in timezone t
    /// </summary>
    /// <param name="timezone"></param>
    /// <returns></returns>
    public static DateTime GetLocalNow(string timezone = "Central Europe Standard Time")
    {
        // Prepare
        TimeZoneInfo brazilTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timezone);
        // The time-zone id is a Windows id, and an unknown id throws from FindSystemTimeZoneById.
        return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, brazilTimeZone); //Current local time baseds on UTC
    }

    /// <summary>
    /// d is treated as UTC by ConvertTimeFromUtc; a DateTime whose Kind is Local makes it throw.
    /// </summary>
    public static DateTime ConvertToLocalTime(DateTime d, string timezone = "Central Europe Standard Time")
    {
        TimeZoneInfo brazilTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timezone);
        return TimeZoneInfo.ConvertTimeFromUtc(d, brazilTimeZone); //Current local time baseds on UTC
    }

}
