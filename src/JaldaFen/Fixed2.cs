/*
 * Provides a two-component vector of Fixed values that converts to and from Unity's Vector2, with
 * component-wise and scalar arithmetic, heading and rotation helpers, and cached lengths. The
 * squared magnitude and the magnitude are stored with a validity flag in the struct. Reading
 * either length computes and stores it only when the flag is clear. Each component setter clears
 * both flags, so a stored length never outlives a change. Constructors and operators build fresh
 * vectors, which start with both flags unset.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace JaldaFen
{
	public struct Fixed2
	{
		Fixed _x;
		Fixed _y;
		Fixed.StoredVal _storedMag;
		Fixed.StoredVal _storedSqrMag;

		public Fixed2(Fixed x, Fixed y)
		{
			_x = x;
			_y = y;
			_storedMag = new Fixed.StoredVal(Fixed.Zero);
			_storedSqrMag = new Fixed.StoredVal(Fixed.Zero);
		}

		public Fixed2(Vector2 v)
		{
			_x = (Fixed)v.x;
			_y = (Fixed)v.y;
			_storedMag = new Fixed.StoredVal(Fixed.Zero);
			_storedSqrMag = new Fixed.StoredVal(Fixed.Zero);
		}

		/// <summary>
		/// Clears both flags so the next read of sqrMagnitude or magnitude recomputes from the
		/// current components.
		/// </summary>
		void _FlushStored()
		{
			_storedMag.updated = false;
			_storedSqrMag.updated = false;
		}

		#region Properties
		public Fixed x
		{
			get { return _x; }
			set
			{
				_FlushStored();
				_x = value;
			}
		}

		public Fixed y
		{
			get { return _y; }
			set
			{
				_FlushStored();
				_y = value;
			}
		}

		/// <summary>
		/// Only 0 and 1 map to components: any other index reads as Fixed.Zero and writes nothing,
		/// though a write still clears the stored lengths.
		/// </summary>
		public Fixed this[int index]
		{
			get
			{
				if (index == 0)
					return _x;
				else if (index == 1)
					return _y;
				return Fixed.Zero;
			}
			set
			{
				_FlushStored();

				if (index == 0)
					_x = value;
				if (index == 1)
					_y = value;
			}
		}

		public Fixed sqrMagnitude
		{
			get
			{
				if (!_storedSqrMag.updated)
				{
					Fixed x2 = _x * _x;
					Fixed y2 = _y * _y;
					_storedSqrMag.val = x2 + y2;
					_storedSqrMag.updated = true;
				}

				return _storedSqrMag.val;
			}
		}

		/// <summary>
		/// Builds on sqrMagnitude, so a single read may fill both stored values.
		/// </summary>
		public Fixed magnitude
		{
			get
			{
				if (!_storedMag.updated)
				{
					_storedMag.val = Fixed.Sqrt(sqrMagnitude);
					_storedMag.updated = true;
				}

				return _storedMag.val;
			}
		}

		public Fixed2 normalized
		{
			get
			{
				Fixed2 result = this;
				result.Normalize();
				return result;
			}
		}

		#endregion

		#region Operators
		public static Fixed2 operator +(Fixed2 a, Fixed2 b)
		{
			return new Fixed2(a._x + b._x, a._y + b._y);
		}

		/// <summary>
		/// The scalar is added to both components, so (1, 2) + 3 gives (4, 5).
		/// </summary>
		public static Fixed2 operator +(Fixed2 a, Fixed s)
		{
			return new Fixed2(a._x + s, a._y + s);
		}

		public static Fixed2 operator -(Fixed2 a, Fixed2 b)
		{
			return new Fixed2(a._x - b._x, a._y - b._y);
		}

		public static Fixed2 operator -(Fixed2 a, Fixed s)
		{
			return new Fixed2(a._x - s, a._y - s);
		}

		public static Fixed2 operator -(Fixed2 a)
		{
			return new Fixed2(-a._x, -a._y);
		}

		/// <summary>
		/// Multiplies and divides component by component, so (2, 3) * (4, 5) gives (8, 15). This is
		/// not a dot product.
		/// </summary>
		public static Fixed2 operator *(Fixed2 a, Fixed2 b)
		{
			return new Fixed2(a._x * b._x, a._y * b._y);
		}

		public static Fixed2 operator *(Fixed2 a, Fixed b)
		{
			return new Fixed2(a._x * b, a._y * b);
		}

		public static Fixed2 operator /(Fixed2 a, Fixed2 b)
		{
			return new Fixed2(a._x / b._x, a._y / b._y);
		}

		public static Fixed2 operator /(Fixed2 a, Fixed b)
		{
			return new Fixed2(a._x / b, a._y / b);
		}

		/// <summary>
		/// Compares only the components and ignores the stored lengths, so vectors with different
		/// cache states can still be equal.
		/// </summary>
		public static bool operator ==(Fixed2 a, Fixed2 b)
		{
			return a._x == b._x && a._y == b._y;
		}

		public static bool operator !=(Fixed2 a, Fixed2 b)
		{
			return !(a == b);
		}

		public static explicit operator Fixed2(Vector2 value)
		{
			return new Fixed2(value);
		}

		public static implicit operator Vector2(Fixed2 value)
		{
			return new Vector2((float)value._x, (float)value._y);
		}

		#endregion

		// Mutates this!
		public void Normalize()
		{
			// Clearing first makes magnitude recompute from the current components. A zero vector
			// is left as it is, which avoids dividing by zero. Each division goes through the
			// setters, which clear the stored lengths again.
			_FlushStored();
			Fixed mag = this.magnitude;
			if (Fixed.Zero != mag)
			{
				x /= mag;
				y /= mag;
			}
		}

		public static Fixed Distance(Fixed2 a, Fixed2 b)
		{
			Fixed xDiff = a._x - b._x;
			Fixed yDiff = a._y - b._y;
			return Fixed.Sqrt(xDiff * xDiff + yDiff * yDiff);
		}

		public static Fixed Dot(Fixed2 a, Fixed2 b)
		{
			return (a._x * b._x) + (a._y * b._y);
		}

		/// <summary>
		/// Computes f - 2(f·n)n with n normalized. For example, f = (1, -1) with normal (0, 1)
		/// gives a dot of -1, so the result is (1, -1) - (0, -2) = (1, 1).
		/// </summary>
		public static Fixed2 Reflect(Fixed2 f, Fixed2 normal)
		{
			Fixed2 slopeVec = normal.normalized;
			return f - slopeVec * Fixed.Two * Dot(f, slopeVec);
		}

		/// <summary>
		/// Clamps delta to 0..1 first. With a = (0, 0), b = (10, 20) and delta 0.25, the result is
		/// (2.5, 5).
		/// </summary>
		public static Fixed2 Lerp(Fixed2 a, Fixed2 b, Fixed delta)
		{
			Fixed clampedDelta = Fixed.Clamp01(delta);
			return a * (Fixed.One - clampedDelta) + b * clampedDelta;
		}

		public static Fixed2 LerpUnclamped(Fixed2 a, Fixed2 b, Fixed delta)
		{
			return a * (Fixed.One - delta) + b * delta;
		}

		/// <summary>
		/// For f = (3, 4) and a limit of 2.5, the current magnitude is 5, so f becomes (0.6, 0.8) *
		/// 2.5 = (1.5, 2). Vectors at or below the limit come back unchanged.
		/// </summary>
		public static Fixed2 ClampMagnitude(Fixed2 f, Fixed magnitude)
		{
			Fixed currMag = f.magnitude;
			if (currMag > magnitude)
				return f.normalized * magnitude;
			return f;
		}

		/// <summary>
		/// Returns the heading of this vector: the angle from up (0, 1), clockwise toward the right
		/// (1, 0), from 0 to 360 degrees.
		/// </summary>
		public static Fixed Angle(Fixed2 a)
		{
			return AngleRadians(a) * Fixed.Rad2Deg;
		}

		/// <summary>
		/// Returns the heading of this vector: the angle from up (0, 1), clockwise toward the right
		/// (1, 0), from 0 to 2π radians.
		/// </summary>
		public static Fixed AngleRadians(Fixed2 a)
		{
			// Passing x before y measures the angle from up. Left-half vectors give a negative
			// result, so 2π is added: (-1, 0) gives -π/2 + 2π = 3π/2.
			if (a.x < Fixed.Zero)
				return Fixed.PiTimes2 + Fixed.Atan2(a.x, a.y);
			return Fixed.Atan2(a.x, a.y);
		}

		public static Fixed SignedAngle(Fixed2 a)
		{
			return SignedAngleRadians(a) * Fixed.Rad2Deg;
		}

		/// <summary>
		/// Has no 2π shift, so vectors with negative x give a negative angle.
		/// </summary>
		public static Fixed SignedAngleRadians(Fixed2 a)
		{
			return Fixed.Atan2(a.x, a.y);
		}

		/// <summary>
		/// Determines if two circles (originating from a and b) intersect.
		/// </summary>
		public static bool Intersects(Fixed2 a, Fixed aExtent, Fixed2 b, Fixed bExtent)
		{
			// The comparison is strict, so circles that only touch do not count as intersecting.
			return Distance(a, b) < aExtent + bExtent;
		}

		/// <summary>
		/// Rotates the vector v by a degrees.
		/// </summary>
		public static Fixed2 Rotate(Fixed2 v, Fixed degrees)
		{
			return RotateRadians(v, degrees * Fixed.Deg2Rad);
		}

		/// <summary>
		/// Rotates the vector v by a radians.
		/// </summary>
		public static Fixed2 RotateRadians(Fixed2 v, Fixed radians)
		{
			Fixed sin = Fixed.Sin(radians);
			Fixed cos = Fixed.Cos(radians);

			// Saves the old components because v.x is overwritten before v.y is computed. For (1,
			// 0) rotated by π/2, sin is 1 and cos is 0, which gives (0, 1).
			Fixed tx = v.x;
			Fixed ty = v.y;
			v.x = (cos * tx) - (sin * ty);
			v.y = (sin * tx) + (cos * ty);

			return v;
		}

		public override bool Equals(object obj)
		{
			return obj is Fixed2 && this == (Fixed2)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode();
		}

		public bool Equals(Fixed2 other)
		{
			return this == other;
		}

		public override string ToString()
		{
			return "(" + _x.ToString() + ", " + _y.ToString() + ")";
		}

		public static readonly Fixed2 zero = new Fixed2(Fixed.Zero, Fixed.Zero);
		public static readonly Fixed2 one = new Fixed2(Fixed.One, Fixed.One);
		public static readonly Fixed2 left = new Fixed2(-Fixed.One, Fixed.Zero);
		public static readonly Fixed2 right = new Fixed2(Fixed.One, Fixed.Zero);
		public static readonly Fixed2 up = new Fixed2(Fixed.Zero, Fixed.One);
		public static readonly Fixed2 down = new Fixed2(Fixed.Zero, -Fixed.One);
	}
}
