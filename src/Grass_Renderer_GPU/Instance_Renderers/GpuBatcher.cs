using BrisaFen.Memory;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace BrisaFen.Rendering
{
    public partial class GpuBatcher<T> : IDisposable
        where T : struct
    {
        /// <summary>
        /// Cached stereo rendering mode; stays null when XRSettings or its stereoRenderingMode
        /// property cannot be found. Static fields of a generic class exist once per closed type,
        /// so each GpuBatcher&lt;T&gt; runs the search once.
        /// </summary>
        private static int? _stereoRenderingMode;
        private static bool _searchedForStereoRenderingModeProperty;
        /// <summary>
        /// Per-dimension limit on thread groups in one dispatch; Dispatch spreads larger counts
        /// over the y dimension.
        /// </summary>
        private const int _maximumThreadCount = 65535;

        /// <summary>
        /// The thread group size of the AddInstances kernels ([numthreads] in the compute shader)
        /// </summary>
        private const int _threadGroupSize = 64;

        private ComputeShader _computeShader;
        private readonly int _maxSizeInMb;
        private readonly int _maxSizeInBytes;
        private readonly ComputeBuffer _dummyBuffer;
        /// <summary>
        /// Pooled array of pending groups. Its length sets how many buffers go into one dispatch,
        /// and _groupIndex is the next free slot.
        /// </summary>
        private BatchAdd[] _groups;
        private int _groupIndex;
        private RenderSettings _renderSettings;
        private float? _splitDistance;
        private Vector3 _cameraPosition;
        private Vector3 _cameraDirection;
        private Vector2? _cullDistance;
        private readonly CommandBuffer _commandBuffer;

        /// <summary>
        /// The compute buffer that contains the result of the batch calculations
        /// </summary>
        public ComputeBuffer Result { get; private set; }

        /// <summary>
        /// The compute buffer that contains the split shadow result
        /// </summary>
        public ComputeBuffer ResultSplit { get; private set; }

        /// <summary>
        /// Total number of instances added since BeginBatch() and before EndBatch()
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// True when double buffer is used like in VR rendering
        /// </summary>
        public bool UseDoubleBuffer
        {
            get
            {
                // The type is looked up by reflection, so this runs even where the XR type is
                // absent; the outcome is cached after the first call.
                if (!_searchedForStereoRenderingModeProperty)
                {
                    Type xrSettingsType = null;
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    for (var i = 0; i < assemblies.Length; i++)
                    {
                        // An assembly that throws while being searched is skipped, and the search
                        // goes on with the next one.
                        try
                        {
                            xrSettingsType = assemblies[i].GetType("UnityEngine.XR.XRSettings", false);
                            if (xrSettingsType != null) break;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (xrSettingsType != null)
                    {
                        const BindingFlags binding = BindingFlags.Public | BindingFlags.Static;
                        var stereoRenderingModeProperty = xrSettingsType.GetProperty("stereoRenderingMode", binding);
                        // The enum value is stored as an int; only the number is compared below.
                        if (stereoRenderingModeProperty != null)
                            _stereoRenderingMode = (int) stereoRenderingModeProperty.GetValue(null);
                    }

                    // Set even when nothing was found, so a failed search is not repeated on every
                    // call.
                    _searchedForStereoRenderingModeProperty = true;
                }

                // Only mode value 2 counts as double buffering; a missing property means false.
                return _stereoRenderingMode.HasValue && _stereoRenderingMode.Value == 2;
            }
        }
        
        /// <summary>
        /// Contains data for the GPU to add instances to the main data pool
        /// </summary>
        public struct BatchAdd
        {
            public ComputeBuffer Instances;
            public int Count;
            public int DestinationOffset;
        }

        private bool _isDisposed = false;

        public GpuBatcher(int stride)
        {
            // A quarter of graphics memory, clamped to [128, 2048] MB. Example: 4096 MB gives 1024
            // MB, 256 MB gives 128 MB, 16384 MB gives 2048 MB.
            _maxSizeInMb = (int) Mathf.Min(Mathf.Max(128f, 0.25f * SystemInfo.graphicsMemorySize), 2048f);
            // A megabyte is taken as 1,000,000 bytes here.
            _maxSizeInBytes = _maxSizeInMb * 1000000;

            // Counter buffers start at 1024 elements and only grow in SetCapacity. Each counter is
            // reset so the shader appends from index zero.
            Result = new ComputeBuffer(1024, stride, ComputeBufferType.Counter);
            Result.SetCounterValue(0);
            ResultSplit = new ComputeBuffer(1024, stride, ComputeBufferType.Counter);
            ResultSplit.SetCounterValue(0);
            // One-element buffer bound to unused kernel slots, so every slot the kernel declares
            // has a buffer.
            _dummyBuffer = new ComputeBuffer(1, stride, ComputeBufferType.Default);

            _computeShader = Resources.Load<ComputeShader>("Nature Renderer");
            if (_computeShader == null) throw new Exception("Failed to load compute shader for Nature Renderer");

            _commandBuffer = new CommandBuffer {name = "GPU Batcher"};

            // Create references to all compute shader kernels
            ShaderKernel.useDoubleBuffer = _computeShader.FindKernel("UseDoubleBuffer");
            // Kernel indices live in static fields, and every constructor looks them up again from
            // the same shader.
            ShaderKernel.AddInstances1 = _computeShader.FindKernel("AddInstances1");
            ShaderKernel.AddInstances2 = _computeShader.FindKernel("AddInstances2");
            ShaderKernel.AddInstances4 = _computeShader.FindKernel("AddInstances4");
            ShaderKernel.AddInstances8 = _computeShader.FindKernel("AddInstances8");
            ShaderKernel.AddInstances16 = _computeShader.FindKernel("AddInstances16");
            ShaderKernel.AddInstances32 = _computeShader.FindKernel("AddInstances32");
            // Indexed by group count minus one, giving the smallest kernel that takes at least
            // that many buffers. Example: 3 groups use AddInstances4, 9 to 16 use AddInstances16.
            // The 32 entries match the clamp in BeginBatch.
            ShaderKernel.AddInstances = new[]
            {
                ShaderKernel.AddInstances1,
                ShaderKernel.AddInstances2,
                ShaderKernel.AddInstances4, ShaderKernel.AddInstances4,
                ShaderKernel.AddInstances8, ShaderKernel.AddInstances8, ShaderKernel.AddInstances8, ShaderKernel.AddInstances8,
                ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16,
                ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16, ShaderKernel.AddInstances16,
                ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32,
                ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32,
                ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32,
                ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32, ShaderKernel.AddInstances32
            };
        }

        public void Dispose()
        {
            // A second Dispose does nothing. The loaded compute shader is not released here.
            if (_isDisposed) return;
            _isDisposed = true;

            _commandBuffer.Dispose();
            Result.Dispose();
            ResultSplit.Dispose();
            _dummyBuffer.Dispose();
        }

        /// <summary>
        /// Set ComputeBuffer to be the source during vr rendering of ComputeShader based shaders
        /// </summary>
        /// <param name="argBuffer">Argument buffer used for DrawMeshLike commands</param>
        /// <param name="subMeshCount"></param>
        public void SetDoubleBuffer(ComputeBuffer argBuffer, int subMeshCount)
        {
            // Dispatched at once with one thread group per sub-mesh; it is not recorded in
            // _commandBuffer.
            _computeShader.SetBuffer(ShaderKernel.useDoubleBuffer, ShaderId.ArgBuffer, argBuffer);
            _computeShader.Dispatch(ShaderKernel.useDoubleBuffer, subMeshCount, 1, 1);
        }

        /// <summary>
        /// Reset internal count values and command buffer
        /// </summary>
        /// <param name="batchSize">The number of instance-sets you plan to add (values above 32 are clamped to 32)</param>
        /// <param name="capacity">The capacity of the result buffer</param>
        /// <param name="camera"></param>
        /// <param name="renderSettings"></param>
        /// <param name="splitDistance">Distance where instances will be batched in a separate buffer (null to disable)</param>
        /// <param name="cullDistance">
        /// Range for culling application in compute shader 
        /// (null to use settings from lod group, x for min, y for max)
        /// </param>
        public void BeginBatch(int batchSize, int capacity, Camera camera, RenderSettings renderSettings, float? splitDistance, Vector2? cullDistance)
        {
            if (_isDisposed) throw new ObjectDisposedException("GPU Batcher");

            // camera must not be null; its transform is read right away.
            _renderSettings = renderSettings ?? throw new ArgumentNullException(nameof(renderSettings));
            _cameraPosition = camera.transform.position;
            _cameraDirection = camera.transform.TransformDirection(Vector3.forward);
            _splitDistance = splitDistance;
            _cullDistance = cullDistance;

            // 32 is the most buffers one kernel takes. Larger batches still work, because
            // AddInstances dispatches each time the array fills.
            if (batchSize > 32) batchSize = 32;

            // Ensure source buffer has enough capacity
            SetCapacity(capacity);

            // Reset the main value
            Count = 0;
            // Counters restart at zero every batch, so results from the previous batch are
            // overwritten.
            Result.SetCounterValue(0);
            ResultSplit.SetCounterValue(0);

            // Allocate buffer for the different instance buffers and clear their data
            _groups = MemoryPool.Shared.AllocArray<BatchAdd>(batchSize, false, true);
            // The pooled array is returned in EndBatch, so every BeginBatch must be followed by
            // EndBatch before the next BeginBatch.
            _groupIndex = 0;

            // Clear buffer
            _commandBuffer.Clear();
        }

        /// <summary>
        /// Dispatches the remaining groups and executes the command buffer.
        /// This function must be called after all instances are added via the AddInstances() function, and
        /// must be called *before* camera rendering occurs.
        /// </summary>
        /// <returns>Always null</returns>
        public object EndBatch()
        {
            // Leftover groups are padded with the dummy buffer and a count of 0, so the kernel
            // reads nothing from the unused slots.
            if (_isDisposed) throw new ObjectDisposedException("GPU Batcher");

            // Dispatch remaining groups
            if (_groupIndex > 0)
            {
                // Fill the remainder of the groups with dummies
                for (var i = _groupIndex; i < _groups.Length; i++)
                    _groups[i] = new BatchAdd {Instances = _dummyBuffer, Count = 0};

                // Dispatch the batch compute shaders and release group array
                Dispatch(_groups);
            }
            // Returned to the pool whether or not anything was dispatched.
            MemoryPool.Shared.Free(_groups);

            // Execute command buffer
            Graphics.ExecuteCommandBuffer(_commandBuffer);

            // The Result buffers are only complete after the command buffer has run. Nothing is
            // returned.
            return null;
        }

        /// <summary>
        /// Adds a Compute Buffer with instances to the batch. Do not forget to call the EndBatch() function and retrieve the Result buffer.
        /// </summary>
        /// <param name="instances">Buffer with instances, must have same stride that was passed in the constructor.</param>
        /// <param name="count">The number of instances in the buffer.</param>
        public void AddInstances(ComputeBuffer instances, int count)
        {
            if (_isDisposed) throw new ObjectDisposedException("GPU Batcher");
            // Empty or negative counts are ignored before the null check, so a null buffer with
            // count 0 is accepted.
            if (count <= 0) return;
            // Slots fill in call order. A full array is dispatched and reused from slot 0.
            if (instances == null) throw new ArgumentNullException(nameof(instances));

            // Add instances to group array
            _groups[_groupIndex] = new BatchAdd {Instances = instances, Count = count};

            // Increment group index
            _groupIndex++;

            // If group is filled, dispatch
            if (_groupIndex == _groups.Length)
            {
                // The command buffer records the buffers bound at this point, so the array slots
                // can be overwritten afterwards.
                Dispatch(_groups);
                _groupIndex = 0;
            }
        }

        /// <summary>
        /// Ensures the size of the source buffer and command buffer
        /// </summary>
        /// <param name="count">The maximum amount of instances the buffer can hold</param>
        private void SetCapacity(int count)
        {
            // If buffer size is too small, increase it
            if (count > Result.count)
            {
                // Check if buffer size isn't too big
                var stride = Result.stride;
                // Grow only; a smaller capacity keeps the current buffers. Example: stride 12 with
                // a 2048 MB cap allows up to 170,666,666 instances.
                if (count * stride > _maxSizeInBytes)
                    throw new OutOfMemoryException($"Buffer can't be larger than {_maxSizeInMb} MB");

                // Both result buffers are recreated at the same size, so their contents and
                // counters start fresh.
                Result.Dispose();
                Result = new ComputeBuffer(count, stride, ComputeBufferType.Counter);
                Result.SetCounterValue(0);

                ResultSplit.Dispose();
                ResultSplit = new ComputeBuffer(count, stride, ComputeBufferType.Counter);
                ResultSplit.SetCounterValue(0);
            }
        }

        /// <summary>
        /// Adds the groups' instances to the result buffers, through the kernel that takes as many buffers
        /// </summary>
        private void Dispatch(BatchAdd[] groups)
        {
            // groups.Length must be 1 to 32. The bound slots are rounded up to a power of two,
            // e.g. 5 groups bind 8 slots, with slots 6 to 8 given the dummy.
            var kernel = ShaderKernel.AddInstances[groups.Length - 1];
            var slots = 1;
            while (slots < groups.Length) slots *= 2;

            var largestCount = 0;
            for (var i = 0; i < slots; i++)
            {
                // Padding slots carry count 0, so they add nothing to Count or largestCount.
                var group = i < groups.Length ? groups[i] : new BatchAdd {Instances = _dummyBuffer, Count = 0};
                _commandBuffer.SetComputeBufferParam(_computeShader, kernel, ShaderId.Instances[i], group.Instances);
                _commandBuffer.SetComputeIntParam(_computeShader, ShaderId.Count[i], group.Count);
                largestCount = Mathf.Max(largestCount, group.Count);
                // Count sums the input counts of dispatched groups, not the number of instances
                // the shader writes.
                Count += group.Count;
            }

            _commandBuffer.SetComputeBufferParam(_computeShader, kernel, ShaderId.Result, Result);
            _commandBuffer.SetComputeBufferParam(_computeShader, kernel, ShaderId.ResultSplit, ResultSplit);
            _commandBuffer.SetComputeVectorParam(_computeShader, ShaderId.CameraPosition, _cameraPosition);
            _commandBuffer.SetComputeVectorParam(_computeShader, ShaderId.CameraDirection, _cameraDirection);
            // No explicit range means cull from 0 up to the detail rendering distance.
            _commandBuffer.SetComputeVectorParam(_computeShader, ShaderId.CullDistance, _cullDistance ?? new Vector2(0, _renderSettings.DetailRenderingDistance));
            // No split distance means float.MaxValue, a distance no instance reaches.
            _commandBuffer.SetComputeFloatParam(_computeShader, ShaderId.SplitDistance, _splitDistance ?? float.MaxValue);
            _commandBuffer.SetComputeFloatParam(_computeShader, ShaderId.ReduceDensity, _renderSettings.ReduceDensityAmount);

            // Enough groups of 64 threads for the largest buffer. Example: 1000 instances need 16
            // groups.
            var threadGroups = (largestCount + _threadGroupSize - 1) / _threadGroupSize;
            // x is capped at 65535 and y is the rounded-up overflow. Example: 70000 groups
            // dispatch as 65535 × 2.
            _commandBuffer.DispatchCompute(_computeShader, kernel, Mathf.Min(threadGroups, _maximumThreadCount), (threadGroups + _maximumThreadCount - 1) / _maximumThreadCount, 1);
        }

        /// <summary>
        /// Names must match the compute shader's properties. Count[i] and Instances[i] name slot
        /// i+1.
        /// </summary>
        private static class ShaderId
        {
            public static readonly int ArgBuffer = Shader.PropertyToID("_ArgBuffer");
            public static readonly int CullDistance = Shader.PropertyToID("_CullDistance");
            public static readonly int SplitDistance = Shader.PropertyToID("_SplitDistance");
            public static readonly int CompressionRange = Shader.PropertyToID("_CompressionRange");
            public static readonly int CompressionBase = Shader.PropertyToID("_CompressionBase");
            public static readonly int ReduceDensity = Shader.PropertyToID("_ReduceDensity");
            public static readonly int CameraPosition = Shader.PropertyToID("_CameraPosition");
            public static readonly int CameraDirection = Shader.PropertyToID("_CameraDirection");
            public static readonly int Result = Shader.PropertyToID("_Result");
            public static readonly int ResultSplit = Shader.PropertyToID("_ResultSplit");

            public static readonly int[] Count = new[]
            {
                Shader.PropertyToID("_Count1"), Shader.PropertyToID("_Count2"), Shader.PropertyToID("_Count3"), Shader.PropertyToID("_Count4"),
                Shader.PropertyToID("_Count5"), Shader.PropertyToID("_Count6"), Shader.PropertyToID("_Count7"), Shader.PropertyToID("_Count8"),
                Shader.PropertyToID("_Count9"), Shader.PropertyToID("_Count10"), Shader.PropertyToID("_Count11"), Shader.PropertyToID("_Count12"),
                Shader.PropertyToID("_Count13"), Shader.PropertyToID("_Count14"), Shader.PropertyToID("_Count15"), Shader.PropertyToID("_Count16"),
                Shader.PropertyToID("_Count17"), Shader.PropertyToID("_Count18"), Shader.PropertyToID("_Count19"), Shader.PropertyToID("_Count20"),
                Shader.PropertyToID("_Count21"), Shader.PropertyToID("_Count22"), Shader.PropertyToID("_Count23"), Shader.PropertyToID("_Count24"),
                Shader.PropertyToID("_Count25"), Shader.PropertyToID("_Count26"), Shader.PropertyToID("_Count27"), Shader.PropertyToID("_Count28"),
                Shader.PropertyToID("_Count29"), Shader.PropertyToID("_Count30"), Shader.PropertyToID("_Count31"), Shader.PropertyToID("_Count32"),
            };

            public static readonly int[] Instances = new[]
            {
                Shader.PropertyToID("_Instances1"), Shader.PropertyToID("_Instances2"), Shader.PropertyToID("_Instances3"), Shader.PropertyToID("_Instances4"),
                Shader.PropertyToID("_Instances5"), Shader.PropertyToID("_Instances6"), Shader.PropertyToID("_Instances7"), Shader.PropertyToID("_Instances8"),
                Shader.PropertyToID("_Instances9"), Shader.PropertyToID("_Instances10"), Shader.PropertyToID("_Instances11"), Shader.PropertyToID("_Instances12"),
                Shader.PropertyToID("_Instances13"), Shader.PropertyToID("_Instances14"), Shader.PropertyToID("_Instances15"), Shader.PropertyToID("_Instances16"),
                Shader.PropertyToID("_Instances17"), Shader.PropertyToID("_Instances18"), Shader.PropertyToID("_Instances19"), Shader.PropertyToID("_Instances20"),
                Shader.PropertyToID("_Instances21"), Shader.PropertyToID("_Instances22"), Shader.PropertyToID("_Instances23"), Shader.PropertyToID("_Instances24"),
                Shader.PropertyToID("_Instances25"), Shader.PropertyToID("_Instances26"), Shader.PropertyToID("_Instances27"), Shader.PropertyToID("_Instances28"),
                Shader.PropertyToID("_Instances29"), Shader.PropertyToID("_Instances30"), Shader.PropertyToID("_Instances31"), Shader.PropertyToID("_Instances32"),
            };
        }

        /// <summary>
        /// Filled by the constructor and shared by every batcher of the same T.
        /// </summary>
        private static class ShaderKernel
        {
            public static int[] AddInstances;
            public static int AddInstances1;
            public static int AddInstances2;
            public static int AddInstances4;
            public static int AddInstances8;
            public static int AddInstances16;
            public static int AddInstances32;

            public static int useDoubleBuffer;
        }
    }
}
