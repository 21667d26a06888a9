/*
 * An Avalonia user control that edits a 2D color effect image generator. It refreshes its controls
 * from the generator and routes Delete and copy/cut/paste shortcuts to the animation editor. It
 * also turns effect, duration and tab changes into commands run through WindowContext. Each
 * handler returns early when the current image is not an IGColorEffect2D, takes the LockManager
 * write lock, and issues no command when the new value equals the current one.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.AnimationLibrary;
using FenbeRa.SystemUtils;
using System;
using _2DColorEffect = LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;

namespace LSS.GUI.VideoScenes;

public partial class IGColorEffect2DUC : IGUC
{
    public IGColorEffect2DUC()
    {
        this.InitializeComponent();
    }

    public override Type AcceptedIGType => typeof(IGColorEffect2D);
    /// <summary>
    /// Null when Image holds another generator type, which is why every method checks it first.
    /// </summary>
    public IGColorEffect2D IGColorEffect2D => Image as IGColorEffect2D;

    public AnimationLibraryUC AnimationLibraryUC => this.animationLibraryUC;

    public override void UpdateControls()
    {
        if (IGColorEffect2D == null)
            return;

        // While the library's edit dialog is open, the library control is refreshed instead of the
        // animation editor.
        if (AnimationLibraryUC.EditLibAnimDialog != null)
        {
            this.animationLibraryUC.UpdateControls();
        }
        else
        {
            this.animUC.UpdateControls();
        }

        // Entries are matched by runtime type; if none matches CurrentEffect, the index stays -1
        // and the combo box shows no selection.
        int selected_ind = -1;
        for (int ind = 0; ind < IGColorEffect2D.AllEffectTypes.Count; ind++)
        {
            if (IGColorEffect2D.AllEffectTypes[ind].GetType() ==
                 IGColorEffect2D.CurrentEffect.GetType())
            {
                selected_ind = ind;
                break;
            }
        }

        this.fillTypeComboBox.SelectedIndex = selected_ind;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {

        if (IGColorEffect2D == null)
            return;

        base.OnKeyDown(e);

        using var writeLock = LockManager.Instance.WriteLock();

        var modifiers = e.KeyModifiers;
        // Either Control or Meta counts as the shortcut modifier.
        bool control = (modifiers & Avalonia.Input.KeyModifiers.Control) == Avalonia.Input.KeyModifiers.Control ||
            (modifiers & Avalonia.Input.KeyModifiers.Meta) == Avalonia.Input.KeyModifiers.Meta;

        var key = e.Key;
        if (key == Key.Delete)
        {
            this.animUC.OnDeleteClick();
        }
        else if (control && key == Key.C)
        {
            this.animUC.OnCopyClick();
        }
        else if (control && key == Key.X)
        {
            this.animUC.OnCutClick();
        }
        else if (control && key == Key.V)
        {
            this.animUC.OnPasteClick();
        }
    }


    private void fillTypeComboBox_OnSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (IGColorEffect2D == null)
            return;

        using var writeLock = LockManager.Instance.WriteLock();

        _2DColorEffect.I2DEffect? newFillType = 
            fillTypeComboBox.SelectedItem as _2DColorEffect.I2DEffect;

        if (newFillType == null)
            return;

        // Picking the effect type already in use does nothing, so setting SelectedIndex in
        // UpdateControls does not issue a new command.
        if (newFillType.GetType().Name == this.IGColorEffect2D.CurrentEffect.TypeName)
            return;

        // A copy is passed, so the generator does not share the combo box's item instance.
        WindowContext.ExecuteCommand(new SetColorEffectAction(IGIndex,
            newFillType.CreateCopy()), true);
    }

    
    private void durationNumericUpDown_ValueChanged(object? sender,
        NumericUpDownValueChangedEventArgs e)
    {
        if (IGColorEffect2D == null)
            return;

        using var writeLock = LockManager.Instance.WriteLock();

        if (e.NewValue == null)
            return;

        // Seconds become milliseconds and are truncated toward zero; for example, 1.5 becomes 1500
        // and 0.0019 becomes 1.
        long intDuration = (long)((double)e.NewValue.Value * 1000);
        if (Image.DurationMs == intDuration)
            return;

        WindowContext.ExecuteCommand(
            new SetDurationCommand(IGIndex, intDuration), false);
    }



    private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (IGColorEffect2D == null)
            return;
        if (tabControl == null)
            return;

        using var writeLock = LockManager.Instance.WriteLock();

        if (e.AddedItems.Count > 0)
        {
            int newIndex = tabControl.SelectedIndex;
            // No command is issued when the tab already matches the context's selected tab.
            if (newIndex == this.WindowContext.SelectedTabIndex)
                return;

            this.WindowContext.ExecuteCommand(
                new SelectHeaderTabAction(newIndex), false);
        }
    }
}
