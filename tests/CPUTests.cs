/*
 * Exercises the CPU opponent in two ways: through a whole single-player exchange, where the
 * player's launch must hand the turn to red, red's tanks must move and the turn must come back;
 * and directly through the aiming routine, where a fixed Randoom seed of 7 must give smaller angle
 * errors at harder levels and the same force twice.
 */
using System.Linq;
using JaldaFen;
using Xunit;

public class CPUTests
{
	[Fact]
	public void CPUTakesRedsTurnAndHandsItBack()
	{
		var play = new Play().Run("wait 1", "call Game.HideModeSelection SinglePlayer", "wait 8");
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		// Red's positions as raw fixed-point values joined into one string, so snapshots taken
		// before and after compare exactly.
		string red() => string.Join(" ", play.Match.enemyTanks.Select(t => t.position.x.RawValue + "," + t.position.z.RawValue));
		string before = red();
		play.Launch();
		// Waits up to ten seconds, one second at a time, for the turn to come back to the player.
		for (int i = 0; i < 10 && play.Match.CurrentState != Match.MatchState.PlayerTurn; i++) play.Run("wait 1");
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		Assert.Equal(3, play.Match.turnCount);
		Assert.NotEqual(before, red());
	}

	[Fact]
	public void HardAimsNearerThanEasyForTheSameSeed()
	{
		new Play().Run("wait 1");
		Fixed2 from = new Fixed2(new Fixed(3), new Fixed(9)), to = new Fixed2(new Fixed(-3), new Fixed(-9));
		Fixed Error(RulesPanel.AIDifficulty difficulty)
		{
			Fixed2 force = CPUPlayer.Aim(from, to, difficulty, new Randoom(7));
			// Absolute angle between the aimed force and the straight line from the start to the
			// target.
			return Fixed.Abs(Fixed.Atan2(force.y, force.x) - Fixed.Atan2((to - from).y, (to - from).x));
		}
		Assert.True(Error(RulesPanel.AIDifficulty.Hard) < Error(RulesPanel.AIDifficulty.Normal));
		Assert.True(Error(RulesPanel.AIDifficulty.Normal) < Error(RulesPanel.AIDifficulty.Easy));
		Assert.Equal(CPUPlayer.Aim(from, to, RulesPanel.AIDifficulty.Easy, new Randoom(7)), CPUPlayer.Aim(from, to, RulesPanel.AIDifficulty.Easy, new Randoom(7)));
	}
}
