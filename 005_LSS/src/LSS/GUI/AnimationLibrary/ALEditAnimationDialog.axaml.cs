/*
 * Lets the user rename a library animation and edit it through an embedded strip control, then
 * either keep the result or revert it. Each constructor saves the application's selected frame
 * address and point index, then clears them while the dialog is open. The OK button renames the
 * animation through a command if its name changed, restores the saved selection, raises Confirmed
 * and closes. Every close path then goes through OnClosed, which refreshes the preview and, unless
 * OK was pressed, puts back the snapshot taken at construction. Each of these steps runs under the
 * global write lock.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.GUI.Controls;
using LSS.GUI.Tools;
using FenbeRa.SystemUtils;
using LSS;

namespace LSS.GUI.AnimationLibrary;

public partial class ALEditAnimationDialog : Window
{
    /// <summary>
    /// Backing delegate for Confirmed; invoked only from the OK handler, before the window closes.
    /// </summary>
    private EventHandler? _confirmed; 
    
    private LibraryAnimation? _libAnim;

    /// <summary>
    /// Set only by the OK handler; OnClosed reads it to decide whether to revert the animation.
    /// </summary>
    private bool _okButtonPressed;
    /// <summary>
    /// Snapshot taken in the editing constructor, before any changes through the strip control.
    /// </summary>
    private LibraryAnimation? _origLibAnim;


    /// <summary>
    /// Selection saved at construction and written back on OK and on close, so editing inside the
    /// dialog does not disturb the main view's selection.
    /// </summary>
    private FrameAddress _rememberSelFrameAddr = FrameAddress.Empty;
    private int _rememberSelPointIndex = -1;

    public ALEditAnimationDialog()
    {
        ShowInTaskbar = false;

        var appContext = ApplicationController.GetInstance().Context;

        _rememberSelFrameAddr = appContext.SelAnimFrameAddr;
        _rememberSelPointIndex = appContext.SelAnimPointIndex;

        appContext.SelAnimFrameAddr = FrameAddress.Empty;
        appContext.SelAnimPointIndex = -1;

        _okButtonPressed = false;

        LibAnim = null;
        _origLibAnim = null;

        InitializeComponent();
    }

    public ALEditAnimationDialog(LibraryAnimation libAnim)
    {
        ShowInTaskbar = false;

        var appContext = ApplicationController.GetInstance().Context;
        _rememberSelFrameAddr = appContext.SelAnimFrameAddr;
        _rememberSelPointIndex = appContext.SelAnimPointIndex;

        // Analog animations start with frame address (-1, 0) rather than an empty selection.
        appContext.SelAnimFrameAddr = libAnim.Animation.IsAnalog ? new FrameAddress(-1, 0) :  FrameAddress.Empty;
        appContext.SelAnimPointIndex = -1;

        _okButtonPressed = false;

        LibAnim = libAnim;
        // Cloned so later edits to libAnim.Animation do not reach the snapshot.
        _origLibAnim = libAnim.Clone();

        InitializeComponent();

        stripAnimUC.Animation = libAnim.Animation;
        nameTextbox.Text = libAnim.Name;
    }

    public event EventHandler? Confirmed
    {
        add => _confirmed += value;
        remove => _confirmed -= value;
    }

    public LibraryAnimation? LibAnim
    {
        get => _libAnim;
        set => _libAnim = value;
    }

    public void UpdateControls()
    {
        stripAnimUC.UpdateControls();
    }

    /// <summary>
    /// Trims trailing whitespace, then keeps applying IncrementCounterForName until the group has
    /// no animation with that name. The loop exits only once a free name is found.
    /// </summary>
    private string GenerateUniqueNameForAnim(AnimationGroup group, string animName)
    {
        animName = FenbeRa.FileUtils.FilePaths.RemoveLastWhiteSpaces(animName);

        while (true)
        {
            if (group.Contains(animName))
                animName = FenbeRa.FileUtils.FilePaths.IncrementCounterForName(animName);
            else
                break;
        }

        return animName;
    }

    private void nameTextbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property.Name != "Text")
            return;

        using (LockManager.Instance.WriteLock())
        {
            // OK stays disabled while the name box is empty.
            okButton.IsEnabled = nameTextbox.Text!.Length != 0;
        }
    }

    private void okButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            ActionContext appContext = ApplicationController.GetInstance().Context;

            var library = appContext.Library;

            // The animation is found again by object, giving the group and animation indices used
            // for the lookup and the rename command.
            var refLib = library.LocateAnimation(LibAnim!);

            var ld = library.Groups[refLib.GroupIndex];


            var libAnim = ld.Animations[refLib.AnimIndex];


            // A rename is issued only when the text differs from the current name, so an unchanged
            // name never gets a counter appended.
            if ((libAnim.Name != nameTextbox.Text))
            {
                string theNewName = GenerateUniqueNameForAnim(ld, nameTextbox.Text!);

                var cmd = new RenameAnimationCommand(refLib, theNewName);

                ApplicationController.GetInstance().ExecuteCommand(cmd, ActionKind.None, true, false);
            }

            appContext.SelAnimFrameAddr = _rememberSelFrameAddr;
            appContext.SelAnimPointIndex = _rememberSelPointIndex;

            _okButtonPressed = true;
            _confirmed?.Invoke(this, EventArgs.Empty);
        }

        // Close is called outside the lock because OnClosed takes the write lock itself.
        Close();
    }

    private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        Close();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        using (LockManager.Instance.WriteLock())
        {
            var appContext = ApplicationController.GetInstance().Context;
            appContext.SelAnimFrameAddr = _rememberSelFrameAddr;
            appContext.SelAnimPointIndex = _rememberSelPointIndex;

            var library = appContext.Library;

            var refLib = library.LocateAnimation(LibAnim!);

            ALPreviewManager.UpdatePreview(refLib);

            if (!_okButtonPressed)
            {
                // The snapshot's animation is cloned again, so the stored snapshot is not handed
                // to the command.
                var cmd = new AnimationChange(new AnimationAddress(refLib), _origLibAnim!.Animation.Clone(), "");

                ApplicationController.GetInstance().ExecuteCommand(cmd, ActionKind.None, true, false);
            }

            // The preview is refreshed a second time so that it shows the reverted animation.
            ALPreviewManager.UpdatePreview(refLib);

            appContext.SelAnimFrameAddr = _rememberSelFrameAddr;
            appContext.SelAnimPointIndex = _rememberSelPointIndex;
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);


        using (LockManager.Instance.WriteLock())
        {
            var modifiers = e.KeyModifiers;
            // Meta is treated like Control, so Command+C/X/V also work.
            var controlModifier = (modifiers & KeyModifiers.Control) == KeyModifiers.Control;
            if ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta)
                controlModifier = true;

            var key = e.Key;
            // Delete needs no modifier; the clipboard keys need Control or Meta.
            if (key == Key.Delete)
                stripAnimUC.OnDeleteClick();
            else
            if (controlModifier && key == Key.C)
                stripAnimUC.OnCopyClick();
            else
            if (controlModifier && key == Key.X)
                stripAnimUC.OnCutClick();
            else
            if (controlModifier && key == Key.V)
                stripAnimUC.OnPasteClick();
        }
    }
}
