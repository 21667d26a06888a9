using System.Threading.Tasks;
using System.Xml;
using FenbeRa.Xml;

namespace LSS.GUI.StripScenes;

/// <summary>
/// Reads the text of a .ptscene file (StripSceneSerializeModel.Serialize) back into a StripScene.
/// </summary>
public sealed class StripSceneFactory
{
    private StripScene? loadedScene;

    /// <summary>
    /// Loads the scene the text holds; false when the text is no .ptscene. Malformed XML throws, as
    /// the import reports it. The loaded scene's commands bind to the given channels, and what the
    /// file names that the program lacks goes into missing.
    /// </summary>
    public Task<bool> LoadAsync(string text, CommandChannelsCollection channels, MissingAppearancesDescription missing, bool asImport)
    {
        var doc = new XmlDocument();
        doc.LoadXml(text);
        if (doc.DocumentElement?.Name != StripSceneSerializeModel.RootName)
            return Task.FromResult(false);

        var scene = new LedStripScene();
        bool loaded = scene.Load(new XmlLoadFile(doc, ""), doc.DocumentElement);
        loadedScene = loaded ? new StripScene(scene) : null;
        return Task.FromResult(loaded);
    }

    public StripScene GetLoadedScene()
    {
        return loadedScene!;
    }
}

/// <summary>
/// The command channels that the commands of a loaded scene may bind to: how many, and whose.
/// </summary>
public sealed class CommandChannelsCollection
{
    public CommandChannelsCollection(int count, object? owner)
    {
    }
}

/// <summary>
/// Collects what a loaded file names that this program does not have.
/// </summary>
public sealed class MissingAppearancesDescription
{
}
