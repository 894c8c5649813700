/*
 * Animates the pre-match versus screen: the blue panel slides in from the left, the red from the
 * right and the rules panel down from above, then the versus text fades and scales in after a 0.5
 * s delay. Awake records each panel's rest position, every entrance tweens back to those positions
 * and every exit starts from them. Army names, icons and which side is the player come from the
 * current match, and the rules summary comes from RulesPanel. CycleVersus runs a full entrance and
 * a delayed exit in one call.
 */
using System;
using JaldaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class VSUI : UIScreen
{
	public RectTransform bluePanel;

	public RectTransform redPanel;

	public Image blueArmyIcon;

	public TextMeshProUGUI blueArmyString;

	public TextMeshProUGUI blueYou;

	public RectTransform rulesIcon;

	public Image redArmyIcon;

	public TextMeshProUGUI redArmyString;

	public TextMeshProUGUI redYou;

	public TextMeshProUGUI versusText;

	public RectTransform rulesPanel;

	public TextMeshProUGUI rulesText;

	public TextMeshProUGUI[] youLabels;

	private Vector2 rulesPos;

	/// <summary>
	/// Rest positions are read once, so the panels must sit in place when Awake runs.
	/// </summary>
	private void Awake()
	{
		bluePos = bluePanel.anchoredPosition;
		redPos = redPanel.anchoredPosition;
		rulesPos = rulesPanel.anchoredPosition;
	}

	public override void ShowScreen()
	{
		this.youLabels[0].text = this.youLabels[1].text = LocMaster.GetText("STR_GAME_02");
		// The rules icon appears only when RulesPanel reports changed rules.
		this.rulesIcon.gameObject.SetActive(RulesPanel.HaveRulesChanged());
		this.rulesText.text = LocMaster.GetText("STR_GAME_01").Replace("<n>", RulesPanel.FirstToAmount.ToString());
		// The player's label goes on the blue side unless the match inverts sides, in which case
		// it goes on red.
		this.blueYou.gameObject.SetActive(!Game.Instance.CurrentMatch.invertAllTheThings);
		this.redYou.gameObject.SetActive(Game.Instance.CurrentMatch.invertAllTheThings);
		this.blueYou.text = LocMaster.GetText("STR_GAME_02");
		this.redYou.text = LocMaster.GetText("STR_GAME_02");
		this.blueArmyIcon.sprite = Game.Instance.CurrentMatch.blueArmyIcon;
		this.redArmyIcon.sprite = Game.Instance.CurrentMatch.redArmyIcon;
		this.blueArmyString.text = Game.Instance.CurrentMatch.blueArmyName;
		this.redArmyString.text = Game.Instance.CurrentMatch.redArmyName;
		// Off-screen starting points: each side panel moves one width outward and keeps its y, and
		// the rules panel sits two of its heights above the screen height.
		this.bluePanel.anchoredPosition = new Vector2(-this.bluePanel.rect.width, this.bluePanel.anchoredPosition.y);
		this.redPanel.anchoredPosition = new Vector2(this.redPanel.rect.width, this.redPanel.anchoredPosition.y);
		this.rulesPanel.anchoredPosition = new Vector2(0f, Screen.height + this.rulesPanel.rect.height * 2f);
		DDTween.TweenPosition(this.bluePanel, DDTween.EaseType.EaseIn, 0.5f, this.bluePos, true, 0f, false, -1f, false);
		DDTween.TweenPosition(this.redPanel, DDTween.EaseType.EaseIn, 0.5f, this.redPos, true, 0f, false, -1f, false);
		DDTween.TweenPosition(this.rulesPanel, DDTween.EaseType.EaseIn, 0.5f, this.rulesPos, true, 0f, false, -1f, false);
		this.versusText.text = LocMaster.GetText("STR_GAME_15");
		// Alpha is set to 0 now and the same color with alpha 1 becomes the tween target, so the
		// text fades in.
		Color color = this.versusText.color;
		color.a = 0f;
		this.versusText.color = color;
		color.a = 1f;
		DDTween.TweenColor(this.versusText, DDTween.EaseType.Linear, 0.25f, color, true, 0.5f, false, -1f, false);
		DDTween.TweenScale(this.versusText.rectTransform, DDTween.EaseType.EaseInBack, 0.25f, 1f, true, 0.5f, false, -1f, false);
	}

	/// <summary>
	/// Snapping to rest first makes the exits below take their targets from the home y and start
	/// from a known place.
	/// </summary>
	public override void HideScreen()
	{
		this.bluePanel.anchoredPosition = this.bluePos;
		this.redPanel.anchoredPosition = this.redPos;
		this.rulesPanel.anchoredPosition = this.rulesPos;
		DDTween.TweenPosition(this.bluePanel, DDTween.EaseType.EaseOutBack, 0.5f, new Vector2(-this.bluePanel.rect.width, this.bluePanel.anchoredPosition.y), true, 0f, false, -1f, false);
		DDTween.TweenPosition(this.redPanel, DDTween.EaseType.EaseOutBack, 0.5f, new Vector2(this.redPanel.rect.width, this.redPanel.anchoredPosition.y), true, 0f, false, -1f, false);
		// The rules panel exits to one height above the screen height, not the two heights used on
		// entry.
		DDTween.TweenPosition(this.rulesPanel, DDTween.EaseType.EaseOut, 0.5f, new Vector2(0f, Screen.height + this.rulesPanel.rect.height), true, 0f, false, -1f, false);
		Color color = this.versusText.color;
		color.a = 1f;
		this.versusText.color = color;
		color.a = 0f;
		DDTween.TweenColor(this.versusText, DDTween.EaseType.Linear, 0.25f, color, true, 0f, false, -1f, false);
		DDTween.TweenScale(this.versusText.rectTransform, DDTween.EaseType.EaseInBack, 0.25f, 0f, true, 0f, false, -1f, false);
	}

	/// <summary>
	/// Plays a complete cycle: the panels and versus text enter as in ShowScreen, then the panels
	/// leave and the versus text scales away after a 2 s delay. Here the parents of the player
	/// labels are toggled rather than the labels, and the versus text's alpha is left as it is.
	/// </summary>
	public void CycleVersus()
	{
		this.rulesIcon.gameObject.SetActive(RulesPanel.HaveRulesChanged());
		this.rulesText.text = LocMaster.GetText("STR_GAME_01").Replace("<n>", RulesPanel.FirstToAmount.ToString());
		this.blueYou.transform.parent.gameObject.SetActive(!Game.Instance.CurrentMatch.invertAllTheThings);
		this.redYou.transform.parent.gameObject.SetActive(Game.Instance.CurrentMatch.invertAllTheThings);
		this.blueYou.text = LocMaster.GetText("STR_GAME_02");
		this.redYou.text = LocMaster.GetText("STR_GAME_02");
		this.blueArmyIcon.sprite = Game.Instance.CurrentMatch.blueArmyIcon;
		this.redArmyIcon.sprite = Game.Instance.CurrentMatch.redArmyIcon;
		this.blueArmyString.text = Game.Instance.CurrentMatch.blueArmyName;
		this.redArmyString.text = Game.Instance.CurrentMatch.redArmyName;
		this.bluePanel.anchoredPosition = new Vector2(-this.bluePanel.rect.width, this.bluePanel.anchoredPosition.y);
		this.redPanel.anchoredPosition = new Vector2(this.redPanel.rect.width, this.redPanel.anchoredPosition.y);
		this.rulesPanel.anchoredPosition = new Vector2(0f, Screen.height + this.rulesPanel.rect.height * 2f);
		DDTween.TweenPosition(this.bluePanel, DDTween.EaseType.EaseInBack, 0.5f, this.bluePos, true, 0f, false, -1f, false);
		DDTween.TweenPosition(this.redPanel, DDTween.EaseType.EaseInBack, 0.5f, this.redPos, true, 0f, false, -1f, false);
		DDTween.TweenPosition(this.rulesPanel, DDTween.EaseType.EaseIn, 0.5f, this.rulesPos, true, 0f, false, -1f, false);
		Color color = this.versusText.color;
		color.a = 0f;
		color.a = 1f;
		this.versusText.text = LocMaster.GetText("STR_GAME_15");
		DDTween.TweenScale(this.versusText.rectTransform, DDTween.EaseType.EaseInBack, 0.25f, 1f, true, 0.5f, false, -1f, false);
		// These exits wait 2 s; each target keeps the panel's y as placed just above.
		DDTween.TweenPosition(this.bluePanel, DDTween.EaseType.EaseOutBack, 0.5f, new Vector2(-this.bluePanel.rect.width, this.bluePanel.anchoredPosition.y), false, 2f, false, -1f, false);
		DDTween.TweenPosition(this.redPanel, DDTween.EaseType.EaseOutBack, 0.5f, new Vector2(this.redPanel.rect.width, this.redPanel.anchoredPosition.y), false, 2f, false, -1f, false);
		DDTween.TweenPosition(this.rulesPanel, DDTween.EaseType.EaseOut, 0.5f, new Vector2(0f, Screen.height + this.rulesPanel.rect.height), false, 2f, false, -1f, false);
		color.a = 1f;
		color.a = 0f;
		DDTween.TweenScale(this.versusText.rectTransform, DDTween.EaseType.EaseInBack, 0.25f, 0f, false, 2f, false, -1f, false);
	}
}
