using UnityEngine;

public class UIScreen : MonoBehaviour {

	protected Vector2 bluePos;
	protected Vector2 redPos;

	public virtual void ShowScreen() {
		gameObject.SetActive(true);
	}

	public virtual void HideScreen() {
		gameObject.SetActive(false);
	}
}
