/*
 * Asks the user whether to save the changed strip scene and applies the answer to the shared scene
 * being edited. It also passes the export and import button clicks on to OnExport and OnImport.
 * Yes rebuilds the scene preview, No copies origScene back over the edits, and Cancel leaves the
 * scene as it is.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.GUI.Timelines;
using LSS.GUI.Timelines.Editor;
using FenbeRa.SystemUtils;
using LSS4.Utils;
using NP.Ava.UniDock;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media;
using System;
using Avalonia.LogicalTree;
using Avalonia.Controls.Primitives;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Data;
using Avalonia.Threading;
using System.Runtime.CompilerServices;
using Avalonia.Data.Converters;
using LSS.Utils.FFmpeg;
using System.Collections.Concurrent;
using System.Net.Http;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Utilities;
using Avalonia.Collections;
using Newtonsoft.Json;
using System.Xml.Serialization;
using LSS.Calendars;
using System.Net.Http.Json;
using LSS.CommunicationEvents;
using System.Numerics;

namespace LSS.GUI.StripScenes;

public partial class StripSceneWindow : LSSWindow
{
    private async Task<ButtonResult> SceneForEditChangedMessageBox()
    {
        var msgbox = MessageBoxManager.GetMessageBoxStandard(new()
        {
            ContentTitle = "",
            ContentMessage = "Strip scene has been changed.\nDo you really want to save it?",
            ButtonDefinitions = ButtonEnum.YesNoCancel,
            Icon = MsBox.Avalonia.Enums.Icon.None,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
        }
        );
        // The write lock is taken only after the dialog closes, so it is not held while the user
        // decides.
        var result = await msgbox.ShowWindowDialogAsync(this);
        using var __ = LockManager.Instance.WriteLock();
        var scene = AppContext.SceneForEdit;
        if (result == ButtonResult.Yes)
        {
            // Any existing preview is removed before UpdateScenePreview(true) builds a new one.
            if (scene.PreviewImage != default)
            {
                scene.RemovePreview();
            }
            scene.UpdateScenePreview(true);
        }
        else if (result == ButtonResult.No)
        {
            // Choosing No throws away the edits by copying the saved original state back onto the
            // scene.
            scene.WriteFrom(origScene);
        }
        // Cancel changes nothing here, and the caller gets the button result to decide what to do
        // next.
        return result;
    }

    private async void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        OnExport();
    }

    private async void ImportButton_Click(object sender, RoutedEventArgs e)
    {
        OnImport();
    }
}
