/*
 * Places the game world on a detected AR plane and lets the player adjust it by touch. Search,
 * Reset, Show and Deactivate only switch between four states through _SetState. That method sets
 * the scan sound, music volume, scan animation, gesture input and UI buttons for each state. While
 * searching, Update animates the prompt and hint texts and hit-tests the screen centre every
 * frame; the first hit fixes rotation, scale and position and moves to Placed. In Placed,
 * EasyTouch drag, twist and pinch gestures move, turn and rescale the world by writing the origin,
 * orientation and scalar kept on Game.
 */
using HedgehogTeam.EasyTouch;
using TMPro;
using UnityEngine;
using UnityEngine.XR.iOS;

public class ARTarget : MonoBehaviour
{
	public const float MIN_SCALE = 0.1f;

	public const float MAX_SCALE = 10f;

	[SerializeField]
	private bool _DoEditorEmulation;

	[SerializeField]
	private ARScan _ScanObject;

	[SerializeField]
	private BoxCollider _EditObject;

	[SerializeField]
	private ARBlueprint _Blueprint;

	[SerializeField]
	private float _ScanDelay = 4f;

	[SerializeField]
	private float _BlueprintSizeHandset = 1f;

	[SerializeField]
	private float _BlueprintSizeTablet = 0.5f;

	[SerializeField]
	private int _ElipsesCount = 3;

	[SerializeField]
	private float _ElipsesTimer = 1f;

	[SerializeField]
	private bool _DoHints = true;

	[SerializeField]
	private float _HintDelay = 10f;

	[SerializeField]
	private float _HintTimer = 3f;

	[SerializeField]
	private JaldaFen.SFXGroup _ScanSFX;

	[SerializeField]
	private TextMeshProUGUI[] _ScanObjLabels;

	private ARTargetState _state;

	private bool _easyTouchEnabled;

	private string _anchorID;

	private float _pause;

	private int _editorTicks = 1200;

	private float _ellipsesTimer;

	private int _ellipsesIndex = -1;

	private float _hintTimer;

	private int _hintIndex;

	private string[] _hintStringIdentifiers = new string[4] { "STR_AR_SETUP_HELP_01", "STR_AR_SETUP_HELP_02", "STR_AR_SETUP_HELP_03", "STR_AR_SETUP_HELP_04" };

	private AudioSource _scanSFXSource;

	private enum ARTargetState
	{
		Inactive,
		Searching,
		SearchingAgain,
		Placed
	}

	private void Start()
	{
		// The collider spans (MapSizeX + 1) * 2 by (MapSizeZ + 1) * 2 and is 0.1 thick, so a
		// MapSizeX of 9 gives a width of 20.
		_EditObject.size = new Vector3((Game.MapSizeX + 1) * 2f, 0.1f, (Game.MapSizeZ + 1) * 2f);
		Game.Instance.hintText.text = LocMaster.GetText(_hintStringIdentifiers[0]);
		_hintTimer = _HintDelay;
	}

	public void Search()
	{
		if (!Game.Instance.AR_MODE)
		{
			return;
		}
		_SetState(ARTargetState.Searching);
	}

	public void Deactivate()
	{
		_SetState(ARTargetState.Inactive);
	}

	public void Show()
	{
		_SetState(ARTargetState.Placed);
	}

	public void Reset()
	{
		_SetPos(Vector3.zero);
		_SetRotation(Quaternion.identity);
		_ellipsesTimer = 0f;
		_ellipsesIndex = -1;
		_hintTimer = _HintDelay;
		_hintIndex = 0;
		Game.Instance.hintText.text = LocMaster.GetText(_hintStringIdentifiers[0]);
		// This wait is shorter than the initial 1200 frames, and device hit tests are held back
		// for one second.
		_editorTicks = 60;
		_pause = 1f;
		_SetState(ARTargetState.SearchingAgain);
	}

