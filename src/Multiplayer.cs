/*
 * Starts a ZALRETRO network session, decides who moves first by exchanging random dice rolls, and
 * routes incoming Turn messages to the current Match. FindMatch goes through the lazily found
 * singleton: it stores the caller's delegate, resets both rolls and starts the network.
 * _NetworkResult then reports success or failure to that delegate once. When Game.MULTI_MODE is
 * false it builds a local match at once. Otherwise it starts hosting and polls for peers every
 * second. Once both rolls are valid, _TurnChosen creates the match, seeded with the product of the
 * two rolls.
 */
using System;
using JaldaFen.ZALRETRO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Client side basic multiplayer abstraction.
/// </summary>
public class Multiplayer : MonoBehaviour {
	//***********************************************************Subtypes:

	public enum MessageSubType {
		/// <summary>
		/// Each subtype travels as one byte at the start of the payload. RecievedMessage accepts a
		/// byte only if it is below the number of names, so these values must stay contiguous from
		/// zero.
		/// </summary>
		None = 0,
		TurnDice = 1,
		TankSelect = 2,
		TankDirect = 3,
		TankLaunch = 4,
		TankSupportActivate = 5,
		StartedGame = 6,
		PlayerDetails = 7,
		Rematch = 8,
		Rules = 9,
		Sync = 10,
	}

	public delegate void MultiplayerDelegate (bool success);

	/// <summary>
	/// -1 means "not rolled yet". _IsValidDiceRoll treats any value above it as a real roll.
	/// </summary>
	private const int _INVALID_DICE_ROLL = -1;

	//***********************************************************Serialized Vars:
	public MultiplayerUI	_multiplayerUI;

	//***********************************************************Private Vars:
	private PeerInfo 				_foundPlayer;

	/// <summary>
	/// Set by _FindMatch and cleared after its single call in _NetworkResult.
	/// </summary>
	private MultiplayerDelegate	_delegate;

	//Game State:

	private int	_turnDiceRoll = _INVALID_DICE_ROLL;

	/// <summary>
	/// Once this holds a valid roll, any further TurnDice message is ignored for the session.
	/// </summary>
	private int	_opponentDiceRoll = _INVALID_DICE_ROLL;

	private string _opponentDeviceName = string.Empty;


	//***********************************************************starters...
	private static Multiplayer _Instance {
		get {
			if (__instance == null) {
				__instance = GameObject.FindObjectOfType<Multiplayer>();
			}
			return __instance;
		}
	}
	private static Multiplayer	__instance = null;
	//***********************************************************starters...


	//***********************************************************Unity Callbacks:
	void Awake () {
	}
	//***********************************************************Unity Callbacks:






	//***********************************************************Public Methods:
	public static void FindMatch (bool multiplayer, MultiplayerDelegate success) {
		_Instance._FindMatch(multiplayer, success);
	}

	private void _FindMatch (bool multiplayer, MultiplayerDelegate success) {
		_delegate = success;

		_turnDiceRoll = _INVALID_DICE_ROLL;
		_opponentDiceRoll = _INVALID_DICE_ROLL;


		// Passing true to FindMatch selects the Android platform; false selects Unity.
		ZALRETRO.NetworkingPlatforms platform = (multiplayer) ? ZALRETRO.NetworkingPlatforms.Android : ZALRETRO.NetworkingPlatforms.Unity;
		ZALRETRO.StartNetwork(platform, _NetworkResult);
	}

	private void _NetworkResult (ZALRETRO.NetworkingPlatforms platform, bool success) {
		if (success) {

			// The caller hears about success before the UI or the match is set up.
			_delegate(true);
			_delegate = null;

			if (platform == ZALRETRO.NetworkingPlatforms.Unity || platform == ZALRETRO.NetworkingPlatforms.Android) {
				_multiplayerUI.ShowScreen();
			}

			if (!Game.MULTI_MODE) {
				// Seeding from the tick count, truncated to int, gives a different local roll and
				// match seed on each run.
				UnityEngine.Random.InitState((int)System.DateTime.UtcNow.Ticks);

				// Local path: _ChooseTurn rolls, then _PlayerConnected hides the UI without
				// rolling again because the roll is now valid. The match then starts with the
				// local side first, a seed in 0..999, and either the AI name or STR_GAME_14 with
				// "<n>" replaced by "2".
				_ChooseTurn();
				_PlayerConnected(null);
				_TurnChosen(false, true, UnityEngine.Random.Range(0, 1000), Game.MISSION_MODE,
					(Game.AI_MODE) ? LocMaster.GetText("STR_GAME_13") : LocMaster.GetText("STR_GAME_14").Replace("<n>", "2"),
					null);
			} else {
				_RandomConnect();
			}
		} else {
			_delegate(false);
			_delegate = null;
		}
	}

