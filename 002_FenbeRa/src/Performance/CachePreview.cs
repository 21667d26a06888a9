/*
 * Defines the contracts for building preview bitmaps of grouped items. A Storage supplies
 * ItemOfGroup entries, and each entry points to its Group and Item. Each entry also holds the
 * SKBitmap that GeneratePreview obtains from its Item.
 */
using SkiaSharp;
using System;

namespace FenbeRa.Performance
{
    public class CachePreview
    {
        public CachePreview() { }
        public interface Group
        {
            Int32 ItemsCount { get; }
        }
        public interface Item
        {
            SKBitmap PreviewImage(Int32 width, Int32 height);
        }
        public interface Storage
        {
            CachePreview.ItemOfGroup[] GetAllItemsForPreview();
        }
		public class ItemOfGroup
        {
            String groupName;
            String itemName;
            int groupIndex;
            int itemIndex;
            CachePreview.Group group;
            CachePreview.Item item;
			SKBitmap preview;

            /// <summary>
            /// Indexes start at -1 and references at null, marking an entry not yet tied to any
            /// group or item.
            /// </summary>
            public ItemOfGroup() {
                GroupName = String.Empty;
                ItemName = String.Empty;
                GroupIndex = -1;
                ItemIndex = -1;
                Group = null;
                Item = null;
                Preview = null;
            }
            public String GroupName { get => groupName; set => groupName = value; }
            public String ItemName { get => itemName; set => itemName = value; }
            public Int32 GroupIndex { get => groupIndex; set => groupIndex = value; }
            public Int32 ItemIndex { get => itemIndex; set => itemIndex = value; }
            public CachePreview.Group Group { get => group; set => group = value; }
            public CachePreview.Item Item { get => item; set => item = value; }
			public SKBitmap Preview { get => preview; set => preview = value; }

			/// <summary>
			/// Asks the Item to render at the requested size and replaces Preview with the result;
			/// Item is null after the default constructor, so it has to be assigned first.
			/// </summary>
			public void GeneratePreview(Int32 width, Int32 height) {
                Preview = Item.PreviewImage(width, height);
			}
        }
    }
}
