/*
 * Drives the settings menu, options, rules, debug switches, alerts and weekly rules through the
 * Play harness's text commands. Each test checks the results in statics, UI texts, Output, console
 * logs or the saved prefs file. Each test builds its own Play, and the class snapshots the three
 * panels' writable public statics when xUnit constructs it for that test, restoring them in
 * Dispose. Saved options are checked across two Play instances that share one prefs folder. Rules
 * are packed into a network message, reset, and read back from its bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JaldaFen;
using JaldaFen.ZALRETRO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : IDisposable
{
	// The panels keep their switches in statics; each test leaves them as it found them, as a new process would.
	private readonly List<(FieldInfo field, object value)> _statics = new[] { typeof(RulesPanel), typeof(DebugPanel), typeof(OptionsPanel) }
		.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Where(f => !f.IsLiteral && !f.IsInitOnly)
		.Select(f => (f, f.GetValue(null) is List<string> list ? new List<string>(list) : f.GetValue(null))).ToList();

	/// <summary>
	/// Sets a fresh copy of each saved list, so a second Dispose still finds the snapshot unchanged
	/// by whatever ran in between. The options test calls it itself before xUnit does.
	/// </summary>
	public void Dispose()
	{
		foreach (var (field, value) in _statics) field.SetValue(null, value is List<string> list ? new List<string>(list) : value);
	}

	/// <summary>
	/// Returns the GameObject behind one of the settings screen's RectTransform panels, so a test
	/// can check activeInHierarchy on it.
	/// </summary>
	private static GameObject Panel(Play play, Func<SettingsScreen, RectTransform> panel) => panel(play.Game.settingsScreen).gameObject;

	[Fact]
	public void SettingsOpenOnThePanelsAndEscapeStepsBack()
	{
		// ToggleSettings opens the menu on the category panel. The "show" command writes the
		// visible texts to Output, which is where the version text is found.
		var play = new Play().Run("wait 1", "call SettingsScreen.ToggleSettings");
		Assert.True(SettingsScreen.IsShowing && Panel(play, s => s.categoryPanel).activeInHierarchy);
		Assert.Contains("text versionText: Ver.1.0.0", play.Run("show").Output.ToString());
		play.Run("call SettingsScreen.ShowOptionsPanel");
		Assert.True(SettingsScreen.ShowingSubPanel && Panel(play, s => s.optionsPanel).activeInHierarchy);
		// Escape on a sub-panel goes back to the categories, a second one closes the menu.
		play.Run("key Escape");
		Assert.True(SettingsScreen.IsShowing && !SettingsScreen.ShowingSubPanel && Panel(play, s => s.categoryPanel).activeInHierarchy);
		// After the two Escapes, "popup 2" answers No to any quit prompt they bring up, so HasQuit
		// stays false.
		play.Run("call SettingsScreen.ShowDebugPanel", "key Escape", "key Escape", "popup 2");
		Assert.False(SettingsScreen.IsShowing);
		Assert.False(Application.HasQuit);
		// The weekly-rules box opens the rules panel; leaving it closes the whole menu.
		play.Run("call SettingsScreen.ShowRulesPanel");
		Assert.True(SettingsScreen.ShowingRulesPanel && Panel(play, s => s.rulesPanel).activeInHierarchy);
		play.Run("call SettingsScreen.ShowCategoryPanel");
		Assert.False(SettingsScreen.IsShowing);
	}

	[Fact]
	public void OptionsAreKeptAndAppliedOnTheNextStart()
	{
		// Both Play instances get this one folder, so the second reads what the first saved.
		// Without it, Play makes a new temporary folder each time.
		string prefs = Directory.CreateTempSubdirectory().FullName;
		// The language is stepped twice from the default, and the second start reads this back as
		// Traditional_Chinese.
		new Play(prefs: prefs).Run("wait 1", "call SettingsScreen.ShowOptionsPanel", "call OptionsPanel.ChangeMusicToggle false",
			"call OptionsPanel.ChangeNamesToggle false", "call OptionsPanel.ChangeSFXToggle false", "call OptionsPanel.ChangeVOToggle false",
			"call OptionsPanel.ChangeRumbleToggle false", "call OptionsPanel.ChangeLanguageToggle true", "call OptionsPanel.ChangeLanguageToggle true");
		// Resetting the statics means the second Play can only get these options from the prefs
		// file.
		Dispose(); // a new process starts with the defaults

		var play = new Play(prefs: prefs).Run("wait 3");
		Assert.False(OptionsPanel.EnableMusic || OptionsPanel.EnableSFX || OptionsPanel.EnableVO || OptionsPanel.EnableNames || OptionsPanel.EnableRumble);
		Assert.Equal(OptionsPanel.Languages.Traditional_Chinese, OptionsPanel.Language);
		// With music off, the looping music source sits at zero volume. The same source is checked
		// again once music is switched back on mid-match.
		AudioSource music = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.name.StartsWith("MusicAudio"));
		Assert.Equal(0f, music.volume);
		play.Run("call SettingsScreen.ShowOptionsPanel");
		var options = Panel(play, s => s.optionsPanel).GetComponent<OptionsPanel>();
		Assert.False(options.MusicToggle.isOn);
		Assert.Equal("繁體中文", options.LanguageSub.text);
		// Past the last language the toggle comes back to the first.
		play.Run(Enumerable.Repeat("call OptionsPanel.ChangeLanguageToggle true", 10).ToArray());
		Assert.Equal("English", options.LanguageSub.text);
		// These two steps repeat the first start's two, leaving the language where it was before
		// the match starts.
		play.Run(Enumerable.Repeat("call OptionsPanel.ChangeLanguageToggle true", 2).ToArray());

		play.Run("key Escape", "key Escape", "popup 2", "call Game.HideModeSelection HotSeat", "wait 8");
		// Tanks with no name label have a null healthBarName and are skipped. With names off,
		// every other label is empty.
		Assert.All(play.Match.tanks.Where(t => t.healthBarName != null), t => Assert.Equal("", t.healthBarName.text));
		// Names and music take effect in the running match, with no restart; the wait gives the
		// music volume time to rise above half.
		play.Run("call OptionsPanel.ChangeNamesToggle true", "call OptionsPanel.ChangeMusicToggle true", "wait 3");
		Assert.Contains(play.Match.tanks, t => t.healthBarName != null && t.healthBarName.text == t.tankName && t.tankName != "");
		Assert.True(music.volume > 0.5f);
	}

	[Fact]
	public void RulesChangesAreInTheNextMatch()
	{
		var play = new Play().Run("wait 1", "call SettingsScreen.ShowRulesPanel", "call RulesPanel.WeeklyRulesToggle true");
		RulesPanel rules = play.Game.rulesPanel;
		Assert.All(rules.WeeklyToggles, t => Assert.True(t.isOn));
		// Turning them off and on again keeps one copy of the week's maps.
		List<string> pool = new List<string>(RulesPanel.MapPool);
		play.Run("call RulesPanel.WeeklyRulesToggle false", "call RulesPanel.WeeklyRulesToggle true");
		Assert.Equal(pool, RulesPanel.MapPool);
		// With weekly rules off, each Change call steps or flips one setting: one step of tanks
		// gives 4 tanks, and the nuke is switched off.
		play.Run("call RulesPanel.WeeklyRulesToggle false", "call RulesPanel.ChangeTanksToggle true", "call RulesPanel.ChangeFirstToToggle true",
			"call RulesPanel.ChangeDamageToggle true", "call RulesPanel.ChangeNukeToggle false", "call RulesPanel.ChangeFriendlyFireToggle true");
		Assert.All(rules.WeeklyToggles, t => Assert.False(t.isOn));
		Assert.Equal("4 tanks", rules.TankSub[0].text);
		Assert.False(rules.NukeToggle.isOn);

		// Play.Log catches console output, where Debug.Log goes, while the match is built. The
		// match writes its rule values into that log.
		string log = Play.Log(() => play.Run("call SettingsScreen.ShowCategoryPanel", "call Game.HideModeSelection HotSeat", "wait 8"));
		Assert.Contains("TankAmount=4, FirstToAmount=3", log);
		// Only active, living tanks are counted, so both sides must field exactly the four chosen
		// in the rules.
		Assert.Equal(4, play.Match.playerTanks.Count(t => t.gameObject.activeInHierarchy && !t.dead));
		Assert.Equal(4, play.Match.enemyTanks.Count(t => t.gameObject.activeInHierarchy && !t.dead));
	}

	[Fact]
	public void FiringRangeStartsWithItsTanksAndATouchPicksTheTank()
	{
		// Tank count is stepped twice before the firing range loads. The range then turns on
		// manual order and places its tanks under RangeTanksParent with the enemy parent inactive.
		var play = new Play().Run("wait 1", "call RulesPanel.ChangeTanksToggle true", "call RulesPanel.ChangeTanksToggle true", "call Game.LoadFiringRange", "wait 8");
		Assert.True(DebugPanel.FIRING_RANGE && DebugPanel.MANUAL_ORDER);
		Assert.Equal(7, play.Match.tanks.Distinct().Count(t => t.gameObject.activeInHierarchy && t.transform.parent.gameObject == play.Game.RangeTanksParent));
		Assert.False(play.Game.EnemyTanksParent.activeSelf);
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);

		// Not the active tank: touching tank 6 picks it, and the drag launches it away from the finger.
		Tank picked = play.Game.rangeTanks[5];
		Assert.NotSame(picked, play.Match.ActiveTank);
		// The position text is taken before and after the drag with tank 6's own entry removed, so
		// the check shows that only the picked tank moved. Positions prints raw fixed-point
		// values, so the comparison is exact.
		string others = Play.Positions(play.Match).Replace("6:" + picked.position.x.RawValue + "," + picked.position.z.RawValue, "");
		Vector3 at = play.Game.WorldCamera.WorldToScreenPoint(picked.transform.position);
		Fixed z = picked.position.z;
		// Dragging 150 pixels up the screen launches the tank the opposite way, so its board z
		// drops.
		play.Run($"drag {at.x:0} {at.y:0} {at.x:0} {at.y + 150:0}", "wait 6");
		Assert.True(picked.position.z < z);
		Assert.Equal(others, Play.Positions(play.Match).Replace("6:" + picked.position.x.RawValue + "," + picked.position.z.RawValue, ""));
	}

	[Fact]
	public void InManualOrderANukeSpendsItsTurnsAndAMissionWaitsForATouch()
	{
		// A tap on a charged tank fires its nuke; that turn and blue's next one pass by themselves until it falls.
		var play = new Play().Run("wait 1", "call DebugPanel.ChangeTurnOrderToggle false", "call Game.HideModeSelection HotSeat", "wait 8");
		Tank tank = play.Match.playerTanks.First(t => t.gameObject.activeInHierarchy);
		tank.SetSupportPower(SupportPowerManager.GetSupportPowerFromType(SupportPower.SupportType.Nuke));
		tank.supportPower.hits = Fixed.One;
		Vector3 at = play.Game.WorldCamera.WorldToScreenPoint(tank.transform.position);
		// The tap is 20 pixels above the tank's screen point and still on the tank. In manual
		// order, it picks that charged tank and fires its nuke.
		play.Run($"tap {at.x:0} {at.y + 20:0}", "wait 10");
		Assert.Equal(Match.MatchState.EnemyTurn, play.Match.CurrentState);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<NukeIndicator>());
		at = play.Game.WorldCamera.WorldToScreenPoint(play.Match.enemyTanks.First(t => t.gameObject.activeInHierarchy).transform.position);
		// After red's launch and the long wait, the indicator is gone and the turn is red's again,
		// since blue's turn went to the falling nuke.
		play.Run($"drag {at.x:0} {at.y:0} {at.x:0} {at.y + 150:0}", "wait 20");
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<NukeIndicator>());
		Assert.Equal(Match.MatchState.EnemyTurn, play.Match.CurrentState);

		// A fresh Play runs mission 1 in manual order. The drag on blue's first tank must count as
		// the turn, so turnCount moves on to 2.
		play = new Play().Run("wait 1", "call DebugPanel.ChangeTurnOrderToggle false", "call MissionScreen.StartMission 1", "wait 8");
		Assert.Equal(Match.MatchState.PlayerTurn, play.Match.CurrentState);
		at = play.Game.WorldCamera.WorldToScreenPoint(play.Match.playerTanks.First(t => t.gameObject.activeInHierarchy).transform.position);
		play.Run($"drag {at.x:0} {at.y:0} {at.x:0} {at.y - 150:0}", "wait 7");
		Assert.Equal(2, play.Match.turnCount);
	}

	[Fact]
	public void DebugTogglesSetTheirSwitches()
	{
		// Each Change call steps or flips one switch. One map step moves off the random map to
		// levelAssets[RandomMapIndex], and turn order false turns MANUAL_ORDER on, which is the
		// reverse of the toggle.
		var play = new Play().Run("wait 1", "call SettingsScreen.ShowDebugPanel", "call DebugPanel.ChangeMapToggle true", "call DebugPanel.ChangeSeasonToggle true",
			"call DebugPanel.ChangeMapRegenToggle false", "call DebugPanel.ChangeTurnOrderToggle false", "call DebugPanel.ChangeWeaponsToggle false",
			"call DebugPanel.ChangeTapWeaponsToggle false", "call DebugPanel.ChangeBumpWeaponsToggle false");
		DebugPanel debug = Panel(play, s => s.debugPanel).GetComponent<DebugPanel>();
		Assert.Equal(play.Game.levelAssets[play.Game.RandomMapIndex], play.Game.testLevel);
		Assert.Equal(play.Game.testLevel.name, debug.MapSub.text);
		Assert.Equal(Match.Season.Summer, play.Game.testSeason);
		Assert.Equal("PICK 3", debug.WeaponsSub.text);
		Assert.False(DebugPanel.REGEN_ENV || DebugPanel.ITEM_DROPS || DebugPanel.TAP_WEAPONS || DebugPanel.BUMP_WEAPONS);
		Assert.True(DebugPanel.MANUAL_ORDER);
		Assert.False(debug.TurnOrderToggle.isOn);
		// The loop steps once for each level from RandomMapIndex to the end, which goes one past
		// the last level. For example, with index 2 and 5 levels the steps land on 3, 4 and then
		// past the end, back to no test level.
		for (int i = play.Game.RandomMapIndex; i < play.Game.levelAssets.Length; i++) play.Run("call DebugPanel.ChangeMapToggle true");
		Assert.Null(play.Game.testLevel);
		Assert.Equal("RANDOM_MAP", debug.MapSub.text);
	}

	[Fact]
	public void AlertsShowAndCloseAndEscapeAsksBeforeQuitting()
	{
		var play = new Play().Run("wait 1", "call InternalAlert.ShowAlert Title Text");
		// Passing true also searches inactive objects, so the alert is found while it is hidden.
		InternalAlert alert = play.Game.UICanvas.GetComponentsInChildren<InternalAlert>(true)[0];
		Assert.True(alert.alertBox.gameObject.activeSelf && alert.alertBlur.gameObject.activeSelf);
		Assert.Contains("text alertDescription: Text", play.Run("show").Output.ToString());
		play.Run("call InternalAlert._CloseAlert");
		Assert.False(alert.alertBox.gameObject.activeSelf || alert.alertBlur.gameObject.activeSelf);

		// Buying closes the dialog and uses up the trial; nothing is bought or unlocked.
		play.Run("call InternalAlert.ShowPurchaseAlert Unlock");
		Assert.True(alert.trialButton.interactable);
		play.Run("call Game.PurchaseGame");
		Assert.False(alert.purchaseAlertBox.gameObject.activeSelf);
		Assert.False(DebugPanel.IAP_PURCHASED);
		play.Run("call InternalAlert.ShowPurchaseAlert Unlock");
		Assert.False(alert.trialButton.interactable);
		play.Run("call Game.RestorePurchases");
		Assert.False(alert.purchaseAlertBox.gameObject.activeSelf || DebugPanel.IAP_PURCHASED);

		play.Run("call InternalAlert.ShowQuitAlert EXIT_CONFIRMATION");
		Assert.True(InternalAlert.ShowingQuitAlert);
		Assert.Equal("Quit the game?", alert.quitAlertTitle.text);
		play.Run("call InternalAlert._CloseQuitAlert");
		Assert.False(InternalAlert.ShowingQuitAlert);

		play.Run("call Game.ChooseArmy Red");
		// The army is read straight from the prefs JSON file in PlayerPrefs.Folder, so ChooseArmy
		// must save it at once.
		Assert.Contains("\"Army\": \"Red\"", File.ReadAllText(Path.Combine(PlayerPrefs.Folder, "playerprefs.json")));
		// The three links are caught from console output, where each one is logged with an
		// [OpenURL] prefix.
		string urls = Play.Log(() => play.Run("call RateUsLink.OpenRatePage", "call FacebookLink.OpenFacebookPage", "call SendSupportEmail.SendEmail"));
		Assert.Contains("[OpenURL] itms-apps://itunes.apple.com/app/id" + Application.identifier, urls);
		Assert.Contains("[OpenURL] https://www.facebook.com/", urls);
		Assert.Contains("[OpenURL] mailto:feedback@studio.example?subject=SmashTanks%21%20%28", urls);

		// Escape on the menu asks first: "No" keeps the game, "Yes" ends it.
		Assert.Contains("Quit the game? [1 Yes / 2 No]", Play.Log(() => play.Run("key Escape")));
		// A choice the quit popup does not offer is reported in Output, and the popup stays open
		// for the next answer.
		Assert.Contains("no popup choice 3", play.Run("popup 3").Output.ToString());
		// Commands.Run returns whether the program keeps running: No gives true, while Yes gives
		// false and sets HasQuit.
		Assert.True(play.Commands.Run("popup 2"));
		play.Run("key Escape");
		Assert.False(play.Commands.Run("popup 1"));
		Assert.True(Application.HasQuit);
	}

	[Fact]
	public void WeeklyRulesArePickedByTheWeekSinceTheStartDate()
	{
		var play = new Play().Run("wait 1");
		string[,] table = CSVReader.SplitCsvGrid(play.Game.rulesPanel.WeeklyRules.text);
		// Whole weeks since WEEK_START_DATE pick a column, cycling over the columns after the
		// first two. For example, 20 days with six columns gives 20 / 7 = 2, then 2 % 4 = 2, plus
		// 2 = column 4.
		int column = (DateTime.UtcNow - RulesPanel.WEEK_START_DATE).Days / 7 % (table.GetLength(0) - 2) + 2;
		// Clearing the pool first means the check sees only the maps UseWeeklyRules adds.
		RulesPanel.MapPool.Clear();
		play.Game.rulesPanel.UseWeeklyRules();
		Assert.Equal(int.Parse(table[column, 2]), RulesPanel.TankAmount);
		Assert.Equal(int.Parse(table[column, 17]), RulesPanel.DamageModifier);
		Assert.Equal((RulesPanel.ItemChance)int.Parse(table[column, 6]), RulesPanel.ItemDropChance);
		Assert.Equal(table[column, 8] == "1", RulesPanel.EnableWreckingBomb);
		// Map names run from row 21 to the table's end, and empty cells are skipped.
		Assert.Equal(Enumerable.Range(21, table.GetLength(1) - 21).Select(r => table[column, r]).Where(m => !string.IsNullOrEmpty(m)), RulesPanel.MapPool);
		Assert.Equal(LocMaster.GetText(table[column, 1]), play.Game.rulesPanel.WeeklyRulesDesc[0].text);
		// The week turns over at midnight UTC on the start date's weekday.
		Assert.Equal($"{6 - (DateTime.UtcNow - RulesPanel.WEEK_START_DATE).Days % 7}d {24 - DateTime.UtcNow.Hour}h", play.Game.rulesPanel.WeeklyRulesTime.text);
	}

	[Fact]
	public void RulesPackageIsWrittenAndReadBack()
	{
		var play = new Play().Run("wait 1", "call RulesPanel.ChangeTanksToggle true", "call RulesPanel.ChangeCPUToggle true", "call RulesPanel.ChangeItemChanceToggle true",
			"call RulesPanel.ChangeItemVisibilityToggle true", "call RulesPanel.ChangeLaserToggle false", "call RulesPanel.ChangeDemolitionToggle false");
		// The rules are packed into a StartedGame turn message and then reset, so every value
		// checked afterwards has to come from the message bytes.
		var sent = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.StartedGame);
		RulesPanel.PackRulesMessage(sent);
		RulesPanel.ResetRules();
		Assert.False(RulesPanel.HaveRulesChanged());

		// The bytes are serialized and unserialized, as if the message had crossed the network,
		// before ReceiveRules reads it.
		RulesPanel.ReceiveRules(new NetMessage.RecievedMessage(Message.UnSerialize(new Message(sent._type, sent._data.Bytes).Serialize())));
		Assert.Equal(4, RulesPanel.TankAmount);
		Assert.Equal(RulesPanel.AIDifficulty.Hard, RulesPanel.CPUDifficulty);
		Assert.Equal(RulesPanel.ItemChance.High, RulesPanel.ItemDropChance);
		Assert.Equal(RulesPanel.ItemVisibility.Visible, RulesPanel.ItemDropVisibility);
		Assert.False(RulesPanel.EnableLaser || RulesPanel.Demolition);
		// Laser alone being off is enough for HaveWeaponsChanged, while the untouched nuke stays
		// enabled.
		Assert.True(RulesPanel.EnableNuke && RulesPanel.HaveWeaponsChanged());

		// Counts step round: past five tanks comes one, past 300% damage comes 50%.
		play.Run("call RulesPanel.ChangeTanksToggle true", "call RulesPanel.ChangeTanksToggle true");
		// From the received 4 tanks, two steps give 5 and then wrap round to 1.
		Assert.Equal(1, RulesPanel.TankAmount);
		play.Run(Enumerable.Repeat("call RulesPanel.ChangeDamageToggle true", 5).ToArray());
		Assert.Equal(50, RulesPanel.DamageModifier);
	}
}
