/*
 * Merges the animation groups of a library XML file into context.Library and then refreshes the
 * open window. Execute first creates a missing file from the default libs.ini in the resources
 * folder. It then tries two root formats in turn and hands each matching child node to
 * LoadEffectsLibraryFrom2_0. That helper appends the loaded groups and renames any new group whose
 * name is already used by a group that existed before the load.
 */
global using LibsLoader = ImportLibraryAction;
using System.IO;
using System.Xml;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

public sealed class ImportLibraryAction : CommandBase2
{
    private string pathToFile;

    public ImportLibraryAction()
    {
    }

    /// <summary>The library file whose groups are merged in (libs.ini at the start).</summary>
    public ImportLibraryAction(string pathToFile)
    {
        this.pathToFile = pathToFile;
    }

    public override string TypeName { get => "ImportLibraryFile"; }
    public override string DisplayName => "Open library";

    public override string GenerateDescription(MainViewModel context)
    {
        return "Import library";
    }

    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        pathToFile = "";
    }

    public override void Copy(CommandBase2 context)
    {
        Clear();

        ImportLibraryAction data = (ImportLibraryAction)context;

        pathToFile = data.pathToFile;
    }

    public override CommandBase2 Clone()
    {
        ImportLibraryAction context = new ImportLibraryAction();

        context.Copy(this);

        return context;
    }

    public override void Execute(MainViewModel context)
    {
        XmlLoadFile file = new XmlLoadFile();

        XmlLoadingContext loadingContext = new XmlLoadingContext();

        // When the default is also missing, nothing is created, but the Open calls below still run
        // and the import is still logged.
        if(!File.Exists(pathToFile))
        {
            string defLibPath = Path.Combine(ApplicationHost.GetInstance().Context.Paths.ResourcesPath, "libs.ini");

            if(File.Exists(defLibPath))
                File.Copy(defLibPath, pathToFile);
        }

        // The LSS2.0Libs root with AnimationLibrary children is tried first, and the LSS2 root
        // with EffectsLibrary children only when that Open returns false. Both formats use the
        // same loader.
        if (file.Open(pathToFile, "LSS2.0Libs", loadingContext)) // open 2.0 format
        {
            XmlNode ndeRoot = file.RootNode;

            foreach (XmlNode ndeChild in ndeRoot.ChildNodes)
            {
                if (ndeChild.Name == "AnimationLibrary")
                {
                    this.LoadEffectsLibraryFrom2_0(context.Library, file, ndeChild);
                }
            }
        }
        else if (file.Open(pathToFile, "LSS2", loadingContext)) // open 2.0 effects library
        {
            XmlNode ndeRoot = file.RootNode;

            foreach (XmlNode ndeChild in ndeRoot.ChildNodes)
            {
                if (ndeChild.Name == "EffectsLibrary")
                {
                    this.LoadEffectsLibraryFrom2_0(context.Library, file, ndeChild);
                }
            }
        }

        EZLogger.Info("Import library " + pathToFile);

        ShellWindow shellWindow = context.NewShellWindow;

        // Only one UI is refreshed: the shell window's active view if a shell window exists,
        // otherwise the last opened older window.
        if(shellWindow != null)
        {
            shellWindow.ActiveView?.Refresh();
        }
        else
        {
            LSSWindow lssWindow = context.LastOpenedWindow;

            if (lssWindow != null)
            {
                lssWindow.UpdateControls();
            }
        }
    }

    private void LoadEffectsLibraryFrom2_0(AnimationLibrary2 library, XmlLoadFile file, XmlNode node)
    {
        // Groups below this index existed before the load. Only the groups after it, appended by
        // LoadFromXml, are renamed, and only against the earlier ones.
        int groupsCount = library.Groups.Count;

        library.LoadFromXml(file, node);

        for(int i = groupsCount; i < library.Groups.Count; i++)
        {
            var group = library.Groups[i];

            group.Name = FilePaths.RemoveLastWhiteSpaces(group.Name);

            // Repeats until the name matches none of the earlier groups, incrementing its counter
            // each time a match is found.
            while(true)
            {
                bool nameIsOk = true;

                for (int j = 0; j < groupsCount; j++)
                {
                    var nextGroup = library.Groups[j];

                    if (nextGroup.Name == group.Name)
                    {
                        nameIsOk = false;
                        break;
                    }
                }

                if (nameIsOk)
                    break;
                else
                    group.Name = FilePaths.IncrementCounterForName(group.Name);
            }
        }
    }
}
