/*
 * Converts a start value, an end value and an elapsed time into an eased value using one of many
 * easing curves, for animating numbers such as positions or alpha. The public Interpolate turns
 * from and to into a start and a delta and dispatches on the curve type to a private static
 * function. Each function takes (time, start, delta, duration), divides time by duration, and for
 * time in 0..duration mostly yields start at time 0 and start + delta at time = duration. The
 * OutIn variants reuse the Out and In functions on the two halves of the time and value range.
 * Nothing holds state, so calls can happen in any order, but duration must be nonzero because
 * every curve divides by it.
 */
using UnityEngine;


namespace JaldaFen
{
	/// <summary>
	/// Holds no fields; every member is static, so instances carry nothing.
	/// </summary>
	public class FloatTween
	{
		/// <summary>
		/// Interpolates between from and to using a set curve.
		/// </summary>
		public static float Interpolate(FloatTweenType type, float from, float to, float time, float duration)
		{
			float result;
			// Each case passes to - from as the delta, so the curve functions work with a start
			// and a signed change; a from above to gives a negative delta, and the curve mirrors
			// downward.
			switch (type)
			{
				case FloatTweenType.Linear:
					result = _Linear(time, from, to - from, duration);
					break;

				case FloatTweenType.BackIn:
					result = _BackIn(time, from, to - from, duration);
					break;

				case FloatTweenType.BackOut:
					result = _BackOut(time, from, to - from, duration);
					break;

				case FloatTweenType.BackInOut:
					result = _BackInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.BackOutIn:
					result = _BackOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.BounceIn:
					result = _BounceIn(time, from, to - from, duration);
					break;

				case FloatTweenType.BounceOut:
					result = _BounceOut(time, from, to - from, duration);
					break;

				case FloatTweenType.BounceInOut:
					result = _BounceInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.BounceOutIn:
					result = _BounceOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.CircularIn:
					result = _CircularIn(time, from, to - from, duration);
					break;

				case FloatTweenType.CircularOut:
					result = _CircularOut(time, from, to - from, duration);
					break;

				case FloatTweenType.CircularInOut:
					result = _CircularInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.CircularOutIn:
					result = _CircularOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.CubicIn:
					result = _CubicIn(time, from, to - from, duration);
					break;

				case FloatTweenType.CubicOut:
					result = _CubicOut(time, from, to - from, duration);
					break;

				case FloatTweenType.CubicInOut:
					result = _CubicInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.CubicOutIn:
					result = _CubicOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.ElasticIn:
					result = _ElasticIn(time, from, to - from, duration);
					break;

				case FloatTweenType.ElasticOut:
					result = _ElasticOut(time, from, to - from, duration);
					break;

				case FloatTweenType.ElasticInOut:
					result = _ElasticInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.ElasticOutIn:
					result = _ElasticOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.ExponentialIn:
					result = _ExponentialIn(time, from, to - from, duration);
					break;

				case FloatTweenType.ExponentialOut:
					result = _ExponentialOut(time, from, to - from, duration);
					break;

				case FloatTweenType.ExponentialInOut:
					result = _ExponentialInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.ExponentialOutIn:
					result = _ExponentialOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.QuadraticIn:
					result = _QuadraticIn(time, from, to - from, duration);
					break;

				case FloatTweenType.QuadraticOut:
					result = _QuadraticOut(time, from, to - from, duration);
					break;

				case FloatTweenType.QuadraticInOut:
					result = _QuadraticInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.QuadraticOutIn:
					result = _QuadraticOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.QuarticIn:
					result = _QuarticIn(time, from, to - from, duration);
					break;

				case FloatTweenType.QuarticOut:
					result = _QuarticOut(time, from, to - from, duration);
					break;

				case FloatTweenType.QuarticInOut:
					result = _QuarticInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.QuarticOutIn:
					result = _QuarticOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.QuinticIn:
					result = _QuinticIn(time, from, to - from, duration);
					break;

				case FloatTweenType.QuinticOut:
					result = _QuinticOut(time, from, to - from, duration);
					break;

				case FloatTweenType.QuinticInOut:
					result = _QuinticInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.QuinticOutIn:
					result = _QuinticOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.SinusoidalIn:
					result = _SinusoidalIn(time, from, to - from, duration);
					break;

				case FloatTweenType.SinusoidalOut:
					result = _SinusoidalOut(time, from, to - from, duration);
					break;

				case FloatTweenType.SinusoidalInOut:
					result = _SinusoidalInOut(time, from, to - from, duration);
					break;

				case FloatTweenType.SinusoidalOutIn:
					result = _SinusoidalOutIn(time, from, to - from, duration);
					break;

				case FloatTweenType.Spring:
					result = _Spring(time, from, to - from, duration);
					break;

				// Any enum value without its own case falls back to the straight line.
				default:
					result = _Linear(time, from, to - from, duration);
					break;
			}

			return result;
		}

