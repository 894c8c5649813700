// Stand-in for UnityEngine.XR.iOS' hit test types: no plane is ever detected, so a hit test finds nothing.
using System.Collections.Generic;

namespace UnityEngine.XR.iOS
{
    public struct ARPoint
    {
        public double x;
        public double y;
    }

    public enum ARHitTestResultType : long
    {
        ARHitTestResultTypeFeaturePoint = 1,
        ARHitTestResultTypeEstimatedHorizontalPlane = 2,
        ARHitTestResultTypeExistingPlane = 8,
        ARHitTestResultTypeExistingPlaneUsingExtent = 16,
    }

    public struct ARHitTestResult
    {
        public Matrix4x4 worldTransform;
        public string anchorIdentifier;
    }

    public class UnityARSessionNativeInterface
    {
        private static readonly UnityARSessionNativeInterface __session = new UnityARSessionNativeInterface();

        public static UnityARSessionNativeInterface GetARSessionNativeInterface() => __session;

        public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types) => new List<ARHitTestResult>();
    }

    public static class UnityARMatrixOps
    {
        public static Vector3 GetPosition(Matrix4x4 matrix)
        {
            System.Numerics.Vector3 t = Numerics(matrix).Translation;
            return new Vector3(t.X, t.Y, t.Z);
        }

        public static Quaternion GetRotation(Matrix4x4 matrix)
        {
            System.Numerics.Matrix4x4 m = Numerics(matrix);
            var forward = new Vector3(m.M31, m.M32, m.M33);
            var up = new Vector3(m.M21, m.M22, m.M23);
            return Quaternion.LookRotation(forward, up);
        }

        // Matrix4x4 keeps a System.Numerics matrix (row-vector form) as its only field.
        private static System.Numerics.Matrix4x4 Numerics(Matrix4x4 matrix) =>
            System.Runtime.CompilerServices.Unsafe.As<Matrix4x4, System.Numerics.Matrix4x4>(ref matrix);
    }
}
