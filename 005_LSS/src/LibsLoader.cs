/*
 * Imports an animation or effects library from an XML file into the context's library when run as
 * an edit command, then refreshes the window that shows it. If the file is missing, libs.ini from
 * the resources directory is copied to that path first, so the load has something to read. The
 * file is opened as "LSS2.0Libs" and its AnimationLibrary nodes are read; only if that open fails
 * is it opened as "LSS2" and its EffectsLibrary nodes read. ToPlaylist trims each newly added
 * group's name and renumbers it until it no longer matches a group that existed before the import.
 */
using System.IO;
using System.Xml;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

/// <summary>
/// this is used to load library at runtime.
/// </summary>
public sealed class LibsLoader : IEditCommand
{
    /// <summary>
    /// Path of the file to import; Clear resets it to empty and Copy is the only other place that
    /// sets it.
    /// </summary>
    private string fileName = "";

    public override string TypeName => "ImportLibraryFile";

    public override string DisplayName => "Open library";

    public override string GenerateDescription(ActionContext context)
    {
       return "Import library";
    }

    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        fileName = "";
    }

    /// <summary>
    /// The cast throws InvalidCastException if source is any other command type.
    /// </summary>
    public override void Copy(IEditCommand source)
    {
        Clear();

        var temp = (LibsLoader)source;

        fileName = temp.fileName;
    }

    public override IEditCommand Clone()
    {
        var clone = new LibsLoader();

        clone.Copy(this);

        return clone;
    }
    
    public override void Execute(ActionContext context)
    {
        var reader = new XmlLoadFile();
        var loadingContext = new XmlLoadingContext();

        // A missing file is seeded from the resource copy; if that resource is also absent nothing
        // is copied and the Open calls below run against the missing path.
        if(!File.Exists(fileName))
        {
            var file = Path.Combine(ApplicationController.GetInstance().Context.Paths.ResourcesPath, "libs.ini");

            if(File.Exists(file))
               File.Copy(file, fileName);
        }
        
        // The older identifier is tried only when the newer one fails, and each identifier is
        // paired with its own child node name.
        if (reader.Open(fileName, "LSS2.0Libs", loadingContext))
        {
            var rootNode = reader.RootNode;

            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if(node.Name== "AnimationLibrary")
                    ToPlaylist(context.Library, reader, node);
            }
        }
        else if (reader.Open(fileName, "LSS2", loadingContext))
        {
            var rootNode = reader.RootNode;
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if(node.Name== "EffectsLibrary")
                    ToPlaylist(context.Library, reader, node);
            }
        }

        // Logged whether or not either Open succeeded.
        EZLogger.Info("Import library " + fileName);

        // A new shell window takes priority; only when there is none are the last opened window's
        // controls updated.
        var newDesignWindow = context.NewShellWindow;
        
        if (newDesignWindow != null)
        {
            newDesignWindow.ActiveView?.Refresh();
        }
        else
        {
            var lastOpenedWindow = context.LastOpenedWindow;
            lastOpenedWindow?.UpdateControls();
        }
    }

    /// <summary>
    /// Groups at indices from currentCount onward count as newly loaded and are the only ones
    /// renamed. For example, with existing groups "Intro" and "Outro", a loaded "Intro " is trimmed
    /// to "Intro", clashes, and gets a new name from IncrementCounterForName.
    /// </summary>
    private void ToPlaylist(AnimationLibrary2 lib, XmlLoadFile loadFile, XmlNode node)
    {
        var currentCount = lib.Groups.Count;

        lib.LoadFromXml(loadFile, node);

        for (var i = currentCount; i < lib.Groups.Count; i++)
        {
            var group = lib.Groups[i];

            group.Name = FilePaths.RemoveLastWhiteSpaces(group.Name);

            while (true)
            {
                var hasSimilarGroup = false;

                // New names are compared only with groups that existed before this load, not with
                // other groups loaded in the same call.
                for (var j = 0; j < currentCount; j++)
                {
                    var current = lib.Groups[j];

                    if (current.Name != group.Name) continue;

                    hasSimilarGroup = true;

                    break;
                }

                if (!hasSimilarGroup)
                    break;

                // The loop repeats after each rename, so it ends only once the name differs from
                // every earlier group.
                group.Name = FilePaths.IncrementCounterForName(group.Name);
            }
        }
    }
}
