/*
 * Builds one button per mission asset and slides this panel in from above and back out, handing
 * the chosen mission index to Game.Instance. Showing hides the settings button, mode list and
 * weekly rules and sets Game.MenuIsOpen; hiding restores the settings button and clears the flag.
 */
using JaldaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MissionScreen : MonoBehaviour {

	public GameObject SettingsButton;
	public GameObject MissionButtonPrefab;
	public RectTransform MissionGrid;

	void Start () {
		for (int i = 0; i < Game.Instance.missionAssets.Length; i++) {
			var button = Instantiate(MissionButtonPrefab);
			button.transform.SetParent(MissionGrid, false);
			// Copy of i so each listener keeps its own mission number instead of sharing the loop
			// variable.
			int index = i;
			button.transform.Find("Button").GetComponent<Button>().onClick.AddListener(delegate() {
				StartMission(index);
			});
		}
	}

	public void ShowScreen() {
		SettingsButton.SetActive(false);
		Game.Instance.ModeList.gameObject.SetActive(false);
		Game.Instance.WeeklyRules.gameObject.SetActive(false);
		gameObject.SetActive(true);
		// Starts one screen height above its resting spot so the 0.5 second tween drops it to
		// zero.
		this.rectTransform().anchoredPosition = new Vector2(0, Screen.height);
		DDTween.TweenPosition(this.rectTransform(), DDTween.EaseType.EaseInBack, 0.5f, Vector2.zero, true);
		Game.MenuIsOpen = true;
	}

	public void HideScreen() {
		SettingsButton.SetActive(true);
		this.rectTransform().anchoredPosition = Vector2.zero;
		DDTween.TweenPosition(this.rectTransform(), DDTween.EaseType.EaseInBack, 0.5f, new Vector2(0, Screen.height), false);
		Game.MenuIsOpen = false;
	}

	public void BackToModeScreen() {
		HideScreen();
		Game.Instance.ShowModeSelection(false);
	}

	public void StartMission(int mission_num) {
		HideScreen();
		Game.Instance.HideModeSelection("Missions", mission_num);
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			BackToModeScreen();
		}
	}
}
