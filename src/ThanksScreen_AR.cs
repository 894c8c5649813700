/*
 * On show, scales the screen up from zero to its saved scale. On hide, scales it back to zero.
 * Neither changes the active state.
 */
using UnityEngine;

using JaldaFen;

public class ThanksScreen_AR : AR_Screen {

	public override void ShowScreen() {
		transform.localScale = Vector3.zero;
		DDTween.TweenScale(transform, DDTween.EaseType.EaseInBack, 0.5f, _savedScale, true);
	}

	public override void HideScreen() {
		transform.localScale = _savedScale;
		DDTween.TweenScale(transform, DDTween.EaseType.EaseOutBack, 0.5f, 0.0f);
	}
}
