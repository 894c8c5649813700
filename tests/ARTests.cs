using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.XR.iOS;
using Xunit;

public class ARTests
{
	private readonly Play _play;

	// The player's scene with --ar, on a device that has seen the menu before.
	public ARTests()
	{
		string prefs = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllText(Path.Combine(prefs, "playerprefs.json"), "{\"ShownTutorial\":1}");
		_play = new Play(prefs: prefs, ar: true);
	}

	// Where the device's centre ray meets the table (tracking space, metres).
	private static Vector3 CentreHit()
	{
		Vector3 ray = ARDevice.Rotation * Vector3.forward;
		return ARDevice.Position + ray * (ARDevice.Position.y / -ray.y);
	}

	private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

	private bool Searching => _play.Game.lookAroundText.gameObject.activeInHierarchy && !_play.Game.arOriginButton.gameObject.activeInHierarchy;

	// ---- placement through the player's scene ----

	[Fact]
	public void TheBoardIsPlacedWhereTheCentreRayMeetsTheSurface()
	{
		_play.Run("wait 1");
		Assert.True(Searching); // held level: nothing below the screen centre
		_play.Run("look 40", "frames 2");
		Assert.False(Searching);
		Assert.True(Game.WorldScalar > 10f);
		Near(CentreHit() * Game.WorldScalar, Game.WorldOrigin);
		Near(ARDevice.Position * Game.WorldScalar, _play.Game.WorldCamera.transform.position);
	}

	[Fact]
	public void GesturesMoveTurnAndScaleThePlacedBoard()
	{
		_play.Run("look 40", "frames 2");
		float scalar = Game.WorldScalar;
		_play.Run("pinch 2");
		Assert.InRange(Game.WorldScalar / scalar, 0.45f, 0.55f); // spreading the fingers makes the board bigger on the table
		Near(CentreHit() * Game.WorldScalar, Game.WorldOrigin); // still on the same spot of the table
		_play.Run("twist 30");
		Assert.Equal(330f, Game.WorldOrientation.eulerAngles.y, 1);
		Vector3 before = Game.WorldOrigin;
		_play.Run("drag 960 540 1160 540");
		Assert.True(Game.WorldOrigin.x - before.x > 1f);
		Assert.Equal(0f, Game.WorldOrigin.y, 3); // along the surface
	}

	[Fact]
	public void AHitTestThatMissesTheSurfacePlacesNothingAndTheScanGoesOn()
	{
		_play.Run("look 15", "wait 2"); // the centre ray passes beyond the table's far edge
		var point = new ARPoint { x = 0.5, y = 0.5 };
		Assert.Empty(UnityARSessionNativeInterface.GetARSessionNativeInterface().HitTest(point, ARHitTestResultType.ARHitTestResultTypeExistingPlane));
		Assert.True(Searching);
		Assert.Equal(Vector3.zero, Game.WorldOrigin);
		Assert.Equal(1f, Game.WorldScalar);
		_play.Run("look 40", "frames 2");
		Assert.False(Searching);
	}

	[Fact]
	public void ConfirmingGoesToTheMenuAndResetOrShowGoBackToPlacement()
	{
		_play.Run("look 40", "frames 2", "call Game.ChooseAROrigin");
		Assert.True(_play.Game.welcomeScreen.IsShowing);
		Assert.False(_play.Game.AR2D.activeSelf);
		Vector3 origin = Game.WorldOrigin;
		_play.Run("call Game.ShowAR");
		Assert.True(_play.Game.AR2D.activeSelf && _play.Game.arOriginButton.gameObject.activeSelf);
		Assert.Equal(origin, Game.WorldOrigin);
		_play.Run("call Game.ResetAR");
		Assert.True(Searching);
		Assert.Equal(1f, Game.WorldScalar);
		_play.Run("wait 0.5");
		Assert.True(Searching); // hit tests wait a second after a reset
		_play.Run("wait 1");
		Near(origin, Game.WorldOrigin);
		_play.Run("call Game.ChooseAROrigin");
		Assert.False(_play.Game.AR2D.activeSelf);
	}

