/*
 * Base screen class whose show and hide methods do nothing unless a subclass overrides them.
 */
using UnityEngine;

public class UIScreen : MonoBehaviour {

	protected Vector2 bluePos;
	protected Vector2 redPos;

	public virtual void ShowScreen() {
	}

	public virtual void HideScreen() {
	}
}
