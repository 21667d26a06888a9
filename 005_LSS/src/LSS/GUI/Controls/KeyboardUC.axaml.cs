/*
 * Keyboard settings panel with button handlers that open an add-command dialog and the help page,
 * remove or select all key commands, and toggle key learning. A click on the panel itself clears
 * the selection. Every handler first takes the shared write lock from LockManager before reading
 * the last opened window's context or the keyboard control. Changes go through command objects
 * passed to ApplicationController.ExecuteCommand rather than editing the lists directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LSS.Commands.Controls.Keyboards;
using FenbeRa.GUIUtils;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Panel = Avalonia.Controls.Panel;
using FenbeRa.SystemUtils;


namespace LSS.GUI.Controls;

public partial class KeyboardUC : ChildWidget
{
    public KeyboardUC()
    {
        InitializeComponent(loadXaml:true);
    }

    AddKeyboardCommandWindow? addKeyboardCommandWindow;

    /// <summary>
    /// Holds the add-command dialog only while it is open, because the Closed handler resets the
    /// field to null.
    /// </summary>
    public override LSSDialogWindow DialogWindow => addKeyboardCommandWindow!;

    /// <summary>
    /// Looked up on each access from the shared control list; the cast yields null if no
    /// KeyboardController is registered.
    /// </summary>
    public KeyboardController? Keyboard
    {
        get { return ApplicationController.GetInstance().Context.WEControls.GetControl(typeof(KeyboardController)) as KeyboardController; }
    }

    public override void UpdateControls()
    {
    }

    void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            GUIUtils.OpenUrl("docs/externalcontrols/keyboard/index.html", ParentWindow);
        }
    }

    /// <summary>
    /// Clearing the field lets DialogWindow stop exposing a dialog that has already closed.
    /// </summary>
    void addKeyCommandWindow_Closed(object? sender, EventArgs e)
        =>
        addKeyboardCommandWindow = null;
    

    void addKeyCommandWindow_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The Closed handler is attached before ShowDialog so that the reset happens however
            // the dialog is dismissed.
            addKeyboardCommandWindow = new AddKeyboardCommandWindow(Keyboard!);
            addKeyboardCommandWindow.Closed += addKeyCommandWindow_Closed;

            addKeyboardCommandWindow.ShowDialog(ParentWindow);
        }

    }

    void removeKeyCommand_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

            var ctrls = ApplicationController.GetInstance().Context.WEControls;

            ctrls.Controls.IndexOf(Keyboard!);

            // Positions are taken while the selection still holds the commands, before the
            // composite clears it.
            List<int> keyCommandIndexes = new List<int>();

            foreach (var kc in windowContext.SelectedKeyboardCommands)
            {
                int index = Keyboard!.KeyCommands.IndexOf(kc);

                keyCommandIndexes.Add(index);
            }

            // An empty index list with true clears the selection as the first step of the
            // composite; the removal then uses the positions gathered above, e.g. selected
            // commands at positions 0 and 2 give [0, 2].
            var selectKeyCommands = new SelectKeyboardCommand(new List<int>(),
                true);

            var removeKeyboardCommand = new RemoveKeyboardCommand(keyCommandIndexes);

            var compositeCommand = new
                CompositeCommand(selectKeyCommands,
                    removeKeyboardCommand, true, "Remove key");

            ApplicationController.GetInstance().ExecuteCommand(compositeCommand, ActionKind.None, true, false);
        }
    }

    void selectAllKeyCommands_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

            List<int> indexList = new List<int>();

            // Builds every position in order, e.g. three key commands give [0, 1, 2].
            for (int i = 0; i < Keyboard!.KeyCommands.Count; i++)
            {
                indexList.Add(i);
            }

            var command = new SelectKeyboardCommand(indexList, true);

            ApplicationController.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
        }
    }

    void learnKeyCommand_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var keyboardEngine =
                ApplicationController.GetInstance().ControlMachine.GetEngine(typeof(KeyboardLearner)) as KeyboardLearner;

            // Acts as a toggle: when not learning, the selected commands become the learning
            // targets; when already learning, the targets are cleared.
            if (keyboardEngine.IsLearning == false)
            {
                var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

                keyboardEngine.SetLearningCommands((IList<KeyboardCommand>)windowContext.SelectedKeyboardCommands!);
            }
            else
            {
                keyboardEngine.ClearLearningCommands();
            }

            // Refreshes the window so its controls show the new learning state.
            ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
        }

    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        using (LockManager.Instance.WriteLock())
        {
            var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

            // A new selection command is issued only when something is selected.
            if (windowContext.SelectedKeyboardCommands.Count != 0)
            {
                var command = new SelectKeyboardCommand(new List<int>(),
                    true);

                ApplicationController.GetInstance().ExecuteCommand(command, ActionKind.None, true, false);
            }

            // Marking the event handled keeps the press from bubbling to parent controls.
            e.Handled = true;
        }
    }
}
