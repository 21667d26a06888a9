// Stand-in for DryWetMIDI's MIDI events (Melanchall.DryWetMidi.Core), written from the program's callers.
namespace Melanchall.DryWetMidi.Core
{
    public enum MidiEventType
    {
        NoteOff,
        NoteOn,
        ControlChange,
        MidiTimeCode
    }

    /// <summary>One MIDI message.</summary>
    public abstract class MidiEvent
    {
        protected MidiEvent(MidiEventType eventType) => EventType = eventType;

        public MidiEventType EventType { get; }
    }

    /// <summary>A note switched on or off: channel 0-15, note number 0-127.</summary>
    public abstract class NoteEvent : MidiEvent
    {
        protected NoteEvent(MidiEventType eventType, byte noteNumber) : base(eventType)
        {
            NoteNumber = noteNumber;
        }

        public byte Channel { get; set; }

        public byte NoteNumber { get; set; }
    }

    /// <summary>A controller moved: channel 0-15, controller number and value 0-127.</summary>
    public sealed class ControlChangeEvent : MidiEvent
    {
        public ControlChangeEvent(byte controlNumber, byte controlValue) : base(MidiEventType.ControlChange)
        {
            ControlNumber = controlNumber;
            ControlValue = controlValue;
        }

        public byte Channel { get; set; }

        public byte ControlNumber { get; set; }

        public byte ControlValue { get; set; }
    }

    /// <summary>The pieces of the time a MIDI time code quarter-frame message carries, in the order of the message's piece number.</summary>
    public enum MidiTimeCodeComponent
    {
        FramesLsb,
        FramesMsb,
        SecondsLsb,
        SecondsMsb,
        MinutesLsb,
        MinutesMsb,
        HoursLsb,
        HoursMsbAndTimeCodeType
    }

    /// <summary>A MIDI time code quarter frame: which piece of the time, and its 4-bit value.</summary>
    public sealed class MidiTimeCodeEvent : MidiEvent
    {
        public MidiTimeCodeEvent(MidiTimeCodeComponent component, byte componentValue) : base(MidiEventType.MidiTimeCode)
        {
            Component = component;
            ComponentValue = componentValue;
        }

        public MidiTimeCodeComponent Component { get; }

        public byte ComponentValue { get; }
    }
}
