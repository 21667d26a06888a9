/*
 * Exposes the settings and running state of a video render window as bindable properties. Each
 * setter uses ReactiveUI's RaiseAndSetIfChanged, so views are notified only when a value actually
 * changes.
 */
using ReactiveUI;

namespace LSS.GUI.Others;

public class VideoRenderWindowModel : WindowModel
{
    VideoRecorder? task;
    Scene? scene;
    ScenePreview? show;
    int fps;
    int widthHeight;
    string videoPath;
    int repeat;

    public VideoRecorder? Task
    {
        get => task;
        set => this.RaiseAndSetIfChanged(ref task, value);
    }

    public Scene? Scene
    {
        get => scene;
        set => this.RaiseAndSetIfChanged(ref scene, value);
    }

    public ScenePreview? Show
    {
        get => show;
        set => this.RaiseAndSetIfChanged(ref show, value);
    }

    public int Fps
    {
        get => fps;
        set => this.RaiseAndSetIfChanged(ref fps, value);
    }

    public int WidthHeight
    {
        get => widthHeight;
        set => this.RaiseAndSetIfChanged(ref widthHeight, value);
    }

    /// <summary>
    /// This is computed on each read and has no setter or backing field, so it depends on VideoPath
    /// raising its change.
    /// </summary>
    public bool IsVideoPathFilled => videoPath != "";

    public string VideoPath
    {
        get => videoPath;
        // Without the second raise, bindings on IsVideoPathFilled would not refresh. It fires on
        // every set, even when the path is unchanged.
        set { this.RaiseAndSetIfChanged(ref videoPath, value); this.RaisePropertyChanged(nameof(IsVideoPathFilled)); }
    }

    public int Repeat
    {
        get => repeat;
        set => this.RaiseAndSetIfChanged(ref repeat, value);
    }
}
