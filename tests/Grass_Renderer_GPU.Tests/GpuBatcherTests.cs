/*
 * Drives GpuBatcher<Vector3> with a camera and render settings, and checks what it hands to the
 * loaded "Nature Renderer" compute shader, whose dispatch record the test clears first. The batch
 * order is BeginBatch with a buffer count and total capacity, AddInstances per buffer, then
 * EndBatch. xUnit builds a new instance per test, so each test gets its own camera object and
 * batcher, and Dispose tears them down afterwards.
 */
using System;
using BrisaFen.Rendering;
using UnityEngine;
using Xunit;

namespace Grass_Renderer_GPU.Tests
{
    public class GpuBatcherTests : IDisposable
    {
        private readonly GameObject _cameraObject = new GameObject("Camera");
        private readonly Camera _camera;
        private readonly GpuBatcher<Vector3> _batcher = new GpuBatcher<Vector3>(12);
        private readonly RenderSettings _renderSettings = new RenderSettings { DetailRenderingDistance = 100 };

        public GpuBatcherTests()
        {
            _camera = _cameraObject.AddComponent<Camera>();
        }

        public void Dispose()
        {
            _batcher.Dispose();
            UnityEngine.Object.DestroyImmediate(_cameraObject);
        }

        [Fact]
        public void DispatchesThreeBuffersThroughTheKernelForFourWithTheDummyInTheFourthSlot()
        {
            // The counts 5 + 70 + 9 give the 84 passed as capacity to BeginBatch and expected from
            // Count.
            var buffers = new[] { new ComputeBuffer(5, 12), new ComputeBuffer(70, 12), new ComputeBuffer(9, 12) };
            var shader = Resources.Load<ComputeShader>("Nature Renderer");
            shader.Dispatches.Clear();

            _batcher.BeginBatch(3, 84, _camera, _renderSettings, null, null);
            foreach (var buffer in buffers) _batcher.AddInstances(buffer, buffer.count);
            _batcher.EndBatch();

            Assert.Equal(84, _batcher.Count);
            var dispatch = Assert.Single(shader.Dispatches);
            // Three buffers are expected to go out in a single dispatch of the four-slot kernel
            // with two thread groups.
            Assert.Equal(("AddInstances4", 2), (dispatch.Kernel, dispatch.ThreadGroupsX));
            for (var slot = 1; slot <= 3; slot++)
            {
                Assert.Same(buffers[slot - 1], dispatch.Buffers[Shader.PropertyToID("_Instances" + slot)]);
                Assert.Equal(buffers[slot - 1].count, dispatch.Ints[Shader.PropertyToID("_Count" + slot)]);
            }
            // The unused fourth slot still gets a buffer, but none of the three given ones, and
            // its count is 0.
            Assert.DoesNotContain(dispatch.Buffers[Shader.PropertyToID("_Instances4")], buffers);
            Assert.Equal(0, dispatch.Ints[Shader.PropertyToID("_Count4")]);
        }

        [Fact]
        public void RejectsAnOversizedCapacityMissingArgumentsAndCallsAfterDispose()
        {
            // 20000000 instances of the 12-byte stride the batcher was built with come to
            // 240000000 bytes.
            Assert.Throws<OutOfMemoryException>(() => _batcher.BeginBatch(1, 20000000, _camera, _renderSettings, null, null));
            Assert.Throws<ArgumentNullException>(() => _batcher.BeginBatch(1, 1, _camera, null, null, null));

            _batcher.BeginBatch(1, 1, _camera, _renderSettings, null, null);
            Assert.Throws<ArgumentNullException>(() => _batcher.AddInstances(null, 1));

            // After this, EndBatch on a batch that was begun must still fail, with
            // ObjectDisposedException.
            _batcher.Dispose();
            Assert.Throws<ObjectDisposedException>(() => _batcher.EndBatch());
        }
    }
}
