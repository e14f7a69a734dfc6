/*
 * Defines a color property that never requires a rebuild and releases nothing.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    public class DetailColor : DetailProperty
    {
        public override bool RequiresRebuild
        {
            get { return false; }
        }

        public override void Dispose() { }
    }
}
