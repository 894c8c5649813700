/*
 * Two enums name the same forty-two easing curves in the same order, one for float tweens and one
 * for Fixed tweens, so a cast between them keeps the curve.
 */
namespace JaldaFen
{
	// Curve names for FloatTween.Interpolate and FixedTween.Interpolate.
	public enum FloatTweenType
	{
		/// <summary>
		/// With no explicit values, Linear is 0, each family takes four values in In, Out, InOut,
		/// OutIn order, and Spring is 41.
		/// </summary>
		Linear,
		BackIn, BackOut, BackInOut, BackOutIn,
		BounceIn, BounceOut, BounceInOut, BounceOutIn,
		CircularIn, CircularOut, CircularInOut, CircularOutIn,
		CubicIn, CubicOut, CubicInOut, CubicOutIn,
		ElasticIn, ElasticOut, ElasticInOut, ElasticOutIn,
		ExponentialIn, ExponentialOut, ExponentialInOut, ExponentialOutIn,
		QuadraticIn, QuadraticOut, QuadraticInOut, QuadraticOutIn,
		QuarticIn, QuarticOut, QuarticInOut, QuarticOutIn,
		QuinticIn, QuinticOut, QuinticInOut, QuinticOutIn,
		SinusoidalIn, SinusoidalOut, SinusoidalInOut, SinusoidalOutIn,
		Spring
	}

	/// <summary>
	/// Mirrors FloatTweenType member for member, so a curve added to one needs the same place in
	/// the other.
	/// </summary>
	public enum FixedTweenType
	{
		Linear,
		BackIn, BackOut, BackInOut, BackOutIn,
		BounceIn, BounceOut, BounceInOut, BounceOutIn,
		CircularIn, CircularOut, CircularInOut, CircularOutIn,
		CubicIn, CubicOut, CubicInOut, CubicOutIn,
		ElasticIn, ElasticOut, ElasticInOut, ElasticOutIn,
		ExponentialIn, ExponentialOut, ExponentialInOut, ExponentialOutIn,
		QuadraticIn, QuadraticOut, QuadraticInOut, QuadraticOutIn,
		QuarticIn, QuarticOut, QuarticInOut, QuarticOutIn,
		QuinticIn, QuinticOut, QuinticInOut, QuinticOutIn,
		SinusoidalIn, SinusoidalOut, SinusoidalInOut, SinusoidalOutIn,
		Spring
	}
}
