/*
 * Asks its obstacle for forced end particles once, after the object's up axis tips slightly below
 * horizontal.
 */
using UnityEngine;

public class HorizontalSpawner : MonoBehaviour
{
	public Obstacle obstacle;
	private bool _spawned = false;

	// Update is called once per frame
	void Update ()
	{
		if(!_spawned)
		{
			float angle = Vector3.Dot(transform.up, Vector3.up);
			if(angle < -0.1f)
			{
				obstacle.SpawnParticles(false, true);
				_spawned = true;
			}
		}
	}
}
