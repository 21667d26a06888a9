/*
 * Keeps the most recent Capacity items in a fixed ring buffer. Add writes at _tail and wraps it to
 * 0, and once the buffer is full each new item overwrites the oldest while Count stays at
 * Capacity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;

namespace FenbeRa.Performance
{
    public class QueueFixedArray<T> : IEnumerable<T>
    {
        private T[] _array = new T[1000];
        private int _count;
        private int _tail; // index of last inserted item.

        public QueueFixedArray()
        {
        }

        public int Count => _count;

        public int Capacity
        {
            get => _array.Length;

            set
            {
                // Resizing discards every held item rather than copying it.
                _array = new T[value];
                _count = 0;
                _tail = 0;
            }
        }

        public T this[int i]
        {
            get
            {
                if (i >= _count)
                    throw new IndexOutOfRangeException();

                // The oldest held item sits at _tail - _count, and i counts from it: with capacity
                // 4 and three adds, _tail is 3 and _count 3, so i = 1 maps to slot 1.
                var tmp = _array[MathUtils.SafeModulo(MathUtils.SafeModulo(_tail - _count, _array.Length) + i, _array.Length)];

                return tmp;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new ArrayEnumerator<T>(_array, _count);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Clear()
        {
            _array = new T[_array.Length];
            _count = 0;
            _tail = 0;
        }

        public void Add(T item)
        {
            _array[_tail] = item;
            _tail++;

            if (_tail == _array.Length)
                _tail = 0;

            _count++;

            if (_count > _array.Length)
                _count = _array.Length;
        }
    }
}
