// Stand-in for UnityEngine's Ray (an origin and a unit direction).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Ray
    {
        public Vector3 origin;
        Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 direction => _direction;

        public Vector3 GetPoint(float distance) => origin + _direction * distance;
    }
}
