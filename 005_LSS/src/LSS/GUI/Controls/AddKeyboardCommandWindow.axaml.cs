/*
 * A dialog for adding keyboard commands. It keeps the command being edited in the shared context's
 * CommandForEdit slot: the keyboard constructor seeds it, a combo-box selection replaces it with a
 * clone, and UpdateControls rebuilds the editor view for it. Add builds one composite command from
 * copies of that command, and Add or Close then clears the slot. Every handler holds the
 * LockManager write lock while it touches the context.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.Commands.Controls.Keyboards;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Controls;

public partial class AddKeyboardCommandWindow : LSSDialogWindow
{
    KeyboardController keyboard;
    public AddKeyboardCommandWindow()
    {
        InitializeComponent();
        UpdateControls();
    }

    public AddKeyboardCommandWindow(KeyboardController keyboard)
    {
        this.keyboard = keyboard;
        // Seeded before InitializeComponent so UpdateControls has a command to show; fails if
        // SupportedCommands has no first item.
        ApplicationController.GetInstance().Context.CommandForEdit = keyboard.SupportedCommands[0].Clone();
        InitializeComponent();
        UpdateControls();
    }

    public KeyboardController Keyboard => keyboard;
    
    public override IEditCommand Command => ApplicationController.GetInstance().Context.CommandForEdit;

    public void UpdateControls()
    {
        // Clearing first keeps exactly one editor view in the panel.
        commandPanel.Children.Clear();
        ActionContext context = ApplicationController.GetInstance().Context;
        var control = context.GetViewForCommand(ApplicationController.GetInstance().Context.CommandForEdit, ActionKind.BeforeEdit);
        commandPanel.Children.Add(control);
    }
    
    private void commandComboBox_OnSelected(object sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The field is null until the XAML is loaded, so a selection event raised before then
            // is ignored.
            if (commandCombobox == null)
                return;
            ApplicationController.GetInstance().Context.CommandForEdit = (commandCombobox.SelectedItem as IEditCommand).Clone();
            UpdateControls();
        }
    }

    private void addButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            EditControls Dms = ApplicationController.GetInstance().Context.WEControls;
            KeyboardController keyboardController = Dms.FindControl(typeof(KeyboardController)) as KeyboardController;

            List<IEditCommand> commandList = new List<IEditCommand>();
            int numberToAdd = (int)repeatNumericUpDown.Value;
            List<int> selectList = new List<int>();

            // Example: FindIndex gives 5 and the repeat is 3; the clones get attribute 0 set to 5,
            // 6 and 7, and selectList gets Count, Count+1 and Count+2.
            for (int i = 0; i < numberToAdd; i++)
            {
                IEditCommand command = ApplicationController.GetInstance().Context.CommandForEdit.Clone();
                int keyCommand = ApplicationController.GetInstance().Context.CommandForEdit.FindIndex(0);
                command.SetAttribute(0, keyCommand + i);
                commandList.Add(new AddKeyboardCommand(new KeyboardCommand(Avalonia.Input.Key.None, true, true, command)));
                selectList.Add(keyboardController.KeyCommands.Count + i);
            }

            // Added last, so the selection runs after all the add commands in the composite.
            commandList.Add(new SelectKeyboardCommand(selectList, true));
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(commandList, true, "Add keyboard commands"), ActionKind.None, true, false);
            ApplicationController.GetInstance().Context.CommandForEdit = null;
        }

        Close();
    }

    private void closeButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            ApplicationController.GetInstance().Context.CommandForEdit = null;
        }

        Close();
    }
}
