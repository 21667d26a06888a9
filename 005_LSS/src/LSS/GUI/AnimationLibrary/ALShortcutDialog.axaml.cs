/*
 * Lets the user pick a keyboard shortcut for one library animation by pressing it. On key release,
 * a bare modifier is ignored; any other key is combined with the held Shift, Ctrl and Alt state
 * into a Hotkey. The animation's address is looked up in the library, and a HotkeyCommand is sent
 * through the ApplicationController before the window closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Interactivity;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.KeyboardUtils;

namespace LSS.GUI.AnimationLibrary;

public partial class ALShortcutDialog : Window
{
    private LibraryAnimation libAnim;

    public ALShortcutDialog()
    {
        ShowInTaskbar = false;
        // LibAnim stays null here, so it must be assigned before a key is released.
        LibAnim = null;
        InitializeComponent();
    }
    
    public ALShortcutDialog(LibraryAnimation libAnim)
    {
        ShowInTaskbar = false;
        LibAnim = libAnim;
        InitializeComponent();
    }

    public LibraryAnimation LibAnim
    {
        get => libAnim;
        set => libAnim = value;
    }

    private void cancelButton_OnClick(object sender, RoutedEventArgs args)
    {
        Close();
    }
    
    protected override void OnKeyUp(KeyEventArgs e)
    {
        // Returning on a lone modifier keeps the dialog open, so Ctrl+S is taken from the S
        // release rather than from Ctrl's.
        if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.LeftShift || e.Key == Key.RightShift) return;
        
        Hotkey h;
        AddressKind ad;
        
        bool shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
        // Meta is treated as Ctrl.
        bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;
        bool alt = (e.KeyModifiers & KeyModifiers.Alt) == KeyModifiers.Alt;

        var library = ApplicationController.GetInstance().Context.Library;
        
        ad = library.LocateAnimation(LibAnim);
        
        // Escape sends a null hotkey instead of being recorded as a shortcut.
        if(e.Key == Key.Escape)
            ApplicationController.GetInstance().ExecuteCommand(new HotkeyCommand(ad, null), ActionKind.None, true, false);
        else
        {
            h = new Hotkey()
            {
                Key = e.Key
            };

            if (shift)
                h.Shift = true;

            if (ctrl)
                h.Ctrl = true;

            if (alt)
                h.Alt = true;

            ApplicationController.GetInstance().ExecuteCommand(new HotkeyCommand(ad, h), ActionKind.None, true, false);
        }
        
        Close();
    }
}
