/*
 * Activates the screen and queues a pop-in to its saved scale followed by a shrink back to zero,
 * so it shrinks away without a hide call.
 */
using UnityEngine;

public class VersusScreen_AR : AR_Screen {

	public override void ShowScreen() {
		base.ShowScreen();
		transform.localScale = Vector3.zero;
		JaldaFen.DDTween.TweenScale(transform, JaldaFen.DDTween.EaseType.EaseInBack, 0.5f, _savedScale, true, 0.5f);
		JaldaFen.DDTween.TweenScale(transform, JaldaFen.DDTween.EaseType.EaseOutBack, 0.5f, 0.0f, false, 3.0f);
	}
}
