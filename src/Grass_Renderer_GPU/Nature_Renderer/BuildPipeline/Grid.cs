using BrisaFen.Threading;
using BrisaFen.Memory;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// A regular grid of cells.
    /// </summary>
    public class Grid
    {
        public readonly ITerrainData Terrain;

        private readonly float _cellSize;

        private bool _isDisposed;
        private readonly bool _enableThreads;

        internal bool IsBuilding { get; private set; }

        internal Bounds LocalBounds { get; }

        internal bool IsDisposed { get { return _isDisposed; } }
        internal float CellSize { get { return _cellSize; } }
        internal float TileSize { get { return _cellSize * 0.2f; } }
    }
}
