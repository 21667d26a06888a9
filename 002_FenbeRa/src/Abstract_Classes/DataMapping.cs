/*
 * Keeps an ordered set of fields laid out along a one-dimensional canvas of integer indexes, each
 * field covering Pos up to Pos + Size, plus a trash list for fields that do not fit or were taken
 * off the canvas. Constructors and Add place fields end to end, and Size changes, Move, Swap,
 * SetItemPosSize and trash transfers then rearrange them, most of them finishing with
 * OrderFromSmallestPos so Items stays sorted by Pos. RefreshSizeAndItemsPos packs fields toward
 * index 0 and fits the canvas length to the last field within MinSize and MaxSize. Most mutating
 * methods raise the Changed delegate with a null field and then the virtual OnChanged hook, while
 * fields subscribed by Add, Set or Load forward their own Changed through OnItemChanged. Save and
 * Load write and read the sizes, trash flag, both lists and column titles as XML, with fields
 * stored through the plugin utilities.
 */
using System;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Controls;
using Avalonia.Collections;
using Avalonia.Controls.Mixins;
using Avalonia.Data;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;
using ReactiveUI;
using FenbeRa.SystemUtils;

namespace FenbeRa.Abstract_Classes
{
    /// <summary>Klasa opisująca kanwę na której rozmieszczone są pola danych gdzie każde pole definiowane jest za pomoca <see cref="DataMapping.Item"/>.</summary>
    public partial class DataMapping : ReactiveObject
    {
        #region - Definitions   -

        /// <summary>Opis jednego pola na kanwie.</summary>
        public interface ItemInfo
        {
            /// <summary>Nazwa pola używana w mapie.</summary>
            string Title { get; set; }
            /// <summary>Indeks z jakiego wzięto element.</summary>
            int Index { get; set; }
            /// <summary>Kolor pola na mapie.</summary>
            Color Color { get; set; }
            /// <summary>Pozycja pola na mapie.</summary>
            int Pos { get; }
            /// <summary>Szerokość w indeksach pola na mapie.</summary>
            int Size { get; }
            /// <summary>Porównuje pole ze wskazanym polem.</summary>
            bool Compare(ItemInfo item);
        }

        /// <summary>Obiekt opisujący jeden element mapy na który mogą składać się inne <see cref="DataMapping.Item"/>.</summary>
        public class Item :
            ReactiveObject,
            ItemInfo, IPlugin
        {

            #region - Fields        -

            /// <summary>Pozycja pola na mapie.</summary>
            private int pos;

            /// <summary>Szerokość w indeksach pola na mapie.</summary>
            private int size;

            /// <summary>Nazwa pola używana w mapie.</summary>
            private string title;

            /// <summary>Indeks z jakiego wzięto element.</summary>
            private int index;

            /// <summary>Kolor pola na mapie.</summary>
            private Color color;

            #endregion

            #region - Variables     -

            /// <summary>Zdarzenie informujące o zmianie konkretnego pola na kanwie.</summary>
            public DItemChanged Changed;

            #endregion

            #region - Functions     -

            /// <summary>Konstruktor klasy <see cref="DataMapping.Item"/>.</summary>
            public Item()
            {
                // A fresh field spans one index at position 0 and uses the shared default colour;
                // Add overwrites Pos when the field is placed on a canvas.
                this.Title = string.Empty;
                this.Index = 0;
                this.Pos = 0;
                this.Size = 1;
                this.Color = DefautlItemColor;
            }

            /// <summary>Konstruktor klasy <see cref="DataMapping.Item"/>.</summary>
            /// <param name="itemInfo">Definiuje pole kanwy.</param>
            public Item(ItemInfo itemInfo)
            {
                // Copies all five ItemInfo values; the Changed delegate stays unset until a
                // DataMapping subscribes to it.
                this.Pos = itemInfo.Pos;
                this.Size = itemInfo.Size;
                this.Index = itemInfo.Index;
                this.Title = itemInfo.Title;
                this.Color = itemInfo.Color;
            }

            /// <summary>
            /// Virtual so a derived field type can report a different tag.
            /// </summary>
            public virtual string TypeName { get { return tagClassMapItem; } }
            /// <inheritdoc cref="ItemInfo.Pos"/>
            public int Pos
            {
                // Plain backing-field accessors with no range check; Pos and Size stay consistent
                // only through the DataMapping methods that set them.
                get
                {
                    return pos;
                }
                set
                {
                    pos = value;
                }
            }
            /// <inheritdoc cref="ItemInfo.Size"/>
            public int Size
            {
                get
                {
                    return size;
                }
                set
                {
                    size = value;
                }
            }
            /// <inheritdoc cref="ItemInfo.Title"/>
            public virtual string Title
            {
                get
                {
                    return title;
                }
                set
                {
                    title = value;
                }
            }
            /// <inheritdoc cref="ItemInfo.Index"/>
            public int Index
            {
                get
                {
                    return index;
                }
                set
                {
                    index = value;
                }
            }
            /// <inheritdoc cref="ItemInfo.Color"/>
            public Color Color
            {
                get
                {
                    return color;
                }
                set
                {
                    color = value;
                }
            }
            /// <inheritdoc cref="ItemInfo.Color"/>
            public Brush ViewColor { get { return new SolidColorBrush(Color, 1); } }
            /// <summary>
            /// The base field carries no value: HasValue is false, Value reads 0 and ignores
            /// writes, HasNoValue is true; derived field types can override all three.
            /// </summary>
            public virtual bool HasValue { get { return false; } }
            public virtual int Value { get { return 0; } set { } }
            public virtual bool HasNoValue { get { return true; } }
            /// <inheritdoc cref="ItemInfo.Compare(ItemInfo)"/>
            public bool Compare(ItemInfo item)
            {
                // Equality over the five ItemInfo values only; the Changed delegate and the
                // concrete type are not compared.
                return
                    Pos == item.Pos &&
                    Size == item.Size &&
                    Title == item.Title &&
                    Index == item.Index &&
                    Color == item.Color;
            }
            /// <summary>
            /// Copies only the five ItemInfo values into a new base Item, so the copy has no
            /// Changed subscribers; Set attaches them after cloning.
            /// </summary>
            public virtual Item Clone()
            {
                return new Item()
                {
                    Pos = this.Pos,
                    Size = this.Size,
                    Index = this.Index,
                    Title = this.Title,
                    Color = this.Color,
                };
            }
            /// <summary>
            /// Writes one child element per value under parent; Load reads the same tags back.
            /// </summary>
            public virtual void Save(XmlSaveFile saveFile, XmlElement parent)
            {
                XmlUtils.AppendElement(saveFile.XmlDoc, parent, tagItemPos, Pos.ToString());
                XmlUtils.AppendElement(saveFile.XmlDoc, parent, tagSize, Size.ToString());
                XmlUtils.AppendElement(saveFile.XmlDoc, parent, tagItemTitle, Title.ToString());
                XmlUtils.AppendElement(saveFile.XmlDoc, parent, tagItemIndex, Index.ToString());
                XmlUtils.SaveWPFColor(saveFile.XmlDoc, parent, tagItemColor, Color);
            }
            public virtual bool Load(XmlLoadFile loadFile, XmlNode parent)
            {
                // Every value is reset first, so a tag missing from the XML keeps its reset value,
                // and a missing size or colour tag or an empty title makes the final check fail.
                Pos = 0;
                Size = 0;
                Title = string.Empty;
                Index = 0;
                Color = Colors.Transparent;

                // Each child is tested against every tag, so a later child with the same tag
                // overwrites the earlier value.
                foreach (XmlNode child in parent.ChildNodes)
                {
                    int tryPos = 1;
                    // The bounds passed are 0 and int.MaxValue for position; for size the lower
                    // bound is 1.
                    if (XmlUtils.TryToLoadInt(child, tagItemPos, 0, int.MaxValue, ref tryPos))
                        Pos = tryPos;

                    int trySize = 1;
                    if (XmlUtils.TryToLoadInt(child, tagSize, 1, int.MaxValue, ref trySize))
                        Size = trySize;

                    string tryTitle = string.Empty;
                    if (XmlUtils.TryToLoadString(child, tagItemTitle, ref tryTitle))
                        Title = tryTitle;

                    int tryIndex = 0;
                    if (XmlUtils.TryToLoadInt(child, tagItemIndex, 0, int.MaxValue, ref tryIndex))
                        Index = tryIndex;

                    Color tryColor = default(Color);
                    if (XmlUtils.TryToLoadWPFColor(child, tagItemColor, ref tryColor))
                        Color = tryColor;
                }

                // Example: XML with position, title and colour but no size tag leaves Size at 0,
                // so this returns false.
                if (Pos < 0 || Size <= 0 || Title == string.Empty || Color == Colors.Transparent)
                    return false;

                return true;
            }
            /// <summary>
            /// The text form is the title alone.
            /// </summary>
            public override string ToString()
            {
                return Title;
            }

            #endregion
        }

