/*
 * Shows the match result. SetWinner picks the text and background color. Show and hide scale the
 * screen in and out without changing its active state.
 */
using UnityEngine;

using TMPro;

using JaldaFen;

public class VictoryScreen_AR : AR_Screen {

	public TextMeshPro Text;
	public Renderer Background;

	public void SetWinner (bool blue) {
		// When invertAllTheThings is set, a blue win reads Defeat! instead of Victory!. The color
		// still follows the winning side.
		Text.text = Game.Instance.CurrentMatch.invertAllTheThings ? (!blue ? "Victory!" : "Defeat!") : (blue ? "Victory!" : "Defeat!");
		Background.material.color = blue ? Game.Instance.playerColor : Game.Instance.enemyColor;
	}

	public override void ShowScreen() {
		transform.localScale = Vector3.zero;
		DDTween.TweenScale(transform, DDTween.EaseType.EaseInBack, 0.5f, _savedScale, true);
	}

	public override void HideScreen() {
		transform.localScale = _savedScale;
		DDTween.TweenScale(transform, DDTween.EaseType.EaseOutBack, 0.5f, 0.0f);
	}
}