	private void Update()
	{
		if (!Game.Instance.AR_MODE)
		{
			return;
		}
		if (_state == ARTargetState.Searching || _state == ARTargetState.SearchingAgain)
		{
			// In the editor the wait is counted in frames; on a device it is _pause in seconds,
			// which _DoHitTest checks.
			if (Application.isEditor)
			{
				if (0 < _editorTicks)
				{
					_editorTicks--;
				}
			}
			else if (0f < _pause)
			{
				_pause -= Time.deltaTime;
			}
			_DoSearchText();
			_DoHintText();
			// Integer division, so on odd sizes the centre is rounded down to a whole pixel.
			Vector2 screenCentre = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
			_DoTouchInput(screenCentre, reposition: true);
		}
	}

	private void _DoSearchText()
	{
		string text = string.Empty;
		_ellipsesTimer -= Time.deltaTime;
		// _ellipsesIndex cycles from 0 to _ElipsesCount inclusive, one step per _ElipsesTimer.
		// Starting at -1 with a zero timer, the first frame shows index 0.
		if (0f >= _ellipsesTimer)
		{
			_ellipsesIndex++;
			if (_ellipsesIndex > _ElipsesCount)
			{
				_ellipsesIndex = 0;
			}
			_ellipsesTimer = _ElipsesTimer;
		}
		int dots;
		for (dots = 0; dots < _ellipsesIndex; dots++)
		{
			text += ".";
		}
		// The remaining dots are drawn fully transparent so the line keeps the same width. With a
		// count of 3 and index 1, the suffix is one dot plus two hidden dots; at index 3 there is
		// no colour tag.
		if (dots < _ElipsesCount)
		{
			text += "<color=#FFFFFF00>";
			for (; dots < _ElipsesCount; dots++)
			{
				text += ".";
			}
			text += "</color>";
		}
		Game.Instance.lookAroundText.text = LocMaster.GetText("STR_AR_SETUP_01") + text;
	}

	private void _DoHintText()
	{
		if (_DoHints)
		{
			_hintTimer -= Time.deltaTime;
			// The first change comes after _HintDelay and later ones every _HintTimer, wrapping
			// over the four hint keys.
			if (0f >= _hintTimer)
			{
				_hintIndex++;
				if (_hintIndex >= _hintStringIdentifiers.Length)
				{
					_hintIndex = 0;
				}
				_hintTimer = _HintTimer;
				Game.Instance.hintText.text = LocMaster.GetText(_hintStringIdentifiers[_hintIndex]);
			}
		}
	}

	private bool _DoHitTest(Camera cam)
	{
		// True only once _pause has run out, the camera looks below the horizon (its forward
		// vector points partly down) and the camera has moved off the exact origin.
		return 0f >= _pause && 0f < Vector3.Dot(cam.transform.forward, Vector3.down) && Vector3.zero != cam.transform.position;
	}

	private bool _ARScreenPosHitTest(Camera cam, Vector3 screenPos, out Vector3 hitPos, out Quaternion hitRot, out string anchorID)
	{
		if (Application.isEditor)
		{
			if (0 >= _editorTicks)
			{
				// Editor placement always lands on the current world origin with no rotation, unscaled
				// like a device hit.
				hitPos = Game.WorldOrigin / Game.WorldScalar;
				hitRot = Quaternion.identity;
				anchorID = "Editor";
				return true;
			}
		}
		else if (_DoHitTest(cam))
		{
			Vector3 viewportPos = cam.ScreenToViewportPoint(screenPos);
			ARPoint point = new ARPoint
			{
				x = viewportPos.x,
				y = viewportPos.y
			};
			// Only existing detected planes are accepted, and each type is tried in order until
			// one hits.
			ARHitTestResultType[] hitTestTypes = new ARHitTestResultType[1] { ARHitTestResultType.ARHitTestResultTypeExistingPlane };
			foreach (ARHitTestResultType hitTest in hitTestTypes)
			{
				if (_AndroidARHitTest(point, hitTest, out hitPos, out hitRot, out anchorID))
				{
					return true;
				}
			}
		}
		hitPos = Vector3.zero;
		hitRot = Quaternion.identity;
		anchorID = null;
		return false;
	}

