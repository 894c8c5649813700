/*
 * Computes an eased value between two fixed-point numbers for a given elapsed time and duration,
 * using only Fixed arithmetic. Interpolate turns the from and to values into a start and a delta,
 * then picks one private easing function by type; every easing function takes time, start, delta
 * and duration in that order. The OutIn variants run the Out curve over the first half of the time
 * and the first half of the delta, then the In curve over the rest. The Elastic and Back families
 * have short overloads that supply default shaping parameters to longer ones. No state is kept
 * between calls.
 */
using UnityEngine;

namespace JaldaFen
{
	/// <summary>
	/// Instances carry no fields; all the easing logic is reached through the static Interpolate.
	/// </summary>
	public class FixedTween
	{
		public FixedTween()
		{

		}

		/// <summary>
		/// Time is not clamped here, so a time outside zero to duration extrapolates the chosen
		/// curve; only Spring clamps its own input. Any enum value without its own case falls
		/// through to the default and eases linearly.
		/// </summary>
		public static Fixed Interpolate(FixedTweenType type, Fixed from, Fixed to, Fixed time, Fixed duration)
		{
			switch (type)
			{

				case (FixedTweenType.Linear):
					return _Linear(time, from, to - from, duration);
				case (FixedTweenType.BackIn):
					return _BackIn(time, from, to - from, duration);
				case (FixedTweenType.BackOut):
					return _BackOut(time, from, to - from, duration);
				case (FixedTweenType.BackInOut):
					return _BackInOut(time, from, to - from, duration);
				case (FixedTweenType.BackOutIn):
					return _BackOutIn(time, from, to - from, duration);

				case (FixedTweenType.BounceIn):
					return _BounceIn(time, from, to - from, duration);
				case (FixedTweenType.BounceOut):
					return _BounceOut(time, from, to - from, duration);
				case (FixedTweenType.BounceInOut):
					return _BounceInOut(time, from, to - from, duration);
				case (FixedTweenType.BounceOutIn):
					return _BounceOutIn(time, from, to - from, duration);

				case (FixedTweenType.CircularIn):
					return _CircularIn(time, from, to - from, duration);
				case (FixedTweenType.CircularOut):
					return _CircularOut(time, from, to - from, duration);
				case (FixedTweenType.CircularInOut):
					return _CircularInOut(time, from, to - from, duration);
				case (FixedTweenType.CircularOutIn):
					return _CircularOutIn(time, from, to - from, duration);

				case (FixedTweenType.CubicIn):
					return _CubicIn(time, from, to - from, duration);
				case (FixedTweenType.CubicOut):
					return _CubicOut(time, from, to - from, duration);
				case (FixedTweenType.CubicInOut):
					return _CubicInOut(time, from, to - from, duration);
				case (FixedTweenType.CubicOutIn):
					return _CubicOutIn(time, from, to - from, duration);

				case (FixedTweenType.ElasticIn):
					return _ElasticIn(time, from, to - from, duration);
				case (FixedTweenType.ElasticOut):
					return _ElasticOut(time, from, to - from, duration);
				case (FixedTweenType.ElasticInOut):
					return _ElasticInOut(time, from, to - from, duration);
				case (FixedTweenType.ElasticOutIn):
					return _ElasticOutIn(time, from, to - from, duration);

				case (FixedTweenType.ExponentialIn):
					return _ExponentialIn(time, from, to - from, duration);
				case (FixedTweenType.ExponentialOut):
					return _ExponentialOut(time, from, to - from, duration);
				case (FixedTweenType.ExponentialInOut):
					return _ExponentialInOut(time, from, to - from, duration);
				case (FixedTweenType.ExponentialOutIn):
					return _ExponentialOutIn(time, from, to - from, duration);

				case (FixedTweenType.QuadraticIn):
					return _QuadraticIn(time, from, to - from, duration);
				case (FixedTweenType.QuadraticOut):
					return _QuadraticOut(time, from, to - from, duration);
				case (FixedTweenType.QuadraticInOut):
					return _QuadraticInOut(time, from, to - from, duration);
				case (FixedTweenType.QuadraticOutIn):
					return _QuadraticOutIn(time, from, to - from, duration);

				case (FixedTweenType.QuarticIn):
					return _QuarticIn(time, from, to - from, duration);
				case (FixedTweenType.QuarticOut):
					return _QuarticOut(time, from, to - from, duration);
				case (FixedTweenType.QuarticInOut):
					return _QuarticInOut(time, from, to - from, duration);
				case (FixedTweenType.QuarticOutIn):
					return _QuarticOutIn(time, from, to - from, duration);

				case (FixedTweenType.QuinticIn):
					return _QuinticIn(time, from, to - from, duration);
				case (FixedTweenType.QuinticOut):
					return _QuinticOut(time, from, to - from, duration);
				case (FixedTweenType.QuinticInOut):
					return _QuinticInOut(time, from, to - from, duration);
				case (FixedTweenType.QuinticOutIn):
					return _QuinticOutIn(time, from, to - from, duration);

				case (FixedTweenType.SinusoidalIn):
					return _SinusoidalIn(time, from, to - from, duration);
				case (FixedTweenType.SinusoidalOut):
					return _SinusoidalOut(time, from, to - from, duration);
				case (FixedTweenType.SinusoidalInOut):
					return _SinusoidalInOut(time, from, to - from, duration);
				case (FixedTweenType.SinusoidalOutIn):
					return _SinusoidalOutIn(time, from, to - from, duration);

				case (FixedTweenType.Spring):
					return _Spring(time, from, to - from, duration);

				default:
					return _Linear(time, from, to - from, duration);
			}
		}

