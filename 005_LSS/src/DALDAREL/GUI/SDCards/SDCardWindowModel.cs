/*
 * Holds the selection state of an SD card window: scenes from one chosen bank, show previews, and
 * file indexes on the first SD card. Each select method inserts into its private list by a linear
 * scan, so each list stays in source order (position in the bank, position in the shows
 * collection, or numeric index) whatever order items are picked in. Every select or unselect call
 * changes the private list and then raises change notifications for the public property and the
 * flags derived from it. Reads of shared application data are taken under the global read lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using ReactiveUI;

using NP.Utilities;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using FenbeRa;
using DALDAREL.Data;

namespace DALDAREL.GUI.SDCards
{
    public class SDCardWindowModel 
        : WindowModel
    {
        /// <summary>
        /// Bank whose scene order sorts the scene selection and whose store index goes into each
        /// SceneKey; the constructor sets it to the first bank.
        /// </summary>
        private SceneBank selectedBank;

        /// <summary>
        /// Kept sorted by each scene's IndexOfScene in selectedBank, with no duplicates, by the
        /// select methods.
        /// </summary>
        private AvaloniaList<Scene> selectedScenes = new AvaloniaList<Scene>();
        
        /// <summary>
        /// Builds a new copy on each read, so a binding gets a fresh list after SelectedScenes is
        /// raised and callers cannot change the selection through the result.
        /// </summary>
        public IAvaloniaReadOnlyList<Scene> SelectedScenes => new AvaloniaList<Scene>(selectedScenes);

        public bool IsSomeSceneSelected => selectedScenes.Count > 0;

        /// <summary>
        /// Pairs each selected scene's position in the current bank with that bank's store index,
        /// in selection order. For example, scenes at positions 2 and 5 in bank 1 give keys (2, 1)
        /// and (5, 1). With no bank set, the result is empty.
        /// </summary>
        public IAvaloniaReadOnlyList<SceneKey> SelectedSceneAddresses
        {
            get
            {
                using (LockManager.Instance.ReadLock())
                {
                    AvaloniaList<SceneKey> selectedSceneAddresses = new AvaloniaList<SceneKey>();

                    if (SelectedBank == null)
                        return selectedSceneAddresses;

                    foreach (Scene scene in SelectedScenes)
                    {
                        SelectedBank.IndexOfScene(scene);
                        selectedSceneAddresses.Add(new SceneKey(SelectedBank.IndexOfScene(scene), this.SelectedBankIndex));
                    }

                    return selectedSceneAddresses;
                }
            }
        }

        /// <summary>
        /// Kept sorted by each show's position in the application's WEShows collection, with no
        /// duplicates.
        /// </summary>
        private AvaloniaList<ScenePreview> selectedShows = new AvaloniaList<ScenePreview>();

        public IAvaloniaReadOnlyList<ScenePreview> SelectedShows => new AvaloniaList<ScenePreview>(selectedShows);

        public bool IsSomeShowSelected => selectedShows.Count > 0;

        public SDCardWindowModel()
        {
            _ = ApplicationHost.GetInstance().Context.WESDCards;

            SceneBankStore banks = ApplicationHost.GetInstance().Context.WEBanks;

            // Starts on the first bank, so the bank store must hold at least one bank when this
            // model is built.
            this.selectedBank = banks.Banks[0];
        }

        /// <summary>
        /// Assigning the same reference does nothing. Otherwise all three properties that read this
        /// field are notified. The scene selection is neither cleared nor re-sorted, so
        /// SelectedSceneAddresses is then computed against the new bank.
        /// </summary>
        public SceneBank SelectedBank
        {
            get => this.selectedBank;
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
        /// Read-only, nullable view of the same field, for bindings that must not write the bank
        /// back.
        /// </summary>
        public SceneBank? SelectedBankReadonly
        {
            get => this.selectedBank;
        }

        /// <summary>
        /// Looked up in the bank store under the read lock on every read rather than cached, so it
        /// follows changes to the store.
        /// </summary>
        public int SelectedBankIndex
        {
            get
            {
                using (LockManager.Instance.ReadLock())
                    return ApplicationHost.GetInstance().Context.WEBanks.Banks.IndexOf(selectedBank);
            }
        }

        /// <summary>
        /// While the last opened window is closing, this returns null without taking the lock or
        /// touching the card source. Otherwise it returns the source's first card, which can itself
        /// be null.
        /// </summary>
        public ExportSettings? SDCard
        {
            get
            {
                if (ApplicationHost.GetInstance().Context.LastOpenedWindow.IsClosing)
                    return null;

                using (LockManager.Instance.ReadLock())
                {
                    SdCardSource sdCards = ApplicationHost.GetInstance().Context.WESDCards;
                    ExportSettings? sdCard = sdCards.FirstCard;
                    return sdCard;
                }
            }
        }

        /// <summary>
        /// Goes through SelectedSDCardFiles, so it is false when no card is available, even if
        /// indexes are stored.
        /// </summary>
        public bool IsSomeSDCardFileSelected => SelectedSDCardFiles.Count > 0;

        /// <summary>
        /// File indexes kept in ascending numeric order, with no duplicates.
        /// </summary>
        private AvaloniaList<int> selectedSDCardFileIndexes = new AvaloniaList<int>();

        /// <summary>
        /// Unlike the scene and show properties, this returns the live list and not a copy.
        /// </summary>
        public IAvaloniaReadOnlyList<int> SelectedSDCardFileIndexes => selectedSDCardFileIndexes;

        /// <summary>
        /// Maps each stored index to card.Files[index] on every read, so each stored index must be
        /// valid for the current card's file list.
        /// </summary>
        public IAvaloniaReadOnlyList<SdCardFileEntry> SelectedSDCardFiles
        {
            get
            {
                var card = this.SDCard;
                if (card == null)
                    return new AvaloniaList<SdCardFileEntry>();

                var list = new AvaloniaList<SdCardFileEntry>();

                foreach (int index in this.selectedSDCardFileIndexes)
                    list.Add(card.Files[index]);

                return list;
            }
        }

        /// <summary>
        /// An already selected scene is skipped without notification. Otherwise the scene goes
        /// before the first selected scene with a larger bank position, or at the end if none is
        /// larger. For example, selected positions [1, 4, 7] plus a new scene at 5 give insertIndex
        /// 2 and [1, 4, 5, 7].
        /// </summary>
        public void SelectScene(Scene scene)
        {
            if (selectedScenes.Contains(scene))
                return;

            int insertIndex = selectedScenes.Count;

            int newScenenIndex = selectedBank.IndexOfScene(scene);

            for (int i = 0; i < selectedScenes.Count; i++)
            {
                var current = selectedScenes[i];

                int currentIndex = selectedBank.IndexOfScene(current);

                if (newScenenIndex < currentIndex)
                {
                    insertIndex = i;
                    break;
                }
            }

            this.selectedScenes.Insert(insertIndex, scene);

            this.RaisePropertyChanged(nameof(SelectedScenes));
            this.RaisePropertyChanged(nameof(SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(IsSomeSceneSelected));
        }

        /// <summary>
        /// Uses the same ordered insert for each scene but raises the notifications once, after the
        /// whole batch. Each insert sees the earlier ones, so order also holds within the batch.
        /// </summary>
        public void SelectScenes(IList<Scene> scenes)
        {
            foreach (var scene in scenes)
            {
                if (selectedScenes.Contains(scene))
                    continue;

                int insertIndex = selectedScenes.Count;

                int newScenenIndex = selectedBank.IndexOfScene(scene);

                for (int i = 0; i < selectedScenes.Count; i++)
                {
                    var current = selectedScenes[i];

                    int currentIndex = selectedBank.IndexOfScene(current);

                    if (newScenenIndex < currentIndex)
                    {
                        insertIndex = i;
                        break;
                    }
                }

                this.selectedScenes.Insert(insertIndex, scene);
            }

            this.RaisePropertyChanged(nameof(SelectedScenes));
            this.RaisePropertyChanged(nameof(SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(IsSomeSceneSelected));
        }

        /// <summary>
        /// Notifications are raised even when none of the given scenes was selected.
        /// </summary>
        public void UnselectScenes(IList<Scene> scenes)
        {
            foreach (var scene in scenes)
            {
                if (!selectedScenes.Contains(scene))
                    continue;

                this.selectedScenes.Remove(scene);
            }

            this.RaisePropertyChanged(nameof(SelectedScenes));
            this.RaisePropertyChanged(nameof(SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(IsSomeSceneSelected));
        }

        /// <summary>
        /// Unlike UnselectScenes, this returns without notifying when the scene was not selected.
        /// </summary>
        public void UnselectScene(Scene scene)
        {
            if (!selectedScenes.Contains(scene))
                return;

            this.selectedScenes.Remove(scene);

            this.RaisePropertyChanged(nameof(SelectedScenes));
            this.RaisePropertyChanged(nameof(SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(IsSomeSceneSelected));
        }

        /// <summary>
        /// Empties the selection and raises the same three notifications as the other scene
        /// methods.
        /// </summary>
        public void UnselectAllScenes()
        {
            this.selectedScenes.Clear();

            this.RaisePropertyChanged(nameof(SelectedScenes));
            this.RaisePropertyChanged(nameof(SelectedSceneAddresses));
            this.RaisePropertyChanged(nameof(IsSomeSceneSelected));
        }

        /// <summary>
        /// Orders by the show's position in the application's WEShows collection, the same way
        /// SelectScene uses bank positions.
        /// </summary>
        public void SelectShow(ScenePreview show)
        {
            if (selectedShows.Contains(show))
                return;

            WEShows shows = ApplicationHost.GetInstance().Context.WEShows;

            int insertIndex = selectedShows.Count;

            int newShowsIndex = shows.IndexOf(show);

            for (int i = 0; i < selectedShows.Count; i++)
            {
                var current = selectedShows[i];

                int currentIndex = shows.IndexOf(current);

                if (newShowsIndex < currentIndex)
                {
                    insertIndex = i;
                    break;
                }
            }

            this.selectedShows.Insert(insertIndex, show);

            this.RaisePropertyChanged(nameof(SelectedShows));
            this.RaisePropertyChanged(nameof(IsSomeShowSelected));
        }

        /// <summary>
        /// Fetches the shows collection once for the batch, inserts each new show in order, and
        /// notifies once at the end.
        /// </summary>
        public void SelectShows(IList<ScenePreview> shows)
        {
            WEShows wEShows = ApplicationHost.GetInstance().Context.WEShows;

            foreach (var show in shows)
            {
                if (selectedShows.Contains(show))
                    continue;

                int insertIndex = selectedShows.Count;

                int newScenenIndex = wEShows.IndexOf(show);

                for (int i = 0; i < selectedShows.Count; i++)
                {
                    var current = selectedShows[i];

                    int currentIndex = wEShows.IndexOf(current);

                    if (newScenenIndex < currentIndex)
                    {
                        insertIndex = i;
                        break;
                    }
                }

                this.selectedShows.Insert(insertIndex, show);
            }

            this.RaisePropertyChanged(nameof(SelectedShows));
            this.RaisePropertyChanged(nameof(IsSomeShowSelected));
        }

        /// <summary>
        /// Notifications are raised even if nothing was removed.
        /// </summary>
        public void UnselectShows(IList<ScenePreview> shows)
        {
            foreach (var show in shows)
            {
                if (!selectedShows.Contains(show))
                    continue;

                this.selectedShows.Remove(show);
            }

            this.RaisePropertyChanged(nameof(SelectedShows));
            this.RaisePropertyChanged(nameof(IsSomeShowSelected));
        }

        /// <summary>
        /// Returns without notifying when the show was not selected.
        /// </summary>
        public void UnselectShow(ScenePreview show)
        {
            if (!selectedShows.Contains(show))
                return;

            this.selectedShows.Remove(show);

            this.RaisePropertyChanged(nameof(SelectedShows));
            this.RaisePropertyChanged(nameof(IsSomeShowSelected));
        }

        /// <summary>
        /// Empties the show selection and raises the same notifications as the other show methods.
        /// </summary>
        public void UnselectAllShows()
        {
            this.selectedShows.Clear();

            this.RaisePropertyChanged(nameof(SelectedShows));
            this.RaisePropertyChanged(nameof(IsSomeShowSelected));
        }

        /// <summary>
        /// Ordered insert on plain numbers. For example, selected [2, 9] plus SelectFile(5) stops
        /// at i = 1 and gives [2, 5, 9]. A duplicate index returns without notifying.
        /// </summary>
        public void SelectFile(int fileIndex)
        {
            if (selectedSDCardFileIndexes.Contains(fileIndex))
                return;

            int insertIndex = selectedSDCardFileIndexes.Count;

            for (int i = 0; i < selectedSDCardFileIndexes.Count; i++)
            {
                var current = selectedSDCardFileIndexes[i];

                if (fileIndex < current)
                {
                    insertIndex = i;
                    break;
                }
            }

            this.selectedSDCardFileIndexes.Insert(insertIndex, fileIndex);

            this.RaisePropertyChanged(nameof(SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(IsSomeSDCardFileSelected));
        }

        /// <summary>
        /// Batch form of SelectFile. Indexes arrive in any order and end up sorted, with a single
        /// round of notifications.
        /// </summary>
        public void SelectFiles(IList<int> fileIndexes)
        {
            foreach (var fileIndex in fileIndexes)
            {
                if (selectedSDCardFileIndexes.Contains(fileIndex))
                    continue;

                int insertIndex = selectedSDCardFileIndexes.Count;

                for (int i = 0; i < selectedSDCardFileIndexes.Count; i++)
                {
                    var current = selectedSDCardFileIndexes[i];

                    if (fileIndex < current)
                    {
                        insertIndex = i;
                        break;
                    }
                }

                this.selectedSDCardFileIndexes.Insert(insertIndex, fileIndex);
            }

            this.RaisePropertyChanged(nameof(SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(IsSomeSDCardFileSelected));
        }

        /// <summary>
        /// Removes each selected index by value and notifies even if none matched.
        /// </summary>
        public void UnselectFiles(IList<int> fileIndexes)
        {
            foreach (var fileIndex in fileIndexes)
            {
                if (!selectedSDCardFileIndexes.Contains(fileIndex))
                    continue;

                this.selectedSDCardFileIndexes.Remove(fileIndex);
            }

            this.RaisePropertyChanged(nameof(SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(IsSomeSDCardFileSelected));
        }


        /// <summary>
        /// Returns without notifying when the index was not selected.
        /// </summary>
        public void UnselectFile(int fileIndex)
        {
            if (!selectedSDCardFileIndexes.Contains(fileIndex))
                return;

            this.selectedSDCardFileIndexes.Remove(fileIndex);

            this.RaisePropertyChanged(nameof(SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(IsSomeSDCardFileSelected));
        }

        /// <summary>
        /// Also raises SelectedSDCardFiles, so views rebuild an empty file list.
        /// </summary>
        public void UnselectAllFiles()
        {
            this.selectedSDCardFileIndexes.Clear();

            this.RaisePropertyChanged(nameof(SelectedSDCardFileIndexes));
            this.RaisePropertyChanged(nameof(SelectedSDCardFiles));
            this.RaisePropertyChanged(nameof(IsSomeSDCardFileSelected));
        }
    }
}