	private bool _ARHitTest(UnityARSessionNativeInterface ar, ARPoint point, ARHitTestResultType hitTest, out Vector3 hitPos, out Quaternion hitRot, out string anchorID)
	{
		System.Collections.Generic.List<ARHitTestResult> list = ar.HitTest(point, hitTest);
		if (0 < list.Count)
		{
			// Takes the first result only. Its position is multiplied by WorldScalar so it lies in
			// the same scaled space as the world origin.
			ARHitTestResult hitResult = list[0];
			hitPos = UnityARMatrixOps.GetPosition(hitResult.worldTransform) * Game.WorldScalar;
			hitRot = UnityARMatrixOps.GetRotation(hitResult.worldTransform);
			anchorID = hitResult.anchorIdentifier;
			return true;
		}
		hitPos = Vector3.zero;
		hitRot = Quaternion.identity;
		anchorID = null;
		return false;
	}

	private bool _AndroidARHitTest(ARPoint point, ARHitTestResultType hitTest, out Vector3 hitPos, out Quaternion hitRot, out string anchorID)
	{
		// This path reports no anchor identifier; position and rotation come from the Android
		// controller.
		anchorID = string.Empty;
		return GoogleARCore.HelloAR.AndroidARController.Instance.HitPointARTest(point, out hitPos, out hitRot);
	}

	private void _SetState(ARTargetState state)
	{
		Game instance = Game.Instance;
		// Both labels get the same text on every state change, so _ScanObjLabels needs at least
		// two entries.
		_ScanObjLabels[1].text = (_ScanObjLabels[0].text = LocMaster.GetText("STR_AR_SETUP_02"));
		_state = state;
		switch (_state)
		{
		case ARTargetState.Inactive:
			// Leaving a search also stops the scan sound and brings the music back, as placing does.
			if (_scanSFXSource != null && _scanSFXSource.isPlaying)
			{
				_scanSFXSource.Stop();
			}
			JaldaFen.DDAudio.SetMusicVolume((!OptionsPanel.EnableMusic) ? 0f : 0.75f);
			_ScanObject.gameObject.SetActive(false);
			_EditObject.gameObject.SetActive(false);
			_EnableEasyTouch(enable: false);
			instance.arOriginButton.gameObject.SetActive(false);
			instance.lookAroundText.gameObject.SetActive(false);
			instance.hintText.gameObject.SetActive(false);
			instance.resetButton.gameObject.SetActive(false);
			break;
		case ARTargetState.Searching:
		case ARTargetState.SearchingAgain:
			// The looping scan sound is created on the first search and reused afterwards.
			if (_scanSFXSource == null)
			{
				_scanSFXSource = JaldaFen.DDAudio.PlayEffect(_ScanSFX, Vector3.zero, 0.2f, 1f, 4.5f, looping: true);
			}
			else
			{
				_scanSFXSource.Play();
			}
			JaldaFen.DDAudio.SetMusicVolume(0f);
			// Only the first search waits _ScanDelay before the scan animation starts;
			// SearchingAgain starts it at once.
			_ScanObject.BeginScan(Game.Instance.WorldCamera.transform, (_state == ARTargetState.Searching) ? _ScanDelay : 0f);
			_EditObject.gameObject.SetActive(false);
			_EnableEasyTouch(enable: false);
			instance.arOriginButton.gameObject.SetActive(false);
			instance.lookAroundText.gameObject.SetActive(true);
			instance.hintText.gameObject.SetActive(true);
			instance.resetButton.gameObject.SetActive(false);
			break;
		case ARTargetState.Placed:
			if (_scanSFXSource != null && _scanSFXSource.isPlaying)
			{
				_scanSFXSource.Stop();
			}
			JaldaFen.DDAudio.SetMusicVolume((!OptionsPanel.EnableMusic) ? 0f : 0.75f);
			_ScanObject.EndScan();
			_EditObject.gameObject.SetActive(true);
			_EnableEasyTouch(enable: true);
			instance.arOriginButton.gameObject.SetActive(true);
			instance.lookAroundText.gameObject.SetActive(false);
			instance.hintText.gameObject.SetActive(false);
			instance.resetButton.gameObject.SetActive(true);
			if (OptionsPanel.EnableSFX)
			{
				JaldaFen.DDAudio.PlayEffect(instance.arOriginTapSFX, Vector3.zero, 1f, 1f, 0f, looping: false);
			}
			break;
		}
	}

