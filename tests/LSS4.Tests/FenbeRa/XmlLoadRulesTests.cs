using System;
using System.Xml;
using FenbeRa.Xml;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class XmlLoadRulesTests
{
    class Fixture
    {
        [XmlSoltetixSerialized(SaveName = "Brightness", MinValue = 0, MaxValue = 100, DefaultValue = 50)]
        public int Brightness = 10;
        [XmlSoltetixSerialized(SaveName = "Name", IsRequired = true)]
        public string Name;
    }

    static XmlLoadFile Load(string xml, out XmlNode root)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        root = doc.DocumentElement!;
        return new XmlLoadFile(doc, "fixture.xml");
    }

    [Fact]
    public void ANumberOutsideItsRangeLoadsAsTheDefault()
    {
        var file = Load("<F><Brightness>250</Brightness><Name>a</Name></F>", out var root);
        var loaded = new Fixture();

        Assert.True(XmlLoadObject.Load(loaded, file, root));
        Assert.Equal(50, loaded.Brightness);
    }

    [Fact]
    public void AMissingRequiredFieldFailsTheWholeLoad()
    {
        var file = Load("<F><Brightness>20</Brightness></F>", out var root);

        Assert.ThrowsAny<Exception>(() => XmlLoadObject.Load(new Fixture(), file, root));
    }
}
