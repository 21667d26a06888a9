using System.IO;
using FenbeRa.Xml;
using LSS.Commands.Controls;
using Xunit;

namespace LSS4.Tests.LSS;

// MIDI job: with no device listed (DryWetMidi stand-in), a device's note row with its command is
// still saved with the workspace's controls and read back as it was.
public class ControlsMidiTests
{
    [Fact]
    public void ANoteRowIsSavedAndReadBack()
    {
        var midi = new MidiDeviceSet();
        var device = new MidiDeviceMapping { DeviceName = "Keys" };
        device.AddNote(new MidiControlItem(new ChannelNumber(2, 60), false, true, new SelectBank(3)));
        midi.AddMidiDevice(device);

        string path = Path.Combine(Path.GetTempPath(), $"lss-midi-{System.Guid.NewGuid():N}.xml");
        try
        {
            var save = new XmlSaveFile();
            Assert.True(save.Init("Controls", out var root, path, new XmlSavingContext()));
            midi.SaveToXml(save, root);
            Assert.True(save.Close());

            var load = new XmlLoadFile();
            Assert.True(load.Open(path, "Controls", new XmlLoadingContext()));
            var read = new MidiDeviceSet();
            read.LoadFromXml(load, load.RootNode);
            load.Close();

            var readDevice = Assert.Single(read.MidiDevices);
            Assert.Equal("Keys", readDevice.DeviceName);
            var note = Assert.Single(readDevice.Notes);
            Assert.Equal(2, note.Address.Channel);
            Assert.Equal(60, note.Address.Number);
            Assert.False(note.IsOn);
            Assert.True(note.IsEnabled);
            Assert.Equal(3, Assert.IsType<SelectBank>(note.Command).BankIndex);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
