/*
 * A leaf spawner that returns itself and instantiates obstacle prefabs, preferring
 * performantObstacles whenever that array has entries; its other fields tune how ObstacleManager
 * places the results.
 */
using UnityEngine;

public class ObstacleSpawner : EnvSpawner 
{
    #region DDNet | PUBLIC VARIABLES

    public int poolCount;
	public Obstacle[] obstacles;
	public Obstacle[] performantObstacles;
	public bool doubleSize = false;
	public int min_multiple = 1;
	public int max_multiple = 1;
	public JaldaFen.Fixed randomMinScale = JaldaFen.Fixed.One;
	public JaldaFen.Fixed randomMaxScale = JaldaFen.Fixed.One;
	/// <summary>
	/// Negative defaults switch off random rotation and offset.
	/// </summary>
	public JaldaFen.Fixed randomRotation = -JaldaFen.Fixed.One;
	public JaldaFen.Fixed randomOffset = -JaldaFen.Fixed.One;

    #endregion

    #region DDNet | PUBLIC FUNCTIONS

    public override ObstacleSpawner GetSpawner(Randoom random)
	{
		return this;
	}

	public Obstacle GetObstacle(Randoom random)
    {
		// Picks a random prefab from the preferred array.
		return Instantiate(this.performantObstacles.Length > 0 ? this.performantObstacles[random.Next(this.performantObstacles.Length, "ObstacleSpawner:GetPerformantObstacle")] : this.obstacles[random.Next(this.obstacles.Length, "ObstacleSpawner:GetObstacle")]);
    }

	/// <summary>
	/// The index refers to whichever array is preferred.
	/// </summary>
	public Obstacle GetObstacle(int index)
    {
		return Instantiate(this.performantObstacles.Length > 0 ? this.performantObstacles[index] : this.obstacles[index]);
	}

    #endregion
}
