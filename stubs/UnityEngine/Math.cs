// A stand-in for the Unity engine, written for this project; not Unity's code.
// The vector and bounds arithmetic that the project uses.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector4(Vector2 v)
        {
            return new Vector4(v.x, v.y, 0, 0);
        }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        /// <summary>
        /// Compares exactly, component by component. Unity's == treats vectors whose difference is
        /// tiny as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.Equals(b); }
        public static bool operator !=(Vector3 a, Vector3 b) { return !a.Equals(b); }

        public static implicit operator Vector4(Vector3 v)
        {
            return new Vector4(v.x, v.y, v.z, 0);
        }

        public bool Equals(Vector3 other) { return x == other.x && y == other.y && z == other.z; }
        public override bool Equals(object obj) { return obj is Vector3 other && Equals(other); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    /// <summary>
    /// Empty in this stub. Unity's Quaternion has x, y, z and w components and rotation methods.
    /// </summary>
    public struct Quaternion
    {
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            min = center - size * 0.5f;
            max = center + size * 0.5f;
        }

        public Vector3 min { get; private set; }
        public Vector3 max { get; private set; }

        public void Encapsulate(Vector3 point)
        {
            min = new Vector3(Math.Min(min.x, point.x), Math.Min(min.y, point.y), Math.Min(min.z, point.z));
            max = new Vector3(Math.Max(max.x, point.x), Math.Max(max.y, point.y), Math.Max(max.z, point.z));
        }

        /// <summary>
        /// The squared distance from the point to the closest point of the bounds (0 inside).
        /// </summary>
        public float SqrDistance(Vector3 point)
        {
            var dx = Math.Max(0, Math.Max(min.x - point.x, point.x - max.x));
            var dy = Math.Max(0, Math.Max(min.y - point.y, point.y - max.y));
            var dz = Math.Max(0, Math.Max(min.z - point.z, point.z - max.z));
            return dx * dx + dy * dy + dz * dz;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static int Abs(int value) { return Math.Abs(value); }
        public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }
        public static int CeilToInt(float value) { return (int) MathF.Ceiling(value); }
        public static int RoundToInt(float value) { return (int) MathF.Round(value); }
    }
}
