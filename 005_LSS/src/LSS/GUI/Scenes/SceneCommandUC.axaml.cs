/*
 * Shows one command slot of the scene being edited and turns clicks and combo box changes on it
 * into actions run through ApplicationController. When a slot is bound, the control rebuilds its
 * inner editor from the slot's Command and sets a "selected" style class. It repeats this whenever
 * the Command changes or the number of selected commands in the last opened window changes. Each
 * handler locates the slot by index, searching StartCommands first and then StopCommands. All
 * changes and callbacks run inside the LockManager write lock.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using FenbeRa.SystemUtils;
using ReactiveUI;

namespace LSS.GUI.Scenes;

public partial class SceneCommandUC : ReactiveUserControl<ActionContext>
{
    /// <summary>
    /// Backing field for SceneCommand; while it is null the command panel stays empty.
    /// </summary>
    private CommandSlot sceneCommand = null;
    
    /// <summary>
    /// The binding setter takes the write lock and then calls the SceneCommand setter, which takes
    /// it again, so the lock is nested here.
    /// </summary>
    public static readonly DirectProperty<SceneCommandUC, CommandSlot> SceneCommandProperty =
        AvaloniaProperty.RegisterDirect<SceneCommandUC, CommandSlot>(
            nameof(SceneCommand), 
            o => o.SceneCommand, 
            (o, v) => { using ( LockManager.Instance.WriteLock() ) o.SceneCommand = v; },
            defaultBindingMode: BindingMode.OneWay);

    public CommandSlot SceneCommand
    {
        get
        {
            return sceneCommand;
        }
        set
        {
            using ( LockManager.Instance.WriteLock() )
            {
                // Binding the same slot again returns here, so no second subscription is added and
                // nothing is rebuilt.
                if ( sceneCommand == value )
                    return;

                SetAndRaise( SceneCommandProperty, ref sceneCommand, value );

                // WhenAnyValue also emits the current Command on subscribe, so the editor is
                // rebuilt at once and again on each later Command replacement.
                if ( sceneCommand != null )
                    sceneCommand.WhenAnyValue( x => x.Command )
                        .Subscribe( x =>
                        {
                            using ( LockManager.Instance.WriteLock() )
                                UpdateControls();
                        } );
                
                // The style is refreshed before the controls are rebuilt, because the new slot may
                // already be in the window's selection.
                UpdateSelectedStyle();
                UpdateControls();
            }
        }
    }
    
    public BankCollection WEBanks
    {
        get { return ApplicationController.GetInstance().Context.WEBanks; }
    }

    public SceneCommandUC()
    {
        InitializeComponent();
        // No slot is bound yet, so this only clears the panel.
        UpdateControls();
        
        this.WhenActivated( ( disposable ) => 
        {
            // The window context is read once, at activation, so later windows opened afterwards
            // are not watched.
            WindowContext wc =  ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

            // Only changes in the selection's Count are observed, so swapping one selected item
            // for another without changing the count does not restyle.
            wc.WhenAnyValue( x => x.SelectedSceneCommands.Count )
              .Subscribe( ( x ) =>
              {
                  using ( LockManager.Instance.WriteLock() )
                      UpdateSelectedStyle();
              });
        });
    }

    /// <summary>
    /// Clears the panel, then asks the context for an edit-mode editor matching the slot's current
    /// command.
    /// </summary>
    public void UpdateControls()
    {
        commandPanel.Children.Clear();

        if ( sceneCommand == null )
            return;

        ActionContext context = ApplicationController.GetInstance().Context;

        UserControl commandControl = context.CreateSceneCommandUC( sceneCommand.Command, ActionKind.Edit );
        commandPanel.Children.Add( commandControl );
    }

    private void UpdateSelectedStyle()
    {
        string selectedString = "selected";

        WindowContext wc =  ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
        
        // The class is only added or removed when missing or present, so repeated updates never
        // duplicate it.
        if ( wc.SelectedSceneCommands.Contains( sceneCommand ) )
        {
            if ( !mainPanel.Classes.Contains( selectedString ) )
                mainPanel.Classes.Add( selectedString );
        }
        else
        {
            if ( mainPanel.Classes.Contains( selectedString ) )
                mainPanel.Classes.Remove( selectedString );
        }
    }

    protected override void OnPointerPressed( PointerPressedEventArgs e )
    {
        base.OnPointerPressed( e );

        using ( var _ = LockManager.Instance.WriteLock() )
        {
            var modifier = e.KeyModifiers;
            // Meta is accepted as well as Control, so Command-click on macOS behaves like
            // Ctrl-click.
            bool control = ((modifier & KeyModifiers.Control) ==
                            KeyModifiers.Control) || ((modifier & KeyModifiers.Meta) == KeyModifiers.Meta);

            SceneItem w = ApplicationController.GetInstance().Context.SceneForEdit;
            
            SceneAddress step= ApplicationController.GetInstance().Context.WEBanks.GetStepByWEBankType( w );

            var commandObsCollection = w.StartCommands;
            var stopCommandsObsCollection = w.StopCommands;

            ChannelKind actType = ChannelKind.Start;
            // If the slot is in neither list, the index ends as -1 and the kind stays Stop.
            int sceneCommandIndex = commandObsCollection.IndexOf( sceneCommand );

            if ( sceneCommandIndex == -1 ) {

                sceneCommandIndex = stopCommandsObsCollection.IndexOf( sceneCommand );
                actType = ChannelKind.Stop;
            }
            
            WindowContext wc =  ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

            // Three cases: plain click sends this index with true; modifier-click on an unselected
            // slot sends this index with false; modifier-click on a selected slot sends the other
            // selected slots' indexes with true.
            if ( control ) {

                if ( wc.SelectedSceneCommands.Contains( sceneCommand ) ) {
                
                    List<int> indexesToRemove = new List<int>();

                    if ( actType == ChannelKind.Start ) {
                    
                        // Indexes are looked up only in the clicked slot's list, so a selected
                        // slot from the other list yields -1.
                        foreach ( CommandSlot s in wc.SelectedSceneCommands ) {

                            var index = commandObsCollection.IndexOf( s );
                            indexesToRemove.Add( index );
                        }

                    }

                    else if ( actType == ChannelKind.Stop ) {
                    
                        foreach ( CommandSlot s in wc.SelectedSceneCommands ) {

                            var index = stopCommandsObsCollection.IndexOf( s );
                            indexesToRemove.Add( index );
                        }
                    }


                    // Example: selected start slots at 0, 2 and 3, modifier-click on 2 gives [0,
                    // 3]; Remove drops only the first matching entry.
                    indexesToRemove.Remove( sceneCommandIndex );

                    SelectSceneCommand act = new SelectSceneCommand( step, actType, indexesToRemove, true );
                    ApplicationController.GetInstance().ExecuteCommand( act, ActionKind.None, true, false );
                }
                else {

                    SelectSceneCommand a = new SelectSceneCommand( step, actType, sceneCommandIndex, false );
                    ApplicationController.GetInstance().ExecuteCommand( a, ActionKind.None, true, false );
                }
            }
            else {

                SelectSceneCommand action = new SelectSceneCommand( step, actType, sceneCommandIndex, true );
                ApplicationController.GetInstance().ExecuteCommand( action, ActionKind.None, true, false );
            }

            // Marks the press handled so parent controls do not also react to it.
            e.Handled = true;
        }
    }


    private void commandComboBox_OnSelected( object sender, SelectionChangedEventArgs e )
    {
        using ( var _ = LockManager.Instance.WriteLock() )
        {
            if ( sceneCommand == null )
                return;

            if ( commandCombobox == null )
                return;

            IEditCommand newSc = commandCombobox.SelectedItem as IEditCommand;

            if ( newSc == null )
                return;

            // Picking a command of the same type as the current one is ignored, so its existing
            // settings are kept.
            if ( sceneCommand.Command.GetType() == newSc.GetType() )
                return;


            SceneItem w = ApplicationController.GetInstance().Context.SceneForEdit;
            SceneAddress WEBank = ApplicationController.GetInstance().Context.WEBanks.GetStepByWEBankType( w );

            var commandObsCollection = w.StartCommands;
            var stopCommandsObsCollection = w.StopCommands;

            ChannelKind actType = ChannelKind.Start;
            int sceneCommandIndex = commandObsCollection.IndexOf( sceneCommand );

            if ( sceneCommandIndex == -1 ) {

                sceneCommandIndex = stopCommandsObsCollection.IndexOf( sceneCommand );
                actType = ChannelKind.Stop;
            }

            // The slot is cloned and given a clone of the chosen item, so the combo box's own
            // instance never ends up stored in the scene.
            CommandSlot newSceneCommand = sceneCommand.Clone();
            newSceneCommand.Command = newSc.Clone();


            // The replacement goes through the controller as an action addressed by bank step,
            // list kind and index rather than being written into the list directly.
            ChangeSceneCommandAction act = new ChangeSceneCommandAction( WEBank, actType, sceneCommandIndex, newSceneCommand );
            ApplicationController.GetInstance().ExecuteCommand( act, ActionKind.None, true, false );
        }
    }
}
