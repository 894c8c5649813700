/*
 * Emits tread-trail particles in proportion to how far the object moved since the last frame,
 * rotated to follow direction.
 */
using UnityEngine;

public partial class TreadTrail : MonoBehaviour {
	public ParticleSystem trailParticleSystem;
	public float emissionRateMultiplier = 1f;
	public Vector3 direction;
	private Vector3 _previousPosition;

	void Awake() {
		trailParticleSystem.Stop();
	}

	void Update() {
		float distMoved = Vector3.Distance(_previousPosition, transform.position);
		
		var main = trailParticleSystem.main;
		var emission = trailParticleSystem.emission;

		// Moving 0.05 units in a frame with multiplier 1 sets 10 particles per second; standing
		// still sets 0.
		emission.rateOverTime = distMoved * 200f * emissionRateMultiplier;

		var rotation = main.startRotation;
		rotation.constant = Mathf.Deg2Rad*(Game.VecAngle(new Vector2(direction.x, direction.z)) + 90);
		main.startRotation = rotation;

		_previousPosition = transform.position;
	}
}
