// A stand-in for the Unity engine, written for this project; not Unity's code.
// GPU resources: buffers hold their data, and a compute shader keeps what it was given and what it was asked to
// dispatch, where a test can read it. No kernel runs: they run only on a GPU in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's buffer types exist here, and the constructor ignores the type it is
    /// given.
    /// </summary>
    public enum ComputeBufferType
    {
        Default,
        Counter
    }

    public sealed class ComputeBuffer : IDisposable
    {
        private byte[] _data;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default)
        {
        }

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            if (count <= 0 || stride <= 0) throw new ArgumentException("A compute buffer needs a count and a stride above 0");
            this.count = count;
            this.stride = stride;
            _data = new byte[count * stride];
        }

        public int count { get; }
        public int stride { get; }

        /// <summary>
        /// The counter is counted by kernels, which run only on a GPU: there is nothing to keep.
        /// </summary>
        public void SetCounterValue(uint counterValue)
        {
        }

        public void SetData<T>(T[] data) where T : struct
        {
            MemoryMarshal.AsBytes(data.AsSpan()).CopyTo(_data);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            var target = MemoryMarshal.AsBytes(data.AsSpan());
            _data.AsSpan(0, target.Length).CopyTo(target);
        }

        public bool IsValid()
        {
            return _data != null;
        }

        public void Dispose()
        {
            _data = null;
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                if (!_ids.TryGetValue(name, out var id)) _ids.Add(name, id = _ids.Count + 1);
                return id;
            }
        }
    }

    public sealed class ComputeShader : Object
    {
        private readonly List<string> _kernels = new List<string>();
        private readonly Dictionary<(int, int), ComputeBuffer> _buffers = new Dictionary<(int, int), ComputeBuffer>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();

        /// <summary>
        /// What the shader was asked to dispatch, oldest first, with what it had been given then.
        /// </summary>
        public readonly List<DispatchRecord> Dispatches = new List<DispatchRecord>();

        public sealed class DispatchRecord
        {
            public string Kernel;
            public int ThreadGroupsX;
            public int ThreadGroupsY;
            public int ThreadGroupsZ;
            public Dictionary<int, ComputeBuffer> Buffers = new Dictionary<int, ComputeBuffer>();
            public Dictionary<int, int> Ints;
            public Dictionary<int, float> Floats;
            public Dictionary<int, Vector4> Vectors;
        }

        internal ComputeShader(string source)
        {
            foreach (Match match in Regex.Matches(source, @"^\s*#pragma\s+kernel\s+(\w+)", RegexOptions.Multiline))
                _kernels.Add(match.Groups[1].Value);
        }

        public int FindKernel(string name)
        {
            var index = _kernels.IndexOf(name);
            if (index < 0) throw new ArgumentException("Kernel '" + name + "' not found", nameof(name));
            return index;
        }

        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer)
        {
            _buffers[(kernelIndex, nameID)] = buffer;
        }

        public void SetInt(int nameID, int value)
        {
            _ints[nameID] = value;
        }

        public void SetFloat(int nameID, float value)
        {
            _floats[nameID] = value;
        }

        public void SetVector(int nameID, Vector4 value)
        {
            _vectors[nameID] = value;
        }

        /// <summary>
        /// In Unity the kernel runs on the GPU. Here the call only appends a record, copying the
        /// int, float and vector values at that moment but keeping the buffers themselves by
        /// reference.
        /// </summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            var record = new DispatchRecord
            {
                Kernel = _kernels[kernelIndex],
                ThreadGroupsX = threadGroupsX,
                ThreadGroupsY = threadGroupsY,
                ThreadGroupsZ = threadGroupsZ,
                Ints = new Dictionary<int, int>(_ints),
                Floats = new Dictionary<int, float>(_floats),
                Vectors = new Dictionary<int, Vector4>(_vectors)
            };
            foreach (var buffer in _buffers)
                if (buffer.Key.Item1 == kernelIndex) record.Buffers.Add(buffer.Key.Item2, buffer.Value);
            Dispatches.Add(record);
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Loads Resources/[path].compute from the program's folder; null when there is no such file.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            lock (_loaded)
            {
                if (!_loaded.TryGetValue(path, out var loaded))
                {
                    var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".compute");
                    if (!File.Exists(file)) return null;
                    _loaded.Add(path, loaded = new ComputeShader(File.ReadAllText(file)) { name = path });
                }
                return loaded as T;
            }
        }
    }

    public static class Graphics
    {
        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
            buffer.Execute();
        }
    }
}
