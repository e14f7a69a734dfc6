/*
 * Divides a terrain into a regular grid of square cells and creates or releases those cells on
 * demand. GetCellBounds turns a column pair into world bounds clipped at the terrain's edge, and
 * each new Cell reads its bounds through it. BuildAll fills every empty slot, while Stream builds
 * cells near any camera and disposes distant ones. Built cells live in a two-dimensional array
 * where null means not built, and BuiltCells walks that array. Dispose releases every built cell
 * once.
 */
using BrisaFen.Threading;
using BrisaFen.Memory;
using System.Collections.Generic;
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

        /// <summary>
        /// The cells by column X and Z, null where a cell is not built
        /// </summary>
        private readonly Cell[,] _cells;

        internal bool IsBuilding { get; private set; }

        internal Bounds LocalBounds { get; }

        internal bool IsDisposed { get { return _isDisposed; } }
        internal float CellSize { get { return _cellSize; } }
        /// <summary>
        /// A tile is a fifth of a cell, so a cell size of 50 gives tiles of 10.
        /// </summary>
        internal float TileSize { get { return _cellSize * 0.2f; } }

        internal IEnumerable<Cell> BuiltCells
        {
            get
            {
                // Enumerating a two-dimensional array visits every slot, and null slots are
                // skipped so only built cells are yielded.
                foreach (var cell in _cells)
                    if (cell != null) yield return cell;
            }
        }

        public Grid(ITerrainData terrain, float cellSize)
        {
            Terrain = terrain;
            _cellSize = cellSize;
            // Centring the box at half the size makes the local bounds run from zero to
            // terrain.Size.
            LocalBounds = new Bounds(terrain.Size * 0.5f, terrain.Size);
            // Rounding up gives a partial cell at the far edge. For example, a size of 100 with
            // cells of 30 gives 4 columns, the last only 10 wide.
            _cells = new Cell[Mathf.CeilToInt(terrain.Size.x / cellSize), Mathf.CeilToInt(terrain.Size.z / cellSize)];
        }

        /// <summary>
        /// The world bounds of the cell in column X and Z, cut off at the terrain's edge
        /// </summary>
        internal Bounds GetCellBounds(int x, int z)
        {
            var min = new Vector3(x * _cellSize, 0, z * _cellSize);
            // The far corner is clipped to the terrain. For x = 3 and a cell size of 30 on a
            // terrain of width 100, min is 90 and max is min(120, 100) = 100. Every cell spans the
            // terrain's full height.
            var max = new Vector3(Mathf.Min(min.x + _cellSize, LocalBounds.max.x), LocalBounds.max.y, Mathf.Min(min.z + _cellSize, LocalBounds.max.z));
            // Bounds are built in terrain-local space and then shifted by the terrain's position
            // into world space.
            return new Bounds(Terrain.Position + (min + max) * 0.5f, max - min);
        }

        internal void BuildAll()
        {
            // Only empty slots are built, so calling this again keeps existing cells and only
            // fills the gaps.
            for (var x = 0; x < _cells.GetLength(0); x++)
                for (var z = 0; z < _cells.GetLength(1); z++)
                    if (_cells[x, z] == null) _cells[x, z] = new Cell(this, x, z);
        }

        /// <summary>
        /// Builds the cells within streamInDistance of any camera and disposes the built cells farther than streamOutDistance from every camera
        /// </summary>
        internal void Stream(Vector3[] cameraPositions, float streamInDistance, float streamOutDistance)
        {
            for (var x = 0; x < _cells.GetLength(0); x++)
                for (var z = 0; z < _cells.GetLength(1); z++)
                {
                    var bounds = GetCellBounds(x, z);
                    var sqrDistance = float.MaxValue;
                    // The nearest camera decides. Squared distances are compared with squared
                    // radii, which avoids taking a square root.
                    foreach (var position in cameraPositions) sqrDistance = Mathf.Min(sqrDistance, bounds.SqrDistance(position));

                    // A cell between the two distances keeps its current state. When
                    // streamOutDistance is larger, cells don't flicker in and out at the edge.
                    if (_cells[x, z] == null && sqrDistance <= streamInDistance * streamInDistance)
                    {
                        _cells[x, z] = new Cell(this, x, z);
                    }
                    else if (_cells[x, z] != null && sqrDistance > streamOutDistance * streamOutDistance)
                    {
                        _cells[x, z].Dispose();
                        // Clearing the slot lets a later Stream or BuildAll build the cell again.
                        _cells[x, z] = null;
                    }
                }
        }

        public void Dispose()
        {
            // Repeated calls return at once, so cells are disposed only the first time.
            if (_isDisposed) return;
            _isDisposed = true;

            foreach (var cell in BuiltCells) cell.Dispose();
        }
    }
}