	private void _RandomConnect () {
		// The handler is registered before hosting starts. InvokeRepeating runs _CheckMatches at
		// once and then every second; it calls by name, so renaming the method silently stops the
		// polling.
		ZALRETRO.AddReceivedMessageDelegate(_RecievedMessage);

		ZALRETRO.StartHosting(_PlayerConnected, _PlayerCancelled, _PlayerDisconnected);

		InvokeRepeating("_CheckMatches", 0, 1);
	}

	private void _RecievedMessage (Message message) {
		NetMessage.RecievedMessage receivedMessage = new NetMessage.RecievedMessage(message);

		switch (receivedMessage.Type) {
			//internal:
			case ZALRETRO.MessageType.Turn: {
				switch (receivedMessage.SubType) {
					case MessageSubType.TurnDice: {
						// Reads must follow _ChooseTurn's write order: version string, roll,
						// device name, then the packed rules. The version is only checked to be
						// readable, never compared.
						if (!_IsValidDiceRoll(_opponentDiceRoll)) {
							string version = string.Empty;
							if (receivedMessage.NextString(out version)) {
								int diceRoll = _INVALID_DICE_ROLL;
								if (receivedMessage.NextInteger(out diceRoll) && _IsValidDiceRoll(diceRoll)) {
									_opponentDiceRoll = diceRoll;

									string opponentDeviceName = string.Empty;
									if (receivedMessage.NextString(out opponentDeviceName)) {
										_opponentDeviceName = opponentDeviceName;
									}

									// If the opponent's roll arrives before ours, we roll and send
									// our own TurnDice now, so both sides end up holding two valid
									// rolls.
									if (!_IsValidDiceRoll(_turnDiceRoll)) {
										//they beat us to it, so just roll:
										_ChooseTurn();
										_multiplayerUI.HideScreen();
									}

									bool firstTurn = false;

									// On a tie the side whose IsHosting is true goes first.
									// Example: we roll 42 and they roll 17, so we go first and the
									// seed is 42 * 17 = 714, the same product on both sides.
									if (_turnDiceRoll == _opponentDiceRoll) {
										firstTurn = ZALRETRO.IsHosting;
									} else {
										firstTurn = _turnDiceRoll > _opponentDiceRoll;
									}

									// The message is passed on with its cursor just after the
									// device name, so NewMatch can read the rules that follow.
									_TurnChosen(true, firstTurn, _turnDiceRoll * _opponentDiceRoll, false, _opponentDeviceName, receivedMessage);
								} else {
									//invalid dice roll...
								}
							} else {
								//invalid version...

								InternalAlert.ShowAlert(LocMaster.GetText("STR_ERROR_01"), LocMaster.GetText("STR_ERROR_05"));
								Game.Instance.QuitMatch();
							}
						} else {
							//we already had an opponent our roll, the game should be in progress...
						}
					} break;
					// The remaining subtypes are forwarded to the current match and dropped when
					// there is none. PlayerDetails and Rules have no case here and are ignored.
					case MessageSubType.TankSelect: {
						if (Game.Instance.CurrentMatch != null) {
							Game.Instance.CurrentMatch.SetEnemySupportPowers(receivedMessage);
						} 
					} break;
					case MessageSubType.TankDirect: {
						if (Game.Instance.CurrentMatch != null) {
							Game.Instance.CurrentMatch.ReceiveNetworkTankDirect(receivedMessage);
						}
					} break;
					case MessageSubType.TankLaunch: {
						if (Game.Instance.CurrentMatch != null) {
							Game.Instance.CurrentMatch.ReceiveNetworkTankLaunch(receivedMessage);
						}
					} break;
					case MessageSubType.TankSupportActivate: {
						if (Game.Instance.CurrentMatch != null) {
							Game.Instance.CurrentMatch.ReceiveNetworkTankActivateSupport(receivedMessage);
						}
					} break;
					case MessageSubType.StartedGame: {
						if (Game.Instance.CurrentMatch != null) {
							Game.Instance.CurrentMatch.ReceiveNetworkStartGame(receivedMessage);
						}
					} break;
					case MessageSubType.Rematch: {
						if (Game.Instance.CurrentMatch != null) {
							Game.Instance.CurrentMatch.RecieveRematchState(receivedMessage);
						}
					} break;
					case MessageSubType.Sync: {
						if (Game.Instance.CurrentMatch != null) {
							Game.Instance.CurrentMatch.RecieveSync(receivedMessage);
						}
					} break;
				}
			} break;
			case ZALRETRO.MessageType.World: {
			} break;
			case ZALRETRO.MessageType.Game: {
			} break;
			// A Connection message is handled like a peer connecting, which hides the UI and rolls
			// if we have not yet.
			case ZALRETRO.MessageType.Connection: {
				_PlayerConnected(null);
			} break;
			case ZALRETRO.MessageType.Disconnection: {
				_PlayerDisconnected();
			} break;
			case ZALRETRO.MessageType.Cancel: {
				_PlayerCancelled();
			} break;
		}
	}


