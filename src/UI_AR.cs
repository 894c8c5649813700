/*
 * Drives the AR match screens from changes in match state. Awake initializes every screen, and the
 * static ResetMatchUI and ChangeMatchUIState forward to the lazily found scene instance. A state
 * equal to the previous one is ignored. Only the round start, turn, round end and match over
 * states bring up screens.
 */
using UnityEngine;

public class UI_AR : MonoBehaviour {

	public ScoreScreen_AR scoreScreen;
	public VictoryScreen_AR victoryScreen;
	public ThanksScreen_AR thanksScreen;
	public WelcomeScreen_AR welcomeScreen;
	public VersusScreen_AR versusScreen;
	public TurnScreen_AR turnScreen;
	public RoundScreen_AR roundScreen;
	public WaitingScreen_AR waitingScreen;

	/// <summary>
	/// Starts at Exiting, so a first call that passes Exiting does nothing.
	/// </summary>
	private Match.MatchState _previousMatchState = Match.MatchState.Exiting;

	private static UI_AR __instance = null;
	private static UI_AR _Instance {
		get	{
			if(__instance == null) {
				__instance = FindObjectOfType<UI_AR>();
			}

			return __instance;
		}
	}

	/// <summary>
	/// Each Init must run before any show or hide, because those tween toward the saved scale.
	/// </summary>
	private void Awake () {
		scoreScreen.Init();
		victoryScreen.Init();
		thanksScreen.Init();
		welcomeScreen.Init();
		versusScreen.Init();
		turnScreen.Init();
		roundScreen.Init();
		waitingScreen.Init();
	}

	private void Start () {
		if(Game.Instance.AR_MODE) {
		}
	}


	public static void ResetMatchUI () {
		_Instance._ResetMatchUI();
	}

	private void _ResetMatchUI () {
		scoreScreen.ResetScreen();
		victoryScreen.ResetScreen();
		thanksScreen.ResetScreen();
		versusScreen.ResetScreen();
		turnScreen.ResetScreen();
		roundScreen.ResetScreen();
		waitingScreen.ResetScreen();
	}


	public static void ChangeMatchUIState (Match.MatchState matchState) {
		_Instance._ChangeMatchUIState(matchState);
	}

	/// <summary>
	/// Both sides score a round in which every tank died.
	/// </summary>
	private void _AddRoundWins () {
		Match match = Game.Instance.CurrentMatch;
		// Each side's flag is checked on its own, so a round both sides won adds a marker to each,
		// and the board is shown either way.
		if(match.playerWon) scoreScreen.AddWin(true);
		if(match.enemyWon) scoreScreen.AddWin(false);
		scoreScreen.ShowScreen();
	}

	private void _ChangeMatchUIState (Match.MatchState matchState) {
		if(matchState != _previousMatchState) {
			_previousMatchState = matchState;

			switch (matchState) {
			case Match.MatchState.WaitForStart:
			break;

			case Match.MatchState.Initialising:
			break;

			case Match.MatchState.MatchStarting:
			break;

			case Match.MatchState.MatchStarted:
			break;

			case Match.MatchState.Resetting:
			break;

			case Match.MatchState.Ready:
			break;

			case Match.MatchState.TankSelect:
			break;

			case Match.MatchState.RoundStarting:
				roundScreen.ShowScreen();
			break;

			case Match.MatchState.PlayerTurn:
			case Match.MatchState.EnemyTurn:
				// One branch serves both turns, and PlayerTurn maps to the blue side.
				turnScreen.SetTurn(matchState == Match.MatchState.PlayerTurn);
				turnScreen.ShowScreen();
			break;

			case Match.MatchState.Settling:
			break;

			case Match.MatchState.RoundEnding:
			break;

			case Match.MatchState.RoundEnded:
				_AddRoundWins();
				// While both scores are below 2, the board is queued to shrink away. Once either
				// side reaches 2, it is left up.
				if(Game.Instance.CurrentMatch.playerScore < 2 && Game.Instance.CurrentMatch.enemyScore < 2) {
					scoreScreen.HideScreen();
				}
			break;

			case Match.MatchState.Transition:
			break;

			case Match.MatchState.MatchOver:
				_AddRoundWins();
				// The winner is set before the show, so the text and color are in place when the
				// screen pops in.
				victoryScreen.SetWinner(Game.Instance.CurrentMatch.playerWon);
				victoryScreen.ShowScreen();
			break;

			case Match.MatchState.Results:
			break;

			case Match.MatchState.Exiting:
			break;
			}
		}
	}
}
