using System.Xml;
using FenbeRa.Xml;
using Xunit;
using static LSS4.Tests.LSS.TestStrips;

namespace LSS4.Tests.LSS;

public class StripsLayoutTests
{
    // Job 1: a strip added to the workspace's strips takes the next free id; the Strips module
    // saves it with its settings and reads it back under that id.
    [Fact]
    public void AddedStripIsSavedWithItsSettingsAndReadBack()
    {
        // The strips' LED points are built against the program's context, as at the start.
        ApplicationHost host = TestHost.Started();
        InitializeElementsIfMissing(host.Context);
        var strips = new LedStripCollection();
        var strip = new LedStrip { Id = -1, Name = "Front", GlowSize = 12, MaxBrightness = 40 };
        int id = strips.AddStrip(strip);
        Assert.NotEqual(-1, id);

        var doc = new XmlDocument();
        XmlElement element = doc.CreateElement("Strips");
        doc.AppendChild(element);
        strips.Save(new XmlSaveFile(doc, "ws.xml"), element);
        var loaded = new LedStripCollection();
        loaded.Load(new XmlLoadFile(doc, "ws.xml"), element);

        LedStrip back = Assert.Single(loaded.LEDStrips);
        Assert.Equal(id, back.Id);
        Assert.Equal("Front", back.Name);
        Assert.Equal(12f, back.GlowSize);
        Assert.Equal(40f, back.MaxBrightness);
    }

    // Job 1: the strip editor's add-strip command (Ctrl+Q/Ctrl+W in the mapping window) puts a
    // new strip of that id, name and type into the workspace's strips; its undo takes it out.
    [Fact]
    public void AddStripPutsANewStripIntoTheWorkspaceAndUndoTakesItOut()
    {
        TestHost.Started();
        var context = new MainViewModel(ApplicationHost.GetInstance());
        context.Workspace.InitializeElements();
        int id = context.WEStrips.NextFreeId();
        var add = new AddStripAction(id, "Ring", true);

        add.Execute(context);
        LedStrip strip = Assert.Single(context.WEStrips.LEDStrips, s => s.Id == id);
        Assert.Equal("Ring", strip.Name);
        Assert.True(strip.IsAnalog);

        add.InvExecute(context);
        Assert.DoesNotContain(context.WEStrips.LEDStrips, s => s.Id == id);
    }
}
