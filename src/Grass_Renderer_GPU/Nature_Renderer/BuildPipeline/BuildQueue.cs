using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    internal partial class BuildQueue : IEnumerable<BuildTask>
    {
        public void Dispose()
        {
            Clear();
        }
    }
}
