/*
 * Edits one SceneCopy entry of the artnet control fixture's ControlChanges list. Checkbox and DMX
 * address edits never change the bound object directly: each builds a new SceneCopy from the old
 * one and submits a ChangeArtnetControl command with that entry's index. The learn button toggles
 * whether the ArtnetLearner component is learning this entry. On activation, the control watches
 * the learner's LearningControlChanges count to swap the learn and learning titles and to start or
 * stop a timer that animates the learning text. Every handler takes the LockManager write lock
 * first.
 */
namespace LSS.GUI.Controls;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;

using FenbeRa.SystemUtils;
using LSS.Commands.Controls.Artnets;

using ReactiveUI;

using System;

public partial class ArtnetControlChangeUC : ReactiveUserControl<ActionContext>
{
    /// <summary>
    /// Backing field for ControlChange; the edit handlers return early while it is null.
    /// </summary>
    SceneCopy controlChange;
    /// <summary>
    /// The constructor replaces this instance with a 250 ms timer before any Elapsed handler is
    /// attached.
    /// </summary>
    System.Timers.Timer learningTimer = new System.Timers.Timer();

    public ArtnetControlChangeUC()
    {
        this.InitializeComponent();

        // Each tick moves the dot animation one step, so the four-step cycle repeats once per
        // second.
        learningTimer = new System.Timers.Timer(250);
        this.learningTimer.Elapsed += this.learningTimer_Elapsed;

        this.WhenActivated(disposable =>
        {
            using var _ = LockManager.Instance.WriteLock();

            var artnetProcess = ApplicationController.GetInstance().ControlMachine.GetComponent(typeof(ArtnetLearner)) as ArtnetLearner;

            // Membership is checked again whenever the count changes. A timer that is already
            // running is left alone, so further count changes during learning do not restart the
            // animation.
            artnetProcess.WhenAnyValue(x => x.LearningControlChanges.Count).Subscribe(x =>
            {
                using var _ = LockManager.Instance.WriteLock();


                if (artnetProcess.LearningControlChanges.Contains(this.controlChange))
                {
                    if (!this.learningTimer.Enabled)
                    {
                        this.learningTimer.Start();

                        this.learnButtonTitle.IsVisible = false;
                        this.learningButtonTitle.IsVisible = true;
                    }
                }
                else
                {
                    // Stopping the timer leaves the learning text at whatever step it reached;
                    // only title visibility is reset.
                    this.learningTimer.Stop();

                    this.learnButtonTitle.IsVisible = true;
                    this.learningButtonTitle.IsVisible = false;

                }
            });
        });
    }

    /// <summary>
    /// Registered under the name "ArtnetControlChange"; the setter takes the write lock and then
    /// goes through the ControlChange property.
    /// </summary>
    public static readonly DirectProperty<
        ArtnetControlChangeUC,
        SceneCopy
    > ControlChangeProperty = AvaloniaProperty.RegisterDirect<
        ArtnetControlChangeUC,
        SceneCopy
    >(
        "ArtnetControlChange",
        o => o.ControlChange,
        (o, v) =>
        {
            using var _ = LockManager.Instance.WriteLock();
            o.ControlChange = v;
        }
    );

    public SceneCopy ControlChange
    {
        get
        {
            return controlChange;
        }
        set
        {
            using var _ = LockManager.Instance.WriteLock();

            // An equal value skips SetAndRaise, so no change notification is raised.
            if (controlChange == value)
                return;
            SetAndRaise(ControlChangeProperty, ref controlChange, value);
        }
    }

    public void UpdateControls()
    {
    }

    private void activeCheckbox_Checked(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        // Returns while a command is processing, so checkbox changes made during command execution
        // submit no further command.
        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;

        if (this.controlChange == null)
            return;

        var artnetControls = ApplicationController.GetInstance().Context.WEControls;

        var artnetControlFixture = artnetControls.FindControl(typeof(ArtnetControl)) as ArtnetControl;

        // IndexOf gives -1 if the entry is not in the list, and that value is passed on as is.
        var index =
           artnetControlFixture.ControlChanges.IndexOf(this.controlChange);

        // Acts only when the entry is currently disabled, so checking a box that already matches
        // sends nothing.
        if (this.controlChange.IsEnabled)
            return;

        // The command is cloned so that the new entry does not reuse the old entry's command
        // object.
        var newControlChange = new SceneCopy(
            this.controlChange.DMXAddress,
            this.activeCheckbox.IsChecked.Value,
            this.controlChange.Command.Clone()
        );

        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeArtnetControl(
                index,
                newControlChange
            ),
            ActionKind.None,
            true,
            false
        );
    }

    private void activeCheckbox_Unchecked(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;

        if (this.controlChange == null)
            return;

        var artnetControls = ApplicationController.GetInstance().Context.WEControls;

        var artnetControlFixture = artnetControls.FindControl(typeof(ArtnetControl)) as ArtnetControl;

        var index = artnetControlFixture.ControlChanges.IndexOf(this.controlChange);

        // Mirror of the checked handler: acts only when the entry is currently enabled.
        if (!this.controlChange.IsEnabled)
            return;

        var newControlChange = new SceneCopy(
            this.controlChange.DMXAddress,
            this.activeCheckbox.IsChecked.Value,
            this.controlChange.Command.Clone()
        );

        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeArtnetControl(
                index,
                newControlChange
            ),
            ActionKind.None,
            true,
            false
        );
    }

    private void dmxAddressNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;

        if (this.controlChange == null)
            return;

        var artnetControls = ApplicationController.GetInstance().Context.WEControls;

        var artnetControlFixture = artnetControls.FindControl(typeof(ArtnetControl)) as ArtnetControl;

        var index = artnetControlFixture.ControlChanges.IndexOf(this.controlChange);

        // The value is cast to int, so a new value of 12.7 becomes 12. If that equals the current
        // address, no command is sent.
        if ((int)e.NewValue.Value == this.controlChange.DMXAddress)
            return;

        var newControlChange = new SceneCopy(
            (int)e.NewValue.Value,
            this.controlChange.IsEnabled,
            this.controlChange.Command.Clone()
        );

        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeArtnetControl(
                index,
                newControlChange
            ),
            ActionKind.None,
            true,
            false
        );
    }

    private void learnButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        var artnet_process = ApplicationController.GetInstance().ControlMachine.GetComponent(typeof(ArtnetLearner)) as ArtnetLearner;

        // Clicking while this entry is being learned calls ClearLearning; otherwise this entry
        // starts learning. The count subscription then updates the titles.
        if (artnet_process.LearningControlChanges.Contains(this.controlChange))
            artnet_process.ClearLearning();
        else
            artnet_process.LearnControlChange(this.controlChange);

        // Refreshes the last opened window after the learning state changes.
        ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
    }

    private void learningTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // System.Timers.Timer raises Elapsed off the UI thread, so the text change is posted to
        // the UI dispatcher.
        UiDispatcher.Post2((state) =>
        {
            var learningButtonTitle = this.learningButtonTitle.Text;

            // Steps through "Learning", "Learning.", "Learning.." and "Learning..."; any other
            // text, including the last step, resets to "Learning".
            if (learningButtonTitle == "Learning")
            {
                this.learningButtonTitle.Text = "Learning.";
                return;
            }
            if (learningButtonTitle == "Learning.")
            {
                this.learningButtonTitle.Text = "Learning..";
                return;
            }
            else if (this.learningButtonTitle.Text == "Learning..")
            {
                this.learningButtonTitle.Text = "Learning...";
                return;
            }

            this.learningButtonTitle.Text = "Learning";
        }, null);
    }
}
