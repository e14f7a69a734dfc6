/*
 * Implements IInstanceRenderer with SetFrame, SetDirty and both profiler sample hooks as empty
 * bodies, so any of them may be called at any time without effect, and no code here assigns its
 * fields.
 */
using BrisaFen.Rendering.Nature;
using UnityEngine;

namespace BrisaFen.Rendering
{
    public class InstanceRenderer : IInstanceRenderer
    {
        private const int _batchSize = DynamicBatch.BatchSize;

        private Nature.TerrainData _dynamicBatcher;
        private readonly RenderSettings _renderSettings;
        private bool[] _temp;
        private bool _isDisposed;

        public void SetFrame(uint frame)
        {
        }

        public void SetDirty()
        {
        }

        private void BeginProfilerSample(string name)
        {
        }

        private void EndProfilerSample()
        {
        }
    }
}
