/*
 * Draws one 512-channel DMX universe as a grid of square cells, with a left column of row start
 * addresses, and lets the user select, move and drop DMX outputs on it. Layout comes from the
 * control width: the cell pitch is columnSize plus two margins, and the column count is rounded
 * down to a multiple of columnsMod. The same formula is recomputed in Columns, UpdateHeight and
 * the hit-test helpers. Pointer handlers select an item on press, start a move only after the
 * pointer travels past the window's mouse sensitivity, and issue move commands while the button is
 * held. Drag-over builds a preview list that OnDrop turns into insert commands, and OnRender
 * paints background, grid, items and that preview, with handlers holding the LockManager write
 * lock and item drawing its read lock.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using FenbeRa.GUIUtils;
using FenbeRa.Mapping.DMX;
using LSS.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FenbeRa;
using LSS.CommandsSystem;

namespace LSS.GUI.Mapping
{
    public partial class DMXChannelsUC : ChildGLWidget
    {
        /// <summary>
        /// Index in the selected mapping's DMX item list of the item under the pointer while no
        /// button is held, or -1 when it is over no item. DrawItems gives this item the hover
        /// colours.
        /// </summary>
        private int highlightedDMXIndex = -1;
        /// <summary>
        /// Preview of the outputs from an external drag, with their addresses already placed. It is
        /// null when nothing is dragged or when the range it would take is not free; then nothing
        /// is drawn and a drop inserts nothing.
        /// </summary>
        private List<DmxOutput> dragDmxItems;
        /// <summary>
        /// Output being moved inside the grid. It is set once the pointer has travelled far enough
        /// from the press point, and cleared on press and on release.
        /// </summary>
        private DmxOutput movingDmxItem;
        /// <summary>
        /// Press event kept until the move threshold is crossed, so the start position can be read
        /// again. It is cleared once a move starts or on release.
        /// </summary>
        private PointerPressedEventArgs pressedEventArg;
        /// <summary>
        /// Horizontal pixel offset from the grabbed cell back to the item's first channel. It is
        /// added to the pointer before converting to an address, so the item keeps its grip point
        /// while moving.
        /// </summary>
        private Point movingOffset;
        /// <summary>
        /// Layout in pixels: each cell is columnSize square with margin on each side, so the pitch
        /// between cells is 20 + 2 * 1 = 22. The column count is kept a multiple of columnsMod,
        /// leftPanelWidth holds the row labels, rightMargin is space left free on the right,
        /// padding insets the inner fills and textSize is the label font size.
        /// </summary>
        int columnSize = 20;
        int columnsMod = 5;
        int padding = 1;
        int margin = 1;
        int leftPanelWidth = 35;
        int rightMargin = 12;
        int textSize = 10;

        /// <summary>
        /// Bounds changes recompute the height. Drag and drop handlers use Bubble and Direct
        /// routing, so drops aimed at this control and drops bubbling through it are both handled.
        /// </summary>
        public DMXChannelsUC()
        {
            this.PropertyChanged += DMXUC_PropertyChanged;
            this.AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Bubble | RoutingStrategies.Direct);
            this.AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Bubble | RoutingStrategies.Direct);
            // The drag-leave handler, which clears the preview, is not attached on macOS. There
            // the preview stays until the next drag-over or drop replaces or clears it.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                this.AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Bubble | RoutingStrategies.Direct);
            }
        }

        /// <summary>
        /// Counts the cells that fit between the left panel and the right margin, rounded down to a
        /// multiple of columnsMod and never below columnsMod. Width 600 gives (600 - 35 - 12) / 22
        /// = 25 columns. Width 300 gives 253 / 22 = 11, rounded down to 10. Width 50 gives 0, which
        /// is raised to 5.
        /// </summary>
        public int Columns
        {
            get
            {
                int width = (int)this.Bounds.Width;
                int height = (int)this.Bounds.Height;
                int columns = Math.Max((width - leftPanelWidth - rightMargin) / ((columnSize + margin * 2)) / columnsMod * columnsMod, columnsMod);
                return columns;
            }
        }

        protected override void OnDispose()
        {
        }

        /// <summary>
        /// Hit-tests the press and records it for a possible later move. The click becomes one
        /// composite selection command: the strip index, segment and general selection are cleared
        /// and the clicked DMX item, or none for -1, is selected. For an item, the strip found by
        /// its AnalogStripIndex id is also added. The false argument is the flag that MoveDMXItem
        /// passes as remember.
        /// </summary>
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            Point point;
            int index;
            using (LockManager.Instance.WriteLock())
            {
                point = e.GetPosition(this);
                index = GetDMXItemOnMousePointer((int)point.X, (int)point.Y);
                movingDmxItem = null;
                pressedEventArg = e;
                // Pressing the already selected item issues no command but keeps pressedEventArg,
                // so the press can still start a move. A press on empty space also ends here when
                // SelDMXItemIndex is -1.
                if (index == AppContext.SelDMXItemIndex)
                {
                    return;
                }
                DmxMapping dmx = AppContext.SelectedMapping.DMX;
                DmxOutput dmxItem = index != -1 ? dmx.Items[index] : null;
                if (dmxItem != null)
                {
                    StripCollection strips = AppContext.WEStrips;
                    // Converts the item's strip id into a position in the LEDStrips list, which is
                    // what AddStripOperation is given.
                    int stripIndex = strips.LEDStrips.IndexOf(strips.GetStripById(dmxItem.AnalogStripIndex));
                    this.WindowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new ClearSelectionCommand(), new SelectDmxItemAction(index), new AddStripOperation(stripIndex), true, "Select DMX item"), false);
                }
                else
                {
                    this.WindowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new ClearSelectionCommand(), new SelectDmxItemAction(index), true, "Select DMX item"), false);
                }
            }
        }

        /// <summary>
        /// With the left button held, the pointer drives the move logic; otherwise it only tracks
        /// which item is hovered.
        /// </summary>
        protected override void OnPointerMoved(PointerEventArgs e)
        {
            Point point;
            PointerPoint pt;
            point = GUIUtils.GetPosition(e, this);
            using (LockManager.Instance.WriteLock())
            {
                if (AppContext.SelectedMapping == null)
                {
                    return;
                }
                DmxMapping dmx = AppContext.SelectedMapping.DMX;
                pt = e.GetCurrentPoint(this);
                if (pt.Properties.IsLeftButtonPressed)
                {
                    StartMovingDMXItemIfNeeded(e);
                    MoveDMXItem(e, false);
                }
                else
                { // just highlight DMX item on which mouse is
                    int index;
                    index = GetDMXItemOnMousePointer((int)point.X, (int)point.Y);
                    // Redraws only when the hovered item changes, so movement within one item or
                    // across empty cells causes no repaint.
                    if (highlightedDMXIndex != index)
                    {
                        highlightedDMXIndex = index;
                        Draw();
                    }
                }
            }

        }

        /// <summary>
        /// This is the only call that passes remember as true. MoveDMXItem still returns at once
        /// when no move is in progress, and it issues a command only when the clamped pointer maps
        /// to a new free address.
        /// </summary>
        protected override void OnPointerExited(PointerEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                MoveDMXItem(e, true);
            }
        }

        /// <summary>
        /// Turns a press into a move once the pointer is at least MouseSensitivity away from the
        /// press point. It picks the item under the press position, not under the current pointer.
        /// </summary>
        private void StartMovingDMXItemIfNeeded(PointerEventArgs e)
        {
            if (pressedEventArg == null)
            {
                return;
            }

            Point pos = GUIUtils.GetPosition(e, this);
            Point pressedPos = GUIUtils.GetPosition(pressedEventArg, this);

            if (GUIUtils.Distance(pos, pressedPos) < this.WindowContext.MouseSensitivity)
            {
                return;
            }

            DmxMapping dmx = AppContext.SelectedMapping.DMX;
            int index = GetDMXItemOnMousePointer((int)pressedPos.X, (int)pressedPos.Y);
            if (index == -1)
            {
                return;
            }
            movingDmxItem = dmx.Items[index];
            if (index != -1)
            {
                int addr = GetDMXItemAddrByGuiCoord(pressedPos);
                // Multiplies the channel distance from the grabbed cell back to the item's first
                // channel by columnSize. An item at address 10 grabbed at address 12 gives (10 -
                // 12) * 20 = -40 px.
                movingOffset = new Point((movingDmxItem.Address - addr) * columnSize, 0);
            }
            // Clearing the stored press means the item is chosen once per press; later moves go
            // straight to MoveDMXItem.
            pressedEventArg = null;
        }

        /// <summary>
        /// Maps the pointer, shifted by movingOffset, to a channel address. The item moves there
        /// only if IsAddressRangeFree accepts the range it would cover and the address differs from
        /// its current one; otherwise nothing happens.
        /// </summary>
        private void MoveDMXItem(PointerEventArgs e, bool remember)
        {
            int addr;
            int width, height;
            int nx, ny;
            DmxMapping dmx;
            Point pos = GUIUtils.GetPosition(e, this);
            if (movingDmxItem == null)
            {
                return;
            }

            width = (int)Bounds.Width;
            height = (int)Bounds.Height;

            nx = (int)pos.X;
            ny = (int)pos.Y;
            // Clamps the pointer to the control, so a drag past the edges still yields a grid
            // position. The address conversion then clamps again to -1..511.
            MathUtils.PutToRange(ref nx, 0, width);
            MathUtils.PutToRange(ref ny, margin, height - margin * 2);
            addr = GetDMXItemAddrByGuiCoord(new Point(nx + movingOffset.X, ny + movingOffset.Y));
            dmx = AppContext.SelectedMapping.DMX;
            // A target range that IsAddressRangeFree rejects is ignored, and the item stays where
            // the last accepted move put it.
            if (!dmx.IsAddressRangeFree(addr, movingDmxItem.OutputChannels.ChannelsCount, movingDmxItem))
            {
                return;
            }

            // Skipping an unchanged address means no command is issued while the pointer moves
            // inside one cell.
            if (movingDmxItem.Address == addr)
            {
                return;
            }

            // remember is false for every move during the drag and true only from OnPointerExited.
            this.WindowContext.ExecuteCommand(new MoveDmxItemAction(movingDmxItem.Address, addr), remember);
        }

        /// <summary>
        /// Ends any pending press or move. The item stays at the last address a move command gave
        /// it.
        /// </summary>
        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            pressedEventArg = null;
            movingDmxItem = null;
        }

        /// <summary>
        /// Only size changes matter here, because the height follows from the width.
        /// </summary>
        private void DMXUC_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == Visual.BoundsProperty)
            {
                using (LockManager.Instance.WriteLock())
                {
                    UpdateHeight();
                }
            }
        }

        /// <summary>
        /// Sets the control height to the rows needed for 512 channels at the current width:
        /// ceil(512 / columns) rows of 22 px. With 25 columns, (512 + 24) / 25 = 21 rows, so the
        /// height is 462. It returns without resizing when no mapping is selected.
        /// </summary>
        private void UpdateHeight()
        {
            int width = (int)Bounds.Width;

            int columns = Math.Max((width - leftPanelWidth - rightMargin) / ((columnSize + margin * 2)) / columnsMod * columnsMod, columnsMod);
            if (AppContext.SelectedMapping == null)
            {
                return;
            }

            DmxMapping dmx = AppContext.SelectedMapping.DMX;

            int h = (512 + columns - 1) / columns * (columnSize + margin * 2);
            this.Height = h;
        }

        /// <summary>
        /// Rebuilds the drop preview on every drag-over event. The previous preview's first address
        /// is kept as oldCarretPos. When the new position overlaps used channels, the group slides
        /// back toward that earlier position one address at a time, stopping at the first free
        /// range it meets or once it passes the old start.
        /// </summary>
        private void OnDragOver(object? sender, DragEventArgs e)
        {
            int length;
            int freeZoneStartIndex;

            using (LockManager.Instance.WriteLock())
            {
                // The effect is set to Copy before any checks, so it stays Copy even when the
                // preview is later rejected.
                e.DragEffects = DragDropEffects.Copy;


                if (AppContext.SelectedMapping == null)
                {
                    return;
                }

                DmxMapping dmx = AppContext.SelectedMapping.DMX;
                int oldCarretPos;
                if (dragDmxItems != null)
                {
                    oldCarretPos = dragDmxItems[0].Address;
                }
                else
                {
                    oldCarretPos = -1;
                }

                // The preview list is replaced on every event, and its addresses come from
                // ParseDragDMXItems rather than from the earlier preview.
                dragDmxItems = ParseDragDMXItems(e);
                if (dragDmxItems != null)
                {
                    // Sums the channels of all dragged outputs. The group is checked as one
                    // contiguous range starting at the first item's address.
                    length = 0;
                    for (int i = 0; i < dragDmxItems.Count; i++)
                    {
                        DmxOutput item = dragDmxItems[i];
                        length += item.OutputChannels.ChannelsCount;
                    }

                    // No sliding happens on the first event of a drag or after a rejected
                    // position, because oldCarretPos is -1 in both cases.
                    if (oldCarretPos != -1)
                    {
                        // The pointer moved to higher addresses, so the group steps down. With
                        // channels 45-50 busy, old start 40, new start 44 and length 3: 44-46 and
                        // 43-45 overlap, and 42-44 is free, so the preview stops at 42.
                        if (oldCarretPos < dragDmxItems[0].Address)
                        {
                            while (!dmx.IsAddressRangeFree(dragDmxItems[0].Address, length, null) && oldCarretPos <= dragDmxItems[0].Address)
                            {
                                foreach (DmxOutput dragItem in dragDmxItems)
                                {
                                    dragItem.Address--;
                                }
                            }
                        }
                        else if (dragDmxItems[0].Address < oldCarretPos)
                        {
                            // The pointer moved to lower addresses, so the group steps up until
                            // its range is free or its start moves past the old start.
                            while (!dmx.IsAddressRangeFree(dragDmxItems[0].Address, length, null) && dragDmxItems[0].Address <= oldCarretPos)
                            {
                                foreach (DmxOutput dragItem in dragDmxItems)
                                {
                                    dragItem.Address++;
                                }
                            }
                        }

                    }

                    // If sliding ended without a free range, the preview is dropped so it is
                    // neither drawn nor inserted.
                    if (!dmx.IsAddressRangeFree(dragDmxItems[0].Address, length, null))
                    {
                        dragDmxItems = null;
                    }
                }
            }
            // Drawing happens after the write lock is released; OnRender takes the read lock
            // itself.
            Draw();
        }

        private void OnDragLeave(object? sender, DragEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                dragDmxItems = null;
            }
            Draw();
        }

        /// <summary>
        /// Inserts every previewed output in one composite, between clearing the selection and
        /// selecting a new index, and executes it with remember true. dmx.Items.Count is read while
        /// the command is built, before any insert runs, so the selected index is the count from
        /// before the drop.
        /// </summary>
        private void OnDrop(object? sender, DragEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // A drop after a rejected or cleared preview does nothing except redraw.
                if (dragDmxItems != null)
                {
                    DmxMapping dmx = AppContext.SelectedMapping.DMX;

                    CompositeCommand compositeCommand = new CompositeCommand();
                    foreach (DmxOutput item in dragDmxItems)
                    {
                        compositeCommand.AddCommand(new InsertDmxItemAction(item));
                    }
                    this.WindowContext.ExecuteCommand(new CompositeCommand(new SelectDmxItemAction(-1), compositeCommand, new SelectDmxItemAction(dmx.Items.Count), true, "Insert DMX item"), true);
                    dragDmxItems = null;
                }
            }
            Draw();
        }

        /// <summary>
        /// Paints back to front. Background, labels and grid read only Bounds and layout fields and
        /// are drawn outside the lock; items and the drag preview read mapping state under the read
        /// lock. Nothing is painted when no mapping is selected.
        /// </summary>
        public override void OnRender(SKCanvas canvas)
        {
            if (AppContext.SelectedMapping == null)
            {
                return;
            }
            DrawBackground(canvas);
            DrawLeftPanel(canvas);
            DrawGrid(canvas);
            using (LockManager.Instance.ReadLock())
            {
                DrawItems(canvas);
                DrawDragItem(canvas);
            }
        }

        private void DrawBackground(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Fill;
                paint.Color = SKColors.Black;
                canvas.DrawRect(new SKRect(0, 0, (float)Bounds.Width, (float)Bounds.Height), paint);
            }
        }

        /// <summary>
        /// Labels each row with the address of its first channel, row * columns, so with 25 columns
        /// the rows read 0, 25, 50 and so on.
        /// </summary>
        private void DrawLeftPanel(SKCanvas canvas)
        {
            int columns = Columns;
            using SKPaint paint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = new SKColor(196, 196, 196),
                TextAlign = SKTextAlign.Center,
                TextSize = textSize,
            };

            int rows = (512 + columns - 1) / columns;

            for (int row = 0; row < rows; row++)
            {
                string addrText = (row * columns).ToString() ?? "";
                SKRect bounds = new SKRect();
                paint.MeasureText(addrText, ref bounds);

                // Draw text in the center
                float x = (leftPanelWidth - bounds.Width) / 2 + bounds.Width / 2;
                // With centre alignment, the x above works out to leftPanelWidth / 2 = 17.5
                // whatever the text width. The baseline y centres the measured text height within
                // the row's 22 px pitch, offset by margin and by the row.
                float y = (columnSize + margin * 2 - bounds.Height) / 2 + bounds.Height + margin + (columnSize + margin * 2) * row;
                canvas.DrawText(addrText, new SKPoint(x, y), paint);
            }
        }

        /// <summary>
        /// Draws all 512 empty cells in dark grey, left to right, wrapping to a new row after
        /// columns cells. The items drawn later cover the used cells.
        /// </summary>
        private void DrawGrid(SKCanvas canvas)
        {
            int columns = Columns;
            using SKPaint paint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = new SKColor(64, 64, 64),
            };

            int y = 0, x = 0;
            for (int i = 0; i < 512; i++)
            {
                float cell_x = leftPanelWidth + margin + (columnSize + margin * 2) * x;
                float cell_y = margin + (columnSize + margin * 2) * y;
                canvas.DrawRect(cell_x, cell_y, (float)columnSize, (float)columnSize, paint);
                x++;
                if (columns <= x)
                {
                    y++;
                    x = 0;
                }
            }

        }

        /// <summary>
        /// Outlines each previewed channel in white and adds a translucent white fill. Widths
        /// depend on position so that adjacent cells of one output join across the margin: the
        /// first cell reaches right, the last reaches left and middle cells reach both ways. A
        /// one-channel output takes the first-cell branch.
        /// </summary>
        private void DrawDragItem(SKCanvas canvas)
        {
            if (dragDmxItems == null)
            {
                return;
            }

            int columns = Columns;
            foreach (DmxOutput? dmxItem in dragDmxItems)
            {
                for (int chIndex = dmxItem.Address; chIndex < (dmxItem.Address + dmxItem.OutputChannels.Channels.Count); chIndex++)
                {
                    float s, x, y;
                    // Places a cell from its address: column = address % columns and row = address
                    // / columns. Address 27 with 25 columns is column 2, row 1, at x = 35 + 1 + 44
                    // = 80 and y = 1 + 22 = 23.
                    x = leftPanelWidth + margin + (columnSize + margin * 2) * (chIndex % columns);
                    y = margin + (columnSize + margin * 2) * (chIndex / columns);
                    s = columnSize;
                    SKColor c = new SKColor(255, 255, 255, 255);
                    SKColor border = new SKColor(255, 255, 255, 100);
                    Channel ch = dmxItem.OutputChannels.Channels[chIndex - dmxItem.Address];

                    using SKPaint paint = new SKPaint()
                    {
                        Style = SKPaintStyle.Stroke,
                        Color = c,
                    };

                    if (chIndex == dmxItem.Address)
                    {
                        canvas.DrawRect(x, y, s + margin - 1, s - 1, paint);
                    }
                    else if (chIndex == dmxItem.Address + dmxItem.OutputChannels.Channels.Count - 1)
                    {
                        canvas.DrawRect(x - margin, y, s + margin - 1, s - 1, paint);
                    }
                    else
                    {
                        canvas.DrawRect(x - margin, y, s + margin * 2 - 1, s - 1, paint);
                    }
                    using SKPaint borderPaint = new SKPaint()
                    {
                        Style = SKPaintStyle.Fill,
                        Color = border,
                    };
                    if (chIndex == dmxItem.Address)
                    {
                        canvas.DrawRect(x + padding, y + padding, s, s - padding * 2, borderPaint);
                    }
                    else if (chIndex == dmxItem.Address + dmxItem.OutputChannels.Channels.Count - 1)
                    {
                        canvas.DrawRect(x - padding, y + padding, s, s - padding * 2, borderPaint);
                    }
                    else
                    {
                        canvas.DrawRect(x - padding, y + padding, s + padding * 2, s - padding * 2, borderPaint);
                    }
                }
            }
        }

        /// <summary>
        /// For each of the 512 cells, searches every output's channel range for that cell, then
        /// paints it in three stacked fills plus the channel title. Work grows with 512 times the
        /// total channel count. Where ranges overlap, later items paint over earlier ones.
        /// </summary>
        private void DrawItems(SKCanvas canvas)
        {
            DmxMapping dmx = AppContext.SelectedMapping.DMX;
            int columns = Columns;
            for (int y = 0, x = 0, chLoopIndex = 0; chLoopIndex < 512; chLoopIndex++)
            {
                float cell_x = leftPanelWidth + margin + (columnSize + margin * 2) * x;
                float cell_y = margin + (columnSize + margin * 2) * y;
                float s = columnSize;
                for (int i = 0; i < dmx.Items.Count; i++)
                {
                    DmxOutput dmxItem = dmx.Items[i];
                    for (int chIndex = dmxItem.Address; chIndex < (dmxItem.Address + dmxItem.OutputChannels.Channels.Count); chIndex++)
                    {
                        if (chIndex == chLoopIndex)
                        {
                            SKColor c = SKColors.White;
                            SKColor border = SKColors.White;
                            SKColor sampleBorder = SKColors.White;
                            Channel ch = dmxItem.OutputChannels.Channels[chIndex - dmxItem.Address];
                            // The fill colour comes from the channel title: R, G, B and W get
                            // their own colours and any other title is grey.
                            if (ch.Title == "R") { c = SKColors.Red; }
                            else if (ch.Title == "G") { c = SKColors.Green; }
                            else if (ch.Title == "B") { c = SKColors.Blue; }
                            else if (ch.Title == "W") { c = new SKColor(235, 235, 235); }
                            else { c = new SKColor(130, 130, 130); }


                            // Hover takes precedence over selection. Hovered and selected items
                            // get a lighter inner fill, the colour averaged with 164, plus a light
                            // border. Other items get an inner fill at two thirds of the colour,
                            // with the averaged colour as border. For R (255, 0, 0), the normal
                            // inner fill is (170, 0, 0) with border (209, 82, 82); when hovered it
                            // is (209, 82, 82) with border (220, 220, 220).
                            if (i == highlightedDMXIndex)
                            {
                                sampleBorder = new SKColor((byte)((c.Red + 164) / 2), (byte)((c.Green + 164) / 2), (byte)((c.Blue + 164) / 2));
                                border = new SKColor(220, 220, 220);
                            }
                            else if (i == AppContext.SelDMXItemIndex)
                            {
                                sampleBorder = new SKColor((byte)((c.Red + 164) / 2), (byte)((c.Green + 164) / 2), (byte)((c.Blue + 164) / 2));
                                border = new SKColor(196, 196, 196);
                            }
                            else
                            {
                                sampleBorder = new SKColor((byte)(c.Red * 2 / 3), (byte)(c.Green * 2 / 3), (byte)(c.Blue * 2 / 3));
                                border = new SKColor((byte)((c.Red + 164) / 2), (byte)((c.Green + 164) / 2), (byte)((c.Blue + 164) / 2));
                            }

                            using SKPaint paint = new SKPaint()
                            {
                                Style = SKPaintStyle.Fill,
                                Color = border,
                            };

                            // Outer border layer, widened across the margin on the sides that
                            // touch neighbouring channels of the same output, so the output reads
                            // as one bar.
                            if (chIndex == dmxItem.Address)
                            {
                                canvas.DrawRect(cell_x, cell_y, s + margin, s, paint);
                            }
                            else if (chIndex == (dmxItem.Address + dmxItem.OutputChannels.ChannelsCount - 1))
                            {
                                canvas.DrawRect(cell_x - margin, cell_y, s + margin, s, paint);
                            }
                            else
                            {
                                canvas.DrawRect(cell_x - margin, cell_y, s + margin * 2, s, paint);
                            }

                            using SKPaint sampleBorderPaint = new SKPaint()
                            {
                                Style = SKPaintStyle.Fill,
                                Color = new SKColor(127, 127, 127),
                            };
                            // Mid-grey layer, inset by padding at top and bottom and drawn before
                            // the inner fill.
                            if (chIndex == dmxItem.Address)
                            {
                                canvas.DrawRect(cell_x + padding, cell_y + padding, s - padding + margin, s - padding * 2, sampleBorderPaint);
                            }
                            else if (chIndex == (dmxItem.Address + dmxItem.OutputChannels.ChannelsCount - 1))
                            {
                                canvas.DrawRect(cell_x - margin, cell_y + padding, s - padding + margin, s - padding * 2, sampleBorderPaint);
                            }
                            else
                            {
                                canvas.DrawRect(cell_x - margin, cell_y + padding, s + margin * 2, s - padding * 2, sampleBorderPaint);
                            }

                            using SKPaint paintBackground = new SKPaint()
                            {
                                Style = SKPaintStyle.Fill,
                                Color = sampleBorder,
                            };

                            // Inner fill in the sample colour, again inset by padding at top and
                            // bottom and joined across the margin like the layers beneath.
                            if (chIndex == dmxItem.Address)
                            {
                                canvas.DrawRect(cell_x + padding, cell_y + padding, s, s - padding * 2, paintBackground);
                            }
                            else if (chIndex == (dmxItem.Address + dmxItem.OutputChannels.ChannelsCount - 1))
                            {
                                canvas.DrawRect(cell_x - padding, cell_y + padding, s, s - padding * 2, paintBackground);
                            }
                            else
                            {
                                canvas.DrawRect(cell_x - padding, cell_y + padding, s + padding * 2, s - padding * 2, paintBackground);
                            }
                            using SKPaint btnPaint = new SKPaint()
                            {
                                IsAntialias = true,
                                Color = new SKColor(255, 255, 255, 64),
                                TextAlign = SKTextAlign.Center,
                                Style = SKPaintStyle.Fill,
                                TextSize = s * 0.48f
                            };
                            // Centres the title on the cell: x through centre alignment, and y by
                            // shifting the baseline by half of ascent plus descent. Because Skia's
                            // ascent is negative, this moves the glyph box onto the cell centre.
                            SKFontMetrics fm = btnPaint.FontMetrics;
                            float x_t = cell_x + s * 0.5f;
                            float y_t = cell_y + s * 0.5f;
                            float a_y_t = y_t - (fm.Ascent + fm.Descent) * 0.5f;
                            canvas.DrawText(ch.Title, x_t, a_y_t, btnPaint);
                        }
                    }
                }
                // Advances to the next cell and wraps after columns cells, walking cells in the
                // same order as DrawGrid.
                x++;
                if (columns <= x)
                {
                    y++;
                    x = 0;
                }
            }
        }

        /// <summary>
        /// Converts a pixel to a channel address by flooring its position over the 22 px pitch.
        /// With 25 columns, point (80, 30) gives column (80 - 36) / 22 = 2 and row 29 / 22 = 1, so
        /// address 27. Points in a gutter fall into the cell to their right or below.
        /// </summary>
        private int GetDMXItemAddrByGuiCoord(Point point)
        {
            DmxMapping dmx = AppContext.SelectedMapping.DMX;

            int width = (int)Bounds.Width;
            int columns = Math.Max((width - leftPanelWidth - rightMargin) / ((columnSize + margin * 2)) / columnsMod * columnsMod, columnsMod);

            int x = (int)Math.Floor((point.X - leftPanelWidth - margin) / (columnSize + margin * 2));
            int y = (int)Math.Floor((point.Y - margin) / (columnSize + margin * 2));

            int addr = y * columns + x;
            // Keeps the address inside the 512-channel universe; any negative result is reported
            // as -1.
            MathUtils.PutToRange(ref addr, -1, 511);
            return addr;
        }

        /// <summary>
        /// Returns the top-left pixel of the first cell of the output at the given list index,
        /// using the same column and row split as the drawing code.
        /// </summary>
        private Point GetGuiCoordOfDMXItem(int index)
        {
            DmxMapping dmx = AppContext.SelectedMapping.DMX;

            int width = (int)Bounds.Width;
            int columns = Math.Max((width - leftPanelWidth - rightMargin) / ((columnSize + margin * 2)) / columnsMod * columnsMod, columnsMod);

            DmxOutput dmxItem = dmx.Items[index];

            int x = dmxItem.Address % columns;
            int y = dmxItem.Address / columns;

            int w = leftPanelWidth + margin + x * (columnSize + margin * 2);
            int h = margin + y * (columnSize + margin * 2);

            return new Point(w, h);
        }

        /// <summary>
        /// Returns the list index of the output whose channel range covers the cell under the
        /// pointer, or -1. Only the 20 px cell counts, edges included, so a pointer on the gutter
        /// between cells finds nothing. With overlapping ranges, the earliest item in the list
        /// wins.
        /// </summary>
        private int GetDMXItemOnMousePointer(int mouseX, int mouseY)
        {
            int itemIndex;
            int y;
            int x;
            DmxMapping dmx = AppContext.SelectedMapping.DMX;

            int width = (int)this.Bounds.Width;
            int height = (int)this.Bounds.Height;
            int columns = Math.Max((width - leftPanelWidth - rightMargin) / ((columnSize + margin * 2)) / columnsMod * columnsMod, columnsMod);

            y = 0;
            x = 0;
            for (itemIndex = 0; itemIndex < 512; itemIndex++)
            {
                float cell_x = leftPanelWidth + margin + (columnSize + margin * 2) * x;
                float cell_y = margin + (columnSize + margin * 2) * y;
                float s = columnSize;
                if (cell_x <= mouseX && mouseX <= cell_x + s && cell_y <= mouseY && mouseY <= cell_y + s)
                {
                    for (int i = 0; i < dmx.Items.Count; i++)
                    {
                        DmxOutput dmxItem = dmx.Items[i];
                        for (int chIndex = dmxItem.Address; chIndex < (dmxItem.Address + dmxItem.OutputChannels.ChannelsCount); chIndex++)
                        {
                            if (chIndex == itemIndex)
                            {
                                return i;
                            }
                        }
                    }
                }
                x++;
                if (columns <= x)
                {
                    y++;
                    x = 0;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the channel address of the cell under the pointer, or -1 when the pointer is
        /// outside the grid. Each cell is widened by margin on every side so gutters count; a point
        /// on a shared gutter goes to the earlier cell because the scan runs upward.
        /// </summary>
        private int GetDMXItemAddrOnMousePointer(int mouseX, int mouseY)
        {
            DmxMapping dmx = AppContext.SelectedMapping.DMX;

            int width = (int)this.Bounds.Width;
            int height = (int)this.Bounds.Height;
            int columns = Math.Max((width - leftPanelWidth - rightMargin) / ((columnSize + margin * 2)) / columnsMod * columnsMod, columnsMod);

            int y = 0;
            int x = 0;
            for (int itemIndex = 0; itemIndex < 512; itemIndex++)
            {
                float cell_x = leftPanelWidth + margin + ((columnSize + margin * 2) * x);
                float cell_y = margin + (columnSize + margin * 2) * y;
                float s = columnSize;
                if (((cell_x - margin) <= mouseX) && (mouseX <= ((cell_x + s) + margin)) && ((cell_y - margin) <= mouseY) && (mouseY <= ((cell_y + s) + margin)))
                {
                    return itemIndex;
                }
                x++;
                if (columns <= x)
                {
                    y++;
                    x = 0;
                }
            }
            return -1;
        }
    }
}
