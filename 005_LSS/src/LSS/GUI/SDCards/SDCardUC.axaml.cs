/*
 * Shows the files of the first SD card in a list box and turns pointer input on those files into
 * selection commands and drag-and-drop. The constructor scrolls the list to the row of the first
 * file that has a scene address or show index. A left press changes the selection through
 * WindowContext commands and stores the press in two fields. A later pointer move reads those
 * fields to tell a click from a drag, then clears them and starts the drag. The constructor, the
 * press handler and the drag payload step all read the card under LockManager's write lock.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using LSS;
using LSS.GUI;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;

namespace LSS.GUI.SDCards
{
    public partial class SDCardUC : DockWidget
    {
        /// <summary>
        /// Set at the end of every left press. file_PointerMoved reads the stored press position to
        /// measure how far the pointer travelled, and clears both fields once a drag starts.
        /// </summary>
        object? pressedEventSender;
        PointerPressedEventArgs? pressedEventArg;

        public SDCardUC()
        {
            using (LockManager.Instance.WriteLock())
            {
                this.InitializeComponent(loadXaml: true);


                SdCard sdCard = ApplicationController.GetInstance().Context.WESDCards.FirstCard;
                // Stays 0 when no file qualifies, so the list then scrolls to the top.
                int firstFileIndex = 0;
                for (int i = 0; i < sdCard.Files.Length; i++)
                {
                    var file = sdCard.Files[i];
                    if (file.SceneAddr != SceneAddress.NoAddress || file.ShowIndex != -1)
                    {
                        firstFileIndex = i;
                        break;
                    }
                }
                // scroll must be called after the window is opened
                UiDispatcher.Post2(state=>
                {
                    // the horizontal size of one file item
                    double sizeX = this.AppContext.WESettings.SceneWidth + 2 * 12;

                    // the count of columns
                    double columnsCount = Math.Max(Math.Floor(this.filesListBox.Bounds.Width / sizeX), 1);

                    // the row index of the first file
                    double index = Math.Floor(firstFileIndex / columnsCount);
                    // Example: SceneWidth 100 and list width 500 give sizeX 124 and 4 columns. A
                    // firstFileIndex of 9 falls in row 2, so the offset is (100+16+24)*2 = 280.
                    // Math.Max keeps the column count at 1 or more, so a narrow list never divides
                    // by zero.
                    double sizeY = (this.AppContext.WESettings.SceneWidth + 16 + 2 * 12) * index;
                    // Only the vertical offset changes; the current horizontal offset is kept.
                    this.filesListBox.Scroll.Offset = new Avalonia.Vector(
                        this.filesListBox.Scroll.Offset.X,
                        sizeY
                        );
                }, null);
            }
        }

        /// <summary>
        /// Evaluates to null when the parent window is of another type.
        /// </summary>
        public SDCardWindow SDCardWindow => this.ParentWindow as SDCardWindow;

        public SDCardWindowModel SDCardWindowModel => SDCardWindow.SDCardWindowModel;

        private void file_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            using var l = LockManager.Instance.WriteLock();

            SdCard sdCard = ApplicationController.GetInstance().Context.WESDCards.FirstCard;
            PointerPoint pointerPoint = e.GetCurrentPoint(this);
            PointerPointProperties cointerPointProperties = pointerPoint.Properties;

            // left mouse click
            if (cointerPointProperties.IsLeftButtonPressed)
            {
                // The sender is taken to be an SDCardFileUC hosted directly in a ListBoxItem,
                // whose DataContext holds the clicked SdCardFile.
                var listBoxItem = ((sender as SDCardFileUC)!.Parent as ListBoxItem)!;
                KeyModifiers modifiers = e.KeyModifiers;

                SdCardFile file = listBoxItem.DataContext as SdCardFile;

                SDCardWindowModel sdcardModel = this.SDCardWindowModel;
                // Gives -1 when the file is not in the card's Files array.
                int selectedRowIndex = Array.IndexOf(sdCard.Files, file);

                bool isCtrlPressed = (modifiers & KeyModifiers.Control) == KeyModifiers.Control;
                bool isCmdPressed = (modifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                // Ctrl click
                if (isCtrlPressed || isCmdPressed)
                {
                    // Flips the visible selection directly. The model is then updated separately,
                    // based on whether it already held the file.
                    if (!listBoxItem.IsSelected)
                        listBoxItem.IsSelected = true;
                    else
                        listBoxItem.IsSelected = false;


                    if (sdcardModel.SelectedSDCardFiles.Contains(file))
                    {
                        // unselect the row
                        this.WindowContext.ExecuteCommand(
                            new DeselectFileCommand(selectedRowIndex),
                            false
                            );
                    }
                    else
                    {
                        // select the row
                        this.WindowContext.ExecuteCommand(new RefreshItemCommand(selectedRowIndex), false);
                    }
                }
                // Shift Click
                else if ((modifiers & KeyModifiers.Shift) == KeyModifiers.Shift && sdcardModel.SelectedSDCardFiles.Count > 0)
                {
                    // select the unselected rows between the selected rows and the current row

                    int minSelectedInd = int.MaxValue;
                    // Both start at the opposite extremes, so the first selected index replaces
                    // them.
                    int maxSelectedInd = int.MinValue;

                    foreach (var selectedFile in sdcardModel.SelectedSDCardFiles)
                    {
                        int rowInd = Array.IndexOf(sdCard.Files, selectedFile);
                        if (rowInd < minSelectedInd)
                        {
                            minSelectedInd = rowInd;
                        }

                        if (rowInd > maxSelectedInd)
                        {
                            maxSelectedInd = rowInd;
                        }
                    }

                    int firstRowInd = Array.IndexOf(sdCard.Files, file);
                    List<int> rowsToSelect = new List<int>();

                    // Example: with 3 and 7 selected, a click on 5 adds 5 and 6, a click on 10
                    // adds 4 through 10, and a click on 1 adds 1 through 6. Indexes already in
                    // SelectedSDCardFileIndexes are skipped.
                    if (firstRowInd < maxSelectedInd)
                    {
                        // select all unselected rows between startInd and maxInd
                        for (int i = firstRowInd; i < maxSelectedInd; i++)
                        {
                            if (!sdcardModel.SelectedSDCardFileIndexes.Contains(i))
                                rowsToSelect.Add(i);
                        }
                    }
                    else
                    {
                        // all unselected rows betweennMinInd and startInd
                        for (int i = minSelectedInd + 1; i <= firstRowInd; i++)
                        {
                            if (!sdcardModel.SelectedSDCardFileIndexes.Contains(i))
                                rowsToSelect.Add(i);
                        }
                    }

                    // When the range adds no rows, a composite of SceneDeselectPart and
                    // BeginGroupCommand named "Unselect SD card" runs instead.
                    if (rowsToSelect.Count > 0)
                        this.WindowContext.ExecuteCommand(new RefreshItemCommand(rowsToSelect), false);

                    else
                        this.WindowContext.ExecuteCommand(new CompositeCommand(new SceneDeselectPart(), new BeginGroupCommand(), true, "Unselect SD card"), false);
                }
                else if (!sdcardModel.SelectedSDCardFiles.Contains(file))
                {
                    // select the current row only
                    var composite = new CompositeCommand(new SceneDeselectPart(), new BeginGroupCommand(), new RefreshItemCommand(selectedRowIndex), true, "Select SD card");
                    // A plain click on a file that is already selected issues no command, so the
                    // current selection is kept as it is.
                    this.WindowContext.ExecuteCommand(composite, false);
                }
                // Recorded for every left press, with or without a command, so a following move
                // can start a drag.
                pressedEventSender = sender;
                pressedEventArg = e;
                // Marking the press handled keeps later handlers that skip handled events from
                // acting on it.
                e.Handled = true;
            }
        }

        private void file_PointerMoved(object? sender, PointerEventArgs e)
        {
            var isLeftPressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;
            // A null pressedEventArg means no left press is recorded, or the drag from that press
            // has already started.
            if (isLeftPressed && pressedEventArg != null)
            {
                var pos1 = GUIUtils.GetPosition(e, this);
                var pos2 = GUIUtils.GetPosition(pressedEventArg, this);
                var dist = GUIUtils.Distance(pos1, pos2);

                // Movement shorter than MouseSensitivity counts as part of a click, not a drag.
                if (dist < this.WindowContext.MouseSensitivity)
                    return;

                var model = this.SDCardWindowModel;

                var data = new DataObject();

                using (LockManager.Instance.WriteLock())
                {
                    // Returning here leaves the stored press in place, so a later move can still
                    // start a drag.
                    if (!model.IsSomeSDCardFileSelected)
                        return;

                    var sdCard = ApplicationController.GetInstance().Context.WESDCards.FirstCard;

                    var list = new List<FileDragItem>();

                    // The payload is built from the list box's own SelectedItems, each mapped back
                    // to its index in the card's Files array.
                    foreach(SdCardFile file in this.filesListBox.SelectedItems)
                    {
                        int ind = Array.IndexOf(sdCard.Files, file);
                        list.Add(new FileDragItem(0, ind));
                    }

                    // The drag carries the items as JSON text.
                    data.Set(DataFormats.Text, JsonSerializer.Serialize(list));
                }

                // Cleared before DoDragDrop, so moves during the drag find no stored press and do
                // not start another one.
                pressedEventSender = null;
                pressedEventArg = null;

                // Do Drag Drop
                DragDrop.DoDragDrop(e, data, DragDropEffects.Move);
            }
        }
    }
}
