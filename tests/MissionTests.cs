/*
 * Plays missions through Play: opening the mission list and going back, the tutorial chain, a
 * launch that misses, finishing the last mission, and the gesture hint. Shown clears Play's
 * captured output before running show, so each read holds only the current screen. Attempts reads
 * the counter that the hint keeps in PlayerPrefs for each gesture.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MissionTests
{
	private static string Shown(Play play)
	{
		play.Output.GetStringBuilder().Clear();
		play.Commands.Show();
		return play.Output.ToString();
	}

	private static int Attempts(GestureHelper.GestureType gesture) => PlayerPrefs.GetInt("GestureAttempts : " + gesture);

	[Fact]
	public void FirstTutorialMissionPlaysToTheNextOne()
	{
		var play = new Play().Run("wait 1", "call MissionScreen.ShowScreen", "wait 1");
		Transform grid = play.Game.missionScreen.MissionGrid;
		// The grid holds one entry per mission asset, and its first child's button starts the
		// first mission.
		Assert.Equal(play.Game.missionAssets.Length, grid.childCount);
		grid.GetChild(0).Find("Button").GetComponent<Button>().onClick.Invoke();
		play.Run("wait 8");

		Match match = play.Match;
		Assert.True(Game.MISSION_MODE && match.TutorialMission && match.FirstMission);
		Assert.Equal(Match.MatchState.PlayerTurn, match.CurrentState);
		Tank[] targets = match.enemyTanks.Where(t => t.gameObject.activeSelf).ToArray();
		Assert.Single(targets);
		string screen = Shown(play);
		Assert.Contains("turnText: Drag back from your tank and let go to launch it", screen);
		Assert.Contains("hint Drag", screen);

		Tank active = match.ActiveTank;
		Vector3 a = play.Game.WorldCamera.WorldToScreenPoint(active.transform.position), b = play.Game.WorldCamera.WorldToScreenPoint(targets[0].transform.position);
		// The force opposes the drag, so dragging 400 pixels directly away from the target aims
		// the tank at it.
		Vector2 away = -((Vector2)(b - a)).normalized * 400f;
		play.Run($"drag 960 540 {960 + away.x:0} {540 + away.y:0}");
		// Steps the engine up to 600 times, stopping as soon as the target dies.
		for (int i = 0; i < 600 && !targets[0].dead; i++) EngineLoop.Step();
		Assert.True(targets[0].dead);

		play.Run("wait 7");
		Assert.Equal(Match.MatchState.PlayerTurn, match.CurrentState);
		// The next tutorial step is an Aim mission with two live targets.
		Assert.False(match.FirstMission);
		Assert.Equal(GestureHelper.GestureType.Aim, match.MissionGesture);
		Assert.Equal(2, match.enemyTanks.Count(t => t.gameObject.activeSelf && !t.dead));
		Assert.Contains("turnText: Aim at the target and launch", Shown(play));
	}

	[Fact]
	public void MissionListGoesBackToTheMenu()
	{
		var play = new Play().Run("wait 1", "call MissionScreen.ShowScreen", "wait 1");
		Assert.False(play.Game.ModeList.gameObject.activeSelf);
		Assert.True(Game.MenuIsOpen);
		play.Run("call MissionScreen.BackToModeScreen", "wait 1");
		Assert.False(play.Game.missionScreen.gameObject.activeSelf);
		Assert.True(play.Game.ModeList.gameObject.activeSelf && play.Game.SettingsButton.gameObject.activeSelf);
		// Going back leaves no match behind.
		Assert.Null(play.Match);
	}

	[Fact]
	public void LaunchThatMissesLeavesTheMissionRunning()
	{
		// A 100-pixel sideways drag from the centre is expected to miss, so the turn count reaches
		// 2 while a target still stands.
		var play = new Play().Run("wait 1", "call Game.ShowMissionScreen", "wait 8", "drag 960 540 1060 540", "wait 7");
		Assert.True(Game.MISSION_MODE);
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		Assert.Equal(2, play.Match.turnCount);
		Assert.Equal(1, play.Match.missionTurnCounter);
		Assert.Contains(play.Match.enemyTanks, t => t.gameObject.activeSelf && !t.dead);
	}

	[Fact]
	public void LastMissionReturnsToTheMenu()
	{
		var play = new Play().Run("wait 1", "call MissionScreen.StartMission 1", "wait 8");
		// Launches only on a player turn that has a live target, and otherwise waits. It stops
		// after 30 turns or once the match is gone.
		for (int turn = 0; turn < 30 && play.Match != null; turn++)
		{
			if (play.Match.CurrentState == Match.MatchState.PlayerTurn && play.Match.enemyTanks.Any(t => t.gameObject.activeSelf && !t.dead)) play.Launch();
			else play.Run("wait 2");
		}
		Assert.Null(play.Match);
		Assert.False(Game.MISSION_MODE);
		Assert.True(play.Game.ModeList.gameObject.activeSelf);
	}

	[Fact]
	public void MissionAssetHandsOutItsMissionsInOrder()
	{
		new Play().Run("wait 1");
		// Works on a copy, so the mission position that GetNextMission advances is not kept on the
		// loaded resource.
		var tutorial = Object.Instantiate(Resources.Load<MissionAsset>("MissionAssets/Mission01_Tutorial"));
		// The gesture is None before the first mission is handed out and Drag after it.
		Assert.Equal(GestureHelper.GestureType.None, tutorial.GetGesture());
		Assert.Equal("Tutorial1", tutorial.GetNextMission().name);
		Assert.True(tutorial.FirstMission());
		Assert.Equal(GestureHelper.GestureType.Drag, tutorial.GetGesture());
		Assert.Equal("Tutorial2", tutorial.GetNextMission().name);
		Assert.False(tutorial.FirstMission());
		// Replaying steps back one, so Tutorial2 is handed out again.
		tutorial.ReplayMission();
		Assert.Equal("Tutorial2", tutorial.GetNextMission().name);
		Assert.True(tutorial.HasNextMission());
		Assert.Equal("Tutorial3", tutorial.GetNextMission().name);
		// After Tutorial3 there is no next mission and null is returned. Reset starts again from
		// Tutorial1.
		Assert.False(tutorial.HasNextMission());
		Assert.Null(tutorial.GetNextMission());
		tutorial.Reset();
		Assert.Equal("Tutorial1", tutorial.GetNextMission().name);

		// Each kill plays the bonus sound 0.2 higher; the next mission starts the count again.
		var target = new GameObject("Target");
		for (int i = 0; i < 3; i++) tutorial.DestroyTarget(target);
		tutorial.GetNextMission();
		tutorial.DestroyTarget(target);
		float[] pitches = Object.FindObjectsOfType<AudioSource>().Where(s => s.name.StartsWith("TempAudio")).Select(s => s.pitch).ToArray();
		// Rounded to three places, since steps of 0.2 are not exact in float.
		Assert.Equal(new[] { 1f, 1.2f, 1.4f, 1f }, pitches.Select(p => (float)System.Math.Round(p, 3)));
	}

	[Fact]
	public void GestureHintCountsDownAndStaysInTutorials()
	{
		var play = new Play().Run("wait 1", "call MissionScreen.StartMission 1", "wait 8");
		var hints = Object.FindObjectOfType<GestureHelper>();
		Assert.Contains("hint Aim", Shown(play));
		// Mission 1 shows the Aim hint with no attempts counted yet.
		Assert.Equal(0, Attempts(GestureHelper.GestureType.Aim));
		hints.HideHelper();
		hints.ShowHelper(GestureHelper.GestureType.Aim);
		// Showing the same gesture again right after hiding it shows nothing.
		Assert.DoesNotContain("hint", Shown(play));
		hints.ShowHelper(GestureHelper.GestureType.Drag);
		Assert.Contains("hint Drag", Shown(play));
		Assert.Equal(0, Attempts(GestureHelper.GestureType.Drag));
		// The hand shows from its first step above the tank, after the hide.
		Vector3 above = play.Match.ActiveTank.transform.position + Game.rootTransform.up * 3;
		int shownAbove = 0;
		// Counts the frames, out of 120, where the hand is active and within 1e-3 of the point
		// above the tank. More than 30 such frames are required.
		for (int i = 0; i < 120; i++, EngineLoop.Step())
			if ((hints.handQuad.transform.position - above).sqrMagnitude < 1e-6f && hints.handQuad.gameObject.activeSelf) shownAbove++;
		Assert.True(shownAbove > 30);

		// In the mission started from ShowMissionScreen, each hide and show keeps the Drag hint up
		// and leaves its counter at -1.
		play = new Play().Run("wait 1", "call Game.ShowMissionScreen", "wait 8");
		hints = Object.FindObjectOfType<GestureHelper>();
		Assert.Equal(0, Attempts(GestureHelper.GestureType.Drag));
		for (int i = 0; i < 2; i++)
		{
			hints.HideHelper();
			hints.ShowHelper(GestureHelper.GestureType.Drag);
			Assert.Contains("hint Drag", Shown(play));
			Assert.Equal(-1, Attempts(GestureHelper.GestureType.Drag));
		}
	}
}