        #endregion

        #region - Delegates     -

        /// <summary>Delegat informujący o zmianie konkretnego pola na kanwie albo layoutu kanwy.</summary>
        /// <param name="item">Wskazuje pole.</param>
        public delegate void DChanged(DataMapping dataMapping, ItemInfo item);

        /// <summary>Delegat informujący o zmianie konkretnego pola na kanwie.</summary>
        /// <param name="item">Wskazuje pole.</param>
        public delegate void DItemChanged(ItemInfo item);

        /// <summary>Delegat wywoływana, kiedy jakieś pole zostaje zaznaczone.</summary>
        /// <param name="item">Definiuje element.</param>
        public delegate void DItemSelected(ItemInfo item);

        #endregion

        #region - Variables     -

        /// <summary>Zdarzenie informujące o zmianie konkretnego pola na kanwie.</summary>
        public DChanged Changed;
        /// <summary>Zdarzenie wywoływana, kiedy jakieś pole zostaje zaznaczone.</summary>
        public DItemSelected ItemSelected;

        #endregion

        #region - Fields -

        /// <summary>Domyślny kolor pola na kanwie.</summary>
        private static Color DefautlItemColor = Colors.Orange;

        /// <summary>
        /// Saved and loaded with the mapping; when false, Save omits the trash list, though fields
        /// can still be moved to Trash.
        /// </summary>
        private bool useTrash;
        /// <summary>
        /// Current canvas length in indexes; the Size property clamps writes to minSize and
        /// maxSize, while constructors, Set and Load assign this field directly.
        /// </summary>
        protected int size = 1;
        /// <summary>
        /// Lower bound for the canvas length; constructors raise values below 1 to 1.
        /// </summary>
        protected int minSize = 1;
        /// <summary>
        /// Upper bound for the canvas length; constructors raise it to minSize when it is smaller.
        /// </summary>
        protected int maxSize = 1;
        /// <summary>
        /// Fields on the canvas, kept sorted by Pos; OrderFromSmallestPos replaces this list with a
        /// new instance, so the object returned by Items changes after each sort.
        /// </summary>
        private AvaloniaList<Item> items = new AvaloniaList<Item>();
        /// <summary>
        /// Fields taken off the canvas; they keep their Changed subscription while they are here.
        /// </summary>
        private AvaloniaList<Item> trashItems = new AvaloniaList<Item>();
        /// <summary>
        /// Column titles, padded with empty strings up to maxSize by the constructors; SetTitle
        /// grows the list on demand.
        /// </summary>
        private AvaloniaList<string> columnTitles = new AvaloniaList<string>();

