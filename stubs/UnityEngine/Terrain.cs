// A stand-in for the Unity engine, written for this project; not Unity's code.
// A flat terrain that keeps its painted detail layers, and the assets that it refers to.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        public float detailObjectDistance { get; set; } = 80;

        /// <summary>
        /// The stand-in terrain is flat: its height is 0 everywhere.
        /// </summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            return 0;
        }
    }

    public sealed class TerrainData : Object
    {
        private readonly Dictionary<int, int[,]> _detailLayers = new Dictionary<int, int[,]>();

        public Vector3 size { get; set; }

        public int detailResolution { get; private set; }

        public int detailResolutionPerPatch { get; private set; }

        public DetailPrototype[] detailPrototypes { get; set; } = new DetailPrototype[0];

        /// <summary>
        /// Sets the detail resolution and clears the painted detail layers.
        /// </summary>
        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            // Unlike Unity, which clamps both resolutions, this stub stores them as given.
            this.detailResolution = detailResolution;
            detailResolutionPerPatch = resolutionPerPatch;
            _detailLayers.Clear();
        }

        /// <summary>
        /// The densities of a rectangle of detail texels, indexed [z, x].
        /// </summary>
        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            var details = new int[height, width];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    details[y, x] = GetDetailLayer(layer)[yBase + y, xBase + x];
            return details;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            for (var y = 0; y < details.GetLength(0); y++)
                for (var x = 0; x < details.GetLength(1); x++)
                    GetDetailLayer(layer)[yBase + y, xBase + x] = details[y, x];
        }

        private int[,] GetDetailLayer(int layer)
        {
            if (!_detailLayers.TryGetValue(layer, out var details))
                _detailLayers.Add(layer, details = new int[detailResolution, detailResolution]);
            return details;
        }
    }

    public sealed class DetailPrototype
    {
        public Texture2D prototypeTexture { get; set; }
    }

    public sealed class Texture2D : Object
    {
        /// <summary>
        /// A blank texture: the stand-in keeps no pixels.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }

        public int anisoLevel { get; set; } = 1;

        public float mipMapBias { get; set; }
    }

    public class Material : Object
    {
    }
}
