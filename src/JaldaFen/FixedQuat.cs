/*
 * A fixed-point quaternion that mirrors Unity's Quaternion, so rotations can be built, combined
 * and interpolated with Fixed arithmetic and converted to and from Quaternion at the boundary.
 * Components are read-only through properties; only Normalize mutates, and properties such as
 * normalized work on a copy because the type is a struct. The builders (Euler, AngleAxis,
 * FromToRotation, LookRotation) produce rotations, and the * operators compose them or rotate
 * vectors. Lerp and Slerp blend rotations after flipping one input onto the same hemisphere, and
 * eulerAngles converts back through _DeriveEulerAngles.
 */
using System;
using UnityEngine;

namespace JaldaFen {
	public struct FixedQuat {

		/// <summary>
		/// The identity has a zero vector part and w of one, so multiplying by it leaves
		/// quaternions and vectors unchanged.
		/// </summary>
		public static readonly FixedQuat identity = new FixedQuat(Fixed.Zero, Fixed.Zero, Fixed.Zero, Fixed.One);

		private Fixed _x;
		private Fixed _y;
		private Fixed _z;
		private Fixed _w;

		public FixedQuat(Fixed x, Fixed y, Fixed z, Fixed w) {
			_x = x;
			_y = y;
			_z = z;
			_w = w;
		}

		public FixedQuat(Quaternion q) {
			_x = (Fixed)q.x;
			_y = (Fixed)q.y;
			_z = (Fixed)q.z;
			_w = (Fixed)q.w;
		}

		public Fixed x { get { return _x; } }
		public Fixed y { get { return _y; } }
		public Fixed z { get { return _z; } }
		public Fixed w { get { return _w; } }
		public Fixed magnitude { get { return Fixed.Sqrt(squareMagnitude); } }
		public Fixed squareMagnitude {
			get {
				Fixed xSquared = _x * _x;
				Fixed ySquared = _y * _y;
				Fixed zSquared = _z * _z;
				Fixed wSquared = _w * _w;
				return xSquared + ySquared + zSquared + wSquared;
			}
		}
		public FixedQuat normalized {
			get {
				// The copy is normalized, and this instance is left untouched because the struct
				// is copied on assignment.
				FixedQuat rkQ = this;
				rkQ.Normalize();
				return rkQ;
			}
		}
		/// <summary>
		/// Negating the vector part reverses the rotation; for a unit quaternion this equals
		/// inverse without a division.
		/// </summary>
		public FixedQuat conjugate { get { return new FixedQuat(-_x, -_y, -_z, _w); } }
		public FixedQuat inverse {
			get {
				// Divides the conjugate by the squared length, so q * q.inverse is the identity
				// for any non-zero q; for example, (0,0,0,2) gives (0,0,0,0.5).
				Fixed fNorm = squareMagnitude;
				return new FixedQuat(-_x / fNorm, -_y / fNorm, -_z / fNorm, _w / fNorm);
			}
		}
		/// <summary>
		/// Returns degrees, converted from the radians of _DeriveEulerAngles; FixedPhysics reads
		/// the y component of this as a yaw.
		/// </summary>
		public Fixed3 eulerAngles { get { return _DeriveEulerAngles() * Fixed.Rad2Deg; } }
		public Fixed3 eulerAnglesRadians { get { return _DeriveEulerAngles(); } }

		// operators
		public static FixedQuat operator +(FixedQuat a, FixedQuat b) {
			return new FixedQuat(a._x + b._x, a._y + b._y, a._z + b._z, a._w + b._w);
		}

		/// <summary>
		/// Hamilton product; rotating a vector by a * b applies b first, then a.
		/// </summary>
		public static FixedQuat operator *(FixedQuat a, FixedQuat b) {
			return new FixedQuat(
				(a._w * b._x) + (a._x * b._w) + (a._y * b._z) - (a._z * b._y),
				(a._w * b._y) + (a._y * b._w) + (a._z * b._x) - (a._x * b._z),
				(a._w * b._z) + (a._z * b._w) + (a._x * b._y) - (a._y * b._x),
				(a._w * b._w) - (a._x * b._x) - (a._y * b._y) - (a._z * b._z));
		}

