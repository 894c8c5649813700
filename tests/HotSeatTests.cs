/*
 * Drives HotSeat matches through Play, which runs scripted commands such as wait, call and drag
 * against the game. The checks cover turn hand-over, the input that must not launch, seeded
 * determinism, round winners, launch force, and where level grids place obstacles. Most cases
 * start a HotSeat match and wait 8 so that the first player turn is reached before anything is
 * checked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JaldaFen;
using UnityEngine;
using Xunit;

public class HotSeatTests
{
	[Fact]
	public void BlueLaunchDamagesRedAndHandsTheTurnOver()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		int redHealth = play.Match.enemyTanks.Sum(t => t.currentHealth);
		// Launches until red's total health drops, for at most 12 turns. Each launch must pass the
		// turn to the other side.
		for (int turn = 0; turn < 12 && play.Match.enemyTanks.Sum(t => t.currentHealth) == redHealth; turn++)
		{
			bool blue = play.Match.CurrentState == Match.MatchState.PlayerTurn;
			play.Launch();
			Assert.Equal(blue ? Match.MatchState.EnemyTurn : Match.MatchState.PlayerTurn, play.Match.CurrentState);
		}
		Assert.True(play.Match.enemyTanks.Sum(t => t.currentHealth) < redHealth);
	}

	[Fact]
	public void ShortDragAndDragFromTheSettingsCornerDoNotLaunch()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		string before = Play.Positions(play.Match);
		// A 20-pixel drag, and a drag that starts at (60,1040), must both leave the turn and every
		// tank position unchanged.
		play.Run("drag 960 700 960 680", "wait 3", "drag 60 1040 60 600", "wait 3");
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		Assert.Equal(before, Play.Positions(play.Match));
	}

	[Fact]
	public void SameSeedAndInputsGiveTheSamePositions()
	{
		string Run()
		{
			var play = new Play().Run("wait 1");
			// Both runs start a match with seed 321, so after four launches their position strings
			// must match.
			play.Game.NewMatch(false, true, 321, false, "Player 2", null);
			play.Run("wait 8");
			for (int i = 0; i < 4; i++) play.Launch();
			return Play.Positions(play.Match);
		}
		Assert.Equal(Run(), Run());
	}

	[Fact]
	public void RoundWinnerIsTheSideWithTanksLeft()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		Match match = play.Match;
		// With both sides alive there is no winner. Once one side's tanks are all dead the other
		// side wins, and when both sides are wiped out both flags are set.
		Assert.False(match.CheckRoundWinner());
		foreach (Tank t in match.enemyTanks) t.dead = true;
		Assert.True(match.CheckRoundWinner());
		Assert.True(match.playerWon);
		Assert.False(match.enemyWon);
		foreach (Tank t in match.playerTanks) t.dead = true;
		Assert.True(match.CheckRoundWinner());
		Assert.True(match.playerWon && match.enemyWon);
	}

	[Fact]
	public void ForceIsCappedAndOpposesTheDrag()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		Tank tank = play.Match.ActiveTank;
		// A 100-pixel drag downward gives an upward force of size 15^1.15, about 22.5. A
		// 3000-pixel drag is capped at PowerMax and points against the drag.
		Fixed2 pull = PlayerInput.GetForce(new Vector2(0f, -100f), tank);
		Assert.True(pull.y > Fixed.Zero);
		Assert.Equal(Mathf.Pow(15f, 1.15f), (float)pull.magnitude, 3);
		Fixed2 hard = PlayerInput.GetForce(new Vector2(3000f, 0f), tank);
		Assert.True(hard.x < Fixed.Zero);
		Assert.Equal(jFiz.TankThings.PowerMax, (float)hard.magnitude, 3);
	}

	[Fact]
	public void LevelCellsPlaceObstaclesOnTheGrid()
	{
		new Play().Run("wait 1");
		// Cell "1_0" is row 1, column 0, and "0_0" is row 2, column 2. GetTypeAtGridPos takes the
		// column first and then the row.
		var grid = CSVReader.SplitCsvGrid(",,\n1_0,,\n,,0_0\n");
		ObstacleManager.InitObstacles(grid, new Randoom(1), 0f);
		Assert.Equal(Obstacle.ObstacleType.Rocks, ObstacleManager.GetTypeAtGridPos(0, 1));
		Assert.Equal(Obstacle.ObstacleType.Trees, ObstacleManager.GetTypeAtGridPos(2, 2));
		Assert.Equal(Obstacle.ObstacleType.None, ObstacleManager.GetTypeAtGridPos(1, 1));
		Obstacle rock = ObstacleManager.GetObstacleAtGridPos(0, 1);
		// Two-unit cells centred on the map: column 0 of 9 is x = -7, row 1 of 12 is z = 9.
		Assert.Equal(new Fixed(-7), rock.position.x);
		Assert.Equal(new Fixed(9), rock.position.z);
	}

	[Fact]
	public void EveryRowTakesObstaclesPastThePoolAndWithNoOffset()
	{
		new Play().Run("wait 1");
		// Zeroing the rock spawner's random offset makes rocks land exactly on the cell centres.
		ObstacleManager.SpawnerList rocks = UnityEngine.Object.FindObjectOfType<ObstacleManager>().ObstaclePrefabs[1];
		rocks[1].GetSpawner(null).randomOffset = Fixed.Zero;
		// 22 rocks for a pool of 20, the last one in the map's last row.
		string row = string.Join(",", Enumerable.Repeat("1_1", 7)) + "\n";
		// Rows 0 to 2 hold 7 rocks each, eight blank lines fill rows 3 to 10, and one more rock
		// sits in row 11: 21 + 1 = 22.
		ObstacleManager.InitObstacles(CSVReader.SplitCsvGrid(row + row + row + string.Concat(Enumerable.Repeat("\n", 8)) + "1_1\n"), new Randoom(1), 0f);
		Assert.Equal(22, ObstacleManager.Obstacles.Count);
		Obstacle last = ObstacleManager.GetObstacleAtGridPos(0, 11);
		Assert.Equal(new Fixed(-7), last.position.x);
		// Row 11 lands at z = -11, the mirror of row 0 at z = 11.
		Assert.Equal(new Fixed(-11), last.position.z);
	}

	[Fact]
	public async Task APoolOfOneMapStartsTheMatchOnIt()
	{
		var play = new Play().Run("wait 1");
		// With no first level, the map has to come from the pool.
		play.Game.firstLevel = null;
		RulesPanel.MapPool.Add("Level02_Quarry");
		try
		{
			// The start runs on a worker task with a 30-second limit, so a start that never
			// finishes fails the test instead of hanging it.
			Task start = Task.Run(() => play.Run("call Game.HideModeSelection HotSeat"));
			Assert.Same(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(30))));
			Assert.Equal("Level02_Quarry", play.Match.CurrentLevel.name);
		}
		finally
		{
			// The pool is static, so it is emptied even on failure to keep the map out of later
			// tests.
			RulesPanel.MapPool.Clear();
		}
	}
}
