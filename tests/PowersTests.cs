using System;
using System.Linq;
using JaldaFen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PowersTests : IDisposable
{
	private readonly bool _itemDrops = DebugPanel.ITEM_DROPS, _iap = DebugPanel.IAP_PURCHASED;
	private readonly RulesPanel.ItemChance _chance = RulesPanel.ItemDropChance;

	public void Dispose()
	{
		DebugPanel.ITEM_DROPS = _itemDrops;
		DebugPanel.IAP_PURCHASED = _iap;
		RulesPanel.ItemDropChance = _chance;
		RulesPanel.ResetRules();
	}

	// A hot-seat match in "pick 3": each side presses the grid buttons showing the named powers, then Ready.
	private static Play PickThree(string[] blue, string[] red)
	{
		var play = new Play().Run("wait 1", "call DebugPanel.ChangeWeaponsToggle False", "call DebugPanel.ChangeIAPToggle True",
			"call Game.HideModeSelection HotSeat", "wait 5");
		foreach (var (ui, picks) in new[] { ("TankSelectUI", blue), ("TankSelectUI(Clone)", red) })
		{
			TankButton[] buttons = UnityEngine.Object.FindObjectsOfType<TankSelectUI>().Single(s => s.name == ui).tankGrid.GetComponentsInChildren<TankButton>();
			foreach (string power in picks)
				play.Run($"press {ui}/tankGrid/{buttons.First(b => b.supportWeaponText.text == power).name}/button");
			play.Run($"press {ui}/readyButton CompleteTankSelection", "wait 2");
		}
		return play.Run("wait 6");
	}

	private static Vector2 Screen(Play play, Tank t) => play.Game.WorldCamera.WorldToScreenPoint(t.transform.position);

	// Charges the active tank's power as hits would, then taps towards the target.
	private static Tank Fire(Play play, Tank target = null, float seconds = 6f)
	{
		Tank active = play.Match.ActiveTank;
		active.supportPower.hits = Fixed.One;
		target = target ?? play.Match.tanks.Where(t => t.playerOwned != active.playerOwned && !t.dead && t.gameObject.activeInHierarchy)
			.OrderBy(t => ((Vector3)t.position - (Vector3)active.position).sqrMagnitude).First();
		Vector2 from = Screen(play, active), to = Screen(play, target);
		Vector2 tap = to;
		play.Run($"tap {tap.x:0} {tap.y:0}", $"wait {seconds}");
		return target;
	}

	private static int Health(Tank[] side) => side.Where(t => t.gameObject.activeInHierarchy).Sum(t => t.currentHealth);

	[Fact]
	public void BothSidesPickThreeAndTheMatchStartsWithThem()
	{
		var play = PickThree(new[] { "Blast", "Laser", "Cannonball" }, new[] { "Repair", "Shield", "Mines" });
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		string Powers(Tank[] side) => string.Join(" ", side.Where(t => t.gameObject.activeInHierarchy).OrderBy(t => t.id).Select(t => t.supportPower.supportType));
		Assert.Equal("Blast Laser Cannonball", Powers(play.Match.playerTanks));
		Assert.Equal("Repair Shield Mines", Powers(play.Match.enemyTanks));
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
	public void PowerUpScalesTheTanksDamageAndLeavesTheTurnToDrive()
	{
		var play = PickThree(new[] { "PowerUp", "Blast", "Mines" }, new[] { "Blast", "Laser", "Mines" });
		Tank active = play.Match.ActiveTank;
		Fixed normal = active.currentDamage;
		Fire(play, seconds: 2f);
		Assert.True(active.tankPowerUp.activated);
		Assert.NotEqual(normal, active.currentDamage);
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
	}
}
