// Stand-in for UnityEngine's Matrix4x4 (the transform matrices the game builds for gizmos, and the AR device's poses).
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

        public Vector3 MultiplyPoint3x4(Vector3 point) => From(N.Vector3.Transform(new N.Vector3(point.x, point.y, point.z), _m));

        public Vector3 MultiplyVector(Vector3 vector) => From(N.Vector3.TransformNormal(new N.Vector3(vector.x, vector.y, vector.z), _m));

        static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }
}
