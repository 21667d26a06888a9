/*
 * Provides a control bound to one SelectionGroup, with buttons to open its shortcut dialog, rename
 * it or remove it. Each handler takes the global write lock from LockManager before it reads or
 * changes the selection groups in AppContext. Renames and removals are not applied directly but
 * through command objects that address the group by its position in the group list. Renaming goes
 * through EditNameDialog, whose NameConfirmed event calls back into this control.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.SystemUtils;
using Avalonia.Layout;
using LSS.GUI.Tools;
using FenbeRa.GUIUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Window = Avalonia.Controls.Window;

namespace LSS.GUI.StripScenes;

public partial class SelectionGroupUC : ChildWidget
{
    private SelectionGroup group;

    /// <summary>
    /// Only the setter takes the write lock; the getter reads the field without it.
    /// </summary>
    public static readonly DirectProperty<SelectionGroupUC, SelectionGroup> SelectionGroupProperty =
        AvaloniaProperty.RegisterDirect<SelectionGroupUC, SelectionGroup>(
            nameof(SelectionGroup),
            o => o.SelectionGroup,
            (o, v) => { using (LockManager.Instance.WriteLock()) { o.SelectionGroup = v; } });

    public SelectionGroup SelectionGroup
    {
        get => group;
        set => group = value;
    }

    public SelectionGroupUC()
    {
        InitializeComponent();

        UpdateControls();
    }

    public override void UpdateControls()
    {
    }

    /// <summary>
    /// The bounds of the screen that shows this control, in device-independent units.
    /// </summary>
    private Rect GetScreenBounds()
    {
        // Scaling by 1 keeps the returned screen numbers unchanged.
        return GUIUtils.GetScreenBounds(this).ToRect(1);
    }

    private void shortcutButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            SelectionGroupShortcutDialog dialog = new SelectionGroupShortcutDialog(group);

            StripSceneWindow win = AppContext.LastOpenedWindow as StripSceneWindow;
            Rect bounds = this.GetScreenBounds();

            dialog.ShowDialog(win);
            // The dialog is centered over its parent only after ShowDialog has been called.
            CenterDialogInParent(dialog);
        }
    }

    private void editNameButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            StripSceneWindow win = AppContext.LastOpenedWindow as StripSceneWindow;
            int editIndex = AppContext.WESelectionGroups.Groups.IndexOf(group);
            EditNameDialog dialog = new EditNameDialog("Rename Group", group.Name, null);
            // The confirmed name arrives in ChangeNameDialog_NameChanged, which does the actual
            // rename.
            dialog.NameConfirmed += ChangeNameDialog_NameChanged;
            dialog.ShowDialog(win);
            CenterDialogInParent(dialog);
        }
    }

    private void ChangeNameDialog_NameChanged(string name)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The index is looked up again when the name is confirmed, because the rename command
            // identifies the group by its position, not by reference.
            int editIndex = AppContext.WESelectionGroups.Groups.IndexOf(group);

            // Confirming the current name unchanged, such as "Group 1" for "Group 1", returns
            // before any command runs.
            if (group.Name == name)
            {
                return;
            }

            // Uniqueness is applied only after that comparison, so the current name is never given
            // a new variant of itself.
            name = AppContext.WESelectionGroups.GenerateUniqueName(name);

            SelectionGroupRenameCommand exec = new SelectionGroupRenameCommand(editIndex, name);
            ApplicationController.GetInstance().ExecuteCommand(exec, ActionKind.None, true, false);
        }
    }

    private async void removeButton_OnClick(object? sender, RoutedEventArgs args)
    {
        MessageBoxStandardParams messageBoxStandardParams = new MessageBoxStandardParams
        {
            ContentTitle = "",
            ContentMessage = $"Would you like to delete group?",
            ButtonDefinitions = ButtonEnum.YesNo,
            Icon = Icon.None,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"))),
        };

        var dialog = MessageBoxManager.GetMessageBoxStandard(messageBoxStandardParams);
        // The answer is awaited before the lock is taken, so the lock is not held while the user
        // decides.
        var res = await dialog.ShowWindowDialogAsync(this.ParentWindow);

        if (res == ButtonResult.Yes)
        {
            using (LockManager.Instance.WriteLock())
            {
                var list = AppContext.WESelectionGroups.Groups;

                int index = list.IndexOf(group);

                // The composite first selects group -1, then removes the group at its index,
                // labelled with the group's name.
                var command = new CompositeCommand(new SelectSelectionGroupAction(-1), new DoRemoveAt(index), true, "Remove " + group.Name);

                WindowContext.ExecuteCommand(command, true);
            }
        }
    }
}
