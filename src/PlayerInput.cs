/*
 * Turns single-finger touch drags into tank commands during a match. Each frame Update decodes the
 * first touch into start and end screen positions and three flags: began, held and released. While
 * this device may act, it picks the tank being steered, shows hints and indicators, and streams a
 * preview force during the drag. On release it sends a shot, a tap-triggered support activation or
 * a cancel. GetForce maps a screen drag to a fixed-point force in board space. The held tank, drag
 * positions and tap timer persist in fields between frames.
 */
using UnityEngine;
using JaldaFen;

public partial class PlayerInput : MonoBehaviour
{
    /// <summary>
    /// Field of view restored on every release.
    /// </summary>
    public const float DEFAULT_FOV = 20;
    public const float MAX_FOV = 30;
    /// <summary>
    /// GetForce scales each drag axis by POWER_MODIFIER and raises it to POWER_POW, so a 100 pixel
    /// drag becomes 15^1.15, about 22.5, before the PowerMax cap.
    /// </summary>
    public static readonly float POWER_MODIFIER = 0.15f;
    public static readonly float POWER_POW = 1.15f;
    public JaldaFen.SFXGroup NegativeFeedback;
    /// <summary>
    /// Seconds with no held tank before manual order auto-selects a random tank.
    /// </summary>
    private const float HINT_TIME = 2;
    /// <summary>
    /// Seconds of drag time under which a weak release still counts as a tap.
    /// </summary>
    private const float TAP_TIME = 0.5f;
    
    public GestureHelper GestureHelper;
    
    /// <summary>
    /// Tank locked for the current drag; kept across frames until a release clears it.
    /// </summary>
    Tank _heldTank = null;
    float _hintTimer = HINT_TIME;
    float _tapTimer = TAP_TIME;
    bool _startedMove = false;
    /// <summary>
    /// Start is where the touch began; end adds each frame's delta while the finger stays down.
    /// </summary>
    Vector2 _startPos, _endPos;
    
    public PlayerInput()
    {
        _startPos = Vector2.zero;
        _endPos = Vector2.zero;
    }

