/*
 * Checks that signing in with a name fills the static profile data and the settings card's text,
 * and that a newly built scene starts signed out again.
 */
using Xunit;

public class ProfileTests
{
	[Fact]
	public void SignInFillsTheProfileAndTheCard()
	{
		PlayerProfile.profileData = new PlayerProfile.PlayerProfileData();
		var play = new Play("Alice").Run("wait 1", "call PlayerProfile.SignIn", "wait 1");
		Assert.True(PlayerProfile.profileData.complete);
		Assert.Equal("Alice", PlayerProfile.profileData.name);
		Assert.NotNull(PlayerProfile.profileData.profileSprite);
		play.Run("call SettingsScreen.ToggleSettings", "show");
		Assert.Contains("profileText: Alice", play.Output.ToString());
		// A new start begins signed out again.
		new Play("Alice").Run("wait 1");
		Assert.False(Facebook.Unity.FB.IsLoggedIn);
	}
}
