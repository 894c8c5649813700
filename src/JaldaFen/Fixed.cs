using System;
using System.Globalization;

namespace JaldaFen
{
	/// <summary>
	/// Signed 32.32 fixed-point number in a long. All maths here is integer maths, so two devices
	/// running the same steps get the same bits.
	/// </summary>
	[Serializable]
	public struct Fixed : IComparable<Fixed>, IEquatable<Fixed>
	{
		[Serializable]
		public struct StoredVal
		{
			private Fixed _val;
			public bool updated;

			public StoredVal(Fixed value)
			{
				_val = value;
				updated = false;
			}

			public Fixed val
			{
				get { return _val; }
				set { _val = value; }
			}
		}

		const int FRACTION_BITS = 32;
		const long ONE_RAW = 1L << FRACTION_BITS;
		const long HALF_RAW = ONE_RAW >> 1;
		const long FRACTION_MASK = ONE_RAW - 1;
		// Rounded pi * 2^32, pi * 2^33, pi * 2^31 and ln(2) * 2^32.
		const long PI_RAW = 13493037705L;
		const long PI_TIMES_2_RAW = 26986075409L;
		const long PI_OVER_2_RAW = 6746518852L;
		const long PI_OVER_4_RAW = PI_OVER_2_RAW / 2;
		const long LN2_RAW = 2977044472L;

		long _raw;

		public Fixed(int value)
		{
			_raw = (long)value << FRACTION_BITS;
		}

		public Fixed(double value)
		{
			_raw = (long)Math.Round(value * ONE_RAW);
		}

		public Fixed(decimal value)
		{
			_raw = (long)Math.Round(value * ONE_RAW);
		}

		public long RawValue { get { return _raw; } }

		public static Fixed FromRaw(long raw)
		{
			Fixed f = new Fixed();
			f._raw = raw;
			return f;
		}

		public static readonly Fixed Zero = FromRaw(0);
		public static readonly Fixed One = FromRaw(ONE_RAW);
		public static readonly Fixed Two = new Fixed(2);
		public static readonly Fixed Half = FromRaw(HALF_RAW);
		public static readonly Fixed Ten = new Fixed(10);
		public static readonly Fixed Ninety = new Fixed(90);
		public static readonly Fixed OneHundredAndEighty = new Fixed(180);
		public static readonly Fixed ThreeHundredAndSixty = new Fixed(360);
		public static readonly Fixed Pi = FromRaw(PI_RAW);
		public static readonly Fixed PiOver2 = FromRaw(PI_OVER_2_RAW);
		public static readonly Fixed PiTimes2 = FromRaw(PI_TIMES_2_RAW);
		// Built by the same divisions a caller would write, so Pi / 180 == Deg2Rad exactly.
		public static readonly Fixed Deg2Rad = Pi / OneHundredAndEighty;
		public static readonly Fixed Rad2Deg = OneHundredAndEighty / Pi;
		public static readonly Fixed MaxValue = FromRaw(long.MaxValue);

		#region Raw arithmetic

		static long _Saturate(Int128 v)
		{
			if (v > long.MaxValue)
				return long.MaxValue;
			if (v < long.MinValue)
				return long.MinValue;
			return (long)v;
		}

		// Rounds to nearest, halves away from zero, so Mul(-a, b) == -Mul(a, b).
		static long _Mul(long a, long b)
		{
			Int128 p = (Int128)a * b;
			if (p < 0)
				return _Saturate(-((-p + HALF_RAW) >> FRACTION_BITS));
			return _Saturate((p + HALF_RAW) >> FRACTION_BITS);
		}

		static long _Div(long a, long b)
		{
			if (b == 0)
				throw new DivideByZeroException();
			Int128 n = (Int128)a << FRACTION_BITS;
			Int128 d = b;
			bool negative = (n < 0) != (d < 0);
			if (n < 0)
				n = -n;
			if (d < 0)
				d = -d;
			Int128 q = (n + d / 2) / d;
			return _Saturate(negative ? -q : q);
		}

