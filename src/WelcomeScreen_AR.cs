/*
 * Shows the title screen at scale one and plays the logo animation. Hiding shrinks it from the
 * saved scale to zero. The _showing flag makes repeated show or hide calls do nothing.
 */
using UnityEngine;

using JaldaFen;

public class WelcomeScreen_AR : AR_Screen {

	private bool _showing;
	public bool IsShowing {
		get { return _showing; }
	}

	public LogoClash logoClash;

	public override void ShowScreen() {
		if(!_showing) {
			_showing = true;
			transform.localScale = Vector3.one;
			gameObject.SetActive(true);
			logoClash.PlayClash();
		}
	}

	public override void HideScreen() {
		if(_showing) {
			_showing = false;
			transform.localScale = _savedScale;
			DDTween.TweenScale(transform, DDTween.EaseType.EaseOutBack, 0.5f, 0.0f);
		}
	}

}
