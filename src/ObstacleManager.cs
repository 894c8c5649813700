/*
 * Builds, tracks and tears down the level's obstacles from a grid of strings. Awake keys every
 * spawner as "group_item", and CreateObstaclePools fills inactive pools that each placement draws
 * from first. InitObstacles resets everything, then parses each cell: group "5" becomes an item
 * drop point, group "4" a mission tank spawn, and any other key a spawner that places one obstacle
 * or several in the cell's quarters. Each placed obstacle goes into a flat list, used for ticks,
 * knocks and outros, and into a per-cell grid used for lookups. The grid string and Randoom are
 * kept so RegenObstacles can rebuild from them, and every static member goes through one lazily
 * found scene instance.
 */
using JaldaFen;
using UnityEngine;
using System.Collections.Generic;

public class ObstacleManager : MonoBehaviour {

	#region DDNet | PRIVATE VARIABLES

	public const int CENTER_RANGE = 5;
	public const char OBSTACLE_DELIMETER = '$';

	/// <summary>
	/// Outer index is the group and inner index the item, so ObstaclePrefabs[2][3] is reached by
	/// the key "2_3".
	/// </summary>
	public SpawnerList[] ObstaclePrefabs;
	public Transform ObstacleParticleParent;
	public Transform ObstaclePoolParent;
	/// <summary>
	/// Keys are matched against the first two underscore-separated fields of a grid cell string.
	/// </summary>
	private Dictionary<string, EnvSpawner> _obstacleSpawners;
	/// <summary>
	/// Keyed by the spawner that GetSpawner(null) returned when the pool was built.
	/// </summary>
	private Dictionary<ObstacleSpawner, ObstaclePool> _obstaclePools;
	private List<Obstacle> _obstacles = new List<Obstacle>();
	private Randoom _savedRandom;
	private string[,] _savedObstacleGrid;
	/// <summary>
	/// Indexed [x, z], sized MapSizeX by MapSizeZ, and rebuilt by each reset; one cell's list can
	/// hold several obstacles when a spawner places multiples.
	/// </summary>
	private List<Obstacle>[,] _obstacleGrid;
	private Coroutine _initCoroutine;
	/// <summary>
	/// Cleared by the public InitObstacles and set again at the end of the synchronous
	/// _InitObstacles pass.
	/// </summary>
	private bool _finishedGen;

    #endregion

    #region INITIALIZATION

    private void Awake() 
	{
		this._obstacleSpawners = new Dictionary<string, EnvSpawner>();
		this._obstaclePools = new Dictionary<ObstacleSpawner, ObstaclePool>();
		for (int i = 0; i < this.ObstaclePrefabs.Length; i++)
		{
			for (int j = 0; j < this.ObstaclePrefabs[i].Length; j++)
			{
				this._obstacleSpawners.Add(i.ToString() + "_" + j.ToString(), this.ObstaclePrefabs[i][j]);
			}
		}
    }

    #endregion

    #region DDNet | PUBLIC FUNCTIONS

	/// <summary>
	/// Call this once before InitObstacles: a second call adds the same spawners again and
	/// Dictionary.Add throws, and without pools every placement logs a missing-pool warning and
	/// instantiates.
	/// </summary>
	public static void CreateObstaclePools()
	{
		ObstacleManager._Instance._CreateObstaclePools();
	}

	public static void InitObstacles(string[,] obstacleGrid, Randoom random, float delay)
    {
		ObstacleManager._Instance._finishedGen = false;
		ObstacleManager._Instance._InitObstacles(obstacleGrid, random, delay);
    }

	public static void OutroObstacles(float time)
	{
		ObstacleManager._Instance._OutroObstacles(time);
	}

	/// <summary>
	/// Needs an earlier InitObstacles, because it reuses the saved grid and Randoom.
	/// </summary>
	public static void RegenObstacles(float delay)
	{
		ObstacleManager._Instance._RegenObstacles(delay);
	}

	public static void ResetObstacles()
    {
		ObstacleManager._Instance._ResetObstacles();
    }

	public static void FixedUpdateObstacles()
    {
		ObstacleManager._Instance._FixedUpdateObstacles();
	}

	public static void KnockObstacles(Vector2 sourcePosition, float amount)
    {
		ObstacleManager._Instance._KnockObstacles(sourcePosition, amount);
    }

	/// <summary>
	/// Returns null outside the grid, before the first reset, or for an empty cell; otherwise it
	/// returns the first obstacle in the cell.
	/// </summary>
	public static Obstacle GetObstacleAtGridPos(int x, int z)
	{
		return ObstacleManager._Instance._ObstacleFromGrid(x, z);
	}

