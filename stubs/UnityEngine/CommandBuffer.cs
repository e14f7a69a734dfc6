// A stand-in for the Unity engine, written for this project; not Unity's code.
// A command buffer records the compute commands that it is given and plays them when it is executed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null
    }

    public sealed class CommandBuffer : IDisposable
    {
        private readonly List<Action> _commands = new List<Action>();

        public string name { get; set; }

        public void SetComputeBufferParam(ComputeShader computeShader, int kernelIndex, int nameID, ComputeBuffer buffer)
        {
            _commands.Add(() => computeShader.SetBuffer(kernelIndex, nameID, buffer));
        }

        public void SetComputeIntParam(ComputeShader computeShader, int nameID, int val)
        {
            _commands.Add(() => computeShader.SetInt(nameID, val));
        }

        public void SetComputeFloatParam(ComputeShader computeShader, int nameID, float val)
        {
            _commands.Add(() => computeShader.SetFloat(nameID, val));
        }

        public void SetComputeVectorParam(ComputeShader computeShader, int nameID, Vector4 val)
        {
            _commands.Add(() => computeShader.SetVector(nameID, val));
        }

        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            _commands.Add(() => computeShader.Dispatch(kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ));
        }

        public void Clear()
        {
            _commands.Clear();
        }

        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Execution replays the recorded calls as ordinary ComputeShader setters and Dispatch, so
        /// results land in that shader's Dispatches list. In Unity the commands go to the GPU.
        /// </summary>
        internal void Execute()
        {
            foreach (var command in _commands) command();
        }
    }
}
