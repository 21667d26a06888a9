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

        var read = SavedAndReadBack(midi, "lss-midi-");

        var readDevice = Assert.Single(read.MidiDevices);
        Assert.Equal("Keys", readDevice.DeviceName);
        var note = Assert.Single(readDevice.Notes);
        Assert.Equal(2, note.Address.Channel);
        Assert.Equal(60, note.Address.Number);
        Assert.False(note.IsOn);
        Assert.True(note.IsEnabled);
        Assert.Equal(3, Assert.IsType<SelectBank>(note.Command).BankIndex);
    }

    // The controls saved to a file of their own as the workspace saves its controls (under a
    // "Controls" root) and read back into new ones; the file goes once they are read.
    internal static T SavedAndReadBack<T>(T controls, string prefix) where T : CommandBase, new()
    {
        string path = Path.Combine(Path.GetTempPath(), $"{prefix}{System.Guid.NewGuid():N}.xml");
        try
        {
            var save = new XmlSaveFile();
            Assert.True(save.Init("Controls", out var root, path, new XmlSavingContext()));
            controls.SaveToXml(save, root);
            Assert.True(save.Close());

            var load = new XmlLoadFile();
            Assert.True(load.Open(path, "Controls", new XmlLoadingContext()));
            var read = new T();
            read.LoadFromXml(load, load.RootNode);
            load.Close();
            return read;
        }
        finally
        {
            File.Delete(path);
        }
    }
}