    /// <summary>
    /// Standard 2D rotation, counterclockwise for positive degrees: (1,0) rotated by 90 gives
    /// (0,1).
    /// </summary>
    static Vector2 RotateV2(Vector2 v, float degrees)
    {
        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
        float tx = v.x;
        float ty = v.y;
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);
        return v;
    }
    
    /// <summary>
    /// The curved drag length sets the magnitude; the drag angle, turned relative to the camera
    /// heading and board yaw, sets the direction.
    /// </summary>
    public static Fixed2 GetForce(Vector2 screen_force, Tank activeTank)
    {
        // Curve per axis with the sign kept, so leftward and downward drags stay negative.
        Vector2 force = new Vector2(
            Mathf.Sign(screen_force.x) * Mathf.Pow(Mathf.Abs(screen_force.x) * POWER_MODIFIER, POWER_POW),
            Mathf.Sign(screen_force.y) * Mathf.Pow(Mathf.Abs(screen_force.y) * POWER_MODIFIER, POWER_POW)
            );
        
        Transform cam = Game.Instance.WorldCamera.transform;
        // Camera forward flattened onto the board plane; a camera looking straight down flattens
        // to zero, hence the fallback.
        Vector3 worldForce = Vector3.ProjectOnPlane(cam.forward, Game.rootTransform.up).normalized;
        if(Vector3.zero == worldForce)
            worldForce = Vector3.forward;
        // Outside AR mode the heading comes only from the camera's yaw.
        if(!Game.Instance.AR_MODE)
        {
            worldForce = Quaternion.Euler(0, cam.eulerAngles.y, 0) * Vector3.forward;
        }
        // Turns the heading by the drag's angle from screen-up plus the camera roll, then by the
        // board root's yaw.
        var force2 = RotateV2(new Vector2(worldForce.x, worldForce.z), Vector2.SignedAngle(Vector2.up, screen_force) + cam.eulerAngles.z);
        force2 = RotateV2(force2, Game.rootTransform.eulerAngles.y);
        
        // Only the direction is kept; the length becomes the curved drag magnitude capped at
        // PowerMax.
        force2.Normalize();
        force2 *= Mathf.Min(force.magnitude, jFiz.TankThings.PowerMax);
        
        // Negated, so the force points opposite the drag.
        return -(Fixed2)force2;
    }

    void Update()
    {
        var m = Game.Instance.CurrentMatch;
        if (m != null && !SettingsScreen.IsShowing)
        {
            // Input is taken on this device's turn, or on every turn in local play (neither
            // multiplayer nor AI mode).
            if (!Game.Instance.DESYNC_TEST && Game.Instance.CurrentMatch.allowInput && (m.myTurn || (!Game.MULTI_MODE && !Game.AI_MODE)))
            {
                bool startPressed = false;
                bool inputActive = false; // If we are currently trying to do something
                bool lastTouch = false;
                // Only the first touch is read; any phase besides Began, Ended and Canceled (moved
                // or stationary) adds its delta to the end position.
                if (0 < Input.touchCount)
                {
                    var firstTouch = Input.touches[0];
                    switch (firstTouch.phase)
                    {
                        case TouchPhase.Began:
                            _startPos = firstTouch.position;
                            _endPos = _startPos;
                            startPressed = true;
                            inputActive = true;
                            lastTouch = false;
                            break;
                        case TouchPhase.Ended:
                        case TouchPhase.Canceled:
                            _endPos = firstTouch.position;
                            startPressed = false;
                            inputActive = false;
                            lastTouch = true;
                            break;
                        default:
                            _endPos += firstTouch.deltaPosition;
                            startPressed = false;
                            inputActive = true;
                            lastTouch = false;
                            break;
                    }
                }

                if (startPressed)
                {
                    // A drag arms only if it begins inside the safe area, and each armed drag
                    // restarts the tap timer.
                    if (Game.TouchInSafeArea(_startPos))
                    {
                        _startedMove = true;
                        _tapTimer = TAP_TIME;
                    }
                }

                // Manual order marks every living tank of the acting side: the current turn's side
                // in local play, otherwise this device's tanks.
                if (DebugPanel.MANUAL_ORDER && Game.Instance.CurrentMatch.allowInput)
                {
                    var selecTanks = !Game.AI_MODE && !Game.MULTI_MODE ? (Game.Instance.CurrentMatch.playerTurn ? Game.Instance.CurrentMatch.playerTanks : Game.Instance.CurrentMatch.enemyTanks) : Game.Instance.CurrentMatch.myTanks;
                    for (int i = 0; i < selecTanks.Length; i++)
                    {
                        if (!selecTanks[i].dead)
                        {
                            Game.Instance.CurrentMatch.tankUI.ShowActiveTankIndicator(selecTanks[i]);
                        }
                    }
                }

                // Counts down only while no tank is held; when it goes below zero one random tank
                // of the acting side is selected, and the countdown stops because it needs a
                // positive timer.
                if (DebugPanel.MANUAL_ORDER && _hintTimer > 0f && _heldTank == null)
                {
                    _hintTimer -= Time.deltaTime;
                    if (_hintTimer < 0f)
                    {
                        var myTanksArray = !Game.AI_MODE && !Game.MULTI_MODE ? (Game.Instance.CurrentMatch.playerTurn? Game.Instance.CurrentMatch.playerTanks : Game.Instance.CurrentMatch.enemyTanks) : Game.Instance.CurrentMatch.myTanks;
                        Game.Instance.CurrentMatch.tankUI.SelectTank(Game.Instance.CurrentMatch.tanks, Game.Instance.CurrentMatch.tankCount, myTanksArray[Random.Range(0, myTanksArray.Length)]);
                    }
                }

                // Check to see if they are grabbing a tank
                Tank activeTank = null;
                // In manual order the tank under the finger is picked on touch start, or while
                // dragging with none held; otherwise the held tank is kept. Without manual order
                // the match's active tank is used.
                if (DebugPanel.MANUAL_ORDER)
                {
                    activeTank = (startPressed || (inputActive && _heldTank == null)) ? Game.Instance.CurrentMatch.GetTankAtScreenPos(_endPos) : _heldTank;
                }
                else
                {
                    activeTank = m.ActiveTank;
                }

                // Mission hints show on the first turn or once support is charged, and hide on
                // release.
                if (Game.MISSION_MODE)
                {
                    if (!lastTouch && Game.Instance.CurrentMatch.allowInput && activeTank != null)
                    {   
                        // In manual order no tank is picked until a finger is on one; until then
                        // no hint shows.
                        if (Game.Instance.CurrentMatch.turnCount <= 1 || activeTank.supportPower.hits >= Fixed.One)
                        {
                            // Shows Tap when support is charged. While the finger is down an Aim
                            // mission gesture shows Drag and any other shows Aim; with it up, Drag
                            // stays Drag and any other shows Aim.
                            this.GestureHelper.ShowHelper(activeTank.supportPower.hits >= Fixed.One ? GestureHelper.GestureType.Tap : (inputActive ? (Game.Instance.CurrentMatch.MissionGesture == GestureHelper.GestureType.Aim ? GestureHelper.GestureType.Drag : (Game.Instance.CurrentMatch.MissionGesture == GestureHelper.GestureType.Drag ? GestureHelper.GestureType.Aim : GestureHelper.GestureType.Aim)) : (Game.Instance.CurrentMatch.MissionGesture == GestureHelper.GestureType.Drag ? GestureHelper.GestureType.Drag : GestureHelper.GestureType.Aim)));
                        }
                    }
                    else if(lastTouch)
                    {
                        this.GestureHelper.HideHelper();
                    }
                }

                // When the acting side holds a nuke, a zero-force input is sent at once instead of
                // waiting for a drag. Blue counts for the player side when not inverted; red
                // counts for the non-player side when inverted or in local play.
                if((Game.Instance.CurrentMatch.invertAllTheThings == false && Game.Instance.CurrentMatch.playerTurn && Game.Instance.CurrentMatch.blueNuke) || ((Game.Instance.CurrentMatch.invertAllTheThings || (!Game.AI_MODE && !Game.MULTI_MODE)) && !Game.Instance.CurrentMatch.playerTurn && Game.Instance.CurrentMatch.redNuke))
                {
                    Vector3 worldForce = Vector3.Cross(Vector3.up, Game.Instance.WorldCamera.transform.right);
                    Vector3 rootForward = Game.rootTransform.forward; 
                    // Angle between a horizontal vector perpendicular to the camera's right axis,
                    // which ignores camera pitch, and the board root's forward.
                    Fixed facingAngle = (Fixed)(Game.VecAngle(new Vector2(worldForce.x, worldForce.z)) - Game.VecAngle(new Vector2(rootForward.x, rootForward.z)));
                    // In manual order with no tank held, the side's active tank, or else its first
                    // living one, spends the turn.
                    if (activeTank == null)
                        activeTank = m.ActiveTank ?? System.Array.Find(m.playerTurn ? m.playerTanks : m.enemyTanks, t => !t.dead);
                    activeTank.power = Fixed.Zero;
                    m.SendInput(activeTank, Fixed2.zero, facingAngle);
                    activeTank.selectionCircle.enabled = false;
                }
                else
                {
                    // Outside manual order the indicator is refreshed every frame for the active
                    // tank when it accepts input.
                    if(!DebugPanel.MANUAL_ORDER) // Always display
                    {
                        if(activeTank != null)
                        {
                            if(DebugPanel.MANUAL_ORDER || activeTank.input)
                            {
                                Game.Instance.CurrentMatch.tankUI.ShowActiveTankIndicator(activeTank);
                            }
                        }
                    }
                    // Drag handling needs an armed drag and a tank that is either manually picked
                    // or accepts input.
                    if (_startedMove && activeTank != null && (DebugPanel.MANUAL_ORDER || activeTank.input))
                    {                    
                        // The first frame of a drag locks the tank; in manual order it is also
                        // made active and selected.
                        if(_heldTank == null)
                        {
                            _heldTank = activeTank;
                            if (DebugPanel.MANUAL_ORDER)
                            {
                                _heldTank.SetAsActive();
                                Game.Instance.CurrentMatch.tankUI.SelectTank(Game.Instance.CurrentMatch.tanks, Game.Instance.CurrentMatch.tankCount, _heldTank);
                            }
                        }
                        // If they are updating their movement set, update the force
                        if (inputActive)
                        {
                            // The tap timer drains only while the finger is down, and
                            // DirectActiveTank gets a live preview force every frame.
                            _tapTimer -= Time.deltaTime;
                            Fixed2 tankForce = GetForce(_endPos - _startPos, activeTank);
                            m.DirectActiveTank(activeTank, tankForce);
                        }

                        // If they released, send the movement command
                        if (lastTouch)
                        {
                            _startedMove = false;
                            Vector3 worldForce = Vector3.Cross(Vector3.up, Game.Instance.WorldCamera.transform.right);
                            Vector3 rootForward = Game.rootTransform.forward;
                            Fixed facingAngle = (Fixed)(Game.VecAngle(new Vector2(worldForce.x, worldForce.z)) - Game.VecAngle(new Vector2(rootForward.x, rootForward.z)));
                                            
                            // Fire the shot
                            Fixed2 tankForce = GetForce(_endPos - _startPos, activeTank);
                            // A release stronger than PowerMin fires: power is zeroed and the
                            // force is sent as the turn's input.
                            if (tankForce.magnitude > (Fixed)jFiz.TankThings.PowerMin)
                            {
                                activeTank.power = Fixed.Zero;
                                m.SendInput(activeTank, tankForce, facingAngle);
                                if(!m.tankUI.alwaysShowSupportPower)
                                {
                                    m.tankUI.HideSupportIcons(m.tanks, m.tankCount);
                                }
                            }
                            else
                            {
                                // A weak release counts as a tap if it was held under TAP_TIME,
                                // tap weapons are on and support holds at least one hit.
                                if (_tapTimer > 0 && DebugPanel.TAP_WEAPONS && activeTank.supportPower.hits >= Fixed.One)
                                {
                                    // Casts the release point onto the horizontal plane through
                                    // the board root, converts it to board-local XZ and aims from
                                    // the tank toward that point.
                                    var ray = Game.Instance.WorldCamera.ScreenPointToRay(_endPos);
                                    var plane = new Plane(Vector3.up, Game.rootTransform.position);
                                    float dist = 0.0f;
                                    plane.Raycast(ray, out dist);
                                    var pos = ray.GetPoint(dist);
                                    var diffVec = Game.rootTransform.InverseTransformPoint(pos);
                                    Fixed2 direction = ((Fixed2)new Vector2(diffVec.x, diffVec.z) - activeTank.positionXZ).normalized;
                                    m.SendNetworkTankActivateSupport(activeTank, direction.normalized, facingAngle);
                                    activeTank.selectionCircle.enabled = false;

                                    // With TAP_END_TURN the tap also ends the turn with a
                                    // zero-force input, unless the tank's power-up is active.
                                    if (DebugPanel.TAP_END_TURN && !activeTank.tankPowerUp.activated)
                                    {
                                        activeTank.power = Fixed.Zero;
                                        m.SendInput(activeTank, Fixed2.zero, facingAngle);
                                    }
                                    if(!m.tankUI.alwaysShowSupportPower)
                                    {
                                        m.tankUI.HideSupportIcons(m.tanks, m.tankCount);
                                    }
                                }
                                else
                                {
                                    // Otherwise the drag is dropped: the tank is released and, in
                                    // manual order, deactivated.
                                    m.ReleaseActiveTank(activeTank);
                                    if (DebugPanel.MANUAL_ORDER)
                                    {
                                        activeTank.CancelActive();
                                    }
                                }
                            }

                            // Cleanup runs for every release outcome, and clearing the held tank
                            // lets the next drag lock a new one.
                            Game.Instance.CameraFOVTarget = DEFAULT_FOV;
                            TankArrow.Hide();
                            if(DebugPanel.MANUAL_ORDER)
                            {                
                                Game.Instance.CurrentMatch.tankUI.FadeSelection(activeTank);
                            }
                            _heldTank = null;
                        }
                    }
                    else
                    {
                        // A touch that arms no drag on a tank moves the match from MatchStarting
                        // to MatchStarted.
                        if(startPressed && m.CurrentState == Match.MatchState.MatchStarting)
                        {
                            m.SetMatchState(Match.MatchState.MatchStarted);
                        }
                        TankArrow.Hide();
                    }
                }
            }
            else if(m.invertAllTheThings == false && m.CurrentState == Match.MatchState.EnemyTurn || m.invertAllTheThings == true && m.CurrentState == Match.MatchState.PlayerTurn) //simulate low priority input
            {
                bool startPressed = false;
                bool inputActive = false; // If we are currently trying to do something
                bool lastTouch = false;
                if (0 < Input.touchCount)
                {
                    var firstTouch = Input.touches[0];
                    switch (firstTouch.phase)
                    {
                        case TouchPhase.Began:
                            _startPos = firstTouch.position;
                            _endPos = _startPos;
                            startPressed = true;
                            inputActive = true;
                            lastTouch = false;
                            break;
                        case TouchPhase.Ended:
                        case TouchPhase.Canceled:
                            _endPos = firstTouch.position;
                            startPressed = false;
                            inputActive = false;
                            lastTouch = true;
                            break;
                        default:
                            _endPos += firstTouch.deltaPosition;
                            startPressed = false;
                            inputActive = true;
                            lastTouch = false;
                            break;
                    }
                }

                if (startPressed)
                {
                    DDAudio.PlayEffect(NegativeFeedback, Vector3.zero);
                }
            }
        }
    }
}
