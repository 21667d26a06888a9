/*
 * Lets the user configure a render of a scene or a show to a video file and start or stop it. The
 * model holds the scene or show, output path, size, frame rate and repeat flag, and the
 * model-taking constructor builds the render task from them. The start button copies the current
 * settings into that task and passes it to the application's task machine. The stop and close
 * buttons terminate it. Each button handler that touches the model or task first takes the
 * LockManager write lock.
 */
using System;
using System.Diagnostics.Metrics;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using NP.Utilities;
using ReactiveUI;

namespace LSS.GUI.Others;

public partial class VideoRenderWindow : LSSWindow
{
    public override bool AllowSavingWindowsGeometries => false;

    public override RootDockGroup? RootDockGroup => null;

    public VideoRenderWindow()
    {
        model = new VideoRenderWindowModel();
        Init();
        InitializeComponent();
    }

    /// <summary>
    /// A task is built only when Scene or Show is set, with Scene checked first. Otherwise Task
    /// stays null. WidthHeight is passed as both width and height, so the output is square.
    /// </summary>
    public VideoRenderWindow(VideoRenderWindowModel model)
    {
        this.model = model;
        if (model.Scene != null)
        {
            this.Title = "Render " + model.Scene.Name + " to Video";
            model.Task = new(model.Scene, model.VideoPath,
                model.WidthHeight, model.WidthHeight, model.Fps,
                model.Repeat);
        }
        else if (model.Show != null)
        {
            this.Title = "Render " + model.Show.Name + " to Video";
            model.Task = new(model.Show, model.VideoPath,
                model.WidthHeight, model.WidthHeight, model.Fps,
                model.Repeat);
        }

        Init();
        InitializeComponent();
    }

    public VideoRenderWindowModel? VideoRenderWindowModel
        => this.model as VideoRenderWindowModel;

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var dl = LockManager.Instance.WriteLock();
        GUIUtils.OpenUrl("docs/renderpreview/index.html", this);

    }

    private async void browseButton_OnClick(object? sender, RoutedEventArgs args)
    {
        var dialog = new SaveFileDialog();
        var mdl = VideoRenderWindowModel;

        dialog.Title = "Render Video";
        dialog.Filters.Add(new FileDialogFilter(){Name = "MP4 Video File", Extensions = {"mp4"}});
        dialog.Filters.Add(new FileDialogFilter(){Name = "PNG Image File", Extensions = { "png" }});
        // The suggested file name is the scene's name, or the show's name when there is no scene.
        if (this.VideoRenderWindowModel.Scene != null)
            dialog.InitialFileName = mdl.Scene.Name;
        else if (this.VideoRenderWindowModel.Show != null)
            dialog.InitialFileName = mdl.Show.Name;

        
            var result = await dialog.ShowAsync(this);
        

        // A null or empty dialog result leaves VideoPath unchanged.
        if (result != null && result.Length > 0)
        {
            // The lock is taken only for the model write, not while the dialog is awaited.
            using var dlock = LockManager.Instance.WriteLock();
            this.VideoRenderWindowModel.VideoPath = result;
        }
    }

    private void startRenderButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var dl = LockManager.Instance.WriteLock();
        var mdl = VideoRenderWindowModel;

        // Path, size and repeat are copied again here, so edits made after construction reach the
        // task. Fps is not copied, so the task keeps its constructor value.
        mdl.Task!.VideoPath = mdl.VideoPath;
        mdl.Task.Width = mdl.WidthHeight;
        mdl.Task.Height = mdl.WidthHeight;
        mdl.Task.Repeat = mdl.Repeat;

        ApplicationController.GetInstance().TaskMachine.TryChangeTask(
            mdl.Task);
    }

    private void stopRenderButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var dl = LockManager.Instance.WriteLock();
        var mdl = VideoRenderWindowModel;

        // Stopping keeps the task in the model, whereas the close button also clears it.
        if(mdl.Task != null)
            mdl.Task.Terminate();
    }

    private void closeButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var dl = LockManager.Instance.WriteLock();
        var mdl = VideoRenderWindowModel;
        if (mdl.Task != null)
        {
            // Terminate is called only on a running task. The task reference is dropped either
            // way.
            if (mdl.Task.IsRunning)
                mdl.Task.Terminate();

            mdl.Task = null;
        }

        Close();
    }

    /// <summary>
    /// Closing is always allowed, and this path does not terminate a running task.
    /// </summary>
    protected override async Task<bool> OnClosing()
    {
        return true;
    }
}
