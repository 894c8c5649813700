/*
 * Implements a three-component fixed-point vector with arithmetic, geometric helpers and
 * conversions to and from Unity's Vector3. The squared magnitude and the magnitude are cached in
 * the struct after the first read. Each component setter and Normalize clear those caches, so a
 * cached length is never read for changed components. Constructors start with empty caches. Static
 * helpers work on copies passed by value and return new vectors, except where a local copy is
 * edited through its setters, as in RotateXZRadians.
 */
using System;
using UnityEngine;

namespace JaldaFen
{
    public struct Fixed3
    {
        public static readonly Fixed3 zero = new Fixed3(Fixed.Zero, Fixed.Zero, Fixed.Zero);
        public static readonly Fixed3 one = new Fixed3(Fixed.One, Fixed.One, Fixed.One);
        public static readonly Fixed3 up = new Fixed3(Fixed.Zero, Fixed.One, Fixed.Zero);
        public static readonly Fixed3 down = new Fixed3(Fixed.Zero, -Fixed.One, Fixed.Zero);
        public static readonly Fixed3 left = new Fixed3(-Fixed.One, Fixed.Zero, Fixed.Zero);
        public static readonly Fixed3 right = new Fixed3(Fixed.One, Fixed.Zero, Fixed.Zero);
        public static readonly Fixed3 forward = new Fixed3(Fixed.Zero, Fixed.Zero, Fixed.One);
        public static readonly Fixed3 back = new Fixed3(Fixed.Zero, Fixed.Zero, -Fixed.One);

        /// <summary>
        /// Holds three components and an updated flag; a new instance starts at zero with updated
        /// false, and val copies the components in and out.
        /// </summary>
        public struct StoredVal
        {
            private Fixed x;
            private Fixed y;
            private Fixed z;
            public bool updated;

            public StoredVal(Fixed3 value)
            {
                x = y = z = Fixed.Zero;
                updated = false;
            }

            public Fixed3 val
            {
                get
                {
                    return new Fixed3(x, y, z);
                }
                set
                {
                    x = value.x;
                    y = value.y;
                    z = value.z;
                }
            }
        }

        private Fixed _x;
        private Fixed _y;
        private Fixed _z;
        /// <summary>
        /// These caches are Fixed.StoredVal, not the nested type above; their updated flags mark
        /// whether the stored value matches the current components.
        /// </summary>
        private Fixed.StoredVal _storedMag;
        private Fixed.StoredVal _storedSqrMag;

        public Fixed3(Fixed x, Fixed y, Fixed z)
        {
            _x = x;
            _y = y;
            _z = z;

            _storedMag = new Fixed.StoredVal(Fixed.Zero);
            _storedSqrMag = new Fixed.StoredVal(Fixed.Zero);
        }

        public Fixed3(Vector3 v)
        {
            _x = (Fixed)v.x;
            _y = (Fixed)v.y;
            _z = (Fixed)v.z;

            _storedMag = new Fixed.StoredVal(Fixed.Zero);
            _storedSqrMag = new Fixed.StoredVal(Fixed.Zero);
        }
        
        /// <summary>
        /// Must be called before any component changes, or magnitude and sqrMagnitude would return
        /// values for the old components.
        /// </summary>
        private void _FlushStored()
        {
            _storedMag.updated = false;
            _storedSqrMag.updated = false;
        }

        public Fixed x
        {
            get { return _x; }
            set { _FlushStored(); _x = value; }
        }

        public Fixed y
        {
            get { return _y; }
            set { _FlushStored(); _y = value; }
        }

        public Fixed z
        {
            get { return _z; }
            set { _FlushStored(); _z = value; }
        }

        public Fixed2 xz
        {
            get { return new Fixed2(_x, _z); }
            set
            {
                _FlushStored();
                _x = value.x;
                _z = value.y;
            }
        }

        public Fixed this[int index]
        {
            get
            {
                // An index other than 0, 1 or 2 reads as zero, and a write to such an index
                // changes nothing beyond clearing the caches.
                if (0 == index)
                {
                    return _x;
                }
                if (1 == index)
                {
                    return _y;
                }
                if (2 == index)
                {
                    return _z;
                }
                return Fixed.Zero;
            }
            set
            {
                _FlushStored();

                if (0 == index)
                {
                    _x = value;
                }
                if (1 == index)
                {
                    _y = value;
                }
                if (2 == index)
                {
                    _z = value;
                }
            }
        }

        public Fixed sqrMagnitude
        {
            get
            {
                // Computed once and then served from the cache until a component setter clears it.
                if (!_storedSqrMag.updated)
                {
                    Fixed sqrX = _x * _x;
                    Fixed sqrY = _y * _y;
                    Fixed sqrZ = _z * _z;

                    _storedSqrMag.val = sqrX + sqrY + sqrZ;
                    _storedSqrMag.updated = true;
                }

                return _storedSqrMag.val;
            }
        }

