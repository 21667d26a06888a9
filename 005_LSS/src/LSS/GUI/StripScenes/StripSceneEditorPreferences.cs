using System.IO;
using System.Xml;

namespace LSS.GUI.StripScenes;

/// <summary>
/// The strip-scene editor's own preferences, kept in stripSceneEditor.xml in the ini directory: the
/// folder that animations were last exported to.
/// </summary>
public sealed class StripSceneEditorPreferences
{
    private const string FileName = "stripSceneEditor.xml";

    private static StripSceneEditorPreferences? single;

    public static StripSceneEditorPreferences Single => single ??= Load();

    public string? ExportAnimationDialogLocation { get; set; }

    private static string FilePath => Path.Combine(ApplicationHost.GetInstance().Context.Paths.IniDirectory, FileName);

    private static StripSceneEditorPreferences Load()
    {
        var preferences = new StripSceneEditorPreferences();
        if (File.Exists(FilePath))
        {
            var doc = new XmlDocument();
            doc.Load(FilePath);
            preferences.ExportAnimationDialogLocation = doc.DocumentElement?["ExportAnimationDialogLocation"]?.InnerText;
        }
        return preferences;
    }

    public void Save()
    {
        var doc = new XmlDocument();
        var root = doc.CreateElement("StripSceneEditorPreferences");
        doc.AppendChild(root);
        if (ExportAnimationDialogLocation != null)
            root.AppendChild(doc.CreateElement("ExportAnimationDialogLocation")).InnerText = ExportAnimationDialogLocation;
        doc.Save(FilePath);
    }
}
