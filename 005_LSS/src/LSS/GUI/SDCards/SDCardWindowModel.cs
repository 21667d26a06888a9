/*
 * Holds the selection state behind a window that lists scene banks, shows and SD card files: one
 * selected bank plus three selection lists (scenes, shows and SD card file indexes). The Select
 * methods insert each new item at a position that keeps its list in ascending order of the item's
 * position in its source collection, and they skip duplicates. The Unselect methods remove items.
 * After each change the methods raise property-changed for every property derived from that list,
 * so bindings read it again. Reads of shared context data (bank index, scene addresses, the SD
 * card) run under the LockManager read lock. File selections are stored as integers and resolved
 * against the first card's Files list each time they are read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia.Collections;
using ReactiveUI;
using FenbeRa.SystemUtils;

namespace LSS.GUI.SDCards
{
    public class SDCardWindowModel : WindowModel
    {
        /// <summary>
        /// Starts null, but the constructor replaces it with the first bank of WEBanks.
        /// </summary>
        private SceneBank? selectedBank = null;
        /// <summary>
        /// Kept sorted by each scene's index within selectedBank, with no duplicates, by
        /// SelectScene and SelectScenes.
        /// </summary>
        private AvaloniaList<SceneItem> selectedScenes = new AvaloniaList<SceneItem>();
        /// <summary>
        /// Kept sorted by each show's index in the context's WEShows collection, with no
        /// duplicates.
        /// </summary>
        private AvaloniaList<Show> selectedShows = new AvaloniaList<Show>();
        /// <summary>
        /// Positions in the Files list of the first SD card, kept ascending and distinct;
        /// SelectedSDCardFiles turns them back into file objects on each read.
        /// </summary>
        private AvaloniaList<int> selectedSDCardFileIndexes = new AvaloniaList<int>();

        public SDCardWindowModel() : base()
        {
            // init SDCard data to avoid ping pong effect 
            SDCardStore _ = ApplicationController.GetInstance().Context.WESDCards;

            // init SelectedBank as the first bank in the Banks list
            BankCollection banks = ApplicationController.GetInstance().Context.WEBanks;

            // Assumes WEBanks holds at least one bank. The field is assigned directly, so no
            // property-changed event is raised during construction.
            this.selectedBank = banks.Banks[0];
        }

        /// <summary>
        /// Getting the IReadOnlyList of the selected scenes in this BankWindow
        /// </summary>
        public IAvaloniaReadOnlyList<SceneItem> SelectedScenes
        {
            // Copies the internal list into a new AvaloniaList on every read, so adding to or
            // removing from the returned list does not change the selection.
            get
            {
                SceneItem? scene = null;
                AvaloniaList<SceneItem> sceneReadOnlyList = new AvaloniaList<SceneItem>();

                foreach (SceneItem selectedScene in selectedScenes)
                {
                    scene = selectedScene;

                    sceneReadOnlyList.Add(scene);
                }

                return sceneReadOnlyList;
            }
        }

        /// <summary>
        /// Getting the IReadOnlyList of the selected shows in this BankWindow
        /// </summary>
        public IAvaloniaReadOnlyList<Show> SelectedShows
        {
            // Builds a new copy on each read, as SelectedScenes does, so the caller never holds
            // the internal list.
            get
            {
                Show? show = null;
                AvaloniaList<Show> showReadOnlyList = new AvaloniaList<Show>();

                foreach (Show selectedShow in selectedShows)
                {
                    show = selectedShow;

                    showReadOnlyList.Add(show);
                }

                return showReadOnlyList;
            }
        }

        /// <summary>
        /// Returns true if some scene was selected in this Bank window
        /// </summary>
        public bool IsSomeSceneSelected => selectedScenes.Count > 0;

        /// <summary>
        /// Goes true or false only through the show Select/Unselect methods, which raise its change
        /// notification.
        /// </summary>
        public bool IsSomeShowSelected => selectedShows.Count > 0;

        /// <summary>
        /// Getting the ReadOnly List of SceneAddress of the selected Scenes in this Bank window.
        /// </summary>
        public IAvaloniaReadOnlyList<SceneAddress> SelectedSceneAddresses
        {
            // Pairs each selected scene's index within the selected bank with the bank's own
            // index, in selection order. For example, scenes at positions 2 and 5 of bank 1 give
            // (2,1) then (5,1). The list stays empty when no bank is selected.
            get
            {
                AvaloniaList<SceneAddress>? sceneAddresses = null;

                using (LockManager.Instance.ReadLock())
                {
                    AvaloniaList<SceneAddress> sceneAddressList = new AvaloniaList<SceneAddress>();

                    sceneAddresses = sceneAddressList;

                    if (this.SelectedBank != null)
                    {
                        foreach(SceneItem scene in SelectedScenes)
                        {
                            this.SelectedBank.IndexOfScene(scene);

                            // SelectedBankIndex is read again for every scene, and each read takes
                            // its own read lock inside the one already held here.
                            sceneAddresses.Add(new SceneAddress(this.SelectedBank.IndexOfScene(scene), this.SelectedBankIndex));
                        }
                    }
                }

                return sceneAddresses;
            }
        }

        /// <summary>
        /// Getting the current selected bank.
        /// </summary>
        public SceneBank? SelectedBank
        {
            get
            {
                SceneBank? result = null;

                result = this.selectedBank;

                return result;
            }
            // Returns early when the value is unchanged, so setting the same bank raises no
            // notifications. Otherwise it notifies all three bank properties, because each one
            // reads this same field.
            set
            {
                if (this.selectedBank == value)
                    return;

                this.selectedBank = value;

                this.RaisePropertyChanged(nameof(SelectedBank));    
                this.RaisePropertyChanged(nameof(SelectedBankReadonly));
                this.RaisePropertyChanged(nameof(SelectedBankIndex));
            }
        }

        /// <summary>
        /// Readonly accessor for SelectedBank
        /// </summary>
        public SceneBank? SelectedBankReadonly
        {
            get { return this.selectedBank; }
        }

        /// <summary>
        /// Looks up the bank's position in WEBanks.Banks on every read, under the read lock, so the
        /// value follows the current contents of that collection. The -1 is overwritten by the
        /// IndexOf result.
        /// </summary>
        public int SelectedBankIndex
        { 
            get 
            {
                int result = -1;

                using (LockManager.Instance.ReadLock())
                {
                    BankCollection banks = ApplicationController.GetInstance().Context.WEBanks;

                    result = banks.Banks.IndexOf(this.selectedBank);
                }

                return result;
            } 
        }

        /// <summary>
        /// Returns null while the last opened window is closing, and otherwise the first card of
        /// WESDCards. A null here makes SelectedSDCardFiles empty and IsSomeSDCardFileSelected
        /// false.
        /// </summary>
        public SdCard? SDCard
        {
            get
            {
                if (ApplicationController.GetInstance().Context.LastOpenedWindow.IsClosing == true)
                {
                    // In short : avoid this class instance to block on accessing the context mutex since it's on a slow stopping window.
                    // Avoiding access to LockManager.Instance.ReadLock(), no deadlock!
                    return null;
                }

                SdCard? result = null;

                using (LockManager.Instance.ReadLock())
                {
                    SDCardStore sdCards = ApplicationController.GetInstance().Context.WESDCards;

                    // Only the first card is considered; any other card in the store is ignored by
                    // this model.
                    result = sdCards.FirstCard;
                }

                return result;
            }
        }
        /// <summary>
        /// Counts resolved files, not stored indexes, so this is false whenever SDCard is null,
        /// even if indexes are selected.
        /// </summary>
        public bool IsSomeSDCardFileSelected => SelectedSDCardFiles.Count() > 0;

        /// <summary>
        /// Unlike SelectedScenes, this returns the internal list itself, so a holder sees later
        /// selection changes directly.
        /// </summary>
        public IAvaloniaReadOnlyList<int> SelectedSDCardFileIndexes
        {
            get
            {
                AvaloniaList<int> result = this.selectedSDCardFileIndexes;

                return result;
            }
        }

        public IAvaloniaReadOnlyList<SdCardFile> SelectedSDCardFiles
        {
            get
            {
                // Reading SDCard here is what may take the read lock, or may return null without
                // it during window closing.
                SdCard? card = this.SDCard;
                AvaloniaList<SdCardFile> result = new AvaloniaList<SdCardFile>();

                if (card == null)
                {
                    return result;
                }

                // Walks the indexes in their stored ascending order, so the files come out in
                // ascending position on the card.
                foreach(int selectedIndex in this.selectedSDCardFileIndexes)
                {
                    result.Add(card.Files[selectedIndex]);
                }


                return result;
            }
        }

        /// <summary>
        /// Selecting a Scene for all the BankWindows.
        /// </summary>
        public void SelectScene(SceneItem scene)
        {
            // A scene that is already selected is ignored without raising notifications.
            if (this.selectedScenes.Contains(scene))
                return;

            // Defaults to appending, which is used when no selected scene sits later in the bank.
            int insertingIndex = this.selectedScenes.Count;

            // Uses selectedBank without a null check, so a bank must be selected before scenes
            // are.
            int sceneIndex = this.selectedBank.IndexOfScene(scene);

            // Finds the first selected scene whose bank index is larger and inserts in front of
            // it. For example, with selected positions [1,4,7], a scene at position 5 stops the
            // loop at i=2 and gives [1,4,5,7].
            for (int i = 0; i < this.selectedScenes.Count; i++)
            {
                SceneItem otherScene = this.selectedScenes[i];
                int otherSceneIndex = this.selectedBank.IndexOfScene(otherScene);

                if (sceneIndex < otherSceneIndex)
                {
                    insertingIndex = i;

                    break;
                }
            }

            this.selectedScenes.Insert(insertingIndex, scene);

            // All three scene properties are derived from selectedScenes, so each one is notified.
            this.RaisePropertyChanged(nameof(this.SelectedScenes));
            this.RaisePropertyChanged(nameof(this.SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(this.IsSomeSceneSelected));
        }

        /// <summary>
        /// Selecting Scenes for all the BankWindows.
        /// </summary>
        public void SelectScenes(IList<SceneItem> scenes)
        {
            // Runs the same sorted insertion as SelectScene once per scene. Each insert is visible
            // to the next iteration, so the input may arrive in any order.
            foreach (SceneItem scene in scenes)
            {
                if (this.selectedScenes.Contains(scene))
                    continue;

                int insertingIndex = this.selectedScenes.Count;

                int sceneIndex = this.selectedBank.IndexOfScene(scene);

                for (int i = 0; i < this.selectedScenes.Count; i++)
                {
                    SceneItem otherScene = this.selectedScenes[i];
                    int otherSceneIndex = this.selectedBank.IndexOfScene(otherScene);

                    if (sceneIndex < otherSceneIndex)
                    {
                        insertingIndex = i;

                        break;
                    }
                }

                this.selectedScenes.Insert(insertingIndex, scene);
            }

            // Notifications are raised once after the whole batch, and also when every scene was
            // already selected.
            this.RaisePropertyChanged(nameof(this.SelectedScenes));
            this.RaisePropertyChanged(nameof(this.SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(this.IsSomeSceneSelected));
        }

        /// <summary>
        /// Unselecting of scenes in all BankWindows
        /// </summary>
        public void UnselectScenes(IList<SceneItem> scenes)
        {
            // Scenes that are not selected are skipped. Removal leaves the remaining scenes in
            // their sorted order.
            foreach(SceneItem scene in scenes)
            {
                if (!this.selectedScenes.Contains(scene))
                    continue;

                this.selectedScenes.Remove(scene);
            }

            // Raised even when nothing was removed.
            this.RaisePropertyChanged(nameof(this.SelectedScenes));
            this.RaisePropertyChanged(nameof(this.SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(this.IsSomeSceneSelected));
        }

        /// <summary>
        /// Unselecting of a scene in all BankWindows
        /// </summary>
        public void UnselectScene(SceneItem scene)
        {
            // Unlike UnselectScenes, an unselected scene returns early with no notifications.
            if (!this.selectedScenes.Contains(scene))
                return;

            this.selectedScenes.Remove(scene);

            this.RaisePropertyChanged(nameof(this.SelectedScenes));
            this.RaisePropertyChanged(nameof(this.SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(this.IsSomeSceneSelected));
        }

        /// <summary>
        /// Unselecting of all scenes in all BankWindows
        /// </summary>
        public void UnselectAllScenes()
        {
            // Notifies even if the list was already empty.
            this.selectedScenes.Clear();

            this.RaisePropertyChanged(nameof(this.SelectedScenes));
            this.RaisePropertyChanged(nameof(this.SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(this.IsSomeSceneSelected));
        }

        /// <summary>
        /// Selecting a Show for all the BankWindows.
        /// </summary>
        public void SelectShow(Show show)
        {
            if (this.selectedShows.Contains(show))
                return;

            // Shows are ordered by their position in the context's WEShows collection, not by any
            // bank.
            LSS.Data.WEShows shows = ApplicationController.GetInstance().Context.WEShows;

            int insertingIndex = this.selectedShows.Count;

            int showIndex = shows.IndexOf(show);

            // Same insertion search as for scenes. For example, selected show positions [0,6] plus
            // a show at 3 stop at i=1 and give [0,3,6].
            for (int i = 0; i < this.selectedShows.Count; i++)
            {
                Show otherShow = this.selectedShows[i];
                int otherShowIndex = shows.IndexOf(otherShow);

                if (showIndex < otherShowIndex)
                {
                    insertingIndex = i;

                    break;
                }
            }

            this.selectedShows.Insert(insertingIndex, show);

            // Only the show properties are notified; no address list depends on shows.
            this.RaisePropertyChanged(nameof(this.SelectedShows));
            this.RaisePropertyChanged(nameof(this.IsSomeShowSelected));
        }

        /// <summary>
        /// Selecting shows for all the BankWindows.
        /// </summary>
        public void SelectShows(IList<Show> shows)
        {
            // The WEShows collection is fetched once and reused for every show in the batch.
            LSS.Data.WEShows showsData = ApplicationController.GetInstance().Context.WEShows;

            // Each show goes through the duplicate check and sorted insertion, as in SelectShow.
            foreach (Show show in shows)
            {
                if (this.selectedShows.Contains(show))
                    continue;

                int insertingIndex = this.selectedShows.Count;

                int showIndex = showsData.IndexOf(show);

                for (int i = 0; i < this.selectedShows.Count; i++)
                {
                    Show otherShow = this.selectedShows[i];
                    int otherShowIndex = showsData.IndexOf(otherShow);

                    if (showIndex < otherShowIndex)
                    {
                        insertingIndex = i;

                        break;
                    }
                }

                this.selectedShows.Insert(insertingIndex, show);
            }

            // Notified once after the loop, whether or not any show was added.
            this.RaisePropertyChanged(nameof(this.SelectedShows));
            this.RaisePropertyChanged(nameof(this.IsSomeShowSelected));
        }

        /// <summary>
        /// Unselecting shows in all BankWindows
        /// </summary>
        public void UnselectShows(IList<Show> shows)
        {
            // Missing shows are skipped; the others are removed and the rest keep their order.
            foreach (Show show in shows)
            {
                if (!this.selectedShows.Contains(show))
                    continue;

                this.selectedShows.Remove(show);
            }

            // Raised even when no show was removed.
            this.RaisePropertyChanged(nameof(this.SelectedShows));
            this.RaisePropertyChanged(nameof(this.IsSomeShowSelected));
        }

        /// <summary>
        /// Unselecting of a show in all BankWindows
        /// </summary>
        public void UnselectShow(Show show)
        {
            // Returns without notification when the show is not selected.
            if (!this.selectedShows.Contains(show))
                return;

            this.selectedShows.Remove(show);

            this.RaisePropertyChanged(nameof(this.SelectedShows));
            this.RaisePropertyChanged(nameof(this.IsSomeShowSelected));
        }

        /// <summary>
        /// Unselecting of all shows in all BankWindows
        /// </summary>
        public void UnselectAllShows()
        {
            // Clears and notifies unconditionally.
            this.selectedShows.Clear();

            this.RaisePropertyChanged(nameof(this.SelectedShows));
            this.RaisePropertyChanged(nameof(this.IsSomeShowSelected));
        }

        /// <summary>
        /// Selecting a File index for all the BankWindows.
        /// </summary>
        public void SelectFile(int fileIndex)
        {
            // A duplicate index is ignored and raises nothing.
            if (this.selectedSDCardFileIndexes.Contains(fileIndex))
                return;

            int insertingIndex = this.selectedSDCardFileIndexes.Count;

            // Compares the indexes directly. For example, [0,3,8] plus 5 stops at i=2 and gives
            // [0,3,5,8].
            for (int i = 0; i < this.selectedSDCardFileIndexes.Count; i++)
            {
                var otherIndex = this.selectedSDCardFileIndexes[i];

                if (fileIndex < otherIndex)
                {
                    insertingIndex = i;

                    break;
                }
            }

            this.selectedSDCardFileIndexes.Insert(insertingIndex, fileIndex);

            // SelectedSDCardFiles and IsSomeSDCardFileSelected are derived from the index list, so
            // both are notified with it.
            this.RaisePropertyChanged(nameof(this.SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(this.SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(this.IsSomeSDCardFileSelected));
        }

        /// <summary>
        /// Selecting file indexes for all the BankWindows.
        /// </summary>
        public void SelectFiles(IList<int> fileIndexes)
        {
            // Sorted insertion per index, as in SelectFile. Duplicates inside the input are
            // dropped because earlier inserts are already in the list.
            foreach (int fileIndex in fileIndexes)
            {
                if (this.selectedSDCardFileIndexes.Contains(fileIndex))
                    continue;

                int insertingIndex = this.selectedSDCardFileIndexes.Count;

                for (int i = 0; i < this.selectedSDCardFileIndexes.Count; i++)
                {
                    int otherIndex = this.selectedSDCardFileIndexes[i];

                    if (fileIndex < otherIndex)
                    {
                        insertingIndex = i;

                        break;
                    }
                }

                this.selectedSDCardFileIndexes.Insert(insertingIndex, fileIndex);
            }

            // Raised once after the batch, even if every index was already selected.
            this.RaisePropertyChanged(nameof(this.SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(this.SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(this.IsSomeSDCardFileSelected));
        }

        /// <summary>
        /// Removes each listed index that is currently selected and skips the others, then notifies
        /// once.
        /// </summary>
        public void UnselectFiles(IList<int> fileIndexes)
        {
            foreach (int fileIndex in fileIndexes)
            {
                if (!this.selectedSDCardFileIndexes.Contains(fileIndex))
                    continue;

                this.selectedSDCardFileIndexes.Remove(fileIndex);
            }

            this.RaisePropertyChanged(nameof(this.SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(this.SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(this.IsSomeSDCardFileSelected));
        }

        /// <summary>
        /// Returns early with no notifications when the index is not selected.
        /// </summary>
        public void UnselectFile(int fileIndex)
        {
            if (!this.selectedSDCardFileIndexes.Contains(fileIndex))
                return;

            this.selectedSDCardFileIndexes.Remove(fileIndex);

            this.RaisePropertyChanged(nameof(this.SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(this.SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(this.IsSomeSDCardFileSelected));
        }


        /// <summary>
        /// Empties the index list and notifies the three file properties even if it was already
        /// empty.
        /// </summary>
        public void UnselectAllFiles()
        {
            this.selectedSDCardFileIndexes.Clear();

            this.RaisePropertyChanged(nameof(this.SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(this.SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(this.IsSomeSDCardFileSelected));
        }
    }
}
