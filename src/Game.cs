/*
 * Runs the app's flow as a scene singleton: boot, AR board placement, mode selection, the search
 * for a match, and the match itself, tracked in a small state enum. Start picks one world camera,
 * loads level and mission assets, then enters AR setup or mode selection. A mode choice goes
 * HideModeSelection, then Multiplayer.FindMatch, then _MultiplayerDelegate, then
 * _HideModeSelection, which sets the static mode flags and enters Search. NewMatch builds the
 * Match and enters Match, and QuitMatch returns to mode selection. Update and FixedUpdate drive
 * the back key, the fixed-point clock and per-tick updates of tanks, obstacles and item drops,
 * while the world origin, rotation and scale are exposed as statics over _rootTransform and
 * arManager.
 */
using JaldaFen;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class Game : MonoBehaviour
{
	public enum GameMode
	{
		SinglePlayer = 0,
		HotSeat,
		MultiPlayer
	};

	public const float AUDIO_DISTANCE_MODIFIER = 5;

	// These two constants defined Camera Player1 and Camera Player 2 positions.
	public const float CAMERA_OFFSET_DISTANCE = 20f;
	public const float CAMERA_SELECTION_OFFSET = 14f;

	// JaldaFen: Game: decoupling for separate game/presentation layers.
	private static readonly Quaternion PLAYER_TWO_BOARD_ROTATION = Quaternion.Euler(0f, 180f, 0f);

	/// <summary>
	/// _SetState also records _prevState, which ChooseAROrigin reads to decide where to go after
	/// the AR board is placed.
	/// </summary>
	private enum State
	{
		Boot,
		ARSetup,
		ModeSelect,
		Search,
		Match
	}

    private static Game __instance = null;

    private Match _currentMatch = null;

    public const float DEFAULT_DPI = 326;
    public const int DEFAULT_REMAINING_USES = 10;

    public WorldUI _worldScreen;
    [SerializeField]
    private ArmyUI _armyScreen;

    private Camera _worldCamera;
    /// <summary>
    /// Read in Start from whichever camera was chosen, before AR setup narrows it, so
    /// _SetupCamerasForAR(false) can restore the full mask.
    /// </summary>
    private int _worldCameraCullMask = -1;

    private GameCamera _gameCamera;
    private float _cameraFOV = PlayerInput.DEFAULT_FOV;

    /// <summary>
    /// The tick is 1/30 s, so the scalar is (1/30)/(1/60) = 2 and its inverse is 0.5, which relates
    /// a 30 Hz step to a 60 Hz one.
    /// </summary>
    private static Fixed __fixedTickTime = Fixed.One / new Fixed(30);
    private static Fixed __fixedTickScalar = __fixedTickTime / (Fixed.One / new Fixed(60));
    private static Fixed __fixedTickScalarInv = Fixed.One / __fixedTickScalar;
    private static Fixed __fixedTime = Fixed.Zero;

    //JaldaFen: implicit resource loading from resources folder would be harder to play around with in inspector than just dragging the resources in
    // but editor scripting would suffice to recreate this. for now nah.
    [HideInInspector]
    public TextAsset[] levelAssets;

    [HideInInspector]
    public MissionAsset[] missionAssets;

    private float _worldNoBorderScalar = 1f;

    public static Game Instance
	{
		// Unity's overloaded == treats a destroyed component as null, so a stale reference also
		// triggers a fresh scene search; the result is null when no Game exists, which Exists
		// relies on.
		get
		{
			// Check for old Game instance.
			if (null == __instance)
			{
				// Search for and return a new one.
				__instance = FindObjectOfType<Game>();
			}
			return __instance;
		}
	}

	public static bool Exists
	{
		get
		{
			return null != Instance;
		}
	}

    public Match CurrentMatch
    {
        get { return _currentMatch; }
    }

	private State _state;
	private State _prevState;
	private string _modeString;
	private int _modeMission;
	private bool _menuOpen;

	public static Transform rootTransform
	{
		get { return Instance._rootTransform; }
	}

	public Camera WorldCamera { get { return _worldCamera; } }
	public float CameraFOVTarget { get { return _cameraFOV; } set { _cameraFOV = value; } }

	public static Vector3 WorldOrigin
	{
		get
		{
			return Instance._rootTransform.position;
		}

		set
		{
			SetWorldOrigin(value);
		}
	}

	public static float WorldScalar
	{
		get
		{
			// Scale lives in arManager.Scalar, not in _rootTransform, so reads and writes both go
			// through the AR camera manager.
			return Instance.arManager.Scalar;
		}

		set
		{
			SetWorldScalar(value);
		}
	}

	public static Quaternion WorldOrientation
	{
		get
		{
			return Instance._rootTransform.rotation;
		}

		set
		{
			SetWorldOrientation(value);
		}
	}

	public static float WorldNoBorderScalar { get { return Instance._worldNoBorderScalar; } }

	public static Fixed FixedTickTime { get { return __fixedTickTime; } }
	public static Fixed FixedTime { get { return __fixedTime; } }

	public static Fixed FixedTickScalar { get { return __fixedTickScalar; } }
	public static Fixed FixedTickScalarInv { get { return __fixedTickScalarInv; } }

	/// <summary>
	/// Set together by _HideModeSelection and AI_Emergency; being static, they keep their values
	/// across matches until the next mode choice.
	/// </summary>
	public static bool MULTI_MODE = false;
	public static bool AI_MODE = false;
	public static bool MISSION_MODE = false;
	public static bool TUTORIAL_MODE = false;
	
	[Header("GAME_FLAGS")]
	public bool AR_MODE = true;
	public bool DESYNC_TEST = false;

	// Debug flags
	[SerializeField, Header("DEBUG_FLAGS")]
	public JaldaFen.ExtensionMethods.LogGroup LogGroup;

	//game cameras
	[Space]
	public Camera NormalWorldCam;
	public Camera ARWorldCam;
	public Camera ARAndroidWorldCam;

	// UI canvas
	[Space]
	public Camera UICam;
	public Canvas UICanvas;
	public GameObject UI2D;
	public GameObject AR2D;

	public UnityARCameraManager arManager;
	[SerializeField]
	private ARTarget _ARTarget;

	[SerializeField]
	private UnityEngine.Light _Light;

	// Which arena to load
	public TextAsset firstLevel;
	public TextAsset firingRangeLevel;
	public TextAsset testLevel;
	public Match.Season testSeason = Match.Season.Random;

	public ProfileCard playerProfileCard;

	public Sprite bluePlayerProfileImage;
	public Sprite redPlayerProfileImage;

	public float cameraSmooth = 2f;

	public int iap_minCount = 9;

	public static Vector3 ANDROID_AR_DEBUG = Vector3.zero;
	public static Vector3 ANDROID_HIT_DEBUG = Vector3.zero;

	[SerializeField]
	private Transform _rootTransform;
	public Tank[] playerTanks;
	public Tank[] enemyTanks;
	public Tank[] rangeTanks;
    public GameObject PlayerTanksParent;
    public GameObject EnemyTanksParent;
    public GameObject RangeTanksParent;

	[SerializeField]
	private bool _PlayerTwoIsRed = true;

	[SerializeField]
	private GameObject _Ground;

	public Color playerColor = UnityEngine.Color.blue;
	public Color enemyColor = UnityEngine.Color.red;
	public static Color missionColor = UnityEngine.Color.magenta;

	public static bool PlayerTwoIsRed { get { return Instance._PlayerTwoIsRed; } }
	public static int MapSizeX { get { return Instance._MapSizeX; } }
	public static int MapSizeZ { get { return Instance._MapSizeZ; } }

	[SerializeField]
	private int _MapSizeX = 9;

	[SerializeField]
	private int _MapSizeZ = 12;

	//UI //
	public RectTransform ModeSelectScreen;

	public RectTransform SettingsButton;
	public RectTransform ModeList;
	public RectTransform WeeklyRules;
	[HideInInspector]
	public int RandomMapIndex;
	public WorldUI WorldScreen { get { return _worldScreen; } }

	public RectTransform arOriginButton;
	public TextMeshProUGUI lookAroundText;
	public TextMeshProUGUI hintText;
	public RectTransform resetButton;
	public SFXGroup arOriginTapSFX;
	public SFXGroup arResetTapSFX;
	public SFXGroup modeSelectSFX;
	public RectTransform camRecordButton;
	public Button aiEmergencyButton;
	public WelcomeScreen_AR welcomeScreen;

	public SFXGroup menuMusic;
	public SFXGroup gameMusic;

	[HideInInspector]
	public Sprite[] armySprites;
	public Sprite[] aiArmySprites;

	public Sprite missionInfoIcon;

	public MissionScreen missionScreen;
	[HideInInspector]
	public int missionNum;

	public SettingsScreen settingsScreen;
	public MedalScreen medalScreen;
	public RulesPanel rulesPanel;

	private Vector2 _savedModeSelectScreenPos;

	[HideInInspector]
	public MNPopup _quitDialog;

	/// <summary>
	/// Player input is accepted only while the state is Match, so AR setup, menus and the search
	/// all block it.
	/// </summary>
	public static bool DoPlayerInput { get { return State.Match == Instance._state; } }

	public Material translucencyOverrideMat;

	/// <summary>
	/// Converts a touch from screen pixels into canvas units with y measured from the top, then
	/// rejects it if it lies in the rectangle from the canvas top-left corner to the settings
	/// button's far corner. The math treats the button's anchoredPosition as an offset from the
	/// top-left, with y going negative downward. Example: on a 1000x2000 screen with a 750x1500
	/// canvas, a touch at (100, 1900) maps to (75, 75). A button at (20, -20) sized 80x80 reaches
	/// (100, 100), so the touch returns false.
	/// </summary>
	public static bool TouchInSafeArea(Vector2 touchPos)
	{
		Game game = Game.Instance;
		RectTransform canvasRect = game.UICanvas.rectTransform();

		float x = touchPos.x / Screen.width * canvasRect.sizeDelta.x; // xPosInPixels * ( width_reference_of_Canvas_Scaler / PhysicalScreenWidth )
		float y = canvasRect.sizeDelta.y - touchPos.y / Screen.height * canvasRect.sizeDelta.y;

		RectTransform settingsButtonRect = game.SettingsButton;
		float settingsRight = settingsButtonRect.anchoredPosition.x + settingsButtonRect.sizeDelta.x;
		float settingsBottom = -settingsButtonRect.anchoredPosition.y + settingsButtonRect.sizeDelta.y;

		if (x <= settingsRight && y <= settingsBottom)
		{
			return false;
		}
		return true;
	}



	private float deltaTime;
	private float fixedDeltaTime;
	private bool _escapeInSettings;

	/// <summary>
	/// Returns a clockwise bearing from +y in degrees, from 0 up to but not including 360. Atan2(x,
	/// y) gives a negative angle when x &lt; 0, and 360 is added to it: (1,0) gives 90, (0,-1)
	/// gives 180, (-1,0) gives -90 + 360 = 270.
	/// </summary>
	public static float VecAngle(Vector2 p_vector2)
	{
		if (p_vector2.x < 0)
		{
			return 360 - (Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg * -1);
		}
		else
		{
			return Mathf.Atan2(p_vector2.x, p_vector2.y) * Mathf.Rad2Deg;
		}
	}

	public static bool MenuIsOpen
	{
		get { return Instance._menuOpen; }
		set { Instance._menuOpen = value; }
	}

    private void _EnableObjectsForARTarget(bool enable)
    {
    }

	/// <summary>
	/// The order matters here. All three world cameras and their AudioListeners are switched off
	/// before the chosen one is switched on, leaving one listener active. The cull mask is saved
	/// before _ARSetupStart changes it. levelAssets is loaded before ShowModeSelection, which
	/// indexes into it.
	/// </summary>
	void Start()
	{
		LocMaster.Init(Resources.Load<TextAsset>("SmashTanks!_LOC"));

		OptionsPanel.GetStoredValues();

		rulesPanel.UpdateWeeklyRules();

		// create object pools for items and obstacles
		ObstacleManager.CreateObstaclePools();

		UnityEngine.Object[] armyAssets = Resources.LoadAll("TeamBadges/", typeof(Sprite));
		armySprites = new Sprite[armyAssets.Length];
		for (int i = 0; i < armySprites.Length; i++)
		{
			armySprites[i] =  (Sprite)armyAssets[i];
		}

		// With no test level assigned, RAND_ENV is set and environments are chosen at random.
		RulesPanel.RAND_ENV = testLevel == null;

		Application.targetFrameRate = 60;

		NormalWorldCam.enabled = false;
		NormalWorldCam.gameObject.SetActive(false);
		NormalWorldCam.GetComponent<AudioListener>().enabled = false;

		ARWorldCam.enabled = false;
		ARWorldCam.gameObject.SetActive(false);
		ARWorldCam.GetComponent<AudioListener>().enabled = false;

		ARAndroidWorldCam.enabled = false;
		ARAndroidWorldCam.gameObject.SetActive(false);
		ARAndroidWorldCam.GetComponent<AudioListener>().enabled = false;

		_gameCamera = NormalWorldCam.GetComponent<GameCamera>();
		_gameCamera.Init(this);

		// AR mode picks the Android AR camera on Android and the other AR camera elsewhere;
		// without AR, the normal camera is used.
		_worldCamera = AR_MODE ? (Application.platform == RuntimePlatform.Android ? ARAndroidWorldCam : ARWorldCam) : NormalWorldCam;

		_worldCamera.enabled = true;
		_worldCamera.gameObject.SetActive(true);
		_worldCamera.GetComponent<AudioListener>().enabled = true;

		_worldCameraCullMask = _worldCamera.cullingMask;

		_originalShadowDistance = QualitySettings.shadowDistance;
		_originalShadowBias = _Light.shadowBias;

		_ResetWorldScale();

		if (AR_MODE)
		{
			// From here on arManager calls _OnARCamUpdate to keep the shadow distance fitted to
			// the board.
			arManager.SetUpdateDelegate(_OnARCamUpdate);
            _ARSetupStart();
		} else
		{
			_ARTarget.gameObject.SetActive(false);
		}

		levelAssets = Resources.LoadAll<TextAsset>("LevelAssets");
		missionAssets = Resources.LoadAll<MissionAsset>("MissionAssets");
		foreach (MissionAsset missionAsset in missionAssets)
			missionAsset.Reset();

		_savedModeSelectScreenPos = ModeSelectScreen.anchoredPosition;
		ModeSelectScreen.gameObject.SetActive(false);

        m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
        if (!AR_MODE)
		{
			ShowModeSelection();
		} else
		{
			welcomeScreen.Init();
		}
    }

	/// <summary>
	/// Repeating the current state is ignored so _prevState is not overwritten; for example,
	/// ModeSelect then ARSetup then ARSetup again leaves _prevState as ModeSelect.
	/// </summary>
	private void _SetState(State state)
	{
		if (state != _state)
		{
			_prevState = _state;
			_state = state;
		}
	}

	public void ShareLULZ()
	{
	}

	void _OnSharedLULZ()
	{
		if (_state == State.Match)
		{
		}
	}

	/// <summary>
	/// Returns every level asset whose name matches an entry, in the order of mapStrings. A
	/// repeated name appears repeatedly, unknown names are dropped, and an empty list yields an
	/// empty array; picking among the results is left to the caller.
	/// </summary>
	public TextAsset[] GetRandoMapFromPool(List<string> mapStrings)
	{
		List<TextAsset> possibleMaps = new List<TextAsset>();

		for (int i = 0; i < mapStrings.Count; i++)
		{
			for (int j = 0; j < levelAssets.Length; j++)
			{
				if (mapStrings[i] == levelAssets[j].name)
				{
					possibleMaps.Add(levelAssets[j]);
				}
			}
		}

		return possibleMaps.ToArray();
	}

	public void PurchaseGame()
	{
		PlayerPrefs.SetInt("ShowPurchase", 0);
		InternalAlert.ClosePurchaseAlert();
	}

	public void RestorePurchases()
	{
		InternalAlert.ClosePurchaseAlert();
	}

	/// <summary>
	/// In AR, the world camera renders only the "AR" layer and the AR overlay replaces the 2D UI;
	/// leaving AR restores the mask saved in Start.
	/// </summary>
	private void _SetupCamerasForAR(bool doAR)
	{
		if (doAR)
		{
			WorldCamera.cullingMask = 1 << LayerMask.NameToLayer("AR");
			AR2D.SetActive(true);
			UI2D.SetActive(false);
		}
		else
		{
			WorldCamera.cullingMask = _worldCameraCullMask;
			AR2D.SetActive(false);
			UI2D.SetActive(true);
		}
	}

	private void _ARSetupStart()
	{
		_SetupCamerasForAR(true);
		_ARTarget.Search();
		_SetState(State.ARSetup);
	}

	private void _ARSetupStop()
	{
		_SetupCamerasForAR(false);
		_ARTarget.Deactivate();
	}

	/// <summary>
	/// The world scale goes back to 1 before the AR manager and target are reset, so the search for
	/// a new origin starts at default size.
	/// </summary>
	private void _ARSetupReset()
	{
		_ResetWorldScale();
		_SetupCamerasForAR(true);
		arManager.Reset();
		_ARTarget.Reset();
		_SetState(State.ARSetup);
	}

	private void _ARSetupShow()
	{
		_SetupCamerasForAR(true);
		_ARTarget.Show();
		_SetState(State.ARSetup);
	}

	/// <summary>
	/// Hides the button and switches the static flags to a local AI game without going back through
	/// mode selection.
	/// </summary>
	public void AI_Emergency()
	{
		aiEmergencyButton.gameObject.SetActive(false);
		MULTI_MODE = false;
		AI_MODE = true;
	}

	/// <summary>
	/// Sets the firing-range debug flags, then takes the ordinary HotSeat path, including the
	/// FindMatch call.
	/// </summary>
	public void LoadFiringRange()
	{
		DebugPanel.MANUAL_ORDER = true;
		DebugPanel.FIRING_RANGE = true;
		HideModeSelection("HotSeat");
	}

	/// <summary>
	/// generateObstacles is false when the board built earlier should stay, such as after
	/// re-placing the AR origin from mode selection.
	/// </summary>
	public void ShowModeSelection(bool generateObstacles = true)
	{
		SettingsButton.gameObject.SetActive(true);

		if (SettingsScreen.IsShowing)
		{
			FindObjectOfType<SettingsScreen>().ToggleSettings();
		}

		if (generateObstacles)
		{
			// Seeded from the clock ticks truncated to int, so the menu board differs per launch
			// unless testLevel forces a map.
			Randoom randoom = new Randoom((int)System.DateTime.UtcNow.Ticks);
			TextAsset mapData = testLevel != null ? testLevel : levelAssets[randoom.Next(0, levelAssets.Length, "Game:ShowModeSelection")];
			string[,] mapGrid = CSVReader.SplitCsvGrid(mapData.text);

			// create obstacles
			EnviromentColorMapping.SetSeason(Match.Season.Summer);
			ObstacleManager.InitObstacles(mapGrid, randoom, 0.1f);

			// Player tanks start their intro within the first half second and enemy tanks within
			// the next, so the two sides arrive in turn.
			foreach (Tank t in playerTanks)
			{
				t.IntroAnim(UnityEngine.Random.Range(0f, 0.5f));
			}

			foreach (Tank t in enemyTanks)
			{
				t.IntroAnim(UnityEngine.Random.Range(0.5f, 1f));
			}
		}

		// Music starts only when the menu track is not already playing, so returning to this
		// screen does not restart it.
		if (!DDAudio.MusicPlaying(menuMusic.clip)) DDAudio.PlayMusic(menuMusic.clip, 0);

		if (AR_MODE)
		{
			welcomeScreen.ShowScreen();
		}


		// Places the screen one screen height below view and tweens it up to the position saved in
		// Start.
		ModeSelectScreen.anchoredPosition = new Vector2(0, -UnityEngine.Screen.height);
		JaldaFen.DDTween.TweenPosition(ModeSelectScreen, JaldaFen.DDTween.EaseType.EaseInBack, 0.75f, _savedModeSelectScreenPos);

		ModeList.gameObject.SetActive(true);
		WeeklyRules.gameObject.SetActive(true);

		// Once set, ChooseAROrigin coming from Boot goes to mode selection instead of routing to
		// Missions.
		PlayerPrefs.SetInt("ShownTutorial", 1);

		_SetState(State.ModeSelect);
	}

	public void HideModeSelection(string mode)
	{
		HideModeSelection(mode, 0);
	}

	/// <summary>
	/// The mode and mission are kept in fields because the FindMatch callback receives only a
	/// success flag. Only "MultiPlayer" asks for a networked search.
	/// </summary>
	public void HideModeSelection(string mode, int selectedMissionNum)
	{
		_modeString = mode;
		_modeMission = selectedMissionNum;
        Multiplayer.FindMatch("MultiPlayer" == _modeString, _MultiplayerDelegate);
    }

	/// <summary>
	/// Applies the stored choice only on success and clears it in both cases, so a later callback
	/// cannot act on an old selection.
	/// </summary>
	private void _MultiplayerDelegate(bool success)
	{
		if (success)
		{
            _HideModeSelection(_modeString, _modeMission);
        }
		
		_modeString = null;
		_modeMission = 0;
	}

    private void _HideModeSelection(string mode, int selectedMissionNum = 0)
    {
		if(AR_MODE)
		{
			welcomeScreen.HideScreen();
		}

		UIFeedback.SFX(true);
		
		ModeSelectScreen.anchoredPosition = _savedModeSelectScreenPos;
		JaldaFen.DDTween.TweenPosition(ModeSelectScreen, JaldaFen.DDTween.EaseType.EaseOutBack, 0.5f, new Vector2(0, -UnityEngine.Screen.height));

        // Mission and tutorial flags are cleared before the switch. An unrecognised mode string
        // leaves AI_MODE and MULTI_MODE as they were.
        MISSION_MODE = false;
		TUTORIAL_MODE = false;

        switch (mode)
		{
			case "SinglePlayer":
				AI_MODE = true;
				MULTI_MODE = false;
				break;
			case "MultiPlayer":
				AI_MODE = false;
				MULTI_MODE = true;
				break;
			case "HotSeat":
				AI_MODE = false;
				MULTI_MODE = false;
				break;
			case "Missions":
				missionNum = selectedMissionNum;
				MULTI_MODE = false;
				AI_MODE = true;
				MISSION_MODE = true;
				TUTORIAL_MODE = true;
				break;
		}

		_SetState(State.Search);
	}

	public void ShowMissionScreen()
	{
		HideModeSelection("Missions", 0);
	}

	public void ShowMedalScreen()
	{
		medalScreen.ShowScreen();
	}

	public void ChooseArmy(string army)
	{
		PlayerPrefs.SetString("Army", army);
		_armyScreen.HideScreen();
	}

	/// <summary>
	/// Where to go after placement depends on the state before AR setup. From Boot, a first run
	/// without ShownTutorial goes to Missions, otherwise to mode selection with a fresh board. From
	/// ARSetup or ModeSelect, mode selection opens on the existing board. Any other state is
	/// restored directly, bypassing _SetState so _prevState is not touched.
	/// </summary>
	public void ChooseAROrigin()
	{
		UIFeedback.SFX(true);
		SettingsButton.gameObject.SetActive(true);
        _ARSetupStop();
        switch (_prevState)
		{
			case State.Boot:
				if (PlayerPrefs.GetInt("ShownTutorial", 0) == 0) HideModeSelection("Missions");
				else ShowModeSelection();
				break;
			case State.ARSetup:
			case State.ModeSelect:
				ShowModeSelection(false);
				break;
			default:
				_state = _prevState;
				break;
		}
	}

    public void ShowAR()
    {
        UIFeedback.SFX(false);
        SettingsButton.gameObject.SetActive(false);
		_ARSetupShow();
    }

    public void ResetAR()
    {
        UIFeedback.SFX(false);
        SettingsButton.gameObject.SetActive(false);
        _ARSetupReset();
    }

    public static void SetWorldOrigin(Vector3 origin)
	{
		Instance._rootTransform.position = origin;
	}

	/// <summary>
	/// baseRot is kept so NewMatch can combine it with the player-two turn.
	/// </summary>
	public static void SetWorldOrientation(Quaternion orientation)
	{
		Instance.baseRot = orientation;
		Instance._rootTransform.localRotation = orientation;
	}

	public static void SetWorldScalar(float scalar)
	{
		Instance.arManager.Scalar = scalar;
    }

	public static void ResetWorldScale()
	{
		Instance._ResetWorldScale();
    }

	private void _ResetWorldScale()
	{
		SetWorldScalar(1);
	}

	private Quaternion baseRot = Quaternion.identity;
	private float _originalShadowDistance = 100f;
	private float _originalShadowBias = 0.33f;

	/// <summary>
	/// Sets the shadow distance to the camera's distance from the root plus _MapSizeZ + 1, since
	/// the far edge lies on the same line; a camera 10 units away with a map depth of 12 gives 10 +
	/// 13 = 23.
	/// </summary>
	private void _OnARCamUpdate(Camera arCam)
	{
		Vector3 dirToTable = (_rootTransform.position - arCam.transform.position).normalized;
		Vector3 tableFarEdge = _rootTransform.position + (dirToTable * (_MapSizeZ + 1));
		float dist = (tableFarEdge - arCam.transform.position).magnitude;
		QualitySettings.shadowDistance = dist;
	}

	void Update()
	{
		//JaldaFen: get back button to work as menu shortcut / prevent accidental quit. currently probably breaks touch focused UI sequences.
		if (Input.GetKeyUp(KeyCode.Escape) && !SettingsScreen.IsShowing && _currentMatch == null && !_menuOpen && (!_escapeInSettings || Input.GetKeyDown(KeyCode.Escape)))
		{
			if(_quitDialog == null)
			{
				// The quit popup is built once and reused; dismissing it counts as choosing No.
				_quitDialog = new MNPopup("", LocMaster.GetText("EXIT_CONFIRMATION"));
				_quitDialog.AddAction(LocMaster.GetText("CONFIRM_YES"), DialogYes);
				_quitDialog.AddAction(LocMaster.GetText("CONFIRM_NO"), DialogNo);
				_quitDialog.AddDismissListener(DialogNo);
			}

			_quitDialog.Show();
		}
		// KeyDown handles the back key while a match or settings is showing. It notes whether the
		// press found settings open, so with the key release check above one press never both
		// toggles settings and opens the quit popup.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			_escapeInSettings = SettingsScreen.IsShowing;
			if(SettingsScreen.IsShowing)
			{
				if(SettingsScreen.ShowingSubPanel)
				{
					// Back from a settings sub-panel returns to the category list instead of
					// closing settings.
					settingsScreen.ShowCategoryPanel();
				}
				else if(_currentMatch != null)
				{
					settingsScreen.ToggleSettings();
				}
				else
				{
					settingsScreen.ToggleSettings();
				}
			}
			else if (_currentMatch != null)
			{
				settingsScreen.ToggleSettings();
			}
			else if(!_menuOpen && _state == State.ARSetup)
			{
				// Outside menus during AR setup, the back key restarts the board placement.
				_ARSetupReset();
			}
		}

		ANDROID_AR_DEBUG = WorldCamera.transform.position;
		IxvoFen.UpdateSleep();
		DDAudio.UpdateMusic();

		// A running average of frame time: each frame moves it 10% toward the new value, so 0.016
		// followed by a 0.033 frame gives about 0.0177.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

		// Tanks update only once the match has reached RoundStarting or a later state in the
		// MatchState order.
		if (_currentMatch != null && _currentMatch.CurrentState >= Match.MatchState.RoundStarting)
		{
			_currentMatch.UpdateTanks();
		}
	}

	void FixedUpdate()
	{
		fixedDeltaTime += (Time.fixedDeltaTime - fixedDeltaTime) * 0.1f;
		// The fixed clock advances by the constant 1/30 on each call regardless of
		// Time.fixedDeltaTime, so its value depends only on the number of fixed steps.
		__fixedTime += __fixedTickTime;

		// Obstacles and item drops tick from the start of a match, including before RoundStarting
		// is reached.
		if (_currentMatch != null)
		{
			ObstacleManager.FixedUpdateObstacles();
			ItemDropManager.FixedUpdateItemDrops();

			if (_currentMatch.CurrentState >= Match.MatchState.RoundStarting)
			{
				_currentMatch.FixedUpdateTanks();
			}
		}
	}

	public void NewMatch(bool isNetworkMatch, bool isFirst, int seed, bool isMission, string opponentDeviceName, NetMessage.RecievedMessage rulesMessage)
	{
		SetWorldOrigin(_rootTransform.position);
		// The first player keeps baseRot; the other device adds the half turn.
		_rootTransform.rotation = baseRot * (isFirst ? Quaternion.identity : PLAYER_TWO_BOARD_ROTATION);

		_currentMatch = new Match(isNetworkMatch, isFirst, seed, isMission, rulesMessage, missionAssets, levelAssets, firstLevel, testLevel, testSeason);

        // The enemy index is redrawn until it differs from the player's, which needs at least two
        // army sprites or the loop never ends. The first player takes the first draw and the other
        // device the second, and each gives the opponent the remaining one.
        int playerArmySpriteIndex = _currentMatch.random.Next(0, Instance.armySprites.Length, "Game.NewMatch : playerArmySpriteIndex =");
        int enemyArmySpriteIndex = playerArmySpriteIndex;
		while (enemyArmySpriteIndex == playerArmySpriteIndex)
		{
            enemyArmySpriteIndex = _currentMatch.random.Next(0, Instance.armySprites.Length, "Game.NewMatch : enemyArmySpriteIndex =");
		}

        // "Player 1" is used only for hot seat, where both players share one device; other modes
        // use the device name.
        _currentMatch.SetPlayerDetails(!MULTI_MODE && !AI_MODE ? "Player 1" : SystemInfo.deviceName, isFirst ? playerArmySpriteIndex : enemyArmySpriteIndex);
		_currentMatch.SetEnemyDetails(opponentDeviceName, !isFirst ? playerArmySpriteIndex : enemyArmySpriteIndex);
		_currentMatch.SetMatchState(Match.MatchState.Initialising);

		_SetState(State.Match);
	}

	/// <summary>
	/// Disconnects from any peer first. With a match running, it sets the match to Exiting and
	/// builds a new menu board; without one, the current board is kept.
	/// </summary>
	public void QuitMatch()
	{
		JaldaFen.ZALRETRO.ZALRETRO.DisconnectFromPeer();
		if (_currentMatch != null)
		{
			_currentMatch.SetMatchState(Match.MatchState.Exiting);
			_currentMatch = null;

            ShowModeSelection();
		}
		else
		{
			ShowModeSelection(false);
		}
	}

	//Hard coded audio dampening as i am short of time
	static public Vector3 AdjustAudioPosition(Vector3 position){
		// Scales positions down by 5 for audio, so (10, 0, 5) becomes (2, 0, 1).
		return position / AUDIO_DISTANCE_MODIFIER;
	}

	/// <summary>
	/// Destroys the whole GameObject of each mine, missile, mortar and item drop found.
	/// </summary>
	public static void ClearItems()
	{
		List<MonoBehaviour> items = new List<MonoBehaviour>();
		items.AddRange(FindObjectsOfType<DumbMine>());
		items.AddRange(FindObjectsOfType<HailfireMissile>());
		items.AddRange(FindObjectsOfType<Mortar>());
		items.AddRange(FindObjectsOfType<ItemDrop>());

		foreach (MonoBehaviour item in items)
		{
			Destroy(item.gameObject);
		}
	}

	public static void ClearDebris()
	{
		List<GameObject> debris = new List<GameObject>();
		debris.AddRange(GameObject.FindGameObjectsWithTag("BodyPart"));
		debris.AddRange(GameObject.FindGameObjectsWithTag("Turret"));

		foreach (GameObject part in debris)
		{
			Destroy(part);
		}
	}

	/// <summary>
	/// Figures out if the passed in map is actually a map that came
	/// from the list of possible maps. Returns an index into the
	/// maps array or -1 if no match was found
	/// </summary>
	public int GetMapIndex(TextAsset map, TextAsset[] maps)
	{
		// Compares assets by reference, not by name as GetRandoMapFromPool does.
		if (map == null)
		{
			return -1;
		}

		for (int i = 0; i < maps.Length; ++i)
		{
			if (map == maps[i])
			{
				return i;
			}
		}

		return -1;
	}

	public static void OnPlayerInput(float power)
	{
		// Input power goes to the GameCamera on NormalWorldCam, which Start initialises whichever
		// world camera is chosen.
		Instance._gameCamera.OnPlayerInput(power);
	}

	private void DialogYes()
	{
		Application.Quit();
	}

	private void DialogNo()
	{
	}

	// DEBUG --------------------------------------------------------------
	private const float fpsMeasurePeriod = 0.25f;
	private int m_FpsAccumulator = 0;
	private float m_FpsNextPeriod;
	private int m_CurrentFps;
	private const string display = "{0} FPS";
	private Text m_Text;
}