		static long _Add(long a, long b)
		{
			long r = unchecked(a + b);
			// Overflow only when both operands share a sign that the result lost.
			if (((a ^ r) & (b ^ r)) < 0)
				return a < 0 ? long.MinValue : long.MaxValue;
			return r;
		}

		static long _Sqrt(long raw)
		{
			if (raw <= 0)
				return 0;
			// Integer square root of raw * 2^32, digit by digit, then rounded to nearest.
			UInt128 op = (UInt128)(ulong)raw << FRACTION_BITS;
			UInt128 res = 0;
			UInt128 bit = (UInt128)1 << 126;
			while (bit > op)
				bit >>= 2;
			while (bit != 0)
			{
				if (op >= res + bit)
				{
					op -= res + bit;
					res = (res >> 1) + bit;
				}
				else
				{
					res >>= 1;
				}
				bit >>= 2;
			}
			if (op > res)
				res++;
			return (long)res;
		}

		// Horner forms of the Taylor series, for |x| <= pi/4: sin to x^(2n+1), cos to x^(2n).
		static long _SinPoly(long x, int terms)
		{
			long x2 = _Mul(x, x);
			long r = ONE_RAW;
			for (long k = 2 * terms; k >= 2; k -= 2)
				r = ONE_RAW - _Mul(x2, r) / (k * (k + 1));
			return _Mul(x, r);
		}

		static long _CosPoly(long x, int terms)
		{
			long x2 = _Mul(x, x);
			long r = ONE_RAW;
			for (long k = 2 * terms; k >= 2; k -= 2)
				r = ONE_RAW - _Mul(x2, r) / ((k - 1) * k);
			return r;
		}

		static long _Sin(long x, int sinTerms, int cosTerms)
		{
			x %= PI_TIMES_2_RAW;
			if (x > PI_RAW)
				x -= PI_TIMES_2_RAW;
			else if (x < -PI_RAW)
				x += PI_TIMES_2_RAW;
			// sin(pi - x) == sin(x) folds [-pi, pi] onto [-pi/2, pi/2].
			if (x > PI_OVER_2_RAW)
				x = PI_RAW - x;
			else if (x < -PI_OVER_2_RAW)
				x = -PI_RAW - x;
			if (x > PI_OVER_4_RAW)
				return _CosPoly(PI_OVER_2_RAW - x, cosTerms);
			if (x < -PI_OVER_4_RAW)
				return -_CosPoly(PI_OVER_2_RAW + x, cosTerms);
			return _SinPoly(x, sinTerms);
		}

		static long _Atan(long x)
		{
			bool negative = x < 0;
			if (negative)
				x = -x;
			bool inverted = x > ONE_RAW;
			if (inverted)
				x = _Div(ONE_RAW, x);
			// atan(x) == 2 atan(x / (1 + sqrt(1 + x^2))); twice brings x under tan(pi/16).
			for (int i = 0; i < 2; i++)
				x = _Div(x, ONE_RAW + _Sqrt(ONE_RAW + _Mul(x, x)));
			long x2 = _Mul(x, x);
			long r = 0;
			for (long k = 6; k >= 0; k--)
				r = ONE_RAW / (2 * k + 1) - _Mul(x2, r);
			long result = _Mul(x, r) << 2;
			if (inverted)
				result = PI_OVER_2_RAW - result;
			return negative ? -result : result;
		}

		static long _Log2(long x)
		{
			// Integer part from the top bit; fraction bits by repeated squaring of the mantissa
			// held with 62 fraction bits.
			int top = 63 - System.Numerics.BitOperations.LeadingZeroCount((ulong)x);
			long result = (long)(top - FRACTION_BITS) << FRACTION_BITS;
			ulong m = (ulong)x << (62 - top);
			for (long bit = HALF_RAW; bit > 0; bit >>= 1)
			{
				m = (ulong)(((UInt128)m * m) >> 62);
				if (m >= 1UL << 63)
				{
					m >>= 1;
					result += bit;
				}
			}
			return result;
		}

