/*
 * Edit actions that change which shows belong to demo sequences in the demo control. One action
 * adds or removes a single show index in one demo. The other strips a show from every demo and
 * saves each demo's earlier show list so InvExecute can restore it. Both keep their parameters in
 * private fields: Clear resets them, Copy transfers them, and Clone builds a fresh instance and
 * copies into it. After a change, ExecuteCore updates the open controls window and refreshes the
 * dock widgets of the shell's active view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;
using ReactiveUI;

namespace LSS.Commands.Controls.Demos;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class UseDemoShow : EditAction {
    private bool myUse;
    /// <summary>
    /// -1 marks an index that has not been set; Clear restores these defaults.
    /// </summary>
    private int myDemoIndex = -1;
    private int myShowIndex = -1;

    public UseDemoShow() {
    }

    public UseDemoShow(int demoIndex, int showIndex, bool use) {
        myDemoIndex = demoIndex;
        myShowIndex = showIndex;
        myUse = use;
    }

    public override string TypeName => "UseDemoShow";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear() {
        myDemoIndex = -1;
        myShowIndex = -1;
        myUse = false;
    }

    public override void Copy(EditAction action) {
        Clear();

        UseDemoShow toCopy = (UseDemoShow)action;
        myDemoIndex = toCopy.myDemoIndex;
        myShowIndex = toCopy.myShowIndex;
        myUse = toCopy.myUse;
    }

    public override EditAction Clone() {
        UseDemoShow clone = new UseDemoShow();
        clone.Copy(this);
        return clone;
    }

    /// <summary>
    /// Looks up the demo by myDemoIndex, then adds the show when myUse is true and removes it when
    /// false. Nothing here checks either index, so both must already be valid for the demo list and
    /// its show list.
    /// </summary>
    public override void Execute(MainViewModel app) {
        DemoControl2 demoControl = app.WEControls.DemoControl;
        DemoSequence cont = demoControl.Demos[myDemoIndex];
        if (myUse) {
            cont.Shows.UseShow(myShowIndex);
        }
        else {
            cont.Shows.RemoveShow(myShowIndex);
        }
    }

    public override void ExecuteCore(MainViewModel app) {
        // Null when the controls window is not open, in which case there is nothing to update.
        LSSWindow controlsWindow = app.FindOpenedWindowOfType(typeof(ControlsWindow));
        if (controlsWindow != null) {
            controlsWindow.UpdateControls();
        }

        MainView mainWindow = app.NewMainWindow;
        // The null-conditional calls skip the refresh when the owner is not a ShellWindow or has
        // no active view.
        if (mainWindow != null) {
            ((mainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
        }
    }
}

[ByteMarker(1)]
[ByteTag(0)]
public sealed class RemoveShowFromDemos : EditAction {
    /// <summary>
    /// One entry per demo, in demo order, each a copy of that demo's show indexes taken before
    /// removal. Null until Execute runs, and null again after InvExecute.
    /// </summary>
    private List<List<int>> mySavedInDemos;
    private int myShowIndex = -1;

    public RemoveShowFromDemos() {
    }

    public RemoveShowFromDemos(int index) {
        myShowIndex = index;
    }

    public override string TypeName => "RemoveShowFromDemos";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear() {
        myShowIndex = -1;
        mySavedInDemos = null;
    }

    public override void Copy(EditAction action) {
        Clear();

        RemoveShowFromDemos toCopy = (RemoveShowFromDemos)action;
        myShowIndex = toCopy.myShowIndex;
        // The saved list is shared by reference with the source action, not copied.
        mySavedInDemos = toCopy.mySavedInDemos;
    }

    public override EditAction Clone() {
        RemoveShowFromDemos clone = new RemoveShowFromDemos();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel app) {
        DemoControl2 demoControl = app.WEControls.DemoControl;
        // A new snapshot is built on each run, so repeating Execute replaces the earlier one.
        mySavedInDemos = new List<List<int>>();
        foreach (DemoSequence dem in demoControl.Demos) {
            // ToList copies the indexes, so later changes to the show list leave the snapshot as
            // it was.
            mySavedInDemos.Add(dem.Shows.ShowIndexes.ToList());
            dem.Shows.ControlShowRemoved(myShowIndex);
        }
    }

    public override void InvExecute(MainViewModel app) {
        DemoControl2 demoControl = app.WEControls.DemoControl;
        int i = 0;
        foreach (DemoSequence dem in demoControl.Demos) {
            // Matches saved lists to demos by position. Demos beyond the saved count are left
            // alone, e.g. with 3 saved lists and 4 demos the fourth is untouched.
            if (i < mySavedInDemos.Count) {
                dem.Shows.UseShows(mySavedInDemos[i]);
            }

            i++;
        }

        mySavedInDemos = null;
    }

    public override void ExecuteCore(MainViewModel app) {
        LSSWindow controlsWindow = app.FindOpenedWindowOfType(typeof(ControlsWindow));
        if (controlsWindow != null) {
            controlsWindow.UpdateControls();
        }

        MainView mainWindow = app.NewMainWindow;
        if (mainWindow != null) {
            ((mainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
        }
    }
}
