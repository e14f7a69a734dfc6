using System;
using System.Collections.Generic;

namespace BrisaFen.Memory
{
    /// <summary>
    /// A pool of arrays: a freed array is given out again to the next caller that asks for its type and length.
    /// </summary>
    public class MemoryPool
    {
        public static readonly MemoryPool Shared = new MemoryPool();

        private readonly object _lock = new object();

        private readonly Dictionary<(Type, int), Stack<Array>> _freeArrays = new Dictionary<(Type, int), Stack<Array>>();

        /// <summary>
        /// Returns an array of exactly the given length.
        /// </summary>
        /// <param name="length">The length of the array</param>
        /// <param name="threadSafe">The pool is locked whatever this is set to</param>
        /// <param name="clear">Whether an array that is given out again is cleared first</param>
        public T[] AllocArray<T>(int length, bool threadSafe, bool clear)
        {
            lock (_lock)
            {
                if (_freeArrays.TryGetValue((typeof(T), length), out var arrays) && arrays.Count > 0)
                {
                    var array = (T[]) arrays.Pop();
                    if (clear) Array.Clear(array, 0, array.Length);
                    return array;
                }
            }

            return new T[length];
        }

        /// <summary>
        /// Returns an array to the pool.
        /// </summary>
        public void Free<T>(T[] array)
        {
            lock (_lock)
            {
                if (!_freeArrays.TryGetValue((typeof(T), array.Length), out var arrays))
                    _freeArrays.Add((typeof(T), array.Length), arrays = new Stack<Array>());
                arrays.Push(array);
            }
        }
    }
}
