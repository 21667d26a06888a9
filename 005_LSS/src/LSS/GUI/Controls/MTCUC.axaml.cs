/*
 * Forwards the user's pick of an MTC show from a list box into the application's command pipeline.
 * The MTC property reads the shared MtcShowCollection from the application context on every get.
 * The selection handler holds a write lock and skips the change while a command is processing. It
 * then maps the single added item to its index in the context's MTC show list and runs a SelectMTC
 * command. UpdateControls does nothing.
 */
using System;

using ReactiveUI;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Input;

using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Rendering;
using Avalonia.Interactivity;
using Avalonia.Threading;

using CommunityToolkit.Mvvm.Input;

using LSS;
using LSS.Data;
using LSS.Commands.Controls.MTCs;
using LSS.GUI.Controls;

namespace LSS.GUI.Controls
{
    public partial class MTCUC : ChildWidget
    {
        public MTCUC()
        {
            InitializeComponent();
        }

        public MtcShowCollection? MTC
        {
            // Not cached; the `as` cast yields null if the registered instance is not an
            // MtcShowCollection.
            get => (ApplicationController.GetInstance().Context.WEControls.GetDataInstance(typeof(MtcShowCollection)) as MtcShowCollection);
        }

        public override void UpdateControls()
        {         
        }
        
        #region Event_Handlers

        private void mtcControlsListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                // Returning inside the using block still disposes the write lock.
                if (WindowContext.IsCommandProcessing())
                    return;

                // Clearing the selection adds zero items, so no command runs.
                if (e.AddedItems.Count != 1)
                    return;

                var oneItem = (MtcShowSettings)e.AddedItems[0];

                var shows = ApplicationController.GetInstance().Context.WEControls.MTC.MTCShows;
                // IndexOf yields -1 for an item that is not in MTCShows, and SelectMTC receives
                // that value unchanged.
                var index = shows.IndexOf(oneItem);
                var selectMTC = new SelectMTC(index);
                ApplicationController.GetInstance().ExecuteCommand(selectMTC, ActionKind.None, true, false);
            }
        }

   
        #endregion

    }
}