		/// <summary>
		/// Rotates v using v + 2w(u x v) + 2 u x (u x v), where u is the vector part; this matches
		/// a full q v q* only when q has unit length.
		/// </summary>
		public static Fixed3 operator *(FixedQuat q, Fixed3 v) {
			Fixed3 qvec = new Fixed3(q._x, q._y, q._z);
			Fixed3 uv = Fixed3.Cross(qvec, v);
			Fixed3 uuv = Fixed3.Cross(qvec, uv);
			uv = uv * (q._w * Fixed.Two);
			uuv = uuv * Fixed.Two;
			return v + uv + uuv;
		}

		public static FixedQuat operator *(FixedQuat a, Fixed b) {
			return new FixedQuat(a._x * b, a._y * b, a._z * b, a._w * b);
		}

		/// <summary>
		/// Compares each component exactly, so q and -q describe the same rotation but compare
		/// unequal.
		/// </summary>
		public static bool operator ==(FixedQuat a, FixedQuat b) {
			return (a._x == b._x) && (a._y == b._y) && (a._z == b._z) && (a._w == b._w);
		}

		public static bool operator !=(FixedQuat a, FixedQuat b) {
			return !(a == b);
		}

		/// <summary>
		/// This conversion is explicit because float components are converted into Fixed; the
		/// reverse conversion is implicit.
		/// </summary>
		public static explicit operator FixedQuat(Quaternion value) {
			return new FixedQuat(value);
		}

		public static implicit operator Quaternion(FixedQuat value) {
			return new Quaternion((float)value._x, (float)value._y, (float)value._z, (float)value._w);
		}

		/// <summary>
		/// A zero-length quaternion keeps its components, which avoids dividing by zero.
		/// </summary>
		public void Normalize() {
			Fixed length = Fixed.Sqrt((_x * _x) + (_y * _y) + (_z * _z) + (_w * _w));
			if (Fixed.Zero != length) {
				_x /= length;
				_y /= length;
				_z /= length;
				_w /= length;
			}
		}

		public static FixedQuat Inverse(FixedQuat q) {
			return q.inverse;
		}

		public static Fixed Dot(FixedQuat a, FixedQuat b) {
			return (a._x * b._x) + (a._y * b._y) + (a._z * b._z) + (a._w * b._w);
		}

		/// <summary>
		/// Clamps delta to 0..1 before the weighted sum. The result is then normalized, because a
		/// straight blend of two different unit quaternions is shorter than one.
		/// </summary>
		private static FixedQuat _Lerp(FixedQuat a, FixedQuat b, Fixed delta) {
			Fixed t = Fixed.Clamp01(delta);
			Fixed inverseT = Fixed.One - Fixed.Clamp01(delta);
			FixedQuat result = new FixedQuat(
				(inverseT * a.x) + (t * b.x),
				(inverseT * a.y) + (t * b.y),
				(inverseT * a.z) + (t * b.z),
				(inverseT * a.w) + (t * b.w));
			result.Normalize();
			return result;
		}

		/// <summary>
		/// The same blend without clamping, so a delta outside 0..1 extrapolates past a or b.
		/// </summary>
		private static FixedQuat _LerpUnclamped(FixedQuat a, FixedQuat b, Fixed delta) {
			Fixed inverseT = Fixed.One - delta;
			FixedQuat result = new FixedQuat(
				(inverseT * a.x) + (delta * b.x),
				(inverseT * a.y) + (delta * b.y),
				(inverseT * a.z) + (delta * b.z),
				(inverseT * a.w) + (delta * b.w));
			result.Normalize();
			return result;
		}

		public static FixedQuat Lerp(FixedQuat a, FixedQuat b, Fixed delta) {
			// A negative dot means a and b lie on opposite hemispheres; negating a keeps the same
			// rotation but makes the blend take the shorter arc.
			if (Dot(a, b) < Fixed.Zero) {
				a *= -Fixed.One;
			}
			return _Lerp(a, b, delta);
		}

		public static FixedQuat LerpUnclamped(FixedQuat a, FixedQuat b, Fixed delta) {
			if (Dot(a, b) < Fixed.Zero) {
				a *= -Fixed.One;
			}
			return _LerpUnclamped(a, b, delta);
		}

		/// <summary>
		/// Dot products above 1 minus this value, that is above 0.9995, are treated as nearly equal
		/// rotations.
		/// </summary>
		private static readonly Fixed SLERP_THRESHOLD = (Fixed)0.0005m;