        #endregion

        #region - Functions     -

        /// <summary>Konstruktor klasy <see cref="DataMapping"/>.</summary>
        /// <param name="size">Oznacza ilość indeksów w kanwie.</param>
        /// <param name="minSize">Oznacza minimalna ilość indeksów w kanwie.</param>
        /// <param name="maxSize">Oznacza maksymalna ilość indeksów w kanwie.</param>
        /// <param name="useTrash">Ustawia czy będzie używany <see cref="Trash"/>.</param>
        /// <param name="itemTitles">Wskazuje tytuły pól na kanwie.</param>
        /// <param name="columnTitles">Wskazuje tytuły kolumn na kanwie.</param>
        public DataMapping(int size, int minSize, int maxSize, bool useTrash, string[] itemTitles, string[] columnTitles)
        {
            // Titles are padded with empty strings up to the maxSize argument as given, before
            // clamping, and a longer array is kept whole. Example: three titles with maxSize 5
            // give five entries, the last two empty.
            if (columnTitles == null)
            {
                for (int fill = 0; fill < maxSize; fill++)
                    this.columnTitles.Add(string.Empty);
            }
            else
            {
                for (int i = 0; i < columnTitles.Length; i++)
                    this.columnTitles.Add(columnTitles[i]);

                for (int fill = columnTitles.Length; fill < maxSize; fill++)
                    this.columnTitles.Add(string.Empty);
            }

            // The canvas length is stored as given, without clamping to the bounds.
            this.size = size;
            this.minSize = minSize < 1 ? 1 : minSize;
            this.maxSize = maxSize < minSize ? minSize : maxSize;
            this.useTrash = useTrash;

            // Each title becomes a one-index field numbered in array order; Add places it after
            // the previous field and sends it to Trash when it would end past size. Example: size
            // 3 and four titles put the fourth field at position 3, ending at 4, so it goes to
            // Trash.
            int none = 0;
            foreach (string name in itemTitles)
                Add(new Item() { Title = name, Size = 1, Index = none++, Color = DefautlItemColor });

            OrderFromSmallestPos();
        }
        /// <summary>Konstruktor klasy <see cref="DataMapping"/>.</summary>
        /// <param name="size">Oznacza ilość indeksów w kanwie.</param>
        /// <param name="minSize">Oznacza minimalna ilość indeksów w kanwie.</param>
        /// <param name="maxSize">Oznacza maksymalna ilość indeksów w kanwie.</param>
        /// <param name="useTrash">Ustawia czy będzie używany <see cref="Trash"/>.</param>
        /// <param name="items">Definiują pola kanwy.</param>
        /// <param name="columnTitles">Wskazuje tytuły kolumn na kanwie.</param>
        public DataMapping(int size, int minSize, int maxSize, bool useTrash, Item[] items, string[] columnTitles)
        {
            if (columnTitles == null)
            {
                for (int fill = 0; fill < maxSize; fill++)
                    this.columnTitles.Add(string.Empty);
            }
            else
            {
                for (int i = 0; i < columnTitles.Length; i++)
                    this.columnTitles.Add(columnTitles[i]);

                for (int fill = columnTitles.Length; fill < maxSize; fill++)
                    this.columnTitles.Add(string.Empty);
            }

            this.size = size;
            this.minSize = minSize < 1 ? 1 : minSize;
            this.maxSize = maxSize < minSize ? minSize : maxSize;
            this.useTrash = useTrash;

            // The passed Item objects are changed in place: sizes below 1 become 1, Index becomes
            // the array position and Pos is laid out end to end, though Add then recomputes Pos
            // from the fields already placed.
            int currentPos = 0;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Size < 1)
                    items[i].Size = 1;
                items[i].Pos = currentPos;
                items[i].Index = i;
                currentPos += items[i].Size;
            }

            for (int i = 0; i < items.Length; i++)
                Add(items[i]);

