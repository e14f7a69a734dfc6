using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    public class MeshGenerator : IDisposable
    {
        /// <summary>
        /// Unity objects owned by this generator, destroyed when it is disposed.
        /// </summary>
        private readonly List<UnityEngine.Object> _managedResources = new List<UnityEngine.Object>();

        public MeshGenerator()
        {
        }

        /// <summary>
        /// Contains material settings to apply to grass blades procedurally.
        /// </summary>
        public struct MaterialSettings
        {
            public float VertexNormalStrength;
            public bool FlipNormals;
            public bool SpecularHighlights;
            public bool Translucency;
        }
        
        public void Dispose()
        {
            // Unity's overloaded equality makes already destroyed objects compare equal to null,
            // so they are skipped.
            foreach (var asset in _managedResources)
                if (asset != null)
                    UnityEngine.Object.DestroyImmediate(asset);

            // Emptying the list means a second Dispose has nothing left to destroy.
            _managedResources.Clear();
        }
    }
}