		static long _Exp2(long y)
		{
			long n = y >> FRACTION_BITS;
			long z = _Mul(y & FRACTION_MASK, LN2_RAW);
			// e^z for z in [0, ln 2), Horner form of the series.
			long r = ONE_RAW;
			for (long k = 16; k >= 1; k--)
				r = ONE_RAW + _Mul(z, r) / k;
			if (n >= 0)
				return (n >= 31 || r > (long.MaxValue >> (int)n)) ? long.MaxValue : r << (int)n;
			if (n <= -40)
				return 0;
			return (r + (1L << (int)(-n - 1))) >> (int)(-n);
		}

		#endregion

		#region Operators

		public static Fixed operator +(Fixed a, Fixed b) { return FromRaw(_Add(a._raw, b._raw)); }
		public static Fixed operator -(Fixed a, Fixed b) { return FromRaw(_Add(a._raw, -b._raw)); }
		public static Fixed operator *(Fixed a, Fixed b) { return FromRaw(_Mul(a._raw, b._raw)); }
		public static Fixed operator /(Fixed a, Fixed b) { return FromRaw(_Div(a._raw, b._raw)); }
		public static Fixed operator %(Fixed a, Fixed b) { return FromRaw(a._raw % b._raw); }
		public static Fixed operator -(Fixed a) { return FromRaw(-a._raw); }
		public static Fixed operator --(Fixed a) { return FromRaw(_Add(a._raw, -ONE_RAW)); }

		public static bool operator ==(Fixed a, Fixed b) { return a._raw == b._raw; }
		public static bool operator !=(Fixed a, Fixed b) { return a._raw != b._raw; }
		public static bool operator <(Fixed a, Fixed b) { return a._raw < b._raw; }
		public static bool operator >(Fixed a, Fixed b) { return a._raw > b._raw; }
		public static bool operator <=(Fixed a, Fixed b) { return a._raw <= b._raw; }
		public static bool operator >=(Fixed a, Fixed b) { return a._raw >= b._raw; }

		public static implicit operator Fixed(int value) { return new Fixed(value); }
		public static implicit operator Fixed(decimal value) { return new Fixed(value); }
		public static implicit operator Fixed(float value) { return new Fixed((double)value); }
		public static explicit operator Fixed(double value) { return new Fixed(value); }

		// Whole-number casts drop the fraction toward zero, as a float cast does.
		public static explicit operator int(Fixed value) { return (int)(value._raw / ONE_RAW); }
		public static explicit operator long(Fixed value) { return value._raw / ONE_RAW; }
		public static implicit operator float(Fixed value) { return (float)((double)value._raw / ONE_RAW); }

		#endregion

		#region Functions

		/// <summary>
		/// Adds without the overflow check of +.
		/// </summary>
		public static Fixed FastAdd(Fixed a, Fixed b)
		{
			return FromRaw(unchecked(a._raw + b._raw));
		}

		/// <summary>
		/// Multiplies without rounding or the overflow check of *: the last bit rounds down.
		/// </summary>
		public static Fixed FastMul(Fixed a, Fixed b)
		{
			return FromRaw((long)(((Int128)a._raw * b._raw) >> FRACTION_BITS));
		}

		public static Fixed Abs(Fixed a)
		{
			return a._raw < 0 ? FromRaw(-a._raw) : a;
		}

		public static Fixed Min(Fixed a, Fixed b)
		{
			return a._raw < b._raw ? a : b;
		}

		public static Fixed Max(Fixed a, Fixed b)
		{
			return a._raw > b._raw ? a : b;
		}

		public static Fixed Clamp(Fixed value, Fixed min, Fixed max)
		{
			if (value._raw < min._raw)
				return min;
			if (value._raw > max._raw)
				return max;
			return value;
		}

		public static Fixed Clamp01(Fixed value)
		{
			return Clamp(value, Zero, One);
		}

		/// <summary>
		/// t is clamped to [0, 1], as in Fixed2.Lerp.
		/// </summary>
		public static Fixed Lerp(Fixed a, Fixed b, Fixed t)
		{
			return a + (b - a) * Clamp01(t);
		}

		/// <summary>
		/// Largest whole number not above a: Floor(-1.5) is -2.
		/// </summary>
		public static Fixed Floor(Fixed a)
		{
			return FromRaw(a._raw & ~FRACTION_MASK);
		}

