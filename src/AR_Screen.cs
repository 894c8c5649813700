/*
 * Base for the AR screens: Init stores the starting local position and scale that subclasses tween
 * back to, and show and hide toggle the object's active state.
 */
using UnityEngine;


public partial class AR_Screen : MonoBehaviour {

	protected Vector3 _savedPosition;
	protected Vector3 _savedScale;

	public virtual void Init () {
		_savedPosition = transform.localPosition;
		_savedScale = transform.localScale;
	}

	public virtual void ShowScreen() {
		gameObject.SetActive(true);
	}

	public virtual void HideScreen() {
		gameObject.SetActive(false);
	}

	public virtual void ResetScreen () {
	}
}
