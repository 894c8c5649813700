/*
 * Animates a device icon that swings left, right, up and down in turn from its rest position.
 * BeginScan restarts the cycle at Left with the given delay and sets _do. Update waits out the
 * delay, then runs a countdown for each direction and writes the same offset into both the
 * portrait and landscape sprites; only the one matching the current screen shape is active.
 * EndScan hides both sprites and clears _do.
 */
using UnityEngine;

public class ARScanUpDownLeftRight : ARScan
{
	[SerializeField]
	private RectTransform _DeviceSpritePortrait;

	[SerializeField]
	private RectTransform _DeviceSpriteLandscape;

	[SerializeField]
	private float _LeftRightDelta = 3f;

	[SerializeField]
	private float _UpDownDelta = 2f;

	[SerializeField]
	private float _CenterBlendDelta = 0.1f;

	[SerializeField]
	private float _AnimSpeed = 1f;

	private static readonly int _PATH_COUNT = 4;

	private float _pathDelay = 3f;

	private DevicePath _path;

	private float _pathTimer;

	private bool _do;

	private bool _isPortrait = true;

	private Vector2[] _pathVectorsPortrait;

	private Vector2[] _pathVectorsLandscape;

	private enum DevicePath
	{
		Left,
		Right,
		Up,
		Down
	}

	private void Start()
	{
		Rect rect = _DeviceSpritePortrait.rect;
		float swingX = rect.width * _LeftRightDelta;
		float swingY = rect.height * _UpDownDelta;
		// Offsets scale with each sprite's own size, so with the defaults the icon swings three
		// widths sideways and two heights vertically.
		_pathVectorsPortrait = new Vector2[4]
		{
			new Vector2(-swingX, 0f),
			new Vector2(swingX, 0f),
			new Vector2(0f, swingY),
			new Vector2(0f, -swingY)
		};
		rect = _DeviceSpriteLandscape.rect;
		swingX = rect.width * _LeftRightDelta;
		swingY = rect.height * _UpDownDelta;
		_pathVectorsLandscape = new Vector2[4]
		{
			new Vector2(-swingX, 0f),
			new Vector2(swingX, 0f),
			new Vector2(0f, swingY),
			new Vector2(0f, -swingY)
		};
	}

	private void Update()
	{
		if (!_do)
		{
			return;
		}
		// The delay is only ever decremented, so once it reaches zero the animation keeps running
		// until EndScan.
		if (0f < _pathDelay)
		{
			_pathDelay -= Time.deltaTime;
		}
		if (!(0f >= _pathDelay))
		{
			return;
		}
		_UpdateDeviceSpriteForOrientation(force: true);
		Vector2[] pathVectors = ((!_isPortrait) ? _pathVectorsLandscape : _pathVectorsPortrait);
		_pathTimer -= Time.deltaTime;
		float phase = Mathf.Clamp01(_pathTimer / _AnimSpeed);
		// sin(phase·π) goes 0→1→0 as the timer runs down, so each direction moves out to its
		// offset and back to the centre.
		float swing = Mathf.Sin(phase * Mathf.PI);
		Vector2 offset = pathVectors[(int)_path] * swing;
		float blendTime = 0f;
		// After Right and Down, the next direction (Up, or Left by wrap) is blended in early, and
		// the next timer starts shortened by blendTime. With _AnimSpeed 1 and _CenterBlendDelta
		// 0.1, Right ends with Up at sin(0.1π)≈0.31. Up then starts at phase 0.9 with the same
		// 0.31, so the icon doesn't jump.
		if (_CenterBlendDelta >= phase && (_path == DevicePath.Right || _path == DevicePath.Down))
		{
			float blend = Mathf.Sin((_CenterBlendDelta - phase) / _AnimSpeed * Mathf.PI);
			offset += pathVectors[((int)_path + 1) % _PATH_COUNT] * blend;
			blendTime = _AnimSpeed * _CenterBlendDelta;
		}
		_DeviceSpritePortrait.anchoredPosition = offset;
		_DeviceSpriteLandscape.anchoredPosition = offset;
		if (0f >= _pathTimer)
		{
			_path = (DevicePath)(((int)_path + 1) % _PATH_COUNT);
			_pathTimer = _AnimSpeed - blendTime;
		}
	}

	public override void BeginScan(Transform device, float delay)
	{
		_path = DevicePath.Left;
		_pathDelay = delay;
		_pathTimer = _AnimSpeed;
		base.gameObject.SetActive(true);
		_UpdateDeviceSpriteForOrientation(force: true);
		_do = true;
	}

	private void _UpdateDeviceSpriteForOrientation(bool force)
	{
		bool isPortrait = Screen.width < Screen.height;
		if (isPortrait != _isPortrait || force)
		{
			_isPortrait = isPortrait;
			_DeviceSpritePortrait.gameObject.SetActive(_isPortrait);
			_DeviceSpriteLandscape.gameObject.SetActive(!_isPortrait);
		}
	}

	public override void EndScan()
	{
		_DeviceSpritePortrait.gameObject.SetActive(false);
		_DeviceSpriteLandscape.gameObject.SetActive(false);
		_do = false;
	}

	private void OnDisable()
	{
		if (null != _DeviceSpritePortrait)
		{
			_DeviceSpritePortrait.gameObject.SetActive(false);
		}
		if (null != _DeviceSpriteLandscape)
		{
			_DeviceSpriteLandscape.gameObject.SetActive(false);
		}
	}
}
