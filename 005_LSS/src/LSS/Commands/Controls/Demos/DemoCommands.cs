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
public sealed class UseDemoBank : EditAction {
    private bool myUse;
    private int myDemoIndex = -1;
    private int myBankIndex = -1;

    public UseDemoBank() {
    }

    public UseDemoBank(int demoIndex, int bankIndex, bool use) {
        myDemoIndex = demoIndex;
        myBankIndex = bankIndex;
        myUse = use;
    }

    public override string TypeName => "UseDemoBank";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear() {
        myDemoIndex = -1;
        myBankIndex = -1;
        myUse = false;
    }

    public override void Copy(EditAction action) {
        Clear();

        UseDemoBank toCopy = (UseDemoBank)action;
        myDemoIndex = toCopy.myDemoIndex;
        myBankIndex = toCopy.myBankIndex;
        myUse = toCopy.myUse;
    }

    public override EditAction Clone() {
        UseDemoBank clone = new UseDemoBank();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel app) {
        DemoControl2 demoControl = app.WEControls.DemoControl;
        DemoSequence cont = demoControl.Demos[myDemoIndex];
        if (myUse) {
            cont.Banks.UseBank(myBankIndex);
        }
        else {
            cont.Banks.RemoveBank(myBankIndex);
        }
    }

    public override void RefreshWindows(MainViewModel app) {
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

[ByteMarker(1)]
[ByteTag(0)]
public sealed class UseDemoShow : EditAction {
    private bool myUse;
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

    public override void RefreshWindows(MainViewModel app) {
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

[ByteMarker(1)]
[ByteTag(0)]
public sealed class RemoveDemo : EditAction {
    private int myDemoIndex = -1;

    public RemoveDemo() {
    }

    public RemoveDemo(int index) {
        myDemoIndex = index;
    }

    public override string TypeName => "RemoveDemo";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel app) {
        DemoControl2 demoControl = app.WEControls.DemoControl;
        DemoSequence cont = demoControl.Demos[myDemoIndex];
        return "Remove demo " + cont.Name;
    }

    public override void Clear() {
        myDemoIndex = -1;
    }

    public override void Copy(EditAction action) {
        Clear();

        RemoveDemo toCopy = (RemoveDemo)action;
        myDemoIndex = toCopy.myDemoIndex;
    }

    public override EditAction Clone() {
        RemoveDemo clone = new RemoveDemo();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel app) {
        DemoControl2 demoControl = app.WEControls.DemoControl;
        demoControl.RemoveDemoAt(myDemoIndex);
    }
}

[ByteMarker(1)]
[ByteTag(0)]
public sealed class RemoveShowFromDemos : EditAction {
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
        mySavedInDemos = toCopy.mySavedInDemos;
    }

    public override EditAction Clone() {
        RemoveShowFromDemos clone = new RemoveShowFromDemos();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel app) {
        DemoControl2 demoControl = app.WEControls.DemoControl;
        mySavedInDemos = new List<List<int>>();
        foreach (DemoSequence dem in demoControl.Demos) {
            mySavedInDemos.Add(dem.Shows.ShowIndexes.ToList());
            dem.Shows.ControlShowRemoved(myShowIndex);
        }
    }

    public override void InvExecute(MainViewModel app) {
        DemoControl2 demoControl = app.WEControls.DemoControl;
        int i = 0;
        foreach (DemoSequence dem in demoControl.Demos) {
            if (i < mySavedInDemos.Count) {
                dem.Shows.UseShows(mySavedInDemos[i]);
            }

            i++;
        }

        mySavedInDemos = null;
    }

    public override void RefreshWindows(MainViewModel app) {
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

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SelectDemo : EditAction {
    private int myDemoIndex = -1;

    public SelectDemo() {
    }

    public SelectDemo(int demoIndex) {
        myDemoIndex = demoIndex;
    }

    public override string TypeName => "SelectDemo";
    public override string DisplayName => "Select demo";
    public override ActionKind ActionType => ActionKind.Select;

    public int DemoIndex {
        get => myDemoIndex;
        set {
            if (myDemoIndex == value) {
                return;
            }

            myDemoIndex = value;
            this.RaisePropertyChanged(nameof(DemoIndex));
            this.RaisePropertyChanged(nameof(DemoIndexPlusOne));
        }
    }

    public int DemoIndexPlusOne => myDemoIndex + 1;

    public override int GetDemoIndexFor(int cmdIndex) {
        switch (cmdIndex) {
            case 0: return myDemoIndex;
        }

        return -1;
    }

    public override bool TrySetDemoIndex(int cmdIndex, int value) {
        switch (cmdIndex) {
            case 0:
                DemoIndex = value;
                return true;
        }

        return false;
    }

    public override string GenerateDescription(MainViewModel app) {
        if (myDemoIndex == -1) {
            return "Unselect Demo";
        }

        DemoControl2 demoControl = app.WEControls.DemoControl;
        DemoSequence cont = demoControl.Demos[myDemoIndex];

        return "Select Demo for " + cont.Name;
    }

    public override void Clear() {
        myDemoIndex = -1;
    }

    public override void Copy(EditAction action) {
        Clear();

        SelectDemo toCopy = (SelectDemo)action;
        myDemoIndex = toCopy.myDemoIndex;
    }

    public override EditAction Clone() {
        SelectDemo clone = new SelectDemo();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel app) {
        // update previously opened non-docking window
        if (app.LastOpenedWindow != null) {
            app.LastOpenedWindow.WindowContext.SelDemoIndex = myDemoIndex;
            app.LastOpenedWindow.UpdateControls();
        }

        // update and refresh docking window if open
        MainView mainWindow = app.NewMainWindow;
        if (mainWindow != null) {
            mainWindow.WindowContext.SelDemoIndex = myDemoIndex;
            ((mainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
        }
        
        // update new shell window if open
        ShellView newShellWindow = app.NewShellWindow?.ActiveView;
        if (newShellWindow != null) {
            newShellWindow.WindowContext.SelDemoIndex = myDemoIndex;
        }
    }

    public override void Save(XmlSaveFile xml, System.Xml.XmlElement cmdElem) {
        XmlUtils.AppendElement(xml.XmlDoc, cmdElem, "DemoIndex", myDemoIndex.ToString());
    }

    public override bool Load(XmlLoadFile xml, System.Xml.XmlNode cmdElem) {
        int loaded = 0;
        foreach (System.Xml.XmlNode node in cmdElem.ChildNodes) {
            if (XmlUtils.TryToLoadInt(node, "DemoIndex", 0, int.MaxValue, ref myDemoIndex)) {
                loaded++;
            }
        }

        return loaded == 1;
    }
}
