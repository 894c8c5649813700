/*
 * Shows a looping hand hint near the active tank. ShowHelper chooses the gesture and limits how
 * often it appears through PlayerPrefs counters. Update runs a timed stage machine for each
 * gesture over the shared _animStage and _animTimer. HideHelper stops the tweens and hides the
 * hand.
 */
using UnityEngine;
using JaldaFen;

public class GestureHelper : MonoBehaviour {
	public enum GestureType {
		None,
		Drag,
		Aim,
		Tap,
		Release,
		COUNT
	}
	const int HINT_ATTEMPTS = 1;
	public UnityEngine.UI.Image handImage;
	public Renderer handQuad;
	public Sprite handSprite;
	public Sprite handPressedSprite;
	private int _animStage = 0;
	private float _animTimer = 0;
	private bool _showing = false;
	private GestureType _gestureType = GestureType.None;

	/// <summary>
	/// Every Awake resets each gesture's counter to HINT_ATTEMPTS, so the limit starts over
	/// whenever this component wakes.
	/// </summary>
	void Awake() {
		for (int i = 0; i < (int)GestureType.COUNT; i++) {
			PlayerPrefs.SetInt("GestureAttempts : "+((GestureType)i).ToString(), HINT_ATTEMPTS);
		}
	}

	public void ShowHelper(GestureType gestureType) {
		if (gestureType == GestureType.None) {
			return;
		}
		// Asking for the gesture already on screen returns early, so the animation doesn't restart
		// and no attempt is spent.
		if (_showing && _gestureType == gestureType) {
			return;
		}
		int attempts = PlayerPrefs.GetInt("GestureAttempts : "+(gestureType).ToString(), HINT_ATTEMPTS);
		// With HINT_ATTEMPTS 1, the first request reads 1, shows, and stores 0. Later requests
		// return, except in a tutorial mission, which shows anyway and stores -1. After that the
		// counter stays at -1 because only values of 0 or more are decremented.
		if (attempts <= 0 && !Game.Instance.CurrentMatch.TutorialMission) {
			return;
		}
		// Stage -1 makes the next timer expiry run the gesture's setup case. Drag has no -1 case,
		// so that expiry only advances it to 0.
		_animStage = -1;
		_showing = true;
		_gestureType = gestureType;
		if (attempts >= 0) {
			PlayerPrefs.SetInt("GestureAttempts : "+(gestureType).ToString(), --attempts);
		}
	}

	public void HideHelper() {
		// Killing the tweens first keeps a running TweenPosition from moving the quad after it is
		// hidden.
		DDTween.DestroyTweens(handImage);
		DDTween.DestroyTweens(handQuad.transform);
		_showing = false;
		_gestureType = GestureType.None;
		handImage.gameObject.SetActive(false);
		handQuad.gameObject.SetActive(false);
	}

	void Update() {
		if (_showing) {
			_animTimer -= Time.deltaTime;
			if (_animTimer < 0f) {
				switch (_gestureType) {
					case (GestureType.Aim):
						// Aim places the pressed hand and tweens it left over 0.5 s, then stages 0
						// and 1 alternate 1 s tweens right and left. Stage 1 resets to -1 so the
						// increment below lands on 0, skipping setup.
						switch(_animStage) {
							case -1:    // None (Just begun)
									handQuad.material.mainTexture = handPressedSprite.texture;
									handQuad.transform.position = Game.Instance.CurrentMatch.ActiveTank.transform.position + Game.rootTransform.forward*2 + Game.rootTransform.up*2;
									DDTween.TweenPosition(handQuad.transform, DDTween.EaseType.EaseIn, 0.5f,Game.Instance.CurrentMatch.ActiveTank.transform.position + Game.rootTransform.forward*2 + Game.rootTransform.up*3 - Game.rootTransform.right*3);
									_animTimer = 0.5f;
									break;
							case 0:	// Tween to Top Right
									DDTween.TweenPosition(handQuad.transform, DDTween.EaseType.EaseIn, 1f, Game.Instance.CurrentMatch.ActiveTank.transform.position + Game.rootTransform.forward*2 + Game.rootTransform.up*3 + Game.rootTransform.right*3);
									_animTimer = 1f;
									break;
							case 1: // Tween to Top Left
									DDTween.TweenPosition(handQuad.transform, DDTween.EaseType.EaseIn, 1f, Game.Instance.CurrentMatch.ActiveTank.transform.position + Game.rootTransform.forward*2 + Game.rootTransform.up*3 - Game.rootTransform.right*3);
									_animTimer = 1f;
									_animStage = -1;
									break;
						}
						break;
					case (GestureType.Drag):
						// Drag cycles through stages 0, 1 and 2. The open hand is placed above the
						// tank, pressed after 0.35 s, then slid 4 units along -forward. Wrapping
						// back to 0 places the hand again on each loop.
						switch(_animStage) {
							case 0:   // Wait to focus (Just begun)
									handQuad.gameObject.SetActive(true);
									handQuad.transform.position = Game.Instance.CurrentMatch.ActiveTank.transform.position - Game.rootTransform.forward*0 + Game.rootTransform.up*3;
									handQuad.material.mainTexture = handSprite.texture;
									_animTimer = 0.35f;
									break;
							case 1:	// Flatten Hand
									handQuad.material.mainTexture = handPressedSprite.texture;
									_animTimer = 0.5f;
									break;
							case 2:	// Tween to far forward
									DDTween.TweenPosition(handQuad.transform, DDTween.EaseType.EaseIn, 1f, handQuad.transform.position - Game.rootTransform.forward*4);
									_animTimer = 1.25f;
									_animStage = -1;
									break;
						}
						break;
					case (GestureType.Tap):
						// Tap places the open hand once, then alternates open for 1 s and pressed
						// for 0.25 s. Stage 1 wraps to 0, not to setup.
						switch(_animStage) {
							case -1:   // None (Just begun)
									handQuad.gameObject.SetActive(true);
									handQuad.material.mainTexture = handSprite.texture;
									handQuad.transform.position = Game.Instance.CurrentMatch.ActiveTank.transform.position - Game.rootTransform.forward*2 + Game.rootTransform.up*2.5f + Game.rootTransform.right*2;
									_animTimer = 0.25f;
									break;
							case 0:   // Top Right
									handQuad.material.mainTexture = handSprite.texture;
									_animTimer = 1f;
									break;
							case 1: // Flatten Hand
									handQuad.material.mainTexture = handPressedSprite.texture;
									_animTimer = 0.25f;
									_animStage = -1;
									break;
						}
						break;
					case (GestureType.Release):
						// Release mirrors Tap: pressed for 1 s, then lifted for 0.5 s, after a
						// single placement 4 units along -forward.
						switch(_animStage) {
							case -1:   // None (Just begun)
									handQuad.gameObject.SetActive(true);
									handQuad.material.mainTexture = handPressedSprite.texture;
									handQuad.transform.position = Game.Instance.CurrentMatch.ActiveTank.transform.position - Game.rootTransform.forward*4 + Game.rootTransform.up*3;
									_animTimer = 0.25f;
									break;
							case 0:	// Flat
									handQuad.material.mainTexture = handPressedSprite.texture;
									_animTimer = 1f;
									break;
							case 1: // Lift Hand
									handQuad.material.mainTexture = handSprite.texture;
									_animTimer = 0.5f;
									_animStage = -1;
									break;
						}
						break;
				}
				_animStage++;
			}
		}
	}
}
