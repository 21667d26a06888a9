/*
 * Wraps a growable array in which Items may be longer than Count and only the first Count slots
 * hold live values. Single adds grow capacity by IncreasingSize, while bulk adds grow it to
 * exactly the required size. Each growth copies the live part into a new array.
 */
namespace FenbeRa.Performance;

// should be faster then a List<Vector2>
public class IncreasingArray<T>
{
    public const int DefaultIncreaseSize = 100;
    int count;
    public IncreasingArray() : this(0)
    {

    }

    int increasingSize = DefaultIncreaseSize;
    public int IncreasingSize
    {
        get
        {
            return increasingSize;
        }
        set
        {
            increasingSize = value;
        }
    }

    T[] items = new T[DefaultIncreaseSize];
    public T[] Items
    {
        get
        {
            return items;
        }
        set
        {
            items = value;
        }
    }

    /// <summary>
    /// Needs Count above 0; otherwise index -1 throws.
    /// </summary>
    public T LastItem
    {
        get
        {
            return items[count - 1];
        }
        set
        {
            items[count - 1] = value;
        }
    }

    public int Count
    {
        get
        {
            return count;
        }

        set
        {
            count = value;
        }
    }

    /// <summary>
    /// A size of 0 keeps the default capacity of DefaultIncreaseSize slots.
    /// </summary>
    public IncreasingArray(int initialSize = 0)
    {
        if (initialSize == 0)
        {
            return;
        }
        items = new T[initialSize];
    }
    /// <summary>
    /// Only resets Count; the old elements remain in Items until later adds overwrite them.
    /// </summary>
    public void Clear()
    {
        count = 0;
    }
    public void Add(T newItem)
    {
        if (items.Length == count)
        {
            // With the defaults, a full 100-slot array grows to 200.
            IncreaseMaxSizeTo(items.Length + increasingSize);
        }

        items[count++] = newItem;
    }
    public void Add(T[] array)
    {
        if (items.Length < count + array.Length)
        {
            // Grows to exactly count + array.Length, so 100 live items plus 30 new ones make a
            // 130-slot array.
            IncreaseMaxSizeTo(count + array.Length);
        }

        Array.Copy(array, 0, items, count, array.Length);
        count += array.Length;
    }

    public void Add(T[] array, int offset, int useCount)
    {
        if (items.Length < count + useCount)
        {
            IncreaseMaxSizeTo(count + useCount);
        }

        Array.Copy(array, offset, items, count, useCount);
        count += useCount;
    }

    public T[] ToArray()
    {
        int laCount = count;

        T[] laCopy = new T[laCount];
        Array.Copy(items, 0, laCopy, 0, laCount);
        return laCopy;
    }

    /// <summary>
    /// Copies the first ia2.Count items of the other array after the live part.
    /// </summary>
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

    /// <summary>
    /// Never shrinks: a size at or below the current capacity returns without change.
    /// </summary>
    public void IncreaseMaxSizeTo(int newMaxSize)
    {
        if (newMaxSize <= items.Length)
        {
            return;
        }

        T[] laNewArray = new T[newMaxSize];
        Array.Copy(items, 0, laNewArray, 0, count);

        items = laNewArray;
    }
}
