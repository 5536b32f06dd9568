// Stand-in for Unity.Mathematics: the float3 vector the Splines stand-in returns, convertible to and from Vector3.
using UnityEngine;

namespace Unity.Mathematics
{
    /// <summary>
    /// Unlike the Unity.Mathematics float3, this stub has no arithmetic operators or swizzles.
    /// </summary>
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }
}
