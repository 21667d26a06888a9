/*
 * Lets the user assign a bank's scenes to the files of an SD card, clear files, and export the
 * card in LN2 or LDM format, all from one window. Each editing action builds a batch of
 * FileAddressMapping commands that either point a file at a scene address or disable it, and runs
 * the batch through WindowContext so Undo and Redo can replay it. When the window opens, it takes
 * a clone of every card in the application's WESDCards list. On closing, it compares the live
 * cards with that clone to decide whether to ask about saving. Nearly every handler holds the
 * LockManager write lock while it reads or changes shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using LSS;
using LSS.GUI;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using NP.Ava.UniDock;
using ReactiveUI;

namespace LSS.GUI.SDCards
{
    public partial class SDCardWindow : LSSWindow
    {
        /// <summary>
        /// Holds the subscribers added and removed through the Saved event accessors.
        /// </summary>
        private DSaved? savedHandler;

        /// <summary>
        /// Set by Save; once true, OnClosing returns true at once and skips the change check and
        /// the prompt.
        /// </summary>
        private bool saved;

        /// <summary>
        /// Clones of the cards taken when the window opens, used by OnClosing as the baseline for
        /// detecting edits.
        /// </summary>
        private List<SdCard> origSDCards = new List<SdCard>();

        public SDCardWindow()
        {
            // The model is assigned before Init, so the base window's setup can already reach it
            // through WindowModel.
            model = new SDCardWindowModel();

            Init();

            WindowContext.IsShownTopPanel = AppContext.IsTopPanelForMultiSceneWindowShown;
            
            // The commands are assigned before DataContext and InitializeComponent, so the
            // bindings built there read finished, get-only command properties.
            SaveAndCloseCommand = new RelayCommand(OnSaveAndClose);
            SaveCommand = new RelayCommand(OnSave);
            ExportBankToSDCardCommand = new RelayCommand(OnExportBankToSDCard);
            ClearSDCardCommand = new RelayCommand(OnClearSDCard);
            RemoveFileSDCardCommand = new RelayCommand(OnRemoveFileSDCard);
            ExportLN2Command = new RelayCommand(OnExportLN2);
            ExportLDMCommand = new RelayCommand(OnExportLDM);
            UndoCommand = new RelayCommand(OnUndo);
            RedoCommand = new RelayCommand(OnRedo);
            HelpCommand = new RelayCommand(OnHelpClick);
            AboutCommand = new RelayCommand(OnAboutClick);
            
            // Bindings in the markup resolve against the window itself, which is why the commands
            // are public properties here.
            DataContext = this;
            
            var sdCards = ApplicationController.GetInstance().Context.WESDCards;

            // Each card is cloned rather than referenced, so later edits to the live cards don't
            // alter this baseline.
            foreach (var card in sdCards.SDCards)
            {
                origSDCards.Add(card.Clone());
            }

            InitializeComponent(true, true);

            UpdateControls();
            
            this.InitTopPanel(headerTabControl);
        }

        public override event DSaved? Saved
        {
            add => savedHandler += value;
            remove => savedHandler -= value;
        }
        
        public override string DefaultTitle => "Export to SD Card";

        public override RootDockGroup RootDockGroup => rootDockGroup;
        
        public System.Windows.Input.ICommand SaveAndCloseCommand { get; }
        public System.Windows.Input.ICommand SaveCommand { get; }
        public System.Windows.Input.ICommand ExportBankToSDCardCommand { get; }
        public System.Windows.Input.ICommand ClearSDCardCommand { get; }
        public System.Windows.Input.ICommand RemoveFileSDCardCommand { get; }
        public System.Windows.Input.ICommand ExportLN2Command { get; }
        public System.Windows.Input.ICommand ExportLDMCommand { get; }
        public System.Windows.Input.ICommand UndoCommand { get; }
        public System.Windows.Input.ICommand RedoCommand { get; }

        public System.Windows.Input.ICommand HelpCommand { get; }
        public System.Windows.Input.ICommand AboutCommand { get; }

        /// <summary>
        /// Null when WindowModel is not an SDCardWindowModel; the handlers either check for that or
        /// assume it.
        /// </summary>
        public SDCardWindowModel? SDCardWindowModel => WindowModel as SDCardWindowModel;
        public SDCardsBanksUC SDCardsSceneBanksUC => sdCardsBanksDockWindow.UC;

        /// <summary>
        /// Returns true to let the window close and false to keep it open; a changed card list
        /// leads to a three-way prompt.
        /// </summary>
        protected override async Task<bool> OnClosing()
        {
            if (saved)
                return true;

            var sdCards = ApplicationController.GetInstance().Context.WESDCards;

            // A different number of cards is already a change, and equal counts also keep
            // origSDCards[i] in range inside the loop below.
            bool isCardListChanged = origSDCards.Count != sdCards.SDCards.Count;

            if (!isCardListChanged)
            {
                int i = 0;

                foreach (var card in sdCards.SDCards)
                {
                    var origCard = origSDCards[i];
                    
                    // Compares the card's metadata after FillOnly with the original card's
                    // metadata, so only a difference after that call counts as a change.
                    isCardListChanged = !card.Content.Metadata.FillOnly(origCard.Content.Metadata).Equals(origCard.Content.Metadata);

                    if (card.Name != origCard.Name)
                        isCardListChanged = true;

                    if (isCardListChanged)
                        break;

                    // Whole-content equality is checked only after the metadata and name checks
                    // have passed for this card.
                    isCardListChanged = !card.Content.Equals(origCard.Content);

                    if (isCardListChanged)
                        break;

                    i++;
                }
            }

            if (isCardListChanged)
            {
                var msgBox = MessageBoxManager
                    .GetMessageBoxCustom(
                        new MsBox.Avalonia.Dto.MessageBoxCustomParams
                        {
                            ButtonDefinitions = new[]
                            {
                                new ButtonDefinition { Name = "Save", IsDefault = true},
                                new ButtonDefinition { Name = "Don't Save"},
                                new ButtonDefinition { Name = "Cancel", IsCancel = true},
                            },
                            ContentTitle = "Message",
                            ContentHeader = "Save list of SD cards",
                            ContentMessage = "List of SD cards has been changed. Do you want to save the changes?",
                            Icon = MsBox.Avalonia.Enums.Icon.Question,
                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                            ShowInCenter = true,
                        }
                    );
                
                var result = await msgBox.ShowAsync();

                // "Cancel" keeps the window open, "Save" saves and closes, and "Don't Save" closes
                // without saving; the comparisons use the button names given above.
                if (result == "Cancel")
                    return false;

                if (result == "Save")
                    Save();
            }
            
            return true;
        }

        /// <summary>
        /// Delete removes the selected files and marks the key as handled.
        /// </summary>
        protected override void OnLSSKeyDown(KeyEventArgs e)
        {
            using var lck = LockManager.Instance.WriteLock();

            switch (e.Key)
            {
                case Key.Delete:
                {
                    OnRemoveFileSDCard();
                    e.Handled = true;
                    break;
                }
            }
        }

        public override void OnSceneChanged(SceneAddress sceneAddr, SceneItem origScene, SceneItem newScene)
        {
            // Only the new scene is touched: its previews are cleared, and the address and
            // previous scene are ignored.
            newScene.ClearPreviews();
        }

        private void OnAboutClick()
        {
            using var lck = LockManager.Instance.WriteLock();

            HideTemporaryTopPanel();

            ShowAboutWindow();
        }

        private void aboutButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnAboutClick();
        }

        private void OnHelpClick()
        {
            using var lck = LockManager.Instance.WriteLock();

            HideTemporaryTopPanel();

            // A relative path to the help page, which GUIUtils.OpenUrl opens with this window as
            // owner.
            var url = "docs/exporttosd/index.html";

            GUIUtils.OpenUrl(url, this);
        }

        private void helpButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnHelpClick();
        }

        private void OnSaveAndClose()
        {
            Save();

            Close();
        }

        private void saveAndCloseButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnSaveAndClose();
        }

        private void OnSave()
        {
            Save();
        }

        /// <summary>
        /// The top panel is hidden under the lock, and the lock is released before OnSave runs.
        /// </summary>
        private void saveButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
            }

            OnSave();
        }

        private void OnUndo()
        {
            using var lck = LockManager.Instance.WriteLock();

            HideTemporaryTopPanel();

            // Undo is handled by WindowContext, which reverts the most recent executed command,
            // such as a whole export or clear batch.
            WindowContext.Undo();
        }

        private void undoButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnUndo();
        }

        private void OnRedo()
        {
            using var lck = LockManager.Instance.WriteLock();

            HideTemporaryTopPanel();

            WindowContext.Redo();
        }

        private void redoButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRedo();
        }

        /// <summary>
        /// Maps file i of the card to scene i of the selected bank and disables every file past the
        /// bank's scene count. With 4 files and a 3-scene bank, files 0 to 2 get scenes 0, 1 and 2
        /// of bank SelectedBankIndex, and file 3 gets SceneAddress.Disable.
        /// </summary>
        private void OnExportBankToSDCard()
        {
            using var lck = LockManager.Instance.WriteLock();

            HideTemporaryTopPanel();

            var sdCardWindowModel = SDCardWindowModel;

            // Nothing happens when there is no model or no selected bank.
            if (sdCardWindowModel == null)
                return;

            var selectedBank = sdCardWindowModel.SelectedBank;

            if (selectedBank == null)
                return;
            
            int i;

            var batch = new CompositeCommand();

            var sdCard = sdCardWindowModel.SDCard;

            var sdCardFiles = sdCard.Files;

            int selectedBankIndex = sdCardWindowModel.SelectedBankIndex;

            for (i = 0; i < sdCardFiles.Length; i++)
            {
                var sdCardFile = sdCardFiles[i];

                // Files are matched to scenes by their position in Files, while the mapping is
                // keyed by each file's own Index.
                if (i < selectedBank.Scenes.Count)
                {
                    batch.Add(
                        new FileAddressMapping(
                            sdCardFile.Index,
                            new SceneAddress(i, selectedBankIndex)
                        )
                    );
                }
                else
                {
                    batch.Add(
                        new FileAddressMapping(
                            sdCardFile.Index,
                            SceneAddress.Disable
                        )
                    );
                }
                
            }
            
            // The batch is wrapped with a BeginGroupCommand into one named CompositeCommand, so it
            // is submitted to WindowContext as a single command.
            WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new BeginGroupCommand(),
                    batch,
                    true,
                    "Export bank to SD card"
                ),
                true
            );
        }

        private void exportBankToSDCardButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnExportBankToSDCard();
        }

        /// <summary>
        /// Disables every file on the current card, with all the mappings gathered into one command
        /// labeled "Clear SD card".
        /// </summary>
        private void OnClearSDCard()
        {
            using var lck = LockManager.Instance.WriteLock();

            HideTemporaryTopPanel();

            var sdCardWindowModel = SDCardWindowModel;

            if (sdCardWindowModel == null)
                return;

            var batch = new CompositeCommand();

            var sdCard = sdCardWindowModel.SDCard;

            var sdCardFiles = sdCard.Files;
            
            foreach (var sdCardFile in sdCardFiles)
            {
                batch.Add(
                    new FileAddressMapping(
                        sdCardFile.Index, 
                        SceneAddress.Disable
                    )
                );
            }

            WindowContext.ExecuteCommand(new CompositeCommand(
                    new BeginGroupCommand(), 
                    batch, 
                    true, 
                    "Clear SD card"
                ), 
                true
            );
        }

        private void clearSDCardButton_OnClick(object? sender, RoutedEventArgs args)                                                              
        {
            OnClearSDCard();
        }

        /// <summary>
        /// Disables only the files in SelectedSDCardFiles; with an empty selection, an empty batch
        /// is still executed.
        /// </summary>
        private void OnRemoveFileSDCard()
        {
            using var lck = LockManager.Instance.WriteLock();

            HideTemporaryTopPanel();

            var sdCardWindowModel = SDCardWindowModel;

            var batch = new CompositeCommand();

            foreach (var sdCardFile in sdCardWindowModel!.SelectedSDCardFiles)
            {
                batch.Add(
                    new FileAddressMapping(
                        sdCardFile.Index, 
                        SceneAddress.Disable
                    )
                );
            }

            WindowContext.ExecuteCommand(new CompositeCommand(
                    new BeginGroupCommand(), 
                    batch, true,
                    "Clear selected files"
                ), 
                true
            );
        }

        private void clearFileButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRemoveFileSDCard();
        }

        /// <summary>
        /// The card is read under the lock, but the export dialog is created and opened after the
        /// lock is released.
        /// </summary>
        private void OnExportLN2()
        {
            SdCard? sdCard = null;

            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                
                var sdCardWindowModel = SDCardWindowModel;

                sdCard = sdCardWindowModel!.SDCard;
            }

            // The export window receives the card and the LN2 format and runs as a dialog owned by
            // this window.
            var exportingToFilesWindow =
                new ExportingToFilesWindow(SdCardExportJob.ExportFormat.LN2, sdCard);
            
            exportingToFilesWindow.OpenDialog(this, true);
        }

        private void exportLN2FilesToSDCardButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnExportLN2();
        }

        /// <summary>
        /// Works the same way as OnExportLN2 but passes the LDM format.
        /// </summary>
        private void OnExportLDM()
        {
            SdCard? sdCard = null;

            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                
                var sdCardWindowModel = SDCardWindowModel;

                sdCard = sdCardWindowModel!.SDCard;
            }

            var exportingToFilesWindow =
                new ExportingToFilesWindow(SdCardExportJob.ExportFormat.LDM, sdCard);

            exportingToFilesWindow.OpenDialog(this, true);
        }

        private void exportLDMFilesToSDCardButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnExportLDM();
        }

        /// <summary>
        /// The base handler runs first, outside the lock; then Ctrl, or Meta as on macOS, combined
        /// with S, Y or Z saves, redoes or undoes.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            using var lck = LockManager.Instance.WriteLock();
            
            bool isCtrlPressed =
                ((e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control)
                || ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);

            if (isCtrlPressed && e.Key == Key.S)
            {
                OnSave();

                e.Handled = true;

                return;
            }
                
            // Unlike the Redo and Undo buttons, these shortcuts call WindowContext directly and do
            // not hide the temporary top panel.
            if (isCtrlPressed && e.Key == Key.Y)
            {
                WindowContext.Redo();

                e.Handled = true;

                return;
            }
                
            if (isCtrlPressed && e.Key == Key.Z)
            {
                WindowContext.Undo();

                e.Handled = true;

                return;
            }

            // Delete without a modifier removes the selected files, the same as in OnLSSKeyDown.
            switch (e.Key)
            {
                case Key.Delete:
                {
                    OnRemoveFileSDCard();
                    e.Handled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Appends clones of the current cards to origSDCards and marks the window as saved; it
        /// takes no lock of its own.
        /// </summary>
        private void Save()
        {
            var sdCards = ApplicationController.GetInstance().Context.WESDCards;

            foreach (var card in sdCards.SDCards)
            {
                origSDCards.Add(card.Clone());
            }

            saved = true;
        }

        private void showTopPanelButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using var lck = LockManager.Instance.WriteLock();

            // Toggles an application-wide flag that the constructor reads when a window is opened,
            // so the choice carries over to windows opened later.
            AppContext.IsTopPanelForMultiSceneWindowShown = !AppContext.IsTopPanelForMultiSceneWindowShown;
            
            OnTopPanelShowButtonPressed();
        }

        /// <summary>
        /// Returns the first name of the form "SD Card N", counting N from 1, that no existing card
        /// uses. With cards named "SD Card 1" and "SD Card 3" it returns "SD Card 2", and with no
        /// cards it returns "SD Card 1".
        /// </summary>
        private string GenerateUniqueSDCardName(IAvaloniaReadOnlyList<SdCard> existSdCards)
        {
            int uniqueNumber = 1;

            string uniqueName = "";
            
            while (true)
            {
                uniqueName = "SD Card " + uniqueNumber;

                bool nameFound = false;

                foreach (var sdCard in existSdCards)
                {
                    // The names are compared exactly and case-sensitively, so "sd card 1" does not
                    // block "SD Card 1".
                    if (sdCard.Name == uniqueName)
                    {
                        nameFound = true;
                        break;
                    }
                }

                if (!nameFound)
                    break;
                
                uniqueNumber++;
            }

            return uniqueName;
        }
    }
}
