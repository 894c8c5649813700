/*
 * Handles one on-screen medal award: it is created just past the left edge of a display area at
 * half scale and transparent, then either parked half-transparent in a waiting slot or shown at
 * the centre, then slid off the right edge and destroyed. The manager picks the slot, and
 * destruction reports back to it so the queue can advance.
 */
using System.Text.RegularExpressions;
using JaldaFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Medal : MonoBehaviour
{
	public enum MedalType
	{
		Trickshot,
		Bullseye,
		Kissshot,
		Longshot,
		Pancake,
		DoubleTank,
		TripleTank,
		MultiTank,
		Karma,
		Revenge,
		SplashDamage,
		MissileStrike,
		BoobyTrap,
		Terminated,
		Kaboom,
		Juggernaut,
		WreckingBall,
		Armageddon,
		COUNT
	}

	public Sprite[] medalSprites;

	public SFXGroup[] medalVO;

	public SFXGroup medalSFX;

	public RectTransform MedalTransform;

	public Image MedalImage;

	public TextMeshProUGUI MedalTitle;

	private RectTransform _displayArea;

	private Medal.MedalType _medalType;

	public void CreateMedal(Medal.MedalType medalType, RectTransform displayArea)
	{
		this._medalType = medalType;
		this._displayArea = displayArea;
		Regex regex = new Regex("\n                (?<=[A-Z])(?=[A-Z][a-z]) |\n                 (?<=[^A-Z])(?=[A-Z]) |\n                 (?<=[A-Za-z])(?=[^A-Za-z])", RegexOptions.IgnorePatternWhitespace);
		this.MedalTitle.text = regex.Replace(this._medalType.ToString(), " ");
		// The key uses the one-based enum value in two digits: Trickshot (0) gives "STR_MEDAL_01",
		// Armageddon (17) gives "STR_MEDAL_18".
		this.MedalTitle.text = LocMaster.GetText("STR_MEDAL_" + ((int)(this._medalType + 1)).ToString("D2"));
		// medalSprites is indexed by enum value, so it needs one sprite per type in enum order.
		this.MedalImage.sprite = this.medalSprites[(int)this._medalType];
		this.MedalTitle.color = new Color(1f, 1f, 1f, 0f);
		this.MedalImage.color = new Color(1f, 1f, 1f, 0f);
		// Just past the left edge: an area 800 wide and a medal 200 wide give x = -400 - 100 =
		// -500.
		this.MedalTransform.anchoredPosition = new Vector2(-this._displayArea.sizeDelta.x / 2f - this.MedalTransform.sizeDelta.x / 2f, 0f);
		this.MedalTransform.transform.localScale = Vector2.one * 0.5f;
	}

	public void QueueMedal(int position)
	{
		if (position > 0)
		{
			float tweenTime = 0.25f;
			// Slot x for a medal 200 wide: position 1 gives -82.5 - 75 = -157.5, position 2 gives
			// -240, each further slot 82.5 more to the left.
			Vector2 endValue = new Vector2(-position * this.MedalTransform.sizeDelta.x * 0.5f * 1.1f * 0.75f - this.MedalTransform.sizeDelta.x / 2f * 0.75f, 0f);
			DDTween.TweenPosition(this.MedalTransform, DDTween.EaseType.EaseIn, tweenTime, endValue, true, 0f, false, -1f, false);
			DDTween.TweenColor(this.MedalImage, DDTween.EaseType.EaseIn, tweenTime, new Color(1f, 1f, 1f, 0.5f), true, 0f, false, -1f, false);
		}
		else
		{
			// Position 0 is the head of the queue and is shown for one second.
			this.ShowMedal(1f);
		}
	}

	/// <summary>
	/// Pops to full scale with a quick tilt and return (two 0.125 s rotations, the second delayed
	/// 0.125 s), slides to the centre and fades in; the title starts 50 units left and follows 0.25
	/// s later. The exit is scheduled at 0.25 + duration, so a duration of 1 starts it at 1.25 s.
	/// </summary>
	public void ShowMedal(float duration)
	{
		float tweenTime = 0.25f;
		this.MedalTransform.rotation = Quaternion.identity;
		DDTween.TweenScale(this.MedalTransform, DDTween.EaseType.EaseInBack, tweenTime / 2f, Vector2.one, true, 0f, false, -1f, false);
		DDTween.TweenRotation(this.MedalTransform, DDTween.EaseType.EaseInBack, tweenTime / 2f, Quaternion.Euler(-25f, -25f, -25f), true, 0f, false, -1f, false);
		DDTween.TweenRotation(this.MedalTransform, DDTween.EaseType.EaseInBack, tweenTime / 2f, Quaternion.identity, true, tweenTime / 2f, false, -1f, false);
		DDTween.TweenPosition(this.MedalTransform, DDTween.EaseType.EaseIn, tweenTime, Vector2.zero, true, 0f, false, -1f, false);
		DDTween.TweenColor(this.MedalImage, DDTween.EaseType.EaseIn, tweenTime, Color.white, true, 0f, false, -1f, false);
		this.MedalTitle.rectTransform.anchoredPosition = new Vector2(-50f, 0f);
		DDTween.TweenColor(this.MedalTitle, DDTween.EaseType.EaseIn, tweenTime, Color.white, true, tweenTime, false, -1f, false);
		DDTween.TweenPosition(this.MedalTitle.rectTransform, DDTween.EaseType.EaseIn, tweenTime, Vector2.zero, true, tweenTime, false, -1f, false);
		if (OptionsPanel.EnableSFX)
		{
			DDAudio.PlayEffect(this.medalSFX, Vector3.zero, 1f, 1f, tweenTime / 2f, false);
		}
		this.HideMedal(tweenTime + duration);
	}

	public void HideMedal(float delay)
	{
		float tweenTime = 0.25f;
		DDTween.TweenRotation(this.MedalTransform, DDTween.EaseType.EaseInBack, tweenTime, Quaternion.Euler(-10f, -10f, -25f), false, delay, false, -1f, false);
		DDTween.TweenPosition(this.MedalTransform, DDTween.EaseType.EaseIn, tweenTime, new Vector2(this._displayArea.sizeDelta.x / 2f + this.MedalTransform.sizeDelta.x / 2f, 0f), false, delay, false, -1f, false);
		DDTween.TweenColor(this.MedalImage, DDTween.EaseType.EaseOut, tweenTime, new Color(1f, 1f, 1f, 0f), false, delay, false, -1f, false);
		DDTween.TweenColor(this.MedalTitle, DDTween.EaseType.EaseOut, tweenTime, new Color(1f, 1f, 1f, 0f), false, delay, false, -1f, false);
		// Destroyed once the exit tweens end, e.g. a delay of 1.25 gives 1.5 s; OnDestroy then
		// lets the manager promote the next medal.
		UnityEngine.Object.Destroy(base.gameObject, tweenTime + delay);
	}

	private void OnDestroy()
	{
		// At unload the manager may already be gone.
		if (MedalManager.Instance != null) MedalManager.RemoveMedal(this);
	}
}
