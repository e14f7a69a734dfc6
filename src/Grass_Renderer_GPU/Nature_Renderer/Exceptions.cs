/*
 * Defines the exceptions raised for an invalid detail setup. Each overrides Message with a fixed
 * English text, so every instance reports the same message and none carries a custom one.
 */
using System;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Occurs when no mesh filter is attached to mesh renderer
    /// </summary>
    public class MeshFilterNullException : NullReferenceException
    {
        public override string Message
        {
            get { return "No Mesh Filter is attached to Mesh Renderer. Make sure that each Mesh Renderer has a Mesh Filter on the same Game Object."; }
        }
    }

    /// <summary>
    /// Occurs when mesh is null in mesh filter
    /// </summary>
    public class MeshNullException : NullReferenceException
    {
        public override string Message
        {
            get { return "No mesh is assigned to the Mesh Filter component."; }
        }
    }

    /// <summary>
    /// Occurs when sub-meshes contain different coloring methods
    /// </summary>
    public class MixedColorMethodException : Exception
    {
        public override string Message
        {
            get { return "Mesh contains multiple sub-meshes with different coloring methods. Ensure that each sub-mesh uses the same coloring method."; }
        }
    }

    /// <summary>
    /// Derives from Exception, not NullReferenceException, so a catch for null references won't
    /// take it.
    /// </summary>
    public class NoRendererInLodException : Exception
    {
        public override string Message
        {
            get { return "LOD does not contain any renderers. Make sure that each level has at least 1 renderer."; }
        }
    }

    /// <summary>
    /// One message covers both a missing prefab and a missing grass texture.
    /// </summary>
    public class PrefabNullException : NullReferenceException
    {
        public override string Message
        {
            get { return "No prefab or grass texture is selected"; }
        }
    }

    /// <summary>
    /// Derives from NullReferenceException like the mesh filter, mesh and prefab exceptions, so one
    /// catch for null references takes all four.
    /// </summary>
    public class RendererNullException : NullReferenceException
    {
        public override string Message
        {
            get { return "Renderer in LOD Group is null"; }
        }
    }
}
