using BrisaFen.Rendering;
using BrisaFen.Threading;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    public class Cell
    {
        private Bounds _worldBounds;

        /// <summary>
        /// Locked before the detail layer can be modified.
        /// </summary>
        public readonly object DetailLayersLock;

        /// <summary>
        /// Used to prevent a deadlock if the dispose function gets called from a detail layer.
        /// </summary>
        public int DetailLayersLockOwner;

        public override int GetHashCode()
        {
            int hash = 1430287;
            hash = hash * 7302013 ^ X.GetHashCode();
            hash = hash * 7302013 ^ Z.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Column X of this cell within the grid of cells
        /// </summary>
        public readonly int X;

        /// <summary>
        /// Column Z of this cell within the grid of cells
        /// </summary>
        public readonly int Z;

        private float _cachedDistanceToCenter;

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public bool IsBuilding { get; internal set; }

        public Bounds WorldBounds { get { return _worldBounds; } }
        public float WorldBoundsExtends { get; private set; }

        private bool _isDisposed;

        internal class LockIDs
        {
            public const int SetDetailLayers = 1;
            public const int Dispose = 2;
            public const int Clear = 3;
            public const int Move = 4;
            public const int RecalculateBounds = 5;
            public const int ReplaceDetailLayer = 6;
            public const int BuildDetailLayer = 7;
            public const int ValidateDetailLayers = 8;
            public const int ReplaceDetailLayersInRenderers = 9;
            public const int CellLodChanged = 10;
        }
    }
}
