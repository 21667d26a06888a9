/*
 * Captures a keyboard shortcut for one selection group. On key release it ignores a bare modifier
 * key and builds a hotkey from the released key plus its Shift, Ctrl and Alt flags. It sends a
 * SetHotkeyCommand, carrying the group's position in the context's group list, through the last
 * opened window's context. Escape sends a null hotkey instead. The dialog closes after any
 * non-modifier key.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using LSS.Data;
using FenbeRa.SystemUtils;
using KeyboardUtils = FenbeRa.SystemUtils.KeyboardUtils;

namespace LSS.GUI.StripScenes;

public partial class SelectionGroupShortcutDialog : Window
{
    public SelectionGroupShortcutDialog()
    {
        ShowInTaskbar = false;
        SelectionGroup = null;
        InitializeComponent();
    }

    public SelectionGroupShortcutDialog(SelectionGroup selectionGroup)
    {
        ShowInTaskbar = false;
        
        SelectionGroup = selectionGroup;
        
        InitializeComponent();
    }
    
    private SelectionGroup? selectionGroup;
    public SelectionGroup? SelectionGroup
    {
        get => selectionGroup;
        set
        {
            selectionGroup = value;
        }
    }
    
    private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        Close();
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        // Ignoring a lone modifier keeps the dialog open, so for Ctrl+K the shortcut is taken when
        // K is released.
        if ( e.Key == Key.LeftShift || e.Key == Key.RightShift || 
             e.Key == Key.LeftAlt || e.Key == Key.RightAlt || 
             e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            return;
        
        bool shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
        // Meta sets the same Ctrl flag as Control.
        bool ctrl = ((e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control) ||
                    ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);
        bool alt = (e.KeyModifiers & KeyModifiers.Alt) == KeyModifiers.Alt;

        var self = ApplicationController.GetInstance().Context.LastOpenedWindow;

        var selectionGroups = ApplicationController.GetInstance().Context.WESelectionGroups;

        // The command names the group by its index in Groups, not by reference.
        int index = selectionGroups.Groups.IndexOf(SelectionGroup);
        
        if (e.Key == Key.Escape)
        {
            // A null hotkey clears the group's shortcut.
            self.WindowContext.ExecuteCommand(new SetHotkeyCommand(index, null), true);
        }
        else
        {
            KeyboardUtils.Hotkey hotkey = new()
            {
                Key = e.Key
            };

            if (shift)
                hotkey.Shift = true;

            if (ctrl)
                hotkey.Ctrl = true;

            if (alt)
                hotkey.Alt = true;
            
            self.WindowContext.ExecuteCommand(new SetHotkeyCommand(index, hotkey), true);
        }
        
        Close();
    }
}
