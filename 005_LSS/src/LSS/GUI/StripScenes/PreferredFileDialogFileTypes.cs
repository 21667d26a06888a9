using System.Collections.Generic;
using Avalonia.Platform.Storage;

namespace LSS.GUI.StripScenes;

/// <summary>
/// The file types the strip-scene window's file dialogs offer.
/// </summary>
public static class PreferredFileDialogFileTypes
{
    private static readonly FilePickerFileType PTScene = new("Strip scene animations")
    {
        Patterns = new[] { "*.ptscene" },
    };

    public static IReadOnlyList<FilePickerFileType> GetInmportExportPTScene()
    {
        return new[] { PTScene };
    }

    public static IReadOnlyList<FilePickerFileType> GetSaveStripSceneAnimsType()
    {
        return new[] { PTScene };
    }
}
