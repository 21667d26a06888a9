/*
 * A dialog window for editing the list of startup commands: buttons add a command, remove the
 * selected ones or open the help page, and a click on the window clears the selection. Each
 * handler takes the LockManager write lock before reading AppContext or WindowContext state. List
 * and selection changes are sent as commands through ApplicationController rather than applied
 * directly. The window takes no part in docking, and closing is never refused.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.GUI.Others;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;

namespace LSS.GUI.StartupCommands
{
    public partial class StartupCommandsWindow : LSSWindow
    {
        public StartupCommandsWindow()
        {
            Init();
            this.InitializeComponent();
        }

        public override string DefaultTitle => "Startup Commands";

        // no docking for this window

        public override RootDockGroup? RootDockGroup => null;

        protected override async Task<bool> OnClosing()
        {
            // Closing is always allowed; nothing is awaited or saved here.
            return true;
        }

        private void helpButton_OnClick(object? sender, RoutedEventArgs args)
        {
            // The using declaration keeps the write lock held until the handler returns.
            using var ls = LockManager.Instance.WriteLock();

            string urlRelative = "docs/misc/startupcommands/index.html";
            GUIUtils.OpenUrl(urlRelative, this);
        }

        private void addCommand_OnClick(object? sender, RoutedEventArgs args)
        {
            using var ls = LockManager.Instance.WriteLock();

            var startupCommands = AppContext.WEStartupCommands;

            // Indexing [0] throws if SupportedCommands is empty.
            var defaultCommandInfo = new StartupCommandModel(true, startupCommands.SupportedCommands[0].Clone());

            // Commands.Count is read before the composite runs, so with 3 commands the selection
            // request gets 3, the position just past the current last entry.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(new ListChangedAddAction(defaultCommandInfo), new StartupSelectionRequest(startupCommands.Commands.Count, true), true, "Add special commands"), ActionKind.None, true, false);
        }

        private void removeCommand_OnClick(object? sender, RoutedEventArgs args)
        {
            using var ls = LockManager.Instance.WriteLock();

            var startupCommands = AppContext.WEStartupCommands;

            var positions = new List<int>();

            // Positions are gathered in the order of the current selection.
            foreach (var selectedCommand in WindowContext.SelectedStartupCommands)
            {
                var position = startupCommands.GetCommandIndex(selectedCommand);
                positions.Add(position);
            }

            // The composite first clears the selection with an empty list, then removes the
            // collected positions.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(new StartupSelectionRequest(new List<int>(), true), new ListChangedRemovePosAction(positions), true, "Remove special commands"), ActionKind.None, true, false);
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            using var ls = LockManager.Instance.WriteLock();

            // remove previous selection
            if (WindowContext.SelectedStartupCommands.Count > 0)
            {
                // The clearing request is only sent when something is selected.
                ApplicationController.GetInstance().ExecuteCommand(new StartupSelectionRequest(new List<int>(), true), ActionKind.None, true, false);
            }

            // Marking the event handled stops it from bubbling further.
            e.Handled = true;
        }
    }
}