		/// <summary>
		/// Square root; zero for zero or negative input.
		/// </summary>
		public static Fixed Sqrt(Fixed a)
		{
			return FromRaw(_Sqrt(a._raw));
		}

		public static Fixed Sin(Fixed radians)
		{
			return FromRaw(_Sin(radians._raw, 6, 7));
		}

		public static Fixed Cos(Fixed radians)
		{
			return FromRaw(_Sin(radians._raw % PI_TIMES_2_RAW + PI_OVER_2_RAW, 6, 7));
		}

		/// <summary>
		/// Shorter series than Sin: error under 4e-7.
		/// </summary>
		public static Fixed FastSin(Fixed radians)
		{
			return FromRaw(_Sin(radians._raw, 3, 4));
		}

		public static Fixed FastCos(Fixed radians)
		{
			return FromRaw(_Sin(radians._raw % PI_TIMES_2_RAW + PI_OVER_2_RAW, 3, 4));
		}

		public static Fixed Atan(Fixed a)
		{
			return FromRaw(_Atan(a._raw));
		}

		/// <summary>
		/// Angle of (x, y) from the positive x axis, in (-pi, pi].
		/// </summary>
		public static Fixed Atan2(Fixed y, Fixed x)
		{
			if (x._raw == 0)
				return y._raw > 0 ? PiOver2 : (y._raw < 0 ? -PiOver2 : Zero);
			if (Abs(x) >= Abs(y))
			{
				long r = _Atan(_Div(y._raw, x._raw));
				if (x._raw < 0)
					r += y._raw >= 0 ? PI_RAW : -PI_RAW;
				return FromRaw(r);
			}
			return FromRaw((y._raw > 0 ? PI_OVER_2_RAW : -PI_OVER_2_RAW) - _Atan(_Div(x._raw, y._raw)));
		}

		/// <summary>
		/// Input is clamped to [-1, 1].
		/// </summary>
		public static Fixed Asin(Fixed a)
		{
			a = Clamp(a, -One, One);
			return Atan2(a, Sqrt((One - a) * (One + a)));
		}

		public static Fixed Acos(Fixed a)
		{
			a = Clamp(a, -One, One);
			return Atan2(Sqrt((One - a) * (One + a)), a);
		}

		/// <summary>
		/// Whole exponents multiply out (any base); other exponents use 2^(e log2 b) and give zero
		/// for a base at or below zero.
		/// </summary>
		public static Fixed Pow(Fixed b, Fixed e)
		{
			if ((e._raw & FRACTION_MASK) == 0)
			{
				long n = e._raw >> FRACTION_BITS;
				bool inverse = n < 0;
				if (inverse)
					n = -n;
				long result = ONE_RAW;
				long square = b._raw;
				while (n > 0)
				{
					if ((n & 1) != 0)
						result = _Mul(result, square);
					n >>= 1;
					if (n > 0)
						square = _Mul(square, square);
				}
				return FromRaw(inverse ? _Div(ONE_RAW, result) : result);
			}
			if (b._raw <= 0)
				return Zero;
			return FromRaw(_Exp2(_Mul(e._raw, _Log2(b._raw))));
		}

		/// <summary>
		/// Length of the arc that angle (degrees) sweeps on a circle of the given radius.
		/// </summary>
		public static Fixed ArcLength(Fixed angle, Fixed radius)
		{
			return angle * Deg2Rad * radius;
		}

		public static bool Equals(Fixed a, Fixed b, Fixed tolerance)
		{
			return Abs(a - b) <= tolerance;
		}

		#endregion

		public int CompareTo(Fixed other)
		{
			return _raw.CompareTo(other._raw);
		}

		public bool Equals(Fixed other)
		{
			return _raw == other._raw;
		}

		public override bool Equals(object obj)
		{
			return obj is Fixed && ((Fixed)obj)._raw == _raw;
		}

		public override int GetHashCode()
		{
			return _raw.GetHashCode();
		}

		public override string ToString()
		{
			return ToString(10);
		}

		public string ToString(int decimals)
		{
			decimal value = Math.Round((decimal)_raw / ONE_RAW, decimals, MidpointRounding.AwayFromZero);
			return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
		}
	}
}