		public static FixedQuat Slerp(FixedQuat a, FixedQuat b, Fixed delta) {
			return SlerpThreshold(a, b, delta, SLERP_THRESHOLD);
		}

		public static FixedQuat SlerpThreshold(FixedQuat a, FixedQuat b, Fixed delta, Fixed threshold) {
			Fixed dot = Dot(a, b);
			if (dot < Fixed.Zero) {
				a *= -Fixed.One;
				dot *= -Fixed.One;
			}

			Fixed oneMinusThreshold = Fixed.One - threshold;

			// For nearly identical rotations sin(theta) approaches zero, so those cases fall back
			// to the normalized lerp. Otherwise the weights sin((1-t)theta)/sin(theta) and sin(t
			// theta)/sin(theta) give constant angular speed. The clamp keeps the value inside the
			// domain of Acos.
			if (dot <= oneMinusThreshold) {
				dot = Fixed.Clamp(dot, -Fixed.One, Fixed.One);
				Fixed theta = Fixed.Acos(dot);
				Fixed oneOverSinTheta = Fixed.One / Fixed.Sin(theta);
				Fixed thetaDelta = Fixed.Sin(theta * (Fixed.One - delta)) * oneOverSinTheta;
				Fixed deltaTheta = Fixed.Sin(theta * delta) * oneOverSinTheta;
				return (a * thetaDelta) + (b * deltaTheta);
			}
			else {
				return _Lerp(a, b, delta);
			}
		}

		public static FixedQuat Euler(Fixed3 degrees) {
			return Euler(degrees.x, degrees.y, degrees.z);
		}

		public static FixedQuat Euler(Fixed xDegrees, Fixed yDegrees, Fixed zDegrees) {
			return EulerRadians(Fixed.Deg2Rad * xDegrees, Fixed.Deg2Rad * yDegrees, Fixed.Deg2Rad * zDegrees);
		}

		/// <summary>
		/// Each angle is halved before its sine and cosine are taken. x feeds the values named yaw,
		/// y those named roll and z those named pitch; the four products combine them into one
		/// rotation, which is then normalized.
		/// </summary>
		public static FixedQuat EulerRadians(Fixed xRadians, Fixed yRadians, Fixed zRadians) {
			Fixed fSinPitch = Fixed.FastSin(zRadians * Fixed.Half);
			Fixed fCosPitch = Fixed.FastCos(zRadians * Fixed.Half);
			Fixed fSinYaw = Fixed.FastSin(xRadians * Fixed.Half);
			Fixed fCosYaw = Fixed.FastCos(xRadians * Fixed.Half);
			Fixed fSinRoll = Fixed.FastSin(yRadians * Fixed.Half);
			Fixed fCosRoll = Fixed.FastCos(yRadians * Fixed.Half);
			Fixed fCosYawRoll = fCosYaw * fCosRoll;
			Fixed fSinYawCosRoll = fSinYaw * fCosRoll;
			Fixed fCosYawSinRoll = fCosYaw * fSinRoll;
			Fixed fSinYawRoll = fSinYaw * fSinRoll;
			FixedQuat result = new FixedQuat(
				(fCosPitch * fSinYawCosRoll) + (fSinPitch * fCosYawSinRoll),
				(fCosPitch * fCosYawSinRoll) - (fSinPitch * fSinYawCosRoll),
				(fSinPitch * fCosYawRoll) - (fCosPitch * fSinYawRoll),
				(fCosPitch * fCosYawRoll) + (fSinPitch * fSinYawRoll));
			result.Normalize();
			return result;
		}

		public static FixedQuat AngleAxis(Fixed degrees, Fixed3 axis) {
			return AngleAxisRadians(Fixed.Deg2Rad * degrees, axis);
		}

		/// <summary>
		/// Builds (axis * sin(half), cos(half)) without normalizing axis, so the result has unit
		/// length only when axis does. For example, 180 degrees about (0,1,0) gives about
		/// (0,1,0,0).
		/// </summary>
		public static FixedQuat AngleAxisRadians(Fixed radians, Fixed3 axis) {
			Fixed angle = radians * Fixed.Half;
			Fixed sin = Fixed.FastSin(angle);
			return new FixedQuat(axis.x * sin, axis.y * sin, axis.z * sin, Fixed.FastCos(angle));
		}

