/*
 * Raises and drops a tank's shield bubble. ActivateShield enables the renderer and collider and
 * can grow the bubble in with a light and sound. DeactivateShield either drops it at once or
 * starts a Fixed-time countdown. FixedTick runs that countdown down and then turns everything off.
 */
using UnityEngine;
using JaldaFen;

public class TankShield : MonoBehaviour {
	public Collider shieldCollider;
	public Renderer shieldRenderer;
	public Light shieldLight;
	public SFXGroup shieldUpSFX;
	public SFXGroup shieldHitSFX;
	public SFXGroup shieldDownSFX;
	private bool _activated = false;
	private Fixed _delay;
	private bool _deativating = false;

	public bool activated {
		get {
			return _activated;
		}
	}

	void Awake() {
		shieldRenderer.enabled = false;
		shieldCollider.enabled = false;
		shieldLight.enabled = false;
	}

	public void ActivateShield(bool animated = true) {
		_activated = true;
		// Clearing any pending countdown means that raising the shield during a countdown keeps it
		// up.
		_deativating = false;
		_delay = Fixed.Zero;
		shieldRenderer.enabled = true;
		shieldCollider.enabled = true;
		// Without animation, the scale, light and throb speed are left as they were.
		if (animated) {
			transform.localScale = Vector3.zero;
			DDTween.TweenScale(transform, DDTween.EaseType.EaseInLargeBack, 0.5f, Vector3.one*2.5f);
			shieldRenderer.material.SetFloat("_ThrobSpeed", 7);
			shieldLight.color = shieldRenderer.material.color;
			shieldLight.enabled = true;
			if (OptionsPanel.EnableSFX)
				DDAudio.PlayEffect(shieldUpSFX, Game.AdjustAudioPosition(transform.position),1f,1f,0f,false);
		}
	}
	
	public void DeactivateShield(Fixed delay, bool animated = true) {
		// While a countdown runs, further calls are ignored, so the delay cannot be restarted or
		// shortened.
		if (_deativating) {
			return;
		}
		if (delay <= Fixed.Zero) {
			_activated = false;
			shieldLight.enabled = false;
			shieldRenderer.enabled = false;
			shieldCollider.enabled = false;
			if (animated && OptionsPanel.EnableSFX)
				DDAudio.PlayEffect(shieldHitSFX, Game.AdjustAudioPosition(transform.position),1f,1f,0f,false);
		} else {
			_deativating = true;
			_delay = delay;
			shieldRenderer.material.SetFloat("_ThrobSpeed", 20);
			if (animated && OptionsPanel.EnableSFX)
				DDAudio.PlayEffect(shieldHitSFX, Game.AdjustAudioPosition(transform.position),1f,1f,0f,false);
		}
	}
	
	public void FixedTick() {
		// Light intensity follows the grow-in tween: scale 2.5 gives 20, scale 1.25 gives 10.
		shieldLight.intensity = Mathf.Lerp(0, 20, transform.localScale.x / 2.5f);
		if (_delay > Fixed.Zero) {
			_delay -= Game.FixedTickTime;
			if (_delay <= Fixed.Zero) {
				_activated = false;
				shieldLight.enabled = false;
				shieldRenderer.enabled = false;
				shieldCollider.enabled = false;
				// The drop sound after a countdown ignores the animated flag.
				if (OptionsPanel.EnableSFX)
					DDAudio.PlayEffect(shieldDownSFX, Game.AdjustAudioPosition(transform.position),1f,1f,0f,false);
			}
		}
	}
}
