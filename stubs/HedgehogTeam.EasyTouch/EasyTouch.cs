// Stand-in for HedgehogTeam.EasyTouch's EasyTouch and Gesture: a scene component that turns each frame's touches into gesture events (one finger: touch, tap, drag; two: twist and pinch). It picks no objects.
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

    public class EasyTouch : MonoBehaviour
    {
        public delegate void GestureHandler(Gesture gesture);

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

        private static bool __enabled = true;

        private bool _dragging, _twisting, _pinching;
        private float _angle, _distance;

        public static void SetEnabled(bool enable) => __enabled = enable;

        /// <summary>
        /// Auto-selection, pickable layers and cameras only matter for object picking in EasyTouch.
        /// This stub never picks, so these calls have no effect.
        /// </summary>
        public static void SetEnableAutoSelect(bool enable) { }

        public static void Set3DPickableLayer(LayerMask mask) { }

        public static void AddCamera(Camera cam, bool guiCam) { }

        public static void RemoveCamera(Camera cam) { }

        // A new scene's recogniser starts with no subscribers from the last one.
        private void Awake()
        {
            On_TouchDown = On_TouchUp = On_SimpleTap = On_DragStart = On_Drag = On_DragEnd = On_Twist = On_TwistEnd = On_Pinch = On_PinchEnd = null;
            __enabled = true;
        }

        private void Update()
        {
            Touch[] touches = Input.touches;
            if (!__enabled) return;
            if (touches.Length == 1) OneFinger(touches[0]);
            else if (touches.Length == 2) TwoFingers(touches[0], touches[1]);
        }

        private void OneFinger(Touch touch)
        {
            var gesture = new Gesture { deltaPosition = touch.deltaPosition };
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    _dragging = false;
                    // TouchDown fires once, when the touch begins. In EasyTouch it repeats on
                    // every frame the finger stays down, and the start has its own event.
                    On_TouchDown?.Invoke(gesture);
                    break;
                case TouchPhase.Moved:
                    if (!_dragging) On_DragStart?.Invoke(gesture);
                    _dragging = true;
                    On_Drag?.Invoke(gesture);
                    break;
                case TouchPhase.Ended:
                    On_TouchUp?.Invoke(gesture);
                    // Any touch that ends without having moved counts as a simple tap, however
                    // long it was held. EasyTouch has no such rule: it reports long presses
                    // separately.
                    if (_dragging) On_DragEnd?.Invoke(gesture);
                    else On_SimpleTap?.Invoke(gesture);
                    _dragging = false;
                    break;
            }
        }

        // Twist: the turn of the line between the fingers (degrees, anticlockwise); pinch: the change of their distance (pixels).
        private void TwoFingers(Touch a, Touch b)
        {
            Vector2 between = b.position - a.position;
            float angle = Mathf.Atan2(between.y, between.x) * Mathf.Rad2Deg, distance = between.magnitude;
            if (a.phase == TouchPhase.Began || b.phase == TouchPhase.Began)
            {
                _twisting = _pinching = false;
            }
            else if (a.phase == TouchPhase.Ended || b.phase == TouchPhase.Ended)
            {
                if (_twisting) On_TwistEnd?.Invoke(new Gesture());
                if (_pinching) On_PinchEnd?.Invoke(new Gesture());
                _twisting = _pinching = false;
            }
            else
            {
                float twist = ((angle - _angle) % 360f + 540f) % 360f - 180f, pinch = distance - _distance;
                if (twist != 0f)
                {
                    _twisting = true;
                    On_Twist?.Invoke(new Gesture { twistAngle = twist });
                }
                if (pinch != 0f)
                {
                    _pinching = true;
                    On_Pinch?.Invoke(new Gesture { deltaPinch = pinch });
                }
            }
            _angle = angle;
            _distance = distance;
        }
    }
}
