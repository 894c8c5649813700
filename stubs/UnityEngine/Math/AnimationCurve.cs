// Stand-in for UnityEngine's AnimationCurve and Keyframe (hermite curve evaluation, clamped at both ends).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// Stays null until keys is set, so Evaluate then throws; in Unity a new curve starts
        /// empty.
        /// </summary>
        Keyframe[] _keys;

        /// <summary>
        /// Write-only here, while Unity's keys can also be read.
        /// </summary>
        public Keyframe[] keys
        {
            set
            {
                _keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            if (_keys.Length == 0)
                return 0f;
            Keyframe first = _keys[0], last = _keys[_keys.Length - 1];
            if (time <= first.time)
                return first.value;
            if (time >= last.time)
                return last.value;
            int i = 1;
            while (_keys[i].time < time)
                i++;
            Keyframe k0 = _keys[i - 1], k1 = _keys[i];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;
            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * k0.outTangent * dt + h01 * k1.value + h11 * k1.inTangent * dt;
        }
    }
}
