/*
 * Toggles a tank's power-up, doubling tank.scale on activation and halving it on deactivation,
 * with optional sounds. The particle systems are stopped at start and on deactivation.
 */
using UnityEngine;
using JaldaFen;


public class TankPowerUp : MonoBehaviour {
	public ParticleSystem[] powerUpParticles;
	public SFXGroup powerUpSFX;
	public SFXGroup powerDownSFX;
	private bool _activated = false;

	public bool activated {
		get {
			return _activated;
		}
	}

	void Awake() {
		for (int i = 0; i < powerUpParticles.Length; i++) {
			powerUpParticles[i].Stop();
		}
	}

	public void ActivatePowerUp(Tank tank, bool animated = true) {
		// The _activated guard keeps repeated calls from compounding the scale; a repeated call
		// still plays the sound.
		if (!_activated) {
			tank.scale = tank.scale * Fixed.Two;
		}
		_activated = true;
		if (animated && OptionsPanel.EnableSFX) {
			DDAudio.PlayEffect(powerUpSFX, Game.AdjustAudioPosition(transform.position), 1f,1f,0f,false);
		}
	}

	public void DeactivatePowerUp(Tank tank, bool animated = true) {
		if (_activated) {
			tank.scale = tank.scale / Fixed.Two;
		}
		_activated = false;
		for (int i = 0; i < powerUpParticles.Length; i++) {
			powerUpParticles[i].Stop();
		}
		if (animated && OptionsPanel.EnableSFX) {
			DDAudio.PlayEffect(powerDownSFX, Game.AdjustAudioPosition(transform.position), 1f,1f,0f,false);
		}
	}
}
