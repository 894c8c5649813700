/*
 * Shows a "Round N" banner. When shown, the round text and the tank text pop in from zero scale
 * and then get staggered tweens back to zero. ResetScreen sets the count back to 1.
 */
using UnityEngine;

using TMPro;

using JaldaFen;

public class RoundScreen_AR : AR_Screen {

	public TextMeshPro RoundText;
	public TextMeshPro TankText;

	private int _roundCount = 1;

	public override void ResetScreen () {
		_roundCount = 1;
	}

	public override void ShowScreen () {
		RoundText.text = "Round " + _roundCount;
		// The count goes up after the text is set, so the first show reads Round 1 and the next
		// Round 2.
		_roundCount ++;

		base.ShowScreen();

		transform.localScale = _savedScale;
		RoundText.transform.localScale = Vector3.zero;
		TankText.transform.localScale = Vector3.zero;

		DDTween.TweenScale(RoundText.transform, DDTween.EaseType.EaseInBack, 0.5f, 1.0f, true);
		DDTween.TweenScale(TankText.transform, DDTween.EaseType.EaseInBack, 0.5f, 1.0f, true, 1.5f);
		DDTween.TweenScale(RoundText.transform, DDTween.EaseType.EaseOutBack, 0.5f, 0.0f, false, 1.25f);
		DDTween.TweenScale(TankText.transform, DDTween.EaseType.EaseOutBack, 0.5f, 0.0f, false, 2.5f);
	}
}
