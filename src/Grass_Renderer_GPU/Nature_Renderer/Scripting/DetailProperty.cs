/*
 * Defines detail properties that record changes through a shared dirty flag. Each setter compares
 * the new value with the stored one and calls SetDirty only when they differ. Every property also
 * reports whether a change needs the detail to be rebuilt; the noise spread, size and transform
 * kinds all report true.
 */
using System;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    public class DetailNoiseSpread : DetailProperty
    {
        private float _noiseSpread;

        public float NoiseSpread
        {
            get { return _noiseSpread; }
            set
            {
                // Assigning the value already stored leaves IsDirty unchanged. Setting 0.5 twice
                // marks the property dirty only once.
                if (value != _noiseSpread)
                {
                    _noiseSpread = value;
                    SetDirty();
                }
            }
        }

        public override bool RequiresRebuild
        {
            get { return true; }
        }

        public override void Dispose() { }
    }

    public abstract class DetailProperty : IDisposable, IDetailProperty
    {
        public abstract bool RequiresRebuild { get; }

        public bool IsDirty { get; protected set; }

        protected void SetDirty()
        {
            IsDirty = true;
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// An empty interface that only marks a type as a detail property.
    /// </summary>
    public interface IDetailProperty
    {
    }

    public partial class DetailSize : DetailProperty
    {
        private Vector3 _minScale;
        private Vector3 _maxScale;

        public Vector3 MinScale
        {
            get { return _minScale; }
            // Unity's Vector3 inequality treats nearly equal vectors as equal, so very small scale
            // changes don't mark the property dirty.
            set { if (value != _minScale) { _minScale = value; SetDirty(); } }
        }

        public Vector3 MaxScale
        {
            get { return _maxScale; }
            set { if (value != _maxScale) { _maxScale = value; SetDirty(); } }
        }

        public override bool RequiresRebuild
        {
            get { return true; }
        }

        public override void Dispose() { }
    }

    public partial class DetailTransform : DetailProperty
    {
        private Vector3 _offset;

        public Vector3 Offset
        {
            get { return _offset; }
            set { if (value != _offset) { _offset = value; SetDirty(); } }
        }

        public override bool RequiresRebuild
        {
            get { return true; }
        }

        private Quaternion _orientation;
        public Quaternion Orientation
        {
            // Orientation has no setter, so it never marks the property dirty.
            get { return _orientation; }
        }

        public override void Dispose() { }
    }
}
