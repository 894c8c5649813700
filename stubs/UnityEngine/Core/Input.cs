// Stand-in for UnityEngine's Input, Touch, TouchPhase, KeyCode, DeviceOrientation and Gyroscope; the player sets this frame's input.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Ended, Canceled }

    public enum KeyCode { Escape = 27 }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public sealed class Gyroscope
    {
        public Quaternion attitude => Quaternion.identity;
    }

    public static class Input
    {
        private static Touch[] __touches = new Touch[0];
        private static readonly HashSet<KeyCode> __down = new HashSet<KeyCode>(), __up = new HashSet<KeyCode>();

        public static Touch[] touches => (Touch[])__touches.Clone();

        public static int touchCount => __touches.Length;

        public static bool GetKeyDown(KeyCode key) => __down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => __up.Contains(key);

        public static float GetAxis(string axisName) => 0f;

        public static Vector3 acceleration => Vector3.zero;

        public static Gyroscope gyro { get; } = new Gyroscope();

        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;

        /// <summary>Touches seen by the next frame (cleared after it).</summary>
        public static void SetTouches(params Touch[] touches) => __touches = touches ?? new Touch[0];

        /// <summary>Key pressed during the next frame (cleared after it).</summary>
        public static void SetKeyDown(KeyCode key) => __down.Add(key);

        /// <summary>Key released during the next frame (cleared after it).</summary>
        public static void SetKeyUp(KeyCode key) => __up.Add(key);

        internal static void EndFrame()
        {
            __touches = new Touch[0];
            __down.Clear();
            __up.Clear();
        }
    }
}
