/*
 * Holds the last size values in a fixed array, overwriting the oldest on each Add once full.
 * Enumeration, ToString and Get read from the next write position, which after filling is the
 * oldest slot, so a full buffer reads from oldest to newest. The tokenizer reads buffers only when
 * they are full.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;

namespace ZALVAVIA.eValidator.Categorization.Utils
{
    class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly int _size;
        private readonly T[] _data;
        /// <summary>
        /// _start is the next slot to write, and _count stops growing at _size; for example, size 3
        /// after adding a, b, c, d holds [d, b, c] with _start 1 and enumerates b, c, d.
        /// </summary>
        private int _count, _start;

        public CircularBuffer(int size)
        {
            _size = size;
            _data = new T[size];
        }

        public void Add(T value)
        {
            _data[_start] = value;
            _start++;
            if (_start >= _size)
            {
                _start = 0;
            }
            if (_count < _size)
            {
                _count++;
            }
        }

        public T Get(int i)
        {
            if (i >= _count)
                throw new ArgumentOutOfRangeException();
            return _data[(_start + i) % _size];
        }

        public bool IsFull() => _count == _size;

        private IEnumerable<T> EnumerateValues()
        {
            int position = _start;
            for (int i = 0; i < _count; i++)
            {
                if (position >= _size)
                {
                    position = 0;
                }
                yield return _data[position];

                position++;
            }
        }

        public IEnumerator<T> GetEnumerator() => EnumerateValues().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            foreach (T val in EnumerateValues())
            {
                strBuilder.Append(val);
            }
            return strBuilder.ToString();
        }
    }
}
