using UnityEngine;


namespace JaldaFen
{
	/// <summary>
	/// A <see cref="ScriptableObject"/> holding a custom tweening curve.
	/// </summary>
	public class TweenCurve : ScriptableObject
	{
		/// <summary>
		/// A custom tweening curve
		/// </summary>
		public AnimationCurve curve;
	}
}
