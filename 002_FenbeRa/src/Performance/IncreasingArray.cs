/*
 * Holds a growable array of T where Count tracks how many leading slots of Items are in use.
 * Single adds extend it by IncreasingSize slots, while bulk adds and appends extend it to exactly
 * the size needed. IncreaseMaxSizeTo does every resize by copying the used items into a new array.
 */
using System;

namespace FenbeRa.Performance
{
    public class IncreasingArray<T>
    {
        public IncreasingArray() : this(0) 
        {
        }

        public IncreasingArray(int initialSize = 0)
        {            
            // Zero keeps the field initializer's array of DefaultIncreaseSize (100) slots instead
            // of creating an empty one.
            if (initialSize == 0)
                return;

            items = new T[initialSize];
        }

        public int IncreasingSize { get => increasingSize; set => increasingSize = value; }
        public T[] Items { get => items; set => items = value; }
        /// <summary>
        /// Reads or writes slot Count - 1, so with Count 0 it throws.
        /// </summary>
        public T LastItem { get => Items[count - 1]; set => Items[count - 1] = value; }
        public int Count { get => count; set => count = value; }


        public void Clear()
        {
            // Only the count is reset; the backing array keeps its size and still references the
            // old items.
            count = 0;
        }

        public void Add(T newItem)
        {
            // When full, the array grows by IncreasingSize: with defaults, the 101st Add grows 100
            // slots to 200. IncreasingSize must be positive for this to make room.
            if (items.Length == count)
                IncreaseMaxSizeTo(items.Length + IncreasingSize);
        
            items[count++] = newItem;
        }

   
        public void Add(T[] array)
        {
            if (items.Length < count + array.Length)
                IncreaseMaxSizeTo(count + array.Length);

            Array.Copy(array, 0, items, count, array.Length);
            count += array.Length;
        }
        
        public void Add(T[] array, int offset, int useCount)
        {
            if (items.Length < count + useCount)
                IncreaseMaxSizeTo(count + useCount);

            Array.Copy(array, offset, items, count, useCount);
            count += useCount;
        }
        
        public T[] ToArray()
        {
            int rc = count;
            var rv = new T[rc];

            Array.Copy(items, 0, rv, 0, rc);
            return rv;
        }

        public void Append(IncreasingArray<T> ia2)
        {
            IncreaseMaxSizeTo(count + ia2.count);
            Array.Copy(ia2.items, 0, items, count, ia2.count);
            count += ia2.count;
        }

        public void Append(T[] array)
        {
            IncreaseMaxSizeTo(count + array.Length);
            Array.Copy(array, 0, items, count, array.Length);
            count += array.Length;
        }

        public void IncreaseMaxSizeTo(int newMaxSize)
        {
            if (newMaxSize <= items.Length)
                return;

            var tmp = new T[newMaxSize];
            Array.Copy(items, 0, tmp, 0, count);
            items = tmp;
        }

        #region Private

        public const int DefaultIncreaseSize = 100;
        int count;
        int increasingSize = DefaultIncreaseSize;
        T[] items = new T[DefaultIncreaseSize];

        #endregion Private
    }
}
