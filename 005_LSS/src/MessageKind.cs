/// <summary>
/// The piece of a MIDI timecode quarter frame a message carries, in the numeric order of the MIDI
/// library's timecode components (MidiLearner casts one to the other); Unknown marks a message made
/// without one.
/// </summary>
public enum MessageKind
{
    FrameLow,
    FrameHigh,
    SecondLow,
    SecondHigh,
    MinuteLow,
    MinuteHigh,
    HourLow,
    HourHigh,
    Unknown,
}
