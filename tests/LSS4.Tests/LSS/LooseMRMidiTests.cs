using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using LSS.Commands.Controls;
using LSS.Commands.Controls.MIDIs;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Multimedia;
using Xunit;
using static LSS4.Tests.LSS.TestStrips;

namespace LSS4.Tests.LSS;

// MIDI job: what a MIDI port named in the controls sends reaches the program's learner: a control
// change while its row is learning becomes the learn command, and the eight MTC quarter frames
// become the time the MTC show's sync has received.
[Collection("ApplicationHost")]
public class LooseMRMidiTests
{
    // The stand-in lists no port, so the test's port hands its events to the learner as one would.
    private sealed class Port : MidiDevice
    {
        public Port() : base("Keys ") { }
    }

    private static void Receive(MidiLearner learner, MidiEvent midiEvent) =>
        typeof(MidiLearner).GetMethod("InputDevice_EventReceived", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(learner, new object[] { new Port(), new MidiEventReceivedEventArgs(midiEvent) });

    [Fact]
    public async Task ALearnedControlChangeAndTheQuarterFramesComeInThroughTheLearner()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        InitializeElementsIfMissing(host.Context);
        host.RenderingMachine.Start();
        try
        {
            while (host.RenderingMachine.Context == null)
                await Task.Delay(10);
            var learner = (MidiLearner)host.ControlMachine.GetMachine(typeof(MidiLearner));
            var device = new MidiDeviceMapping { DeviceName = "Keys", IsActive = true };
            var row = new MidiControlBinding(new ChannelNumber(1, 1), true, new SelectBank(0));
            device.ControlChanges.Add(row);
            host.Context.WEControls.MIDI.AddMidiDevice(device);
            var sync = new MidiTimecodeSync { DeviceName = "Keys", IsActive = true, UsingInput = true };
            host.Context.WEControls.MTC.AddShow(sync);

            learner.SetLearning(row);
            Receive(learner, new ControlChangeEvent(7, 100) { Channel = 2 });
            var queued = new List<IEditCommand>();
            learner.ApplyDelta(ref queued, 0);
            Assert.IsType<LearnMIDIControlChange>(Assert.Single(queued));

            // 01:02:03 frame 12 at 25 fps, piece by piece (the rate in bits 1-2 of the last piece).
            byte[] pieces = { 0xC, 0x0, 0x3, 0x0, 0x2, 0x0, 0x1, 0x2 };
            for (int i = 0; i < pieces.Length; i++)
                Receive(learner, new MidiTimeCodeEvent((MidiTimeCodeComponent)i, pieces[i]));
            Assert.Equal(3_723_480L, sync.Context.ReceivedTime.TimeInt64);
        }
        finally
        {
            host.RenderingMachine.Stop();
        }
    }
}
