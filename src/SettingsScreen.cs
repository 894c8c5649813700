/*
 * Drives the in-game settings menu as a single scene instance that static properties find lazily
 * and query. ToggleSettings opens or closes the whole screen, shows the category list on opening
 * and hides the mode list and weekly rules while it is open. The Show*Panel methods swap the
 * category list for one sub panel and open the screen first if needed. The three private flags
 * record which view is up, and ShowCategoryPanel reads the rules flag to decide whether going back
 * should close the menu entirely.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : MonoBehaviour
{
	public RectTransform settingsButton;
	public RectTransform settingsBackButton;
	public RectTransform backButton;
	public RectTransform settingsScreen;

	[Space]
	public RectTransform categoryPanel;
	public RectTransform rulesPanel;
	public RectTransform optionsPanel;
	public RectTransform debugPanel;

	public RectTransform arButtonContainer, debugButtonContainer, rulesButtonContainer, quitButtonContainer;
	public Button rulesButton, quitButton;

	/// <summary>
	/// _showingRules is only cleared in ShowCategoryPanel, which then closes the whole screen.
	/// </summary>
	private bool _showing, _showingSubPanel, _showingRules;
	private static SettingsScreen __instance = null;

	/// <summary>
	/// Cached after the first successful FindObjectOfType; with none in the scene each call
	/// searches again and the static properties report false.
	/// </summary>
	private static SettingsScreen _Instance {
		get {
			if (__instance == null) __instance = GameObject.FindObjectOfType<SettingsScreen>();
			return __instance;
		}
	}

	public static bool IsShowing
	{
		get { return _Instance != null && _Instance._showing; }
	}

	public static bool ShowingSubPanel
	{
		get { return _Instance != null && _Instance._showingSubPanel; }
	}

	public static bool ShowingRulesPanel
	{
		get { return _Instance != null && _Instance._showingRules; }
	}

	public void ToggleSettings()
	{
		debugButtonContainer.gameObject.SetActive(false);

		_showing = !_showing;
		_showingSubPanel = false;
		// Game.MenuIsOpen mirrors _showing here only; ResetAR closes the screen without updating
		// it.
		Game.MenuIsOpen = _showing;
		settingsScreen.gameObject.SetActive(_showing);
		Game.Instance.ModeList.gameObject.SetActive(!_showing);
		Game.Instance.WeeklyRules.gameObject.SetActive(!_showing);
		if (_showing)
		{
			settingsScreen.gameObject.SetActive(true);
			categoryPanel.gameObject.SetActive(false);
			rulesPanel.gameObject.SetActive(false);
			optionsPanel.gameObject.SetActive(false);
			debugPanel.gameObject.SetActive(false);

			var game = Game.Instance;
			// The AR button appears only in AR mode, and quit only while a match exists.
			arButtonContainer.gameObject.SetActive(game.AR_MODE);
			quitButtonContainer.gameObject.SetActive(game.CurrentMatch != null);

			ShowCategoryPanel();
		}
		else
		{
			UIFeedback.SFX(false);
			settingsButton.gameObject.SetActive(true);
			settingsBackButton.gameObject.SetActive(false);
		}
	}

	public void ShowCategoryPanel()
	{
		// Passes whether the back button was hidden before it is switched off below.
		UIFeedback.SFX(!backButton.gameObject.activeSelf);
		categoryPanel.gameObject.SetActive(false);
		settingsBackButton.gameObject.SetActive(true);
		settingsButton.gameObject.SetActive(false);
		backButton.gameObject.SetActive(false);
		categoryPanel.gameObject.SetActive(true);
		rulesPanel.gameObject.SetActive(false);
		optionsPanel.gameObject.SetActive(false);
		debugPanel.gameObject.SetActive(false);


		// Leaving the rules panel closes settings entirely rather than returning to the category
		// list.
		if (_showingRules)
		{
			// While StopAutoUpdates is set, ShowRulesPanel ignores every call, so anything it
			// would do during this copy is skipped.
			RulesPanel.StopAutoUpdates = true;
			// Copies the state of weekly toggle 1 onto toggles 0, 2 and 3.
			Game.Instance.rulesPanel.WeeklyToggles[0].isOn = Game.Instance.rulesPanel.WeeklyToggles[2].isOn =
				Game.Instance.rulesPanel.WeeklyToggles[3].isOn = Game.Instance.rulesPanel.WeeklyToggles[1].isOn;
			RulesPanel.StopAutoUpdates = false;

			_showingRules = false;
			// _showing is normally true at this point, so this call closes the screen.
			ToggleSettings();
		}

		_showingSubPanel = false;
	}

	public void ShowRulesPanel(bool fromWeeklyRules = true)
	{
		// With fromWeeklyRules false, only the flags change and no panel is shown.
		if (!RulesPanel.StopAutoUpdates)
		{
			if (fromWeeklyRules)
			{
				if (!_showing) ToggleSettings();
				UIFeedback.SFX();
				rulesPanel.GetComponent<RulesPanel>().UpdateValues();
				categoryPanel.gameObject.SetActive(false);
				settingsBackButton.gameObject.SetActive(false);
				settingsButton.gameObject.SetActive(false);
				backButton.gameObject.SetActive(true);
				rulesPanel.gameObject.SetActive(true);
			}

			_showingSubPanel = true;
			_showingRules = true;
		}
	}

	public void ShowOptionsPanel()
	{
		if (!_showing) ToggleSettings();
		UIFeedback.SFX();
		optionsPanel.GetComponent<OptionsPanel>().SetLabels();
		categoryPanel.gameObject.SetActive(false);
		settingsBackButton.gameObject.SetActive(false);
		settingsButton.gameObject.SetActive(false);
		backButton.gameObject.SetActive(true);
		optionsPanel.gameObject.SetActive(true);
		_showingSubPanel = true;
	}

	public void ShowDebugPanel()
	{
		if (!_showing) ToggleSettings();
		UIFeedback.SFX();
		categoryPanel.gameObject.SetActive(false);
		settingsBackButton.gameObject.SetActive(false);
		settingsButton.gameObject.SetActive(false);
		backButton.gameObject.SetActive(true);
		debugPanel.gameObject.SetActive(true);
		_showingSubPanel = true;
	}

	public void ResetAR()
	{
		UIFeedback.SFX();
		// Closes the screen directly instead of through ToggleSettings, so the mode list and
		// weekly rules stay as they were.
		_showing = false;
		_showingSubPanel = false;
		settingsScreen.gameObject.SetActive(_showing);
		Game.Instance.ShowAR();
		settingsBackButton.gameObject.SetActive(false);
	}


	void Update()
	{
	}

}
