using BrisaFen.Rendering;
using BrisaFen.Threading;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    public class Cell
    {
        private Bounds _worldBounds;

        /// <summary>
        /// Locked before the detail layer can be modified.
        /// </summary>
        public readonly object DetailLayersLock = new object();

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

        /// <summary>
        /// One detail layer for each detail layer of the terrain that has instances in this cell
        /// </summary>
        public List<DetailLayer> DetailLayers { get; private set; }

        /// <summary>
        /// Builds the cell in column X and Z of the grid: a detail texel of density d gives d instances spread
        /// inside that texel, at the terrain's height there.
        /// </summary>
        public Cell(Grid grid, int x, int z)
        {
            X = x;
            Z = z;
            _worldBounds = grid.GetCellBounds(x, z);

            var terrain = grid.Terrain;
            var origin = terrain.Position;
            var resolution = terrain.DetailResolution;
            var layerCount = terrain.DetailLayerCount;
            var texelSize = new Vector3(terrain.Size.x / resolution, 0, terrain.Size.z / resolution);
            var localMin = _worldBounds.min - origin;
            var localMax = _worldBounds.max - origin;
            var texelX = Mathf.RoundToInt(localMin.x / texelSize.x);
            var texelZ = Mathf.RoundToInt(localMin.z / texelSize.z);
            var width = Mathf.RoundToInt(localMax.x / texelSize.x) - texelX;
            var height = Mathf.RoundToInt(localMax.z / texelSize.z) - texelZ;

            var detailLayers = new List<DetailLayer>();
            for (var layer = 0; layer < layerCount; layer++)
            {
                var densities = terrain.GetDetailLayer(texelX, texelZ, width, height, layer);
                var positions = new List<Vector3>();
                for (var j = 0; j < height; j++)
                    for (var i = 0; i < width; i++)
                        for (var instance = 0; instance < densities[j, i]; instance++)
                        {
                            var seed = (((texelZ + j) * resolution + texelX + i) * layerCount + layer) * 256 + instance;
                            var hashX = new RandomHash(seed);
                            var hashZ = new RandomHash(seed + hashX.Value);
                            var position = origin + new Vector3((texelX + i + hashX.Value % 1000 * 0.001f) * texelSize.x, 0, (texelZ + j + hashZ.Value % 1000 * 0.001f) * texelSize.z);
                            position.y += terrain.SampleHeight(position);
                            positions.Add(position);
                        }

                if (positions.Count > 0) detailLayers.Add(new DetailLayer(layer, positions.ToArray()));
            }

            lock (DetailLayersLock) DetailLayers = detailLayers;
        }

        /// <summary>
        /// Disposes the cell's detail layers
        /// </summary>
        public void Dispose()
        {
            lock (DetailLayersLock)
            {
                _isDisposed = true;
                foreach (var detailLayer in DetailLayers) detailLayer.Dispose();
            }
        }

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
