/*
 * ShowScreen clears the button flag, centers the finding-opponent image and activates it.
 * HideScreen deactivates the image. TankButton's body is empty.
 */
using UnityEngine;
using UnityEngine.UI;

using JaldaFen;



public class WorldUI : UIScreen {
	public Image findingOpponentScreen;

	private bool _buttonPressed;

	public override void ShowScreen () {
		_buttonPressed = false;

		findingOpponentScreen.rectTransform.anchoredPosition = Vector2.zero;

		findingOpponentScreen.gameObject.SetActive(true);
	}

	public override void HideScreen () {
		findingOpponentScreen.gameObject.SetActive(false);
	}

	/* BUTTONS */
	public void TankButton () {
	}
}
