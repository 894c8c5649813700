using System;
using System.Linq;
using JaldaFen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PowersTests : IDisposable
{
	private readonly bool _itemDrops = DebugPanel.ITEM_DROPS;
	private readonly RulesPanel.ItemChance _chance = RulesPanel.ItemDropChance;

	public void Dispose()
	{
		DebugPanel.ITEM_DROPS = _itemDrops;
		RulesPanel.ItemDropChance = _chance;
		RulesPanel.ResetRules();
	}

	// A hot-seat match in "pick 3" whose sides hand the named powers to the match as the selector's Ready does.
	// A seed starts the hot-seat match the way the mode screen does, but with a known seed.
	private static Play PickThree(string[] blue, string[] red, int seed = 0)
	{
		var play = new Play().Run("wait 1", "call DebugPanel.ChangeWeaponsToggle False");
		if (seed == 0) play.Run("call Game.HideModeSelection HotSeat");
		else play.Game.NewMatch(false, true, seed, false, "Player 2", null);
		play.Run("wait 5");
		foreach (string[] picks in new[] { blue, red })
		{
			play.Match.SetPlayerSupportPowers(picks.Select(p => SupportPowerManager.GetSupportPowerFromType(
				(SupportPower.SupportType)Enum.Parse(typeof(SupportPower.SupportType), p))).ToArray());
			play.Match.SetMatchState(Match.MatchState.TankSelect);
			play.Run("wait 2");
		}
		return play.Run("wait 6");
	}

	private static Vector2 Screen(Play play, Tank t) => play.Game.WorldCamera.WorldToScreenPoint(t.transform.position);

	// Charges the active tank's power as hits would, then taps towards the target.
	private static Tank Fire(Play play, Tank target = null, float seconds = 6f)
	{
		play.Match.ActiveTank.supportPower.hits = Fixed.One;
		target = target ?? play.NearestEnemy();
		Vector2 tap = Screen(play, target);
		play.Run($"tap {tap.x:0} {tap.y:0}", $"wait {seconds}");
		return target;
	}

	// Drags the active tank towards a board point (a drag's screen axes steer along the board's x and z), then runs the
	// commands given.
	private static void Drive(Play play, Vector3 to, float pixels, params string[] then)
	{
		Vector3 d = to - play.Match.ActiveTank.transform.position;
		Vector2 away = -new Vector2(d.x, d.z).normalized * pixels;
		play.Run($"drag 960 540 {960 + away.x:0} {540 + away.y:0}").Run(then);
	}

	private static int Health(Tank[] side) => side.Where(t => t.gameObject.activeInHierarchy).Sum(t => t.currentHealth);

	[Fact]
	public void BothSidesPickThreeAndTheMatchStartsWithThem()
	{
		var play = new Play().Run("wait 1", "call DebugPanel.ChangeWeaponsToggle False", "call Game.HideModeSelection HotSeat", "wait 5");
		var picked = new System.Collections.Generic.List<string>();
		foreach (string ui in new[] { "TankSelectUI", "TankSelectUI(Clone)" })
		{
			// Without the purchase the grid offers a few powers among empty slots (a drawn power may be empty too); each
			// side takes the first three powers, then empty slots.
			TankButton[] buttons = UnityEngine.Object.FindObjectsOfType<TankSelectUI>().Single(s => s.name == ui).tankGrid.GetComponentsInChildren<TankButton>();
			TankButton[] picks = buttons.Where(b => b.supportWeaponText.text != "None").Concat(buttons.Where(b => b.supportWeaponText.text == "None")).Take(3).ToArray();
			foreach (TankButton b in picks) play.Run($"press {ui}/tankGrid/{b.name}/button");
			picked.Add(string.Join(" ", picks.Select(b => b.supportWeaponText.text)));
			play.Run($"press {ui}/readyButton CompleteTankSelection", "wait 2");
		}
		play.Run("wait 6");
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		string Powers(Tank[] side) => string.Join(" ", side.Where(t => t.gameObject.activeInHierarchy).OrderBy(t => t.id).Select(t => t.supportPower.supportType));
		Assert.Equal(picked[0], Powers(play.Match.playerTanks));
		Assert.Equal(picked[1], Powers(play.Match.enemyTanks));
	}

	[Fact]
	public void LaserTapFromTheActiveTankDamagesTheOtherSideButNotWithoutHits()
	{
		var play = PickThree(new[] { "Laser", "Blast", "Cannonball" }, new[] { "Blast", "Laser", "Cannonball" });
		Tank active = play.Match.ActiveTank;
		Vector2 at = Screen(play, play.Match.enemyTanks.First(t => t.gameObject.activeInHierarchy));
		play.Run($"tap {at.x:0} {at.y:0}", "wait 3");
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		Assert.Equal(300, Health(play.Match.enemyTanks));
		Fire(play);
		Assert.True(Health(play.Match.enemyTanks) < 300);
		Assert.True(active.supportPower.hits < Fixed.One);
	}

	[Fact]
	public void NukeMarksTheTargetAndStrikesTwoTurnsLaterWhileAShieldAbsorbsIt()
	{
		var play = PickThree(new[] { "Nuke", "Blast", "Mines" }, new[] { "Shield", "Blast", "Mines" });
		Fire(play, seconds: 10f);
		Assert.Equal(Match.MatchState.EnemyTurn, play.Match.CurrentState);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<NukeIndicator>());
		Assert.Equal(300, Health(play.Match.enemyTanks));
		Tank shielded = play.Match.ActiveTank;
		Fire(play, seconds: 1f);
		Assert.True(shielded.shielded);
		// Blue's next turn is spent waiting for its nuke, which falls on the red side's centre.
		play.Run("wait 10");
		Assert.True(Health(play.Match.enemyTanks) < 300);
		Assert.Equal(100, shielded.currentHealth);
		Assert.False(shielded.shielded);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<NukeIndicator>());
	}

	[Fact]
	public void NukeFiredWithNoEnemyLeftMarksTheCentre()
	{
		var play = PickThree(new[] { "Nuke", "Blast", "Mines" }, new[] { "Blast", "Laser", "Mines" });
		Tank target = play.Match.enemyTanks.First(t => t.gameObject.activeInHierarchy);
		foreach (Tank t in play.Match.enemyTanks) t.dead = true;
		Fire(play, target, seconds: 1f);
		Assert.Equal(new Vector3(0f, 0.05f, 0f), UnityEngine.Object.FindObjectOfType<NukeIndicator>().transform.localPosition);
	}

	[Fact]
	public void ShieldRaisedAgainWhileDroppingStaysUp()
	{
		var play = PickThree(new[] { "Shield", "Blast", "Mines" }, new[] { "Blast", "Laser", "Mines" });
		Tank tank = play.Match.ActiveTank;
		Fire(play, seconds: 1f);
		Assert.True(tank.shielded);
		tank.DeactivateShield(); // a hit: the shield drops two seconds later
		tank.ActivateShield();
		play.Run("wait 3");
		Assert.True(tank.shielded);
	}

	[Fact]
	public void PowerUpScalesTheTanksDamageAndLeavesTheTurnToDrive()
	{
		var play = PickThree(new[] { "PowerUp", "Blast", "Mines" }, new[] { "Blast", "Laser", "Mines" });
		Tank active = play.Match.ActiveTank;
		Fixed normal = active.currentDamage;
		Fire(play, seconds: 2f);
		Assert.True(active.tankPowerUp.activated);
		Assert.NotEqual(normal, active.currentDamage);
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		// Driven into an enemy, the powered-up tank deals at least double its normal damage.
		Tank target = play.Launch();
		Assert.True(target.currentHealth <= 100 - 2 * (int)normal);
	}

	[Fact]
	public void CannonballBouncesOffRocksAndRollsAway()
	{
		var play = PickThree(new[] { "Cannonball", "Blast", "Laser" }, new[] { "Blast", "Laser", "Mines" });
		Tank active = play.Match.ActiveTank;
		Obstacle rock = ObstacleManager.Obstacles.Where(o => o.hits > 0 && o.obstacleType == Obstacle.ObstacleType.Rocks)
			.OrderBy(o => ((Vector3)o.position - (Vector3)active.position).sqrMagnitude).First();
		active.SetPosition(rock.position - new Fixed3(rock.radius + active.radius + Fixed.One, Fixed.Zero, Fixed.Zero), true);
		active.supportPower.hits = Fixed.One;
		Vector2 at = play.Game.WorldCamera.WorldToScreenPoint(rock.transform.position);
		play.Run($"tap {at.x:0} {at.y:0}", "wait 0.3");
		Assert.True(UnityEngine.Object.FindObjectOfType<Cannonball>().position.x < active.position.x);
	}

	[Fact]
	public void BlastTakesOneHitFromAnObstacleInReach()
	{
		var play = PickThree(new[] { "Blast", "Laser", "Mines" }, new[] { "Blast", "Laser", "Mines" });
		Tank active = play.Match.ActiveTank;
		Obstacle rock = ObstacleManager.Obstacles.Where(o => o.obstacleType == Obstacle.ObstacleType.Rocks)
			.OrderBy(o => ((Vector3)o.position - (Vector3)active.position).sqrMagnitude).First();
		rock.hits = 3;
		active.SetPosition(rock.position - new Fixed3(rock.radius + active.radius + Fixed.One, Fixed.Zero, Fixed.Zero), true);
		Fire(play, seconds: 3f);
		Assert.Equal(2, rock.hits);
	}

	[Fact]
	public void GrenadesBounceOnTheGroundUntilTheirFuseRunsOut()
	{
		var play = PickThree(new[] { "Grenades", "Blast", "Laser" }, new[] { "Blast", "Laser", "Mines" }, seed: 5);
		Fire(play, seconds: 0.1f);
		Grenade[] grenades = Game.rootTransform.GetComponentsInChildren<Grenade>(true);
		var airborne = new int[grenades.Length];
		for (int i = 0; i < 200; i++)
		{
			for (int g = 0; g < grenades.Length; g++) if (grenades[g].gameObject.activeSelf) airborne[g]++;
			play.Run("frames 1");
		}
		// Each grenade is out for its three-second fuse: 90 ticks, about 108 frames.
		Assert.Equal(6, grenades.Length);
		Assert.All(airborne, frames => Assert.InRange(frames, 100, 110));
	}

	[Fact]
	public void RepairHealsTheTeamInReachAndMinesWaitBesideTheTankForAnEnemy()
	{
		var play = PickThree(new[] { "Repair", "Blast", "Laser" }, new[] { "Mines", "Laser", "Cannonball" });
		Tank[] blue = play.Match.playerTanks.Where(t => t.gameObject.activeInHierarchy).OrderBy(t => t.id).ToArray();
		foreach (Tank t in blue) t.currentHealth = 40;
		Fire(play, seconds: 4f);
		// Tank 2 repairs itself and tank 3 beside it; tank 4, six steps off, is out of reach.
		Assert.Equal(new[] { 70, 70, 40 }, blue.Select(t => t.currentHealth));

		Tank layer = play.Match.ActiveTank;
		Fire(play, seconds: 3f);
		DumbMine[] mines = UnityEngine.Object.FindObjectsOfType<DumbMine>();
		Assert.Equal(3, mines.Length);
		Assert.All(mines, m => Assert.InRange(((Vector3)m.position - (Vector3)layer.position).magnitude, 1f, 2.5f));
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		// Blue's tank, placed a few steps off, drives onto the middle mine.
		Tank driver = play.Match.ActiveTank;
		DumbMine middle = mines.OrderBy(m => m.position.x).ElementAt(1);
		driver.SetPosition(middle.position - new Fixed3(Fixed.Zero, Fixed.Zero, new Fixed(4)), true);
		Drive(play, middle.transform.position, 400f, "wait 7");
		Assert.True(driver.currentHealth < 70);
		Assert.True(UnityEngine.Object.FindObjectsOfType<DumbMine>().Length < 3); // its blast may set off a neighbour too
	}

	[Fact]
	public void RandomRollsAnotherPowerAndFiresIt()
	{
		// With this seed the roll lands on Cannonball.
		var play = PickThree(new[] { "Random", "Blast", "Laser" }, new[] { "Blast", "Laser", "Cannonball" }, seed: 6);
		SupportPower random = play.Match.ActiveTank.supportPower;
		Sprite randomIcon = random.icon, cannonball = Resources.Load<SupportPower>("SupportPowers/02_Cannonball").icon;
		// Two steps below the nearest red tank, with no rock between for the ball to bounce off.
		play.Match.ActiveTank.SetPosition(new Fixed3(-3, 0, 7), true);
		Fire(play, seconds: 0.1f);
		Assert.True(random.rolling);
		var shown = new System.Collections.Generic.List<Sprite>();
		for (int i = 0; i < 30 && random.rolling; i++) shown.Add(play.Run("wait 0.1").Match.ActiveTank.supportPower.icon);
		Assert.True(shown.Distinct().Count() > 2); // the icons spin through other powers
		Assert.Equal(cannonball, shown[shown.Count - 2]);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<Cannonball>());
		play.Run("wait 4");
		Assert.True(Health(play.Match.enemyTanks) < 300);
		Assert.Equal(randomIcon, random.icon);
		Assert.True(random.hits < Fixed.One);
	}

	[Fact]
	public void FullResetDuringARollEndsItAndStopsItsMusic()
	{
		var play = PickThree(new[] { "Random", "Blast", "Laser" }, new[] { "Blast", "Laser", "Cannonball" }, seed: 6);
		Tank tank = play.Match.ActiveTank;
		var random = (SupportPowerRandom)tank.supportPower;
		random.rollMusic = Resources.Load<JaldaFen.SFXGroup>("SFX/Blank");
		AudioSource[] Music() => UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.loop && s.name.StartsWith("TempAudio")).ToArray();
		Fire(play, seconds: 0.1f);
		Assert.True(random.rolling);
		Assert.Single(Music());
		tank.Reset(true, true);
		play.Run("wait 0.1");
		Assert.False(random.rolling);
		Assert.Empty(Music());
	}

	[Fact]
	public void ItemDropFallsAtASpawnCellAfterTheThirdTurnAndArmsTheTankThatReachesIt()
	{
		DebugPanel.ITEM_DROPS = true;
		RulesPanel.ItemDropChance = RulesPanel.ItemChance.Medium;
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		play.Launch();
		play.Launch();
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<ItemDrop>());
		Drive(play, play.Match.enemyTanks.First(t => t.gameObject.activeInHierarchy).transform.position, 400f, "wait 5");
		Assert.Equal(Match.MatchState.ItemDrop, play.Match.CurrentState);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<ItemDropPlane>());
		ItemDrop drop = UnityEngine.Object.FindObjectOfType<ItemDrop>();
		// Meadow's spawn cells, row 5: Missiles at column 0, Repair at column 7.
		Assert.Contains(drop.spawnPos, new[] { new Fixed2(-7, 1), new Fixed2(7, 1) });
		play.Run("wait 3");
		Assert.True(drop.CrateRoot.activeSelf && !drop.CrateChuteRoot.activeSelf); // landed
		for (int i = 0; i < 8 && drop != null; i++) Drive(play, drop.transform.position, 400f, "wait 7");
		Tank armed = play.Match.tanks.Single(t => t.supportPower.hits >= Fixed.One);
		string expected = drop.spawnPos.x < 0 ? "03_Missiles" : "06_Repair";
		Assert.Equal(Resources.Load<SupportPower>("SupportPowers/" + expected).icon, armed.supportPower.icon);
	}

	// A collected crate bursts into chunks, each fired after a random delay of up to 0.1 s, which may be zero.
	[Fact]
	public void CrateChunkFiredWithNoDelayFliesOffAndGoes()
	{
		var play = new Play().Run("wait 1");
		var chunk = new GameObject("Chunk").AddComponent<MeshRenderer>().gameObject.AddComponent<ItemDropPart>();
		chunk.InitRigidbody(ItemDropPart.BodyType.Box, 0.1f, 0.2f);
		chunk.Fire(Vector3.zero, 2f, 0f, 0f);
		play.Run("frames 1");
		Assert.False(chunk.body.isKinematic);
		play.Run("wait 2");
		Assert.True(chunk == null);
	}

	[Fact]
	public void AirDropLeavesAPowerUpThatRepairsTheTankDrivingOverIt()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		Tank driver = play.Match.ActiveTank;
		driver.currentHealth = 50;
		UnityEngine.Random.InitState(36); // the crate then comes down at (-6.9, -6.5), open ground beside the blue tanks
		play.Run("call PowerUpSpawner.SpawnAirDrop", "wait 3");
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<AirDrop>());
		PowerUp powerUp = UnityEngine.Object.FindObjectOfType<PowerUp>();
		Assert.InRange(powerUp.transform.position.x, -7.2f, -6.6f);
		Assert.InRange(powerUp.transform.position.z, -7f, -6.2f);
		Drive(play, powerUp.transform.position, 150f, "wait 7");
		Assert.True(powerUp == null);
		Assert.Equal(100, driver.currentHealth);
	}

	[Fact]
	public void LaserKillEarnsTerminatedWhichPopsUpIsCountedAndListed()
	{
		var play = PickThree(new[] { "Laser", "Blast", "Mines" }, new[] { "Blast", "Laser", "Mines" });
		Tank target = play.Match.enemyTanks.First(t => t.gameObject.activeInHierarchy);
		target.currentHealth = 10;
		Fire(play, target, seconds: 0.5f);
		Assert.True(target.dead);
		Medal medal = UnityEngine.Object.FindObjectOfType<Medal>();
		Assert.Equal("Terminated", medal.MedalTitle.text);
		Assert.Equal(1, PlayerPrefs.GetInt("Terminated"));
		play.Run("wait 3");
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Medal>());
		play.Run("call Game.ShowMedalScreen", "wait 1");
		MedalScreen screen = play.Game.medalScreen;
		Assert.Equal("Total: 1", screen.totalText.text);
		Assert.Equal("Collected 1 of 18", screen.collectedText.text);
		Assert.Equal(new[] { "1" }, screen.MedalGrid.GetComponentsInChildren<MedalUI>().Where(m => m.medalCountText.gameObject.activeSelf).Select(m => m.medalCountText.text));
	}

	// The odds behind item drops' random powers: SupportPowerManager weighs each power by the chance table's tier for the
	// health gap, and spreads the share of powers switched off in the rules over those left on.
	[Fact]
	public void PowerOddsFollowTheHealthGapAndTheEnabledRules()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		var random = new Randoom(7);
		double Share(int gap, SupportPower.SupportType type) =>
			Enumerable.Range(0, 2000).Count(i => SupportPowerManager.GetRandomSupportPowerRef(random, gap).supportType == type) / 2000.0;
		// No gap: nuke 2 of 82, repair 6 of 82. Two thirds of the tanks' health behind: nuke 14 of 98, repair 16 of 98.
		Assert.InRange(Share(0, SupportPower.SupportType.Nuke), 0.01, 0.04);
		Assert.InRange(Share(0, SupportPower.SupportType.Repair), 0.05, 0.10);
		Assert.InRange(Share(200, SupportPower.SupportType.Nuke), 0.12, 0.17);
		Assert.InRange(Share(200, SupportPower.SupportType.Repair), 0.13, 0.19);
		Assert.Equal(0, SupportPowerManager.GetChanceTier(0));
		Assert.Equal(3, SupportPowerManager.GetChanceTier(61));

		foreach (Toggle toggle in new[] { "Missiles", "WreckingBomb", "Mines", "Blast", "Repair", "Grenades", "PowUp", "Nuke" }
			.Select(name => (Toggle)typeof(RulesPanel).GetField(name + "Toggle").GetValue(play.Game.rulesPanel)))
			toggle.isOn = false;
		// Laser 10 and shield 8, each with half of the 64 switched off: 42 and 40.
		var drawn = Enumerable.Range(0, 2000).Select(i => SupportPowerManager.GetRandomSupportPowerRef(random, 0).supportType).ToList();
		Assert.Equal(new[] { SupportPower.SupportType.Laser, SupportPower.SupportType.Shield }, drawn.Distinct().OrderBy(t => t));
		Assert.InRange(drawn.Count(t => t == SupportPower.SupportType.Laser) / 2000.0, 0.48, 0.55);
	}
}
