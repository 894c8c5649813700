/*
 * Shows the medal collection screen. It builds one grid cell per medal type on first open, and on
 * every open reads each type's award count from PlayerPrefs, fills the cells and the totals text,
 * hides the mode menus and slides itself down from above. Hiding slides it back up, and Escape or
 * BackToModeScreen also brings back mode selection.
 */
using JaldaFen;
using TMPro;
using UnityEngine;

public class MedalScreen : MonoBehaviour
{
	public GameObject SettingsButton;

	public TextMeshProUGUI comingSoonText;

	public TextMeshProUGUI comingSoonText2;

	public TextMeshProUGUI comingSoonText3;

	public TextMeshProUGUI titleText;

	public TextMeshProUGUI totalText;

	public TextMeshProUGUI collectedText;

	public MedalUI MedalUIPrefab;

	public RectTransform MedalGrid;

	public Medal MedalPrefab;

	private MedalUI[] _medalUIObjects;

	public void ShowScreen()
	{
		UIFeedback.SFX(true);
		if (this._medalUIObjects == null)
		{
			// 18 matches the number of MedalType values before COUNT; cell i shows the sprite the
			// Medal prefab uses for type i.
			this._medalUIObjects = new MedalUI[18];
			for (int i = 0; i < 18; i++)
			{
				this._medalUIObjects[i] = UnityEngine.Object.Instantiate<MedalUI>(this.MedalUIPrefab);
				this._medalUIObjects[i].medalImage.sprite = this.MedalPrefab.medalSprites[i];
				this._medalUIObjects[i].transform.SetParent(this.MedalGrid, false);
			}
		}
		int total = 0;
		int collected = 0;
		for (int j = 0; j < 18; j++)
		{
			// Keys are enum names such as "Kaboom", the same keys MedalManager increments.
			int count = PlayerPrefs.GetInt(((Medal.MedalType)j).ToString(), 0);
			this._medalUIObjects[j].SetCount(count);
			total += count;
			if (count > 0)
			{
				collected++;
			}
		}
		this.comingSoonText.text = LocMaster.GetText("STR_COMINGSOON_01");
		this.comingSoonText2.text = LocMaster.GetText("STR_COMINGSOON_02");
		this.comingSoonText3.text = LocMaster.GetText("STR_COMINGSOON_03");
		this.titleText.text = LocMaster.GetText("STR_MEDAL_UI_01");
		this.totalText.text = LocMaster.GetText("STR_MEDAL_UI_02").Replace("<n>", total.ToString());
		// total is the count of all awards earned, collected the number of distinct types with at
		// least one.
		this.collectedText.text = LocMaster.GetText("STR_MEDAL_UI_03").Replace("<n>", collected.ToString()).Replace("<nn>", 18.ToString());
		this.SettingsButton.SetActive(false);
		Game.Instance.ModeList.gameObject.SetActive(false);
		Game.Instance.WeeklyRules.gameObject.SetActive(false);
		base.gameObject.SetActive(true);
		// Starts one screen height above its rest position, then eases to zero in 0.5 s.
		this.rectTransform().anchoredPosition = new Vector2(0f, Screen.height);
		DDTween.TweenPosition(this.rectTransform(), DDTween.EaseType.EaseInBack, 0.5f, Vector2.zero, true, 0f, false, -1f, false);
		Game.MenuIsOpen = true;
	}

	public void HideScreen()
	{
		UIFeedback.SFX(false);
		this.SettingsButton.SetActive(true);
		// Snapped to rest first so the exit always starts from the same place.
		this.rectTransform().anchoredPosition = Vector2.zero;
		DDTween.TweenPosition(this.rectTransform(), DDTween.EaseType.EaseInBack, 0.5f, new Vector2(0f, Screen.height), false, 0f, false, -1f, false);
		Game.MenuIsOpen = false;
	}

	public void BackToModeScreen()
	{
		this.HideScreen();
		Game.Instance.ShowModeSelection(false);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.BackToModeScreen();
		}
	}
}