	public static Obstacle.ObstacleType GetTypeAtGridPos(int x, int z)
    {
		Obstacle obstacle = ObstacleManager.GetObstacleAtGridPos(x, z);
		if(null != obstacle)
        {
			return obstacle.obstacleType;
		} 
		return Obstacle.ObstacleType.None;
    }

	#endregion

	#region DDNet | STATIC PROPERTIES

	private static ObstacleManager __instance = null;
	/// <summary>
	/// Searches the scene only while the cache is null, so with no ObstacleManager present each
	/// access searches again and yields null.
	/// </summary>
	private static ObstacleManager _Instance
	{
		get
		{
			if(null == ObstacleManager.__instance)
			{
				ObstacleManager.__instance = GameObject.FindObjectOfType<ObstacleManager>();
			}
			return ObstacleManager.__instance;
		}
	}

	public static Transform ParticleParent
	{
		get{ return ObstacleManager._Instance.ObstacleParticleParent; }
	}

	public static List<Obstacle> Obstacles
    {
		get { return ObstacleManager._Instance._obstacles; }
    }

	/// <summary>
	/// True while any active obstacle reports itself busy.
	/// </summary>
	public static bool IsBusy
    {
		get { return ObstacleManager._Instance._IsBusy(); }
    }

	public static bool FinishedGen
	{
		get { return ObstacleManager._Instance._finishedGen; }
	}

	/// <summary>
	/// Returns the live array itself, so changes to its cell lists affect the manager.
	/// </summary>
	public static List<Obstacle>[,] ObstacleGrid
	{
		get { return ObstacleManager._Instance._obstacleGrid; }
	}

    #endregion

    #region DDNet | PRIVATE FUNCTIONS

    /// <summary>
    /// Item 0 of each group is skipped. Each remaining spawner with a positive poolCount gets that
    /// many instances, parked inactive under ObstaclePoolParent and flagged Pooled so a reset
    /// recycles them rather than destroying them.
    /// </summary>
    private void _CreateObstaclePools()
	{
		for (int j = 0; j < this.ObstaclePrefabs.Length; j++)
		{
			for (int k = 1; k < this.ObstaclePrefabs[j].Length; k++)
			{
				ObstacleSpawner spawner = this.ObstaclePrefabs[j][k].GetSpawner(null);
				if (spawner.poolCount > 0)
				{
					Obstacle[] obstacles = new Obstacle[spawner.poolCount];
					for(int i = 0; i < spawner.poolCount; i++)
					{
						// GetObstacle(int) with 0 always instantiates the first prefab of the
						// preferred array, so a pool holds copies of a single prefab.
						obstacles[i] = spawner.GetObstacle(0);
						obstacles[i].transform.SetParent(this.ObstaclePoolParent, false);
						obstacles[i].gameObject.SetActive(false);
                        obstacles[i].Pooled = true;
                    }
					this._obstaclePools.Add(spawner, new ObstaclePool(obstacles));
				}
			}
		}
	}

	/// <summary>
	/// Once a pool is exhausted its spawner instantiates a fresh copy, as with no pool.
	/// </summary>
	private Obstacle _GetObstacleFromPool(Randoom random, ObstacleSpawner spawner)
    {
		// Only spawners that were pooled at creation are found here.
		if (this._obstaclePools.ContainsKey(spawner))
		{
			return _obstaclePools[spawner].GetObstacle(random) ?? spawner.GetObstacle(random);
		}
		else
		{
			Debug.LogWarning("MISSING POOL: " + spawner.name);
			return spawner.GetObstacle(random);
		}
    }

	private Obstacle _ObstacleFromGrid(int x, int z)
    {
		if (null == this._obstacleGrid)
        {
			return null;
        }
		// x is checked against dimension 0 (MapSizeX) and z against dimension 1 (MapSizeZ).
		if (0 > x || this._obstacleGrid.GetLength(0) <= x)
        {
			return null;
        }
		if (0 > z || this._obstacleGrid.GetLength(1) <= z)
        {
			return null;
        }
			if (0 == this._obstacleGrid[x, z].Count)
        {
			return null;
        }
		return this._obstacleGrid[x, z][0];
    }

	private static Color _GetObstacleDebugColour(Obstacle.ObstacleType obstacleType)
    {
		switch(obstacleType)
        {
			case Obstacle.ObstacleType.Trees:
				return Color.green;
			case Obstacle.ObstacleType.Building:
				return Color.grey;
			case Obstacle.ObstacleType.Rocks:
				return Color.red;
			default:
				return Color.white;
        }
    }

