/*
 * Shows a waiting overlay while an opponent is sought and fades in a button once one is found.
 * ShowScreen and HideScreen fade the overlay image and text alpha to 1 or 0 over 0.5 seconds and
 * switch the settings and back buttons together with Game.MenuIsOpen. The found button's
 * interactable flag doubles as its shown state, so repeated show or hide calls do nothing; Awake
 * clears it so the first ShowFoundPlayerButton runs. Back, also reached by Escape, only calls
 * ZALRETRO.StopNetwork.
 */
using JaldaFen;
using JaldaFen.ZALRETRO;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerUI : UIScreen {

	public Image findingOpponentScreen;
	public Text findingOpponentText;
	public Button foundOpponentButton;
	public Text foundOpponentButtonText;
	public RectTransform backButton;

	int _dots;
	float _textTimer;
	bool _isShowing;

	void Awake() {
		foundOpponentButton.interactable = false;
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Back();
		}
	}

	public override void ShowScreen() {
		findingOpponentScreen.gameObject.SetActive(true);
		Color FOScolor = findingOpponentScreen.color;
		FOScolor.a = 1f;
		Color FOTcolor = findingOpponentText.color;
		FOTcolor.a = 1f;
		DDTween.TweenColor(findingOpponentScreen, DDTween.EaseType.EaseIn, 0.5f, FOScolor, true);
		DDTween.TweenColor(findingOpponentText, DDTween.EaseType.EaseIn, 0.5f, FOTcolor, true);
		findingOpponentText.text = LocMaster.GetText("STR_UI_MULTIPLAYER_01");
		_dots = 0;
		Game.MenuIsOpen = true;
		Game.Instance.SettingsButton.gameObject.SetActive(false);
		backButton.gameObject.SetActive(true);
		_isShowing = true;
	}

	public override void HideScreen() {
		// Only undoes a matching ShowScreen, so a second HideScreen does not re-enable the
		// settings button or clear MenuIsOpen again.
		if (_isShowing) {
			Color FOScolor = findingOpponentScreen.color;
			FOScolor.a = 0f;
			Color FOTcolor = findingOpponentText.color;
			FOTcolor.a = 0f;
			DDTween.TweenColor(findingOpponentScreen, DDTween.EaseType.EaseIn, 0.5f, FOScolor, false);
			DDTween.TweenColor(findingOpponentText, DDTween.EaseType.EaseIn, 0.5f, FOTcolor, false);
			Game.MenuIsOpen = false;
			Game.Instance.SettingsButton.gameObject.SetActive(true);
			backButton.gameObject.SetActive(false);
			_isShowing = false;
		}
	}

	public void ShowFoundPlayerButton() {
		if (!foundOpponentButton.interactable) {
			findingOpponentText.text = LocMaster.GetText("STR_UI_MULTIPLAYER_02");
			// Image and text alpha are forced to zero first so the fade starts from invisible
			// whatever alpha they held before.
			Color invis = foundOpponentButton.gameObject.GetComponent<Image>().color;
			invis.a = 0f;
			foundOpponentButton.gameObject.GetComponent<Image>().color = invis;
			Color showColor = foundOpponentButton.gameObject.GetComponent<Image>().color;
			showColor.a = 1f;
			DDTween.TweenColor(foundOpponentButton.gameObject.GetComponent<Image>(), DDTween.EaseType.EaseIn, 0.5f, showColor, true);
			Color invis2 = foundOpponentButtonText.color;
			invis2.a = 0f;
			foundOpponentButtonText.color = invis2;
			Color showColor2 = foundOpponentButtonText.color;
			showColor2.a = 1f;
			DDTween.TweenColor(foundOpponentButtonText, DDTween.EaseType.EaseIn, 0.5f, showColor2, true);
			foundOpponentButton.interactable = true;
		}
	}

	public void HideFoundPlayerButton() {
		if (foundOpponentButton.interactable) {
			findingOpponentText.text = LocMaster.GetText("STR_UI_MULTIPLAYER_01");
			Color invis = foundOpponentButton.gameObject.GetComponent<Image>().color;
			invis.a = 0f;
			// Fades from the current alpha to zero rather than snapping, while clicks are blocked
			// at once by clearing interactable.
			DDTween.TweenColor(foundOpponentButton.gameObject.GetComponent<Image>(), DDTween.EaseType.EaseIn, 0.5f, invis, true);
			Color invis2 = foundOpponentButtonText.color;
			invis2.a = 0f;
			DDTween.TweenColor(foundOpponentButtonText, DDTween.EaseType.EaseIn, 0.5f, invis2, true);
			foundOpponentButton.interactable = false;
		}
	}

	public void Back() {
		ZALRETRO.StopNetwork();
	}
}
