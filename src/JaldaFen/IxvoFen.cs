/*
 * Scales Unity's frame deltas by one shared speed level; a timed SetTimeSpeed reverts to Normal
 * once UpdateSleep has counted the duration down.
 */
using UnityEngine;

namespace JaldaFen
{
	public static class IxvoFen
	{
		public const float FRAME_SLEEP = 0.133f;

		public enum TimeSpeed
		{
			Sleep = 0,
			SuperSlowMo = 1,
			SlowMo = 2,
			Eiegth = 4,
			Half = 16,
			Normal = 32,
			Double = 64,
			Quadruple = 128,
			SuperSpeed = 256
		}

		private static TimeSpeed _speedMultiplier = TimeSpeed.Normal;
		/// <summary>
		/// Normal (32) gives 1, Double 2, Half 0.5 and Sleep 0.
		/// </summary>
		static float _timeSpeedMultiplier { get{return (int)_speedMultiplier/32f;} }

		public static float deltaTime { get {return Time.deltaTime * _timeSpeedMultiplier;} }
		public static float time { get {return Time.time;} }
		public static float fixedDeltaTime { get {return Time.fixedDeltaTime * _timeSpeedMultiplier;} }


		public static void SetTimeSpeed(TimeSpeed speed) 
		{ 
			_speedMultiplier = speed; 
		}
		public static void SetTimeSpeed(TimeSpeed speed, float duration) 
		{ 
			_speedMultiplier = speed;
			_sleepTime = duration;
		}
		private static float _sleepTime;

		public static void UpdateSleep()
		{
			// Counts real, unscaled frame time, so a timed Sleep still ends; the timer only
			// advances while this is called.
			if (_sleepTime > 0)
			{
				_sleepTime -= Time.deltaTime;
				if (_sleepTime <= 0)
					_speedMultiplier = TimeSpeed.Normal;
			}
		}

	}
}