        public Fixed magnitude
        {
            get
            {
                if (!_storedMag.updated)
                {
                    // Built on sqrMagnitude, so that value is filled in and cached along the way.
                    _storedMag.val = Fixed.Sqrt(sqrMagnitude);
                    _storedMag.updated = true;
                }

                return _storedMag.val;
            }
        }

        public Fixed3 normalized
        {
            get
            {
                // Normalizes a copy, so the original vector is unchanged.
                Fixed3 result = this;
                result.Normalize();
                return result;
            }
        }

        public static Fixed3 Interpolate(FixedTweenType tweenType, Fixed3 from, Fixed3 to, Fixed time, Fixed duration)
        {
            // Each axis is tweened on its own with the same tween type, time and duration.
            Fixed resultX = FixedTween.Interpolate(tweenType, from.x, to.x, time, duration);
            Fixed resultY = FixedTween.Interpolate(tweenType, from.y, to.y, time, duration);
            Fixed resultZ = FixedTween.Interpolate(tweenType, from.z, to.z, time, duration);
            return new Fixed3(resultX, resultY, resultZ);
        }

        public static Fixed3 operator +(Fixed3 a, Fixed3 b)
        {
            // Addition goes through Fixed.FastAdd and scalar multiplication through Fixed.FastMul;
            // the other operators use Fixed's ordinary operators.
            return new Fixed3(Fixed.FastAdd(a._x, b._x), Fixed.FastAdd(a._y, b._y), Fixed.FastAdd(a._z, b._z));
        }

        public static Fixed3 operator -(Fixed3 a, Fixed3 b)
        {
            return new Fixed3(a._x - b._x, a._y - b._y, a._z - b._z);
        }

        public static Fixed3 operator -(Fixed3 a)
        {
            return new Fixed3(-a._x, -a._y, -a._z);
        }

        public static Fixed3 operator *(Fixed3 a, Fixed3 b)
        {
            // This is a component-wise product, not a dot or cross product; the Fixed3 division
            // below is component-wise too.
            return new Fixed3(a._x * b._x, a._y * b._y, a._z * b._z);
        }

        public static Fixed3 operator *(Fixed3 a, Fixed b)
        {
            return new Fixed3(Fixed.FastMul(a._x, b), Fixed.FastMul(a._y, b), Fixed.FastMul(a._z, b));
        }

        public static Fixed3 operator /(Fixed3 a, Fixed3 b)
        {
            return new Fixed3(a._x / b._x, a._y / b._y, a._z / b._z);
        }

        public static Fixed3 operator /(Fixed3 a, Fixed b)
        {
            return new Fixed3(a._x / b, a._y / b, a._z / b);
        }

        public static bool operator ==(Fixed3 a, Fixed3 b)
        {
            // Exact component comparison with no tolerance.
            return a._x == b._x && a._y == b._y && a._z == b._z;
        }

        public static bool operator !=(Fixed3 a, Fixed3 b)
        {
            return !(a == b);
        }

        public static explicit operator Fixed3(Vector3 value)
        {
            return new Fixed3(value);
        }

        /// <summary>
        /// Implicit, so a Fixed3 can be passed wherever a Vector3 is expected; going the other way
        /// needs an explicit cast.
        /// </summary>
        public static implicit operator Vector3(Fixed3 value)
        {
            return new Vector3((float)value._x, (float)value._y, (float)value._z);
        }

        public void Normalize()
        {
            // Clearing first makes magnitude recompute from the current components.
            _FlushStored();

            Fixed Mag = magnitude;
            // A zero vector is left unchanged. Otherwise, e.g. (3, 0, 4) has magnitude 5 and
            // becomes (0.6, 0, 0.8).
            if (Fixed.Zero != Mag)
            {
                _x /= Mag;
                _y /= Mag;
                _z /= Mag;
                // Cleared again because the cached values still describe the old length.
                _FlushStored();
            }
        }

        public static Fixed Distance(Fixed3 a, Fixed3 b)
        {
            Fixed xDiff = a._x - b._x;
            Fixed yDiff = a._y - b._y;
            Fixed zDiff = a._z - b._z;
            Fixed sqrDst = xDiff * xDiff + yDiff * yDiff + zDiff * zDiff;
            return Fixed.Sqrt(sqrDst);
        }

        public static Fixed3 Cross(Fixed3 a, Fixed3 b)
        {
            Fixed x = a._y * b._z - a._z * b._y;
            Fixed y = a._z * b._x - a._x * b._z;
            Fixed z = a._x * b._y - a._y * b._x;
            return new Fixed3(x, y, z);
        }

        public static Fixed Dot(Fixed3 a, Fixed3 b)
        {
            return a._x * b._x + a._y * b._y + a._z * b._z;
        }

        public static Fixed3 Reflect(Fixed3 f, Fixed3 normal)
        {
            Fixed3 unitNormal = normal.normalized;
            // Mirrors f across the plane with the given normal, e.g. f (1, -1, 0) and normal (0,
            // 2, 0): the unit normal is (0, 1, 0), the dot product is -1, and the result is (1, 1,
            // 0).
            return f - (unitNormal * Fixed.Two * Dot(f, unitNormal));
        }