	/// <summary>
	/// Buildings get box extents and every other type a cylinder.
	/// </summary>
	private static FixedObject.ExtentsShape _GetObstacleExtentShape(Obstacle.ObstacleType obstacleType)
	{
		switch(obstacleType)
        {
			case Obstacle.ObstacleType.Trees:
				return FixedObject.ExtentsShape.Cylinder;
			case Obstacle.ObstacleType.Building:
				return FixedObject.ExtentsShape.AABB;
			case Obstacle.ObstacleType.Rocks:
				return FixedObject.ExtentsShape.Cylinder;
			default:
				return FixedObject.ExtentsShape.Cylinder;
		}
    }

	/// <summary>
	/// i and o are the grid x and z; position is the world point. The obstacle is taken, parented
	/// under the manager, initialised, stamped with its cell, randomised, then recorded in both the
	/// list and the grid cell.
	/// </summary>
	private void PlaceObstacle(Randoom random, ObstacleSpawner spawner, int obstacle_option_1, int obstacle_option_2, Fixed3 position, float delay, int i, int o)
    {
		Obstacle obstacle = this._GetObstacleFromPool(random, spawner);
		obstacle.transform.SetParent(this.transform, false);
		obstacle.Init(random, obstacle_option_1, obstacle_option_2, ObstacleManager._GetObstacleExtentShape(obstacle.obstacleType), ObstacleManager._GetObstacleDebugColour(obstacle.obstacleType));
		obstacle.name = obstacle.obstacleType.ToString() + "[" + i + "," + o + "]";
		obstacle.x = i;
		obstacle.z = o;
		obstacle.position = position;
		// The default of -1 turns the offset off. With randomOffset 0.5, a draw of 75 gives (75 -
		// 50) / (50 / 0.5) = 0.25 and a draw of 0 gives -0.5, so each axis shifts by up to about
		// ±randomOffset.
		if (Fixed.Zero < spawner.randomOffset)
		{
			Fixed randX = ((Fixed)random.Next(0, 100, "ObstacleManager:NewObstacle:randX") - (Fixed)50 ) / ((Fixed)50 / spawner.randomOffset);
			Fixed randY = ((Fixed)random.Next(0, 100, "ObstacleManager:NewObstacle:randY") - (Fixed)50) / ((Fixed)50 / spawner.randomOffset);
			obstacle.position += new Fixed3(randX, Fixed.Zero, randY);
		}
		// The scale range is drawn in hundredths: with min 0.8 and max 1.2, Next(80, 120) might
		// give 110, for a uniform scale of 1.1.
		obstacle.scale = Fixed3.one * (Fixed)random.Next((int)(spawner.randomMinScale * (Fixed)100.0m), (int)(spawner.randomMaxScale * (Fixed)100.0m), "ObstacleManager:NewObstacle:scale") / (Fixed)100;
		// The default -1 skips this. At 0 a draw is still taken but no turn is added; at 1 a draw
		// of 90 adds 90 degrees to the current yaw.
		if (Fixed.Zero <= spawner.randomRotation)
		{
			obstacle.rotation = FixedQuat.AngleAxis(obstacle.rotation.eulerAngles.y + (Fixed)random.Next(0, 360, "ObstacleManager:NewObstacle:rotation") * spawner.randomRotation, Fixed3.up);
		}
		obstacle.InitDestruction();
		obstacle.IntroAnim(delay);
		this._obstacles.Add(obstacle);
		this._obstacleGrid[i, o].Add(obstacle);
    }

