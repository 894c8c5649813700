using UnityEngine;

public partial class SwayRotate : MonoBehaviour {

	public float xSpeed = 1.0f;
	public float xAngle = 0.0f;
	public float xOffset = 0.0f;

	public float ySpeed = 1.0f;
	public float yAngle = 0.0f;
	public float yOffset = 0.0f;

	public float zSpeed = 1.0f;
	public float zAngle = 0.0f;
	public float zOffset = 0.0f;

	public bool reset;
	public bool randomTime = true;

	private Vector3 _originalEuler;

	private void Awake () {
		_originalEuler = transform.localEulerAngles;

		// One random start time for all three axes, so separate objects sway out of step; none
		// with randomTime off.
		float timez = randomTime ? Random.Range(0,1000) : 0;

		xOffset += timez;
		yOffset += timez;
		zOffset += timez;
	}

	// Update is called once per frame
	private void Update () {
		float time = Time.time;

		// With randomTime off, setting reset zeroes the phase at the current time, so every axis
		// restarts from its base angle.
		if(reset) {
			if(!randomTime) {
				xOffset = -time;
				yOffset = -time;
				zOffset = -time;
			}
			reset = false;
		}

		// Each axis swings by up to its angle in degrees either side of the Awake rotation. The
		// period is 2π divided by the speed, in seconds.
		transform.localEulerAngles = _originalEuler + new Vector3(
			Mathf.Sin((time + xOffset) * xSpeed) * xAngle, 
			Mathf.Sin((time + yOffset) * ySpeed) * yAngle,
			Mathf.Sin((time + zOffset) * zSpeed) * zAngle
		);
	}

	public void Reset () {
		transform.localEulerAngles = _originalEuler;
	}
}
