using System.Xml;
using FenbeRa.Xml;
using Xunit;

namespace LSS4.Tests.LSS;

public class LooseSZWorkspaceTests
{
    // A selection group is saved with the workspace (the SelectionGroups module writes each one)
    // and read back on load: its name and strips in file order (an id below 0 in the file reads
    // as 0), and a copy of the loaded group keeps a strip list of its own.
    [Fact]
    public void SelectionGroupReadsBackItsNameAndStripsAndItsCopyKeepsItsOwnStrips()
    {
        var doc = new XmlDocument();
        XmlElement element = doc.CreateElement("SelectionGroup");
        doc.AppendChild(element);
        new SelectionGroup("Front", new[] { 7, 2, 5 }).Save(new XmlSaveFile(doc, "groups.xml"), element);
        XmlUtils.AppendElement(doc, element, "StripID", "-3");

        var loaded = new SelectionGroup();
        loaded.Load(new XmlLoadFile(doc, "groups.xml"), element);

        Assert.Equal("Front", loaded.Name);
        Assert.Equal(new[] { 7, 2, 5, 0 }, loaded.StripIDs);
        SelectionGroup copy = loaded.Clone();
        copy.StripIDs.Add(9);
        Assert.Equal(4, loaded.StripIDs.Count);
    }
}
