/*
 * Keeps a camera above the map, framing either the whole map or the live tanks plus some margin.
 * Start stores the default local pose and snaps to a full-map fit; Update does nothing until Init
 * has supplied the Game, or while it is in AR mode. Each frame it reads device orientation and
 * tilt, works out a target distance and centre, eases toward them, and then _ApplyCamPos writes
 * the transform and the shadow distance. The frame bounds _tl/_br persist between frames, so while
 * a match is busy they only grow.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameCamera : MonoBehaviour
{
	[SerializeField] private bool							 _DoAccelerometer = true;
	[SerializeField] private float							 _AccelerometerMulti = 10f;
	[SerializeField] private bool							 _InvertAccelerometer = true;
	[SerializeField] private int							 _AccelerometerSmooth = 10;
	[SerializeField] private bool							 _DoGyro = true;
	[SerializeField] private Transform						 _EditorGyro = null;
	[SerializeField] private float							 _MaxGyroAngle = 10f;
	[SerializeField] private float							 _GyroAnglePercentage = 0.2f;
	[SerializeField] private float							 _GyroOffsetExtra = 0.2f;
	[SerializeField] private float							 _GyroTendRate = 1f;
	[SerializeField] private float							 _MinCamDistance = 40f;
	[SerializeField] private float							 _InputCamDistance = 20f;
	[SerializeField] private bool							 _DoInputFingerThings = false;
	[SerializeField] private float							 _InputFingerRadius = 0.5f;
	[SerializeField] private float							 _InputFingerRadiusExtra = 2f;
	[SerializeField] private float							 _TendRate = 1f;
	[SerializeField] private float							 _TankExtentExtra = 2f;
	private Camera											 _camera;
	private Game											 _game;
	private Vector3											 _defaultPos = Vector3.zero;
	private Quaternion										 _defaultRot = Quaternion.identity;
	private Vector3											 _wantedPos = Vector3.zero;
	private Vector3											 _currentPos = Vector3.zero;
	private float											 _optimalDistance = 0f;
	private float											 _currentDistance = 0f;
	private DeviceOrientation								 _deviceOrientation;
	private Quaternion										 _deviceOrientationRot = Quaternion.identity;
	private bool											 _deviceIsLandscape = false;
	private List<Tank>										 _tanks = new List<Tank>();
	private float											 _tankExtent = 1f;
	private Vector3											 _tl = Vector3.zero;
	private Vector3											 _br = Vector3.zero;
	private float											 _inputOffset;
	private bool											 _accountForPlayerInput;
	private Vector3											 _gyroAngles = Vector3.zero;
	private Vector2[]										 _accelerometerHistory;
	private int												 _accelerometerHistoryIndex;

	void Start()
	{
		// _defaultPos is used as the full-map centre, and _defaultRot is the base that each
		// orientation rotation is applied to.
		_camera								 = GetComponent<Camera>();
		_defaultPos							 = transform.localPosition;
		_defaultRot							 = transform.localRotation;
		_deviceOrientationRot				 = _defaultRot;

		// The history must exist before _UpdateGyro runs below. A length of at least 1 keeps the
		// modulo and the averaging off zero.
		_accelerometerHistory				 = new Vector2[Mathf.Max(1, _AccelerometerSmooth)];

		_UpdateDeviceOrientation();

		_UpdateGyro();

		// Forcing the fit snaps distance and position, so the first frame does not ease in from
		// zero.
		_FitToMap(true);
	}

	public void Init(Game game)
	{
		_game								 = game;

		_tanks.AddRange(_game.playerTanks);
		_tanks.AddRange(_game.enemyTanks);
		// Needs at least one tank. All tanks are framed with the first tank's radius.
		_tankExtent							 = _tanks[0].radius;
	}

	void Update()
	{
		if (null == _game ||
			_game.AR_MODE)
		{
			return;
		}

		_UpdateDeviceOrientation();

		_UpdateGyro();

		Match match = null != _game ? _game.CurrentMatch : null;
		// While the match is busy the bounds accumulate instead of resetting, and distance snaps
		// rather than eases.
		bool doNormalZoom = null != match && match.IsBusy;
		bool showFullMap = null == match || (!match.IsPlaying && !match.IsBusy && !match.IsOver);

		if (showFullMap)
		{
			_FitToMap(false);
		}
		else
		{
			_CalcOptimalDistanceForActiveTanks(!doNormalZoom);
		}

		// In normal mode ensure the camera distance is Atleast the min distance
		//
        float wantedDistance = Mathf.Max(_MinCamDistance, _optimalDistance);
		// With no match the distance eases both in and out. During a match that is not busy,
		// growing snaps and shrinking eases. For example, current 40, wanted 60, deltaTime 0.02
		// and rate 1 gives 40.4.
		if (null == match &&
			wantedDistance > _currentDistance)
		{
			_currentDistance		+= (wantedDistance - _currentDistance) * Time.deltaTime * _TendRate;
		}
		else if (!doNormalZoom &&
			wantedDistance < _currentDistance)
		{
			_currentDistance		-= (_currentDistance - wantedDistance) * Time.deltaTime * _TendRate;
		}
		else
		{
			_currentDistance			 = wantedDistance;
		}

		if (_wantedPos != _currentPos)
		{
			_currentPos					 = Vector3.Lerp(_currentPos, _wantedPos, Time.deltaTime * _TendRate);
		}

		_ApplyCamPos();

		// Tend input offset when in normal play
		//
		if (!doNormalZoom &&
			0f < _inputOffset)
		{
			// Exponential decay toward zero, held back while the match is busy.
			_inputOffset				-= _inputOffset * Time.deltaTime * _TendRate;
			if (0f > _inputOffset)
			{
				_inputOffset			 = 0f;
			}
		}
	}

	public void OnPlayerInput(float power)
	{
		if (0f < power)
		{
			// The offset raises the camera height in _ApplyCamPos and then decays in Update.
			_inputOffset				 = power * _InputCamDistance;
			_accountForPlayerInput		 = _DoInputFingerThings;
		}
		else
		{
			_accountForPlayerInput		 = false;
		}
	}

	private void _ApplyCamPos()
	{
		// Height never drops below _MinCamDistance, even with a zero or negative offset.
		float height = Mathf.Max(_MinCamDistance, _currentDistance + _inputOffset);

		if (_DoAccelerometer ||
			_DoGyro)
		{
			Vector3 rot					 = _gyroAngles;
			rot.x						 = _ClampedGyroAngle(rot.x);
			rot.z						 = _ClampedGyroAngle(rot.z);

			Quaternion gyroRot			 = Quaternion.Euler(rot.x, 0f, rot.z);
			// Rotates a straight-up vector of length height by the clamped tilt. With no tilt it
			// stays (0, height, 0), so the camera sits directly above the centre looking down.
			Vector3 gyro				 = gyroRot * (Vector3.up * height);	// Calc new direction vector for Gyro rotations

			Vector3 dir					 = gyro;								// Calc the rotation for the current Gyro offset
			// Looks back along the tilted vector toward the centre, with world forward as up.
			// Device orientation rotation is not used in this branch.
			transform.localRotation		 = Quaternion.LookRotation(-dir.normalized, Vector3.forward);

			// Shifts the camera further along the tilt's horizontal component by the
			// _GyroOffsetExtra fraction. The camera's own y stays the tilted height.
			dir.x						+= _currentPos.x + gyro.x * _GyroOffsetExtra;
			dir.z						+= _currentPos.z + gyro.z * _GyroOffsetExtra;
			transform.localPosition		 = dir;
		}
		else
		{
			Vector3 pos					 = _currentPos;
			pos.y						 = height;
			transform.localPosition		 = pos;
			transform.localRotation		 = _deviceOrientationRot;
		}

		QualitySettings.shadowDistance = height + 1f;
	}

	private bool _UpdateDeviceOrientation()
	{
		// Returns true only when the reported orientation changed.
		if (_deviceOrientation != Input.deviceOrientation)
		{
			_deviceOrientation						 = Input.deviceOrientation;

			bool wasLandscape						 = _deviceIsLandscape;
			_deviceIsLandscape						 = false;

			switch (_deviceOrientation)
			{
				case DeviceOrientation.Portrait:
				{
					_deviceOrientationRot			 = _defaultRot;
					break;
				}
				case DeviceOrientation.PortraitUpsideDown:
				{
					_deviceOrientationRot			 = Quaternion.Euler(0f, 180f, 0f) * _defaultRot;
					break;
				}
				case DeviceOrientation.LandscapeLeft:
				{
					_deviceOrientationRot			 = Quaternion.Euler(0f, 90f, 0f) * _defaultRot;
					_deviceIsLandscape				 = true;
					break;
				}
				case DeviceOrientation.LandscapeRight:
				{
					_deviceOrientationRot			 = Quaternion.Euler(0f, -90f, 0f) * _defaultRot;
					_deviceIsLandscape				 = true;
					break;
				}
				default:
				{
					// FaceUp, FaceDown and Unknown keep the previous rotation and landscape flag,
					// so laying the device flat does not swap the fit axes.
					_deviceIsLandscape				 = wasLandscape;
					break;
				}
			}

			return true;
		}

		return false;
	}

	private void _GetMapFitSize(out float width, out float height)
	{
		// For example, MapSizeX 10 gives a fit width of 22.
		width						 = (Game.MapSizeX + 1f) * 2f;
		height						 = (Game.MapSizeZ + 1f) * 2f;
	}

	private void _FitToMap(bool force)
	{
		float width, height;
		_GetMapFitSize(out width, out height);

		_CalcOptimalDistance(width, height);

		_wantedPos					 = _defaultPos;

		if (force)
		{
			_currentDistance		 = _optimalDistance;
			_inputOffset			 = 0;
			// Only a forced fit snaps. Otherwise Update eases toward the new targets.
			_currentPos				 = _wantedPos;
		}

		_ApplyCamPos();
	}

	private bool _CalcOptimalDistanceForActiveTanks(bool reset)
	{
		float width, height;
		_CalcFrameExtentsForActiveTanks(reset, out width, out height);

		return _CalcOptimalDistance(width, height);
	}

	private void _CalcFrameExtentsForActiveTanks(bool reset, out float width, out float height)
	{
		if (reset)
		{
			// The extreme starting values let the first live tank set every bound. _tl holds min x
			// and max z, and _br holds max x and min z.
			_tl							 = new Vector3(float.MaxValue, 0f, float.MinValue);
			_br							 = new Vector3(float.MinValue, 0f, float.MaxValue);
		}

		// The margin scales the radius. A radius of 1 with extra 2 gives 3.
		float extent					 = _tankExtent + _tankExtent * _TankExtentExtra;
		bool usingTanks = false;
		for (int i = 0; i < _tanks.Count; ++i)
		{
			Tank tank					 = _tanks[i];
			if (!tank.dead &&
				tank.gameObject.activeSelf)
			{
				Vector3 pos				 = tank.transform.localPosition;

				if ((pos.x - extent) < _tl.x)
				{
					_tl.x				 = pos.x - extent;
				}

				if ((pos.x + extent) > _br.x)
				{
					_br.x				 = pos.x + extent;
				}

				if ((pos.z + extent) > _tl.z)
				{
					_tl.z				 = pos.z + extent;
				}

				if ((pos.z - extent) < _br.z)
				{
					_br.z				 = pos.z - extent;
				}

				usingTanks				 = true;
			}
		}

		if (usingTanks)
		{
			Vector3 worldPoint;

			if (_accountForPlayerInput &&
				0 < Input.touchCount)
			{
				Vector3 screenPos		 = Input.touches[0].position;
				// Uses the camera's height as the depth when converting the first touch into a
				// world point on the map.
				screenPos.z				 = _camera.transform.localPosition.y;
				worldPoint				 = _camera.ScreenToWorldPoint(screenPos);

				// The test uses the bare radius, but the bound is pushed out by radius*(1+extra),
				// for example 0.5*(1+2)=1.5. Because of the else-if, at most one side per axis is
				// extended.
				float extent2			 = _InputFingerRadius + (_InputFingerRadius * _InputFingerRadiusExtra);
				if ((worldPoint.x - _InputFingerRadius) < _tl.x)
				{
					_tl.x				 = worldPoint.x - extent2;
				}
				else if ((worldPoint.x + _InputFingerRadius) > _br.x)
				{
					_br.x				 = worldPoint.x + extent2;
				}

				if ((worldPoint.z + _InputFingerRadius) > _tl.z)
				{
					_tl.z				 = worldPoint.z + extent2;
				}
				else if ((worldPoint.z - _InputFingerRadius) < _br.z)
				{
					_br.z				 = worldPoint.z - extent2;
				}
			}

			width						 = _br.x - _tl.x;
			height						 = _tl.z - _br.z;
		}
		else
		{
			_GetMapFitSize(out width, out height);
		}

		// The wanted centre comes from the stored bounds; with no live tanks it is the map's centre,
		// as the map fit size above.
		_wantedPos						 = usingTanks ? new Vector3(_tl.x + ((_br.x - _tl.x) * 0.5f), 0f, _br.z + ((_tl.z - _br.z) * 0.5f)) : _defaultPos;
	}

	private bool _CalcOptimalDistance(float fitWidth, float fitHeight)
	{
        // Halves the extents because tan(half FOV) relates half the view to the distance: a half
        // extent e fits at distance e/tan(fov/2).
        fitWidth *= 0.5f;
        fitHeight *= 0.5f;
        // Unity's fieldOfView is vertical, so the horizontal extent is divided by aspect as well.
        float frustumFov = Mathf.Tan(_camera.fieldOfView * Mathf.Deg2Rad * 0.5f);
		float dist = _optimalDistance;

		// In landscape the camera is turned 90 degrees, so the map's height lies across the screen
		// width. For example, with fov 60 (tan 30°≈0.577), portrait aspect 0.5, and fit 40 by 20:
		// width gives 20/0.5/0.577≈69.3, height gives 10/0.577≈17.3, and the distance is 69.3.
		if (_deviceIsLandscape)
		{
			float height2 = fitHeight / _camera.aspect / frustumFov;
			float width2 = fitWidth / frustumFov;
			dist = Mathf.Max(width2, height2);
		}
		else
		{
			float width2 = fitWidth / _camera.aspect / frustumFov;
			float height2 = fitHeight / frustumFov;
			dist = Mathf.Max(width2, height2);
		}

		// Reports whether the target distance changed.
		if (dist != _optimalDistance)
		{
			_optimalDistance			 = dist;

			return true;
		}

		return false;
	}

	private void _UpdateGyro()
	{
		if (_DoAccelerometer)
		{
			Vector3 acceleration		 = _GetAcceleration();
			// The y acceleration drives the x (pitch) angle and the x acceleration drives z
			// (roll), both scaled into degrees-like values.
			float ay					 = -(acceleration.y * _AccelerometerMulti);
			float ax					 = acceleration.x * _AccelerometerMulti;
			if (_InvertAccelerometer)
			{
				ay						 = -ay;
				ax						 = -ax;
			}

			// A ring buffer. The index keeps counting up, and modulo gives the slot to write.
			int ai						 = _accelerometerHistoryIndex % _accelerometerHistory.Length;
			_accelerometerHistory[ai]	 = new Vector2(ay, ax);
			_accelerometerHistoryIndex++;

			Vector2 v					 = Vector2.zero;
			// Until the buffer fills, the average covers only the samples written so far. For
			// example, after 3 samples of a 10-slot buffer it divides by 3.
			int length					 = Mathf.Min(_accelerometerHistoryIndex, _accelerometerHistory.Length);
			for (int i = 0; i < length; ++i)
			{
				int index				 = (_accelerometerHistoryIndex - 1 - i) % _accelerometerHistory.Length;
				v						+= _accelerometerHistory[index];
			}
			v							/= length;

			_gyroAngles					 = new Vector3(v.x, 0f, v.y);
		}
		else if (_DoGyro)
		{
			Quaternion quat				 = _GetGyroQuat();
			// eulerAngles come back in 0 to 360, which is why _ClampedGyroAngle normalises before
			// clamping.
			_gyroAngles					 = quat.eulerAngles;
		}
		else
		{
			_gyroAngles					 = Vector3.zero;
		}
	}

	private Vector3 _GetAcceleration()
	{
		return Input.acceleration;
	} 

	private Quaternion _GetGyroQuat()
	{
		return Input.gyro.attitude;
	}

	private float _ClampedGyroAngle(float angle)
	{
		angle						 = _NormaliseAngle(angle);
		// With the default max of 10, an angle of 350 normalises to -10 and is kept, while 30 is
		// clamped to 10.
		angle						 = Mathf.Min(angle, _MaxGyroAngle);
		angle						 = Mathf.Max(angle, -_MaxGyroAngle);

		return angle;
	}

	static private float _NormaliseAngle(float angle)
	{
		// Maps any angle into [-180, 180). For example, 350 → 530%360=170 → -10, and -190 → -10 →
		// 350 → 170.
		angle						 = (angle + 180f) % 360f;
		if (angle < 0f)
		{
			angle					+= 360f;
		}
		return angle - 180f;
	}
}
