/*
 * Exposes scene-wide physics settings through static properties that read the jFiz component found
 * in the scene. TankFizz groups serialized tank tuning values under inspector headers.
 */
using System;
using UnityEngine;

public class jFiz : MonoBehaviour
{
	private static jFiz _Instance
	{
		get
		{
			// The lookup runs on first use and its result is cached. While no jFiz exists, the
			// lookup repeats on each access and returns null, so the static properties below need
			// one in the scene.
			if (null == __instance)
			{
				__instance = FindObjectOfType<jFiz>();
			}
			return __instance;
		}
	}

	private static jFiz __instance = null;

	[SerializeField]
	private bool _DrawFixedObjectExtents = true;

	[SerializeField]
	private TankFizz _TankPhysics = new TankFizz();

	public static bool DrawFixedObjectExtents {get{ return _Instance._DrawFixedObjectExtents;}}

	public static TankFizz TankThings{ get{ return _Instance._TankPhysics; } }

	[Serializable]
	public class TankFizz
	{
		[Header("Power")]
		public float PowerMin = 10.0f;
		public float PowerMax = 100.0f;

		[Header("Friction")]
		public float FrictionMin = 0.05f;
		public float FrictionMax = 1.0f;
		public float FrictionRamp = 0.85f;

		[Header("Springiness")]
		public float Springiness = 1.0f;
		public float SpringMass = 45;
		public float SpringDamping = 0.9f;
		public float SpinMass = 20;
		public float SpinDamping = 0.8f;

		[Header("Weeble")]
		public float WeebleRadius = 0.5f;
		public float MaxWeebleAngle = 60.0f;

		[Header("Tracks")]
		public float TracksPosDelta = 0.85f;
		public float TracksRotDelta = 0.65f;

		[Header("Bonk Power")]
		public float ReachedPosPower = 5.0f;
		public float HopWobblePower = 5.0f;
		public float TankBonkPower = 5.0f;
		public float WallBonkPower = 5.0f;
		public float ObstacleBonkPower = 5.0f;
	}
}
