/*
 * Command that writes the effects library from the action context into an XML file at its stored
 * path.
 */
using System.Xml;
using FenbeRa.Xml;

/// <summary>
/// Exports the effects library to a file
/// </summary>
public sealed class SaveLibraryCommand : IEditCommand
{
    string filePath;

    public override string TypeName => "ExportLibraryFile";

    public override string DisplayName => "Save library";

    public override string GenerateDescription(ActionContext context)
    {
        return "Export library";
    }

    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        filePath = "";
    }

    public override void Copy(IEditCommand command)
    {
        // Clear runs first, so the copy ends up with only the other command's path.
        Clear();
        var other = (SaveLibraryCommand)command;
        filePath = other.filePath;
    }

    public override IEditCommand Clone()
    {
        var ret = new SaveLibraryCommand();
        ret.Copy(this);
        return ret;
    }

    public override void Execute(ActionContext context)
    {
        var file = new XmlSaveFile();
        var savingContext = new XmlSavingContext();

        // If Init fails, the command returns without writing anything.
        if (!file.Init("LSS2", out XmlElement root, filePath, savingContext))
            return;

        // The library saves into its own EffectsLibrary element, which is attached under the root
        // from Init before the file is closed.
        var libraryElement = file.XmlDoc.CreateElement("EffectsLibrary");
        context.Library.Save(file, libraryElement);
        root.AppendChild(libraryElement);
        file.Close();
    }
}
