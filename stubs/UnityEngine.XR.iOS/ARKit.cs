// Stand-in for UnityEngine.XR.iOS' session and hit test types: a device held over one detected horizontal surface; a hit test follows the screen ray from the device's camera to it.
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
        ARHitTestResultTypeExistingPlane = 8,
    }

    public struct ARHitTestResult
    {
        public Matrix4x4 worldTransform;
        public string anchorIdentifier;
    }

    /// <summary>The tracked device, in tracking space (metres), over the surface it has found: a level 1.2 m by 0.8 m
    /// table (x by z) centred at the origin. The player and tests move it.</summary>
    public static class ARDevice
    {
        public static Vector3 Position;
        public static Quaternion Rotation;
        public static float FieldOfView;
        internal static readonly Vector2 SurfaceSize = new Vector2(1.2f, 0.8f);

        static ARDevice() => Reset();

        /// <summary>Held level 0.5 m above a 1.2 m by 0.8 m table and 0.6 m back from its middle (40 degrees down looks at it).</summary>
        public static void Reset()
        {
            Position = new Vector3(0f, 0.5f, -0.6f);
            Rotation = Quaternion.identity;
            FieldOfView = 60f;
        }
    }

    public class UnityARSessionNativeInterface
    {
        private static readonly UnityARSessionNativeInterface __session = new UnityARSessionNativeInterface();

        public static UnityARSessionNativeInterface GetARSessionNativeInterface() => __session;

        public Matrix4x4 GetCameraPose() => Matrix4x4.Translate(ARDevice.Position) * Matrix4x4.Rotate(ARDevice.Rotation);

        /// <summary>The device camera's vertical field of view in degrees; its aspect is the screen's.</summary>
        public float GetCameraFieldOfView() => ARDevice.FieldOfView;

        /// <summary>The ray through the viewport point (0..1 from the bottom left) meets the surface, or the list is empty.</summary>
        public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types)
        {
            var hits = new List<ARHitTestResult>();
            float tan = Mathf.Tan(ARDevice.FieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            Vector3 ray = ARDevice.Rotation * new Vector3(((float)point.x * 2f - 1f) * tan * aspect, ((float)point.y * 2f - 1f) * tan, 1f);
            float height = ARDevice.Position.y;
            if (ray.y >= 0f || height <= 0f) return hits;
            Vector3 hit = ARDevice.Position + ray * (height / -ray.y);
            if (Mathf.Abs(hit.x) <= ARDevice.SurfaceSize.x * 0.5f && Mathf.Abs(hit.z) <= ARDevice.SurfaceSize.y * 0.5f)
                hits.Add(new ARHitTestResult { worldTransform = Matrix4x4.Translate(hit), anchorIdentifier = "Surface" });
            return hits;
        }
    }

    public static class UnityARMatrixOps
    {
        public static Vector3 GetPosition(Matrix4x4 matrix) => matrix.MultiplyPoint3x4(Vector3.zero);

        public static Quaternion GetRotation(Matrix4x4 matrix) =>
            Quaternion.LookRotation(matrix.MultiplyVector(Vector3.forward), matrix.MultiplyVector(Vector3.up));
    }
}
