/*
 * Window for editing one Art-Net strip, in which every change to a writable view-model property is
 * applied right away as an undoable strip-change command. The commands replace the strip at the
 * device and strip index in AStripAdd, with the model snapshot taken when editing starts as the
 * old state. On closing, all recorded commands are undone; if OK was pressed, they are first
 * merged into one composite and handed to EditFinished.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using LSS;
using LSS.GUI.Commands;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Avalonia.Layout;

namespace LSS.GUI.Mapping;

public partial class ArtNetStripSettings : LSSWindow
{
    public delegate void SavedEventHandler(IEditCommand cmd);

    private ArtNetStripVM aStrip = new ArtNetStripVM();
    public Action<IEditCommand>? EditFinished;
    /// <summary>
    /// Set only by the OK button; OnClosing reads it to decide whether the recorded edits are
    /// reported.
    /// </summary>
    private bool okClickPressed;
    private IDisposable? subscrDispo;
    /// <summary>
    /// While this is null, property changes are not turned into commands.
    /// </summary>
    private ArtNetDevStripPath? aStripAdd = null;
    /// <summary>
    /// The same snapshot serves as OldStrip for every command, so the strip is always replaced
    /// relative to its state when editing began.
    /// </summary>
    private ArtNetStrip? baseStrip;

    public override string DefaultTitle => "Art-Net Strip Settings";
    public override bool AllowSavingWindowsGeometries => false;
    public override RootDockGroup? RootDockGroup => null;

    public ArtNetDevStripPath? AStripAdd
    {
        get => aStripAdd;
        set
        {
            aStripAdd = value;
            InitUndoCommand();
        }
    }

    public ArtNetStripVM AStrip
    {
        get => aStrip;
        set
        {
            aStrip = value;
            DataContext = aStrip;
            // Disposes the subscription to the previous view model before subscribing to the new
            // one.
            InitEvents();
            InitUndoCommand();
        }
    }

    public ArtNetStripSettings()
    {
        DataContext = aStrip;
        InitEvents();
        InitUndoCommand();
        Init();
        InitializeComponent();
    }

    protected override Task<bool> OnClosing()
    {
        subscrDispo?.Dispose();
        subscrDispo = null;

        // With no listener, nothing is reported and the undo step below is skipped.
        if (EditFinished == null)
        {
            aStripAdd = null;
            baseStrip = null;

            return base.OnClosing();
        }

        using (LockManager.Instance.WriteLock())
        {
            if (okClickPressed)
            {
                // The commands are merged first, because UndoAll then reverts the live strip to
                // its state before editing.
                CompositeCommand cmd = WindowContext.GenerateAllCommandsToOneMultiCommand();

                WindowContext.UndoAll();

                if (EditFinished != null)
                    if (cmd.Commands.Count > 0)
                        EditFinished.Invoke(cmd);
            }
            else
            {
                WindowContext.UndoAll();
            }
        }

        aStripAdd = null;
        baseStrip = null;

        return base.OnClosing();
    }

    private void InitEvents()
    {
        subscrDispo?.Dispose();

        // Only notifications for properties with a setter pass, so read-only computed properties
        // create no commands.
        subscrDispo = aStrip.Changed
            .Where(change => change.PropertyName != null
                             && aStrip.GetType().GetProperty(change.PropertyName)?.CanWrite == true)
            .Subscribe(change => OnAnyWritablePropertyChanged(change.PropertyName!));
    }

    private void InitUndoCommand()
    {
        if (AStripAdd == null)
            return;

        // Cloned so that later edits to the model leave the snapshot unchanged.
        baseStrip = aStrip.Model.Clone();
    }

    private void OnAnyWritablePropertyChanged(string propertyName)
    {
        if (aStripAdd == null)
            return;

        // Editing two properties gives two commands with the same OldStrip, and with NewStrip as
        // the model after each change.
        ArtNetStripChangeAction cmd = new ArtNetStripChangeAction()
        {
            DeviceIndex = aStripAdd.devIndex,
            StripIndex = aStripAdd.stripIndex,
            OldStrip = baseStrip,
            NewStrip = aStrip.Model.Clone()
        };
        WindowContext.ExecuteCommand(new CompositeCommand(cmd, false, "ArtNetStrip changed: " + propertyName), false);
    }

    private void okButton_OnClick(object? sender, RoutedEventArgs args)
    {
        // Must be set before Close, since OnClosing reads it.
        okClickPressed = true;
        Close();
    }

    private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        Close();
    }
}
