/*
 * Returns one of spawners, chosen by random.Next with the array length as the bound.
 */
using UnityEngine;

public class RandomSpawner : EnvSpawner
{
	public ObstacleSpawner[] spawners;

	public override ObstacleSpawner GetSpawner(Randoom random)
	{
		return spawners[random.Next(spawners.Length, "RandomSpawner:GetSpawner")];
	}
}
