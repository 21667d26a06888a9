/*
 * Shows and edits one Art-Net special command: an enable checkbox, condition and command combo
 * boxes, parameter and DMX address spinners, an embedded editor for the chosen command, and a
 * learn button. Field edits do not change the bound SpecialCommand in place; each handler clones
 * it, changes one field, and submits a ChangeArtnetSpecialCommand through ApplicationController
 * with the command's index in the Artnet control's SpecialCommands list. Pointer clicks submit
 * SelectArtnetSpecialCommand the same way. While the control is activated it watches the
 * ArtnetLearner's learning list and the window's selection list, switching the learn/learning
 * titles and the "selected" style class. Nearly every step runs inside LockManager's write lock.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using LSS.Commands.Controls.Artnets;
using LSS.Data.Controls;
using FenbeRa.SystemUtils;
using ReactiveUI;
using Timer = System.Timers.Timer;

namespace LSS.GUI.Controls;

public partial class ArtnetSpecialCommandUC : ReactiveUserControl<ActionContext>
{
    /// <summary>
    /// Drives the dotted "Learning" animation; the constructor replaces it with a 250 ms timer
    /// before attaching the Elapsed handler.
    /// </summary>
    private Timer learningTimer = new Timer();
    
    public ArtnetSpecialCommandUC()
    {
        InitializeComponent();

        // At this point no SpecialCommand is set, so this only clears commandPanel and returns.
        UpdateControls();

        learningTimer = new Timer(250);
        // System.Timers.Timer raises Elapsed off the UI thread by default, which is why the
        // handler posts its work to the UI dispatcher.
        learningTimer.Elapsed += learningTimer_Elapsed;
        
        this.WhenActivated(disposable =>
        {
            using (LockManager.Instance.WriteLock())
            {
                var artnetProcess = ApplicationController.GetInstance().ControlMachine.GetMachine(typeof(ArtnetLearner)) as ArtnetLearner;
                // Observing Count re-runs the check whenever a command is added to or removed from
                // the learning list; the callback then tests whether this control's own command is
                // among them.
                artnetProcess.WhenAnyValue(x => x.LearningSpecialCommands.Count).Subscribe(x =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        if (artnetProcess.LearningSpecialCommands.Contains(this.specialCommand))
                        {
                            // The Enabled check keeps the timer from being restarted, and the
                            // titles from being reset, when some other command joins the learning
                            // list while this one is already learning.
                            if (!this.learningTimer.Enabled)
                            {
                                this.learningTimer.Start();
                                this.learnButtonTitle.IsVisible = false;
                                this.learningButtonTitle.IsVisible = true;
                            }
                        }
                        else
                        {
                            // Not being learned: stop the animation and show the normal learn
                            // title again.
                            this.learningTimer.Stop();
                            this.learnButtonTitle.IsVisible = true;
                            this.learningButtonTitle.IsVisible = false;
                        }
                    }
                });

                var context = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
                // Any change in the number of selected special commands re-evaluates this
                // control's "selected" class.
                context.WhenAnyValue(x => x.SelectedArtnetSpecialCommands.Count).Subscribe(x =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        this.UpdateSelectedStyle();
                    }
                });
            }
        });
    }
    
    /// <summary>
    /// Registered under the name "ArtnetSpecialCommand"; the setter routes through the CLR property
    /// so bound assignments take the same path as direct ones.
    /// </summary>
    public static readonly DirectProperty<ArtnetSpecialCommandUC, SpecialCommand?> SpecialCommandProperty =
        AvaloniaProperty.RegisterDirect<ArtnetSpecialCommandUC, SpecialCommand?>(
            "ArtnetSpecialCommand", o => o.SpecialCommand, (o, v) =>
            {
                using(LockManager.Instance.WriteLock())
                    o.SpecialCommand = v;
            });
    
    private SpecialCommand? specialCommand;
    public SpecialCommand? SpecialCommand
    {
        get
        {
            return this.specialCommand;
        }
        set
        {
            using(LockManager.Instance.WriteLock())
            {
                // Returning on the same value avoids adding another Command subscription and
                // rebuilding the editor for an unchanged command.
                if (this.specialCommand == value)
                    return;

                this.specialCommand = value;
                this.SetAndRaise(SpecialCommandProperty, ref this.specialCommand, value);

                if (this.specialCommand != null)
                {
                    // WhenAnyValue emits the current Command at once and again on each change, so
                    // the embedded editor is rebuilt whenever the command object is swapped.
                    specialCommand.WhenAnyValue(x => x.Command).Subscribe(x =>
                    {
                        using(LockManager.Instance.WriteLock())
                            this.UpdateControls();
                    }); 
                }

                this.UpdateSelectedStyle();
                this.UpdateControls();
            }
        }
    }

    /// <summary>
    /// Read fresh from the application context on each access; nothing is cached.
    /// </summary>
    public ArtnetControl Artnet
    {
        get { return ApplicationController.GetInstance().Context.WEControls.Artnet; }
    }
    
    /// <summary>
    /// Rebuilds the embedded editor: the panel is always emptied first, and with a null command it
    /// stays empty; otherwise the context supplies an edit view for the current Command.
    /// </summary>
    public void UpdateControls()
    {
        commandPanel.Children.Clear();

        if (this.specialCommand == null)
            return;

        var context = ApplicationController.GetInstance().Context;
        var uc = context.GetUCForCommand(this.specialCommand.Command, ActionKind.Edit);
        this.commandPanel.Children.Add(uc);
    }

    /// <summary>
    /// Adds the "selected" class while the window's selection list holds this command and removes
    /// it otherwise; the Contains checks keep the class from being added twice.
    /// </summary>
    private void UpdateSelectedStyle()
    {
        string selectedStyle = "selected";

        var context = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
        if (context.SelectedArtnetSpecialCommands.Contains(this.specialCommand))
        {
            if(!this.Classes.Contains(selectedStyle))
                this.Classes.Add(selectedStyle);
        }
        else
        {
            if (this.Classes.Contains(selectedStyle))
                this.Classes.Remove(selectedStyle);
        }
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        using (LockManager.Instance.WriteLock())
        {
            // Either Control or Meta (the Command key on macOS) counts as the multi-select
            // modifier.
            var isCtrlOrMetaPressed = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                                      (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

            var context = ApplicationController.GetInstance().Context;
            var model = context.WEControls;
            var artnet = model.GetControl(typeof(ArtnetControl)) as ArtnetControl;
            // The position in SpecialCommands is what the select commands take, not the object
            // itself.
            int index = artnet.SpecialCommands.IndexOf(specialCommand);

            var window = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
            // Example with selection at indices 1, 3 and 4: Ctrl-clicking index 3 rebuilds the
            // list [1, 3, 4], removes 3 and submits [1, 4] with true; Ctrl-clicking unselected
            // index 2 submits (2, false); a plain click on 2 submits (2, true).
            if (isCtrlOrMetaPressed)
            {
                if (window.SelectedArtnetSpecialCommands.Contains(specialCommand))
                {
                    var list = new List<int>();
                    foreach (var cm in window.SelectedArtnetSpecialCommands)
                    {
                        int i = artnet.SpecialCommands.IndexOf(cm);
                        list.Add(i);
                    }

                    // List.Remove drops only the first occurrence of the clicked index.
                    list.Remove(index);
        
                    ApplicationController.GetInstance().ExecuteCommand(new SelectArtnetSpecialCommand(list, true), ActionKind.None, true, false);
                }
                else
                {
                    ApplicationController.GetInstance().ExecuteCommand(new SelectArtnetSpecialCommand(index, false), ActionKind.None, true, false);
                }
            }
            else
            {
                ApplicationController.GetInstance().ExecuteCommand(new SelectArtnetSpecialCommand(index,true), ActionKind.None, true, false);
            }

            // Marking the event handled stops the press from bubbling to parent controls.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Only reacts to a real user change: it skips while a command is being processed, when no
    /// command is bound, or when the model is already enabled, so the checkbox merely mirroring the
    /// model submits nothing.
    /// </summary>
    private void activeCheckbox_Checked(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {

            if(ApplicationController.GetInstance().CommandIsProcessing)
                return;
            
            if(this.specialCommand == null)
                return;
            
            var model = ApplicationController.GetInstance().Context.WEControls;
            var artnet = model.GetControl(typeof(ArtnetControl)) as ArtnetControl;
            int index = artnet.SpecialCommands.IndexOf(specialCommand);
            
            if (specialCommand.IsEnabled)
                return;
            
            var newSpecialCommand = specialCommand.Clone();
            // IsChecked is a nullable bool; .Value reads its current state, which is true in the
            // Checked event.
            newSpecialCommand.IsEnabled = activeCheckbox.IsChecked.Value;
            ApplicationController.GetInstance().ExecuteCommand(new ChangeArtnetSpecialCommand(index, newSpecialCommand), ActionKind.None, true, false);
        }
    }
    
    /// <summary>
    /// Mirror of the Checked handler: submits a change only when the model is currently enabled.
    /// </summary>
    private void activeCheckbox_Unchecked(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {

            if(ApplicationController.GetInstance().CommandIsProcessing)
                return;
            
            if(this.specialCommand == null)
                return;
            
            var model = ApplicationController.GetInstance().Context.WEControls;
            var artnet = model.GetControl(typeof(ArtnetControl)) as ArtnetControl;
            int index = artnet.SpecialCommands.IndexOf(specialCommand);
            
            if (!specialCommand.IsEnabled)
                return;

            
            var newSpecialCommand = specialCommand.Clone();
            newSpecialCommand.IsEnabled = activeCheckbox.IsChecked.Value;
            ApplicationController.GetInstance().ExecuteCommand(new ChangeArtnetSpecialCommand(index, newSpecialCommand), ActionKind.None, true, false);
        }
    }

    /// <summary>
    /// Replaces the command only when the chosen item is of a different type; picking the same kind
    /// again keeps the existing, already configured command.
    /// </summary>
    private void commandComboBox_OnSelected(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if(ApplicationController.GetInstance().CommandIsProcessing)
                return;
            
            if(this.specialCommand == null)
                return;

            var commandItem = commandCombobox.SelectedItem as IEditCommand;
            if (commandItem == null)
                return;
            
            if(this.specialCommand.Command.GetType() == commandItem.GetType())
                return;

            var model = ApplicationController.GetInstance().Context.WEControls;
            var artnet = model.GetControl(typeof(ArtnetControl)) as ArtnetControl;
            int index = artnet.SpecialCommands.IndexOf(specialCommand);

            var newSpecialCommand = specialCommand.Clone();
            // The combo item is cloned so the new special command does not share the instance
            // shown in the list.
            newSpecialCommand.Command = commandItem.Clone();
            ApplicationController.GetInstance().ExecuteCommand(new ChangeArtnetSpecialCommand(index, newSpecialCommand), ActionKind.None, true, false);
        }
    }

    private void conditionCombobox_OnSelected(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if(ApplicationController.GetInstance().CommandIsProcessing)
                return;
            
            if(this.specialCommand == null)
                return;

            var item = conditionCombobox.SelectedItem as ComboBoxItem;
            if (item == null)
                return;

            // Maps the item's text to the enum; content that matches none of the three strings
            // leaves the default Less.
            ControlCondition condition = ControlCondition.Less;
            if((string)item.Content == "Less Than")
                condition = ControlCondition.Less;
            else if ((string)item.Content == "Equal")
                condition = ControlCondition.Equal;
            else if ((string)item.Content == "Greater Than")
                condition = ControlCondition.Greatear;
            
            var model = ApplicationController.GetInstance().Context.WEControls;
            var artnet = model.GetControl(typeof(ArtnetControl)) as ArtnetControl;
            int index = artnet.SpecialCommands.IndexOf(specialCommand);

            // Choosing the condition the command already has submits nothing.
            if(condition == this.specialCommand.Condition)
                return;

            var newSpecialCommand = specialCommand.Clone();
            newSpecialCommand.Condition = condition;
            ApplicationController.GetInstance().ExecuteCommand(new ChangeArtnetSpecialCommand(index, newSpecialCommand), ActionKind.None, true, false);
        }
    }

    private void paramNumericUpDown_ValueChanged(object? sender,  NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {

            if(ApplicationController.GetInstance().CommandIsProcessing)
                return;
            
            if(this.specialCommand == null)
                return;
            
            var model = ApplicationController.GetInstance().Context.WEControls;
            var artnet = model.GetControl(typeof(ArtnetControl)) as ArtnetControl;
            int index = artnet.SpecialCommands.IndexOf(specialCommand);

            // NewValue is a nullable decimal; the cast truncates, so 12.7 becomes 12, and an
            // unchanged integer value submits nothing.
            if((int)e.NewValue.Value == specialCommand.Parameter)
                return;
            
            var newSpecialCommand = specialCommand.Clone();
            newSpecialCommand.Parameter = (int)e.NewValue.Value;
            ApplicationController.GetInstance().ExecuteCommand(new ChangeArtnetSpecialCommand(index, newSpecialCommand), ActionKind.None, true, false);
        }
    }

    private void dmxAddressNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if(ApplicationController.GetInstance().CommandIsProcessing)
                return;
            
            if(this.specialCommand == null)
                return;
            
            var model = ApplicationController.GetInstance().Context.WEControls;
            var artnet = model.GetControl(typeof(ArtnetControl)) as ArtnetControl;
            int index = artnet.SpecialCommands.IndexOf(specialCommand);

            // Same truncating comparison as the parameter spinner, here against DMXAddress.
            if((int)e.NewValue.Value == specialCommand.DMXAddress)
                return;

            
            var newSpecialCommand = specialCommand.Clone();
            newSpecialCommand.DMXAddress = (int)e.NewValue.Value;
            ApplicationController.GetInstance().ExecuteCommand(new ChangeArtnetSpecialCommand(index, newSpecialCommand), ActionKind.None, true, false);
        }
    }

    /// <summary>
    /// Toggles learning: starts learning this command if it is not in the learning list, otherwise
    /// calls ClearLearning, which takes no command argument; the window's controls are then
    /// refreshed.
    /// </summary>
    private void learnButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var artnetProcess = ApplicationController.GetInstance().ControlMachine.GetMachine(typeof(ArtnetLearner)) as ArtnetLearner;

            if (artnetProcess.LearningSpecialCommands.Contains(specialCommand) == false)
            {
                artnetProcess.LearnSpecialCommand(this.specialCommand);
            }
            else
            {
                artnetProcess.ClearLearning();
            }
        
            ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
        }
    }

    /// <summary>
    /// Each 250 ms tick advances the title "Learning" → "Learning." → "Learning.." → "Learning..."
    /// and back, one full cycle per second; any other text resets to "Learning".
    /// </summary>
    private void learningTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Marshals the text change onto the UI thread, since Elapsed runs on a timer thread.
        UiDispatcher.Post2(state =>
        {
            if (this.learningButtonTitle.Text == "Learning")
            {
                this.learningButtonTitle.Text = "Learning.";
            }
            else if(this.learningButtonTitle.Text == "Learning.")
            {
                this.learningButtonTitle.Text = "Learning..";   
            }
            else if(this.learningButtonTitle.Text == "Learning..")
            {
                this.learningButtonTitle.Text = "Learning...";   
            }
            else
            {
                this.learningButtonTitle.Text = "Learning";   
            }
        }, null);
    }
}
