using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using MsBox.Avalonia.Windows;
using NP.Ava.UniDock;
using NP.Utilities;
using LSS.GUI.Commands;
using LSS.GUI.StartupCommands;
using FenbeRa.SystemUtils;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace LSS.GUI.MainWindow;

[SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors")]
public partial class MainWindow : LSSWindow
{
    // The named controls of MainWindow.axaml, which InitializeComponent below finds.
    internal Window selfUC;
    internal Grid header;
    internal Button undoButton;
    internal Button redoButton;
    internal Button fullscreenUndoButton;
    internal Button fullscreenRedoButton;
    internal Button fullscreenMenuButton;
    internal Button exitMenuButton;
    internal Grid topPanel;
    internal Button openButton2;
    internal Button importButton2;
    internal Button exportButton2;
    internal Button exitButton2;
    internal Button helpButton2;
    internal Button aboutButton2;
    internal ToggleButton fullscreenButton2;
    internal ToggleButton editModeButton2;
    internal TabControl headerTabControl;
    internal Button newButton;
    internal Button openButton;
    internal Button openRecentButton;
    internal Popup openRecentPopup;
    internal ListBox openRecentList;
    internal Button saveButton;
    internal Button saveAsButton;
    internal Button importButton;
    internal Button exportButton;
    internal Button exitButton;
    internal Button cutButton;
    internal Button copyButton;
    internal Button pasteButton;
    internal Button addBankButton;
    internal Button renameBankButton;
    internal Button removeBankButton;
    internal Button addStripSceneButton;
    internal Button addVideoSceneButton;
    internal Button addMultiSceneButton;
    internal Button removeSceneButton;
    internal Button editSceneButton;
    internal Button addShowButton;
    internal Button renameShowButton;
    internal Button removeShowButton;
    internal Button mappingButton;
    internal Button controlsButton;
    internal Button statupCommandsButton;
    internal Button workspaceSettingsButton;
    internal Button softwareSettingsButton;
    internal Button lssSpiSettingsButton;
    internal Button sceneStartCommandsButton;
    internal Button sceneEndCommandsButton;
    internal Button foregroundButton;
    internal Button backgroundButton;
    internal Button exportToSDCardButton;
    internal Button exportSceneButton;
    internal Button exportBankButton;
    internal Button exportShowButton;
    internal Button importSceneButton;
    internal Button importBankButton;
    internal Button importShowButton;
    internal Button removeUnusedScenesButton;
    internal Button renderVideoSceneButton;
    internal Button renderVideoShowButton;
    internal Button resetWindowLayoutButton;
    internal Button windowLayoutButton1;
    internal Button windowLayoutButton2;
    internal Button windowLayoutButton3;
    internal ToggleButton showPreviewButton;
    internal ToggleButton showVideoPreviewButton;
    internal ToggleButton showLiveSettingsButton;
    internal ToggleButton showShowsDockWindowButton;
    internal ToggleButton fullscreenButton;
    internal ToggleButton editModeButton;
    internal Button helpButton;
    internal Button feedbackButton;
    internal Button aboutButton;
    internal Button showTopPanelButton;
    internal Grid Separator;
    internal RootDockGroup rootDockGroup;
    internal PreviewDockWindow previewDockWindow;
    internal VideoPreviewDockWindow videoPreviewDockWindow;
    internal LiveSettingsDockWindow liveSettingsDockWindow;
    internal BanksDockWindow banksDockWindow;
    internal ShowsDockWindow showsDockWindow;
    internal Grid inactiveOverlay;

    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.6.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        var nameScope = this.FindNameScope();

        this.selfUC = nameScope?.Find<Window>("selfUC");
        this.header = nameScope?.Find<Grid>("header");
        this.undoButton = nameScope?.Find<Button>("undoButton");
        this.redoButton = nameScope?.Find<Button>("redoButton");
        this.fullscreenUndoButton = nameScope?.Find<Button>("fullscreenUndoButton");
        this.fullscreenRedoButton = nameScope?.Find<Button>("fullscreenRedoButton");
        this.fullscreenMenuButton = nameScope?.Find<Button>("fullscreenMenuButton");
        this.exitMenuButton = nameScope?.Find<Button>("exitMenuButton");
        this.topPanel = nameScope?.Find<Grid>("topPanel");
        this.openButton2 = nameScope?.Find<Button>("openButton2");
        this.importButton2 = nameScope?.Find<Button>("importButton2");
        this.exportButton2 = nameScope?.Find<Button>("exportButton2");
        this.exitButton2 = nameScope?.Find<Button>("exitButton2");
        this.helpButton2 = nameScope?.Find<Button>("helpButton2");
        this.aboutButton2 = nameScope?.Find<Button>("aboutButton2");
        this.fullscreenButton2 = nameScope?.Find<ToggleButton>("fullscreenButton2");
        this.editModeButton2 = nameScope?.Find<ToggleButton>("editModeButton2");
        this.headerTabControl = nameScope?.Find<TabControl>("headerTabControl");
        this.newButton = nameScope?.Find<Button>("newButton");
        this.openButton = nameScope?.Find<Button>("openButton");
        this.openRecentButton = nameScope?.Find<Button>("openRecentButton");
        this.openRecentPopup = nameScope?.Find<Popup>("openRecentPopup");
        this.openRecentList = nameScope?.Find<ListBox>("openRecentList");
        this.saveButton = nameScope?.Find<Button>("saveButton");
        this.saveAsButton = nameScope?.Find<Button>("saveAsButton");
        this.importButton = nameScope?.Find<Button>("importButton");
        this.exportButton = nameScope?.Find<Button>("exportButton");
        this.exitButton = nameScope?.Find<Button>("exitButton");
        this.cutButton = nameScope?.Find<Button>("cutButton");
        this.copyButton = nameScope?.Find<Button>("copyButton");
        this.pasteButton = nameScope?.Find<Button>("pasteButton");
        this.addBankButton = nameScope?.Find<Button>("addBankButton");
        this.renameBankButton = nameScope?.Find<Button>("renameBankButton");
        this.removeBankButton = nameScope?.Find<Button>("removeBankButton");
        this.addStripSceneButton = nameScope?.Find<Button>("addStripSceneButton");
        this.addVideoSceneButton = nameScope?.Find<Button>("addVideoSceneButton");
        this.addMultiSceneButton = nameScope?.Find<Button>("addMultiSceneButton");
        this.removeSceneButton = nameScope?.Find<Button>("removeSceneButton");
        this.editSceneButton = nameScope?.Find<Button>("editSceneButton");
        this.addShowButton = nameScope?.Find<Button>("addShowButton");
        this.renameShowButton = nameScope?.Find<Button>("renameShowButton");
        this.removeShowButton = nameScope?.Find<Button>("removeShowButton");
        this.mappingButton = nameScope?.Find<Button>("mappingButton");
        this.controlsButton = nameScope?.Find<Button>("controlsButton");
        this.statupCommandsButton = nameScope?.Find<Button>("statupCommandsButton");
        this.workspaceSettingsButton = nameScope?.Find<Button>("workspaceSettingsButton");
        this.softwareSettingsButton = nameScope?.Find<Button>("softwareSettingsButton");
        this.lssSpiSettingsButton = nameScope?.Find<Button>("lssSpiSettingsButton");

        this.sceneStartCommandsButton = nameScope?.Find<Button>("sceneStartCommandsButton");
        this.sceneEndCommandsButton = nameScope?.Find<Button>("sceneEndCommandsButton");

        this.foregroundButton = nameScope?.Find<Button>("foregroundButton");
        this.backgroundButton = nameScope?.Find<Button>("backgroundButton");
        this.exportToSDCardButton = nameScope?.Find<Button>("exportToSDCardButton");
        this.exportSceneButton = nameScope?.Find<Button>("exportSceneButton");
        this.exportBankButton = nameScope?.Find<Button>("exportBankButton");
        this.exportShowButton = nameScope?.Find<Button>("exportShowButton");
        this.importSceneButton = nameScope?.Find<Button>("importSceneButton");
        this.importBankButton = nameScope?.Find<Button>("importBankButton");
        this.importShowButton = nameScope?.Find<Button>("importShowButton");
        this.removeUnusedScenesButton = nameScope?.Find<Button>("removeUnusedScenesButton");
        this.renderVideoSceneButton = nameScope?.Find<Button>("renderVideoSceneButton");
        this.renderVideoShowButton = nameScope?.Find<Button>("renderVideoShowButton");
        this.resetWindowLayoutButton = nameScope?.Find<Button>("resetWindowLayoutButton");
        this.windowLayoutButton1 = nameScope?.Find<Button>("windowLayoutButton1");
        this.windowLayoutButton2 = nameScope?.Find<Button>("windowLayoutButton2");
        this.windowLayoutButton3 = nameScope?.Find<Button>("windowLayoutButton3");
        this.showPreviewButton = nameScope?.Find<ToggleButton>("showPreviewButton");
        this.showVideoPreviewButton = nameScope?.Find<ToggleButton>("showVideoPreviewButton");
        this.showLiveSettingsButton = nameScope?.Find<ToggleButton>("showLiveSettingsButton");
        this.showShowsDockWindowButton = nameScope?.Find<ToggleButton>("showShowsDockWindowButton");
        this.fullscreenButton = nameScope?.Find<ToggleButton>("fullscreenButton");
        this.editModeButton = nameScope?.Find<ToggleButton>("editModeButton");
        this.helpButton = nameScope?.Find<Button>("helpButton");
        this.feedbackButton = nameScope?.Find<Button>("feedbackButton");
        this.aboutButton = nameScope?.Find<Button>("aboutButton");
        this.showTopPanelButton = nameScope?.Find<Button>("showTopPanelButton");
        this.Separator = nameScope?.Find<Grid>("Separator");
        this.rootDockGroup = nameScope?.Find<RootDockGroup>("rootDockGroup");
        this.previewDockWindow = nameScope?.Find<PreviewDockWindow>("previewDockWindow");
        this.videoPreviewDockWindow = nameScope?.Find<VideoPreviewDockWindow>("videoPreviewDockWindow");
        this.liveSettingsDockWindow = nameScope?.Find<LiveSettingsDockWindow>("liveSettingsDockWindow");
        this.banksDockWindow = nameScope?.Find<BanksDockWindow>("banksDockWindow");
        this.showsDockWindow = nameScope?.Find<ShowsDockWindow>("showsDockWindow");
        this.inactiveOverlay = nameScope?.Find<Grid>("inactiveOverlay");
    }

    private void CloseOtherWindows(object? sender, WindowClosingEventArgs e)
    {
        Window window;

        List<Window> otherWindows = new List<Window>();

        foreach (var existingWindow in ApplicationController.GetInstance().Context!.Desktop!.Windows)
        {
            window = existingWindow;

            if (window == this)
                continue;
            
            if(window.GetType() != typeof(MsBoxWindow))
                otherWindows.Add(window);
        }

        foreach (var window1 in otherWindows)
        {
            window1.Close();
        }
    }

    private void OnWorkspaceResetRequested(object state)
    {
        InitEmptyWorkspace();
    }

    private void OnWorkspaceResetTimerElapsed(object state)
    {
        InitEmptyWorkspace();
    }

    private void RebuildOpenRecentMenuLocked()
    {
        using (LockManager.Instance.WriteLock())
        {
            this.RebuildOpenRecentNativeMenuItems();
        }
    }
}
