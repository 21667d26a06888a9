/*
 * Writes the workspace's effects library into a new XML save file at a stored path; the global
 * alias lets other code call this class SaveLibraryCommand.
 */
global using SaveLibraryCommand = ExportLibraryFileAction;
using FenbeRa.Xml;

public class ExportLibraryFileAction : CommandBase2
{
    #region Porperties

    public override string TypeName => "ExportLibraryFile";
    public override string DisplayName => "Save library";

    public override string GenerateDescription(MainViewModel ws)
    {
        return $"Export library";
    }

    public override ActionKind ActionType 
        => ActionKind.EditLibrary;

    #endregion

    public ExportLibraryFileAction()
    {
    }

    /// <summary>The file the library is written to (libs.ini when the program closes).</summary>
    public ExportLibraryFileAction(string filePath)
    {
        _filePath = filePath;
    }

    #region Methods

    public override void Clear()
    {
        // An empty path is the state after the parameterless constructor, Clear, or copying from
        // an action that had none.
        _filePath = "";
    }

    public override void Copy(CommandBase2 src)
    {
        Clear();

        var srcAction = (ExportLibraryFileAction)src;

        _filePath = srcAction._filePath;
    }

    public override CommandBase2 Clone()
    {
        var ret = new ExportLibraryFileAction();

        ret.Copy(this);

        return ret;
    }

    public override void Execute(MainViewModel ws)
    {
        var saveFile = new XmlSaveFile();
        var savingCtx = new XmlSavingContext();

        // If the save file cannot be set up, nothing is written and Execute returns without
        // reporting it.
        if (!saveFile.Init("LSS2", out var root, _filePath, savingCtx))
            return;

        var libraryNode = saveFile.XmlDoc.CreateElement("EffectsLibrary");

        // The library fills its own EffectsLibrary element, which is then attached under the root
        // that Init returned.
        ws.Library.Save(saveFile, libraryNode);

        root.AppendChild(libraryNode);

        // Reached only when Init succeeded, so every opened save file is closed here.
        saveFile.Close();
    }

    #endregion

    #region Private data memebers

    private string _filePath = "";

    #endregion
}
