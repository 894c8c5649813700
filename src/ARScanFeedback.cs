/*
 * Moves a device icon around the border of a rectangular UI sprite while a scan runs. BeginScan
 * stores the device transform, shows both sprites and puts the icon mid-way along the bottom edge.
 * Each frame, Update shifts a segment index and a 0..1 fraction within that segment, and the icon
 * is placed by interpolating between two corners of the rectangle. EndScan clears the device,
 * which stops Update from moving the icon.
 */
using UnityEngine;

public class ARScanFeedback : ARScan
{
	[SerializeField]
	private RectTransform _DeviceSprite;

	[SerializeField]
	private RectTransform _PathSprite;

	private static readonly int _PATH_COUNT = 4;

	private Transform _device;

	private DevicePath _path;

	private float _pathDelta;

	private Vector3 _devicePos;

	private Vector2[] _pathVectors;

	private Vector3[] _pathDeviceVectors;

	private enum DevicePath
	{
		HorizontalBottom,
		VerticalRight,
		HorizontalTop,
		VerticalLeft
	}

	public ARScanFeedback()
	{
		_devicePos = Vector3.zero;
	}

	private void Start()
	{
		Rect rect = _PathSprite.rect;
		float halfWidth = rect.width * 0.5f;
		float halfHeight = rect.height * 0.5f;
		// Corners run bottom-right, top-right, top-left, bottom-left. Segment i goes from corner
		// i-1 to corner i, so HorizontalBottom spans bottom-left to bottom-right.
		_pathVectors = new Vector2[4]
		{
			new Vector2(halfWidth, -halfHeight),
			new Vector2(halfWidth, halfHeight),
			new Vector2(-halfWidth, halfHeight),
			new Vector2(-halfWidth, -halfHeight)
		};
		_pathDeviceVectors = new Vector3[4]
		{
			Vector3.right,
			Vector3.up,
			Vector3.left,
			Vector3.down
		};
		_ResetDeviceSprite();
	}

	public override void BeginScan(Transform device, float delay)
	{
		_device = device;
		base.gameObject.SetActive(true);
		_DeviceSprite.gameObject.SetActive(true);
		_PathSprite.gameObject.SetActive(true);
		_ResetDeviceSprite();
	}

	public override void EndScan()
	{
		_device = null;
		_DeviceSprite.gameObject.SetActive(false);
		_PathSprite.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (null != _device)
		{
			// A negative step walks backwards. At 1.5 per second each edge takes about 0.67 s:
			// leftwards along the bottom, then up the left edge.
			_AddPosDelta(-Time.deltaTime * 1.5f);
			_UpdateDeviceSprite();
		}
	}

	private void _UpdatePosDelta()
	{
		Vector3 lastDevicePos = _devicePos;
		_devicePos = _device.position;
		Vector3 localMove = Quaternion.Inverse(_device.rotation) * (_devicePos - lastDevicePos);
		float magnitude = localMove.magnitude;
		localMove.Normalize();
		if (0.01f < magnitude)
		{
			float alongPath = Vector3.Dot(localMove, _pathDeviceVectors[(int)_path]);
			if (0.5f < alongPath)
			{
				_AddPosDelta(magnitude * 0.3f);
			}
			else if (-0.5f > alongPath)
			{
				_AddPosDelta(-magnitude * 0.3f);
			}
		}
	}

	private void _AddPosDelta(float delta)
	{
		_pathDelta += delta;
		// Loops rather than single ifs, so a step larger than 1 crosses several segments. Indexes
		// wrap modulo 4, so segment 0 minus one becomes 3 (VerticalLeft).
		while (1f < _pathDelta)
		{
			_path = (DevicePath)(((int)_path + 1) % _PATH_COUNT);
			_pathDelta -= 1f;
		}
		while (0f > _pathDelta)
		{
			_path = (DevicePath)(((int)_path + _PATH_COUNT - 1) % _PATH_COUNT);
			_pathDelta += 1f;
		}
	}

	private void _ResetDeviceSprite()
	{
		_devicePos = ((null != _device) ? _device.position : Vector3.zero);
		_path = DevicePath.HorizontalBottom;
		// 0.5 starts the icon at the middle of the bottom edge.
		_pathDelta = 0.5f;
		_UpdateDeviceSprite();
	}

	private void _UpdateDeviceSprite()
	{
		Vector2 b = _pathVectors[(int)_path];
		Vector2 a = _pathVectors[((int)_path + _PATH_COUNT - 1) % _PATH_COUNT];
		Vector2 anchoredPosition = Vector2.Lerp(a, b, _pathDelta);
		_DeviceSprite.anchoredPosition = anchoredPosition;
	}
}
