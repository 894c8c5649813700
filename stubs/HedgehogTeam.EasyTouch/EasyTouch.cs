// Stand-in for HedgehogTeam.EasyTouch's EasyTouch and Gesture: it holds its settings and subscribers; nothing recognises gestures yet, so no event fires.
using System.Collections.Generic;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public int fingerIndex;
        public Vector2 deltaPosition;
        public float twistAngle;
        public float deltaPinch;
        public GameObject pickedObject;
    }

    public static class EasyTouch
    {
        public delegate void GestureHandler(Gesture gesture);

        private static readonly List<Camera> __cameras = new List<Camera>();

#pragma warning disable CS0067 // nothing recognises gestures yet, so nothing raises these
        public static event GestureHandler On_TouchDown;
        public static event GestureHandler On_TouchUp;
        public static event GestureHandler On_SimpleTap;
        public static event GestureHandler On_DragStart;
        public static event GestureHandler On_Drag;
        public static event GestureHandler On_DragEnd;
        public static event GestureHandler On_Twist;
        public static event GestureHandler On_TwistEnd;
        public static event GestureHandler On_Pinch;
        public static event GestureHandler On_PinchEnd;
#pragma warning restore CS0067

        private static bool __enabled = true;
        private static bool __autoSelect = true;
        private static LayerMask __pickableLayers3D;

        public static void SetEnabled(bool enable) => __enabled = enable;

        public static void SetEnableAutoSelect(bool enable) => __autoSelect = enable;

        public static void Set3DPickableLayer(LayerMask mask) => __pickableLayers3D = mask;

        public static void AddCamera(Camera cam, bool guiCam)
        {
            if (!__cameras.Contains(cam)) __cameras.Add(cam);
        }

        public static void RemoveCamera(Camera cam) => __cameras.Remove(cam);
    }
}
