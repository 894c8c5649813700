/*
 * Shows a support power's icon on a coloured backing during a match and animates the backing to
 * mark when the power can be used. Each frame, Update copies the power's icon and colour, then
 * chooses between a ready look (pop-in and pulsing tweens) and an idle look (grey or coloured,
 * fixed scale, tweens removed). _prevHits carries the previous frame's hits so the pop-in runs
 * only once per crossing of one hit.
 */
using UnityEngine;
using UnityEngine.UI;
using JaldaFen;

public class SupportIconUI : MonoBehaviour
{
	/// <summary>
	/// Base backing size in pixels, scaled up on screens above 326 dpi.
	/// </summary>
	private const float DEFAULT_SIZE = 35f;
	private const float DEFAULT_SCALE = 0.75f;

	public SupportPower _supportPower;
	public Image supportIcon, supportFill, supportBack;

	/// <summary>
	/// Hit count from the last frame with a sprite, used to detect the rise to one or more hits.
	/// </summary>
	private Fixed _prevHits;

	public SupportPower supportPower
	{
		get { return _supportPower; }
		set
		{
			_supportPower = value;
			supportIcon.sprite = _supportPower.icon;
		}
	}

	public Color supportColor
	{
		get { return _supportPower != null ? _supportPower.color : Color.white; }
	}

	private void Awake()
	{
		// Copies each material so setting shader values affects only this icon.
		supportIcon.material = Instantiate(supportIcon.material);
		supportFill.material = Instantiate(supportFill.material);

		supportIcon.material.SetFloat("_GrayScale", 0);
	}

	private void Update()
	{
		if (_supportPower != null && Game.Instance.CurrentMatch != null)
		{
			supportIcon.sprite = _supportPower.icon;
			supportBack.color = _supportPower.color;

			if (supportIcon.sprite != null)
			{
				// The dpi factor never drops below 1; at 489 dpi it is 1.5, giving 52.5 × 52.5.
				supportBack.rectTransform.sizeDelta = Vector2.one * DEFAULT_SIZE * Mathf.Max(1f, Screen.dpi / 326f);

				supportBack.fillAmount = 1;

				// Ready means at least one hit, a tank with input, and either that tank owner's
				// turn or tank selection.
				if (supportPower.hits >= Fixed.One &&
				    supportPower.tank != null && supportPower.tank.input &&
				    (supportPower.tank.playerOwned == Game.Instance.CurrentMatch.playerTurn || Game.Instance.CurrentMatch.CurrentState == Match.MatchState.TankSelect))
				{
					if (!DDTween.HasActiveTweens(supportBack))
					{
						// Pop-in: starts at 20× scale and transparent, then tweens to full colour
						// and scale 1; skipped when DebugPanel.ITEM_DROPS is set.
						if (!DebugPanel.ITEM_DROPS && _prevHits < Fixed.One)
						{
							supportBack.rectTransform.localScale = Vector2.one * 20f;
							supportBack.color = new Color(supportColor.r, supportColor.g, supportColor.b, 0);
							DDTween.TweenColor(supportBack, DDTween.EaseType.EaseIn, 0.15f, supportColor);
							DDTween.TweenScale(supportBack.rectTransform, DDTween.EaseType.EaseInBounce, 0.5f, 1);
						}

						if (supportPower.tank.active) DDTween.TweenScale(supportBack.rectTransform, DDTween.EaseType.EaseInOutBack, 0.25f, 1.1f, true, 0.5f, true, -1f, true);
					}
				}
				else
				{
					supportBack.color = _supportPower.hits < Fixed.One ? new Color(0.7f, 0.7f, 0.7f, 1) : supportColor;
					// 0.75 in portrait, doubled to 1.5 when the screen is wider than tall.
					supportBack.rectTransform.localScale = Vector2.one * DEFAULT_SCALE * (Screen.width > Screen.height ? 2 : 1);
					DDTween.DestroyTweens(supportBack);
				}

				_prevHits = supportPower.hits;
			}
			else
			{
				supportIcon.enabled = false;
				supportFill.enabled = false;
				supportBack.enabled = false;
			}
		}
		else
		{
			supportIcon.enabled = false;
			supportFill.enabled = false;
			supportBack.enabled = false;
		}
	}
}
