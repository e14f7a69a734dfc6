/*
 * Keeps a list of build tasks that callers can enumerate in insertion order. Clearing or disposing
 * the queue disposes every queued task and then empties the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    internal partial class BuildQueue : IEnumerable<BuildTask>
    {
        private readonly List<BuildTask> _tasks = new List<BuildTask>();

        public IEnumerator<BuildTask> GetEnumerator()
        {
            return _tasks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Disposes the queued tasks and empties the queue.
        /// </summary>
        public void Clear()
        {
            foreach (var task in _tasks) task.Dispose();
            // Each task is disposed before the list is emptied, so no task leaves the queue
            // without being released.
            _tasks.Clear();
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
