/*
 * Hosts the controls window, whose tabs switch the application's active control. The constructor
 * preselects the first show when any exist, and the dialog property reports an open MIDI or
 * keyboard dialog. A tab change turns into a SelectControl command, issued under the global write
 * lock.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using LSS;
using LSS.GUI.Others;
using FenbeRa;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using NP.Utilities;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Reactive;
using System.Threading.Tasks;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia;

namespace LSS.GUI.Controls
{
    public partial class ControlsWindow : LSSWindow
    {
        #region Constructor

        public ControlsWindow()
        {
            Init();
            // Index 0 is set only when the show list is non-empty, since it would be invalid
            // otherwise.
            if(AppContext.WEShows.Count >  0) this.WindowContext.SelMTCShowIndex = 0;
            InitializeComponent();
        }

        public override string DefaultTitle => "Controls";
        public override RootDockGroup RootDockGroup => null;


        // returns null if there's no dialog
        public override LSSDialogWindow DialogWindow 
        {
            get
            {
                // The MIDI dialog is checked first, so it wins if both are open.
                if (midiUC.DialogWindow != null)
                    return midiUC.DialogWindow;

                if (keyboardUC.DialogWindow != null)
                    return keyboardUC.DialogWindow;

                return null;
            }
        }

        #endregion Constructor

        protected override Task<bool> OnClosing()
        {
            // Closing is never refused.
            return Task.FromResult(true);
        }

        private void controlsTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // No new command is issued while one is already being processed.
                if (WindowContext.IsCommandProcessing())
                    return;

                if (controlsTabs == null)
                    return;

                // Selecting the tab that is already active issues no command.
                if (controlsTabs.SelectedIndex == ApplicationController.GetInstance().Context.ActiveControlIndex)
                    return;

                
                var controls = ApplicationController.GetInstance().Context.WEControls;
                // Tab index is used directly as the Controls index, so tab order must match the
                // Controls order.
                var type = controls.Controls[controlsTabs.SelectedIndex].GetType();

                // The command names the control by its runtime type, not by its index.
                WindowContext.ExecuteCommand(new LSS.Commands.Controls.SelectControl(type), true);
            }
        }

        #region UI Elements

        public ControlCommandSet ActiveControl => ApplicationController.GetInstance().Context.ActiveControl;

        #endregion UI Elements
    }
}