		public static FixedQuat FromToRotation(Fixed3 from, Fixed3 to) {
			Fixed3 f = from.normalized;
			Fixed3 t = to.normalized;
			Fixed dot = Fixed3.Dot(f, t);
			// The same direction returns the identity. Opposite directions need a 180-degree turn
			// about some axis perpendicular to f: the cross product with right is used unless f
			// lies along right, in which case the cross product with up is used. w is zero for a
			// half turn.
			if (dot >= Fixed.One) {
				return identity;
			}
			else if (dot <= -Fixed.One) {
				Fixed3 axis = Fixed3.Cross(Fixed3.right, f);
				if (axis.magnitude == Fixed.Zero) {
					axis = Fixed3.Cross(Fixed3.up, f);
				}
				FixedQuat q = new FixedQuat(axis.x, axis.y, axis.z, Fixed.Zero);
				q.Normalize();
				return q;
			}
			else {
				// The general case uses s = sqrt(2(1 + dot)): the vector part is (f x t)/s and w
				// is s/2. For f = right and t = up, dot is 0 and s is sqrt 2, giving about (0, 0,
				// 0.707, 0.707), a 90-degree turn about z.
				Fixed s = Fixed.Sqrt((Fixed.One + dot) * Fixed.Two);
				Fixed invS = Fixed.One / s;
				Fixed3 c = Fixed3.Cross(f, t) * invS;
				FixedQuat result = new FixedQuat(c.x, c.y, c.z, s * Fixed.Half);
				result.Normalize();
				return result;
			}
		}
		public static FixedQuat LookRotation(Fixed3 forward, Fixed3 up) {
			// taken from the Mono implementation
			Fixed3 zAxis = forward.normalized;
			// The x and y axes are rebuilt from up and forward, so the three axes are mutually
			// perpendicular even when up is not perpendicular to forward.
			Fixed3 xAxis = Fixed3.Cross(up, zAxis).normalized;
			Fixed3 yAxis = Fixed3.Cross(zAxis, xAxis);
			Fixed m00 = xAxis.x;
			Fixed m01 = xAxis.y;
			Fixed m02 = xAxis.z;
			Fixed m10 = yAxis.x;
			Fixed m11 = yAxis.y;
			Fixed m12 = yAxis.z;
			Fixed m20 = zAxis.x;
			Fixed m21 = zAxis.y;
			Fixed m22 = zAxis.z;

			// This converts the basis matrix to a quaternion. Each branch takes its root from the
			// largest of the trace and the three diagonal terms, which keeps the divisor in Half /
			// root away from zero.
			Fixed trace = (m00 + m11) + m22;
			if (trace > Fixed.Zero) {
				Fixed scale = Fixed.Sqrt(trace + Fixed.One);
				Fixed w = scale * Fixed.Half;
				scale = Fixed.Half / scale;
				return new FixedQuat((m12 - m21) * scale, (m20 - m02) * scale, (m01 - m10) * scale, w);
			}
			else if ((m00 >= m11) && (m00 >= m22)) {
				Fixed root = Fixed.Sqrt((Fixed.One + m00) - m11 - m22);
				Fixed scale = Fixed.Half / root;
				return new FixedQuat(Fixed.Half * root, (m01 + m10) * scale, (m02 + m20) * scale, (m12 - m21) * scale);
			}
			else if (m11 > m22) {
				Fixed root = Fixed.Sqrt((Fixed.One + m11) - m00 - m22);
				Fixed scale = Fixed.Half / root;
				return new FixedQuat((m10 + m01) * scale, Fixed.Half * root, (m21 + m12) * scale, (m20 - m02) * scale);
			}
			else {
				Fixed root = Fixed.Sqrt((Fixed.One + m22) - m00 - m11);
				Fixed scale = Fixed.Half / root;
				return new FixedQuat((m20 + m02) * scale, (m21 + m12) * scale, Fixed.Half * root, (m01 - m10) * scale);
			}
		}

