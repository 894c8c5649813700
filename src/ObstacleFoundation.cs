/*
 * Fixed-position object with no members of its own, used as Obstacle's foundation.
 */
using UnityEngine;

public class ObstacleFoundation : FixedObject
{
}
