/*
 * Runs one turn-based tank match as a state machine. SetMatchState applies the side effects of
 * each MatchState, then either calls itself for the next state or schedules it through DelayState,
 * a coroutine started on Game.Instance. Tanks are gathered once from Game.Instance into
 * dictionaries keyed by id and into fixed arrays. Each physics step, FixedUpdateTanks moves them,
 * resolves collisions while Settling, and hands over to _DoNextTurn once everything is at rest.
 * Launches, aim, support activations, tank selections, sync values and rematch votes are sent as
 * network messages, and the Receive methods replay them on the local simulation. One seeded
 * Randoom drives level, season, obstacle and item choices, and WaitForSync compares its state
 * across devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JaldaFen;
using JaldaFen.ZALRETRO;
using UnityEngine;

public class Match
{
	/// <summary>
	/// The order of these values matters. IsPlaying, IsOver, UpdateTanks and FixedUpdateTanks
	/// compare states by their numeric order, so inserting or moving a value changes which states
	/// those ranges include.
	/// </summary>
	public enum MatchState
	{
		// The match is waiting to be started.
		WaitForStart,
		// The match is in the process of initialising the neccesary variables.
		Initialising,
		// In the process of starting the match.
		MatchStarting,
		// The match has started.
		MatchStarted,
		/// <summary>
		/// Between rounds: stores which of the first tanks died, restores every tank, optionally
		/// reloads or regenerates the level, then moves straight to Ready.
		/// </summary>
		Resetting,
		// Ready to start a round.
		Ready,
		// The tank customisation is visible.
		TankSelect,
		// The round setup is initiated.
		RoundStarting,
		// In the middle of a round, waiting for all objects to be at rest before attempting custom collisions.
		Settling,
		/// <summary>
		/// A supply drop is in flight. Entering this state schedules the next turn after the drop
		/// time plus half the plane's flight time.
		/// </summary>
		ItemDrop,
		// The game is waiting for all players to confirm that all game objects are in their DETERMINISTIC positions and rotations.
		WaitForSync,
		/// <summary>
		/// The blue side's turn. Entering it advances playerActiveTank to the next living tank and
		/// records this state in _previousState.
		/// </summary>
		PlayerTurn,
		/// <summary>
		/// The red side's turn, handled like PlayerTurn but on the enemy tanks and enemyActiveTank.
		/// </summary>
		EnemyTurn,
		/// <summary>
		/// Entering this state only hides the danger banners.
		/// </summary>
		KO,
		// This round has ended and the matchover show is called.
		RoundEnding,
		/// <summary>
		/// Schedules Transition after a delay that depends on the mode.
		/// </summary>
		RoundEnded,
		/// <summary>
		/// Polls every 0.1 s until no living tank is still moving to its target, then hides the
		/// tanks and goes to Resetting.
		/// </summary>
		Transition,
		/// <summary>
		/// Entered from RoundEnding once _CheckWinner finds a side at the win target.
		/// </summary>
		MatchOver,
		/// <summary>
		/// Shows the match end UI and chooses between restarting, post-results or quitting.
		/// </summary>
		Results,
		/// <summary>
		/// In mission mode shows the welcome screen and quits later. Otherwise shows the rematch UI
		/// and starts Rematching.
		/// </summary>
		PostResults,
		/// <summary>
		/// Polls every 0.1 s until both rematch votes are set.
		/// </summary>
		Rematching,
		/// <summary>
		/// Clears items, debris and rematch votes, resets tanks, then re-enters Initialising, which
		/// picks a new level.
		/// </summary>
		Restarting,
		/// <summary>
		/// Leaves the match through Game.Instance.QuitMatch.
		/// </summary>
		Quitting,
		/// <summary>
		/// Tears down mission state, hides the UI, restores the tank layout, and stops the pending
		/// delayed transition if there is one.
		/// </summary>
		Exiting
	}

	/// <summary>
	/// None means no vote yet. RecieveRematchState only accepts a remote vote while the enemy vote
	/// is still None.
	/// </summary>
	public enum RematchState
	{
		None = 0,
		Rematch,
		Cancel,
	}

	/// <summary>
	/// Random (-1) as the constructor's testSeason means Initialising draws the season from the
	/// shared generator. Any other value is used as given.
	/// </summary>
	public enum Season
	{
		Summer = 0,
		Autumn,
		Winter,
		Rain,
		Cherry,
		Random = -1
	}

	/// <summary>
	/// Team layout in world units. Each side's row sits 10 units from the centre along z, tanks are
	/// 3 apart along x, and the two inner flank tanks stand 1 unit nearer the centre.
	/// </summary>
	private const decimal _TEAM_ORIGIN = 10M;
	private const decimal _TEAM_OFFSET_X = 3M;
	private const decimal _TEAM_OFFSET_Y = 0M;
	private const decimal _TEAM_OFFSET_Z = 1M;

	/// <summary>
	/// A living tank whose input direction magnitude exceeds this still counts as busy in
	/// _AnyTankDoingAnythingOfNote.
	/// </summary>
	private static readonly Fixed _TANK_SETTLE_TEST = (Fixed)0.0001M;
	private static readonly Fixed _TANK_MOVE_TEST = (Fixed)0.25M;

	/// <summary>
	/// Multiplies a tank's sphere collider radius to get the touch sphere used by
	/// GetTankAtScreenPos. For example, a radius of 0.5 gives a 1.0 touch sphere.
	/// </summary>
	private const float TOUCH_RADIUS_1 = 2f;
	private const float TOUCH_RADIUS_2 = 3.125f;

	/// <summary>
	/// Multiplied by Game.WorldScalar before it is compared with the distance from the active tank
	/// to the world camera.
	/// </summary>
	public const float CAMERA_TROOP_HIDE_DISTANCE = 0.1f;

	/// <summary>
	/// -1 means no tank has taken a turn this round. The first increment in PlayerTurn or EnemyTurn
	/// then lands on index 0.
	/// </summary>
	private const int _INVALID_TANK_INDEX = -1;
	/// <summary>
	/// -1 means no networked launch is being resolved. SendInput sets it to 0 in network matches,
	/// and each settling step that is still busy adds one.
	/// </summary>
	private const int _INVALID_RESOLVE_INDEX = -1;

	private bool _networkMatch;
	/// <summary>
	/// False means this device plays the red side, and invertAllTheThings is derived from this
	/// value.
	/// </summary>
	private bool _firstTurn;
	private bool _isMission;

	private MatchUI _matchUI;
	private TankUI _tankUI;
	private COUI _coUI;
	private VSUI _vsUI;
	private TankSelectUI _tankSelectUI;
	private TankSelectUI _redTankSelectUI;
	private RematchUI _rematchUI;
	private TutorialUI _tutorialUI;
	private DangerBanners _dangerBanners;
	private WallBoundary _wallBoundary;

	/// <summary>
	/// Set to 0 in Initialising and incremented in RoundStarting. SetEnemySupportPowers only takes
	/// received tank names while it is 0 or less.
	/// </summary>
	private int _round;
	private int _turnCount;
	/// <summary>
	/// Set from the item drop chance by SetDropCounter and reduced by one on each turn without a
	/// drop. A non-mission drop needs it at 0 or below.
	/// </summary>
	private int _dropCounter;
	/// <summary>
	/// Both flags are cleared in Ready. TankSelect keeps showing selectors until both are true.
	/// </summary>
	private bool _localTanksSelected;
	private bool _enemyTanksSelected;
	private bool _playerHasWon;
	private bool _enemyHasWon;
	private int _playerWins;
	private int _enemyWins;

	/// <summary>
	/// Holds the last turn state (PlayerTurn or EnemyTurn), not the state before the current one.
	/// It decides whose turn comes next and which side ActiveTank reads from. Initialising sets it
	/// to EnemyTurn, so the first turn goes to the player.
	/// </summary>
	private MatchState _previousState;
	private MatchState _currentState;

	/// <summary>
	/// Indexed like the tanks array: slot i is the home position and rotation of tanks[i].
	/// </summary>
	private Fixed3[] _originalPositions;
	private FixedQuat[] _originalRotations;
	/// <summary>
	/// All tanks keyed by id, with the two side dictionaries as subsets. RemoveTank only removes
	/// from the side dictionaries.
	/// </summary>
	private Dictionary<int, Tank> _tanks;
	private Dictionary<int, Tank> _playerTanks;
	private Dictionary<int, Tank> _enemyTanks;
	/// <summary>
	/// Built once by _InitTankArrays in id order, so tanks[i] holds the tank with id i + 1.
	/// </summary>
	private Tank[] _tankArray;
	private Tank[] _playerTankArray;
	private Tank[] _enemyTankArray;

	private int _playerActiveTank = _INVALID_TANK_INDEX;
	private int _enemyActiveTank = _INVALID_TANK_INDEX;

	/// <summary>
	/// Passed to CollisionResolver.Resolve on each settling step.
	/// </summary>
	private int _resolveIndex = _INVALID_RESOLVE_INDEX;

	/// <summary>
	/// The camera yaw that came with the last launch or support activation, whether sent or
	/// received.
	/// </summary>
	private Fixed _cameraYRotation = Fixed.Zero;

	/// <summary>
	/// Seeds both the Randoom and the System.Random used for the walls.
	/// </summary>
	private int _seed = -1;
	private Randoom _random;


	private Season _season;
	private Sprite _blueArmyIcon;
	private Sprite _redArmyIcon;
	private string _blueArmyName;
	private string _redArmyName;

	private int _playerTurnKills;
	private int _enemyTurnKills;

	/// <summary>
	/// -1 means no sync value has been received or sent yet. WaitForSync puts both back to -1 after
	/// each comparison.
	/// </summary>
	private int _recievedSync = -1;
	private int _sentSync = -1;

	/// <summary>
	/// The most recent delayed transition. Only the latest one is kept, so Exiting can stop at most
	/// that one.
	/// </summary>
	private IEnumerator _delayState;

	/// <summary>
	/// Nukes registered through AddNuke. They are ticked while settling, and any nuke that is
	/// waiting keeps settling going.
	/// </summary>
	private List<SupportPowerNuke> _nukePowers;
	/// <summary>
	/// Extra red tank positions for mission mode. Each Fixed2 maps x to world x and y to world z.
	/// </summary>
	private List<Fixed2> _missionTanks;
	private int _missionTurnCount;
	/// <summary>
	/// Dead flags of each side's first three tanks at the end of a round, passed to the tank
	/// selectors so they can show the losses.
	/// </summary>
	private bool[] _prev_select_dead;
	private bool[] _red_prev_select_dead;

	#region Level modifiers
	/// <summary>
	/// Cells of the current level text as split by CSVReader, used to build obstacles.
	/// </summary>
	private string[,] _obstacleGrid;
	private TextAsset _currentLevel;
	private MissionAsset[] _missionAssets;
	private TextAsset[] _levelAssets;
	private TextAsset _testLevel;
	private Season _testSeason;
	/// <summary>
	/// Used for the first level pick only, then set to null so later picks are random.
	/// </summary>
	private TextAsset _firstLevel = null;
	#endregion

	private RematchState _playerRematch;
	private RematchState _enemyRematch;

	/// <summary>
	/// Network clients that do not move first apply the host's rules before anything else reads
	/// RulesPanel, so the analytics below and all later rule checks see the host's values. The
	/// Randoom is built here and never rebuilt, so later rematches on this instance continue the
	/// same sequence.
	/// </summary>
	public Match(bool networkMatch, bool firstTurn, int seed, bool isMission, NetMessage.RecievedMessage rulesMessage, MissionAsset[] missionAssets, TextAsset[] levelAssets, TextAsset firstLevel, TextAsset testLevel, Season testSeason = Season.Random)
	{
		// Receive the rules that the SERVERPLAYER has set.
		if ( networkMatch && (firstTurn == false) )
		{
			RulesPanel.ReceiveRules(rulesMessage);
		}

		_networkMatch 	= networkMatch;
		_firstTurn 		= firstTurn;
		_isMission		= isMission;

		_seed 			= seed;
		_random			= new Randoom(_seed);

		// Three flags per side, one for each slot the tank selector shows.
		_prev_select_dead = new bool[3];
		_red_prev_select_dead = new bool[3];

		this._missionAssets = missionAssets;
		this._levelAssets = levelAssets;
		this._testLevel = testLevel; 
		this._testSeason = testSeason;
		this._firstLevel = firstLevel;

		_nukePowers = new List<SupportPowerNuke>();

		this._missionTanks = new List<Fixed2>();

		// Sends a detailed analytics event only when rules differ from their defaults, and a
		// weapons event only when weapons also changed. Otherwise it sends just the match type.
		if (RulesPanel.HaveRulesChanged())
		{
			string customAnalyticsType = "New Match (Custom)";
			Dictionary<string, object> matchSetup = new Dictionary<string, object>();
			// Multi wins over AI. Any other mode is reported as Pass.
			matchSetup.Add("Match Type", Game.MULTI_MODE ? "Multi" : Game.AI_MODE ? "AI" : "Pass");
			matchSetup.Add("TankAmount", RulesPanel.TankAmount.ToString());
			matchSetup.Add("FirstToAmount", RulesPanel.FirstToAmount.ToString());
			matchSetup.Add("CPUDifficulty", RulesPanel.CPUDifficulty.ToString());
			matchSetup.Add("ItemDropVisibility", RulesPanel.ItemDropVisibility.ToString());
			matchSetup.Add("ItemDropChance", RulesPanel.ItemDropChance.ToString());
			matchSetup.Add("DamageModifier", RulesPanel.DamageModifier.ToString());
			matchSetup.Add("FriendlyFire", RulesPanel.FriendlyFire.ToString());
			matchSetup.Add("Demolition", RulesPanel.Demolition.ToString());
			UnityEngine.Analytics.Analytics.CustomEvent(customAnalyticsType, matchSetup);

			if (RulesPanel.HaveWeaponsChanged())
			{
				string weaponsAnalyticsType = "Custom Weapons";
				Dictionary<string, object> weaponsSetup = new Dictionary<string, object>();
				weaponsSetup.Add("EnableMissiles", RulesPanel.EnableMissiles.ToString());
				weaponsSetup.Add("EnableWreckingBomb", RulesPanel.EnableWreckingBomb.ToString());
				weaponsSetup.Add("EnableMines", RulesPanel.EnableMines.ToString());
				weaponsSetup.Add("EnableBlast", RulesPanel.EnableBlast.ToString());
				weaponsSetup.Add("EnableRepair", RulesPanel.EnableRepair.ToString());
				weaponsSetup.Add("EnableLaser", RulesPanel.EnableLaser.ToString());
				weaponsSetup.Add("EnableGrenades", RulesPanel.EnableGrenades.ToString());
				weaponsSetup.Add("EnablePowerUp", RulesPanel.EnablePowerUp.ToString());
				weaponsSetup.Add("EnableShield", RulesPanel.EnableShield.ToString());
				weaponsSetup.Add("EnableNuke", RulesPanel.EnableNuke.ToString());
				UnityEngine.Analytics.Analytics.CustomEvent(weaponsAnalyticsType, weaponsSetup);
			}
		}
		else
		{
			string basicAnalyticsType = "New Match (Basic)";
			Dictionary<string, object> matchSetup = new Dictionary<string, object>();
			matchSetup.Add("Match Type", Game.MULTI_MODE ? "Multi" : Game.AI_MODE ? "AI" : "Pass");
			UnityEngine.Analytics.Analytics.CustomEvent(basicAnalyticsType, matchSetup);
		}

	}

	#region Get

	public MatchUI matchUI 		{ get { return _matchUI; } }
	public TankUI tankUI 		{ get { return _tankUI; } }
	public COUI coUI 			{ get { return _coUI; } }
	public VSUI vsUI			{ get { return _vsUI; } }
	public TankSelectUI tankSelectUI{ get { return _tankSelectUI; } }
	public RematchUI rematchUI	{ get { return _rematchUI; } }

	public Tank[] tanks			{ get { return _tankArray; } }
	/// <summary>
	/// Stays 0 until _InitTankArrays runs, so the update loops do nothing before the first
	/// Initialising.
	/// </summary>
	public int tankCount		{ get { return _tankArray != null ?_tankArray.Length : 0; } }

	/// <summary>
	/// The local device's side: the red tanks when invertAllTheThings, otherwise the blue tanks.
	/// The other my* members and notMyTanks follow the same rule.
	/// </summary>
	public Tank[] myTanks
	{
		get { return invertAllTheThings ? enemyTanks : playerTanks; }
	}

	public int myActiveTank
	{
		get { return invertAllTheThings ? enemyActiveTank : playerActiveTank; }
	}

	public int myHealth
	{
		get { return invertAllTheThings ? enemyHealth : playerHealth; }
	}

	public int myRemainingTanks
	{
		get { return invertAllTheThings ? enemyTanksRemaining : playerTanksRemaining; }
	}

	public Tank[] notMyTanks
	{
		get { return invertAllTheThings ? playerTanks : enemyTanks; }
	}

	public Tank[] playerTanks
	{
		get { return _playerTankArray; }
	}

	/// <summary>
	/// The setter wraps to 0 once the index reaches the size of the _playerTanks dictionary. With
	/// five entries, setting 5 gives 0, which is how the turn loop cycles back to the first tank.
	/// </summary>
	public int playerActiveTank
	{
		get { return _playerActiveTank; }
		set
		{
			_playerActiveTank = value;
			if (_playerActiveTank >= _playerTanks.Count)
			{
				_playerActiveTank = 0;
			}
		}
	}

	/// <summary>
	/// Adds currentHealth over the first TankAmount entries in dictionary order. With TankAmount 3
	/// and five tanks, only the first three enumerated tanks count.
	/// </summary>
	public int playerHealth
	{
		get
		{
			int health = 0;
			int i = 0;
			foreach (Tank tk in _playerTanks.Values)
			{
				if (i++ < RulesPanel.TankAmount)
				{
					health += tk.currentHealth;
				}
			}
			return health;
		}
	}

	public int playerMaxHealth
	{
		get
		{
			int health = 0;
			int i = 0;
			foreach (Tank tk in _playerTanks.Values)
			{
				if (i++ < RulesPanel.TankAmount)
				{
					health += tk.health;
				}
			}
			return health;
		}
	}

	/// <summary>
	/// Counts every tank in the dictionary that is not dead. ShowTanks marks the unused slots as
	/// dead, so they are not counted.
	/// </summary>
	public int playerTanksRemaining
	{
		get
		{
			int remaining = 0;
			foreach (Tank tk in _playerTanks.Values)
			{
				if (tk.dead == false)
				{
					remaining++;
				}
			}
			return remaining;
		}
	}

	public Tank[] enemyTanks
	{
		get { return _enemyTankArray; }
	}

	/// <summary>
	/// Wraps the same way as playerActiveTank, using the size of the _enemyTanks dictionary.
	/// </summary>
	public int enemyActiveTank
	{
		get { return _enemyActiveTank; }
		set
		{
			_enemyActiveTank = value;
			if (_enemyActiveTank >= _enemyTanks.Count)
			{
				_enemyActiveTank = 0;
			}
		}
	}

	public int enemyHealth
	{
		get
		{
			int health = 0;
			int i = 0;
			foreach (Tank tk in _enemyTanks.Values)
			{
				if (i++ < RulesPanel.TankAmount)
				{
					health += tk.currentHealth;
				}
			}
			return health;
		}
	}

	public int enemyMaxHealth
	{
		get
		{
			int health = 0;
			int i = 0;
			foreach (Tank tk in _enemyTanks.Values)
			{
				if (i++ < RulesPanel.TankAmount)
				{
					health += tk.health;
				}
			}
			return health;

		}
	}

	/// <summary>
	/// Same count as playerTanksRemaining, taken over the enemy dictionary.
	/// </summary>
	public int enemyTanksRemaining
	{
		get
		{
			int remaining = 0;
			foreach (Tank tk in _enemyTanks.Values)
			{
				if (tk.dead == false)
				{
					remaining++;
				}
			}
			return remaining;
		}
	}

	public TextAsset CurrentLevel
	{
		get { return _currentLevel; }
	}

	public MatchState CurrentState 			{ get { return _currentState; } }
	public MatchState PreviousState			{ get { return _previousState; } }

	/// <summary>
	/// With MANUAL_ORDER, the first tank flagged active in array order wins. Otherwise
	/// _previousState picks the side and its active index picks the tank, giving null while that
	/// index is still -1.
	/// </summary>
	public Tank ActiveTank
	{
		get
		{
			if (DebugPanel.MANUAL_ORDER)
			{
				for (int i = 0; i < tanks.Length; i++)
				{
					if (tanks[i].active)
					{
						return tanks[i];
					}
				}
			}
			return _previousState == MatchState.EnemyTurn
				? -1 < _enemyActiveTank ? enemyTanks[_enemyActiveTank] : null
				: -1 < _playerActiveTank ? playerTanks[_playerActiveTank] : null;
		}
	}

	/// <summary>
	/// On the red device the sense of playerTurn is flipped, so this is true whenever the local
	/// side is the one moving.
	/// </summary>
	public bool myTurn 		{ get { return invertAllTheThings ? !playerTurn : playerTurn; } }
	public bool myWon		{ get { return invertAllTheThings ? enemyWon : playerWon; } }
	public int myScore		{ get { return invertAllTheThings ? enemyScore : playerScore; } }

	public bool playerTurn	{ get { return _previousState == MatchState.PlayerTurn; } }
	public bool playerWon	{ get { return _playerHasWon; } }
	public bool enemyWon	{ get { return _enemyHasWon; } }
	public int playerScore	{ get { return _playerWins; } }
	public int enemyScore	{ get { return _enemyWins; } }

	public int turnCount  	{ get { return _turnCount; } }
	public int round		{ get { return _round; } }

	/// <summary>
	/// True on the device that did not move first, which plays red. Every my* accessor swaps sides
	/// on this value.
	/// </summary>
	public bool invertAllTheThings { get { return ( _firstTurn == false ); } }

	public Season season	{ get { return _season; } }

	/// <summary>
	/// Swaps colours only when the local side is red and player two is not shown in red. The local
	/// side's tanks then get the player colour.
	/// </summary>
	private bool invertColours
	{
		get	{ return ( invertAllTheThings == true && Game.PlayerTwoIsRed == false); }
	}

	/// <summary>
	/// Input is only accepted during a turn state, and only while Game.DoPlayerInput is set.
	/// </summary>
	public bool allowInput
	{
		get { return ( _currentState == MatchState.PlayerTurn || _currentState == MatchState.EnemyTurn ) && Game.DoPlayerInput == true; }
	}

	public Fixed cameraYRotation { get { return _cameraYRotation; } }

	public int seed 	{ get { return _seed; } }
	public Randoom random	{ get { return _random; } }

	// Getter used for verifying deterministic random number generator state.
	public int randomDebug	{ get { return _random.debugNext; } } 

	#region Mission Modifiers
	public int missionTurnCounter
	{
		get { return _missionTurnCount; }
		set { _missionTurnCount = value; }
	}

	/// <summary>
	/// Each mission accessor first checks that missionNum indexes into _missionAssets, and returns
	/// false, None or an empty string outside mission mode.
	/// </summary>
	public bool InstantKill { get { return Game.MISSION_MODE && _missionAssets.Length > Game.Instance.missionNum && _missionAssets[Game.Instance.missionNum].InstantKill; } }

	public bool TutorialMission { get { return Game.MISSION_MODE && _missionAssets.Length > Game.Instance.missionNum && _missionAssets[Game.Instance.missionNum].Tutorial; } }
	public bool FirstMission { get { return Game.MISSION_MODE && _missionAssets.Length > Game.Instance.missionNum && _missionAssets[Game.Instance.missionNum].FirstMission(); } }
	public bool LastMission { get { return Game.MISSION_MODE && _missionAssets.Length > Game.Instance.missionNum && (_missionAssets[Game.Instance.missionNum].HasNextMission() == false); } }
	public GestureHelper.GestureType MissionGesture
	{
		get
		{
			if (Game.MISSION_MODE && _missionAssets.Length > Game.Instance.missionNum)
			{
				return _missionAssets[Game.Instance.missionNum].GetGesture();
			}
			else
			{
				return GestureHelper.GestureType.None;
			}
		}
	}

	public void MissionDestroyTarget(GameObject target)
	{
		if (Game.MISSION_MODE && _missionAssets.Length > Game.Instance.missionNum)
		{
			_missionAssets[Game.Instance.missionNum].DestroyTarget(target);
		}
	}

	public string MissionInfo
	{
		get
		{
			if (Game.MISSION_MODE && _missionAssets.Length > Game.Instance.missionNum)
			{
				return _missionAssets[Game.Instance.missionNum].GetInfoString();
			}
			else
			{
				return string.Empty;
			}
		}
	}
	#endregion

	/// <summary>
	/// True when any registered nuke belongs to a player-owned tank. A held nuke stops PlayerTurn
	/// from calling SelectTank. redNuke is the same check for tanks that are not player-owned.
	/// </summary>
	public bool blueNuke
	{
		get
		{
			for (int i = 0; i < _nukePowers.Count; i++)
			{
				if (_nukePowers[i].tank.playerOwned == true)
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool redNuke
	{
		get
		{
			for (int i = 0; i < _nukePowers.Count; i++)
			{
				if (_nukePowers[i].tank.playerOwned == false)
				{
					return true;
				}
			}
			return false;
		}
	}

	public Sprite blueArmyIcon
	{
		get { return _blueArmyIcon; }
	}

	public Sprite redArmyIcon
	{
		get { return _redArmyIcon; }
	}

	public Sprite missionInfoIcon
	{
		get { return Game.Instance.missionInfoIcon; }
	}

	public string blueArmyName
	{
		get { return _blueArmyName; }
	}

	public string redArmyName
	{
		get { return _redArmyName; }
	}

	public int playerTurnKills
	{
		get { return _playerTurnKills; }
		set { _playerTurnKills = value; }
	}

	public int enemyTurnKills
	{
		get { return _enemyTurnKills; }
		set { _enemyTurnKills = value; }
	}

	/// <summary>
	/// By enum order this covers WaitForSync through RoundEnded. Settling and ItemDrop are excluded
	/// and reported by IsBusy instead.
	/// </summary>
	public bool IsPlaying { get { return _currentState > MatchState.ItemDrop && _currentState < MatchState.Transition; } }
	public bool IsBusy { get { return ( _currentState == MatchState.Settling || _currentState == MatchState.ItemDrop ); } }
	/// <summary>
	/// True from MatchOver onward, which includes Results through Exiting.
	/// </summary>
	public bool IsOver { get { return _currentState >= MatchState.MatchOver; } }

	#endregion

	/* TANK INITIALISATION AND POSITIONING ------------------------------------------------------*/

	private void _InitTankOrigins()
	{
		// With origin 10 and offsets 3 and 1, blue slots sit at x -6, -3, 0, 3, 6 with z -10, -9,
		// -10, -9, -10. Red mirrors them at positive z in reverse x order, so index 5 is at x 6.
		Fixed p = (Fixed)_TEAM_ORIGIN;
		Fixed x = (Fixed)_TEAM_OFFSET_X;
		Fixed y = (Fixed)_TEAM_OFFSET_Y;
		Fixed z = (Fixed)_TEAM_OFFSET_Z;
		_originalPositions = new Fixed3[]
		{
			// Team Blue
			new Fixed3( -x-x, y, -p ),	// Left.
			new Fixed3( -x,	  y, -p+z ),	// Back left.	
			new Fixed3( Fixed.Zero,    y, -p ),	// Back centre.
			new Fixed3(  x,	  y, -p+z ),	// Back right.	
			new Fixed3(  x+x, y, -p ),	// Right.	
			// Team Red
			new Fixed3(  x+x, y,  p ),	// Right.	
			new Fixed3(  x,	  y,  p-z ),	// Back right.	
			new Fixed3( Fixed.Zero,    y,  p ),	// Back centre.	
			new Fixed3( -x,	  y,  p-z ),	// Back left.
			new Fixed3( -x-x, y,  p ),	// Left.	
		};

		if (Game.MISSION_MODE)
		{
			// Mission mode uses the five blue slots plus one slot per mission tank, with at least
			// ten slots. Two mission tanks give ten slots, where indices 7 to 9 keep the default
			// Fixed3 value.
			int length = 5 + _missionTanks.Count;
			_originalPositions = new Fixed3[(length > 10) ? length : 10];
			_originalPositions[0] = new Fixed3(-x - x, y, -p);  // Left.
			_originalPositions[1] = new Fixed3(-x, y, -p + z);  // Back left.	
			_originalPositions[2] = new Fixed3(Fixed.Zero, y, -p);      // Back centre.
			_originalPositions[3] = new Fixed3(x, y, -p + z);   // Back right.	
			_originalPositions[4] = new Fixed3(x + x, y, -p);   // Right.
			for (int i = 0; i < _missionTanks.Count; ++i)
			{
				// Mission tanks take the height of the blue row.
				_originalPositions[i + 5] = new Fixed3(_missionTanks[i].x, _originalPositions[0].y, _missionTanks[i].y);
			}
		}
		// Need to rotate Tank Red towards the camera.
		FixedQuat identity = FixedQuat.identity;
		FixedQuat lookback = FixedQuat.LookRotation( Fixed3.back, Fixed3.up );
		// Five blue identity rotations, then sixteen red rotations facing back, for a total of
		// twenty-one: one for every tank in the full array.
		_originalRotations = new FixedQuat[]
		{
			identity, identity, identity, identity, identity,
			lookback, lookback, lookback, lookback, lookback, lookback, lookback, lookback,
			lookback, lookback, lookback, lookback, lookback, lookback, lookback, lookback
		};

		// Places every slotted tank at its origin straight away.
		_ResetTanksToOrigin();
	}

	private void _ResetTanksToOrigin()
	{
		// The firing range keeps tanks wherever they are.
		if (DebugPanel.FIRING_RANGE == false)
		{
			for (int i = 0; i < _originalPositions.Length; i++)
			{
				tanks[i].SetOrigin(_originalPositions[i], _originalRotations[i]);
			}
		}
	}

	/// <summary>
	/// Moves each tank 5 units opposite to its forward direction, except in the firing range.
	/// </summary>
	private void _SetInitialTankOffset()
	{
		if (DebugPanel.FIRING_RANGE == false)
		{
			Fixed offset = new Fixed(5);
			for (int i = 0; i < tankCount; i++)
			{
				tanks[i].position -= tanks[i].forward * offset;
			}
		}
	}

	/// <summary>
	/// Only dead tanks return to their slot unless forcePositionReset is set. Tanks beyond the slot
	/// count keep their place, but every tank still gets Reset.
	/// </summary>
	private void _ResetTanks( bool forcePositionReset = false, bool resetSupportPowers = false )
	{
		for (int i = 0; i < tankCount; i++)
		{
			if (DebugPanel.FIRING_RANGE == false)
			{
				if (i < _originalPositions.Length)
				{
					if (forcePositionReset || tanks[i].dead)
					{
						tanks[i].position = _originalPositions[i];
						tanks[i].rotation = _originalRotations[i];
					}
				}
			}
			tanks[i].Reset(true, resetSupportPowers);
		}
	}

	/// <summary>
	/// Must be called before _InitTankOrigins runs in Ready for the tank to get a slot.
	/// Initialising and Resetting clear this list.
	/// </summary>
	public void AddMissionTank(Fixed2 pos)
	{
		_missionTanks.Add(pos);
	}

	public void SetTankPreviewSupportPower( int index, SupportPower supportPower )
	{
	}

	/// <summary>
	/// The first call handles the local side. It pairs each power with a tank in dictionary order,
	/// sends the selection, and applies it. A second call only has an effect in pass and play,
	/// where it sets the red side.
	/// </summary>
	public void SetPlayerSupportPowers( SupportPower[] supportPowers )
	{
		// Set/Send support power data only for the first player.
		if (_localTanksSelected == false)
		{
			// The layout per picked tank is support type, hits, then name.
			// SetEnemySupportPowers reads it back in exactly this order.
			NetMessage.SendMessage msg = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.TankSelect, 64);
			// The local side is red when invertAllTheThings, so the message always describes this
			// device's own tanks.
			Dictionary<int, Tank> playerTanks = invertAllTheThings ? _enemyTanks : _playerTanks;
			List<Tank> tanks = new List<Tank>(playerTanks.Values);
			for (int i = 0; i < supportPowers.Length; i++)
			{
				Tank t = tanks[i];
				msg.Add((int)supportPowers[i].supportType);
				msg.Add(supportPowers[i].hits);
				msg.Add(t.tankName);
				t.SetSupportPower(supportPowers[i], false);
			}
			msg.Send();

			_localTanksSelected = true;

			// Against the AI, each opposing tank is given a null power with the flag set, and that
			// side counts as selected at once.
			if (Game.AI_MODE == true && Game.MULTI_MODE == false)
			{
				playerTanks = invertAllTheThings ? _playerTanks : _enemyTanks;
				foreach (Tank t in playerTanks.Values)
				{
					t.SetSupportPower(null, true);
				}
				_enemyTanksSelected = true;
			}
		}
		// Set support power data for the second player, which isn't a network player.
		else
		{
			if (Game.AI_MODE == false && Game.MULTI_MODE == false)
			{
				int i = 0;
				Dictionary<int, Tank> playerTanks = _enemyTanks;
				// Assigns the powers to the first supportPowers.Length red tanks in dictionary
				// order.
				foreach (Tank t in new List<Tank>(playerTanks.Values).GetRange(0, supportPowers.Length))
				{
					t.SetSupportPower(supportPowers[i++], false);
				}
				_enemyTanksSelected = true;
			}
		}
	}

	/// <summary>
	/// Reads the five support type, hits, name triples written by SetPlayerSupportPowers, in the
	/// same order. The sender must therefore have written five powers.
	/// </summary>
	public void SetEnemySupportPowers( NetMessage.RecievedMessage msg )
	{
		// Instantiate new placeholders and containers.
		SupportPower[] supportPowers = new SupportPower[5];
		Fixed[] hits = new Fixed[5];
		string[] names = new string[5];
		// Begin SupportPower recreation from message.
		int sp = 0;
		Fixed h = Fixed.Zero;
		string n = string.Empty;
		msg.NextInteger(out sp);
		supportPowers[0] = SupportPowerManager.GetSupportPowerFromType((SupportPower.SupportType)sp);
		msg.NextFixed(out h);
		hits[0] = h;
		msg.NextString(out n);
		names[0] = n;
		msg.NextInteger(out sp);
		supportPowers[1] = SupportPowerManager.GetSupportPowerFromType((SupportPower.SupportType)sp);
		msg.NextFixed(out h);
		hits[1] = h;
		msg.NextString(out n);
		names[1] = n;
		msg.NextInteger(out sp);
		supportPowers[2] = SupportPowerManager.GetSupportPowerFromType((SupportPower.SupportType)sp);
		msg.NextFixed(out h);
		hits[2] = h;
		msg.NextString(out n);
		names[2] = n;
		msg.NextInteger(out sp);
		supportPowers[3] = SupportPowerManager.GetSupportPowerFromType((SupportPower.SupportType)sp);
		msg.NextFixed(out h);
		hits[3] = h;
		msg.NextString(out n);
		names[3] = n;
		msg.NextInteger(out sp);
		supportPowers[4] = SupportPowerManager.GetSupportPowerFromType((SupportPower.SupportType)sp);
		msg.NextFixed(out h);
		hits[4] = h;
		msg.NextString(out n);
		names[4] = n;
		// Apply support power customisation to tanks.
		Dictionary<int, Tank> enemyTanks = invertAllTheThings ? _playerTanks : _enemyTanks;
		List<Tank> tanks = new List<Tank>(enemyTanks.Values);
		for (int i = 0; i < 5; i++)
		{
			Tank t = tanks[i];
			t.SetSupportPower(supportPowers[i], false);
			// Sets hits after SetSupportPower, so the received count replaces whatever the new
			// power started with.
			t.supportPower.hits = hits[i];
			// Account for God mode, which reserves naming until draw-time.
			if (_round <= 0)
			{
				t.tankName = names[i];
			}
		}
		_enemyTanksSelected = true;
	}

	/// <summary>
	/// Local overload used by the item drop debug path. It applies five powers and their hits to
	/// the opposing side without any network message.
	/// </summary>
	public void SetEnemySupportPowers( SupportPower[] supportPowers )
	{

		Dictionary<int, Tank> enemyTanks = invertAllTheThings ? _playerTanks : _enemyTanks;
		List<Tank> tanks = new List<Tank>(enemyTanks.Values);
		for (int i = 0; i < 5; i++)
		{
			 tanks[i].SetSupportPower(supportPowers[i], false);
			 tanks[i].supportPower.hits = supportPowers[i].hits;
		}
		_enemyTanksSelected = true;
	}

	/// <summary>
	/// Ids 1 to 5 are blue and 6 to 10 red, with 3 and 8 the central tanks. Each unused tank is
	/// marked dead and deactivated, so turn order and remaining counts skip it. With TankAmount 2,
	/// only ids 2, 3, 7 and 8 stay.
	/// </summary>
	public void ShowTanks()
	{
		foreach(Tank tk in _tanks.Values)
		{
			// In missions, only blue id 3 and red ids 6 up to 5 plus the mission tank count take
			// part.
			if (Game.MISSION_MODE)
			{
				if (tk.id == 3)
				{
					tk.dead = false;
					tk.ShowTank(false);
				}
				else if (tk.id > 5 && tk.id-5 <= _missionTanks.Count)
				{
					tk.dead = false;
					tk.ShowTank(true);
				}
				else
				{
					tk.dead = true;
					tk.gameObject.SetActive(false);
				}
			}
			else
			{
				// Any TankAmount outside 1 to 5 leaves every tank unchanged.
				switch (RulesPanel.TankAmount)
				{
					case 1:
						// Enable the main tank.
						if (tk.id == 3 || tk.id == 8)
						{
							tk.dead = false;
							tk.ShowTank(false);
						}
						else
						{
							tk.dead = true;
							tk.gameObject.SetActive(false);
						}
						break;
					case 2:
						// Enable the main and shadow tanks.
						if (tk.id == 2 || tk.id == 3 || tk.id == 8 || tk.id == 7)
						{
							tk.dead = false;
							tk.ShowTank(false);
						}
						else
						{
							tk.dead = true;
							tk.gameObject.SetActive(false);
						}
						break;
					case 3:
						// Enable the main, wingman and shadow tanks.
						if (tk.id == 1 || tk.id == 5 || tk.id == 6 || tk.id == 10 || tk.id > 10)
						{
							tk.dead = true;
							tk.gameObject.SetActive(false);
						}
						else
						{
							tk.dead = false;
							tk.ShowTank(false);
						}
						break;
					case 4:
						// Enable all tanks except the last one of each team.
						if (tk.id == 5 || tk.id == 10 || tk.id > 10)
						{
							tk.dead = true;
							tk.gameObject.SetActive(false);
						}
						else
						{
							tk.dead = false;
							tk.ShowTank(false);
						}
						break;
					case 5:
						// Enable all tanks.
						if (tk.id > 10)
						{
							tk.dead = true;
							tk.gameObject.SetActive(false);
						}
						else
						{
							tk.dead = false;
							tk.ShowTank(false);
						}
						break;
					default:
						break;
				}
			}
		}
	}

	/// <summary>
	/// The index is into the tanks array, so it equals the tank id minus one.
	/// </summary>
	public void ShowTank(int index, bool show = true)
	{
		tanks[index].gameObject.SetActive(show);
	}

	public void HideTanks()
	{
		foreach(Tank tk in _tanks.Values)
		{
			tk.gameObject.SetActive(false);
		}
	}



	/// <summary>
	/// Every listed id must already be in the dictionaries, or indexing throws. The firing range
	/// uses ids 1 to 7, all on the player side. Otherwise blue is ids 1 to 5 and red is ids 6 to
	/// 21.
	/// </summary>
	private void _InitTankArrays()
	{
		if (DebugPanel.FIRING_RANGE)
		{
			_tankArray = new Tank[]
			{
				_tanks[1], _tanks[2], _tanks[3],
				_tanks[4], _tanks[5], _tanks[6],
				_tanks[7],
			};

			_playerTankArray = new Tank[]
			{
				_playerTanks[1], _playerTanks[2], _playerTanks[3],
				_playerTanks[4], _playerTanks[5], _playerTanks[6],
				_playerTanks[7],
			};

			_enemyTankArray = new Tank[0];
		}
		else
		{
			_tankArray = new Tank[]
			{
				_tanks[1], _tanks[2], _tanks[3],
				_tanks[4], _tanks[5], _tanks[6],
				_tanks[7], _tanks[8], _tanks[9],
				_tanks[10],_tanks[11],_tanks[12],
				_tanks[13],_tanks[14],_tanks[15],
				_tanks[16],_tanks[17],_tanks[18],
				_tanks[19],_tanks[20],_tanks[21],
			};

			_playerTankArray = new Tank[]
            {
				_playerTanks[1], _playerTanks[2], _playerTanks[3],
				_playerTanks[4], _playerTanks[5],
            };

			_enemyTankArray = new Tank[]
			{
				_enemyTanks[6], _enemyTanks[7], _enemyTanks[8],
				_enemyTanks[9], _enemyTanks[10],_enemyTanks[11],
				_enemyTanks[12],_enemyTanks[13],_enemyTanks[14],
				_enemyTanks[15],_enemyTanks[16],_enemyTanks[17],
				_enemyTanks[18],_enemyTanks[19],_enemyTanks[20],
				_enemyTanks[21],
			};
		}
	}

	private void _InitTanks()
	{
		// Each tank gets the shared generator in array order, so this order must match on both
		// devices.
		for (int i = 0; i < tankCount; i++)
		{
			tanks[i].Init(random);
		}
	}

	/* MATCH STATE ------------------------------------------------------------------------------*/

	public void SetPlayerDetails(string deviceName, int armySpriteIndex)
	{
		// Pass and play uses the localized label with <n> replaced by 1 or 2. Otherwise the given
		// device name is used.
		if (invertAllTheThings)
		{
			_redArmyName = (Game.MULTI_MODE == false && Game.AI_MODE == false) ? LocMaster.GetText("STR_GAME_14").Replace("<n>", "2") : deviceName;
			_redArmyIcon = Game.Instance.armySprites[armySpriteIndex];
		}
		else
		{
			_blueArmyName = (Game.MULTI_MODE == false && Game.AI_MODE == false) ? LocMaster.GetText("STR_GAME_14").Replace("<n>", "1") : deviceName;
			_blueArmyIcon = Game.Instance.armySprites[armySpriteIndex];
		}

		// Outside multiplayer, the opponent gets a different sprite drawn with UnityEngine.Random,
		// which does not touch the synced generator.
		if (Game.MULTI_MODE == false)
		{
			int randomSpriteIndex = armySpriteIndex;
			do
			{
				randomSpriteIndex = UnityEngine.Random.Range(0, Game.Instance.armySprites.Length);
			}
			while (randomSpriteIndex == armySpriteIndex);

			SetEnemyDetails(string.Empty, randomSpriteIndex);
		}
	}

	public void SetEnemyDetails(string deviceName, int armySpriteIndex)
	{
		if (invertAllTheThings == false)
		{
			_redArmyName = (Game.MULTI_MODE == false && Game.AI_MODE == false) ? LocMaster.GetText("STR_GAME_14").Replace("<n>", "2") : deviceName;
			// Against the AI, the icon comes from aiArmySprites indexed by CPU difficulty rather
			// than from the given index.
			_redArmyIcon = Game.AI_MODE ? Game.Instance.aiArmySprites[(int)RulesPanel.CPUDifficulty] : Game.Instance.armySprites[armySpriteIndex];
		}
		else
		{
			_blueArmyName = (Game.MULTI_MODE == false && Game.AI_MODE == false) ? LocMaster.GetText("STR_GAME_14").Replace("<n>", "1") : deviceName;
			_blueArmyIcon = Game.AI_MODE ? Game.Instance.aiArmySprites[(int)RulesPanel.CPUDifficulty] : Game.Instance.armySprites[armySpriteIndex];
		}
	}


	private void _SetTankColours()
	{
		Game g = Game.Instance;

		Color blueCol = g.playerColor;
		Color redCol = g.enemyColor;

		bool invert = invertColours;

		foreach (Tank tk in _playerTankArray)
		{
			tk.colour = invert ? redCol : blueCol;
		}

		foreach (Tank tk in _enemyTankArray)
		{
			// In mission mode the enemy is always red, whatever the inversion.
			tk.colour = Game.MISSION_MODE ? redCol : invert ? blueCol : redCol;
		}
	}

	public void SetMatchState(MatchState newState)
	{
		if (Game.Instance.AR_MODE)
		{
			UI_AR.ChangeMatchUIState(newState);
		}
		// The state is stored before the switch runs, so a nested SetMatchState inside a case
		// overwrites it. States without a case only change the stored value.
		_currentState = newState;

		switch (newState)
		{
			default:
				// Do nothing.
				break;
			case MatchState.WaitForStart:
				{
					Game.Instance.WorldScreen.ShowScreen();
					break;
				}
			case MatchState.Initialising:
				{
					// The peer's ReceiveNetworkStartGame reacts to this message by pressing the
					// world screen's tank button.
					NetMessage.SendMessage msg = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.StartedGame, 64);
					msg.Send();

					Game.Instance.WorldScreen.HideScreen();
					// The UI objects are found once and reused when the match restarts.
					if (_matchUI == null)
					{
						_matchUI = UnityEngine.Object.FindObjectOfType<MatchUI>();
						_tankUI = UnityEngine.Object.FindObjectOfType<TankUI>();
						_tankSelectUI = UnityEngine.Object.FindObjectOfType<TankSelectUI>();
						if (!Game.AI_MODE && !Game.MULTI_MODE)
						{
							// Pass and play needs a second selector for red, cloned from the first
							// one under the same parent.
							_redTankSelectUI = UnityEngine.Object.Instantiate<TankSelectUI>(_tankSelectUI);
							_redTankSelectUI.transform.SetParent(_tankSelectUI.transform.parent, false);
						}
						_coUI = UnityEngine.Object.FindObjectOfType<COUI>();
						_vsUI = UnityEngine.Object.FindObjectOfType<VSUI>();
						_rematchUI = UnityEngine.Object.FindObjectOfType<RematchUI>();
						_tutorialUI = UnityEngine.Object.FindObjectOfType<TutorialUI>();
						_dangerBanners = UnityEngine.Object.FindObjectOfType<DangerBanners>();
						_wallBoundary = UnityEngine.Object.FindObjectOfType<WallBoundary>();
					}

					_coUI.ResetCharge();
					if (!DebugPanel.ITEM_DROPS)
						_tankSelectUI.Reset(!invertAllTheThings);
					if (_redTankSelectUI != null)
						_redTankSelectUI.Reset(false);
					if (Game.Instance.AR_MODE)
					{
						UI_AR.ResetMatchUI();
					}
					_missionTanks.Clear();
					_prev_select_dead = new bool[3];
					_red_prev_select_dead = new bool[3];

					_round = 0;
					_playerWins = 0;
					_enemyWins = 0;

					_resolveIndex = _INVALID_RESOLVE_INDEX;

					// Makes the first turn of the first round go to the player.
					_previousState = MatchState.EnemyTurn;
					_playerRematch = RematchState.None;
					_enemyRematch = RematchState.None;

					// The first run collects tanks from Game.Instance. Later runs only reset the
					// existing ones.
					if (_tanks == null)
					{
						_tanks = new Dictionary<int, Tank>();
						_playerTanks = new Dictionary<int, Tank>();
						_enemyTanks = new Dictionary<int, Tank>();

						if (DebugPanel.FIRING_RANGE)
						{
							Game.Instance.RangeTanksParent.gameObject.SetActive(true);
							Game.Instance.PlayerTanksParent.gameObject.SetActive(false);
							Game.Instance.EnemyTanksParent.gameObject.SetActive(false);
							foreach (Tank t in Game.Instance.rangeTanks)
							{
								if (!_tanks.ContainsKey(t.id))
								{
									_tanks.Add(t.id, t);
									t.supportPower.Reset(t, true);
								}
								if (!_playerTanks.ContainsKey(t.id))
								{
									_playerTanks.Add(t.id, t);
								}
							}
						}
						else
						{
							Game.Instance.PlayerTanksParent.gameObject.SetActive(true);
							Game.Instance.EnemyTanksParent.gameObject.SetActive(true);
							foreach (Tank t in Game.Instance.playerTanks)
							{
								if (!_tanks.ContainsKey(t.id))
								{
									_tanks.Add(t.id, t);
									t.supportPower.Reset(t, true);
								}
								if (!_playerTanks.ContainsKey(t.id))
								{
									_playerTanks.Add(t.id, t);
								}
							}

							foreach (Tank t in Game.Instance.enemyTanks)
							{
								if (!_tanks.ContainsKey(t.id))
								{
									_tanks.Add(t.id, t);
									t.supportPower.Reset(t, true);
								}
								if (!_enemyTanks.ContainsKey(t.id))
								{
									_enemyTanks.Add(t.id, t);
								}
							}
						}
						// The arrays must exist before Init, origins and colours, because all
						// three read them.
						_InitTankArrays();
						_InitTanks();
						_InitTankOrigins();
						_SetTankColours();
					}
					else
					{
						_ResetTanks(false, false);
					}

					HideTanks();
					if (Game.MISSION_MODE)
					{
						_currentLevel = _missionAssets[Game.Instance.missionNum].GetNextMission();
					}
					else if (DebugPanel.FIRING_RANGE)
					{
						_currentLevel = Game.Instance.firingRangeLevel;
					}
					else
					{
						// Keeps drawing until the level differs from the previous one. It stops
						// after the first draw when a test or first level is set, or when the pool
						// holds exactly one map. Every pass consumes a random draw, which both
						// devices must match.
						TextAsset previousLevel = _currentLevel;
						do
						{
							int index = (RulesPanel.MapPool.Count > 0) ? random.Next(0, RulesPanel.MapPool.Count, "MatchState.Initialising : selectedLevel =") : random.Next(0, _levelAssets.Length, "MatchState.Initialising : selectedLevel =");
                            if (RulesPanel.MapPool.Count > 0)
                            {
                                _currentLevel = Game.Instance.GetRandoMapFromPool(RulesPanel.MapPool)[index];
                            }
                            else
                            {
                                _currentLevel = (_testLevel != null) ? _testLevel : ((_firstLevel != null) ? _firstLevel : _levelAssets[index]);
                            }
                            // Continue to select a new level if:
                            // - no _testLevel is set.
                            // - no _firstLevel is set.
                            // - we've not selected a new level.
                            // - the map pool does not hold exactly one map.
                            if (previousLevel != _currentLevel || RulesPanel.MapPool.Count == 1)
                                break;
                        }
						while (_testLevel == null && _firstLevel == null);
						_firstLevel = null;
					}

					// Obstacles are built from this grid below.
					_obstacleGrid = CSVReader.SplitCsvGrid(_currentLevel.text);

					_season = (_testSeason != Season.Random) ? _testSeason : (Season)random.Next(2, "MatchState.Initialising : this._season");
					EnviromentColorMapping.SetSeason(_season);

					if (DebugPanel.FIRING_RANGE == false)
					{
						// Only need to do this once in Story mode
						if (Game.MISSION_MODE == false || FirstMission)
						{
							_matchUI.MatchStart();
						}

						if (Game.MISSION_MODE == false)
						{
							_vsUI.CycleVersus();
						}
					}

					// The walls get their own System.Random from the seed, so both devices build
					// the same layout.
					WallBoundary.InitWall( new System.Random( _seed ) );
					ObstacleManager.InitObstacles(_obstacleGrid, random, 0.1f);

					// Missions move on at once, while other modes give the versus display 2 s.
					DelayState(Match.MatchState.MatchStarting, ( Game.MISSION_MODE ) ? 0f : 2f);

					break;
				}
			case MatchState.MatchStarting:
				{
					// Polls every 0.1 s until the obstacle manager reports at least one obstacle,
					// then waits 0.5 s.
					if (ObstacleManager.Obstacles.Count > 0)
					{
						DelayState(Match.MatchState.MatchStarted, (DebugPanel.FIRING_RANGE == true || Game.MISSION_MODE == true) ? 0.5f : 0.5f);
					}
					else
					{
						// Polls again every 0.1 s while obstacles are still being built.
						DelayState(Match.MatchState.MatchStarting, 0.1f);
					}
					break;
				}
			case MatchState.MatchStarted:
				{
					// Expects a CollisionDebugDraw in the scene.
					GameObject.FindObjectOfType<CollisionDebugDraw>().NewObstacles();
					SetMatchState(MatchState.Ready);
					break;
				}
			case MatchState.Resetting:
				{
					// Captured before _ResetTanks revives the dead tanks, so the next selector can
					// show which of the first three were lost.
					_prev_select_dead[0] = myTanks[0].dead;
					_prev_select_dead[1] = myTanks[1].dead;
					_prev_select_dead[2] = myTanks[2].dead;
					_red_prev_select_dead[0] = enemyTanks[0].dead;
					_red_prev_select_dead[1] = enemyTanks[1].dead;
					_red_prev_select_dead[2] = enemyTanks[2].dead;
					_ResetTanks(true, true);
					Game.ClearItems();
					ItemDropManager.Reset();
					_RemoveAllNukes();
					_missionTanks.Clear();
					_missionTurnCount = 0;

					// A new level is picked and built in place. Walls are not rebuilt.
					if (RulesPanel.RAND_ENV)
					{
						TextAsset previousLevel = _currentLevel;
						do
						{
							int index = random.Next(0, _levelAssets.Length, "MatchState.Resetting : selectedLevel =");
							_currentLevel = (_testLevel != null) ? _testLevel : ((_firstLevel != null) ? _firstLevel : _levelAssets[index]);
						}
						while (previousLevel == _currentLevel && (_testLevel == null && _firstLevel == null));
						_firstLevel = null;

						_obstacleGrid = CSVReader.SplitCsvGrid(_currentLevel.text);

						// No need to reintialise the walls.

						ObstacleManager.InitObstacles(_obstacleGrid, random, 0.1f);
					}
					else if (DebugPanel.REGEN_ENV)
					{
						ObstacleManager.RegenObstacles(0.1f);
					}

					SetMatchState(MatchState.Ready);
					break;
				}
			case MatchState.Ready:
				{
					if (DDAudio.MusicPlaying(Game.Instance.gameMusic.clip) == false)
					{
						DDAudio.PlayMusic(Game.Instance.gameMusic.clip, 0f);
					}

					// Mission tank positions may have changed, so the origins are rebuilt.
					if (Game.MISSION_MODE)
					{
						_InitTankOrigins();
					}

					_playerHasWon = false;
					_enemyHasWon = false;
					// With both indices at -1, the first increment of the new round lands on slot
					// 0.
					_playerActiveTank = _INVALID_TANK_INDEX;
					_enemyActiveTank = _INVALID_TANK_INDEX;
					_localTanksSelected = false;
					_enemyTanksSelected = false;

					// Firing range go directly to play.
					// Drop debug go directly to play.
					if (DebugPanel.FIRING_RANGE || DebugPanel.ITEM_DROPS)
					{
						// The item drop debug path gives random powers to both sides once, in
						// round 0, and skips the selectors.
						if (DebugPanel.ITEM_DROPS && _round == 0)
						{
							SupportPower[] playerSupportPowers = new SupportPower[]
							{
								SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random ),
								SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random ),
								SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random ),
								SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random ),
								SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random )
							};

							SupportPower[] enemySupportPowers = new SupportPower[]
							{
							SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random ),
							SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random ),
							SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random ),
							SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random ),
							SupportPowerManager.GetSupportPowerFromType( SupportPower.SupportType.Random )
							};

							SetPlayerSupportPowers(playerSupportPowers);
							if (!DebugPanel.FIRING_RANGE) SetEnemySupportPowers(enemySupportPowers); // the range has no red side
						}
						ShowTanks();
						SetMatchState(MatchState.RoundStarting);
					}
					else
					{
						DelayState(MatchState.TankSelect, 0.5f);
					}

					break;
				}
			// Re-entered on each step. It shows the blue selector until the local side has picked,
			// then the red selector in pass and play, or polls every 0.1 s for the remote or AI
			// pick.
			case MatchState.TankSelect:
				{
					// Display the tank selection again if neither player has their tanks selected.
					if (_localTanksSelected == false)
					{
						_coUI.HidePortraits();
						// Passes the charge of blue ids 1 to 3 with the stored dead flags.
						_tankSelectUI.ShowSelector( _prev_select_dead, new Fixed[] { _playerTanks[1].charge, _playerTanks[2].charge, _playerTanks[3].charge } );
					}
					// Display the enemy tank selection if the game is 2 player network or pass and play or the Designers Debug
					else if (_enemyTanksSelected == false)
					{
						// Show Only player2 selection if player pass and play
						if (Game.AI_MODE == false && Game.MULTI_MODE == false)
						{
							_coUI.HidePortraits();
							_redTankSelectUI.ShowSelector( _red_prev_select_dead, new Fixed[] { _enemyTanks[6].charge, _enemyTanks[7].charge, _enemyTanks[8].charge } );
						}
						else
							DelayState(MatchState.TankSelect, 0.1f);
					}
					else
					{
						ShowTanks();
						SetMatchState(MatchState.RoundStarting);
					}
					break;
				}
			case MatchState.RoundStarting:
				{
					// MoveTanks, called each frame from UpdateTanks, drives the tanks home. This
					// polls until they arrive and obstacle generation finishes.
					if (_TanksMoving() || ObstacleManager.FinishedGen == false)
					{
						DelayState(MatchState.RoundStarting, 0.1f);
					}
					else
					{
						_round++;
						// Only need to play these in the firest fight in Story Mode.
						if (Game.MISSION_MODE == false || FirstMission)
						{
							_wallBoundary.WallsIn();
						}
						// _turnCount is 0 at this point, so settling happens with a false flag.
						_SettleTanks();

						if (DebugPanel.FIRING_RANGE)
						{
							// The firing range has no sync step and alternates turn states
							// directly.
							SetMatchState(_previousState == MatchState.EnemyTurn ? MatchState.PlayerTurn : MatchState.EnemyTurn);
						}
						else
						{
							if (Game.MISSION_MODE == false || FirstMission)
							{
								_matchUI.RoundStart(_missionTanks.Count, Game.MISSION_MODE ? Game.Instance.missionNum : -1, Game.TUTORIAL_MODE ? false : Game.Instance.missionNum == _missionAssets.Length);
								DelayState(MatchState.WaitForSync, Game.MISSION_MODE ? 3f : 3f);
							}
							else
							{
								DelayState(MatchState.WaitForSync, 0.1f);
							}
						}
					}

					break;
				}
			// Sends the generator's debug value once per round and waits for the peer's value.
			// Outside multiplayer it passes straight away. If this device sent 42, a received 42
			// lets play go on, and any other value shows an error and quits the match.
			case MatchState.WaitForSync:
				{
					if (_sentSync < 0)
					{
						_sentSync = randomDebug;
						SendSync(_sentSync);
					}

					if (_recievedSync >= 0 || Game.MULTI_MODE == false)
					{
						if (_recievedSync == _sentSync || Game.MULTI_MODE == false)
						{
							_recievedSync = _sentSync = -1;

							// If Story mode and an item drop item is due
							if (Game.MISSION_MODE && ItemDropManager.SpawnCount > 0)
							{
								// In missions, a pending drop is spawned before the first turn.
								ItemDropManager.SpawnItemDrop( random, true, false );
								SetMatchState( MatchState.ItemDrop );
							}
							else
							{
								// Missions always give the turn to the player.
								SetMatchState((_previousState == MatchState.EnemyTurn || Game.MISSION_MODE) ? MatchState.PlayerTurn : MatchState.EnemyTurn);
							}
						}
						else
						{
							_recievedSync = _sentSync = -1;
							InternalAlert.ShowAlert(LocMaster.GetText("STR_ERROR_03"), LocMaster.GetText("STR_ERROR_04"));
							Game.Instance.QuitMatch();
						}
					}
					else
					{
						DelayState(MatchState.WaitForSync, 0.1f);
					}
					break;
				}
			case MatchState.PlayerTurn:
				{
					_turnCount++;

					_ResetActivePower();

					if (DebugPanel.MANUAL_ORDER == false)
					{
						// Uses the wrapping setter. If slots 0 and 1 are dead and the index is -1,
						// it steps to 0, then 1, then 2 and stops at 2.
						do
						{
							playerActiveTank++;
						}
						while (playerTanks[playerActiveTank].dead);
						playerTanks[playerActiveTank].SetAsActive();
					}

					_previousState = MatchState.PlayerTurn;

					if (DebugPanel.MANUAL_ORDER == false)
					{
						if (blueNuke == false)
						{
							_tankUI.SelectTank(tanks, tankCount, ActiveTank);
						}
					}

					if (DebugPanel.FIRING_RANGE == false)
					{
						_matchUI.TurnStart(true, MissionInfo);
					}

					// The danger banners are shown in the player colour when the local side is red
					// against a remote or AI opponent, meaning it is the other side's turn.
					if ((invertAllTheThings && (Game.MULTI_MODE || Game.AI_MODE)))
					{
						_dangerBanners.ShowDangerBanners(Game.Instance.playerColor);
					}
					else if (Game.MULTI_MODE || Game.AI_MODE)
					{
						_dangerBanners.HideDangerBanners();
					}

					break;
				}
			case MatchState.EnemyTurn:
				{
					_turnCount++;

					_ResetActivePower();

					// The AI needs automatic rotation, so the AI forces it even under
					// MANUAL_ORDER.
					if (DebugPanel.MANUAL_ORDER == false || Game.AI_MODE == true)
					{
						do
						{
							enemyActiveTank++;
						}
						while (enemyTanks[enemyActiveTank].dead);
						enemyTanks[enemyActiveTank].SetAsActive();
					}

					_previousState = MatchState.EnemyTurn;

					if (DebugPanel.MANUAL_ORDER == false || Game.AI_MODE == true)
					{
						if (redNuke == false)
						{
							_tankUI.SelectTank(tanks, tankCount, ActiveTank);
						}
					}

					if (DebugPanel.FIRING_RANGE == false)
					{
						_matchUI.TurnStart(false, string.Empty);
					}

					if ((invertAllTheThings == false && (Game.MULTI_MODE || Game.AI_MODE)))
					{
						_dangerBanners.ShowDangerBanners(Game.Instance.enemyColor);
					}
					else
					{
						_dangerBanners.HideDangerBanners();
					}

					break;
				}
			case MatchState.ItemDrop:
				{
					// Waits for the drop, then gives the turn to the side after the last one.
					// Missions always go to the player.
					DelayState((_previousState == MatchState.EnemyTurn || Game.MISSION_MODE) ? MatchState.PlayerTurn : MatchState.EnemyTurn, (float)ItemDropManager.ITEM_DROP_TIME + ((float)ItemDropPlane.FLIGHT_TIME / 2f));
					break;
				}
			case MatchState.Settling:
				{
					// Settling itself runs in FixedUpdateTanks. Entering the state only hides the
					// active tank indicators.
					for (int i = 0; i < tanks.Length; i++)
					{
						_tankUI.HideActiveTankIndicator(tanks[i]);
					}
					break;
				}
			case MatchState.KO:
				{
					_dangerBanners.HideDangerBanners();
					break;
				}
			case MatchState.RoundEnding:
				{
					_rematchUI.HideRematchUI();
					_tankUI.HideMissionMoveCounter();
					_RemoveAllNukes();
					_dangerBanners.HideDangerBanners();
					// The round win flags come from CheckRoundWinner in _DoNextTurn. When both
					// sides are wiped out, both flags are set and both sides score.
					_turnCount = 0;
					if (_playerHasWon)
					{
						_playerWins++;
					}
					if (_enemyHasWon)
					{
						_enemyWins++;
					}

					foreach (Tank t in _tankArray)
					{
						t.SetNotReachedTarget();
					}

					// _CheckWinner overwrites the round flags with match results.
					if (_CheckWinner())
					{
						SetMatchState(MatchState.MatchOver);
					}
					else if (Game.MISSION_MODE == false)
					{
						_wallBoundary.WallsOut();
						ObstacleManager.OutroObstacles(0.4f);
						// Recomputes the round flags after _CheckWinner cleared them, before
						// RoundEnd shows them.
						CheckRoundWinner();
						_matchUI.RoundEnd();
						DelayState(MatchState.RoundEnded, 2f);
					}
					else
					{
						ObstacleManager.OutroObstacles(0.4f);
						DelayState(MatchState.RoundEnded, LastMission ? 0 : 0.5f );
					}

					break;
				}
			case MatchState.RoundEnded:
				{
					if (Game.MISSION_MODE)
					{
						DelayState(MatchState.Transition, LastMission ? 0 : 0.5f );
					}
					else
					{
						DelayState(MatchState.Transition, 2f);
					}
					break;
				}
			case MatchState.Transition:
				{
					if (_TanksMoving())
					{
						DelayState(MatchState.Transition, 0.1f);
					}
					else
					{
						HideTanks();
						SetMatchState(MatchState.Resetting);
					}
					break;
				}
			case MatchState.MatchOver:
				{
					if (Game.MISSION_MODE == false || LastMission)
					{
						_wallBoundary.WallsOut();
					}
					if (_missionAssets[Game.Instance.missionNum].HasNextMission() == true)
					{
						ObstacleManager.OutroObstacles(0.4f);
					}

					_coUI.HidePortraits();
					DelayState(MatchState.Results, LastMission ? 0 : 0.5f );
					break;
				}
			case MatchState.Results:
				{
					// Recomputes the match flags for MatchEnd and for the mission replay check.
					_CheckWinner();

					_matchUI.MatchEnd( LastMission, _missionTanks.Count );

					if (Game.MISSION_MODE)
					{
						if (_enemyHasWon)
						{
							// A lost mission is queued for replay before the next mission is
							// checked.
							_missionAssets[Game.Instance.missionNum].ReplayMission();
						}

						if (_missionAssets[Game.Instance.missionNum].HasNextMission())
						{
							DelayState(MatchState.Restarting, 0f);
						}
						else
						{
							DelayState(MatchState.PostResults, 2.6f);
						}
					}
					else
					{
						DelayState(MatchState.PostResults, 6f);
					}
					break;
				}
			case MatchState.PostResults:
				{
					if (Game.MISSION_MODE)
					{
						Game.Instance.welcomeScreen.ShowScreen();
						DelayState(MatchState.Quitting, 4.5f);
					}
					else
					{
						_rematchUI.ShowRematchUI();
						SetMatchState(MatchState.Rematching);
					}
					break;
				}
			case MatchState.Rematching:
				{
					// DESYNC_TEST restarts at once. Otherwise both votes must be Rematch to
					// restart, and any Cancel quits.
					if (Game.Instance.DESYNC_TEST || (_playerRematch != RematchState.None && _enemyRematch != RematchState.None))
					{
						if (Game.Instance.DESYNC_TEST || (_playerRematch == RematchState.Rematch && _enemyRematch == RematchState.Rematch))
						{
							SetMatchState(MatchState.Restarting);
						}
						else
						{
							SetMatchState(MatchState.Quitting);
						}
					}
					else
					{
						DelayState(MatchState.Rematching, 0.1f);
					}
					break;
				}
			case MatchState.Restarting:
				{
					if (Game.MISSION_MODE == false)
					{
						_matchUI.MatchExit();
					}

					_playerRematch = RematchState.None;
					_enemyRematch = RematchState.None;

					// Clears the board before Initialising, which keeps the existing tanks and
					// only resets them.
					_ResetTanks( true, true );
					_tankUI.HideTankHealths(tanks, tankCount);
					_tankUI.HideTankWeakSpots(tanks, tankCount);
					Game.ClearItems();
					Game.ClearDebris();
					ItemDropManager.Reset();

					SetMatchState(MatchState.Initialising);
					break;
				}
			case MatchState.Quitting:
				{
					if (Game.MISSION_MODE == false)
					{
						_matchUI.MatchExit();
					}

					Game.Instance.QuitMatch();
					break;
				}
			case MatchState.Exiting:
				{
					for (int i = 0; i < _missionAssets.Length; i++)
					{
						_missionAssets[i].Reset();
					}

					UnityEngine.Object.FindObjectOfType<GestureHelper>().HideHelper();

					// Mission mode is turned off first, so the colours and origins below use the
					// regular layout.
					Game.MISSION_MODE = false;
					_SetTankColours();
					_InitTankOrigins();
					_ResetTanks( true, true );
					HideTanks();
					ShowTanks();
					_tankUI.HideTankHealths(tanks, tankCount);
					_tankUI.HideTankWeakSpots(tanks, tankCount);
					_matchUI.HideAll();
					_tankUI.HideMissionMoveCounter();
					_rematchUI.HideRematchUI();
					_dangerBanners.HideDangerBanners();
					TankArrow.Hide();
					Game.ClearItems();
					Game.ClearDebris();
					ItemDropManager.Reset();

					// Only the latest delayed transition can be stopped. A delay started earlier
					// still fires.
					if (_delayState != null)
					{
						Game.Instance.StopCoroutine(_delayState);
					}
					// Nothing else done while exiting.
					break;
				}
		}
	}

	private void _ResetActivePower()
	{
	}

	private void _DoNextTurn()
	{
		// The firing range never ends rounds and always returns to the player turn.
		if (DebugPanel.FIRING_RANGE)
		{
			SetMatchState(MatchState.PlayerTurn);
		}
		else if (CheckRoundWinner() == false)
		{
			// Missions drop when spawns are pending, no drop is present, and the active tank's
			// support has fewer than one hit left. Other modes need a drop chance, the ITEM_DROPS
			// debug flag, no drop present, more than two turns, and the drop counter at 0 or
			// below.
			if ((Game.MISSION_MODE && ItemDropManager.SpawnCount > 0 && ItemDropManager.ItemDropCount < 1 && ActiveTank.supportPower.hits < Fixed.One)
				|| ((Game.MISSION_MODE == false && RulesPanel.ItemDropChance != RulesPanel.ItemChance.None && DebugPanel.ITEM_DROPS && ItemDropManager.ItemDropCount < 1 && _turnCount > 2 && _dropCounter <= 0)) )
			{
				playerTurnKills = 0;
				enemyTurnKills = 0;

				ItemDropManager.SpawnItemDrop( random, true, false );
				SetMatchState(MatchState.ItemDrop);
			}
			else
			{
				// Only turns without a drop reduce the counter.
				_dropCounter -= 1;
				playerTurnKills = 0;
				enemyTurnKills = 0;

				SetMatchState((_previousState == MatchState.EnemyTurn || Game.MISSION_MODE) ? MatchState.PlayerTurn : MatchState.EnemyTurn);
			}
		}
		else
		{
			SetMatchState(MatchState.RoundEnding);
		}

		// Input feedback is cleared after every finished settle.
		Game.OnPlayerInput(0f);
	}

	public void SetDropCounter()
	{
		// The enum value of the drop chance is used as the number of turns to count down.
		_dropCounter = (int)RulesPanel.ItemDropChance;
	}

	/* PRIVATE SYNC FUNCTIONS -------------------------------------------------------------------*/

	public void SendSync(int sentSync)
	{
		// Carries one integer, which RecieveSync reads on the peer.
		NetMessage.SendMessage msg = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.Sync, 64);
		msg.Add(sentSync);
		msg.Send();
	}

	public void RecieveSync(NetMessage.RecievedMessage msg)
	{
		// WaitForSync polls for this value to become non-negative.
		msg.NextInteger(out _recievedSync);
	}

	/* PRIVATE REMATCH FUNCTIONS ----------------------------------------------------------------*/

	public void SendRematchState(RematchState state)
	{
		// The local vote is always sent. Outside multiplayer, or when the vote is not Rematch, the
		// opponent's vote is set to the same value, so a Cancel ends Rematching on the next check.
		_playerRematch = state;

		NetMessage.SendMessage msg = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.Rematch, 64);
		msg.Add((int)_playerRematch);
		msg.Send();

		if (Game.MULTI_MODE == false || state != RematchState.Rematch)
		{
			_enemyRematch = state;
		}
	}

	public void RecieveRematchState(NetMessage.RecievedMessage msg)
	{
		// The first remote vote sticks. A message without an integer counts as Cancel.
		if (_enemyRematch == RematchState.None)
		{
			int state;
			if (msg.NextInteger(out state))
			{
				_enemyRematch = (RematchState)state;
			}
			else
			{
				_enemyRematch = RematchState.Cancel;
			}
		}
	}

	/* TANK INPUT -------------------------------------------------------------------------------*/

	public void SendInput(Tank activeTank, Fixed2 force, Fixed cameraYRotation)
	{
		// Applies the launch locally, and in network matches sends it and starts resolve indexing
		// at 0. When ReceiveNetworkTankLaunch replays a remote launch through here, myTurn is
		// false, so the message is not sent back.
		_cameraYRotation = cameraYRotation;
		activeTank.SetInput(force);
		activeTank.selectionCircle.enabled = false;
		if (_networkMatch)
		{
			_SendNetworkTankLaunch(activeTank, force, cameraYRotation);
			_resolveIndex = 0;
		}
		SetMatchState(MatchState.Settling);
	}

	public void FixedUpdateTanks()
	{
		if (0 < tankCount)
		{
			// Tanks step every frame. Only the settling state runs nukes and collision resolution.
			bool settling = MatchState.Settling == _currentState;

			for (int i = 0; i < tankCount; i++)
			{
				if ( tanks[i].dead == false )
				{
					// The tick flag is true while settling, and also in any state after EnemyTurn
					// during the last mission.
					tanks[i].FixedTick(settling || ((int)_currentState > (int)MatchState.EnemyTurn && LastMission) );
				}
			}

			// Do not allow the round to end when each Nuke holder is working on it.
			if (settling)
			{
				for (int i = 0; i < _nukePowers.Count; i++)
				{
					_nukePowers[i].FixedTick();
				}

				// While settling, resolve all the collisions.
				CollisionResolver.Resolve( tanks, random, _resolveIndex );

				// Settling ends only when no tank, nuke or obstacle is busy. The tanks are then
				// settled, the resolve index is cleared and the next turn starts.
				if (_AnyTankDoingAnythingOfNote() == false && ObstacleManager.IsBusy == false )
				{
					// When the round is over and all the tanks are at rest, settle them and show the next turn.
					_SettleTanks();
					_resolveIndex = _INVALID_RESOLVE_INDEX;
					_DoNextTurn();
				}
				else
				{
					_resolveIndex++;
				}
			}
		}
	}


	private bool _AnyTankDoingAnythingOfNote()
	{
		// In the last mission, a player round win ends settling at once.
		if( Game.MISSION_MODE && LastMission )
		{
			CheckRoundWinner();
			if (_playerHasWon)
			{
				return false;
			}
		}

		for (int i = 0; i < tanks.Length; i++)
		{
			if ( tanks[i].dead == false )
			{
				// A tank is busy if its input direction exceeds the threshold, its velocity is not
				// zero, or its support power is active.
				if (tanks[i].direction.magnitude > _TANK_SETTLE_TEST || Fixed.Zero < tanks[i].velocity.sqrMagnitude || tanks[i].supportPower.active)
				{
					return true;
				}
			}
		}

		for (int i = 0; i < _nukePowers.Count; i++)
		{
			if (_nukePowers[i].WaitForNuke == true)
			{
				return true;
			}
		}

		return false;
	}

	public void UpdateTanks()
	{
		if (0 < tankCount)
		{
			// Tanks drive to their home slots only around round start and round end.
			if (_currentState == MatchState.RoundStarting || _currentState == MatchState.RoundEnding || _currentState == MatchState.RoundEnded || _currentState == MatchState.Transition)
			{
				MoveTanks();
			}
			if ((int)_currentState >= (int)MatchState.Results)
			{
				HopTanks();
			}

			// Health bars are shown from RoundStarting up to, but not including, RoundEnding.
			if ((int)_currentState >= (int)MatchState.RoundStarting && (int)_currentState < (int)MatchState.RoundEnding)
			{
				_tankUI.ShowTankHealths(tanks, tankCount);

				// Within that range, weak spots and troop visibility apply from Settling through
				// KO.
				if ((int)_currentState >= (int)MatchState.Settling)
				{
					// Hide the troop when the active tank is close to the camera.
					if (ActiveTank != null && !ActiveTank.dead)
					{
						// Hides the troop when the camera is within the scaled distance, and shows
						// it again when the tank is not holding power.
						if (Vector3.Distance(ActiveTank.transform.position, Game.Instance.WorldCamera.transform.position) < CAMERA_TROOP_HIDE_DISTANCE * Game.WorldScalar)
						{
							ActiveTank.HideTroop();
						}
						else if (ActiveTank.power <= Fixed.Zero)
						{
							ActiveTank.ShowTroop();
						}
					}

					_tankUI.ShowTankWeakSpots(tanks, tankCount);
				}
			}
			else
			{
				_tankUI.HideTurnOrders();
				_tankUI.HideTankHealths(tanks, tankCount);
				_tankUI.HideTankWeakSpots(tanks, tankCount);
			}

			// Always show support power icons on both teams.
			if ( (int)_currentState >= (int)MatchState.TankSelect && (int)_currentState < (int)MatchState.RoundEnding )
			{
				_tankUI.ShowSupportIcons(tanks, tankCount);
			}
			else
			{
				_tankUI.HideSupportIcons(tanks, tankCount);
			}
		}
	}

	public void RemoveTank(Tank tank)
	{
		// Removes the tank only from the side dictionaries, which changes the health sums and the
		// wrap limits of the active index setters.
		if (_playerTanks.ContainsValue(tank))
		{
			_playerTanks.Remove(tank.id);
		}

		if (_enemyTanks.ContainsValue(tank))
		{
			_enemyTanks.Remove(tank.id);
		}
	}

	public Tank GetTankAtScreenPos(Vector2 screen_pos)
	{
		Ray ray = Game.Instance.WorldCamera.ScreenPointToRay(screen_pos);
		Debug.DrawRay(ray.origin, ray.direction * 1000, Color.red);
		Tank[] tanks;
		// Pass and play picks the side whose turn it is. Networked and AI games only allow picking
		// the local side's tanks.
		if (Game.MULTI_MODE == false && Game.AI_MODE == false)
			tanks = playerTurn ? playerTanks : enemyTanks;
		else
			tanks = myTanks;
		for (int i = 0; i < tanks.Length; i++)
		{
			if (false == tanks[i].dead)
			{
				SphereCollider sphere = tanks[i].GetComponent<SphereCollider>();
				// A temporary sphere at the tank, twice the collider radius, is tested against the
				// ray and then destroyed. The first living tank hit in array order is returned.
				SphereCollider touchSphere = new GameObject("TempSphereTest").AddComponent<SphereCollider>();
				touchSphere.transform.parent = tanks[i].transform;
				touchSphere.transform.localPosition = Vector3.zero;
				touchSphere.center = sphere.center;
				touchSphere.radius = TOUCH_RADIUS_1 * sphere.radius;
				RaycastHit hit;
				bool touched = null != touchSphere && touchSphere.Raycast(ray, out hit, 1000);
				UnityEngine.Object.Destroy(touchSphere.gameObject);
				if (touched)
				{
					Debug.DrawRay(ray.origin, ray.direction * 1000, Color.green);
					return tanks[i];
				}
			}
		}
		return null;
	}

	private void MoveTanks()
	{
		if (DebugPanel.FIRING_RANGE == false)
		{
			// Only slotted tanks that are alive move. MoveToTarget drives each one toward its slot
			// until reachedTarget is set.
			for (int i = 0; i < _originalPositions.Length; i++)
			{
				if ( tanks[i].dead == false )
				{
					tanks[i].MoveToTarget(_originalPositions[i]);
				}
			}
		}
	}

	private void HopTanks()
	{
		// Living tanks hop on the results screens, but not in missions.
		if (Game.MISSION_MODE == false)
		{
			for (int i = 0; i < tankCount; i++)
			{
				if ( tanks[i].dead == false )
				{
					tanks[i].Hop();
				}
			}
		}
	}

	private bool _TanksMoving()
	{
		if (DebugPanel.FIRING_RANGE == false)
		{
			for (int i = 0; i < tankCount; i++)
			{
				// Dead tanks are ignored. The firing range never reports movement.
				if ( tanks[i].dead == false && tanks[i].reachedTarget == false)
				{
					return true;
				}
			}
		}

		return false;
	}

	private void _SettleTanks()
	{
		foreach (Tank tk in tanks)
		{
			// The flag is false before the first turn of a round and true after any turn.
			tk.Settle(0 < _turnCount);
		}
	}


	public void DirectActiveTank(Tank activeTank, Fixed2 force)
	{
		Tank tank = activeTank;
		if (null != tank)
		{
			// Forces up to PowerMin only aim: they show the troop, hide the arrow and clear power.
			// Larger forces set power to the force divided by PowerMax, so a force of 6 with
			// PowerMax 12 gives 0.5. Every call is then forwarded to the peer.
			tank.SetInputDirection(force);

			jFiz.TankFizz tankFizz = jFiz.TankThings;

			if (force.magnitude > (Fixed)tankFizz.PowerMin)
			{
				tank.HideTroop();

				Vector2 floatForce = (Vector2)force;
				CollisionDebugDraw.Instance.DrawShotPlot(tank, floatForce);
				TankArrow.Show(tank, floatForce);

				tank.SetTurretDirection(force);
				tank.power = force.magnitude / (Fixed)tankFizz.PowerMax;
				tank.selectionCircle.enabled = false;
				Game.OnPlayerInput(Mathf.Clamp01((float)tank.power));
			}
			else
			{
				if (Vector3.Distance(tank.transform.position, Game.Instance.WorldCamera.transform.position) > CAMERA_TROOP_HIDE_DISTANCE * Game.WorldScalar)
				{
					tank.ShowTroop();
				}

				CollisionDebugDraw.Instance.HideShotPlot();
				TankArrow.Hide();

				tank.power = Fixed.Zero;
				tank.selectionCircle.enabled = true;
				Game.OnPlayerInput(0f);
			}

			_SendNetworkTankDirect(activeTank, force);
		}
	}

	public void ReleaseActiveTank(Tank activeTank)
	{
		Tank tank = activeTank;
		if (null != tank)
		{
			tank.ResetInputDirection();
		}
	}


	private void _SendNetworkTankDirect(Tank activeTank, Fixed2 force)
	{
		// Aim and launch messages are only sent during the local side's turn in a network match.
		if (_networkMatch && myTurn)
		{
			NetMessage.SendMessage msg = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.TankDirect, 64);
			msg.Add(activeTank.id);
			msg.Add(force);
			msg.Send();
		}
	}

	public void ReceiveNetworkTankDirect(NetMessage.RecievedMessage msg)
	{
		int activeTankIndex = _INVALID_TANK_INDEX;
		// Reads the tank id, then the force, in the order _SendNetworkTankDirect writes them.
		// Unknown ids and short messages are ignored.
		if (msg.NextInteger(out activeTankIndex) && _tanks != null && _tanks.ContainsKey(activeTankIndex))
		{
			Fixed2 tankForce = Fixed2.zero;
			if (msg.NextFixed2(out tankForce))
			{
				DirectActiveTank(_tanks[activeTankIndex], tankForce);
			}
		}
	}

	private void _SendNetworkTankLaunch(Tank activeTank, Fixed2 force, Fixed cameraYRotation)
	{
		if (_networkMatch && myTurn)
		{
			NetMessage.SendMessage msg = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.TankLaunch, 64);
			msg.Add(activeTank.id);
			msg.Add(force);
			msg.Add(cameraYRotation);
			msg.Send();
		}
	}

	public void ReceiveNetworkTankLaunch(NetMessage.RecievedMessage msg)
	{
		int activeTankIndex = _INVALID_TANK_INDEX;
		// Reads id, force and camera yaw in the sender's order, then replays the launch through
		// SendInput.
		if (msg.NextInteger(out activeTankIndex) && _tanks != null && _tanks.ContainsKey(activeTankIndex))
		{
			Fixed2 tankForce = Fixed2.zero;
			if (msg.NextFixed2(out tankForce))
			{
				Fixed cameraRot = Fixed.Zero;
				if (msg.NextFixed(out cameraRot))
				{
					TankArrow.Hide();
					_tanks[activeTankIndex].SetAsActive();
					SendInput(_tanks[activeTankIndex], tankForce, cameraRot);
				}
			}
		}
	}


	public void SendNetworkTankActivateSupport(Tank firingTank, Fixed2 inputDirection, Fixed cameraYRotation)
	{
		_cameraYRotation = cameraYRotation;
		// The activation is sent before it is applied. Activate draws from the shared generator,
		// so both devices must call it at the same point in play.
		if (_networkMatch && myTurn)
		{
			NetMessage.SendMessage msg = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, Multiplayer.MessageSubType.TankSupportActivate, 64);
			msg.Add(firingTank.id);
			msg.Add(inputDirection);
			msg.Add(cameraYRotation);
			msg.Send();
		}

		firingTank.SetTurretDirection(inputDirection);
		firingTank.supportPower.Activate(null, random, inputDirection);
		firingTank.selectionCircle.gameObject.SetActive(false);
	}

	public void ReceiveNetworkTankActivateSupport(NetMessage.RecievedMessage msg)
	{
		int firinTankIndex = _INVALID_TANK_INDEX;
		// Applies the same turret direction and activation the sender did, using the received
		// camera yaw.
		if (msg.NextInteger(out firinTankIndex) && _tanks != null && _tanks.ContainsKey(firinTankIndex))
		{
			Fixed2 inputDirection = Fixed2.zero;
			if (msg.NextFixed2(out inputDirection))
			{
				Fixed cameraRot = Fixed.Zero;
				if (msg.NextFixed(out cameraRot))
				{
					_cameraYRotation = cameraRot;

					_tanks[firinTankIndex].SetTurretDirection(inputDirection);
					_tanks[firinTankIndex].supportPower.Activate(null, random, inputDirection);
				}
			}
		}
	}

	public void ReceiveNetworkStartGame(NetMessage.RecievedMessage msg)
	{
		// Starting a game on one device presses the tank button on the peer's world screen.
		Game.Instance.WorldScreen.TankButton();
	}

	private bool _CheckWinner()
	{
		_playerHasWon = false;
		_enemyHasWon = false;

		// Missions need one round win. Other modes need FirstToAmount, so a target of 3 and a
		// score of 3 to 1 means the player has won.
		if (_playerWins >= (Game.MISSION_MODE ? 1 : RulesPanel.FirstToAmount))
		{
			_playerHasWon = true;
		}
		if (_enemyWins >= (Game.MISSION_MODE ? 1 : RulesPanel.FirstToAmount))
		{
			_enemyHasWon = true;
		}

		return _playerHasWon || _enemyHasWon;
	}

	public bool CheckRoundWinner()
	{
		// If we're in practice mode, then we're never going to win.
		if (DebugPanel.FIRING_RANGE)
		{
			return false;
		}

		// Both flags start true. A side's flag is cleared if any tank of the opposing side is
		// alive. Both branches run the same checks in a different order, so the result is the same
		// on either turn.
		_playerHasWon = true;
		_enemyHasWon = true;

		if (_previousState == MatchState.PlayerTurn)
		{
			#region Player 1 Tank Round Win
			foreach (Tank tk in _enemyTanks.Values)
			{
				if (!tk.dead)
				{
					_playerHasWon = false;
					break;
				}
			}

			foreach (Tank tk in _playerTanks.Values)
			{
				if (!tk.dead)
				{
					_enemyHasWon = false;
					break;
				}
			}
			#endregion
		}
		else
		{
			#region Player 2 Tank Round Win
			foreach (Tank tk in _playerTanks.Values)
			{
				if (!tk.dead)
				{
					_enemyHasWon = false;
					break;
				}
			}

			foreach (Tank tk in _enemyTanks.Values)
			{
				if (!tk.dead)
				{
					_playerHasWon = false;
					break;
				}
			}
			#endregion
		}

		return _playerHasWon || _enemyHasWon;
	}

	#region Kamikaze Effects

	public void AddNuke( SupportPowerNuke nukePower )
	{
		// Registering the same nuke twice has no effect.
		if( _nukePowers.Contains( nukePower ) == false)
		{
			_nukePowers.Add(nukePower);
		}
	}

	public void RemoveNuke( SupportPowerNuke nukePower )
	{
		// Resources are released only for nukes that were registered.
		if (_nukePowers.Contains(nukePower) == true)
		{
			_nukePowers.Remove(nukePower);
			nukePower.ReleaseResources();
		}
	}

	private void _RemoveAllNukes()
	{
		// Iterates over a copy because RemoveNuke changes the list.
		List<SupportPowerNuke> copy = new List<SupportPowerNuke>(_nukePowers);

		foreach( SupportPowerNuke nuke in copy )
		{
			RemoveNuke(nuke);
		}
	}

	#endregion

	#region Coroutines

	private void DelayState(MatchState state, float time)
	{
		// Replaces the stored coroutine without stopping the previous one.
		_delayState = _DelayState(state, time);
		Game.Instance.StartCoroutine(_delayState);
	}

	private IEnumerator _DelayState(MatchState state, float time)
	{
		yield return new WaitForSeconds(time);
		// The field is cleared before the state change, so a delay scheduled by the new state is
		// not wiped out.
		_delayState = null;
		SetMatchState(state);
	}

	#endregion

	/// <summary>
	/// Calls to these methods are dropped from builds that do not define DEBUG.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	private void _PrintActiveTankThings(int syncIndex)
	{
	}

	[System.Diagnostics.Conditional("DEBUG")]
	private void _PrintAllTankThings(int syncIndex)
	{
		for (int i = 0; i < tankCount; i++)
		{
		}
	}

	[System.Diagnostics.Conditional("DEBUG")]
	private void _PrintTankThings(Tank tank, int syncIndex)
	{
		if (-1 < syncIndex)
		{
			Fixed3 position = tank.position;
			Fixed2 inputDirection = tank.direction;
		}
	}
}
