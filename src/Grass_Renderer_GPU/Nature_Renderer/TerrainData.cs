using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// The terrain that a grid of cells is built from.
    /// </summary>
    public interface ITerrainData
    {
        Vector3 Position { get; }

        Vector3 Size { get; }

        int DetailResolution { get; }

        int DetailLayerCount { get; }

        /// <summary>
        /// The densities of a rectangle of detail texels, indexed [z, x].
        /// </summary>
        int[,] GetDetailLayer(int x, int z, int width, int height, int layer);

        /// <summary>
        /// The height of the terrain at a world position, relative to the terrain's position.
        /// </summary>
        float SampleHeight(Vector3 worldPosition);
    }

    /// <summary>
    /// Reads the detail layers and heights of a Unity terrain.
    /// </summary>
    public class TerrainData : ITerrainData
    {
        private readonly Terrain _terrain;

        public TerrainData(Terrain terrain)
        {
            _terrain = terrain;
        }

        public Vector3 Position { get { return _terrain.transform.position; } }

        public Vector3 Size { get { return _terrain.terrainData.size; } }

        public int DetailResolution { get { return _terrain.terrainData.detailResolution; } }

        public int DetailLayerCount { get { return _terrain.terrainData.detailPrototypes.Length; } }

        public int[,] GetDetailLayer(int x, int z, int width, int height, int layer)
        {
            return _terrain.terrainData.GetDetailLayer(x, z, width, height, layer);
        }

        public float SampleHeight(Vector3 worldPosition)
        {
            return _terrain.SampleHeight(worldPosition);
        }
    }
}
