using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

/// <summary>
/// Builds the pointer events the MCP pointer commands raise on a control, and injects a left
/// button at a screen point. Stand-in for the operating system's input injection, which this
/// platform does not offer a program: the screen point goes to the main window, and the events go
/// to its control under that point, as the system would deliver them.
/// </summary>
public static class MouseInjector
{
    static readonly Pointer mouse = new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true);

    static ulong Timestamp => (ulong)System.Environment.TickCount64;

    public static PointerPressedEventArgs CreatePointerPressedArgs(Interactive target, Point point)
    {
        if (target is not Visual visual)
            return null;
        var props = new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed);
        return new PointerPressedEventArgs(target, mouse, visual, point, Timestamp, props, KeyModifiers.None);
    }

    public static PointerEventArgs CreatePointerMovedArgs(Interactive target, Point point)
    {
        if (target is not Visual visual)
            return null;
        var props = new PointerPointProperties(RawInputModifiers.None, PointerUpdateKind.Other);
        return new PointerEventArgs(InputElement.PointerMovedEvent, target, mouse, visual, point, Timestamp, props, KeyModifiers.None);
    }

    public static PointerReleasedEventArgs CreatePointerReleasedArgs(Interactive target, Point point)
    {
        if (target is not Visual visual)
            return null;
        var props = new PointerPointProperties(RawInputModifiers.None, PointerUpdateKind.LeftButtonReleased);
        return new PointerReleasedEventArgs(target, mouse, visual, point, Timestamp, props, KeyModifiers.None, MouseButton.Left);
    }

    public static void PressLeftButton(int screenX, int screenY) => Inject(screenX, screenY, CreatePointerPressedArgs);

    public static void MoveCursor(int screenX, int screenY) => Inject(screenX, screenY, CreatePointerMovedArgs);

    public static void ReleaseLeftButton(int screenX, int screenY) => Inject(screenX, screenY, CreatePointerReleasedArgs);

    static void Inject(int screenX, int screenY, System.Func<Interactive, Point, PointerEventArgs> create)
    {
        var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (window == null)
            return;
        var pos = window.PointToClient(new PixelPoint(screenX, screenY));
        var target = window.GetVisualsAt(pos).OfType<Interactive>().FirstOrDefault();
        if (target == null)
            return;
        var args = create(target, window.TranslatePoint(pos, (Visual)target) ?? new Point(0, 0));
        if (args != null)
            target.RaiseEvent(args);
    }
}
