/*
 * Imports a list of video files one at a time, each as a new video scene with an MJPEG element
 * appended to the selected bank. CanStartCore runs under the write lock and posts ImportNext for
 * the next file only when no import is busy. busy stays true until that import finishes, either
 * directly in ImportNext or later in the converter dialog's converted or canceled handler. While
 * the dialog runs, an unusable file's scene stays inserted; the converted path is then applied to
 * it, or the insertion is undone.
 */
global using ImportFilesTask = MjpegBatchAction;
using System.Collections.Generic;
using System.IO;
using Avalonia.Controls;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI;
using LSS.GUI.Tools;
using LSS.GUI.VideoScenes;
using FenbeRa.SystemUtils;

public sealed class MjpegBatchAction : TaskStateBase
{
  /// <summary>
  /// Index of the next file; ImportNext advances it before importing, so a file is never taken
  /// twice.
  /// </summary>
  private int currentIndex;
  private bool busy;
  private List<string> files = new List<string>();

  public MjpegBatchAction(List<string> filePaths)
  {
    foreach (string filePath in filePaths)
    {
      files.Add(filePath);
    }
  }

  protected override void OnStarted(MainViewModel context)
  {
    UiDispatcher.PostWithWriteLock(_ => { }, null);
  }

  /// <summary>
  /// Returns true while an import is pending, and false once every file has been taken. For
  /// example, with two files, the call after both imports end finds currentIndex 2 and returns
  /// false.
  /// </summary>
  protected override bool CanStartCore(MainViewModel context)
  {
    using (LockManager.Instance.WriteLock())
    {
      if (busy)
        return true;

      busy = true;

      if (files.Count <= currentIndex)
        return false;

      UiDispatcher.PostWithWriteLock(_ => ImportNext(context), null);
    }

    return true;
  }

  protected override void OnFinished(MainViewModel context)
  {
    UiDispatcher.PostWithWriteLock(_ => { }, null);
  }

  protected override void OnConcluded(MainViewModel context)
  {
  }

  private void ImportNext(MainViewModel context)
  {
    WindowContext windowContext = context.MainOpenedWindow.WindowContext;

    string filePath = files[currentIndex++];
    string name = Path.GetFileNameWithoutExtension(filePath);

    // The new scene's index equals the current scene count, so the scene is appended after the
    // last one.
    SceneKey sceneKey = new SceneKey(((IReadOnlyCollection<Scene>)context.SelectedBank.Scenes).Count, context.SelBankIndex);

    InsertSceneAction insertScene = new InsertSceneAction(sceneKey, new VideoScene() { Name = name });

    windowContext.ExecuteCommand(
      new MultiCommand2(
        insertScene,
        new SelectSceneAction3(((IReadOnlyCollection<Scene>)context.SelectedBank.Scenes).Count, 0, false, true, false),
        new AddVideoElementAction(sceneKey, new SceneElement() { ImageGenerator = new IGMjpeg() }),
        true,
        "Insert video " + name),
      true);

    // This stays a separate undo step. On success it is merged into the insert command; on
    // failure, the Undo below reverts only this step.
    windowContext.ExecuteCommand(new SetMjpegFilePathAction(sceneKey, 0, filePath), true);

    VideoScene scene = context.Workspace.GetScene(sceneKey) as VideoScene;
    IGMjpeg mjpegGenerator = scene.Elements[0].ImageGenerator as IGMjpeg;

    if (mjpegGenerator.IsValid)
    {
      windowContext.MergeTwoLastCommands();
      windowContext.ExecuteCommand(IGUC.GenerateCommandForApplyingImageAspectRatio(sceneKey, 0), true);
      windowContext.MergeTwoLastCommands();
      busy = false;
      return;
    }

    // Undoing the unmerged path command leaves the inserted scene in place as the last scene,
    // which OnVideoFileConverted addresses with Count - 1.
    windowContext.Undo();
    windowContext.RemoveUndoedCommands();

    IGMjpegFileConverterDialog dialog = new IGMjpegFileConverterDialog(filePath);
    dialog.Topmost = true;
    dialog.ShowDialog((Window)ApplicationHost.GetInstance().Context.LastOpenedWindow);
    context.MainOpenedWindow.CenterDialogInParent(dialog);
    dialog.VideoFileConverted += OnVideoFileConverted;
    dialog.Canceled += OnConvertCanceled;
  }

  private void OnVideoFileConverted(string convertedFilePath)
  {
    using (LockManager.Instance.WriteLock())
    {
      MainViewModel context = ApplicationHost.GetInstance().Context;
      WindowContext windowContext = context.MainOpenedWindow.WindowContext;

      SceneKey sceneKey = new SceneKey(((IReadOnlyCollection<Scene>)context.SelectedBank.Scenes).Count - 1, context.SelBankIndex);

      windowContext.ExecuteCommand(new SetMjpegFilePathAction(sceneKey, 0, convertedFilePath), true);
      windowContext.MergeTwoLastCommands();
      windowContext.ExecuteCommand(IGUC.GenerateCommandForApplyingImageAspectRatio(sceneKey, 0), true);
      windowContext.MergeTwoLastCommands();
      busy = false;
    }
  }

  private void OnConvertCanceled()
  {
    using (LockManager.Instance.WriteLock())
    {
      MainViewModel context = ApplicationHost.GetInstance().Context;
      WindowContext windowContext = context.MainOpenedWindow.WindowContext;

      // A second undo reverts the insert command itself, so a canceled conversion leaves no scene
      // behind.
      windowContext.Undo();
      windowContext.RemoveUndoedCommands();
      busy = false;
    }
  }
}
