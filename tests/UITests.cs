/*
 * Runs xUnit tests against the live game by feeding text commands (wait, call, tap, press, drag,
 * frames) to a Play runner, then checking match, tank and UI state. Each test first starts a
 * hot-seat match with the same opening commands. The class saves the DebugPanel item-drop flag
 * when it is created and puts it back in Dispose, so a change to that static flag does not outlast
 * the test.
 */
using System;
using System.Linq;
using JaldaFen;
using UnityEngine;
using Xunit;

public class UITests : IDisposable
{
	private readonly bool _itemDrops = DebugPanel.ITEM_DROPS;

	public void Dispose() => DebugPanel.ITEM_DROPS = _itemDrops;

	[Fact]
	public void ATapAimsTheSupportPowerAtTheTouchedPointOfTheBoard()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		Tank active = play.Match.ActiveTank;
		active.supportPower.hits = Fixed.One;
		var point = new Vector3(9f, 0f, -12f);
		// Board-local point goes to world space through the root transform, then to screen pixels,
		// so the tap lands on that spot.
		Vector3 at = play.Game.WorldCamera.WorldToScreenPoint(Game.rootTransform.TransformPoint(point));
		play.Run($"tap {at.x:0} {at.y:0}");
		// Expected aim is the XZ offset from tank to point; positionXZ.y holds Z, so a tank at the
		// origin gives (9, -12).
		Vector2 expected = new Vector2(point.x - (float)active.positionXZ.x, point.z - (float)active.positionXZ.y);
		// The turret must point within one degree of that offset.
		Assert.InRange(Vector2.SignedAngle(expected, new Vector2((float)active.turretDirection.x, (float)active.turretDirection.y)), -1f, 1f);
	}

	[Fact]
	public void TheCameraKeepsToTheBoardWhenNoTankIsLeft()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8");
		foreach (Tank t in play.Match.tanks) t.dead = true;
		play.Run("frames 5");
		Vector3 camera = play.Game.WorldCamera.transform.position;
		// If any coordinate is NaN or infinite, the failure message prints all three.
		Assert.True(float.IsFinite(camera.x) && float.IsFinite(camera.y) && float.IsFinite(camera.z), camera.x + " " + camera.y + " " + camera.z);
	}

	[Fact]
	public void WithUsedTanksBlockedTheNextRoundLocksThemAndStartsWithNonePicked()
	{
		var play = new Play().Run("wait 1", "call DebugPanel.ChangeWeaponsToggle False", "call Game.HideModeSelection HotSeat", "wait 5");
		// Single picks the object named exactly TankSelectUI, not the (Clone) copy the other side
		// uses.
		TankSelectUI blue = UnityEngine.Object.FindObjectsOfType<TankSelectUI>().Single(s => s.name == "TankSelectUI");
		blue.blockUsedTanks = true;
		play.Run("press TankSelectUI/tankGrid/0/button", "press TankSelectUI/tankGrid/1/button", "press TankSelectUI/tankGrid/2/button",
			"press TankSelectUI/readyButton CompleteTankSelection", "wait 2", "press TankSelectUI(Clone)/tankGrid/0/button",
			"press TankSelectUI(Clone)/tankGrid/1/button", "press TankSelectUI(Clone)/tankGrid/2/button", "press TankSelectUI(Clone)/readyButton CompleteTankSelection", "wait 8");
		foreach (Tank t in play.Match.enemyTanks) t.dead = true;
		// With every enemy dead, the drag and wait end the round, so the match should return to
		// tank selection.
		play.Run("drag 960 700 960 300", "wait 15");
		Assert.Equal(Match.MatchState.TankSelect, play.Match.CurrentState);
		TankButton[] buttons = blue.tankGrid.GetComponentsInChildren<TankButton>();
		Assert.All(buttons.Take(3), b => Assert.True(b.locked && b.graveImage.enabled));
		Assert.DoesNotContain(play.Match.playerTanks, t => t.gameObject.activeSelf);
		play.Run("press TankSelectUI/tankGrid/3/button", "press TankSelectUI/tankGrid/4/button", "press TankSelectUI/tankGrid/5/button",
			"press TankSelectUI/readyButton CompleteTankSelection", "wait 2", "press TankSelectUI(Clone)/readyButton CompleteTankSelection", "wait 8");
		// In tank id order, the support types of the active player tanks must match the labels of
		// buttons 3 to 5.
		Assert.Equal(string.Join(" ", buttons.Skip(3).Take(3).Select(b => b.supportWeaponText.text)),
			string.Join(" ", play.Match.playerTanks.Where(t => t.gameObject.activeSelf).OrderBy(t => t.id).Select(t => t.supportPower.supportType)));
	}

	[Fact]
	public void TheVersusScreenSaysWhichSideIsYou()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection HotSeat", "wait 8", "call VSUI.ShowScreen");
		Assert.All(UnityEngine.Object.FindObjectOfType<VSUI>().youLabels, t => Assert.Equal("You", t.text));
	}
}
