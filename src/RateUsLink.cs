/*
 * OpenRatePage builds an itms-apps link from the bundle identifier. RequestAppStoreReview only
 * plays positive feedback.
 */
using UnityEngine;

public class RateUsLink : MonoBehaviour {

	public void OpenRatePage () {
		Application.OpenURL ("itms-apps://itunes.apple.com/app/id" + Application.identifier);
	}

	public void RequestAppStoreReview () {
		UIFeedback.SFX(true);
	}
}
