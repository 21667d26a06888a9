/*
 * Shows one SD card file slot as a list item and lets the user drop scenes, numbers or other file
 * slots onto it. Dragged data arrives as JSON text and is parsed three ways: as scene addresses,
 * plain integers or file drag items. The first parse that gives a usable list decides the branch.
 * While dragging, the handlers highlight the target items with the "dragover" class. On drop, they
 * build one grouped composite command that remaps the affected slots and refreshes them, and run
 * it through the window context. The shared LockManager write lock guards construction, property
 * changes and the drop.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DynamicData;
using LSS.GUI.Controls;
using FenbeRa.SystemUtils;
using System.Collections.Generic;
using System.Text.Json;
using System;
using FenbeRa.GUIUtils;
using ReactiveUI;


namespace LSS.GUI.SDCards
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
    public partial class SDCardFileUC:ChildWidget
    {
        /// <summary>
        /// Runs under the global write lock so setup cannot interleave with other locked work.
        /// </summary>
        public SDCardFileUC()
        {
            using var wl = LockManager.Instance.WriteLock();

            InitializeComponent();

            // Direct plus Bubble routing lets the handlers fire whether the drag event targets
            // selfUC itself or one of its children.
            selfUC.AddHandler(DragDrop.DragEnterEvent, selfUC_DragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            selfUC.AddHandler(DragDrop.DragLeaveEvent, selfUC_DragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            selfUC.AddHandler(DragDrop.DropEvent, selfUC_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }


        
        private SdCardFile sdCardFile;
        /// <summary>
        /// The direct property's setter lambda also takes the write lock and then goes through the
        /// CLR setter. Binding mode defaults to OneWay, so the UI never writes the file back to its
        /// source.
        /// </summary>
        public static readonly DirectProperty<SDCardFileUC, SdCardFile> SDCardFileProperty =
            AvaloniaProperty.RegisterDirect<SDCardFileUC, SdCardFile>(
                nameof(SDCardFile),
                o => o.SDCardFile,
                (o, v) => {

                        using var wl = LockManager.Instance.WriteLock();

                        o.SDCardFile = v; 
                    },
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public SdCardFile SDCardFile
        {
            get { return sdCardFile; }
            set
            {
                using var wl = LockManager.Instance.WriteLock();

                // Skipping an unchanged value avoids raising a change notification when a binding
                // re-sends the same file.
                if (sdCardFile == value) return;
                SetAndRaise(SDCardFileProperty, ref sdCardFile, value);
            }
        }


        /// <summary>
        /// Null when the control is not hosted in an SDCardWindow, so SDCardWindowModel below
        /// throws in that case.
        /// </summary>
        public SDCardWindow SDCardWindow => ParentWindow as SDCardWindow;

        public SDCardWindowModel SDCardWindowModel => SDCardWindow.SDCardWindowModel;

        #region drag and drop

        /// <summary>
        /// Previews the drop by moving the "dragover" highlight onto the items the drop would
        /// change. It uses the same parse order and target rules as selfUC_Drop. It assumes items
        /// in the list box line up one-to-one with ParentSDCard.Files by index.
        /// </summary>
        private void selfUC_DragEnter(object sender, DragEventArgs e)
        {
            var sBItem = selfUC.Parent as ListBoxItem;
            var listbox = GUIUtils.GetParentListBox(sBItem);

            List<ListBoxItem> itemsList = GUIUtils.GetAllListBoxItems(listbox);
            ListBoxItem item = null;
            // Clears any highlight left by an earlier drag-enter before the new target range is
            // marked.
            foreach (ListBoxItem lb in itemsList)
            {
                if (!lb.Classes.Contains("dragover")) continue;
                item = lb;
                item.Classes.Remove("dragover");
            }

            string formatIdentifier = e.Data.GetText();
            var scenes = new List<SceneAddress>();
            var nums = new List<int>();
            var layers = new List<FileDragItem>();

            // Each failed parse is swallowed and leaves its list empty. A parse that yields null
            // is caught by the null checks below.
            try
            {
                scenes = (List<SceneAddress>)System.Text.Json.JsonSerializer.Deserialize(formatIdentifier, typeof(List<SceneAddress>));
            }
            catch
            { }

            try
            {
                nums = (List<int>)System.Text.Json.JsonSerializer.Deserialize(formatIdentifier, typeof(List<int>));
            }
            catch
            { }

            try
            {
                layers = (List<FileDragItem>)System.Text.Json.JsonSerializer.Deserialize(formatIdentifier, typeof(List<FileDragItem>));
            }
            catch
            { }

            var windowModel = SDCardWindowModel;

            // Scenes take priority, then numbers, then file items. A list counts only if its first
            // entry is not that type's "none" value.
            if (scenes != null && scenes.Count > 0 && scenes[0] != SceneAddress.noScene)
            {
                int minIndex = Int32.MaxValue;
                foreach(var layer in scenes)
                {
                    if (layer.SceneIndex < minIndex)
                        minIndex = layer.SceneIndex;
                }
                // Dragged entries fill consecutive slots starting at this file's Index. For
                // example, three scenes dropped on slot 4 mark slots 4, 5 and 6. The loop stops at
                // the end of the card.
                for (int i = 0; i < scenes.Count; i++)
                {
                    var layer = scenes[i];
                    if (sdCardFile.ParentSDCard.Files.Length <= sdCardFile.Index + i) break;
                    item = itemsList[sdCardFile.Index + i];
                    if (item.Classes.Contains("dragover")) continue;
                    item.Classes.Add("dragover");
                }
                return;
            }

            if (nums != null && nums.Count > 0 && nums[0] != -1)
            {
                int minIndex = Int32.MaxValue;
                foreach (var num in nums)
                {
                    if (num < minIndex) minIndex = num;
                }
                for (int i = 0; i < nums.Count; i++)
                {
                    var layer = nums[i];
                    if (sdCardFile.ParentSDCard.Files.Length <= sdCardFile.Index + i) break;
                    item = itemsList[sdCardFile.Index + i];
                    if (item.Classes.Contains("dragover")) continue;
                    item.Classes.Add("dragover");
                }
                return;
            }

            // Dragged file slots keep their relative spacing. Each one is placed at the target
            // position plus its distance from the lowest dragged index.
            if (layers != null && layers.Count > 0 && layers[0] != FileDragItem.Empty)
            {
                var files = ApplicationController.GetInstance().Context.WESDCards;
                var minIndex = Int32.MaxValue;
                for (int i = 0; i < layers.Count; i++)
                {
                    var layer = layers[i];
                    var file = files.GetFile(layer);

                    if (file.Index < minIndex) minIndex = file.Index;
                }

                // The target's position is taken from its place in ParentSDCard.Files, not from
                // its Index property as in the other branches.
                int baseIndex = sdCardFile.ParentSDCard.Files.IndexOf(sdCardFile);
                for (int i = 0; i < layers.Count; i++)
                {
                    var layer = layers[i];
                    var file = files.GetFile(layer);
                    // For example, with baseIndex 2 and dragged files at indices 5 and 7, minIndex
                    // is 5 and the slots marked are 2 and 4. The loop stops at the first one past
                    // the card's end.
                    if (sdCardFile.ParentSDCard.Files.Length <= baseIndex + file.Index - minIndex)
                    {
                        break;
                    }
                    var ind = baseIndex + file.Index - minIndex;
                    item = itemsList[ind];
                    if (item.Classes.Contains("dragover")) continue;
                    item.Classes.Add("dragover");
                }
            }
        }
        private void selfUC_DragLeave(object sender, RoutedEventArgs e)
        {
            var sBItem = selfUC.Parent as ListBoxItem;
            var listbox = GUIUtils.GetParentListBox(sBItem);
            var itemsList = GUIUtils.GetAllListBoxItems(listbox);
        }
        /// <summary>
        /// Performs the drop by turning the dragged data into one undoable composite command. It
        /// parses the data and picks a branch the same way selfUC_DragEnter does.
        /// </summary>
        private void selfUC_Drop(object sender, DragEventArgs e)
        {
            var sBItem = selfUC.Parent as ListBoxItem;
            var listbox = GUIUtils.GetParentListBox(sBItem);

            List<ListBoxItem> itemsList = GUIUtils.GetAllListBoxItems(listbox);
            ListBoxItem item = null;
            // Removes the drag-enter highlight before taking the lock, so items are unmarked even
            // when nothing is applied.
            foreach (ListBoxItem lb in itemsList)
            {
                if (!lb.Classes.Contains("dragover")) continue;
                item = lb;
                item.Classes.Remove("dragover");
            }


            using var wl = LockManager.Instance.WriteLock();

            // Marking the event handled keeps it from bubbling to parent controls that would
            // otherwise process the same drop.
            e.Handled = true;
            string formatIdentifier = e.Data.GetText();
            List<SceneAddress> scenes = new List<SceneAddress>();
            List<int> nums = new List<int>();
            List<FileDragItem> layers = new List<FileDragItem>();

            try
            {
                scenes = (List<SceneAddress>)System.Text.Json.JsonSerializer.Deserialize(formatIdentifier, typeof(List<SceneAddress>));
            }
            catch
            { }

            try
            {
                nums = (List<int>)System.Text.Json.JsonSerializer.Deserialize(formatIdentifier, typeof(List<int>));
            }
            catch
            { }

            try
            {
                layers = (List<FileDragItem>)System.Text.Json.JsonSerializer.Deserialize(formatIdentifier, typeof(List<FileDragItem>));
            }
            catch
            { }

            // Each scene is mapped to the next consecutive slot from this file's Index, and each
            // mapped slot gets its own refresh command.
            if (scenes != null && scenes.Count > 0 && scenes[0] != SceneAddress.noScene)
            {
                var builder = new CompositeCommand();
                int minIndex = Int32.MaxValue;
                foreach (var layer in scenes)
                {
                    if (layer.SceneIndex < minIndex)
                        minIndex = layer.SceneIndex;
                }

                // The begin-group marker comes before the mappings, so the whole drop is grouped
                // as one named command ("Drop scene", "Drop file" or "Move files").
                builder.AppendAction(new BeginGroupCommand());
                for (int i = 0; i < scenes.Count; i++)
                {
                    var layer = scenes[i];
                    if (sdCardFile.ParentSDCard.Files.Length <= sdCardFile.Index + i) break;
                    builder.AppendAction(new FileAddressMapping(sdCardFile.Index + i, layer));
                    builder.AppendAction(new RefreshItemCommand(sdCardFile.Index + i));
                }
                this.WindowContext.ExecuteCommand(new CompositeCommand(builder, true, "Drop scene"), true);
                return;
            }

            // Same consecutive-slot fill as the scene branch, but it maps integer values instead
            // of scene addresses.
            if (nums != null && nums.Count > 0 && nums[0] != -1)
            {
                var builder = new CompositeCommand();
                int minIndex = Int32.MaxValue;
                foreach (var layer in nums)
                {
                    if (layer < minIndex)
                        minIndex = layer;
                }
                builder.AppendAction(new BeginGroupCommand());
                for (int i = 0; i < nums.Count; i++)
                {
                    var layer = nums[i];
                    if (sdCardFile.ParentSDCard.Files.Length <= sdCardFile.Index + i) break;
                    builder.AppendAction(new FileAddressMapping(sdCardFile.Index + i, layer));
                    builder.AppendAction(new RefreshItemCommand(sdCardFile.Index + i));
                }
                this.WindowContext.ExecuteCommand(new CompositeCommand(builder, true, "Drop file"), true);
                return;
            }

            // Moves file slots: it clears each source slot, then copies each source's mapping to
            // its shifted target slot.
            if (layers != null && layers.Count > 0 && layers[0] != FileDragItem.Empty)
            {
                var builder = new CompositeCommand();

                var files = ApplicationController.GetInstance().Context.WESDCards;
                var minIndex = Int32.MaxValue;
                for (int i = 0; i < layers.Count; i++)
                {
                    var layer = layers[i];
                    var file = files.GetFile(layer);

                    if (file.Index < minIndex) minIndex = file.Index;
                }
                var baseIndex = sdCardFile.ParentSDCard.Files.IndexOf(sdCardFile);

                // These clears are appended ahead of the new mappings. If the composite runs its
                // actions in order, a slot that is both a source and a target ends up with the new
                // mapping rather than cleared.
                for (int i = 0; i < layers.Count; i++)
                {
                    var layer = layers[i];
                    builder.AppendAction(new FileAddressMapping(layer.FileIndex, SceneAddress.noScene));
                }

                // Here the group marker comes after the clears, unlike the other branches where it
                // is the first action.
                builder.AppendAction(new BeginGroupCommand());

                for (int i = 0; i < layers.Count; i++)
                {
      
                    var layer = layers[i];
                    var file = files.GetFile(layer);
                    var ind2 = baseIndex + file.Index - minIndex;
                    if (sdCardFile.ParentSDCard.Files.Length <= ind2)
                    {
                        break;
                    }
                    // A file's scene address wins over its show index. A file with neither gets no
                    // mapping command but is still refreshed.
                    if (file.SceneAddr != SceneAddress.noScene)
                    {
                        builder.AppendAction(new FileAddressMapping(ind2, file.SceneAddr));
                    }
                    else if(file.ShowIndex != -1)
                    {
                        builder.AppendAction(new FileAddressMapping(ind2, file.ShowIndex));
                    }
                    builder.AppendAction(new RefreshItemCommand(ind2));
                }
                // Runs the whole move as a single composite named "Move files".
                this.WindowContext.ExecuteCommand(new CompositeCommand(builder, true, "Move files"), true);
            }
        }

        #endregion

    }
}
