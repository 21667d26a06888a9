/*
 * Shows one startup command entry as a user control. It hosts an edit control for the entry's
 * inner command and marks itself selected when the last opened window's selection contains the
 * entry. Clicks, combo box choices and checkbox toggles become selection requests or update
 * commands, which run through the application controller. Assigning StartupCommand drives the
 * display: it subscribes to the model's Command and refreshes both the selection style and the
 * hosted control. Edits never change the bound model directly; they clone it and send a
 * StartupCommandUpdate with the entry's index in WEStartupCommands. Each event handler and
 * subscription callback takes the LockManager write lock first.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using FenbeRa.SystemUtils;
using ReactiveUI;

namespace LSS.GUI.StartupCommands;

public partial class StartupCommandUC : ReactiveUserControl<ActionContext>
{
    #region StartupCommand Property

    public static readonly DirectProperty<StartupCommandUC, 
        StartupCommandModel?> StartupCommandProperty =
        AvaloniaProperty.RegisterDirect<StartupCommandUC, StartupCommandModel?>(
            nameof(StartupCommand), 
            o => o.StartupCommand,
            (o, v) =>
            {
                // Bound values go through the CLR setter below, so binding updates get the same
                // subscription and refresh handling as direct assignment.
                using (LockManager.Instance.WriteLock())
                {
                    o.StartupCommand = v;
                }
            }, 
            unsetValue:null,
            defaultBindingMode: BindingMode.OneWay);

    private StartupCommandModel? startupCommand;
    public StartupCommandModel? StartupCommand
    {
        get => startupCommand;
        set
        {
            using (LockManager.Instance.WriteLock())
            {
                // Assigning the same instance again returns early, so it neither adds a second
                // Command subscription nor rebuilds the hosted control.
                if (startupCommand == value)
                    return;

                SetAndRaise(StartupCommandProperty, ref startupCommand, value);

                if (startupCommand != null)
                {
                    // When the model's Command is replaced, the hosted edit control is rebuilt so
                    // it matches the new command.
                    startupCommand
                        .WhenAnyValue(x => x.Command)
                        .Subscribe(x =>
                        {
                            using (LockManager.Instance.WriteLock())
                            {
                                UpdateControls();
                            }
                        });
                }

                // Runs after SetAndRaise so both refreshes see the new model; with null,
                // UpdateControls leaves the panel empty.
                UpdateSelectedStyle();
                UpdateControls();
            }
        }
    }
    #endregion StartupCommand Property
    
    
    #region WEStartupCommands Property

    /// <summary>
    /// Looked up from the application context on every access; the handlers use it to turn this
    /// entry into an index.
    /// </summary>
    public StartupCommandCatalog WEStartupCommands =>
        ApplicationController.GetInstance().Context.WEStartupCommands;

    #endregion WEStartupCommands Property

    public StartupCommandUC()
    {
        InitializeComponent();

        // No model is assigned yet at this point, so this only leaves the command panel empty.
        UpdateControls();

        this.WhenActivated((Action<IDisposable> disposable) =>
        {
            // Selection is held by the last opened window's context; watching its Count re-checks
            // the selected class whenever entries are added to or removed from it.
            var main = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

            main
                .WhenAnyValue(x => x.SelectedStartupCommands.Count)
                .Subscribe(x =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        UpdateSelectedStyle();
                    }
                });
        });
    }


    /// <summary>
    /// Rebuilds rather than updates: it clears the panel, then asks the context for an edit-mode
    /// control for the current inner command.
    /// </summary>
    public void UpdateControls()
    {
        commandPanel.Children.Clear();
            
        if (startupCommand == null)
            return;

        var context = ApplicationController.GetInstance().Context;
        var UI = context.CreateUC(startupCommand.Command, ActionKind.Edit);
        commandPanel.Children.Add(UI);
    }


    /// <summary>
    /// The Contains checks keep the "selected" class from being added twice or removed when it is
    /// absent.
    /// </summary>
    private void UpdateSelectedStyle()
    {
        var main = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
        string key = "selected";
            
        if (main.SelectedStartupCommands.Contains(startupCommand))
        {
            if (!mainPanel.Classes.Contains(key))
            {
                mainPanel.Classes.Add(key);
            }
        }
        else
        {
            if (mainPanel.Classes.Contains(key))
            {
                mainPanel.Classes.Remove(key);
            }
        }
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        using (LockManager.Instance.WriteLock())
        {
            // Control, or Meta as the Command key on macOS, turns the click into a toggle instead
            // of a replacement of the selection.
            var controlKeyPressed =
                e.KeyModifiers.HasFlag(KeyModifiers.Control) ||
                e.KeyModifiers.HasFlag(KeyModifiers.Meta);

            int itemIndex = WEStartupCommands.IndexOf(startupCommand);

            var mainContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

            if (controlKeyPressed)
            {
                if (mainContext.SelectedStartupCommands.Contains(startupCommand))
                {
                    // Rebuilds the selection as catalog indices without this entry. For example, a
                    // selection at 0, 2 and 5 with entry 2 clicked sends [0, 5] with the flag
                    // true.
                    var chosenItems = new List<int>();

                    foreach (var item in mainContext.SelectedStartupCommands)
                    {
                        int index = WEStartupCommands.IndexOf(item);
                        chosenItems.Add(index);
                    }

                    chosenItems.Remove(itemIndex);
                    var action = new StartupSelectionRequest(chosenItems, true);

                    ApplicationController.GetInstance().ExecuteCommand(action, ActionKind.None, true, false);
                }
                else
                {
                    // Sends only this index with the flag false; the other two branches pass true.
                    var action = new StartupSelectionRequest(itemIndex, false);

                    ApplicationController.GetInstance().ExecuteCommand(action, ActionKind.None, true, false);
                }
            }
            else
            {
                // A plain click sends just this entry's index with the flag true.
                var action = new StartupSelectionRequest(itemIndex, true);

                ApplicationController.GetInstance().ExecuteCommand(action, ActionKind.None, true, false);
            }

            // Marked handled so parent controls don't also react to the press.
            e.Handled = true;
        }
    }

    

    #region Selection UI
    

    /// <summary>
    /// Skips the update when no model is set, the combo box or its selection is missing, or the
    /// chosen item has the same runtime type as the current command. Picking the current kind
    /// therefore keeps the existing settings.
    /// </summary>
    private void commandComboBox_OnSelected(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (startupCommand == null)
                return;

            if (commandCombobox == null)
                return;

            var selectedItem = commandCombobox.SelectedItem as IEditCommand;

            if (selectedItem == null)
                return;

            if (startupCommand.Command.GetType() == selectedItem.GetType())
                return;

            int index = WEStartupCommands.IndexOf(startupCommand);

            // Both the model and the chosen item are cloned, so neither the catalog entry nor the
            // combo box item is shared with the update.
            var command = startupCommand.Clone();
            command.Command = selectedItem.Clone();

            var action = new StartupCommandUpdate(index, command);

            ApplicationController.GetInstance().ExecuteCommand(action, ActionKind.None, true, false);
        }
    }

    /// <summary>
    /// The IsEnabled check means a Checked event on an entry that is already enabled sends no
    /// update.
    /// </summary>
    private void activeCheckbox_Checked(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (startupCommand == null)
                return;

            int index = WEStartupCommands.IndexOf(startupCommand);

            if (startupCommand.IsEnabled)
                return;

            var clone = startupCommand.Clone();
            clone.IsEnabled = activeCheckbox.IsChecked!.Value;

            var action = new StartupCommandUpdate(index, clone);
            ApplicationController.GetInstance().ExecuteCommand(action, ActionKind.None, true, false);
        }
    }

    /// <summary>
    /// Mirror of the Checked handler: an entry that is already disabled sends no update.
    /// </summary>
    private void activeCheckbox_Unchecked(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (startupCommand == null)
                return;

            int index = WEStartupCommands.IndexOf(startupCommand);

            if (!startupCommand.IsEnabled)
                return;

            var clone = startupCommand.Clone();
            clone.IsEnabled = activeCheckbox.IsChecked!.Value;

            var action = new StartupCommandUpdate(index, clone);
            ApplicationController.GetInstance().ExecuteCommand(action, ActionKind.None, true, false);
        }
    }

    #endregion
}
