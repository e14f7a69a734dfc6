/*
 * A build task whose Dispose releases nothing.
 */
using UnityEngine;
using System;

namespace BrisaFen.Rendering.Nature
{
    public class BuildTask : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
