using BrisaFen.Memory;
using BrisaFen.Rendering;
using UnityEngine;
using UnityEngine.Rendering;

namespace BrisaFen.Rendering.Nature
{
    public partial class DetailLayer
    {
        /// <summary>
        /// Locked when the detail data can't be modified.
        /// </summary>
        public readonly object DataLock;

        /// <summary>
        /// Used to prevent a deadlock if the dispose function gets called from a builder.
        /// </summary>
        public int DataLockOwner;

        private Bounds _worldBounds;

        private readonly int _layerIndex;

        private bool _dataIsLocked;

        internal Bounds WorldBounds { get { return _worldBounds; } }

        internal bool IsDisposed { get; private set; }
        internal int InstanceCount { get; private set; }
        internal const int TileCount = 4;
        internal readonly bool IsCompressed;
        internal readonly bool RequiresCpuColor;

        /// <summary>
        /// The positions of the instances, a Vector3 each
        /// </summary>
        internal ComputeBuffer InstanceBuffer { get; private set; }

        internal class LockIDs
        {
            public const int Replace = 1;
            public const int Dispose = 2;
            public const int CopyBuffers = 3;
            public const int RemoveDisposed = 4;
            public const int AddDeferred = 5;
        }
        
        internal struct AddedBufferData
        {
            public int RendererId;
        }

        internal DetailLayer(int layerIndex, Vector3[] positions)
        {
            _layerIndex = layerIndex;
            InstanceCount = positions.Length;
            InstanceBuffer = new ComputeBuffer(positions.Length, 12);
            InstanceBuffer.SetData(positions);

            _worldBounds = new Bounds(positions[0], Vector3.zero);
            foreach (var position in positions) _worldBounds.Encapsulate(position);
        }

        ~DetailLayer()
        {
            if (!IsDisposed)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Releases the buffer of instances.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            InstanceBuffer.Dispose();
        }

        /// <summary>
        /// Use to make the data in this detail layer read-only.
        /// </summary>
        public void LockData()
        {
            _dataIsLocked = true;
        }
    }
}