	private void _SetPos(Vector3 pos)
	{
		// Keeps this transform and Game's world origin set to the same value.
		base.transform.position = pos;
		Game.SetWorldOrigin(pos);
	}

	private void _SetScale(float scalar)
	{
		// Only Game's scalar changes; this object's localScale is left as it is.
		Game.WorldScalar = scalar;
	}

	private void _SetRotation(Quaternion rot)
	{
		base.transform.rotation = rot;
		Game.WorldOrientation = rot;
	}

	private void _EnableEasyTouch(bool enable)
	{
		// The _easyTouchEnabled flag makes each branch run once per change, so handlers are never
		// added twice or removed when absent. Picking is limited to the "AR" layer while enabled
		// and set back to "Default" afterwards.
		if (enable && !_easyTouchEnabled)
		{
			_easyTouchEnabled = true;
			EasyTouch.SetEnabled(enable: true);
			EasyTouch.SetEnableAutoSelect(enable: true);
			EasyTouch.Set3DPickableLayer(LayerMask.GetMask("AR"));
			EasyTouch.AddCamera(Game.Instance.WorldCamera, false);
			EasyTouch.On_TouchDown += _TouchHandler;
			EasyTouch.On_TouchUp += _ReleaseHandler;
			EasyTouch.On_SimpleTap += _TapHandler;
			EasyTouch.On_DragStart += _DragStartHandler;
			EasyTouch.On_Drag += _DragHandler;
			EasyTouch.On_DragEnd += _DragEndHandler;
			EasyTouch.On_Twist += _TwistHandler;
			EasyTouch.On_TwistEnd += _TwistEndHandler;
			EasyTouch.On_Pinch += _PinchHandler;
			EasyTouch.On_PinchEnd += _PinchEndHandler;
		}
		if (!enable && _easyTouchEnabled)
		{
			_easyTouchEnabled = false;
			EasyTouch.SetEnabled(enable: false);
			EasyTouch.SetEnableAutoSelect(enable: false);
			EasyTouch.Set3DPickableLayer(LayerMask.GetMask("Default"));
			EasyTouch.RemoveCamera(Game.Instance.WorldCamera);
			EasyTouch.On_TouchDown -= _TouchHandler;
			EasyTouch.On_TouchUp -= _ReleaseHandler;
			EasyTouch.On_SimpleTap -= _TapHandler;
			EasyTouch.On_DragStart -= _DragStartHandler;
			EasyTouch.On_Drag -= _DragHandler;
			EasyTouch.On_DragEnd -= _DragEndHandler;
			EasyTouch.On_Twist -= _TwistHandler;
			EasyTouch.On_TwistEnd -= _TwistEndHandler;
			EasyTouch.On_Pinch -= _PinchHandler;
			EasyTouch.On_PinchEnd -= _PinchEndHandler;
		}
	}

	private void _DoTouchInput(Vector2 touchPos, bool reposition)
	{
		Camera worldCamera = Game.Instance.WorldCamera;
		Vector3 hitPos = Vector3.zero;
		Quaternion hitRot = Quaternion.identity;
		// With no hit, state and position stay unchanged for this frame.
		if (!_ARScreenPosHitTest(worldCamera, touchPos, out hitPos, out hitRot, out _anchorID))
		{
			return;
		}
		if (_state == ARTargetState.Searching || _state == ARTargetState.SearchingAgain)
		{
			// Only the camera's yaw is kept, so the placed world stays level.
			float y = worldCamera.transform.eulerAngles.y;
			Quaternion rot = Quaternion.Euler(0f, y, 0f);
			_SetRotation(rot);
			_SizeToScreen(worldCamera, hitPos);
			_SetState(ARTargetState.Placed);
			return;
		}
		// Height always comes from the hit; with reposition false, the x and z of the current
		// origin are kept. The result is multiplied by WorldScalar to match the space the origin
		// is stored in.
		Vector3 pos = (reposition ? hitPos : Game.WorldOrigin);
		pos.y = hitPos.y;
		_SetPos(pos * Game.WorldScalar);
	}