	/// <summary>
	/// The incoming grid is indexed [column, row], so o walks columns (dimension 0) and i walks
	/// rows (dimension 1). The reset runs first, so earlier obstacles are recycled and a fresh
	/// _obstacleGrid exists before any placement.
	/// </summary>
	private void _InitObstacles(string[,] obstacleGrid, Randoom random, float delay)
    {
		this._savedObstacleGrid = obstacleGrid;
		this._savedRandom = random;
		this._ResetObstacles();
		// Each grid cell spans 2 world units.
		const int NEW_MAP_GRID_SIZE = 2;
		for (int i = 0; i < obstacleGrid.GetLength(1); i++)
		{
			for (int o = 0; o < obstacleGrid.GetLength(0); o++)
			{
				if (obstacleGrid[o, i] != null)
				{
					if (obstacleGrid[o, i].Length > 0)
					{
						ObstacleSpawner spawner = null;
						// The expected cell form is "group_item[_opt1[_opt2]]"; with fewer than
						// two fields, options[1] throws.
						string[] options = obstacleGrid[o, i].Split('_');
						string key = options[0] + "_" + options[1];
						int obstacle_option_1 = -1;
						int obstacle_option_2 = -1;
						if (options.Length > 2)
						{
							// A failed TryParse writes 0, so an unparseable option becomes 0
							// rather than staying -1.
							int.TryParse(options[2], out obstacle_option_1);
						}
						if (options.Length > 3)
						{
							int.TryParse(options[3], out obstacle_option_2);
						}
						// This centres the map on the origin. With MapSizeX 10, column 0 gives (0
						// - 4.5) * 2 = -9 and column 9 gives 9. The Z value is negated, so row 0
						// lies at positive Z.
						Fixed objX = ((Fixed)o - ((Fixed)(Game.MapSizeX / 2) - (Fixed).5m)) * (Fixed)NEW_MAP_GRID_SIZE;
						Fixed objY = -((Fixed)i - ((Fixed)(Game.MapSizeZ / 2) - (Fixed).5m)) * (Fixed)NEW_MAP_GRID_SIZE;
						// Group "5" marks an item drop spawn point, not an obstacle; option 0
						// always maps to PowerUp.
						if(options[0] == "5")
                        {
							// The drop point is added only while a match with a tank-select UI
							// exists; a nonzero option indexes its supportPowers.
							if (Game.Instance.CurrentMatch != null && Game.Instance.CurrentMatch.tankSelectUI != null)
                            {
								int option1 = 0;
								int.TryParse(options[1], out option1);
								SupportPower.SupportType supportType = option1 == 0 ? SupportPower.SupportType.PowerUp : Game.Instance.CurrentMatch.tankSelectUI.supportPowers[option1].supportType;
								ItemDropManager.AddSpawnPoint(supportType, new Fixed2(objX, objY));
							}
						}
						else if(options[0] == "4")
                        {
							// Mission tank spawns are used only in mission mode; in other modes
							// the cell is ignored.
							if(Game.MISSION_MODE)
							{
								Game.Instance.CurrentMatch.AddMissionTank(new Fixed2(objX, objY));
                            }
                        }
						else 
						{
							if(this._obstacleSpawners.ContainsKey(key))
							{
								spawner = this._obstacleSpawners[key].GetSpawner(random);
							}

							if (null != spawner)
							{
								// Moves the centre one unit, half a cell, along +X and +Z.
								if(spawner.doubleSize)
	                            {
									objX += Fixed.One;
									objY += Fixed.One;
	                            }
								if(1 >= spawner.max_multiple)
	                            {
									float placeStart = Time.time;
									this.PlaceObstacle(random, spawner, obstacle_option_1, obstacle_option_2, new Fixed3(objX, Fixed.Zero, objY), delay, o, i);
									delay -= Time.time - placeStart;
								}
								else
	                            {
									// Four points half a unit off the centre: 0 is (-,-), 1 is
									// (+,-), 2 is (-,+) and 3 is (+,+), so 0/3 and 1/2 are the two
									// diagonals.
									Fixed3[] quarters = new Fixed3[4]
	                                {
									new Fixed3(objX - (Fixed).5m, Fixed.Zero, objY - (Fixed).5m),
									new Fixed3(objX - (Fixed).5m + (Fixed)1, Fixed.Zero, objY - (Fixed).5m),
									new Fixed3(objX - (Fixed).5m, Fixed.Zero, objY - (Fixed).5m + (Fixed)1),
									new Fixed3(objX - (Fixed).5m + (Fixed)1, Fixed.Zero, objY - (Fixed).5m + (Fixed)1)
	                                };
									// The count is drawn from min_multiple to max_multiple
									// inclusive. A count of 1 matches no case, so ind[0] stays 0
									// and the obstacle lands in quarter 0.
									int count = random.Next(spawner.min_multiple, spawner.max_multiple + 1, "ObstacleManager:_InitObstacles:multiple");
									int[] ind = new int[count];
									switch (count)
	                                {
										case 2:
											// A count of 2 fills one diagonal pair.
											if (random.Next(2, "ObstacleManager:_InitObstacles:2") == 0)
											{
												ind[0] = 0;
												ind[1] = 3;
											}
											else
											{
												ind[0] = 1;
												ind[1] = 2;
											}
											break;
										case 3:
											// A count of 3 leaves out one quarter: case 0 omits 3,
											// case 1 omits 0, case 2 omits 1 and case 3 omits 2.
											switch (random.Next(4, "ObstacleManager:_InitObstacles:3"))
	                                        {
												case 0: ind[0] = 0; ind[1] = 1; ind[2] = 2; break;
												case 1: ind[0] = 1; ind[1] = 2; ind[2] = 3; break;
												case 2: ind[0] = 2; ind[1] = 3; ind[2] = 0; break;
												case 3: ind[0] = 3; ind[1] = 0; ind[2] = 1; break;
											}
											break;
										case 4:
											ind[0] = 0; ind[1] = 1; ind[2] = 2; ind[3] = 3;
											break;

									}
									for (int j = 0; j < count; j++)
	                                {
										this.PlaceObstacle(random, spawner, obstacle_option_1, obstacle_option_2, quarters[ind[j]], delay, o, i);
									}
	                            }
							}
							else
							{
								// An unknown key leaves the cell empty and generation carries on.
								Debug.LogError("Missing Obstacle Spawner: " + key);
							}
						}
					}
				}
			}
		}
		this._finishedGen = true;
    }


