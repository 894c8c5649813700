/*
 * Replays a title-logo clash: the smash and exclamation pieces start 50 units to one side and the
 * tanks 50 units to the other, then all three ease back to their rest poses while a clash sound
 * plays, and a sway effect resumes afterwards. Awake captures the rest poses that every replay
 * restores, so it must run before the first PlayClash.
 */
using JaldaFen;
using UnityEngine;

public partial class LogoClash : MonoBehaviour
{
	private const float ANIM_TIME = 1.35f;

	private const DDTween.EaseType ANIM_EASE_TYPE = DDTween.EaseType.EaseInShudder;

	public GameObject SmashObj;

	public GameObject TanksObj;

	public GameObject ExclamationObj;

	public SwayRotate swayRotate;

	public SFXGroup ClashSFX;

	private Quaternion _origSmashRot;

	private Quaternion _origTanksRot;

	private Quaternion _origExclamatonRot;

	private Vector3 _origSmashPos, _origTanksPos, _origExclamationPos, _origExclamationScale;

	private void Awake()
	{
		this._origSmashPos = this.SmashObj.transform.localPosition;
		this._origTanksPos = this.TanksObj.transform.localPosition;
		this._origExclamationPos = this.ExclamationObj.transform.localPosition;
		this._origSmashRot = this.SmashObj.transform.localRotation;
		this._origTanksRot = this.TanksObj.transform.localRotation;
		this._origExclamatonRot = this.ExclamationObj.transform.localRotation;
		this._origExclamationScale = this.ExclamationObj.transform.localScale;
	}

	public void PlayClash()
	{
		// Stopping sway, cancelling a pending _StartSway and killing running tweens lets a replay
		// interrupt an earlier one without an old sway or tween fighting the new animation.
		this._StopSway();
		base.CancelInvoke("_StartSway");
		DDTween.DestroyTweens(this.SmashObj);
		DDTween.DestroyTweens(this.TanksObj);
		DDTween.DestroyTweens(this.ExclamationObj);
		// InverseTransformDirection turns world right into this object's local axes, so the offset
		// follows the logo's rotation.
		this.SmashObj.transform.localPosition = this._origSmashPos + -base.transform.InverseTransformDirection(Vector3.right) * 50f;
		this.TanksObj.transform.localPosition = this._origTanksPos + base.transform.InverseTransformDirection(Vector3.right) * 50f;
		this.ExclamationObj.transform.localPosition = this._origExclamationPos + -base.transform.InverseTransformDirection(Vector3.right) * 50f;
		this.SmashObj.transform.localRotation = this._origSmashRot;
		this.TanksObj.transform.localRotation = this._origTanksRot;
		this.ExclamationObj.transform.localRotation = this._origExclamatonRot;
		// Targets are converted back to world space with TransformPoint.
		DDTween.TweenPosition(this.SmashObj.transform, ANIM_EASE_TYPE, ANIM_TIME, base.transform.TransformPoint(this._origSmashPos), true, 0f, false, -1f, false);
		DDTween.TweenPosition(this.TanksObj.transform, ANIM_EASE_TYPE, ANIM_TIME, base.transform.TransformPoint(this._origTanksPos), true, 0f, false, -1f, false);
		DDTween.TweenPosition(this.ExclamationObj.transform, ANIM_EASE_TYPE, ANIM_TIME, base.transform.TransformPoint(this._origExclamationPos), true, 0f, false, -1f, false);
		if (OptionsPanel.EnableSFX)
		{
			DDAudio.PlayEffect(this.ClashSFX, Vector3.zero, 1f, 1f, 0.4725f, false);
		}
		// 2.025 s is 1.5 × ANIM_TIME, so the sway restarts only after the slide-in has ended.
		base.Invoke("_StartSway", 2.025f);
	}

	private void _StartSway()
	{
		this.swayRotate.reset = true;
		this.swayRotate.enabled = true;
	}

	private void _StopSway()
	{
		this.swayRotate.Reset();
		this.swayRotate.enabled = false;
	}
}
