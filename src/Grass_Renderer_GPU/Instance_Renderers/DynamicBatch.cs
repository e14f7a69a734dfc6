/*
 * Holds a batch's instance count and a flag marking its properties for update.
 */
using UnityEngine;

namespace BrisaFen.Rendering
{
    public class DynamicBatch
    {
        internal const int BatchSize = 1023;

        public int InstanceCount { get; }

        public bool PropertiesAreDirty { get; set; }
    }
}
