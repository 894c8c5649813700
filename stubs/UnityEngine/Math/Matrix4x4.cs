// Stand-in for UnityEngine's Matrix4x4 (the transform matrices the game builds for gizmos).
using System;
using N = System.Numerics;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        // Held in row-vector form (the transpose), so a * b here is _m of b times _m of a.
        N.Matrix4x4 _m;

        Matrix4x4(N.Matrix4x4 m)
        {
            _m = m;
        }

        public static Matrix4x4 identity => new Matrix4x4(N.Matrix4x4.Identity);

        public static Matrix4x4 Translate(Vector3 v) => new Matrix4x4(N.Matrix4x4.CreateTranslation(v.x, v.y, v.z));

        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4(N.Matrix4x4.CreateScale(v.x, v.y, v.z));

        public static Matrix4x4 Rotate(Quaternion q) =>
            new Matrix4x4(N.Matrix4x4.CreateFromQuaternion(new N.Quaternion(q.x, q.y, q.z, q.w)));

        // Applies b first, then a.
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b._m * a._m);
    }
}
