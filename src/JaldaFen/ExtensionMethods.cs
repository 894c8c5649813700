using System.Diagnostics;
using UnityEngine;


namespace JaldaFen
{
	/// <summary>
	/// A static class containing Extension methods and general helper methods.
	/// </summary>
	public static class ExtensionMethods
	{
		/// <summary>
		/// Sets and returns alpha value.
		/// </summary>
		public static Color SetAlpha(this Color color, float alpha)
		{
			// Color is a struct passed by value, so this changes only the local copy and the
			// caller must use the returned value.
			color.a = alpha;
			return color;
		}

		/// <summary>
		/// Sets and returns alpha value without modifying the original.
		/// </summary>
		public static Color ReplaceAlpha(this Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}

		/// <summary>
		/// The component's transform as a RectTransform (UI objects carry one).
		/// </summary>
		public static RectTransform rectTransform(this Component component)
		{
			return component.transform as RectTransform;
		}

		/// <summary>
		/// With the Conditional attribute, calls to this method are removed from builds where DEBUG
		/// is not defined, so argument expressions are not evaluated there.
		/// </summary>
		[Conditional("DEBUG")]
		public static void GroupLogWarning(LogGroup logGroup, string message)
		{
		}

		[Conditional("DEBUG")]
		public static void GroupLogError(LogGroup logGroup, string message)
		{
		}

		/// <summary>
		/// The possible log groups.
		/// </summary>
		public enum LogGroup
		{
			/// <summary>
			/// Each group is a single bit so groups can be combined with bitwise OR; None is bit 0,
			/// not zero.
			/// </summary>
			None = 1 << 0,
			Networking = 1 << 1,
			Moves = 1 << 2,
			Player = 1 << 3,
			AI = 1 << 4,
			Animations = 1 << 5,
			SFX = 1 << 6,
			Input = 1 << 7,
		}
	}
}
