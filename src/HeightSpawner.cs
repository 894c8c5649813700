/*
 * Asks its obstacle for forced end particles once the local height drops below height, only once.
 */
using UnityEngine;

public class HeightSpawner : MonoBehaviour
{
	public Obstacle obstacle;
	private bool _spawned = false;
	public float height = 0.5f;

	// Update is called once per frame
	void Update ()
	{
		if(!_spawned)
		{
			if(transform.localPosition.y < height)
			{
				obstacle.SpawnParticles(false, true);
				_spawned = true;
			}
		}
	}
}