            OrderFromSmallestPos();
        }
        /// <summary>Konstruktor klasy <see cref="DataMapping"/>.</summary>
        /// <param name="size">Oznacza ilość indeksów w kanwie.</param>
        /// <param name="minSize">Oznacza minimalna ilość indeksów w kanwie.</param>
        /// <param name="maxSize">Oznacza maksymalna ilość indeksów w kanwie.</param>
        /// <param name="useTrash">Ustawia czy będzie używany <see cref="Trash"/>.</param>
        /// <param name="items">Definiują pola kanwy.</param>
        /// <param name="columnTitles">Wskazuje tytuły kolumn na kanwie.</param>
        public DataMapping(int size, int minSize, int maxSize, bool useTrash, ItemInfo[] items, string[] columnTitles)
        {
            if (columnTitles == null)
            {
                for (int fill = 0; fill < maxSize; fill++)
                    this.columnTitles.Add(string.Empty);
            }
            else
            {
                for (int i = 0; i < columnTitles.Length; i++)
                    this.columnTitles.Add(columnTitles[i]);

                for (int fill = columnTitles.Length; fill < maxSize; fill++)
                    this.columnTitles.Add(string.Empty);
            }

            this.size = size;
            this.minSize = minSize < 1 ? 1 : minSize;
            this.maxSize = maxSize < minSize ? minSize : maxSize;
            this.useTrash = useTrash;

            int currentPos = 0;
            for (int i = 0; i < items.Length; i++)
            {
                // Each ItemInfo is copied into a new Item, so the caller's objects stay unchanged;
                // placement otherwise matches the Item[] constructor.
                Item realItem = new Item(items[i]);
                if (realItem.Size < 1)
                    realItem.Size = 1;
                realItem.Pos = currentPos;
                realItem.Index = i;
                currentPos += realItem.Size;
                Add(realItem);
            }

            OrderFromSmallestPos();
        }

        /// <summary>Ilość indeksów w kanwie.</summary>
        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                // Example: with minSize 2 and maxSize 10, writing 0 gives 2 and writing 15 gives
                // 10.
                int trySize = value;
                if (trySize < minSize)
                    trySize = minSize;
                if (maxSize < trySize)
                    trySize = maxSize;

                // Fields ending past the new length go to Trash whatever UseTrash says, and they
                // are gathered in a separate list first so items is not changed while it is
                // enumerated. Example: shrinking to 3 moves a field at position 2 of size 2, which
                // ends at 4.
                List<ItemInfo> toTrash = new List<ItemInfo>();

                foreach (Item item in items)
                    if (trySize < item.Pos + item.Size)
                        toTrash.Add(item);

                foreach (ItemInfo item in toTrash)
                {
                    items.Remove(item as Item);
                    trashItems.Add(item as Item);
                }

                size = trySize;

                OrderFromSmallestPos();

                // Layout-wide notifications pass a null field; only OnItemChanged passes a
                // specific one.
                if (Changed != null)
                    Changed(this, null);

                OnChanged(null);
            }
        }

        /// <summary>Minimalna ilość indeksów w kanwie.</summary>
        public int MinSize
        {
            get
            {
                return minSize;
            }
            // MinSize and MaxSize store the value without validation and do not resize the canvas;
            // new bounds take effect on the next Size write.
            set
            {
                minSize = value;
            }
        }

        /// <summary>Maksymalna ilość indeksów w kanwie.</summary>
        public int MaxSize
        {
            get
            {
                return maxSize;
            }
            set
            {
                maxSize = value;
            }
        }

        /// <summary>Oznaczają tytuły kolumn kanwy.</summary>
        public AvaloniaList<string> ColumnTitles
        {
            get
            {
                return columnTitles;
            }
        }

        /// <summary>Pola umieszczone na kanwie.</summary>
        public AvaloniaList<Item> Items
        {
            // Returns the current list instance; a reference taken before a sort still points at
            // the old list.
            get
            {
                return items;
            }
        }

        /// <summary>Ustawia czy będzie używany <see cref="Trash"/>.</summary>
        public bool UseTrash
        {
            get
            {
                return useTrash;
            }
        }

        /// <summary>Pola, których nie da się umieścić na kanwie.
        /// <para>Z <see cref="Trash"/> pola można przywrócic na kanwę.</para></summary>
        public AvaloniaList<Item> Trash
        {
            get
            {
                return trashItems;
            }
        }

        /// <summary>Kopiuje stan wskazanej kanwy.</summary>
        /// <param name="mapping">Oznacza kanwę.</param>
        public virtual void Set(DataMapping mapping)
        {
            // Scalars are copied directly, without clamping or resizing.
            size = mapping.size;
            minSize = mapping.minSize;
            maxSize = mapping.maxSize;
            useTrash = mapping.useTrash;

            // Old fields are unsubscribed before clearing so they stop forwarding into this
            // mapping; source fields are cloned rather than shared, and each clone is subscribed
            // here because Clone leaves Changed empty.
            foreach (Item item in items)
                item.Changed -= OnItemChanged;
            items.Clear();
            foreach (Item item in mapping.items)
            {
                Item newItem = item.Clone();
                newItem.Changed += OnItemChanged;
                items.Add(newItem);
            }

            // Trash is replaced the same way as the canvas fields.
            foreach (Item item in trashItems)
                item.Changed -= OnItemChanged;
            trashItems.Clear();
            foreach (Item item in mapping.trashItems)
            {
                Item newItem = item.Clone();
                newItem.Changed += OnItemChanged;
                trashItems.Add(newItem);
            }

            columnTitles.Clear();
            foreach (string title in mapping.columnTitles)
                columnTitles.Add(title);

            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
        }

        /// <summary>Czyści zawartość elementów kanwy.
        /// <para>Alias na <see cref="ClearItems"/>.</para></summary>
        public void Clear()
        {
            ClearItems();
        }
        /// <summary>Czyści zawartość elementów kanwy.</summary>
        public void ClearItems()
        {
            // Only canvas fields are removed; Trash and the canvas length stay as they are.
            foreach (Item item in items)
                item.Changed -= OnItemChanged;
            items.Clear();

            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
        }
        /// <summary>Czyści zawartość pozycji zasypanych.</summary>
        public void ClearTrash()
        {
            // Trashed fields are unsubscribed so they stop reporting to this mapping once dropped.
            foreach (Item item in trashItems)
                item.Changed -= OnItemChanged;
            trashItems.Clear();

            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
        }
        /// <summary>Przenosi wskazane pole z kanwy do <see cref="Trash"/> i porządkuje pozostałe pola oraz rozmiar kanwy.</summary>
        /// <param name="item">Wskazuje pole.</param>
        public void InsertToTrash(Item item)
        {
            // A field already in Trash is ignored; a field not on the canvas is still added to
            // Trash, since the Remove on items then finds nothing.
            if (trashItems.Contains(item))
                return;

            items.Remove(item);
            trashItems.Add(item);
            // Compacting closes the gap left by the removed field and refits the canvas length.
            // Example: fields at 0 (size 2), 2 (size 1) and 3 (size 1); trashing the middle one
            // moves the last to 2 and, if the bounds allow, sets Size to 3.
            RefreshSizeAndItemsPos();

            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
        }
        /// <summary>Przenosi wskazane pole z kanwy do <see cref="Trash"/> na wskazany indeks.</summary>
        /// <param name="index">Wskazuje indeks w <see cref="Trash"/>, na którym należy umieścić pole.</param>
        /// <param name="item">Wskazuje pole.</param>
        public void InsertToTrash(int index, Item item)
        {
            if (trashItems.Contains(item))
                return;

            items.Remove(item);
            // index must lie between 0 and Trash.Count.
            trashItems.Insert(index, item);
            RefreshSizeAndItemsPos();

            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
        }
        /// <summary>Przenosi z <see cref="Trash"/> podane pole na koniec kanwy i powiększa kanwę.</summary>
        /// <param name="item">Wskazuje pole.</param>
        public bool GetFromTrash(Item item)
        {
            // A field already on the canvas is left alone.
            if (items.Contains(item))
                return false;

            // Items is sorted, so its last entry ends furthest right and the restored field is
            // placed just after it.
            if (items.Count != 0)
            {
                Item last = items[items.Count - 1];
                items.Add(item);
                trashItems.Remove(item);
                item.Pos = (ushort)(last.Pos + last.Size);
                // Writing Size goes through the clamping setter, which sends this same field back
                // to Trash if its end exceeds maxSize. Example: maxSize 4, last field ending at 4,
                // restored field of size 1 gets position 4, Size 5 is clamped to 4, and since 4 <
                // 5 the field returns to Trash.
                Size = (ushort)(item.Pos + item.Size);
            }
            else
            {
                // On an empty canvas the field starts at 0 and the canvas length becomes its size,
                // within the bounds.
                items.Add(item);
                trashItems.Remove(item);
                item.Pos = 0;
                Size = (ushort)(item.Pos + item.Size);
            }

            OrderFromSmallestPos();
            return false;
        }
        /// <summary>Zwraca nazwę elementu pod wskazaną pozycją.</summary>
        /// <param name="pos">Oznacza pozycję szukanego elementu.</param>
        /// <returns>Null jak nie znaleziono elementu.</returns>
        public string GetItem(ushort pos)
        {
            // Linear search for the field whose span from Pos up to Pos + Size holds pos; only
            // canvas fields are checked, not Trash.
            for (int i = 0; i < items.Count; i++)
                if (items[i].Pos <= pos && pos < items[i].Pos + items[i].Size)
                    return items[i].Title;
            return null;
        }
        /// <summary>Wybiera jeden element kanwy.
        /// <para>Alias na <see cref="ItemSelected"/>.</para></summary>
        public virtual void OnSelectItem(ItemInfo item)
        {
            // Only raises ItemSelected; nothing in the mapping changes.
            if (ItemSelected != null)
                ItemSelected(item);
        }
        /// <summary>Zamienia miejscami dwa wskazane elementy.</summary>
        /// <param name="guiItem1">Definiuje element z <see cref="Items"/>albo <see cref="Trash"/>.</param>
        /// <param name="guiItem2">Definiuje element z <see cref="Items"/>albo <see cref="Trash"/>.</param>
        public void Swap(ItemInfo guiItem1, ItemInfo guiItem2)
        {
            // Swapping a field with itself, or with anything that is not an Item, does nothing.
            if (guiItem1 == guiItem2)
                return;

            Item item1 = guiItem1 as Item;
            Item item2 = guiItem2 as Item;

            if (item1 == null || item2 == null)
                return;

            int tempPos;

            //oba z normalnej mapy.
            if (items.Contains(item1) && items.Contains(item2))
            {
                // Positions are exchanged, then the names are switched so item1 is the field now
                // further left and the shift below runs over the fields between them.
                tempPos = item1.Pos;
                item1.Pos = item2.Pos;
                item2.Pos = tempPos;

                if (item2.Pos < item1.Pos)
                {
                    Item temp = item1;
                    item1 = item2;
                    item2 = temp;
                }

                OrderFromSmallestPos();
                // When sizes differ, each field after item1 up to and including item2 in sorted
                // order has its Pos changed by item2.Size minus item1.Size, and the list is sorted
                // again.
                if (item1.Size != item2.Size)
                {
                    int sizeDifference = item2.Size - item1.Size;
                    int startFrom = items.IndexOf(item1) + 1;
                    int endIn = items.IndexOf(item2);
                    for (int i = startFrom; i <= endIn; i++)
                        items[i].Pos += sizeDifference;
                }

                OrderFromSmallestPos();
                if (Changed != null)
                    Changed(this, null);

                OnChanged(null);

                return;
            }

            //oba z zasypanych.
            //Sprawdzanie jaki element ma pierwszy indeks. Zamiana miejscami.
            if (trashItems.Contains(item1) && trashItems.Contains(item2))
            {
                // Same steps as the canvas case, applied to Trash and sorted with
                // OrderTrashFromSmallestPos.
                tempPos = item1.Pos;
                item1.Pos = item2.Pos;
                item2.Pos = tempPos;

                if (item2.Pos < item1.Pos)
                {
                    Item temp = item1;
                    item1 = item2;
                    item2 = temp;
                }

                OrderTrashFromSmallestPos();
                if (item1.Size != item2.Size)
                {
                    int sizeDifference = item2.Size - item1.Size;
                    int startFrom = trashItems.IndexOf(item1) + 1;
                    int endIn = trashItems.IndexOf(item2);
                    for (int i = startFrom; i <= endIn; i++)
                        trashItems[i].Pos += sizeDifference;
                }

                OrderTrashFromSmallestPos();
                if (Changed != null)
                    Changed(this, null);

                OnChanged(null);

                return;
            }

            // From here one field is in Trash and one on the canvas, and renaming makes item1 the
            // trashed one; both must be in one of the two lists for the IndexOf calls below to
            // find them.
            if (trashItems.Contains(item2))
            {
                Item temp = item2;
                item2 = item1;
                item1 = temp;
            }

            //jeden z normalnej mapy, drugi z zasypanych.
            tempPos = item1.Pos;
            item1.Pos = item2.Pos;
            item2.Pos = tempPos;

            // Each field takes the other's slot and position, so the canvas field goes to Trash
            // and the trashed field onto the canvas, with no resize or compaction.
            trashItems[trashItems.IndexOf(item1)] = item2;
            items[items.IndexOf(item2)] = item1;

            OrderFromSmallestPos();
            OrderTrashFromSmallestPos();
            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
        }
        /// <summary>Przesuwa element na wskazaną nową pozycję.</summary>
        /// <param name="pos">Oznacza nową pozycję.</param>
        /// <param name="movingItem">Wskazuje element, który przesuwamy.</param>
        public void Move(int pos, Item movingItem)
        {
            int index;

            // The moving field is taken out of whichever list holds it; when it came from the
            // canvas, the fields after it shift left by its size to close the gap.
            if (items.Contains(movingItem))
            {
                int movingIndex = items.IndexOf(movingItem);
                items.Remove(movingItem);
                for (int until = movingIndex; until < items.Count; until++)
                    items[until].Pos -= movingItem.Size;
            }
            else if (trashItems.Contains(movingItem))
                trashItems.Remove(movingItem);

            // The field goes before the first field whose Pos is at least pos, taking that field's
            // position; if none qualifies it goes at the end with pos as given.
            int insertPos = items.Count;
            for (index = 0; index < items.Count; index++)
            {
                Item item = items[index];
                if (pos <= item.Pos)
                {
                    insertPos = index;
                    pos = item.Pos;
                    break;
                }
            }

            movingItem.Pos = pos;
            items.Insert(insertPos, movingItem);
            // Fields after the inserted one shift right by its size. Example: A at 0 (size 2), B
            // at 2 and C at 3 (size 1 each); moving C to 1 removes C, finds B at 2, inserts C
            // there at 2 and moves B to 3, giving A, C, B.
            for (int until = insertPos + 1; until < items.Count; until++)
                items[until].Pos += movingItem.Size;

            OrderFromSmallestPos();
            // Compacting afterwards closes any gaps and refits the canvas length, which can also
            // send fields past maxSize to Trash.
            RefreshSizeAndItemsPos();

            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
        }
        /// <summary>
        /// The base conversion returns null for any input; virtual so a derived mapping can supply
        /// one.
        /// </summary>
        public virtual object Convert(object input)
        {
            return null;
        }
        /// <summary>Zwraca pozycję i szerokość wskazanego elementu; pozycja -1 gdy element nie istnieje.</summary>
        /// <param name="item">Wskazuje element.</param>
        /// <param name="pos">Przez referencję wartość pozycji elementu.</param>
        /// <param name="size">Przez referencję wartość szerokości elementu.</param>
        public void GetItemPosSize(string item, out int pos, out int size)
        {
            // Example: an unknown title leaves pos at -1 and size at 0; otherwise the first canvas
            // field with that title is reported.
            pos = -1;
            size = 0;

            int index = IndexOfItem(item);
            if (index == -1)
                return;

            pos = items[index].Pos;
            size = items[index].Size;
        }
        /// <summary>Ustawia konkretne pozycje dla elementu na kanwie.</summary>
        /// <param name="item">Wskazuje element.</param>
        /// <param name="pos">Oznacza nowa pozycja elementu.</param>
        /// <param name="size">Oznacza nową szerokość elementu.</param>
        /// <returns>Wartość <see langword="false"/> gdy podany element nie może przyjąć wskazanych pozycji.</returns>
        public bool SetItemPosSize(string item, int pos, int size)
        {
            // Fields are looked up by title, so only the first field with a given title can be
            // changed here.
            int index = IndexOfItem(item);
            if (index == -1)
                return false;

            ///Szuka takiego obszaru na mapie gdzie można umieścić dany element.
            GetEmptyPlaceBoundariesAroundItem(
                items[index],
                out int rangePos,
                out int rangeSize,
                pos);

            // Rejected when pos lies inside another field, which makes the range size 0, or when
            // the span would leave the free range; nothing changes then. Example: canvas 10,
            // target at 0, another field at 5 (size 2); for pos 1 the free range is 0 to 5, so
            // size 3 is accepted and size 5 refused.
            if (pos < rangePos || rangePos + rangeSize < pos + size)
                return false;

            items[index].Pos = pos;
            items[index].Size = size;

            OrderFromSmallestPos();
            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
            return true;
        }
        /// <summary>Sprawdza czy istnieje wskazany element.</summary>
        public bool Containts(string item)
        {
            // Title lookup over canvas fields only; Trash is not searched.
            int index = IndexOfItem(item);
            return index != -1;
        }
        /// <summary>Dodaje nowy element na koniec kanwy; jeżeli się nie mieści, trafia do <see cref="Trash"/>.</summary>
        /// <param name="newItem">Definiuje element kanwy.</param>
        /// <returns>Zawsze true.</returns>
        public bool Add(Item newItem)
        {
            // The new field is placed at the furthest end among canvas fields, or at 0 on an empty
            // canvas, and subscribed before being added.
            int nextPlace = 0;
            foreach (Item checkItem in items)
                if (nextPlace < checkItem.Pos + checkItem.Size)
                    nextPlace = checkItem.Pos + checkItem.Size;
            newItem.Pos = nextPlace;
            newItem.Changed += OnItemChanged;
            items.Add(newItem);

            // A field that would end past size is moved straight to Trash, which also compacts the
            // canvas; the return value is true either way.
            if (size < newItem.Pos + newItem.Size)
                InsertToTrash(items[items.Count - 1]);

            OrderFromSmallestPos();
            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
            return true;
        }
        /// <summary>Ustawia tytuły kolumn.</summary>
        public void SetTitle(int index, string title)
        {
            // Example: with 3 titles, SetTitle(5, x) adds empty titles at 3, 4 and 5 and then sets
            // index 5.
            for (int expand = columnTitles.Count; expand <= index; expand++)
                columnTitles.Add(string.Empty);

            columnTitles[index] = title;
        }
        /// <summary>Usuwa wskazany element z kanwy.</summary>
        /// <param name="dataItem">Wskazuje element.</param>
        public void Remove(string dataItem)
        {
            // Removes the first canvas field with this title and unsubscribes it; Trash is not
            // searched and positions and the canvas length are not refitted, so a gap may remain.
            int index = IndexOfItem(dataItem);
            if (index == -1)
                return;

            items[index].Changed -= OnItemChanged;
            items.RemoveAt(index);

            OrderFromSmallestPos();
            if (Changed != null)
                Changed(this, null);

            OnChanged(null);
        }
        /// <summary>Zdarzenie informujące o zmianie konkretnego pola na kanwie albo layoutu kanwy.
        /// <para>Alias na <see cref="Changed"/>.</para></summary>
        /// <param name="item">Wskazuje pole.</param>
        protected virtual void OnChanged(ItemInfo item)
        {

        }
        /// <summary>Przesuwa pola na kanwie jak najbliżej początku i dopasowuje <see cref="Size"/> do końca ostatniego pola w granicach <see cref="minSize"/> i <see cref="maxSize"/>.</summary>
        protected void RefreshSizeAndItemsPos()
        {
            // Each field, left to right, is tested at every candidate start from the last one that
            // could fit down to 0; whenever the free range around a candidate can hold it, Pos
            // becomes that range's start, so the final assignment comes from the lowest fitting
            // candidate and the field slides as far left as earlier fields allow. Example: canvas
            // 8 with A at 3 (size 2) and B at 6 (size 1) ends with A at 0 and B at 2.
            OrderFromSmallestPos();
            for (int i = 0; i < items.Count; i++)
            {
                Item currentItem = items[i];
                for (int z = size - currentItem.Size; 0 <= z; z--)
                {
                    GetEmptyPlaceBoundariesAroundItem(currentItem, out int toCheck, out int rangeCheck, z);
                    if (currentItem.Size <= rangeCheck)
                        currentItem.Pos = (ushort)toCheck;
                }
            }

            // The canvas length is refitted to the end of the last field, kept within minSize and
            // maxSize, or set to minSize with no fields; the write goes through the Size setter,
            // which moves overflowing fields to Trash and raises Changed.
            if (0 < items.Count)
            {
                Item last = items[items.Count - 1];
                if (last.Pos + last.Size < minSize)
                    Size = minSize;
                else if (maxSize < last.Pos + last.Size)
                    Size = maxSize;
                else
                    Size = (ushort)(last.Pos + last.Size);
            }
            else
                Size = minSize;

            OrderFromSmallestPos();
        }
        /// <summary>Funkcja zapisu do pliku.</summary>
        /// <param name="saveFile">Obiekt do zapisywania.</param>
        /// <param name="parent">Element nadrzędny.</param>
        public virtual void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            // Writes the scalars, then the canvas fields; Trash is written only when UseTrash is
            // set, and column titles reuse the field title tag.
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, tagSize, size.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, tagMinSize, minSize.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, tagMaxSize, maxSize.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, tagUseTrash, useTrash.ToString());

            XmlElement itemsList = saveFile.XmlDoc.CreateElement(tagListMapItems);
            foreach (Item item in items)
                PluginUtils.SavePlugin(tagClassMapItem, item, saveFile, itemsList);
            parent.AppendChild(itemsList);

            if (UseTrash)
            {
                XmlElement trash = saveFile.XmlDoc.CreateElement(tagListMapTrash);
                foreach (Item item in trashItems)
                    PluginUtils.SavePlugin(tagClassMapItem, item, saveFile, trash);
                parent.AppendChild(trash);
            }

            XmlElement columnTitlesList = saveFile.XmlDoc.CreateElement(tagListColumnTitles);
            foreach (string title in columnTitles)
                XmlUtils.AppendElement(saveFile.XmlDoc, columnTitlesList, tagItemTitle, title);
            parent.AppendChild(columnTitlesList);
        }
        /// <summary>Funkcja odczytu z pliku.</summary>
        /// <param name="loadFile">Obiekt do odczytywania.</param>
        /// <param name="parent">Element nadrzędny.</param>
        /// <returns><see langword="True"/> jak wczytywanie się powiodło.</returns>
        public virtual bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            // Old fields are unsubscribed and both field lists emptied before reading, so earlier
            // fields do not survive a load.
            foreach (Item item in items)
                item.Changed -= OnItemChanged;
            foreach (Item trashItem in trashItems)
                trashItem.Changed -= OnItemChanged;

            items.Clear();
            trashItems.Clear();

            // i counts recognised parts: the trash flag, size, minSize, maxSize and the field list
            // each add one per occurrence, while Trash and column titles add nothing, so the load
            // succeeds only with at least five. Example: output of Save has all five and returns
            // true; one missing its minSize tag gives four and returns false.
            int i = 0;
            foreach (XmlNode element in parent.ChildNodes)
            {
                bool tryUseTrash = false;
                if (XmlUtils.TryToLoadBool(element, tagUseTrash, ref tryUseTrash))
                {
                    useTrash = tryUseTrash;
                    i++;
                }

                int trySize = 1;
                if (XmlUtils.TryToLoadInt(element, tagSize, 1, int.MaxValue, ref trySize))
                {
                    // Sizes read here are stored directly, without the clamping of the Size
                    // property.
                    size = trySize;
                    i++;
                }

                int tryMinSize = 1;
                if (XmlUtils.TryToLoadInt(element, tagMinSize, 1, int.MaxValue, ref tryMinSize))
                {
                    minSize = tryMinSize;
                    i++;
                }

                int tryMaxSize = 1;
                if (XmlUtils.TryToLoadInt(element, tagMaxSize, 1, int.MaxValue, ref tryMaxSize))
                {
                    maxSize = tryMaxSize;
                    i++;
                }

                if (element.Name == tagListMapItems)
                {
                    foreach (XmlNode node in element.ChildNodes)
                    {
                        // Fields are created through the plugin loader with Item as the expected
                        // type; the first one that fails ends the load with false, leaving
                        // whatever was added so far.
                        if (PluginUtils.TryToLoadPlugin(tagClassMapItem, loadFile, node, typeof(Item), System.Reflection.Assembly.GetExecutingAssembly(), out IPlugin newItem))
                        {
                            (newItem as Item).Changed += OnItemChanged;
                            items.Add(newItem as Item);
                        }
                        else
                            return false;
                    }
                    i++;
                }
                if (element.Name == tagListMapTrash)
                {
                    foreach (XmlNode node in element.ChildNodes)
                    {
                        if (PluginUtils.TryToLoadPlugin(tagClassMapItem, loadFile, node, typeof(Item), System.Reflection.Assembly.GetExecutingAssembly(), out IPlugin newItem))
                        {
                            (newItem as Item).Changed += OnItemChanged;
                            trashItems.Add(newItem as Item);
                        }
                        else
                            return false;
                    }
                }

                if (element.Name == tagListColumnTitles)
                {
                    // Column titles are replaced only when their list is present; otherwise the
                    // existing titles stay.
                    columnTitles.Clear();
                    foreach (XmlNode colElement in element.ChildNodes)
                        columnTitles.Add(colElement.InnerText);
                }
            }

            OrderFromSmallestPos();
            return i >= 5;
        }
        /// <summary>Wyznacza wolny obszar kanwy wokół pozycji <paramref name="wishPos"/>, pomijając wskazany element.
        /// <para>Zwraca false, gdy pozycja jest zajęta przez inny element na kanwie.</para></summary>
        private bool GetEmptyPlaceBoundariesAroundItem(Item item, out int pos, out int size, int wishPos)
        {
            // Starts from the whole canvas, 0 up to size, and narrows it with each other field:
            // one covering wishPos empties the result and returns false, one ending at or before
            // wishPos moves the start to its end, and one starting at or after wishPos cuts the
            // end at its start. The field passed in is skipped, so its own current span counts as
            // free.
            pos = 0;
            size = this.size;
            int dif;

            foreach (Item paralell in items)
            {
                if (paralell == item)
                    continue;

                if (paralell.Pos <= wishPos && wishPos < paralell.Pos + paralell.Size)
                {
                    size = 0;
                    return false;
                }
                if (paralell.Pos <= wishPos && pos < paralell.Pos + paralell.Size)
                {
                    dif = paralell.Pos + paralell.Size - pos;
                    pos += dif;
                    size -= dif;
                }
                if (wishPos <= paralell.Pos && paralell.Pos < pos + size)
                {
                    dif = pos + size - paralell.Pos;
                    size -= dif;
                }
            }
            return true;
        }
        /// <summary>Sortuje elementy kanwy od najmniejszej pozycji na kanwie wyżej.</summary>
        protected void OrderFromSmallestPos()
        {
            // Selection sort into a new list: each pass picks the smallest Pos not yet taken, and
            // ties go to the field earlier in the list because only a strictly smaller Pos
            // replaces the candidate; the field is then replaced by the new list.
            AvaloniaList<Item> tempItems = new AvaloniaList<Item>();
            while (tempItems.Count != items.Count)
            {
                Item smallestPosItem = null;
                foreach (Item item in items)
                {
                    if (tempItems.Contains(item))
                        continue;
                    if (smallestPosItem == null)
                        smallestPosItem = item;
                    else if (item.Pos < smallestPosItem.Pos)
                        smallestPosItem = item;
                }
                tempItems.Add(smallestPosItem);
            }
            items = tempItems;
        }
        /// <summary>Sortuje elementy zasypane od najmniejszej pozycji na kanwie wyżej.</summary>
        protected void OrderTrashFromSmallestPos()
        {
            // Same sort for Trash; trashItems is likewise replaced, so Trash returns a new list
            // afterwards.
            AvaloniaList<Item> tempItems = new AvaloniaList<Item>();
            while (tempItems.Count != trashItems.Count)
            {
                Item smallestPosItem = null;
                foreach (Item item in trashItems)
                {
                    if (tempItems.Contains(item))
                        continue;
                    if (smallestPosItem == null)
                        smallestPosItem = item;
                    else if (item.Pos < smallestPosItem.Pos)
                        smallestPosItem = item;
                }
                tempItems.Add(smallestPosItem);
            }
            trashItems = tempItems;
        }
        /// <summary>
        /// Returns the index of the first canvas field with exactly this title, or -1; the string
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        private int IndexOfItem(string item)
        {
            for (int i = 0; i < items.Count; i++)
                if (items[i].Title == item)
                    return i;
            return -1;
        }
        /// <summary>
        /// Target of each subscribed field's Changed delegate; passes the changed field on through
        /// Changed and OnChanged, unlike layout changes, which pass null.
        /// </summary>
        private void OnItemChanged(ItemInfo item)
        {
            if (Changed != null)
                Changed(this, item);

            OnChanged(item);
        }

        #endregion

    }
}