        public static Fixed3 Lerp(Fixed3 a, Fixed3 b, Fixed delta)
        {
            // clamp delta
            Fixed clampedDelta = Fixed.Clamp01(delta);
            // For example, delta 1.5 is clamped to 1 and returns b.
            return (a * (Fixed.One - clampedDelta)) + (b * clampedDelta);
        }

        public static Fixed3 LerpUnclamped(Fixed3 a, Fixed3 b, Fixed delta)
        {
            // Deltas outside 0 to 1 extrapolate past a or b.
            return (a * (Fixed.One - delta)) + (b * delta);
        }

        public static Fixed3 ClampMagnitude(Fixed3 f, Fixed magnitude)
        {
            Fixed currentMag = f.magnitude;
            if (currentMag > magnitude)
            {
                // For example, (3, 0, 4) with a limit of 2 becomes (1.2, 0, 1.6); shorter vectors
                // are returned as they are.
                return f.normalized * magnitude;
            }
            return f;
        }

        public static bool Intersects(Fixed3 a, Fixed aExtent, Fixed3 b, Fixed bExtent)
        {
            // The comparison is strict, so spheres that only touch, such as distance 5 with
            // extents 2 and 3, do not count as intersecting.
            return Distance(a, b) < aExtent + bExtent;
        }

        public static Fixed3 ProjectOnPlane(Fixed3 v, Fixed3 planeNormal)
        {
            Fixed3 normal = planeNormal.normalized;
            Fixed3 planarNormal = normal * -Fixed3.Dot(normal, v);
            // Removes the component along the normal, e.g. v (1, 2, 3) with normal (0, 5, 0) gives
            // (1, 0, 3).
            return v + planarNormal;
        }

        public static bool LinePlaneIntersection(Fixed3 linePoint, Fixed3 lineDir, Fixed3 planePoint, Fixed3 planeNormal, out Fixed3 intersection)
        {
            Fixed dotProd = Dot(lineDir, planeNormal);
            // A line parallel to the plane returns false with intersection set to zero. Otherwise
            // the hit may lie on either side of linePoint, e.g. point (0, 5, 0), direction (0, -1,
            // 0) and plane through the origin with normal up give distance 5 and hit (0, 0, 0).
            if (Fixed.Zero != dotProd)
            {
                Fixed distToPlane = Dot(planePoint - linePoint, planeNormal);
                Fixed intersectDist = distToPlane / dotProd;
                intersection = linePoint + (lineDir * intersectDist);
                return true;
            }
            intersection = zero;
            return false;
        }

        public static bool RayPlaneIntersection(Fixed3 rayPoint, Fixed3 rayDir, Fixed3 planePoint, Fixed3 planeNormal, out Fixed3 intersection)
        {
            Fixed dotProd = Dot(rayDir, planeNormal);
            // Unlike the line version, this only reports a hit when the ray direction points
            // against the plane normal.
            if (Fixed.Zero > dotProd)
            {
                Fixed distToPlane = Dot(planePoint - rayPoint, planeNormal);
                Fixed intersectDist = distToPlane / dotProd;
                intersection = rayPoint + (rayDir * intersectDist);
                return true;
            }
            intersection = zero;
            return false;
        }

        public static Fixed3 RotateXZ(Fixed3 v, Fixed degrees)
        {
            return RotateXZRadians(v, degrees * Fixed.Deg2Rad);
        }

        public static Fixed3 RotateXZRadians(Fixed3 v, Fixed radians)
        {
            Fixed sine = Fixed.Sin(radians);
            Fixed cosine = Fixed.Cos(radians);
            Fixed tx = v.x;
            Fixed tz = v.z;
            // Rotates about the y axis with y unchanged, e.g. (1, 0, 0) at 90 degrees becomes (0,
            // 0, 1); the setters clear the copy's caches.
            v.x = (cosine * tx) - (sine * tz);
            v.z = (sine * tx) + (cosine * tz);
            return v;
        }

        public static Fixed VectorAngle(Fixed3 a, Fixed3 b)
        {
            return VectorAngleRadians(a, b) * Fixed.Rad2Deg;
        }

        public static Fixed VectorAngleRadians(Fixed3 a, Fixed3 b)
        {
            // The cosine is the dot product divided by the product of the two lengths, taken from
            // one square root of the squared magnitudes multiplied together.
            return Fixed.Acos(Fixed3.Dot(a, b) / Fixed.Sqrt(a.sqrMagnitude * b.sqrMagnitude));
        }

        public override bool Equals(object obj)
        {
            // Returns false for any object that is not a Fixed3; otherwise uses the exact ==
            // comparison.
            return obj is Fixed3 && this == (Fixed3)obj;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        }

        public bool Equals(Fixed3 other)
        {
            return this == other;
        }

        public override string ToString()
        {
            return "(" + _x.ToString() + ", " + _y.ToString() + ", " + _z.ToString() + ")";
        }
    }
}
