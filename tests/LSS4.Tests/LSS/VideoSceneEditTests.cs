using System;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.MultiScenes;
using LSS.GUI.VideoScenes;
using Xunit;
using MainWindow = LSS.GUI.MainWindow.MainWindow;

namespace LSS4.Tests.LSS;

// Job 1: a video scene added to a bank is selected (as a click on its tile selects it) and edited
// in VideoSceneWindow; the layers view's Add Layer dialog adds a text element, and the running
// render loop hands that element's rendered preview to the scene editor.
[Collection("ApplicationHost")]
public class VideoSceneEditTests
{
    [AvaloniaFact]
    public void ATextElementAddedInTheSceneWindowRendersIntoTheEditorsPreview()
    {
        var host = ApplicationHost.GetInstance();
        var main = VideoHeadless.OpenMainWindow(host);
        var context = host.Context;
        try
        {

        main.WindowContext.ExecuteCommand(new InsertBankCommand(new SceneBank("Video")), true);
        int bank = context.WEBanks.Banks.ToList().FindIndex(b => b.Name == "Video");
        main.WindowContext.ExecuteCommand(new InsertSceneAction(new SceneAddress(0, bank), new VideoScene()), true);
        var scene = (VideoScene)context.WEBanks.Banks[bank].Scenes[0];
        main.WindowContext.ExecuteCommand(new SelectSceneAction3(0, bank, true), true);
        Assert.Same(scene, context.SelectedScene);

        var window = new VideoSceneWindow(scene);
        window.OpenDialog(main, true);
        Dispatcher.UIThread.RunJobs();
        Click(window.GetVisualDescendants().OfType<Button>().First(b => b.Name == "addVideoElementButton"));
        Dispatcher.UIThread.RunJobs();
        var dialog = window.OwnedWindows.OfType<AddVideoElementDialog>().Single();
        dialog.FindControl<ListBox>("videoElementsTypeListbox")!.SelectedIndex = 2;
        Click(dialog.FindControl<Button>("okButton")!);

        var text = Assert.IsType<IGText>(Assert.Single(scene.Elements).IG);
        var until = DateTime.Now.AddSeconds(20);
        bool previewed = false;
        while (!previewed && DateTime.Now < until)
        {
            Dispatcher.UIThread.RunJobs();
            using (global::FenbeRa.SystemUtils.LockManager.Instance.ReadLock())
                previewed = host.RenderingMachine.Context.GetPlaybackItems().Any(p => p.Element == text && p.Thumbnail != null);
            Thread.Sleep(20);
        }
        window.Close();
        Assert.True(previewed);
        }
        finally
        {
            host.RenderingMachine.Stop();
        }
    }

    // Job 4: the main window's Background button opens MultiSceneWindow on the workspace's
    // background layers (its code-built tree, menu and images), and its layers view lists them.
    [AvaloniaFact]
    public void MultiSceneWindowOpensOnTheBackgroundAndListsItsLayers()
    {
        var host = ApplicationHost.GetInstance();
        var main = VideoHeadless.OpenMainWindow(host);
        try
        {
        var background = host.Context.WELayers.Background;
        background.AddLayer(new SceneLayer(new VideoScene { Name = "Layer video" }));

        var window = new MultiSceneWindow(background, "Background");
        window.OpenDialog(main, true);
        Dispatcher.UIThread.RunJobs();

        var layers = window.GetVisualDescendants().OfType<ListBox>().First(l => l.Name == "layersListbox");
        Assert.Contains(layers.Items, item => item is SceneLayer layer && layer.Scene.Name == "Layer video");
        window.Close();
        }
        finally
        {
            host.RenderingMachine.Stop();
        }
    }

    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
}

