using System.Reflection;
using System.Xml;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class TestLightPlugin : IPlugin
{
    public int Level;
    public virtual string TypeName => "TestLight";
    public void Save(XmlSaveFile saveFile, XmlElement parent) =>
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Level", Level.ToString());
    public bool Load(XmlLoadFile loadFile, XmlNode parent) =>
        int.TryParse(parent["Level"]?.InnerText, out Level);
}

public class TestSpotPlugin : TestLightPlugin
{
    public override string TypeName => "TestSpot";
}

public class PluginUtilsTests
{
    [Fact]
    public void ASavedPluginLoadsBackAsTheClassItsTypeNames()
    {
        var doc = new XmlDocument();
        var saveFile = new XmlSaveFile(doc, "plugins.xml");
        var root = doc.CreateElement("Root");
        doc.AppendChild(root);
        PluginUtils.SavePlugin("Light", new TestSpotPlugin { Level = 7 }, saveFile, root);

        bool loaded = PluginUtils.TryToLoadPlugin("Light", new XmlLoadFile(doc, "plugins.xml"), root.FirstChild!,
            typeof(TestLightPlugin), Assembly.GetExecutingAssembly(), out IPlugin? plugin);

        Assert.True(loaded);
        var spot = Assert.IsType<TestSpotPlugin>(plugin);
        Assert.Equal(7, spot.Level);
    }
}
