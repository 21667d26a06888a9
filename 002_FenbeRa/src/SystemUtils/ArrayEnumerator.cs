/*
 * Implements IEnumerator over the front of an array. MoveNext moves an index forward and checks it
 * against the count, and Current guards each read with Arrays.IsInArrayRange.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FenbeRa.SystemUtils;

/// <summary>
/// Enumerates the first count items of an array.
/// </summary>
internal sealed class ArrayEnumerator<T> : IEnumerator<T>
{
    private int _count;
    private T[] _items;
    /// <summary>
    /// The index starts at -1 so that the first MoveNext lands on 0, and Reset puts it back here.
    /// </summary>
    private int _index = -1;

    public ArrayEnumerator(T[] items, int count)
    {
        _items = items;
        _count = count;
    }

    public T Current
    {
        get
        {
            if (Arrays.IsInArrayRange(_index, _items))
            {
                return _items[_index];
            }
            throw new IndexOutOfRangeException("Index " + _index.ToString() + " is out of range, count " + _count.ToString());
        }
    }

    object IEnumerator.Current => Current;

    public void Dispose()
    {
        _items = null;
        _count = 0;
    }

    public bool MoveNext()
    {
        _index++;
        // With a count of 3, calls return true for indexes 0, 1 and 2 and false at 3, and the
        // index keeps rising on later calls.
        return _index < _count;
    }

    public void Reset()
    {
        _index = -1;
    }
}