	private void _SizeToScreen(Camera arCam, Vector3 hitPos)
	{
		// Any model name without "iPad" counts as a handset, and handsets in landscape use half
		// their blueprint fraction.
		bool isHandset = !SystemInfo.deviceModel.Contains("iPad");
		bool isPortrait = Screen.width < Screen.height;
		float blueprintSize = (isHandset ? _BlueprintSizeHandset : _BlueprintSizeTablet);
		if (isHandset && !isPortrait)
		{
			blueprintSize *= 0.5f;
		}
		float magnitude = (arCam.transform.position - hitPos).magnitude;
		// This is the height of the camera view at the hit distance. With a 60° field of view at 1
		// unit, it is 2·tan(30°)·1 ≈ 1.155.
		float visibleHeight = 2f * Mathf.Tan(0.5f * arCam.fieldOfView * Mathf.Deg2Rad) * magnitude;
		visibleHeight *= blueprintSize;
		float visibleWidth = visibleHeight * arCam.aspect;
		float width = _Blueprint.GetWidth();
		float height = _Blueprint.GetHeight();
		// Portrait fits the blueprint width to the view; landscape fits its height. Continuing the
		// example on a portrait handset with aspect 0.5625, the visible width is about 0.65, so a
		// blueprint 20 wide gives a scale near 30.8.
		float scale = (isPortrait ? (width / visibleWidth) : (height / visibleHeight));
		_SetScale(scale);
		_SetPos(hitPos * scale);
	}

	private void _TouchHandler(Gesture gesture)
	{
		// Only the first finger on a picked object presses the blueprint, and only while it is
		// shown; any release clears it.
		if (null != gesture.pickedObject && gesture.fingerIndex == 0 && _Blueprint.gameObject.activeSelf)
		{
			_Blueprint.pressed = true;
		}
	}

	private void _ReleaseHandler(Gesture gesture)
	{
		_Blueprint.pressed = false;
	}

	private void _TapHandler(Gesture gesture)
	{
		if (_state == ARTargetState.Placed)
		{
			_Blueprint.pressed = true;
		}
	}

	private void _DragStartHandler(Gesture gesture)
	{
	}

	private void _DragHandler(Gesture gesture)
	{
		if (_state == ARTargetState.Placed && gesture.fingerIndex == 0)
		{
			Camera worldCamera = Game.Instance.WorldCamera;
			// Projects the current world position to the screen, adds the finger's movement and
			// hit-tests there, so the world follows the finger across the plane.
			Vector2 touchPos = worldCamera.WorldToScreenPoint(base.transform.position);
			touchPos += gesture.deltaPosition;
			_DoTouchInput(touchPos, reposition: true);
		}
	}

	private void _DragEndHandler(Gesture gesture)
	{
	}

	private void _TwistHandler(Gesture gesture)
	{
		if (_state == ARTargetState.Placed)
		{
			Quaternion rotation = base.transform.rotation;
			rotation *= Quaternion.Euler(0f, -gesture.twistAngle, 0f);
			base.transform.rotation = rotation;
			Game.SetWorldOrientation(rotation);
		}
	}

	private void _TwistEndHandler(Gesture gesture)
	{
	}

	private void _PinchHandler(Gesture gesture)
	{
		if (_state == ARTargetState.Placed)
		{
			Camera worldCamera = Game.Instance.WorldCamera;
			Vector2 touchPos = worldCamera.WorldToScreenPoint(base.transform.position);
			// Grows or shrinks by a small per-frame factor: a deltaPinch of 50 over 0.016 s gives
			// 1 − 0.08 = 0.92. Re-hit-testing at the origin's screen point then re-places the
			// origin in the new scaled space.
			float scaleFactor = 1f - gesture.deltaPinch * Time.deltaTime * 0.1f;
			_SetScale(Game.WorldScalar * scaleFactor);
			_DoTouchInput(touchPos, reposition: true);
		}
	}

	private void _PinchEndHandler(Gesture gesture)
	{
	}
}
