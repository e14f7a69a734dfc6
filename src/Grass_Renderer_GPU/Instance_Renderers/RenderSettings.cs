using UnityEngine;

namespace BrisaFen.Rendering
{
    public class RenderSettings
    {
        /// <summary>
        /// How far the detail should be rendered in unity terrain units
        /// </summary>
        public float DetailRenderingDistance;

        /// <summary>
        /// The amount of overall detail (set > 1 for better performance, but less quality)
        /// </summary>
        public float ReduceDensityAmount;

        /// <summary>
        /// Whether to split shadows from geometry which increases performance if your detail acts as big blockers in the level
        /// </summary>
        public bool SplitShadows;

        /// <summary>
        /// How far the shadows should be rendered in unity terrain units
        /// </summary>
        public float ShadowDistance;
    }
}