	private void _CheckMatches () {
		// Until a peer is joined, each tick clears the remembered peer and asks for a new list.
		// Once joined, CancelInvoke stops every pending invoke on this component.
		if (!ZALRETRO.IsJoined) {
			_foundPlayer = null;
			ZALRETRO.GetAvailablePeers(_FoundMatches);
		} else {
			CancelInvoke();
		}
	}

	private void _FoundMatches (bool success, PeerInfo[] foundPeers, Type peerType) {
		// Only the first peer is offered. Polling stops first, so the next tick cannot clear the
		// choice.
		if (success && foundPeers != null && 0 < foundPeers.Length && !ZALRETRO.IsJoined) {
			CancelInvoke();
			_FoundPlayer(foundPeers[0]);
		}
	}

	private void _FoundPlayer (PeerInfo foundPlayer) {
		_foundPlayer = foundPlayer;
		_multiplayerUI.ShowFoundPlayerButton();
	}

	/// <summary>
	/// Called from the found-player button that _FoundPlayer shows, using the peer it stored.
	/// </summary>
	public void ConnectToFoundPlayer () {
		ZALRETRO.ConnectToPeer(_foundPlayer);
	}

	private void _PlayerConnected (PeerInfo connectedPeer) {
		_multiplayerUI.HideScreen();

		// The roll is taken at most once per session, because only _FindMatch resets it to
		// invalid.
		if (!_IsValidDiceRoll(_turnDiceRoll)) {
			_ChooseTurn();
		}
	}


	private void _PlayerCancelled () {
		_multiplayerUI.HideScreen();

		//go back to the game mode selection:
		Game.Instance.ShowModeSelection(false);
	}

	/// <summary>
	/// A disconnect during a match quits it and shows an alert. Without a match it just returns to
	/// mode selection.
	/// </summary>
	private void _PlayerDisconnected () {
		Game game = Game.Instance;
		Match match = game.CurrentMatch;
		if (match != null) {
			game.QuitMatch();
			InternalAlert.ShowAlert(LocMaster.GetText("STR_ERROR_01"), LocMaster.GetText("STR_ERROR_06"));
		} else {
			game.ShowModeSelection(false);
		}
	}

	private void _ChooseTurn () {
		// Range(0, 100) on ints yields 0..99, so the roll is always valid. The 64 sets the
		// starting capacity of the byte list.
		_turnDiceRoll = UnityEngine.Random.Range(0, 100);

		NetMessage.SendMessage turnState = new NetMessage.SendMessage(ZALRETRO.MessageType.Turn, MessageSubType.TurnDice, 64);
		turnState.Add(Application.version);
		turnState.Add(_turnDiceRoll);
		turnState.Add(SystemInfo.deviceName);
		// The rules go last, after the device name, matching where the receiver reads them.
		RulesPanel.PackRulesMessage(turnState);
		turnState.Send();
	}

	private void _TurnChosen(bool networkMatch, bool firstTurn, int seed, bool isMission, string opponentDeviceName, NetMessage.RecievedMessage rulesMessage) {
		Game.Instance.NewMatch(networkMatch, firstTurn, seed, isMission, opponentDeviceName, rulesMessage);
	}

	//***********************************************************Public Methods:

	//***********************************************************Internal Methods:
	private static bool _IsValidDiceRoll (int diceRoll) {
		// Any value greater than -1 counts as rolled.
		return (_INVALID_DICE_ROLL < diceRoll);
	}
	//***********************************************************Internal Methods:
}
