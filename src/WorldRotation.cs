/*
 * Spins the object 0.05 degrees about its local y axis each frame, for example 3 degrees per
 * second at 60 frames.
 */
using UnityEngine;

public class WorldRotation : MonoBehaviour {

	private void Update () {
		transform.Rotate(0, 0.05f, 0);
	}
}