	[Fact]
	public void LeavingTheSearchStopsTheScanSoundAndBringsTheMusicBack()
	{
		_play.Run("wait 2");
		AudioSource scan = Object.FindObjectsOfType<AudioSource>().Single(a => a.name.StartsWith("TempAudio") && a.loop);
		Assert.True(scan.isPlaying);
		_play.Run("call Game.ChooseAROrigin", "wait 3");
		Assert.False(scan.isPlaying);
		Assert.True(Object.FindObjectsOfType<AudioSource>().Single(a => a.name.StartsWith("MusicAudio")).volume > 0.5f);
	}

	[Fact]
	public void OnAFirstStartConfirmingGoesToTheFirstMission()
	{
		var first = new Play(ar: true).Run("look 40", "frames 2", "call Game.ChooseAROrigin");
		Assert.True(Game.MISSION_MODE);
		Assert.NotNull(first.Match);
	}

	// ---- ARTarget's sizing: the blueprint (20 by 26) fills a share of the view at the hit distance ----

	[Theory]
	[InlineData("Phone", 1920, 1080, 26f, 0.5f)] // handset, landscape: half the visible height
	[InlineData("Phone", 1080, 1920, 20f, 1f)] // handset, portrait: the visible width
	[InlineData("iPad", 1536, 2048, 20f, 0.5f)] // tablet, portrait: half the visible width
	public void SizingToTheScreen(string model, int width, int height, float side, float share)
	{
		string savedModel = SystemInfo.deviceModel;
		try
		{
			SystemInfo.deviceModel = model;
			Screen.width = width;
			Screen.height = height;
			_play.Run("look 40", "frames 2");
			float visibleHeight = 2f * Mathf.Tan(ARDevice.FieldOfView * 0.5f * Mathf.Deg2Rad) * (ARDevice.Position - CentreHit()).magnitude;
			float visible = width < height ? visibleHeight * width / height : visibleHeight;
			Assert.Equal(side / (visible * share), Game.WorldScalar, 3);
		}
		finally
		{
			SystemInfo.deviceModel = savedModel;
			Screen.width = 1920;
			Screen.height = 1080;
		}
	}

	// ---- the AR screens during a hot-seat match ----

	[Fact]
	public void TheARScreensShowTurnRoundScoreAndVictory()
	{
		_play.Run("look 40", "frames 2", "call Game.ChooseAROrigin", "call Game.HideModeSelection HotSeat", "wait 3");
		UI_AR screens = Object.FindObjectOfType<UI_AR>();
		Assert.Equal("Round 1", screens.roundScreen.RoundText.text);
		_play.Run("wait 5");
		Match match = _play.Game.CurrentMatch;
		Assert.Equal(Match.MatchState.PlayerTurn, match.CurrentState);
		Assert.Equal("Blue Turn", screens.turnScreen.Text.text);
		Assert.Equal(_play.Game.playerColor, screens.turnScreen.Text.color);

		UI_AR.ChangeMatchUIState(Match.MatchState.EnemyTurn);
		Assert.Equal("Red Turn", screens.turnScreen.Text.text);
		Assert.True(screens.turnScreen.gameObject.activeSelf);

		foreach (Tank t in match.enemyTanks) t.dead = true;
		match.CheckRoundWinner();
		UI_AR.ChangeMatchUIState(Match.MatchState.RoundEnded);
		UI_AR.ChangeMatchUIState(Match.MatchState.RoundEnded); // the same state again changes nothing
		Assert.True(screens.scoreScreen.gameObject.activeSelf);
		Assert.Equal(new[] { true, false, false, false, false }, System.Array.ConvertAll(screens.scoreScreen.blueWins, r => r.enabled));
		Assert.DoesNotContain(screens.scoreScreen.redWins, r => r.enabled);

		UI_AR.ChangeMatchUIState(Match.MatchState.MatchOver);
		Assert.Equal("Victory!", screens.victoryScreen.Text.text);
		Assert.Equal(_play.Game.playerColor, screens.victoryScreen.Background.material.color);
		Assert.True(screens.scoreScreen.blueWins[1].enabled);
		// The next match starts the markers over.
		_play.Run("call Game.QuitMatch", "wait 2", "call Game.HideModeSelection HotSeat", "wait 3");
		Assert.DoesNotContain(screens.scoreScreen.blueWins, r => r.enabled);
	}
}