		/// <summary>
		/// This keeps the part of the vector part along axis (what is left after projecting it
		/// onto the plane normal to axis). The rotation about axis is what goes into twist.
		/// </summary>
		public static void SwingTwistDecomposition(FixedQuat q, Fixed3 axis, out FixedQuat swing, out FixedQuat twist) {
			Fixed3 qvec = new Fixed3(q.x, q.y, q.z);
			Fixed3 proj = qvec - Fixed3.ProjectOnPlane(qvec, axis);
			twist = new FixedQuat(proj.x, proj.y, proj.z, q.w);
			twist.Normalize();
			// Swing is q times the inverse of the unit twist, so swing * twist gives back q.
			swing = q * twist.conjugate;
		}

		public override bool Equals(object obj) {
			return (obj is FixedQuat) && (this == ((FixedQuat)obj));
		}

		/// <summary>
		/// XORs the component hashes, which is consistent with ==, since equal components give
		/// equal hashes.
		/// </summary>
		public override int GetHashCode() {
			return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode() ^ w.GetHashCode();
		}

		public bool Equals(FixedQuat other) {
			return (this == other);
		}

		public override string ToString() {
			return "(" + _x.ToString() + ", " + _y.ToString() + ", " + _z.ToString() + ", " + _w.ToString() + ")";
		}

		/// <summary>
		/// Wraps the angle into 0..2 pi by whole turns; for example, -pi/2 becomes 3pi/2. A value
		/// of exactly 2 pi is kept.
		/// </summary>
		private static Fixed _NormaliseAngle(Fixed a) {
			while (a > Fixed.PiTimes2) {
				a -= Fixed.PiTimes2;
			}
			while (a < Fixed.Zero) {
				a += Fixed.PiTimes2;
			}
			return a;
		}

		private Fixed3 _DeriveEulerAngles() {
			//x = rotation about the up
			//y = rotation about the right/pitch axis
			//z = rotation about the forward/roll axis
			// The same term as the asin argument below: the sine of the pitch.
			Fixed test = Fixed.Two * (_w * _x - _y * _z);
			// Within EULER_TEST of plus or minus one, the asin below is at its limit and the two
			// atan2 terms have no defined value, so a fixed form is returned instead. Unlike the
			// general path, these results are not wrapped by _NormaliseAngle, so the first
			// component can be -pi/2.
			if (Fixed.Equals(test, Fixed.One, EULER_TEST)) {
				// See http://www.euclideanspace.com/maths/geometry/rotations/conversions/quaternionToEuler/index.htm
				// yaw/heading = two * atan2(y,w)
				// pitch/attitude = pi/2
				// roll/bank = 0
				return new Fixed3(Fixed.PiOver2, Fixed.Two * Fixed.Atan2(_y, _w), Fixed.Zero);
			}
			else if (Fixed.Equals(test, -Fixed.One, EULER_TEST)) {
				// See http://www.euclideanspace.com/maths/geometry/rotations/conversions/quaternionToEuler/index.htm
				// yaw/heading = two * atan2(y,w)
				// pitch/attitude = -pi/2
				// roll/bank = 0
				return new Fixed3(-Fixed.PiOver2, Fixed.Two * Fixed.Atan2(_y, _w), Fixed.Zero);
			}

			// The clone stores (w, z, x, y) of this quaternion in its x, y, z, w slots, and the
			// formulas below are written in terms of that order; the first asin argument equals
			// test. Each of the three angles is wrapped into 0..2 pi.
			FixedQuat thisClone = new FixedQuat(_w, _z, _x, _y);
			Fixed twiceX = Fixed.Two * thisClone.x;
			Fixed sqZ = thisClone._z * thisClone._z;
			return new Fixed3(
				_NormaliseAngle(Fixed.Asin(Fixed.Two * (thisClone.x * thisClone.z - thisClone.w * thisClone.y))),
				_NormaliseAngle(Fixed.Atan2(twiceX * thisClone.w + Fixed.Two * thisClone.y * thisClone.z,
					Fixed.One - Fixed.Two * (sqZ + thisClone.w * thisClone.w))),
				_NormaliseAngle(Fixed.Atan2(twiceX * thisClone.y + Fixed.Two * thisClone.z * thisClone.w,
					Fixed.One - Fixed.Two * (thisClone.y * thisClone.y + sqZ))));
		}

		/// <summary>
		/// The tolerance for treating test as exactly plus or minus one.
		/// </summary>
		private static readonly Fixed EULER_TEST = (Fixed)0.000001m;
	}
}
