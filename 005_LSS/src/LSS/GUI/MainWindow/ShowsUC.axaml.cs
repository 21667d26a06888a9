/*
 * Shows the workspace's shows either as tabs in showsTabs or as tiles in scenesListBox, and turns
 * the user's clicks into commands. Each input handler takes the global write lock before running
 * its commands through WindowContext or ApplicationController. UpdateShowTabs brings the tab
 * collection in line with AppContext.WEShows.Shows, reusing existing TabItems keyed by Show.
 * UpdateControls calls it and then refreshes either the selected tab's timeline or every tile's
 * time position, depending on which view is visible.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Linq;
using LSS.Data;
using FenbeRa;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Media;
using Avalonia.LogicalTree;
using System.Runtime.CompilerServices;

namespace LSS.GUI.MainWindow
{
    public partial class ShowsUC : DockWidget
    {
        /// <summary>
        /// Set true around every edit of showsTabs.Items or SelectedIndex in RemoveAllShowTabs and
        /// UpdateShowTabs, so the SelectionChanged handler ignores the selection changes those
        /// edits raise and issues no select command for them.
        /// </summary>
        bool tabsAreCurrentlyUpdating = false;

        public ShowsUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null ParentWindow yields null here, while a window of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public MainWindow MainWindow => (MainWindow)ParentWindow!;

        public override bool IsHelpVisible => true;

        public override void OnHelp()
        {
            const string url = "docs/shows/index.html";
            FenbeRa.GUIUtils.GUIUtils.OpenUrl(url, ParentWindow);
        }

        internal void showsTabs_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (WindowContext.IsCommandProcessing())
                {
                    // a command is being executed - ignore
                    return;
                }

                // showsTabs can still be null if the event fires while InitializeComponent is
                // running.
                if (showsTabs == null || tabsAreCurrentlyUpdating)
                    return;

                // With no tab selected, or no show selected in the application context, a tab
                // change issues no command.
                if (showsTabs.SelectedIndex == -1 || AppContext.SelShowIndex == -1)
                    return;
                // Returning when the tab already matches the selected show keeps a tab update
                // caused by the command itself from selecting the same show again.
                if (showsTabs.SelectedIndex == AppContext.SelShowIndex)
                    return;

                var workspace = ApplicationController.GetInstance().Context.Workspace;

                var show = workspace.WEShows.Shows[showsTabs.SelectedIndex];
                // Listed in order: an undo checkpoint, SceneSelector with index -1, clearing the
                // timeline selection, selecting the show by tab index, then selecting its
                // timeline. The label "Select " plus the show name names the undo entry.
                WindowContext.ExecuteCommand(
                    new CompositeCommand(CommandFactory.CreateUndoCheckpoint(),
                        new SceneSelector(-1, 0, false, true, false),
                        new SelectTimelineCommand(ShowSelection.Empty),
                        new ShowSelector(showsTabs.SelectedIndex),
                        new SelectTimelineCommand(show.Timeline),
                        true,
                        "Select " + show.Name), true);
            }
        }

        private void show_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                var pp = e.GetCurrentPoint(this);
                if (pp.Properties.IsLeftButtonPressed)
                {
                    // Resolves the Show from the clicked element by walking up to its ListBoxItem.
                    var show = GetShow(sender as Visual);

                    int iShow = AppContext.WEShows.IndexOf(show);
                    // Clicking a tile other than the selected show runs the full selection
                    // sequence plus a StartTimeAction at the timeline's current time.
                    if (iShow != AppContext.SelShowIndex)
                    {
                        // AudioStartTicks is reset on the Show object directly, outside the
                        // command and its undo checkpoint.
                        show.Timeline.AudioStartTicks = 0;
                        WindowContext.ExecuteCommand(
                            new CompositeCommand(CommandFactory.CreateUndoCheckpoint(),
                                new SceneSelector(-1, 0, false, true, false),
                                new SelectTimelineCommand(ShowSelection.Empty),
                                new ShowSelector(iShow),
                                new SelectTimelineCommand(show.Timeline),
                                new StartTimeAction(show.Timeline.CurrentTimeInTicks, false, StartTimeAction.RepeatSetting.Default),
                                true,
                                "Select " + show.Name), true);
                    }
                    else
                    {
                        // Clicking the already selected show adds no undo checkpoint and no scene
                        // change. It only re-selects the timeline and starts it at its current
                        // time, with an empty label and ActionKind.None.
                        show.Timeline.AudioStartTicks = 0;
                        ApplicationController.GetInstance().ExecuteCommand(
                                new CompositeCommand(
                                    new SelectTimelineCommand(show.Timeline),
                                    new StartTimeAction(show.Timeline.CurrentTimeInTicks, false, StartTimeAction.RepeatSetting.Default),
                                    true,
                                    ""), ActionKind.None, true, false);
                    }
                }
            }
        }

        private void offShow_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Only the SceneSelector with index -1 runs, behind an undo checkpoint.
                WindowContext.ExecuteCommand(
                            new CompositeCommand(CommandFactory.CreateUndoCheckpoint(),
                                new SceneSelector(-1, 0, false, true, false),
                                true,
                                "Unselect show"), false);
            }
        }

        /// <summary>
        /// Climbs the logical Parent chain to the nearest ListBoxItem and returns its DataContext
        /// as a Show. It returns null if there is no ListBoxItem ancestor or the DataContext is not
        /// a Show. For example, a TextBlock inside a tile resolves through the tile up to its
        /// ListBoxItem.
        /// </summary>
        Show? GetShow(StyledElement? item)
        {
            while (item != null && item is not ListBoxItem)
                item = item.Parent;

            var container = item as ListBoxItem;
            if (container == null)
                return null;

            var result = container.DataContext as Show;
            return result;
        }

        public void RemoveAllShowTabs()
        {
            // Clearing the items resets the selection, which the flag keeps from reaching the
            // SelectionChanged handler.
            tabsAreCurrentlyUpdating = true;
            showsTabs.Items.Clear();
            tabsAreCurrentlyUpdating = false;
        }

        public void UpdateShowTabs()
        {
            tabsAreCurrentlyUpdating = true;

            // Captured before any edit, because removing and inserting tabs can shift
            // showsTabs.SelectedIndex; it is restored after the reorder.
            var oldSelShowIndex = AppContext.SelShowIndex;

            var weShows = AppContext.WEShows.Shows;

            // Remembered so the first timeline can be activated when the tabs are built from
            // nothing.
            bool tabsWereEmpty = showsTabs.Items.Count == 0;

            // map from show to corresponding TabItem
            var tabMap =
                new Dictionary<Show, TabItem>();
            foreach (var d in showsTabs.Items)
            {
                if (d is not TabItem control)
                    continue;

                var content = control.Content as ShowUC;
                // DataContext is typed object, so == compares references here. Only tabs whose
                // ShowUC shows the same Show instance go into the map.
                if (content != null && content.Show == control.DataContext)
                    tabMap[content.Show!] = control;
            }

            // first remove existing tabs that do not fit shows in weShows
            for (int i = showsTabs.Items.Count - 1; i >= 0; i--)
            {
                if (showsTabs.Items[i] is TabItem tab &&
                    tab.Content is ShowUC tabUC &&
                    !weShows.Contains(tabUC.Show))
                {
                    var show = tabUC.Show;
                    showsTabs.Items.RemoveAt(i);
                    tabMap.Remove(show);
                }
            }

            // Each show is placed at its own index. For shows [A,B,C] and tabs [B,A], at iTot 0 A
            // moves from 1 to 0 giving [A,B], at 1 B stays, and at 2 a new tab for C is inserted,
            // giving [A,B,C].
            for (int iTot = 0; iTot < weShows.Count; iTot++)
            {
                var weShow = weShows[iTot];

                if (!tabMap.TryGetValue(weShow, out var item))
                {
                    var timelineUC = new ShowUC(weShow);

                    item = new TabItem
                    {
                        Header = weShow.Name,
                        Content = timelineUC,
                        DataContext = weShow
                    };
                    showsTabs.Items.Insert(iTot, item);
                    tabMap[weShow] = item;

                    timelineUC.timelineUC.Activate();
                }
                else
                {
                    item.Header = weShow.Name;

                    var iShow = showsTabs.Items.IndexOf(item);
                    // iShow >= 0 skips moving an item that IndexOf no longer finds in the
                    // collection.
                    if (iShow != iTot && iShow >= 0)
                    {
                        showsTabs.Items.RemoveAt(iShow);
                        showsTabs.Items.Insert(iTot, item);
                    }
                }
            }

            // The saved index is applied only if it is still inside the rebuilt tab list and
            // differs from the current selection.
            if (oldSelShowIndex >= 0 && oldSelShowIndex < showsTabs.Items.Count &&
                oldSelShowIndex != showsTabs.SelectedIndex)
                showsTabs.SelectedIndex = oldSelShowIndex;

            // The first tab's timeline is activated again, beyond the Activate each new tab
            // already got at insertion.
            if (tabsWereEmpty && showsTabs.Items.Count != 0)
            {
                var control = showsTabs.Items[0] as TabItem;
                var showUC = control?.Content as ShowUC;
                showUC?.timelineUC?.Activate();
            }

            tabsAreCurrentlyUpdating = false;
        }

        public override void UpdateControls()
        {
            // Without a dock window nothing is updated, not even the tabs.
            if (ParentDockWindow == null)
                return;

            UpdateShowTabs();

            // Only one view is refreshed: the selected tab's timeline when the tabs are visible,
            // otherwise the tiles.
            if (showsTabs.IsVisible)
            {
                if (showsTabs.SelectedItem == null)
                    return;

                var control = showsTabs.SelectedItem as TabItem;

                var showUC = control?.Content as ShowUC;

                var timelineUC = showUC?.timelineUC;

                timelineUC!.Redraw();
                timelineUC!.UpdateTimePos();
                timelineUC!.UpdatePlayerControls();
            }
            else
            {
                // showsGrid
                foreach (var control in scenesListBox.GetVisualDescendants())
                {
                    var container = control as ListBoxItem;
                    if (container != null)
                    {
                        foreach (var obj in container.GetVisualDescendants())
                        {
                            var item = obj as ShowTileUC;
                            if (item != null)
                            {
                                item.UpdateTimePos();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A depth-first, pre-order search of the visual tree that returns the first ShowUC found,
        /// without searching inside it, or null if none exists.
        /// </summary>
        ShowUC? FindShowUC(Visual control)
        {
            foreach (var child in control.GetVisualChildren())
            {
                if (child is ShowUC)
                    return (child as ShowUC)!;
                else if (child != null)
                {
                    var result = FindShowUC(child);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        public Show? SelectedShow
        {
            get
            {
                // AppContext.SelectedShow is read under the same write lock the handlers hold.
                using (LockManager.Instance.WriteLock())
                {
                    var result = AppContext.SelectedShow;
                    return result;
                }
            }
        }
    }
}
