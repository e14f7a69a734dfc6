using BrisaFen.Threading;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    internal class BuildScheduler
    {
        private readonly bool _enableThreads;

        /// <summary>
        /// When this is set, cells and tiles are reordered to build the ones
        /// near the camera first.
        /// </summary>
        public bool PrioritizeView { get; set; }
    }
}
