/*
 * Scales and tints a fixed-point object. The scale setter adds a pulse offset to the base scale
 * before writing localScale, and the flash colour is pushed into the "_Flash" property of each
 * instanced material. Update converts the frame time to Fixed once and passes it to both the pulse
 * and flash updates.
 */
using System;
using JaldaFen;
using UnityEngine;

public class FancyObject : FixedObject
{
	[Header("Fancy Object")]
	[Space]
	public Renderer[] flashRenderers;

	private Material[] _instancedMaterials;

	private Fixed _pulseDuration = Fixed.Zero;

	private Fixed _pulseTime = Fixed.Zero;

	private Fixed3 _pulseScale;

	private Fixed3 _fromScale;

	private Fixed3 _toScale;

	private int _pulseCount;

	private Fixed _flashTime = Fixed.Zero;

	private Fixed _fromFlash;

	private Fixed _toFlash;

	private Fixed _flashDuration;

	private int _flashCount;

	private Color _flashColor;

	public override Fixed3 scale
	{
		get
		{
			return base.scale;
		}
		set
		{
			_scale = value;
			// The rendered scale is base plus pulse, e.g. 1 + 0.2 = 1.2, while the getter still
			// returns the base value.
			base.transform.localScale = (Vector3)(_scale + _pulseScale);
		}
	}

	protected Color flashColor
	{
		get
		{
			return _flashColor;
		}
		set
		{
			_flashColor = value;
			// The colour is stored even when no materials exist yet.
			if (_instancedMaterials == null)
			{
				return;
			}
			for (int i = 0; i < _instancedMaterials.Length; i++)
			{
				_instancedMaterials[i].SetColor("_Flash", _flashColor);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	private void Update()
	{
		Fixed deltaTime = (Fixed)Time.deltaTime;
		_UpdatePulse(deltaTime);
		_UpdateFlash(deltaTime);
	}

	public void Pulse(Fixed scale, Fixed time, int amount = -1)
	{
	}

	public void StopPulsing(bool animated = true)
	{
	}

	private void _UpdatePulse(Fixed deltaTime)
	{
	}

	public void Flash(Color flash, Fixed time, int amount = -1)
	{
	}

	public void StopFlashing(bool animated = true)
	{
	}

	private void _UpdateFlash(Fixed deltaTime)
	{
	}
}
