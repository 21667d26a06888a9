using System;
using System.IO;
using Avalonia;
using Avalonia.Input;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.MainWindow;
using Xunit;
using MainWindow = LSS.GUI.MainWindow.MainWindow;

namespace LSS4.Tests.LSS;

// Job 6 of the start: with the main window open as App.CompleteApplicationStart opens it, a bank
// is added and renamed through the window's WindowContext (as its bank buttons do), then undo and
// redo walk that history back and forth; removing it takes it out again.
[Collection("ApplicationHost")]
public class StartBankTests
{
    [AvaloniaFact]
    public void BankAddRenameRemoveGoThroughTheMainWindowsUndoHistory()
    {
        var host = ApplicationHost.GetInstance();
        var window = VideoHeadless.OpenMainWindow(host);
        var context = host.Context;
        int before = context.WEBanks.Banks.Count;

        window.WindowContext.ExecuteCommand(new InsertBankCommand(new SceneBank("Added")), true);
        window.WindowContext.ExecuteCommand(new RenameBankAction(before, "Renamed"), true);
        Assert.Equal("Renamed", context.WEBanks.Banks[before].Name);

        window.WindowContext.Undo();
        Assert.Equal("Added", context.WEBanks.Banks[before].Name);
        window.WindowContext.Undo();
        Assert.Equal(before, context.WEBanks.Banks.Count);
        window.WindowContext.Redo();
        window.WindowContext.Redo();
        Assert.Equal("Renamed", context.WEBanks.Banks[before].Name);

        window.WindowContext.ExecuteCommand(new RemoveBankAction(before), true);
        Assert.Equal(before, context.WEBanks.Banks.Count);
        Dispatcher.UIThread.RunJobs();
        host.RenderingMachine.Stop();
    }

    // Job 6: an image file dropped onto a bank (BankUC's drop handler) becomes a video scene named
    // after the file, appended to the selected bank and selected, in one undo step.
    [AvaloniaFact]
    public void AnImageDroppedOntoABankBecomesAVideoSceneOfThatBank()
    {
        var host = ApplicationHost.GetInstance();
        var window = VideoHeadless.OpenMainWindow(host);
        var context = host.Context;
        string image = Path.Combine(Path.GetTempPath(), "Dropped Photo.png");
        File.WriteAllBytes(image, Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
        bool wasImmediate = ApplicationHost.ExecuteImmediately;
        VideoHeadless.SetExecuteImmediately(true);
        try
        {
            var bank = context.SelectedBank;
            int before = bank.Scenes.Count;
            var bankUC = new BankUC { Bank = bank };
            var data = new DataObject();
            data.Set(DataFormats.Files, Array.Empty<object>());
            data.Set(DataFormats.FileNames, new[] { image });
            bankUC.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, bankUC, new Point(), KeyModifiers.None));

            Assert.Equal(before + 1, bank.Scenes.Count);
            var scene = Assert.IsType<VideoScene>(bank.Scenes[before]);
            Assert.Equal("Dropped Photo", scene.Name);
            Assert.Same(scene, context.SelectedScene);
            using (global::FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) // as the Undo button does, away from the render loop
                window.WindowContext.Undo();
            Assert.Equal(before, bank.Scenes.Count);
        }
        finally
        {
            VideoHeadless.SetExecuteImmediately(wasImmediate);
            File.Delete(image);
            Dispatcher.UIThread.RunJobs();
            host.RenderingMachine.Stop();
        }
    }
}