		#region Original Source
		static float _Linear(float time, float start, float delta, float duration)
		{
			// Example: from 2 and to 10 give a delta of 8; at time 1 of duration 4 the result is 8
			// * 1 / 4 + 2 = 4.
			return delta * time / duration + start;
		}

		static float _QuadraticIn(float time, float start, float delta, float duration)
		{
			// Normalizing first lets every polynomial curve below work on t in 0..1, where t^n
			// also stays in 0..1.
			time /= duration;
			return delta * time * time + start;
		}

		static float _QuadraticOut(float time, float start, float delta, float duration)
		{
			time /= duration;
			// -t(t - 2) equals 2t - t², which is 0 at t = 0 and 1 at t = 1; at t = 0.5 it gives
			// 0.75 of delta.
			return -delta * time * (time - 2f) + start;
		}

		static float _QuadraticInOut(float time, float start, float delta, float duration)
		{
			// Dividing by half the duration maps time onto 0..2, so t < 1 is the first half and
			// covers delta / 2 with the In curve.
			time /= duration / 2f;
			if (time < 1f)
				return delta / 2f * time * time + start;

			// Shifting t back to 0..1 makes the second half run from delta / 2 at t = 0 to delta
			// at t = 1, so the two halves meet without a jump.
			--time;
			return -delta / 2f * (time * (time - 2f) - 1f) + start;
		}

		static float _QuadraticOutIn(float time, float start, float delta, float duration)
		{
			// The first half doubles time so the Out curve runs its full length over half the
			// duration, moving only delta / 2.
			if (time < duration / 2f)
				return _QuadraticOut(time * 2f, start, delta / 2f, duration);

			// Example with duration 1 and time 0.75: the In curve gets time 0.5, starting at start
			// + delta / 2 and adding a further delta / 4 share of its curve.
			return _QuadraticIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration);
		}

		static float _CubicIn(float time, float start, float delta, float duration)
		{
			time /= duration;
			return delta * time * time * time + start;
		}

		static float _CubicOut(float time, float start, float delta, float duration)
		{
			time /= duration;
			// After the shift t runs from -1 to 0, so t³ + 1 runs from 0 to 1.
			--time;
			return delta * (time * time * time + 1f) + start;
		}

		static float _CubicInOut(float time, float start, float delta, float duration)
		{
			time /= duration / 2f;
			if (time < 1f)
				return (delta / 2f) * time * time * time + start;

			// Moving t from 1..2 to -1..0 makes t³ + 2 run from 1 to 2, so this half spans delta /
			// 2 to delta.
			time -= 2f;
			return (delta / 2f) * (time * time * time + 2f) + start;
		}

