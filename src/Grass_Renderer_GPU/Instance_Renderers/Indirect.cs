using BrisaFen.Memory;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Rendering
{
    /// <summary>
    /// Carries no data.
    /// </summary>
    public class AddBufferEventArgs
    {
        public AddBufferEventArgs()
        {
        }
    }

    /// <summary>
    /// Draws instances from compute buffers through indirect arguments.
    /// </summary>
    public class InstanceIndirectRenderer : IInstanceRenderer
    {
        /// <summary>
        /// Help class to wrap a ComputeBuffer with the instance count
        /// </summary>
        private struct CachedComputeBuffer
        {
            /// <summary>
            /// Count is stored next to the buffer because the buffer length can exceed the number
            /// of valid instances.
            /// </summary>
            public readonly ComputeBuffer Buffer;
            public readonly int Count;

            public CachedComputeBuffer(ComputeBuffer buffer, int count)
            {
                Buffer = buffer;
                Count = count;
            }
        }


        private readonly RenderSettings _renderSettings;

        /// <summary>
        /// The parameter for the DrawInstancedIndirect method
        /// </summary>
        private ComputeBuffer _argBuffer;

        /// <summary>
        /// The parameter for the DrawInstancedIndirect method for the split buffer
        /// </summary>
        private ComputeBuffer _argBufferSplit;

        private ComputeBuffer _positionBuffer;

        private Dictionary<ulong, ComputeBuffer> _bounds;

        /// <summary>
        /// SetFrame value
        /// </summary>
        private uint _frameCounter;

        private readonly uint _frameOffset;

        private object _lock = new object();
        
        private int _lockOwner;
        
        /// <summary>
        /// Constants naming the operation that takes _lock.
        /// </summary>
        internal class LockIDs
        {
            public const int Dispose = 1;
            public const int DirtyCache = 2;
            public const int Add = 3;
            public const int Remove = 4;
            public const int RemoveDisposed = 5;
            public const int Render = 6;
            public const int Finalize = 7;
            public const int AddDeferred = 8;
            public const int Batch = 9;
        }

        /// <summary>
        /// Maximum batch size that GPU can handle is 32 groups of instances per dispatch (a group being max 1000 instances).
        /// </summary>
        private int? _gpuBatchSize;

        /// <summary>
        /// Contains deferred add events for the renderer if it has no GPU buffers yet.
        /// </summary>
        private struct DeferredAdd
        {
            public int X;
            public int Z;
        }

        /// <summary>
        /// Total number of instances the renderer contains
        /// </summary>
        private int _totalInstanceCount;

        private int _totalBuffersAllocated;

        private int _totalBuffersReleased;

        private bool _isDisposed;

        private bool _isFinalizedOnMainThread;

        private bool _buffersAreDirty;

        private object _buffersAreDirtyLock = new object();

        #region IInstanceRenderer

        private bool _isInitialized;

        private bool _hasFence;

        private object _fence;
        
        /// <summary>
        /// Guarded by its own lock rather than _lock, so marking dirty does not wait on render
        /// work.
        /// </summary>
        public void SetDirty()
        {
            lock (_buffersAreDirtyLock)
            {
                _buffersAreDirty = true;
            }
        }

        /// <summary>
        /// Only stores the value; no work happens here.
        /// </summary>
        public void SetFrame(uint frame)
        {
            _frameCounter = frame;
        }

        /// <summary>
        /// Profiler hooks that do nothing.
        /// </summary>
        private void BeginProfilerSample(string name)
        {
            
        }

        private void EndProfilerSample()
        {
            
        }
        #endregion
    }
}
