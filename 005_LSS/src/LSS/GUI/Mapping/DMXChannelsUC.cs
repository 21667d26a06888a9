/*
 * Draws the 512 DMX channels of the selected mapping as a grid of square cells and lets the user
 * select, move and insert DMX items on it. The layout comes from one formula repeated in several
 * members: a cell pitch of columnSize plus two margins, and a column count fitted to the width and
 * rounded down to a multiple of columnsMod. The control's Height is then set so every row fits.
 * Pointer handlers hit-test cells, change the selection through WindowContext commands, and drag
 * an item with MoveDmxItemCommand; the press, moving-item and offset fields are shared between
 * press, move, exit and release. Drag-and-drop handlers turn dragged analog strips into preview
 * items kept in dragDmxItems, which rendering draws and a drop inserts, with state changes made
 * under the LockManager write lock and item drawing under its read lock.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using FenbeRa.Mathematics;
using SkiaSharp;
using LSS.GUI.Mapping;
using Avalonia.Controls.Primitives;
using FenbeRa.SystemUtils;
using Avalonia.Input.Platform;
using FenbeRa.GUIUtils;
using Avalonia.VisualTree;
using Avalonia.Controls;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LSS.GUI.Mapping
{
    public partial class DMXChannelsUC : ChildGLWidget
    {
        #region Members

        /// <summary>
        /// Index into the mapping's DMX item list of the item under the hovering pointer, or -1 for
        /// none; DrawItems paints that item in hover colours.
        /// </summary>
        private int highlightedDMXIndex = -1;

        /// <summary>
        /// Side of one channel cell in pixels. With a margin on each side, the grid pitch is
        /// columnSize + 2 * margin, which is 22 px with the values here.
        /// </summary>
        private int columnSize = 20;

        /// <summary>
        /// The column count is rounded down to a multiple of this value and never falls below it,
        /// so rows start at addresses such as 0, 20 and 40.
        /// </summary>
        int columnsMod = 5;

        /// <summary>
        /// Pixel sizes shared by layout and drawing: padding insets the inner fill of a cell,
        /// margin surrounds each cell, leftPanelWidth holds the row labels, rightMargin is kept
        /// free at the right edge, and textSize is the row label font size.
        /// </summary>
        int padding = 1, margin = 1, leftPanelWidth = 35, rightMargin = 12, textSize = 10;

        /// <summary>
        /// Preview items for an external drag in progress, contiguous in address. It is null when
        /// nothing is dragged over or there is no free room. OnDragOver builds it, DrawDragItem
        /// draws it and OnDrop inserts it.
        /// </summary>
        private List<ChannelSlot2> dragDmxItems;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Hooks bounds tracking so Height follows the width, and the drag-and-drop handlers that
        /// drive the drop preview.
        /// </summary>
        public DMXChannelsUC() : base()
        {
            PropertyChanged += DMXUC_PropertyChanged;
            this.AddHandler(DragDrop.DropEvent, OnDrop);
            this.AddHandler(DragDrop.DragOverEvent, OnDragOver);

            // DragLeave is only hooked up off macOS. On macOS the preview is cleared only by a
            // drop, or by a later drag-over that finds no items or no room.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                this.AddHandler(DragDrop.DragLeaveEvent, OnDragLeave);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Number of cells per row fitted to the current width. Example: width 500 gives (500 - 35
        /// - 12) / 22 = 20 cells, and rounding down to a multiple of 5 keeps 20. A width too narrow
        /// for 5 cells still gets 5, which can then reach past the right edge.
        /// </summary>
        public int Columns 
        {  
            get 
            {
                int width = (int)Bounds.Width;
                int height = (int)Bounds.Height;

                int columns = Math.Max((width - leftPanelWidth - rightMargin) / (columnSize + margin * 2) / columnsMod * columnsMod, columnsMod);

                return columns;
            }
        }

        #endregion Properties

        #region ChildGLWidget implementation

        /// <summary>
        /// Nothing to release here; every SKPaint in this class is created and disposed within its
        /// own draw call.
        /// </summary>
        protected override void OnDispose()
        {
        }

        /// <summary>
        /// Selects the item under the pointer, or clears the DMX selection when the press lands on
        /// empty space or a gap between cells. It also records the press so a later move can start
        /// a drag.
        /// </summary>
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            Point mousePos = e.GetPosition(this);

            using var _ = LockManager.Instance.WriteLock();

            if (AppContext.SelectedMapping == null)
                return;

            var dmx = AppContext.SelectedMapping.DMX;

            // Gives -1 when no item occupies the cell under the pointer. The SelectedMapping check
            // above must come first because the hit test reads the mapping.
            int pointedDMXItemIndex = GetDMXItemOnMousePointer((int)mousePos.X, (int)mousePos.Y);

            // A new press always ends any earlier drag and becomes the reference point for
            // StartMovingDMXItemIfNeeded.
            movingDmxItem = null;
            pressedEventArg = e;

            // Only a change of selection runs a command. Pressing the already selected item runs
            // none, and the recorded press can still turn into a drag of it.
            if (AppContext.SelDMXItemIndex != pointedDMXItemIndex)
            {
                ChannelSlot2? pickedDmxItem = pointedDMXItemIndex != -1 ? dmx.Items[pointedDMXItemIndex] : null;
                if (pickedDmxItem != null) 
                {
                    var strips = AppContext.WEStrips;
                    // The item stores a strip id. It is turned into that strip's position in
                    // LEDStrips so SelectStripAction can select the strip linked to the item.
                    int analogStripIndex = strips.LEDStrips.IndexOf(strips.FindStripById(pickedDmxItem.AnalogStripIndex));

                    // One combined command clears strip point and segment selection, unselects all
                    // strips, sets the DMX index and selects the linked strip. False is passed as
                    // the ExecuteCommand flag here.
                    this.WindowContext.ExecuteCommand(
                        new MultiCommand2(
                            new SelectStripPointsAction(-1),
                            new SelectStripSegmentAction(BezierPointRef.Invalid()),
                            new UnselectAllStripsAction(),
                            new CommandIndex(pointedDMXItemIndex),
                            new SelectStripAction(analogStripIndex),
                            true, 
                            "Select DMX item"), false);
                }
                else
                    this.WindowContext.ExecuteCommand(
                        new MultiCommand2(
                            new SelectStripPointsAction(-1),
                            new SelectStripSegmentAction(BezierPointRef.Invalid()),
                            new UnselectAllStripsAction(),
                            new CommandIndex(pointedDMXItemIndex),
                            true,
                            "Select DMX item"), false);

            }
        }

        /// <summary>
        /// Horizontal pixel shift from the pointer to the dragged item's first cell. It is captured
        /// once when a drag starts, so the item keeps the grab point instead of jumping its first
        /// channel under the pointer.
        /// </summary>
        Point movingOffset;
        /// <summary>
        /// Press waiting to become a drag; cleared once the drag starts or the button is released.
        /// </summary>
        private PointerPressedEventArgs pressedEventArg;
        /// <summary>
        /// Item being dragged inside the grid, or null when no drag is active.
        /// </summary>
        private ChannelSlot2 movingDmxItem;

        /// <summary>
        /// With the left button held, the move feeds the in-grid drag; otherwise it only updates
        /// the hover highlight.
        /// </summary>
        protected override void OnPointerMoved(PointerEventArgs e)
        {
            var mousePos = GUIUtils.GetPosition(e, this);

            using var _ = LockManager.Instance.WriteLock();

            if (AppContext.SelectedMapping == null)
                return;

            var dmx = AppContext.SelectedMapping.DMX;

            var currentPoint = e.GetCurrentPoint(this);

            if (currentPoint.Properties.IsLeftButtonPressed)
            {
                StartMovingDMXItemIfNeeded(e);
                MoveDMXItem(e, false);
            }
            else
            {
                // get the item
                int dmxItemOnMousePointer = GetDMXItemOnMousePointer((int)mousePos.X, (int)mousePos.Y);
                // Redraws only when the hovered item changes, not on every pointer move.
                if (highlightedDMXIndex != dmxItemOnMousePointer)
                {
                    highlightedDMXIndex = dmxItemOnMousePointer;

                    Draw();
                }
            }
        }

        /// <summary>
        /// Leaving the control during a drag applies one more move to the clamped edge position.
        /// This is the only place in the class where MoveDMXItem passes true to ExecuteCommand.
        /// </summary>
        protected override void OnPointerExited(PointerEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
                MoveDMXItem(e, true);
        }

        /// <summary>
        /// Turns a recorded press into a drag once the pointer is at least MouseSensitivity away
        /// from the press point, so a plain click moves nothing.
        /// </summary>
        private void StartMovingDMXItemIfNeeded(PointerEventArgs e)
        {
            if (pressedEventArg == null)
                return;

            Point currPos = GUIUtils.GetPosition(e, this);
            Point pressedPos = GUIUtils.GetPosition(pressedEventArg, this);

            if (GUIUtils.Distance(currPos, pressedPos) < this.WindowContext.MouseSensitivity)
                return;

            var dmx = AppContext.SelectedMapping.DMX;

            // The item is picked at the press position, not the current one, so a fast move still
            // drags the item that was pressed.
            var dmxItemIndex = GetDMXItemOnMousePointer((int)pressedPos.X, (int)pressedPos.Y);
            if (dmxItemIndex == -1)
                return;

            movingDmxItem = dmx.Items[dmxItemIndex];

            if (dmxItemIndex != -1)
            {
                var addr = GetDMXItemAddrByGuiCoord(pressedPos);
                // Keeps the grab point. Example: an item at address 40 pressed on address 42 gives
                // (40 - 42) * 20 = -40 px, which MoveDMXItem adds to the pointer X.
                movingOffset = new Point((movingDmxItem.Address - addr) * columnSize, 0); 
            }

            // Clearing the press makes this run once per press, so the offset is not recomputed
            // during the same drag.
            pressedEventArg = null;
        }

        /// <summary>
        /// Moves the dragged item so its first channel lands at the address under the pointer plus
        /// the grab offset. The remember argument is passed straight to ExecuteCommand.
        /// </summary>
        private void MoveDMXItem(PointerEventArgs e, bool remember)
        {
            var mousePos = GUIUtils.GetPosition(e, this);

            if (movingDmxItem == null)
                return;

            var bounds = Bounds;

            int width = (int)bounds.Width;
            int height = (int)bounds.Height;

            int mouseX = (int)mousePos.X;
            int mouseY = (int)mousePos.Y;

            // Clamped into the control, so dragging outside still yields an edge address rather
            // than a far-off one.
            MathUtils.PutToRange(ref mouseX, 0, width);
            MathUtils.PutToRange(ref mouseY, margin, height - margin * 2);

            int addr = GetDMXItemAddrByGuiCoord(new Point(mouseX + movingOffset.X, mouseY + movingOffset.Y));

            var dmx = AppContext.SelectedMapping.DMX;

            // The moving item is passed as the excluded item, so its own current cells do not
            // block a move that overlaps them. An occupied target leaves the item where it is.
            if (!dmx.IsAddressRangeFree(addr, movingDmxItem.OutputChannels.ChannelsCount, movingDmxItem))
                return;

            // Moves that stay on the same address execute no command, so pointer motion within one
            // cell does nothing.
            if (movingDmxItem.Address == addr)
                return;

            this.WindowContext.ExecuteCommand(new MoveDmxItemCommand(movingDmxItem.Address, addr), remember);
        }

        /// <summary>
        /// Ends any drag; moves already executed stay applied.
        /// </summary>
        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            pressedEventArg = null;
            movingDmxItem = null;
        }

        #endregion ChildGLWidget implementation

        #region Events / handlers

        /// <summary>
        /// Any bounds change can alter the column count, so Height is recomputed under the write
        /// lock each time.
        /// </summary>
        private void DMXUC_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == BoundsProperty)
            {
                using var _ = LockManager.Instance.WriteLock();

                UpdateHeight();
            }
        }

        /// <summary>
        /// Sets Height to fit all 512 channels. Example: 20 columns give (512 + 19) / 20 = 26 rows,
        /// times 22 px = 572 px. Height is left unchanged when no mapping is selected.
        /// </summary>
        private void UpdateHeight()
        {
            int width = (int)Bounds.Width;

            int columns = Math.Max((width - leftPanelWidth - rightMargin) / (columnSize + margin * 2) / columnsMod * columnsMod, columnsMod);

            if (AppContext.SelectedMapping == null)
                return;

            var dmx = AppContext.SelectedMapping.DMX;

            int height = (512 + columns - 1) / columns * (columnSize + margin * 2);

            Height = height;
        }

        /// <summary>
        /// Rebuilds the drop preview at the pointer on every drag-over event. When that spot is
        /// occupied, the preview slides back toward where it was on the previous event until it
        /// finds a free range.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Holds the first address of the previous preview, or -1 when there was none.
            int addrShiftSize = -1;

            using (LockManager.Instance.WriteLock())
            {
                // Copy is set before any check, so it is reported even when there is no mapping or
                // no room.
                e.DragEffects = DragDropEffects.Copy;

                if (AppContext.SelectedMapping == null)
                    return;

                var dmx = AppContext.SelectedMapping.DMX;

                if (dragDmxItems == null)
                    addrShiftSize = -1;
                else
                    addrShiftSize = dragDmxItems[0].Address;


                // parse drag items
                dragDmxItems = ParseDragDMXItems(e);

                // Items from ParseDragDMXItems sit back to back, so one range starting at the
                // first item's address with the summed channel count covers all of them.
                if (dragDmxItems != null)
                {
                    int sumChannelCount = 0; 
                    for (int i = 0; i < dragDmxItems.Count; i++)
                    {
                        var dmxItem = dragDmxItems[i];
                        sumChannelCount += dmxItem.OutputChannels.ChannelsCount;
                    }

                    // Example: previous preview at 10, pointer now at 14 with 3 channels, and
                    // channel 15 taken. Address 14 fails, 13 fails, 12 is free, and the preview
                    // stays at 12. The slide can go at most one step past the previous address.
                    if (addrShiftSize != -1)
                    {
                        // move item to direction of its prev position
                        if (addrShiftSize < dragDmxItems[0].Address)
                        { // move towards smaller addresses
                            while (!dmx.IsAddressRangeFree(dragDmxItems[0].Address, sumChannelCount, null) && addrShiftSize <= dragDmxItems[0].Address)
                            {
                                foreach (var dmxItem in dragDmxItems)
                                    dmxItem.Address--;
                            }
                        }
                        else if (dragDmxItems[0].Address < addrShiftSize)
                        { // move towards larger addresses
                            // Mirror case for a pointer that moved below the previous address: the
                            // preview steps upward toward it, at most one step past it.
                            while (!dmx.IsAddressRangeFree(dragDmxItems[0].Address, sumChannelCount, null) && dragDmxItems[0].Address <= addrShiftSize)
                            {
                                foreach (var dmxItem in dragDmxItems)
                                    dmxItem.Address++;
                            }
                        }
                    }

                    // is there room for item
                    if (!dmx.IsAddressRangeFree(dragDmxItems[0].Address, sumChannelCount, null))
                        dragDmxItems = null;
                }
            }

            Draw();
        }

        /// <summary>
        /// Drops the preview when the drag leaves the control.
        /// </summary>
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
                dragDmxItems = null;

            Draw();
        }

        /// <summary>
        /// Inserts every preview item as one named command, executed with true. Without a preview
        /// nothing is inserted, but the control still redraws.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (dragDmxItems != null)
                {
                    var dmx = AppContext.SelectedMapping.DMX;
                    MultiCommand2 commandChain = new MultiCommand2();

                    foreach (var dmxItem in dragDmxItems)
                        commandChain.AddCommand(new InsertDmxItemAction(dmxItem));

                    // Items.Count is read when the command is built, so the last CommandIndex
                    // receives the count from before the inserts; CommandIndex(-1) comes first in
                    // the sequence.
                    this.WindowContext.ExecuteCommand(
                        new MultiCommand2(
                            new CommandIndex(-1),
                            commandChain,
                            new CommandIndex(dmx.Items.Count),
                            true, "Insert DMX item"),
                        true
                        );

                    dragDmxItems = null;
                }
            }

            Draw();
        }

        #endregion Events / handlers

        #region Drawing

        /// <summary>
        /// Paints back to front. Background, row labels and empty cells use only layout fields,
        /// while items and the drag preview read shared state under the read lock.
        /// </summary>
        public override void OnRender(SKCanvas canvas)
        {
            if (AppContext.SelectedMapping == null)
                return;

            DrawBackground(canvas);

            DrawLeftPanel(canvas);

            DrawGrid(canvas);

            using (var _ = LockManager.Instance.ReadLock())
            {
                DrawItems(canvas);

                DrawDragItem(canvas);
            }
        }

        private void DrawBackground(SKCanvas canvas)
        {
            var bnds = Bounds;

            using var paint = new SKPaint()
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Black
                };

            canvas.DrawRect(new SKRect(
                    (float)0, 0,
                    (float)bnds.Width, (float)bnds.Height), paint);
        }

        /// <summary>
        /// Labels each row with the 0-based address of its first cell, for example 0, 20, 40 with
        /// 20 columns.
        /// </summary>
        private void DrawLeftPanel(SKCanvas canvas)
        {
            int columns = Columns;
            int rows = (512 + columns - 1) / columns;

            using var paint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = new SKColor(0xC4, 0xC4, 0xC4),
                TextAlign = SKTextAlign.Center,
                TextSize = textSize
            };

            for (int dmxIndex = 0; dmxIndex < rows; dmxIndex++)
            {
                var text = (dmxIndex * columns).ToString();

                var bounds = new SKRect();
                paint.MeasureText(text, ref bounds);

                // With centre alignment this reduces to the panel's middle, leftPanelWidth / 2 =
                // 17.5 px, whatever the text width.
                float posX = ((leftPanelWidth - bounds.Width) / 2) + (bounds.Width / 2);
                // Baseline that centres the text height within the row's 22 px pitch, shifted by
                // the top margin and moved down one pitch per row.
                float posY = ((columnSize + margin * 2 - bounds.Height) / 2) + bounds.Height + margin + (columnSize + margin * 2) * dmxIndex;

                canvas.DrawText(text,
                    new SKPoint(posX, posY),
                    paint);
            }
        }

        /// <summary>
        /// Draws one empty cell per channel. The counters wrap after Columns cells, which matches
        /// the address % columns and address / columns layout used elsewhere.
        /// </summary>
        private void DrawGrid(SKCanvas canvas)
        {
            int row = 0;
            int numChannelsInRow = 0;

            using var paint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = new SKColor(0x40, 0x40, 0x40),
            };

            int columns = Columns;

            for (int dmxIndex = 0; dmxIndex < 512; dmxIndex++)
            {
                float left = leftPanelWidth + margin + (columnSize + margin * 2) * numChannelsInRow;
                float top = margin + (columnSize + margin * 2) * row;
                canvas.DrawRect(left, top, columnSize, columnSize, paint);

                // step right
                numChannelsInRow++;

                // step down
                if (columns <= numChannelsInRow)
                {
                    row++;
                    numChannelsInRow = 0;
                }
            }
        }

        /// <summary>
        /// Draws each preview item as a white outlined bar with a translucent fill, wrapping rows
        /// the same way as the grid.
        /// </summary>
        private void DrawDragItem(SKCanvas canvas)
        {
            if (dragDmxItems == null)
                return;

            int columns = Columns;

            foreach (var dmxItem in dragDmxItems)
            {
                for (int addr = dmxItem.Address; addr < dmxItem.Address + dmxItem.OutputChannels.Channels.Count; addr++)
                {
                    int addrX = addr % columns;
                    int addrY = addr / columns;

                    float left = leftPanelWidth + margin + addrX * (columnSize + margin * 2),
                        top = margin + addrY * (columnSize + margin * 2),
                        size = columnSize;

                    // draw white lower item
                    var colorW1 = new SKColor(0xFF, 0xFF, 0xFF, (byte)0xFF);
                    var colorW2 = new SKColor(0xFF, 0xFF, 0xFF, (byte)100);

                    using (var paint = new SKPaint()
                                        {
                                            Style = SKPaintStyle.Stroke,
                                            Color = colorW1
                                        })
                    {
                        // The first cell widens to the right and the last to the left across the
                        // margin, and middle cells widen both ways, so an item's cells join into
                        // one bar. A one-channel item takes the first-cell branch.
                        if (addr == dmxItem.Address)
                            canvas.DrawRect(left, top, size + margin - 1, size - 1, paint);
                        else if (addr == dmxItem.Address + dmxItem.OutputChannels.Channels.Count - 1)
                            canvas.DrawRect(left - margin, top, size + margin - 1, size - 1, paint);
                        else
                            canvas.DrawRect(left - margin, top, size + margin * 2 - 1, size - 1, paint);
                    }

                    using (var paint = new SKPaint()
                        {
                            Style = SKPaintStyle.Fill,
                            Color = colorW2
                        })
                    {
                        // The fill follows the same first, last and middle rule, inset by one
                        // padding from the top and bottom.
                        if (addr == dmxItem.Address)
                            canvas.DrawRect(left + padding, top + padding, size, size - padding * 2, paint);
                        else if (addr == dmxItem.Address + dmxItem.OutputChannels.Channels.Count - 1)
                            canvas.DrawRect(left - padding, top + padding, size, size - padding * 2, paint);
                        else
                            canvas.DrawRect(left - padding, top + padding, size + padding * 2, size - padding * 2, paint);
                    }
                }
            }
        }

        /// <summary>
        /// For each of the 512 addresses, every channel of every item is scanned, so the cost is
        /// 512 times the total channel count. Each matching cell is drawn as an outer fill, a grey
        /// layer, an inner fill and a faint channel title.
        /// </summary>
        private void DrawItems(SKCanvas canvas)
        {
            var dmx = AppContext.SelectedMapping.DMX;

            var columns = Columns;

            var colorW1 = new SKColor(0xEB, 0xEB, 0xEB);
            var colorW2 = new SKColor(0x82, 0x82, 0x82);

            int row = 0;
            int numChannelsInRow = 0;

            for (int addr = 0; addr < 512; addr++)
            {
                float left, top, size;

                left = leftPanelWidth + margin + (columnSize + margin * 2) * numChannelsInRow;
                top = margin + (columnSize + margin * 2) * row;
                size = columnSize;

                for (int index = 0; index < dmx.Items.Count; index++)
                {
                    var dmxItem = dmx.Items[index];

                    for (int addrItem = dmxItem.Address; addrItem < dmxItem.Address + dmxItem.OutputChannels.Channels.Count; addrItem++)
                    {
                        // items
                        if (addrItem == addr)
                        {
                            var colorWhite1 = SKColors.White;
                            var colorWhite2 = SKColors.White;

                            // The title of the channel at this offset within the item picks the
                            // base colour: R, G, B and W get their own colour, and any other title
                            // gets grey.
                            var channel = dmxItem.OutputChannels.Channels[addrItem - dmxItem.Address];
                            if (channel.Title == "R")
                                colorWhite1 = SKColors.Red;
                            else if (channel.Title == "G")
                                colorWhite1 = SKColors.Green;
                            else if (channel.Title == "B")
                                colorWhite1 = SKColors.Blue;
                            else if (channel.Title == "W")
                                colorWhite1 = colorW1;
                            else
                                colorWhite1 = colorW2;

                            // Hover wins over selection when one item is both. Hovered and
                            // selected items use the base colour averaged with 0xA4 inside and a
                            // light grey outside.
                            if (index == highlightedDMXIndex)
                            {
                                colorWhite2 = new SKColor(
                                    (byte)((colorWhite1.Red + 0xA4) / 2),
                                    (byte)((colorWhite1.Green + 0xA4) / 2),
                                    (byte)((colorWhite1.Blue + 0xA4) / 2));
                                colorWhite1 = new SKColor(0xDC, 0xDC, 0xDC);
                            }
                            else if (index == AppContext.SelDMXItemIndex)
                            {
                                colorWhite2 = new SKColor(
                                    (byte)((colorWhite1.Red + 0xA4) / 2),
                                    (byte)((colorWhite1.Green + 0xA4) / 2),
                                    (byte)((colorWhite1.Blue + 0xA4) / 2));
                                colorWhite1 = new SKColor(0xC4, 0xC4, 0xC4);
                            }
                            else
                            {
                                // Example for an unselected R channel: the inner colour is two
                                // thirds of (255, 0, 0) = (170, 0, 0), and the outer is ((255 +
                                // 164) / 2, 82, 82) = (209, 82, 82).
                                colorWhite2 = new SKColor((byte)((colorWhite1.Red * 2) / 3), (byte)((colorWhite1.Green * 2) / 3), (byte)((colorWhite1.Blue * 2) / 3));
                                colorWhite1 = new SKColor((byte)((colorWhite1.Red + 0xA4) / 2), (byte)((colorWhite1.Green + 0xA4) / 2), (byte)((colorWhite1.Blue + 0xA4) / 2));
                            }

                            // draw white lower item
                            using (var paint = new SKPaint()
                                                    {
                                                        Style = SKPaintStyle.Fill,
                                                        Color = colorWhite1
                                                    })
                            {
                                // Same join rule as the preview: the first cell extends right, the
                                // last left and middle cells both ways, so the outer fill runs
                                // unbroken along the item.
                                if (addrItem == dmxItem.Address)
                                    canvas.DrawRect(left, top, size + margin, size - 0, paint);
                                else if (addrItem == dmxItem.Address + dmxItem.OutputChannels.ChannelsCount - 1)
                                    canvas.DrawRect(left - margin, top, size + margin, size, paint);
                                else
                                    canvas.DrawRect(left - margin, top, size + margin * 2, size, paint);
                            }

                            // Grey layer painted beneath the inner fill, using the same first,
                            // last and middle inset rule.
                            using (var paint = new SKPaint()
                                {
                                    Style = SKPaintStyle.Fill,
                                    Color = new SKColor(0x7f, 0x7f, 0x7f)
                                })
                            {
                                if (addrItem == dmxItem.Address)
                                    canvas.DrawRect(left + padding, top + padding, size - padding + margin, size - padding * 2, paint);
                                else if (addrItem == dmxItem.Address + dmxItem.OutputChannels.ChannelsCount - 1)
                                    canvas.DrawRect(left - margin, top + padding, size - padding + margin, size - padding * 2, paint);
                                else
                                    canvas.DrawRect(left - margin, top + padding, size + margin * 2, size - padding * 2, paint);
                            }

                            using (var paint = new SKPaint()
                                {
                                    Style = SKPaintStyle.Fill,
                                    Color = colorWhite2
                                })
                            {
                                if (addrItem == dmxItem.Address)
                                    canvas.DrawRect(left + padding, top + padding, size, size - padding * 2, paint);
                                else if (addrItem == dmxItem.Address + dmxItem.OutputChannels.ChannelsCount - 1)
                                    canvas.DrawRect(left - padding, top + padding, size, size - padding * 2, paint);
                                else
                                    canvas.DrawRect(left - padding, top + padding, size + padding * 2, size - padding * 2, paint);
                            }

                            // draw white upper item
                            using (var paintW = new SKPaint()
                                {
                                    IsAntialias = true,
                                    Color = new SKColor(0xFF, 0xFF, 0xFF, 0x40),
                                    TextAlign = SKTextAlign.Center,
                                    Style = SKPaintStyle.Fill,
                                    TextSize = size * 0.48f
                                })
                            {
                                // In Skia font metrics the ascent is negative and the descent
                                // positive, so subtracting their half-sum places the baseline that
                                // centres the glyphs on the cell's middle.
                                SKFontMetrics metrics = paintW.FontMetrics;

                                float xText = left + size * 0.5f;
                                float yText = top + size * 0.5f;
                                float yy = yText - (metrics.Ascent + metrics.Descent) * 0.5f;

                                canvas.DrawText(channel.Title, xText, yy, paintW);
                            }
                        }
                    }
                }

                // step right
                numChannelsInRow++;

                // step down
                if (columns <= numChannelsInRow)
                {
                    row++;
                    numChannelsInRow = 0;
                }
            }
        }

        #endregion Drawing

        #region Utility

        /// <summary>
        /// The DMX items that the dragged analog strips would become, one per strip, placed one
        /// after another from the address under the pointer; null when the drag holds no analog
        /// strip or the pointer is off the grid.
        /// </summary>
        private List<ChannelSlot2>? ParseDragDMXItems(DragEventArgs e)
        {
            // Only text data is accepted, and it must deserialize as DraggedStrips JSON; otherwise
            // there is nothing to preview.
            if (!e.Data.Contains(DataFormats.Text))
                return null;
            string? json = e.Data.GetText();
            if (json == null || GUIUtils.DeserializeJson(json, typeof(DraggedStrips)) is not DraggedStrips dragged)
                return null;

            // The start address is the cell under the pointer; -1 means the point maps before
            // address 0.
            int addr = GetDMXItemAddrByGuiCoord(GUIUtils.GetPosition(e, this));
            if (addr == -1)
                return null;

            var strips = AppContext.WEStrips.LEDStrips;
            var items = new List<ChannelSlot2>();
            foreach (int index in dragged.AnalogStripIndexes)
            {
                // Strip indexes outside LEDStrips are skipped rather than failing the whole drag.
                if (!index.IsInArrayRange(strips))
                    continue;
                var item = new ChannelSlot2(strips[index].Id, addr);
                // Each following item starts right after the channels of the one before. This
                // keeps the list contiguous, which OnDragOver relies on.
                addr += item.OutputChannels.ChannelsCount;
                items.Add(item);
            }
            return items.Count == 0 ? null : items;
        }

        /// <summary>
        /// Maps a point to an address by dividing by the 22 px pitch. Example: (80, 50) with 20
        /// columns gives x = floor(44 / 22) = 2, y = floor(49 / 22) = 2, address 42. The result is
        /// clamped to -1..511. Gaps between cells count toward the cell to their left or above.
        /// </summary>
        private int GetDMXItemAddrByGuiCoord(Point point)
        {
            var dmx = AppContext.SelectedMapping.DMX;

            int width = (int)Bounds.Width;

            int columns = Math.Max((width - leftPanelWidth - rightMargin) / (columnSize + margin * 2) / columnsMod * columnsMod, columnsMod);

            int x = (int)Math.Floor((point.X - leftPanelWidth - margin) / (columnSize + margin * 2));
            int y = (int)Math.Floor((point.Y - margin) / (columnSize + margin * 2));
            int addr = y * columns + x;

            MathUtils.PutToRange(ref addr, -1, 512 - 1);

            return addr;
        }

        /// <summary>
        /// Top-left pixel of the first cell of the item at the given list index, using the same
        /// pitch and column formula as drawing.
        /// </summary>
        private Point GetGuiCoordOfDMXItem(int index)
        {
            var dmx = AppContext.SelectedMapping.DMX;

            int width = (int)Bounds.Width;

            int columns = Math.Max((width - leftPanelWidth - rightMargin) / (columnSize + margin * 2) / columnsMod * columnsMod, columnsMod);

            var item = dmx.Items[index];

            int x = item.Address % columns;
            int y = item.Address / columns;

            int left = leftPanelWidth + margin + x * (columnSize + margin * 2);
            int top = margin + y * (columnSize + margin * 2);

            return new Point(left, top);
        }

        /// <summary>
        /// Returns the list index of the item covering the cell under the point, or -1. Cell edges
        /// are inclusive, but the margins between cells are misses. When several items cover one
        /// address, the lowest list index wins.
        /// </summary>
        private int GetDMXItemOnMousePointer(int mouseX, int mouseY)
        {
            var dmx = AppContext.SelectedMapping.DMX;

            int width = (int)Bounds.Width;
            int height = (int)Bounds.Height;

            int columns = Math.Max((width - leftPanelWidth - rightMargin) / (columnSize + margin * 2) / columnsMod * columnsMod, columnsMod);

            int numChannelsInRow = 0;
            int row = 0;

            for (int addr = 0; addr < 512; addr++)
            {
                float left, top, size;

                left = leftPanelWidth + margin + (columnSize + margin * 2) * numChannelsInRow;
                top = margin + (columnSize + margin * 2) * row;
                size = columnSize;

                if (left <= mouseX && mouseX <= left + size && top <= mouseY && mouseY <= top + size)
                {
                    for (int index = 0; index < dmx.Items.Count; index++)
                    {
                        var dmxItem = dmx.Items[index];

                        for (int addrItem = dmxItem.Address; addrItem < dmxItem.Address + dmxItem.OutputChannels.ChannelsCount; addrItem++)
                        {
                            if (addrItem == addr)
                                return index;
                        }
                    }
                }

                // step right
                numChannelsInRow++;

                // step down
                if (columns <= numChannelsInRow)
                {
                    row++;
                    numChannelsInRow = 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the address of the cell under the point whether or not an item uses it. Each
        /// cell's hit box is grown by one margin on every side so gaps count, and where two boxes
        /// meet the lower address wins because the loop returns the first match.
        /// </summary>
        private int GetDMXItemAddrOnMousePointer(int mouseX, int mouseY)
        {
            var dmx = AppContext.SelectedMapping.DMX;

            var bounds = Bounds;

            int width = (int)bounds.Width;
            int height = (int)bounds.Height;

            int columns = Math.Max((width - leftPanelWidth - rightMargin) / (columnSize + margin * 2) / columnsMod * columnsMod, columnsMod);

            int numChannelsInRow = 0;
            int row = 0;

            for (int addr = 0; addr < 512; addr++)
            {
                float left, top, size;

                left = leftPanelWidth + margin + (columnSize + margin * 2) * numChannelsInRow;
                top = margin + (columnSize + margin * 2) * row;
                size = columnSize;

                if (left -margin  <= mouseX && mouseX <= left + size + margin && top - margin <= mouseY && mouseY <= top + size + margin)
                {
                    return addr;
                }

                // step right
                numChannelsInRow++;

                // step down
                if (columns <= numChannelsInRow)
                {
                    row++;
                    numChannelsInRow = 0;
                }
            }

            return -1;
        }


        #endregion Utility
    }
}
