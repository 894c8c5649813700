/*
 * Checks obstacle break-up, pooling, spawning and towers. Rocks are either built by hand or placed
 * by ObstacleManager.InitObstacles from small level grids. Rock wires up a rock with one state, a
 * start burst and an end burst, and Burst finds the spawned copy of a burst under
 * ObstacleManager.ParticleParent by its "(Clone)" name. Several cases run "wait" steps so that
 * bursts and falls can play out before they are checked.
 */
using System.Linq;
using System.Reflection;
using JaldaFen;
using UnityEngine;
using Xunit;

public class ObstacleTests
{
	// A rock with one break state and a start and an end burst, set up as ObstacleManager places one.
	private static Obstacle Rock(int hits, ParticleSystemShapeType endShape = ParticleSystemShapeType.Cone)
	{
		var end = new GameObject("End").AddComponent<ParticleSystem>();
		// Sets the burst's shape type through a non-public field of this ParticleSystem.
		typeof(ParticleSystem).GetField("_shapeType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(end, endShape);
		var rock = new GameObject("Rock").AddComponent<Obstacle>();
		rock.gameObject.AddComponent<BoxCollider>();
		rock.obstacleType = Obstacle.ObstacleType.Rocks;
		rock.hits = hits;
		rock.buildingStates = new[] { new GameObject("State").AddComponent<ObstacleState>() };
		rock.start_particles = new[] { new GameObject("Start").AddComponent<ParticleSystem>().gameObject };
		rock.end_particles = new[] { end.gameObject };
		// Init runs before InitDestruction, as it does when a rock is placed by ObstacleManager.
		rock.Init(new Randoom(1), -1, -1, FixedObject.ExtentsShape.Cylinder, Color.white);
		rock.InitDestruction();
		return rock;
	}

	private static ParticleSystem Burst(string name) =>
		ObstacleManager.ParticleParent.GetComponentsInChildren<ParticleSystem>(true).Single(p => p.name == name + "(Clone)");

	[Fact]
	public void StagesSkippedByOneHitAreCaughtUpOnce()
	{
		var play = new Play().Run("wait 1");
		Obstacle rock = Rock(3);
		// With 3 hits, one damage and then a destroy skip the rock's stages.
		rock.TakeDamage(null, Fixed2.zero, Fixed.Zero);
		rock.Destroy(null, Fixed2.zero, Fixed.Zero);
		play.Run("wait 4");
		ParticleSystem start = Burst("Start");
		start.Stop();
		play.Run("wait 4");
		// Once the start burst is stopped by hand it must stay stopped, so a skipped stage is
		// caught up only once.
		Assert.False(start.isPlaying);
	}

	[Fact]
	public void EndBurstFromAMeshShapeNeedsNoParticleMeshPart()
	{
		var play = new Play().Run("wait 1");
		// With a MeshRenderer shape and a single hit, the end burst must still play.
		Obstacle rock = Rock(1, ParticleSystemShapeType.MeshRenderer);
		rock.TakeDamage(null, Fixed2.zero, Fixed.Zero);
		play.Run("wait 2");
		Assert.True(Burst("End").isPlaying);
	}

	[Fact]
	public void ABrokenPooledObstacleComesBackWhole()
	{
		new Play().Run("wait 1");
		string[,] grid = CSVReader.SplitCsvGrid("1_1\n");
		ObstacleManager.InitObstacles(grid, new Randoom(1), 0f);
		Obstacle rock = ObstacleManager.GetObstacleAtGridPos(0, 0);
		// Gives the pooled rock a break state. The next InitObstacles reuses the same object.
		rock.buildingStates = new[] { new GameObject("State").AddComponent<ObstacleState>() };
		ObstacleManager.InitObstacles(grid, new Randoom(1), 0f);
		rock.TakeDamage(null, Fixed2.zero, Fixed.Zero);
		Assert.Single(rock.GetComponentsInChildren<ObstacleState>());
		// A third rebuild must hand back the same pooled rock with its broken state removed.
		ObstacleManager.InitObstacles(grid, new Randoom(1), 0f);
		Assert.Same(rock, ObstacleManager.GetObstacleAtGridPos(0, 0));
		Assert.Empty(rock.GetComponentsInChildren<ObstacleState>());
	}

	[Fact]
	public void SpawnerMakesThePrefabAtTheIndexGiven()
	{
		new Play().Run("wait 1");
		ObstacleManager manager = Object.FindObjectOfType<ObstacleManager>();
		var spawner = new GameObject("Spawner").AddComponent<ObstacleSpawner>();
		spawner.performantObstacles = new Obstacle[0];
		// Index 0 holds a rock and index 1 a tree, so GetObstacle(1) must give a tree.
		spawner.obstacles = new[] { manager.ObstaclePrefabs[1][1].GetSpawner(null).obstacles[0], manager.ObstaclePrefabs[0][1].GetSpawner(null).obstacles[0] };
		Assert.Equal(Obstacle.ObstacleType.Trees, spawner.GetObstacle(1).obstacleType);
	}

	[Fact]
	public void ATowerOfOneFloorStillGetsItsRoof()
	{
		new Play().Run("wait 1");
		ObstacleManager.InitObstacles(CSVReader.SplitCsvGrid("3_0_1_1\n"), new Randoom(1), 0f);
		Tower tower = (Tower)ObstacleManager.GetObstacleAtGridPos(0, 0);
		// One floor must still yield two TowerBlocks: the floor and the roof.
		Assert.Equal(2, tower.GetComponentsInChildren<TowerBlock>().Length);
	}

	[Fact]
	public void AToppledTowerLeavesNoMeshBehindWhenTheMapIsRebuilt()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		ObstacleManager.Obstacles.OfType<Tower>().First().Fall(new Fixed2(1, 0), Fixed.One);
		play.Run("wait 8");
		GameObject[] meshes = Object.FindObjectsOfType<FracturedObject>().Select(f => f.gameObject).ToArray();
		// Rebuilds with an empty grid after the fall has played out. Two frames later, every
		// FracturedObject that existed before must be destroyed.
		ObstacleManager.InitObstacles(CSVReader.SplitCsvGrid(",\n"), play.Match.random, 0f);
		play.Run("frames 2");
		Assert.All(meshes, go => Assert.True(go == null, go.name));
	}
}
