// Stand-in for DryWetMIDI's devices (Melanchall.DryWetMidi.Multimedia), written from the program's callers.
// No MIDI device is present here: GetAll lists none, so no events ever come.
using System;
using System.Collections.Generic;
using Melanchall.DryWetMidi.Core;

namespace Melanchall.DryWetMidi.Multimedia
{
    public sealed class MidiEventReceivedEventArgs : EventArgs
    {
        public MidiEventReceivedEventArgs(MidiEvent midiEvent) => Event = midiEvent;

        public MidiEvent Event { get; }
    }

    public abstract class MidiDevice : IDisposable
    {
        protected MidiDevice(string name) => Name = name;

        public string Name { get; }

        public event EventHandler<MidiEventReceivedEventArgs> EventReceived;

        public virtual void Dispose()
        {
        }
    }

    public sealed class InputDevice : MidiDevice
    {
        private InputDevice(string name) : base(name)
        {
        }

        /// <summary>The MIDI inputs of this computer: none.</summary>
        public static ICollection<InputDevice> GetAll() => Array.Empty<InputDevice>();

        public bool IsListeningForEvents { get; private set; }

        public void StartEventsListening() => IsListeningForEvents = true;

        public void StopEventsListening() => IsListeningForEvents = false;
    }
}
