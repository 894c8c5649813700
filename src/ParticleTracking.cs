/*
 * Holds the object's starting world rotation each frame and, when target is set, copies the
 * target's world position.
 */
using UnityEngine;
using JaldaFen;

public class ParticleTracking : MonoBehaviour
{
	public Transform target;

	private Quaternion _originalRotation;

	void Awake()
	{
		_originalRotation = transform.rotation;
	}

	void Update()
	{
		transform.rotation = _originalRotation;

		if(target != null)
		{
			transform.position = target.position;
		}
	}
}