		/// <summary>Linear Easing. Moves at a constant rate.</summary>
		/// <param name="time">Current Time in seconds</param>
		/// <param name="start">Starting Value in units</param>
		/// <param name="delta">Delta Needed to Move in units</param>
		/// <param name="duration">Time Needed to Complete the Tween</param>
		/// <returns>Returns a tween given input</returns>
		private static Fixed _Linear(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// Example: from 10, to 20, time 1, duration 4 gives delta 10 and 10 * 1 / 4 + 10 =
			// 12.5.
			return delta * time / duration + start;
		}

		private static Fixed _QuadraticIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// The assignment inside the expression runs first, so the second read of time already
			// holds the normalized value t; the result is delta * t * t. At t = 0.5 this is a
			// quarter of delta.
			return delta * (time /= duration) * time + start;
		}

		private static Fixed _QuadraticOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// This equals delta * t * (2 - t), which rises fast and then flattens; at t = 0.5 it
			// gives 0.75 of delta.
			return -delta * (time /= duration) * (time - 2) + start;
		}

		private static Fixed _QuadraticInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// Dividing by half the duration puts time in the range zero to two, so values below
			// one are the first half and use a quadratic over half the delta.
			if ((time /= duration / 2) < 1)
				return delta / 2 * time * time + start;

			// With u = time - 1, this is delta / 2 * (1 + u * (2 - u)); at time 2, u is 1 and the
			// result is exactly start + delta.
			return -delta / 2 * (((time - 1) * ((time - 1) - 2)) - 1) + start;
		}

		private static Fixed _QuadraticOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// Doubling time lets each half reuse the full-duration curve. Example: with duration 2
			// and time 1.5, the second branch receives time 1 and start + delta / 2, so it is
			// halfway along the In half.
			if (time < duration / 2)
				return _QuadraticOut(time * 2, start, delta / 2, duration);

			return _QuadraticIn((time * 2) - duration, start + delta / 2, delta / 2, duration);
		}

		private static Fixed _CubicIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return delta * (time /= duration) * time * time + start;
		}

		private static Fixed _CubicOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// Shifting to u = t - 1 puts u between -1 and 0, and u^3 + 1 runs from 0 to 1; at t =
			// 0.5 it gives 0.875.
			return delta * (((time = time / duration - 1) * time * time) + 1) + start;
		}

		private static Fixed _CubicInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if ((time /= duration / 2) < 1) return delta / 2 * time * time * time + start;
			// Subtracting 2 moves the second half's time from one to two into -1 to 0, mirroring
			// the first half around the midpoint.
			return delta / 2 * ((time -= 2) * time * time + 2) + start;
		}

		private static Fixed _CubicOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if (time < duration / 2)
				return _CubicOut(time * 2, start, delta / 2, duration);

			return _CubicIn(time * 2 - duration, start + delta / 2, delta / 2, duration);
		}

		private static Fixed _QuarticIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return delta * (time /= duration) * time * time * time + start;
		}

		private static Fixed _QuarticOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// With u between -1 and 0, u^4 - 1 runs from 0 to -1, and the leading minus flips it
			// back to rise from 0 to delta.
			return -delta * ((time = time / duration - 1) * time * time * time - 1) + start;
		}

		private static Fixed _QuarticInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if ((time /= duration / 2) < 1) return delta / 2 * time * time * time * time + start;
			return -delta / 2 * ((time -= 2) * time * time * time - 2) + start;
		}

		private static Fixed _QuarticOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if (time < duration / 2)
				return _QuarticOut(time * 2, start, delta / 2, duration);

			return _QuarticIn((time * 2) - duration, start + delta / 2, delta / 2, duration);
		}

		private static Fixed _QuinticIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return delta * (time /= duration) * time * time * time * time + start;
		}

		private static Fixed _QuinticOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return delta * ((time = time / duration - 1) * time * time * time * time + 1) + start;
		}

		private static Fixed _QuinticInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if ((time /= duration / 2) < 1) return delta / 2 * time * time * time * time * time + start;
			return delta / 2 * ((time -= 2) * time * time * time * time + 2) + start;
		}

		private static Fixed _QuinticOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if (time < duration / 2)
				return _QuinticOut(time * 2, start, delta / 2, duration);

			return _QuinticIn((time * 2) - duration, start + delta / 2, delta / 2, duration);
		}

		private static Fixed _SinusoidalIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// This equals delta * (1 - cos(t * pi / 2)), which is zero at t = 0 and delta at t =
			// 1.
			return -delta * Fixed.Cos(time / duration * (Fixed.Pi / 2)) + delta + start;
		}

		private static Fixed _SinusoidalOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return delta * Fixed.Sin(time / duration * (Fixed.Pi / 2)) + start;
		}

		private static Fixed _SinusoidalInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// The cosine goes from 1 to -1 over the whole duration, so the bracket goes from 0 to
			// -2 and the result from start to start + delta.
			return -delta / 2 * (Fixed.Cos(Fixed.Pi * time / duration) - 1) + start;
		}

		private static Fixed _SinusoidalOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if (time < duration / 2)
				return _SinusoidalOut(time * 2, start, delta / 2, duration);

			return _SinusoidalIn((time * 2) - duration, start + delta / 2, delta / 2, duration);
		}

		private static Fixed _ExponentialIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// At t = 0 the power is 2^-10, so the curve starts at 1/1024 of delta above start
			// rather than exactly on it; at t = 1 it reaches delta.
			return delta * Fixed.Pow(2, 10 * (time / duration - 1)) + start;
		}

		private static Fixed _ExponentialOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// At t = 1 this yields delta * (1 - 1/1024), so the end value falls just short of
			// start + delta.
			return delta * (-Fixed.Pow(2, -10 * time / duration) + 1) + start;
		}

		private static Fixed _ExponentialInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if ((time /= duration / 2) < 1)
				return delta / 2 * Fixed.Pow(2, 10 * (time - 1)) + start;

			// The pre-decrement shifts time from one to two into zero to one before it is
			// multiplied by -10.
			return delta / 2 * (-Fixed.Pow(2, -10 * --time) + 2) + start;
		}

		private static Fixed _ExponentialOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if (time < duration / 2)
				return _ExponentialOut(time * 2, start, delta / 2, duration);

			return _ExponentialIn((time * 2) - duration, start + delta / 2, delta / 2, duration);
		}

		private static Fixed _CircularIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// Time is expected to stay within zero to duration so that 1 - t * t, the square
			// root's argument, does not go negative.
			return -delta * (Fixed.Sqrt(1 - (time /= duration) * time) - 1) + start;
		}

		private static Fixed _CircularOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// With u = t - 1 between -1 and 0, sqrt(1 - u^2) rises from 0 to 1 along a quarter
			// circle.
			return delta * Fixed.Sqrt(1 - (time = time / duration - 1) * time) + start;
		}

		private static Fixed _CircularInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if ((time /= duration / 2) < 1)
				return -delta / 2 * (Fixed.Sqrt(1 - time * time) - 1) + start;

			// Subtracting 2 maps the second half into -1 to 0, the same shape that CircularOut
			// uses, scaled by half the delta.
			return delta / 2 * (Fixed.Sqrt(1 - (time -= 2) * time) + 1) + start;
		}

		private static Fixed _CircularOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			if (time < duration / 2)
				return _CircularOut(time * 2, start, delta / 2, duration);

			return _CircularIn((time * 2) - duration, start + delta / 2, delta / 2, duration);
		}

		private static Fixed _Punch(Fixed amplitude, Fixed value)
		{
			Fixed s = 9;

			if (value == Fixed.Zero) return Fixed.Zero;
			if (value == Fixed.One) return Fixed.Zero;

			Fixed period = Fixed.One * 0.3m;
			s = period / (2 * Fixed.Pi) * Fixed.Asin(Fixed.Zero);

			return (amplitude * Fixed.Pow(2, -10 * value) * Fixed.Sin((value * 1 - s) * (2 * Fixed.Pi) / period));
		}

		private static Fixed _Spring(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			Fixed t = time / duration;
			// The clamp makes Spring the only easing here that holds its value at the ends when
			// time falls outside zero to duration.
			t = Fixed.Clamp(t, Fixed.Zero, Fixed.One);

			// The sine term oscillates faster as t grows (its frequency term has t cubed in it)
			// and is damped by (1 - t)^2.2. The final factor shrinks from 2.2 to 1, so at t = 0
			// the result is 0 and at t = 1 it is exactly 1.
			t = (Fixed.Sin(t * Fixed.Pi * (0.2m + 2.5m * t * t * t)) * Fixed.Pow(1 - t, 2.2m) + t) * (1 + 1.2m * (1 - t));
			return start + (delta * t);
		}

		private static Fixed _ElasticIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// The default amplitude of zero is below the magnitude of any non-zero delta, so the
			// longer overload replaces it with delta and uses a quarter-period phase.
			return _ElasticIn(time, start, delta, duration, 0, duration * 0.3m);
		}

		private static Fixed _ElasticIn(Fixed time, Fixed start, Fixed delta, Fixed duration, Fixed amplitude, Fixed period)
		{
			// The zero-delta return also keeps Asin(delta / amplitude) from dividing zero by a
			// zero amplitude.
			if (time == 0) return start;
			if (delta == Fixed.Zero) return start;

			// After normalizing, an exact end time returns the target directly instead of relying
			// on the oscillating formula.
			if ((time = time / duration) == Fixed.One) return start + delta;

			Fixed s;
			// The amplitude takes delta itself, not its magnitude, so a negative delta flips the
			// oscillation along with the direction of travel.
			if (amplitude < Fixed.Abs(delta))
			{
				amplitude = delta;
				s = period / 4;
			}
			else
			{
				s = period / ((2 * Fixed.Pi)) * Fixed.Asin(delta / amplitude);
			}

			// Subtracting one puts time between -1 and 0, so the envelope 2^(10u) grows from
			// 1/1024 to 1. Multiplying by duration converts back to time units, so the period,
			// which is also in time units, sets how many oscillations occur.
			return -(amplitude * Fixed.Pow(2, 10 * (time -= 1)) * Fixed.Sin((time * duration - s) * (2 * Fixed.Pi) / period)) + start;
		}

		private static Fixed _ElasticOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return _ElasticOut(time, start, delta, duration, 0, duration * 0.3m);
		}

		private static Fixed _ElasticOut(Fixed time, Fixed start, Fixed delta, Fixed duration, Fixed amplitude, Fixed period)
		{
			if (time == 0) return start;
			if (delta == Fixed.Zero) return start;

			if ((time = time / duration) == Fixed.One) return start + delta;

			Fixed s;
			if (amplitude < Fixed.Abs(delta))
			{
				amplitude = delta;
				s = period / 4;
			}
			else
			{
				s = period / ((2 * Fixed.Pi)) * Fixed.Asin(delta / amplitude);
			}

			// The envelope 2^(-10t) decays, so the oscillation settles onto start + delta.
			return (amplitude * Fixed.Pow(2, -10 * time) * Fixed.Sin((time * duration - s) * (2 * Fixed.Pi) / period) + delta + start);
		}

		private static Fixed _ElasticInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// The in-out variant uses a period of 0.45 of the duration instead of 0.3.
			return _ElasticInOut(time, start, delta, duration, 0, duration * 0.3m * 1.5m);
		}

		private static Fixed _ElasticInOut(Fixed time, Fixed start, Fixed delta, Fixed duration, Fixed amplitude, Fixed period)
		{
			if (time == 0) return start;
			if (delta == Fixed.Zero) return start;

			// Time is measured in half-durations here, so exactly 2 marks the end.
			if ((time = time / (duration / 2)) == 2) return start + delta;

			Fixed s;
			if (amplitude < Fixed.Abs(delta))
			{
				amplitude = delta;
				s = period / 4;
			}
			else
			{
				s = period / ((2 * Fixed.Pi)) * Fixed.Asin(delta / amplitude);
			}

			// The first half uses the growing envelope and the second the decaying one, each
			// scaled by 0.5. The amplitude is the full delta in both halves, which keeps each
			// half's swing within its half of the range.
			if (time < 1)
				return -0.5m * (amplitude * Fixed.Pow(2, 10 * (time -= 1)) * Fixed.Sin((time * duration - s) * (2 * Fixed.Pi) / period)) + start;

			return amplitude * Fixed.Pow(2, -10 * (time -= 1)) * Fixed.Sin((time * duration - s) * (2 * Fixed.Pi) / period) * 0.5m + delta + start;
		}

		private static Fixed _ElasticOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return _ElasticOutIn(time, start, delta, duration, 0, duration * 0.3m);
		}

		private static Fixed _ElasticOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration, Fixed amplitude, Fixed period)
		{
			// The amplitude and period are passed on unchanged, so the default zero amplitude
			// becomes delta / 2 inside each half.
			if (time < duration / 2)
				return _ElasticOut(time * 2, start, delta / 2, duration, amplitude, period);

			return _ElasticIn((time * 2) - duration, start + delta / 2, delta / 2, duration, amplitude, period);
		}

		private static Fixed _BackIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return _BackIn(time, start, delta, duration, 1.70158m);
		}

		private static Fixed _BackIn(Fixed time, Fixed start, Fixed delta, Fixed duration, Fixed overshootAmt)
		{
			// The factor (s + 1) * t - s is negative while t < s / (s + 1), about 0.63 with the
			// default, so the value first dips below start. At t = 0.5 it gives 0.25 * (1.35079 -
			// 1.70158), about -0.088 of delta.
			return delta * (time /= duration) * time * ((overshootAmt + 1) * time - overshootAmt) + start;
		}

		private static Fixed _BackOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return _BackOut(time, start, delta, duration, 1.70158m);
		}

		private static Fixed _BackOut(Fixed time, Fixed start, Fixed delta, Fixed duration, Fixed overshootAmt)
		{
			// With u = t - 1 between -1 and 0, the cubic term turns positive near the end, so the
			// value overshoots start + delta and then comes back to it at t = 1.
			return delta * ((time = time / duration - 1) * time * ((overshootAmt + 1) * time + overshootAmt) + 1) + start;
		}

		private static Fixed _BackInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return _BackInOut(time, start, delta, duration, 1.70158m);
		}

		private static Fixed _BackInOut(Fixed time, Fixed start, Fixed delta, Fixed duration, Fixed overshootAmt)
		{
			// The overshoot is scaled by 1.525 inside whichever branch runs, and only one branch
			// runs per call, so it is scaled once.
			if ((time = time / (duration / 2)) < 1)
				return delta / 2 * (time * time * (((overshootAmt *= (1.525m)) + 1) * time - overshootAmt)) + start;

			return delta / 2 * ((time -= 2) * time * (((overshootAmt *= (1.525m)) + 1) * time + overshootAmt) + 2) + start;
		}

		private static Fixed _BackOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			return _BackOutIn(time, start, delta, duration, 1.70158m);
		}

		private static Fixed _BackOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration, Fixed overshootAmt)
		{
			if (time < duration / 2)
				return _BackOut(time * 2, start, delta / 2, duration, overshootAmt);

			return _BackIn((time * 2) - duration, start + delta / 2, delta / 2, duration, overshootAmt);
		}

		private static Fixed _BounceIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// BounceIn mirrors BounceOut in both time and value. At time 0 it yields delta - delta
			// + start = start, and at time duration it yields delta - 0 + start.
			return delta - _BounceOut(duration - time, 0, delta, duration) + start;
		}

		private static Fixed _BounceOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// BounceOut is built from four parabolic pieces that split at 1/2.75, 2/2.75 and
			// 2.5/2.75 of the duration. The factor 7.5625 equals 2.75 squared, so the first piece
			// reaches exactly 1 at t = 1/2.75.
			if ((time /= duration) < (Fixed.One / (Fixed)2.75m))
			{
				return delta * (7.5625m * time * time) + start;
			}
			else if (time < ((Fixed)2 / (Fixed)2.75m))
			{
				// Each later piece centres on its own midpoint and reaches 1 at both of its edges;
				// for example 7.5625 * (0.5/2.75)^2 + 0.75 = 1. The dips get shallower, to 0.75,
				// 0.9375 and 0.984375.
				return delta * (7.5625m * (time -= ((Fixed)1.5m / (Fixed)2.75m)) * time + .75m) + start;
			}
			else if (time < ((Fixed)2.5m / (Fixed)2.75m))
			{
				return delta * (7.5625m * (time -= ((Fixed)2.25m / (Fixed)2.75m)) * time + .9375m) + start;
			}
			else
			{
				return delta * (7.5625m * (time -= ((Fixed)2.625m / (Fixed)2.75m)) * time + .984375m) + start;
			}
		}

		private static Fixed _BounceInOut(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// Each half passes a start of zero and the full delta and scales the result by 0.5;
			// start is added afterwards, and the second half also adds half the delta.
			if (time < duration / 2)
				return _BounceIn(time * 2, 0, delta, duration) * 0.5m + start;

			return _BounceOut(time * 2 - duration, 0, delta, duration) * 0.5m + delta * 0.5m + start;
		}

		private static Fixed _BounceOutIn(Fixed time, Fixed start, Fixed delta, Fixed duration)
		{
			// The bounces settle onto the midpoint first and then leave it toward the end, with
			// each half covering half the delta.
			if (time < duration / 2)
				return _BounceOut(time * 2, start, delta / 2, duration);

			return _BounceIn(time * 2 - duration, start + delta / 2, delta / 2, duration);
		}
	}
}
