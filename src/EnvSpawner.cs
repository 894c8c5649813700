/*
 * Base for components that return an ObstacleSpawner chosen with a Randoom.
 */
using UnityEngine;

public abstract class EnvSpawner : MonoBehaviour
{
    public abstract ObstacleSpawner GetSpawner(Randoom random);
}