		static float _CubicOutIn(float time, float start, float delta, float duration)
		{
			if (time < duration / 2f)
				return _CubicOut(time * 2f, start, delta / 2f, duration);

			return _CubicIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration);
		}

		static float _QuarticIn(float time, float start, float delta, float duration)
		{
			time /= duration;
			return delta * time * time * time * time + start;
		}

		static float _QuarticOut(float time, float start, float delta, float duration)
		{
			time /= duration;
			--time;
			// With t in -1..0, 1 - t⁴ rises from 0 to 1.
			return -delta * (time * time * time * time - 1f) + start;
		}

		static float _QuarticInOut(float time, float start, float delta, float duration)
		{
			time /= duration / 2f;
			if (time < 1f)
				return delta / 2f * time * time * time * time + start;

			time -= 2f;
			// With t in -1..0, 2 - t⁴ rises from 1 to 2, which becomes delta / 2 to delta after
			// scaling.
			return -delta / 2f * (time * time * time * time - 2f) + start;
		}

		static float _QuarticOutIn(float time, float start, float delta, float duration)
		{
			if (time < duration / 2f)
				return _QuarticOut(time * 2f, start, delta / 2f, duration);

			return _QuarticIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration);
		}

		static float _QuinticIn(float time, float start, float delta, float duration)
		{
			time /= duration;
			return delta * time * time * time * time * time + start;
		}

		static float _QuinticOut(float time, float start, float delta, float duration)
		{
			time /= duration;
			--time;
			return delta * (time * time * time * time * time + 1f) + start;
		}

		static float _QuinticInOut(float time, float start, float delta, float duration)
		{
			time /= duration / 2f;
			if (time < 1f)
				return delta / 2f * time * time * time * time * time + start;

			time -= 2f;
			return delta / 2f * (time * time * time * time * time + 2f) + start;
		}

		static float _QuinticOutIn(float time, float start, float delta, float duration)
		{
			if (time < duration / 2f)
				return _QuinticOut(time * 2f, start, delta / 2f, duration);

			return _QuinticIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration);
		}

		static float _SinusoidalIn(float time, float start, float delta, float duration)
		{
			// The cosine of a quarter turn falls from 1 to 0, so -cos + 1 rises from 0 to 1 as
			// time goes from 0 to duration.
			return -delta * Mathf.Cos(time / duration * (Mathf.PI / 2f)) + delta + start;
		}

		static float _SinusoidalOut(float time, float start, float delta, float duration)
		{
			return delta * Mathf.Sin(time / duration * (Mathf.PI / 2f)) + start;
		}

		static float _SinusoidalInOut(float time, float start, float delta, float duration)
		{
			return -delta / 2f * (Mathf.Cos(Mathf.PI * time / duration) - 1f) + start;
		}

		static float _SinusoidalOutIn(float time, float start, float delta, float duration)
		{
			if (time < duration / 2f)
				return _SinusoidalOut(time * 2f, start, delta / 2f, duration);

			return _SinusoidalIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration);
		}

		static float _ExponentialIn(float time, float start, float delta, float duration)
		{
			// At time 0 this yields start + delta / 1024 rather than exactly start, because
			// 2^(-10) is not zero.
			return delta * Mathf.Pow(2f, 10f * (time / duration - 1f)) + start;
		}

		static float _ExponentialOut(float time, float start, float delta, float duration)
		{
			// At time = duration the factor is 1 - 2^(-10), so the result is about 0.999 of the
			// way to the end value.
			return delta * (-Mathf.Pow(2f, -10f * time / duration) + 1f) + start;
		}

		static float _ExponentialInOut(float time, float start, float delta, float duration)
		{
			// Time is mapped onto 0..2; the first branch covers the first half, and the second
			// shifts t back to 0..1.
			time /= duration / 2f;
			if (time < 1f)
				return delta / 2f * Mathf.Pow(2f, 10f * (time - 1f)) + start;

			--time;
			return delta / 2f * (-Mathf.Pow(2f, -10f * time) + 2f) + start;
		}

		static float _ExponentialOutIn(float time, float start, float delta, float duration)
		{
			if (time < duration / 2f)
				return _ExponentialOut(time * 2f, start, delta / 2f, duration);

			return _ExponentialIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration);
		}

		static float _CircularIn(float time, float start, float delta, float duration)
		{
			time /= duration;
			// Time must stay within 0..duration; outside it 1 - t² turns negative and Mathf.Sqrt
			// returns NaN.
			return -delta * (Mathf.Sqrt(1f - time * time) - 1f) + start;
		}

		static float _CircularOut(float time, float start, float delta, float duration)
		{
			time /= duration;
			--time;
			// With t shifted to -1..0, the root rises from 0 to 1, tracing a quarter circle.
			return delta * Mathf.Sqrt(1f - time * time) + start;
		}

		static float _CircularInOut(float time, float start, float delta, float duration)
		{
			time /= duration / 2f;
			if (time < 1f)
				return -delta / 2f * (Mathf.Sqrt(1f - time * time) - 1f) + start;

			time -= 2f;
			return delta / 2f * (Mathf.Sqrt(1f - time * time) + 1f) + start;
		}

		static float _CircularOutIn(float time, float start, float delta, float duration)
		{
			if (time < duration / 2f)
				return _CircularOut(time * 2f, start, delta / 2f, duration);

			return _CircularIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration);
		}

		static float _Punch(float amplitude, float value)
		{
			var s = 9f;
			if (value == 0f)
				return 0f;

			if (value == 1f)
				return 0f;

			var period = 0.3f;
			s = period / (2f * Mathf.PI) * Mathf.Asin(0f);

			return (amplitude * Mathf.Pow(2f, -10f * value) * Mathf.Sin((value * 1f - s) * (2f * Mathf.PI) / period));
		}

		static float _Spring(float time, float start, float delta, float duration)
		{
			// This is the only curve that clamps its progress, so times before 0 or after duration
			// return start or start + delta exactly.
			float time01 = time / duration;
			time01 = Mathf.Clamp01(time01);
			// The sine term oscillates more and more quickly as t grows, and (1 - t)^2.2 damps it;
			// the trailing factor drops from 2.2 to 1. Example: t = 0.5 gives about (0.72 * 0.218
			// + 0.5) * 1.6 ≈ 1.05, overshooting the end slightly before settling at exactly 1 when
			// t = 1.
			time01 = (Mathf.Sin(time01 * Mathf.PI * (.2f + 2.5f * time01 * time01 * time01)) *
					  Mathf.Pow(1f - time01, 2.2f) + time01) * (1f + (1.2f * (1f - time01)));

			return start + delta * time01;
		}

		static float _ElasticIn(float time, float start, float delta, float duration)
		{
			// Amplitude 0 always loses to any nonzero delta in the check below, so the wave
			// amplitude becomes delta and the phase becomes period / 4; the period is 30% of the
			// duration.
			return _ElasticIn(time, start, delta, duration, 0f, duration * 0.3f);
		}

		static float _ElasticIn(float time, float start, float delta, float duration, float amplitude, float period)
		{
			// These early exits pin the ends exactly: time 0 or a zero delta gives start, and the
			// exact end time gives start + delta.
			if (time == 0f)
				return start;

			if (delta == 0f)
				return start;

			// The assignment normalizes time inside the comparison, so later lines see time in
			// 0..1; only an exact match with duration takes this exit.
			if ((time = time / duration) == 1f)
				return start + delta;
			
			float s;
			// A caller's amplitude larger than |delta| keeps its size and derives the phase from
			// Asin(delta / amplitude) instead.
			if (amplitude < Mathf.Abs(delta))
			{
				amplitude = delta;
				s = period / 4f;
			}
			else
			{
				s = period / (2f * Mathf.PI) * Mathf.Asin(delta / amplitude);
			}

			// C# evaluates operands left to right, so time -= 1 inside Pow runs before Sin reads
			// time; both see t - 1, in -1..0, and reordering the factors would change the result.
			return -(amplitude * Mathf.Pow(2f, 10f * (time -= 1f)) * Mathf.Sin((time * duration - s) * (2f * Mathf.PI) / period)) + start;
		}

		static float _ElasticOut(float time, float start, float delta, float duration)
		{
			return _ElasticOut(time, start, delta, duration, 0f, duration * 0.3f);
		}

		static float _ElasticOut(float time, float start, float delta, float duration, float amplitude,
			float period)
		{
			if (time == 0f)
				return start;

			if (delta == 0f)
				return start;

			if ((time = time / duration) == 1f)
				return start + delta;

			float s;
			if (amplitude < Mathf.Abs(delta))
			{
				amplitude = delta;
				s = period / 4f;
			}
			else
			{
				s = period / (2f * Mathf.PI) * Mathf.Asin(delta / amplitude);
			}

			return amplitude * Mathf.Pow(2f, -10f * time) * Mathf.Sin((time * duration - s) * (2f * Mathf.PI) / period) + delta + start;
		}

		static float _ElasticInOut(float time, float start, float delta, float duration)
		{
			// In-out uses a period 1.5 times longer, at 45% of the duration, since each half
			// covers only half the time.
			return _ElasticInOut(time, start, delta, duration, 0, duration * 0.3f * 1.5f);
		}

		static float _ElasticInOut(float time, float start, float delta, float duration, float amplitude, float period)
		{
			if (time == 0f)
				return start;

			if (delta == 0f)
				return start;

			// Time is mapped onto 0..2, so the exact end value is returned when time equals
			// duration.
			if ((time = time / (duration / 2f)) == 2f)
				return start + delta;

			float s;
			if (amplitude < Mathf.Abs(delta))
			{
				amplitude = delta;
				s = period / 4f;
			}
			else
			{
				s = period / (2f * Mathf.PI) * Mathf.Asin(delta / amplitude);
			}

			// In the first half time -= 1 puts t in -1..0, giving a growing oscillation scaled by
			// -0.5 around start.
			if (time < 1f)
				return -.5f * (amplitude * Mathf.Pow(2f, 10f * (time -= 1f)) * Mathf.Sin((time * duration - s) * (2f * Mathf.PI) / period)) + start;
			// In the second half t lands in 0..1, giving a decaying oscillation scaled by 0.5 and
			// offset to settle on start + delta.
			return amplitude * Mathf.Pow(2f, -10f * (time -= 1f)) * Mathf.Sin((time * duration - s) * (2f * Mathf.PI) / period) * .5f + delta + start;
		}

		static float _ElasticOutIn(float time, float start, float delta, float duration)
		{
			return _ElasticOutIn(time, start, delta, duration, 0f, duration * 0.3f);
		}

		static float _ElasticOutIn(float time, float start, float delta, float duration, float amplitude,
			float period)
		{
			// Each half calls the six-argument variants with delta / 2, so the zero amplitude is
			// raised to delta / 2 inside them.
			if (time < duration / 2f)
				return _ElasticOut(time * 2f, start, delta / 2f, duration, amplitude, period);

			return _ElasticIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration, amplitude, period);
		}

		static float _BackIn(float time, float start, float delta, float duration)
		{
			// The overshoot constant sets how far the curve dips below start before moving toward
			// the end value.
			return _BackIn(time, start, delta, duration, 1.70158f);
		}

		static float _BackIn(float time, float start, float delta, float duration, float overshootAmt)
		{
			// time is normalized inside the expression before its later reads. Example: at t =
			// 0.5, 0.25 * (2.70158 * 0.5 - 1.70158) ≈ -0.088, so the value dips about 8.8% of
			// delta below start.
			return delta * (time /= duration) * time * ((overshootAmt + 1f) * time - overshootAmt) + start;
		}

		static float _BackOut(float time, float start, float delta, float duration)
		{
			return _BackOut(time, start, delta, duration, 1.70158f);
		}

		static float _BackOut(float time, float start, float delta, float duration, float overshootAmt)
		{
			// With t shifted to -1..0, the bracket is -1 + 1 = 0 at the start and 1 at the end,
			// rising past 1 in between.
			return delta * ((time = time / duration - 1f) * time * ((overshootAmt + 1f) * time + overshootAmt) + 1f) + start;
		}

		static float _BackInOut(float time, float start, float delta, float duration)
		{
			return _BackInOut(time, start, delta, duration, 1.70158f);
		}

		static float _BackInOut(float time, float start, float delta, float duration, float overshootAmt)
		{
			if ((time = time / (duration / 2f)) < 1f)
			{
				// Multiplying overshoot by 1.525 raises it to about 2.595 for each half; each
				// branch returns, so the scaling happens once per call.
				return delta / 2f * (time * time * (((overshootAmt *= (1.525f)) + 1f) * time - overshootAmt)) + start;
			}
			return delta / 2f * ((time -= 2f) * time * (((overshootAmt *= (1.525f)) + 1f) * time + overshootAmt) + 2f) + start;
		}

		static float _BackOutIn(float time, float start, float delta, float duration)
		{
			return _BackOutIn(time, start, delta, duration, 1.70158f);
		}

		static float _BackOutIn(float time, float start, float delta, float duration, float overshootAmt)
		{
			if (time < duration / 2f)
				return _BackOut(time * 2f, start, delta / 2f, duration, overshootAmt);

			return _BackIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration, overshootAmt);
		}

		static float _BounceIn(float time, float start, float delta, float duration)
		{
			// Mirrors the bounce-out curve in time and value, so the bounces come at the start and
			// the end value is reached last.
			return delta - _BounceOut(duration - time, 0f, delta, duration) + start;
		}

		static float _BounceOut(float time, float start, float delta, float duration)
		{
			// The curve is four parabolas scaled by 7.5625 (2.75²); the first rises from 0 to
			// exactly 1 at t = 1/2.75.
			if ((time = time / duration) < (1f / 2.75f))
			{
				return delta * (7.5625f * time * time) + start;
			}
			if (time < (2f / 2.75f))
			{
				// The later parabolas are smaller arcs whose low points are 0.75, 0.9375 and
				// 0.984375. Example: t = 0.5 falls here, t becomes -0.0455, and the result is
				// about 0.766 of delta.
				return delta * (7.5625f * (time -= (1.5f / 2.75f)) * time + .75f) + start;
			}
			if (time < (2.5f / 2.75f))
			{
				return delta * (7.5625f * (time -= (2.25f / 2.75f)) * time + .9375f) + start;
			}
			return delta * (7.5625f * (time -= (2.625f / 2.75f)) * time + .984375f) + start;
		}

		static float _BounceInOut(float time, float start, float delta, float duration)
		{
			// Unlike the other in-out curves, this one evaluates the full-delta curve from zero
			// and halves its result, then adds start.
			if (time < duration / 2f)
				return _BounceIn(time * 2f, 0f, delta, duration) * 0.5f + start;

			// The second half adds delta / 2 so it continues from where the first half ended.
			return _BounceOut(time * 2f - duration, 0f, delta, duration) * 0.5f + delta * 0.5f + start;
		}

		static float _BounceOutIn(float time, float start, float delta, float duration)
		{
			// Bounce-out moves through the first half of delta, then bounce-in moves through the
			// second half, starting at start + delta / 2.
			if (time < duration / 2f)
				return _BounceOut(time * 2f, start, delta / 2f, duration);

			return _BounceIn((time * 2f) - duration, start + delta / 2f, delta / 2f, duration);
		}

		#endregion
	}
}
