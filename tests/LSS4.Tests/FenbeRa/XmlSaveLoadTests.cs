using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using FenbeRa.Performance;
using FenbeRa.Xml;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class XmlSaveLoadTests
{
    class Settings
    {
        [XmlSoltetixSerialized(SaveName = "Count")] public int Count;
        [XmlSoltetixSerialized(SaveName = "Name")] public string Name;
        [XmlSoltetixSerialized(SaveName = "Enabled")] public bool Enabled;
        [XmlSoltetixSerialized(SaveName = "Color")] public ColorRGBW Color;
        [XmlSoltetixSerialized(SaveName = "Position")] public PointF Position;
        [XmlSoltetixSerialized(SaveName = "Levels", ChildName = "Level")] public List<int> Levels = new();
    }

    [Fact]
    public void FieldsSavedToAFileLoadBackWithTheSameValues()
    {
        var saved = new Settings
        {
            Count = 42, Name = "stage left", Enabled = true,
            Color = new ColorRGBW(10, 20, 30, 40, 255), Position = new PointF(1.5f, -2f),
            Levels = { 3, 1, 2 },
        };
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
        try
        {
            var saveFile = new XmlSaveFile();
            Assert.True(saveFile.Init("Settings", out XmlElement root, path, new XmlSavingContext()));
            Assert.True(XmlSaveObject.Save(saved, saveFile, root));
            Assert.True(saveFile.Close());

            var loadFile = new XmlLoadFile();
            Assert.True(loadFile.Open(path, "Settings", new XmlLoadingContext()));
            var loaded = new Settings();
            Assert.True(XmlLoadObject.Load(loaded, loadFile, loadFile.RootNode));
            loadFile.Close();

            Assert.Equal(42, loaded.Count);
            Assert.Equal("stage left", loaded.Name);
            Assert.True(loaded.Enabled);
            Assert.Equal(saved.Color, loaded.Color);
            Assert.Equal(saved.Position, loaded.Position);
            Assert.Equal(new[] { 3, 1, 2 }, loaded.Levels);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
