/*
 * Announces whose turn it is. SetTurn writes the side's name in that side's color. ShowScreen
 * activates the screen, pops it in to its saved scale, and queues a tween back to zero.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using JaldaFen;

public class TurnScreen_AR : AR_Screen {

	public TextMeshPro Text;
	public Renderer Background;

	public void SetTurn (bool blueTurn) {
		Text.text = blueTurn ? "Blue Turn" : "Red Turn";
		// Blue is the player side and takes playerColor.
		Text.color = blueTurn ? Game.Instance.playerColor : Game.Instance.enemyColor;
	}

	public override void ShowScreen() {
		base.ShowScreen();
		transform.localScale = Vector3.zero;
		DDTween.TweenScale(transform, DDTween.EaseType.EaseInBack, 0.5f, _savedScale, true);
		DDTween.TweenScale(transform, DDTween.EaseType.EaseOutBack, 0.5f, 0.0f, false, 1.0f);
	}
}
