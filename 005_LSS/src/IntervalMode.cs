global using DurationMode = IntervalMode;

/// <summary>
/// How a timeline's length is set (Timeline.GetRangeMode, SetTimelineIntervalAction): from its
/// events (Auto, the default that Timeline resets to and treats as "no range") or from its own
/// start and end (Custom, whose range the timeline draws). The timeline's interval menu lists them
/// in this order (index 0 and 1); the other names are its callers' names for the same two.
/// </summary>
public enum IntervalMode
{
    Auto,
    Custom,

    byTime = Auto,
    BY_AUTHORING_TIME = Auto,
    byFrame = Custom,
    BY_SYNC_TIME = Custom,
    Full = Custom,
}
