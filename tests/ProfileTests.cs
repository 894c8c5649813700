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

	[Fact]
	public void ProfileIsCompleteOnlyOnceNameAndImageHaveArrived()
	{
		var nameFirst = new PlayerProfile.PlayerProfileData();
		nameFirst.name = "A";
		Assert.False(nameFirst.complete);
		nameFirst.profileSprite = null;
		Assert.True(nameFirst.complete);

		var imageFirst = new PlayerProfile.PlayerProfileData();
		imageFirst.profileSprite = null;
		Assert.False(imageFirst.complete);
		imageFirst.name = null;
		Assert.True(imageFirst.complete);
	}
}