	private void _OutroObstacles(float time)
    {
		for(int i = 0; i < this._obstacles.Count; i++)
        {
			this._obstacles[i].OutroAnim(time);
        }
    }

	private void _RegenObstacles(float delay)
    {
		this._InitObstacles(_savedObstacleGrid, _savedRandom, delay);
    }

	/// <summary>
	/// Pool indexes are rewound first, so the next placements reuse pooled instances from the
	/// start. Pooled obstacles are stopped, reset and parked inactive, and other obstacles are
	/// destroyed.
	/// </summary>
	private void _ResetObstacles()
	{
		foreach (ObstaclePool pool in this._obstaclePools.Values)
		{
			pool.Reset();
		}
		for (int i = 0; i < this._obstacles.Count; i++)
		{
			if (this._obstacles[i] != null)
			{
				if (this._obstacles[i].gameObject != null)
				{
					if(!this._obstacles[i].Pooled)
                    {
						Destroy(this._obstacles[i].gameObject);
						Destroy(this._obstacles[i]);
					} 
					else
                    {
						DDTween.StopTweens(this._obstacles[i].gameObject);
						this._obstacles[i].Reset();
						this._obstacles[i].transform.SetParent(this.ObstaclePoolParent, false);
						this._obstacles[i].gameObject.SetActive(false);
					}
                }
				this._obstacles[i] = null;
			}
		}
		this._obstacles.Clear();
		// Reallocated from the current Game map size, so a size change takes effect here.
		this._obstacleGrid = new List<Obstacle>[Game.MapSizeX, Game.MapSizeZ];
		for (int j = 0; j < Game.MapSizeZ; j++)
		{
			for (int i = 0; i < Game.MapSizeX; i++)
			{
				this._obstacleGrid[i, j] = new List<Obstacle>();
			}
		}
    }

	private void _FixedUpdateObstacles()
    {
		for(int i = 0; i < this._obstacles.Count; i++)
        {
			if (this._obstacles[i] != null)
			{
				this._obstacles[i].FixedTick();
			}
		}
    }
    
	private void _KnockObstacles(Vector2 sourcePosition, float amount)
    {
		for(int i = 0; i < this._obstacles.Count; i++)
		{
			// Inactive (parked) obstacles are skipped.
			if(this._obstacles[i].gameObject.activeSelf)
            {
				this._obstacles[i].Knock(sourcePosition);
            }
		}

    }
	private bool _IsBusy()
    {
		for(int i = 0; i < this._obstacles.Count; i++)
			if (this._obstacles[i].gameObject.activeSelf)
			{
				if (this._obstacles[i].IsBusy)
					return true;
			}
		return false;
    }

    #endregion

    /// <summary>
    /// Unity does not serialize arrays of arrays directly, so each inner spawner array is wrapped
    /// in this struct.
    /// </summary>
    [System.Serializable]
	public struct SpawnerList
	{
		public int Length
		{
			get
			{
				return list.Length;
			}
		}
		public EnvSpawner this[int index]
		{
			get
			{
				return list[index];
			}
		}
		[SerializeField]
		private EnvSpawner[] list;
    }

	/// <summary>
	/// Hands out instances in array order until exhausted, then logs and returns null so the caller
	/// can instantiate instead. With count 3, calls return pool[0], pool[1] and pool[2], then null
	/// until Reset rewinds the index.
	/// </summary>
	private class ObstaclePool
    {
		public ObstaclePool(Obstacle[] obstalces)
		{
			pool = obstalces;
			count = pool.Length;
			index = 0;
		}

		public Obstacle GetObstacle(Randoom random)
        {
			if(index < count)
            {
				return pool[index++];
            }
			Debug.LogError("POOL COUNT REACHED: [" + count + "] " + pool[0].name);
			return null;
        }

		public void Reset()
        {
			index = 0;
        }

		private int index;
		private int count;
		private Obstacle[] pool;
    }

}
