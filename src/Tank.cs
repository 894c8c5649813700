/*
 * Simulates and presents one tank in a turn-based match: a fixed-point planar velocity with
 * ramping friction moves it, a FixedSpin sets its yaw and a FixedSpring tilts and lifts the model
 * root and tracks. Awake caches idle particle rates, the animator, a random name and the
 * colourable renderers. Init then builds the weak-spot indicators, spring, spin, track offsets and
 * support power. A turn runs SetAsActive, then SetInputDirection while aiming, then SetInput to
 * launch; FixedTick steps the motion and Settle clears per-turn state. TakeDamage lowers health,
 * DestroyTank awards medals and breaks the model apart, and Reset rebuilds the tank.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;

using System.Collections.Generic;

using JaldaFen;

using UnityEngine.UI;

public class Tank : FancyObject
{   
    // Static state.
    public static readonly Fixed DEFAULT_PULSE = (Fixed)0.25m;

    public const int DEFAULT_HEALTH = 100;
    public const int DEFAULT_DAMAGE = 25;
    /// <summary>
    /// Cap on the planar velocity length that SetInput allows. RollWheels also multiplies it by
    /// WHEEL_SPEED_MAX, which gives 2.5 degrees of wheel turn per unit of wheel multiplier.
    /// </summary>
    public static readonly Fixed SPEED_MAX = new Fixed(100);
    public static readonly Fixed TEAM_COLLISION_FORCE_MODIFIER = (Fixed)0.25m;
    public static readonly Fixed TEAM_WEAPON_COLLISION_FORCE_MODIFIER = (Fixed)0.15m;
    public static readonly Fixed WEAK_SPOT_RANGE = (Fixed)0.75m;
    public static readonly Fixed WEAK_SPOT_DAMAGE_MODIFIER = (Fixed)2.0m;
    public static readonly Fixed ROTATION_SPEED = (Fixed)0.2m;
    public static readonly Fixed ROTATION_FRICTION = new Fixed(4);
    public static readonly Fixed ROTATION_SMOOTH = new Fixed(5);
    public static readonly Fixed BASE_MASS = (Fixed)1.9m;
    public static readonly Fixed BASE_BOUNCE = (Fixed)0.75m;

    /// <summary>
    /// UV shift per unit of wheel multiplier, added to the tracks' _uvOffset on every RollWheels
    /// call.
    /// </summary>
    public const float TRACK_SPEED_MAX = 0.0025f;
    public const float WHEEL_SPEED_MAX = 0.025f;
    public const float WOBBLE_MAX_ANGLE = 8f;
    public const float WOBBLE_MAX_SPEED = 40f;
    public const float PULSE_SPEED = 15f;
    /// <summary>
    /// Also serves as a 0.1 distance threshold. MoveToTarget snaps onto its target within it, and
    /// ResetInputDirection shows the troop only when the camera is farther than this times
    /// Game.WorldScalar.
    /// </summary>
    public const float PULSE_AMOUNT = .1f;
    /// <summary>
    /// Range from which Init and Settle pick _trundleSpeed, the speed MoveToTarget scales its
    /// per-frame step by.
    /// </summary>
    public const float TANK_MIN_TRUNDLE_SPEED = 5f;
    public const float TANK_MAX_TRUNDLE_SPEED = 7f;
    public const float TURRET_ROTATION_SMOOTH = 2f;

    /// <summary>
    /// Countdown started by SetInput on a shot. FixedTick subtracts Game.FixedTickTime from it each
    /// tick and clamps it at zero.
    /// </summary>
    static readonly Fixed RELEASE_TIMER = (Fixed)0.1m;

    // Instanced state.
    // Logic values.
    bool _active = false;

    /// <summary>
    /// True from SetAsActive until SetInput, CancelActive or Settle clears it. SetInput plays the
    /// launch effects only while it is set, and the power setter copies into _firedPower only while
    /// it is set.
    /// </summary>
    bool _input = false;
    Fixed _power = Fixed.Zero;
    float _wobble = 0f;

    /// <summary>
    /// Planar velocity, with x mapping to world X and y to world Z. FixedTick adds it, times the
    /// tick time, to position and then decays it by _friction.
    /// </summary>
    Fixed2 _direction = Fixed2.zero;
    /// <summary>
    /// Fraction of _direction removed per tick, capped at one. SetInput drops it to FrictionMin so
    /// a shot glides, and FixedTick ramps it back up. Settle, Init and a zero SetDirection restore
    /// FrictionMax. All of these values are scaled by Game.FixedTickScalar.
    /// </summary>
    Fixed _friction = Fixed.One;

    /// <summary>
    /// Turret yaw relative to the hull, which LateUpdate writes to turretObj every frame.
    /// _turretDirection keeps the matching normalized direction.
    /// </summary>
    FixedQuat _turretRotation = FixedQuat.identity;
    Fixed2 _turretDirection = Fixed2.zero;

    /// <summary>
    /// Perlin-noise steering state for MoveToTarget. Offset and turn rate give each tank its own
    /// noise path, and Init and Settle re-randomize them.
    /// </summary>
    float _trundleDirection = 0.5f;
    float _trundleOffset = 0;
    float _trundleTurnRate = 1f;
    float _trundleSpeed = 1f;
    /// <summary>
    /// Latched by MoveToTarget once the tank snaps onto its target. While it is set, MoveToTarget
    /// does nothing until SetNotReachedTarget clears it.
    /// </summary>
    bool _reachedTarget = false;

    /// <summary>
    /// Heading captured by Init and SetOrigin. ResetRotation restores it, MoveToTarget blends back
    /// to it near the target, and the arrival knock pushes opposite to it.
    /// </summary>
    Fixed3 _originalForward = Fixed3.zero;
    Fixed _originalRotation = Fixed.Zero;
    /// <summary>
    /// Rest local positions of ModelRoot and of each Tracks entry, captured in Init. FixedTick adds
    /// spring-driven offsets to these each tick rather than accumulating them.
    /// </summary>
    Vector3 _modelRootOffset = Vector3.zero;
    Vector3[] _tracksOffset = null;
    /// <summary>
    /// _spring holds a 2D energy that tilts the model; aiming loads it and Knock pushes it. _spin
    /// holds the yaw angle that FixedTick writes to rotation.
    /// </summary>
    FixedSpring _spring;
    FixedSpin _spin;
    Fixed _releaseTimer = Fixed.Zero;

    Fixed _mass = BASE_MASS; // (Y_Scale * 10)^3 * 0.19 (After * 10 ^3) -- 1.9
    Fixed _bounce = BASE_BOUNCE;

    /// <summary>
    /// Hop cycle state: _hopTimer runs from zero to one, and _hopUp flips each time the timer
    /// wraps, which reverses the tilt.
    /// </summary>
    float _hopTimer = 0f;
    float _hopYaw = 0f;
    bool _hopUp = true;

    // Visible state.
    private bool _dead = false;
    private int _currentHealth = 0;
    private Image _healthBar = null;
    private Text _healthBarName = null;  //the parent object for _healthBar
    
    private GameObject GraveSprite = null;

    SpriteRenderer[] _weakSpotIndicators = null;
    SpriteRenderer[] _criticalHitIndicators = null;

    /// <summary>
    /// Combo counter images attached to this tank. Settle fades and destroys them through
    /// FadeComboCounters.
    /// </summary>
    List<Image> _comboCounters = null;

    private List<FixedObject> _interactions = null;
    private bool _criticalHit = false;
    private bool _buildingHit = false;
    private int _comboCount = 0;
    /// <summary>
    /// Baseline emission for each idleParticles entry at the same index, recorded in Awake.
    /// UpdateHealthAnims scales it as health falls.
    /// </summary>
    private float[] _idleEmissionRates = null;
    /// <summary>
    /// Set by HitWall and cleared by Settle, so PreviouslyHitWall answers for the current turn.
    /// </summary>
    private bool _hitWall = false;
    /// <summary>
    /// True while SetInputDirection is aiming; during that time RollWheels scales by spring energy.
    /// SetInput and ResetInputDirection clear it.
    /// </summary>
    private bool _recievingPlayerInput = false;

    private string _tankName = null;

    /// <summary>
    /// This really shouldn't be accessible to anyone but the local player,
    /// unless we are changing the power between rounds
    /// </summary>
    protected Fixed _firedPower = Fixed.Zero;

    private Fixed3 _menuPosition;


    public int id;
    public bool playerOwned = false;
    public GameObject turretObj;
    public Animator _animator = null;
    public Material[] referenceMaterials;
    public Renderer driverRenderer;

    [SerializeField]
    private SupportPower[] supportPowers = null;
    public SupportPower supportPower = null;
    [HideInInspector]
    public SupportIconUI supportIconUI = null;

    public int health = DEFAULT_HEALTH;
    public int damage = DEFAULT_DAMAGE;
    public Fixed weakSpotDamageModifier = WEAK_SPOT_DAMAGE_MODIFIER;
    public Fixed teamCollisionForceModifier = TEAM_COLLISION_FORCE_MODIFIER;
    public Fixed teamWeaponCollisionForceModifier = TEAM_WEAPON_COLLISION_FORCE_MODIFIER;

    public Fixed activePulseScale = DEFAULT_PULSE / Fixed.Two;
    public Fixed tankPulseScale = DEFAULT_PULSE;
    public Fixed criticalPulseScale = DEFAULT_PULSE * Fixed.Two;
    public Fixed obstaclePulseScale = DEFAULT_PULSE;

    public Transform ModelRoot;
    public Transform[] Tracks = new Transform[2];

    public GameObject explosionParticles = null;
    public GameObject tankFireParticles = null;    
    public GameObject wallCollisionParticle = null;
    public GameObject tankHitParticle = null;
    public ParticleSystem[] idleParticles = null;

    public TankShield tankShield = null;
    public TankPowerUp tankPowerUp = null;

    public JaldaFen.SFXGroup tankFireSFX = null, wallCollisionSFX = null, tankCollisionSFX = null, crticalCollisionSFX = null, trickshotVO = null,
                          playerKOVO = null, enemyKOVO = null, deathSFX = null, criticalDeathSFX = null, koDeathSFX = null,
                          troopShowSFX = null, troopHideSFX = null,
                          flattenSFX = null;

    public Transform barrelLocTransform;
    public WeakSpot[] weakSpots = null;
        
    public SpriteRenderer selectionCircle = null;
    public TreadTrail[] trails = null;
    public Renderer[] badges = null;

    [HideInInspector]
    public Image tankIndicatorArrow = null, tankIndicatorIcon = null;

    public GameObject GraveSpritePrefab = null;

    public TextAsset NameList = null;

    //TRACK STUFF
    public Renderer[] trackRenderers;
    public Transform[] leftWheels, rightWheels;

    public Transform[] Parts;

    public GameObject targetModel = null, targetPartsPrefab = null;
    public JaldaFen.SFXGroup targetDeathSFX = null;

    public bool active { get { return _active; } }
    public bool input { get { return _input; } }
    /// <summary>
    /// Setting power while _input is true also records _firedPower. TakeDamage reads that value on
    /// the attacker and awards Longshot when it is at least 0.9.
    /// </summary>
    public Fixed power
    {
        get { return _power; }
        set
        {
            _power = value;
            if (_input)
                _firedPower = value;
        }
    }

    /// <summary>
    /// Reads supportPower.hits, so supportPower must be assigned.
    /// </summary>
    public Fixed charge { get { return supportPower.hits; } }

    public Fixed2 direction { get { return _direction; } }
    public Fixed2 turretDirection { get { return _turretDirection; } }

    public bool dead { get { return _dead; } set { _dead = value; } }
    public int currentHealth { get { return _currentHealth; } set { _currentHealth = value; } }
    public Image healthBar { get { return _healthBar; } set { _healthBar = value; } }
    public Text healthBarName { get { return _healthBarName; } set { _healthBarName = value; } }

    /// <summary>
    /// These three return null when no SupportIconUI is attached.
    /// </summary>
    public Image supportIcon { get { return supportIconUI == null ? null : supportIconUI.supportIcon; } }
    public Image supportFill { get { return supportIconUI == null ? null : supportIconUI.supportFill; } }
    public Image supportBack { get { return supportIconUI == null ? null : supportIconUI.supportBack; } }

    public SpriteRenderer[] weakSpotIndicators { get { return _weakSpotIndicators; } }
    public SpriteRenderer[] critialHitIndicators { get { return _criticalHitIndicators; } }
    public List<Image> comboCounters { get { return _comboCounters; } }
    public List<FixedObject> interactions { get { return _interactions; } }
    public bool critialHit { get { return _criticalHit; } set { _criticalHit = value; } }
    public int comboCount { get { return _comboCount; } set { _comboCount = value; } }

    /// <summary>
    /// _shielded and _powerUp read tankShield and tankPowerUp, so both must be assigned before
    /// damage, Reset or currentDamage is used.
    /// </summary>
    private bool _shielded { get { return tankShield.activated; } }
    /// <summary>
    /// Base damage scaled by the rules-panel percentage and doubled under power-up. For example,
    /// damage 25 with DamageModifier 150 gives 25 * 1.5 * 1 = 37.5, or 75 when powered up.
    /// </summary>
    public Fixed currentDamage { get { return (Fixed)damage * ((Fixed)RulesPanel.DamageModifier / 100) * (Fixed)(_powerUp ? 2d : 1d); } }
    public bool shielded { get { return _shielded; } }
    private bool _powerUp { get { return tankPowerUp.activated; } }

    public bool reachedTarget { get { return _reachedTarget; } }

    public bool recievingPlayerInput { get { return _recievingPlayerInput; } }

    public string tankName { get { return _tankName; } set { _tankName = value; } }

    Color _colour = Color.white;
    /// <summary>
    /// The setter goes through _SetColour, which repaints the cached renderers, the driver and, for
    /// enemy tanks, the badges.
    /// </summary>
    public Color colour { get { return _colour; } set { _SetColour(value); } }

    public Fixed mass { get { return _mass; } }
    public Fixed bounce { get { return _bounce; } }

    private bool _isTarget = false;

    /// <summary>
    /// Renderers whose shared material name matches a reference material, gathered in Awake. Colour
    /// and transparency changes touch only these.
    /// </summary>
    List<Renderer> _renderers = new List<Renderer>();
    /// <summary>
    /// TankPart components added to each Parts transform, created once by _InitParts.
    /// </summary>
    TankPart[] _parts = null;

    protected override void Awake()
    {
        base.Awake();

        // Every idle particle system starts with emission off. Its baseline is its constant rate
        // over time if that is positive, else the first burst's maxCount if it has bursts, else
        // zero, which keeps that system silent at any health.
        _idleEmissionRates = new float[idleParticles.Length];
        for (int i = 0; i < idleParticles.Length; i++)
        {
            var emission = idleParticles[i].emission;
            emission.enabled = false;

            if (emission.rateOverTime.constant > 0)
                _idleEmissionRates[i] = emission.rateOverTime.constant;
            else if (emission.burstCount > 0)
            {
                ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[emission.burstCount];
                emission.GetBursts(bursts);
                _idleEmissionRates[i] = bursts[0].maxCount;
            }
        }

        _animator = gameObject.GetComponent<Animator>();
        _animator.StopPlayback();
        // Starts HealthBlend at a random normalized time, which puts tanks out of step with each
        // other.
        _animator.Play("HealthBlend", 0, Random.value);

        // Splits the name asset on carriage returns and picks one entry. Integer Random.Range
        // excludes its upper bound, and Split returns at least one element, so the index is always
        // valid.
        string[] names = NameList.text.Split('\r');
        _tankName = names[Random.Range(0, names.Length)];

        position = position;
        _menuPosition = position;

        _InitParts();

        // Cache materials.
        var transforms = GetComponentsInChildren<Transform>();
        // Scans every child transform and skips shadow-only renderers. A renderer is added once,
        // at its first matching reference material name.
        for (int i = 0; i < transforms.Length; ++i)
        {
            var renderer = transforms[i].GetComponent<Renderer>();
            if (null != renderer)
            {
                if (ShadowCastingMode.ShadowsOnly != renderer.shadowCastingMode)
                {
                    for (int j = 0; j < referenceMaterials.Length; ++j)
                    {
                        if (referenceMaterials[j].name == renderer.sharedMaterial.name)
                        {
                            _renderers.Add(renderer);
                            break;
                        }
                    }
                }
            }
        }

        // Applies the opaque reference material at index 0, with the current colour, to the cached
        // renderers.
        _SetTransparent(false);

        // With no current match, the colour comes from ownership; otherwise _colour stays at its
        // initial white here.
        if (Game.Instance.CurrentMatch == null)
        {
            _SetColour(playerOwned ? Game.Instance.playerColor : Game.Instance.enemyColor);
        }
    }

    public void IntroAnim(float delay)
    {
        if (gameObject.activeSelf == true)
        {
        }
    }

    public override void Init(Randoom random)
    {
        base.Init(random);
        // Extents come from the tank's own Collider. TestWeakSpots uses their X and Z to build its
        // angle threshold.
        SetExtentsFromCollider(gameObject.GetComponent<Collider>());

        // The indicator arrays run parallel to weakSpots, one entry per spot, and are taken from
        // each WeakSpot's own renderers.
        _weakSpotIndicators = new SpriteRenderer[weakSpots.Length];
        _criticalHitIndicators = new SpriteRenderer[weakSpots.Length];

        for (int i = 0; i < _weakSpotIndicators.Length; i++)
        {
            _weakSpotIndicators[i] = weakSpots[i].weakSpotIndicator;
            _criticalHitIndicators[i] = weakSpots[i].criticalHitIndicator;
        }

        foreach (FixedObject weakSpot in weakSpots)
            weakSpot.DebugExtents = false;
        
        _originalForward = new Fixed3(transform.forward);
        // Starts at maximum friction, the same value Settle restores between turns.
        _friction = jFiz.TankThings.FrictionMax * Game.FixedTickScalar;
        rotation = (FixedQuat)transform.localRotation;
        _originalRotation = rotation.eulerAngles.y;
        // Each tank gets its own noise offset, turn rate and speed, so their trundling differs.
        _trundleOffset = Random.Range(0, 10000);
        _trundleTurnRate = Random.Range(0.25f, 1f);
        _trundleSpeed = Random.Range(TANK_MIN_TRUNDLE_SPEED, TANK_MAX_TRUNDLE_SPEED);

        // Health starts full, and the interaction and combo lists are created here, so Settle and
        // FadeComboCounters need Init to have run first.
        _currentHealth = health;
        _interactions = new List<FixedObject>();
        _comboCounters = new List<Image>();

        // Tank init needs to happen after we set what the tank's support
        // power is, so that we can really configure this.
        supportPower.Reset(this, true);
        // Shield and power-up start off, with no animation.
        tankShield.DeactivateShield(Fixed.Zero, false);
        tankPowerUp.DeactivatePowerUp(this, false);

        _modelRootOffset = ModelRoot.localPosition;
        // One saved offset per track slot. Null slots keep a zero offset, and FixedTick skips
        // them.
        _tracksOffset = new Vector3[Tracks.Length];
        for (int i = 0; i < Tracks.Length; ++i)
        {
            var node = Tracks[i];
            if (null != node)
            {
                _tracksOffset[i] = node.localPosition;
            }
        }

        var tankFizz = jFiz.TankThings;
        // Spring and spin are built from the shared TankThings tuning. The spin starts at the
        // scene yaw, so the first FixedTick keeps the placed heading.
        _spring = new FixedSpring(tankFizz.SpringMass, tankFizz.Springiness, tankFizz.SpringDamping);
        _spin = new FixedSpin(_originalRotation, tankFizz.SpinMass, tankFizz.SpinDamping);

        if (referenceMaterials == null)
            Debug.LogError("Reference Materials are null on (Tank)");

        foreach (var trail in trails)
        {
            trail.transform.localScale *= 1f;
        }

        // Badge textures depend on ownership and read the current match, so when badges are
        // present Init needs a match, unlike Awake.
        for (int i = 0; i < badges.Length; ++i)
        {
            badges[i].sharedMaterial.mainTexture = playerOwned ?
                Game.Instance.CurrentMatch.blueArmyIcon.texture : 
                Game.Instance.CurrentMatch.redArmyIcon.texture;
        }

    }

    /// <summary>
    /// Moves the spawn point. The spin angle must change along with rotation because FixedTick
    /// overwrites rotation from _spin.angle every tick. _originalForward is refreshed for
    /// MoveToTarget and the arrival knock.
    /// </summary>
    public void SetOrigin(Fixed3 position, FixedQuat rotation)
    {
        this.position = position;
        this.rotation = rotation;
        _originalRotation = this.rotation.eulerAngles.y;
        _spin.angle = _originalRotation;
        _originalForward = forward;
    }

    /// <summary>
    /// Ends a turn. The support power charges only if the tank is alive and chargeSupportPower is
    /// set. Trails stop, and the per-turn flags, velocity and combo count return to rest with
    /// friction at maximum.
    /// </summary>
    public void Settle(bool chargeSupportPower = false, bool resetSupportPower = false)
    {

        if (!_dead && chargeSupportPower)
            supportPower.TurnCharge();

        foreach (var trail in trails)
        {
            if (trail.trailParticleSystem.isPlaying)
                trail.trailParticleSystem.Stop();
        }

        _active = false;
        _input = false;
        _power = Fixed.Zero;
        _comboCount = 0;
        _criticalHit = false;
        _buildingHit = false;
        _direction = Fixed2.zero;
        _friction = jFiz.TankThings.FrictionMax * Game.FixedTickScalar;
        _releaseTimer = Fixed.Zero;
        _trundleDirection = 0.5f;
        // A new noise offset, turn rate and speed are drawn each turn.
        _trundleOffset = Random.Range(0, 10000);
        _trundleTurnRate = Random.Range(0.25f, 1f);
        _trundleSpeed = Random.Range(TANK_MIN_TRUNDLE_SPEED, TANK_MAX_TRUNDLE_SPEED);
        _interactions.Clear();
        _hitWall = false;

        // Resetting the support power here is opt-in; Reset passes its own flag through.
        if (resetSupportPower == true)
            supportPower.Reset(this, false);

        FadeComboCounters();
    }

    /// <summary>
    /// Clears the _reachedTarget bool to prevent undesired execution of logic.
    /// </summary>
    public void SetNotReachedTarget()
    {
        _reachedTarget = false;
    }

    public void SetSupportPower(SupportPower supportPower, bool force_random = false)
    {
        // The old support power's resources are released only when a different one replaces it.
        if (null != this.supportPower &&
            supportPower != this.supportPower)
        {
            this.supportPower.ReleaseResources();
        }

        // force_random ignores the argument, instantiates a random prefab from supportPowers and
        // resets it. Otherwise the given instance is adopted as is, without a Reset call.
        if (force_random)
        {
            this.supportPower = Instantiate(supportPowers[Random.Range(0, supportPowers.Length)]);
            this.supportPower.tank = this;
            this.supportPower.Reset(this, true);
        }
        else
        {
            this.supportPower = supportPower;
            this.supportPower.tank = this;
        }

        if (supportIconUI != null)
        {
            supportIconUI.supportPower = this.supportPower;
        }
    }

    /// <summary>
    /// Restores a tank between rounds. Health returns when resetHealth is set or the tank is dead,
    /// and the support power fully resets when the tank is dead or resetSupportPower is set.
    /// </summary>
    public void Reset(bool resetHealth = true, bool resetSupportPower = false)
    {
        if (resetHealth || _dead)
        {
            _currentHealth = health;
            UpdateHealthAnims();
            // Inside this branch tankPowerUp.activated is true, so the deactivation is animated.
            if (tankPowerUp.activated)
                DeactivatePowerUp(tankPowerUp.activated);
        }

        supportPower.Reset(this, _dead || resetSupportPower);

        tankShield.DeactivateShield(Fixed.Zero, false);

        _dead = false;
        selectionCircle.enabled = false;

        if (null != tankIndicatorArrow)
        {
            tankIndicatorArrow.gameObject.SetActive(false);
            tankIndicatorIcon.gameObject.SetActive(false);
        }

        if (GraveSprite != null)
        {
            Destroy(GraveSprite);
            GraveSprite = null;
        }

        // Order matters here: ResetWobble sets rotation to identity, and ResetRotation afterwards
        // restores the original yaw on both rotation and spin.
        StopPulsing(true);
        ResetWobble();
        ResetHop();
        ResetTurretDirection();
        ResetRotation();
        _ResetParts();

        // Finishes with Settle, without charging the support power.
        Settle(false, resetSupportPower);
    }

    /// <summary>
    /// Marks the tank as the one taking the turn. Input opens, the tank pulses at activePulseScale
    /// and flashes half-transparent white for 0.5, and the troop pops up.
    /// </summary>
    public void SetAsActive()
    {
        _input = true;
        _active = true;
        Pulse(activePulseScale, (Fixed)0.5m);
        Flash(new Color(1f, 1f, 1f, 0.5f), (Fixed)0.5m);
        ShowTroop();
    }

    /// <summary>
    /// Undoes SetAsActive without firing: input closes, and pulse, flash and troop are stopped.
    /// </summary>
    public void CancelActive()
    {
        _input = false;
        _active = false;
        StopPulsing(true);
        StopFlashing(true);
        HideTroop();
    }

    /// <summary>
    /// Set a force for the tank to move towards, cannot be used with AI.
    /// </summary>
    public void SetInput(Fixed2 force)
    {
        // Dead tanks ignore input.
        if (_dead) return;

        _recievingPlayerInput = false;

        // Double check, including the ClampMagnitude() just in case.
        if (_input)
        {
            // In mission mode, each shot increments the match's move counter before the UI shows
            // it.
            if (Game.MISSION_MODE)
            {
                var tankUI = Game.Instance.CurrentMatch.tankUI;
                var match = Game.Instance.CurrentMatch;
                tankUI.ShowMissionMoveCounter(++match.missionTurnCounter);
            }
            StopPulsing(true);
            StopFlashing(true);
            HideTroop();

            // Update turret direction to match the input if we actually have input
            if (force.magnitude > Fixed.Zero)
                SetTurretDirection(force);

            // Flips the spring energy loaded while aiming, so the model tilts the other way as the
            // shot releases. Setting kinematic false here matches what ResetInputDirection does to
            // let the spring return.
            _spring.energy = -_spring.energy;
            _spring.kinematic = false;
            _releaseTimer = RELEASE_TIMER;

            if (null != this.tankFireSFX && OptionsPanel.EnableSFX)
            {
                JaldaFen.DDAudio.PlayEffect(this.tankFireSFX, Game.AdjustAudioPosition(barrelLocTransform.position));
            }

            DoFireAnim();
        }

        // _input is cleared whether or not it was set, so the launch effects run once per
        // SetAsActive. Velocity is clamped to SPEED_MAX, and friction drops to FrictionMin so the
        // shot glides before FixedTick ramps it back up.
        _input = false;
        _direction = Fixed2.ClampMagnitude(force, SPEED_MAX);
        _friction = jFiz.TankThings.FrictionMin * Game.FixedTickScalar;
    }
    public void SetDirection(Fixed2 direction)
    {
        if (_dead) return;

        // Going from a length of at most 0.1 to above 0.1 counts as starting out and goes through
        // SetInput. That call plays launch effects only if _input is set, but it drops friction to
        // FrictionMin either way. For example, a current length of 0.05 and a new length of 2
        // triggers it. Afterwards _direction is overwritten with the unclamped value.
        var threshold = (Fixed)0.1m;
        // going from stationary to a direction
        if (_direction.magnitude <= threshold && direction.magnitude > threshold)
        {
            SetInput(direction);
        }

        // A zero direction means stop, so friction returns to maximum.
        if (direction.magnitude <= Fixed.Zero)
        {
            _friction = jFiz.TankThings.FrictionMax * Game.FixedTickScalar;
        }

        _direction = direction;
    }
    
    /// <summary>
    /// Aiming loads the spring opposite to the drag, scaled by normalized strength, so the model
    /// leans back.
    /// </summary>
    public void SetInputDirection(Fixed2 force)
    {
        _recievingPlayerInput = true;

        var tankFizz = jFiz.TankThings;
        var tankShotStrength = force.magnitude;
        // factor is (length - PowerMin) / (PowerMax - PowerMin), floored at zero but not capped.
        // With PowerMin 1 and PowerMax 5, a length of 3 gives 0.5 and a length of 7 gives 1.5.
        var factor = Fixed.Max(Fixed.Zero, (tankShotStrength - tankFizz.PowerMin) / (tankFizz.PowerMax - tankFizz.PowerMin));

        //Might be a quarternion but this is a much faster approach if it works properly.
        var angle = _spin.angle;
        // The force is rotated by the hull's spin angle, so the spring energy is in the tank's own
        // frame. A zero angle skips the rotation.
        if (Fixed.Zero != angle)
        {
            force = Fixed2.Rotate(force, angle);
        }

        _spring.energy = -force.normalized * factor;
    }

    /// <summary>
    /// Ends aiming without firing. The troop reappears only if the camera is farther than
    /// PULSE_AMOUNT times Game.WorldScalar, and the spring is released to return to rest.
    /// </summary>
    public void ResetInputDirection()
    {
        _recievingPlayerInput = false;

        float distance_to_camera = Vector3.Distance(transform.position, Game.Instance.WorldCamera.transform.position);
        float threshold = PULSE_AMOUNT;

        if (distance_to_camera > threshold * Game.WorldScalar)
            ShowTroop();

        if (id == 1)
            Debug.Log("[TROOP] d:" + distance_to_camera + " td:" + threshold + " tds:" + (threshold * Game.WorldScalar));

        //Spring back to identity
        _spring.kinematic = false;
    }

    /// <summary>
    /// Runs after animation each frame, so the turret ends every frame at _turretRotation relative
    /// to the hull.
    /// </summary>
    void LateUpdate()
    {
        turretObj.transform.localRotation = _turretRotation;
    }

    /// <summary>
    /// Steps one fixed tick. Movement, friction and the support power advance when tickPhysics is
    /// set, or when the match allows input and TAP_END_TURN is off. Spin, spring, wheels and model
    /// offsets update on every tick regardless.
    /// </summary>
    public void FixedTick(bool tickPhysics)
    {
        base.FixedTick();

        tankShield.FixedTick();

        var tankFizz = jFiz.TankThings;
        if (tickPhysics || (!DebugPanel.TAP_END_TURN && Game.Instance.CurrentMatch.allowInput))
        {
            // The x and y of _direction become world X and Z, scaled by Game.FixedTickTime.
            var motion = new Fixed3(_direction.x, Fixed.Zero, _direction.y) * Game.FixedTickTime;
            position += motion;

            // Decay comes first, then the ramp. _direction keeps 1 - min(friction, 1) of itself,
            // and friction grows by friction * FrictionRamp * tick time up to FrictionMax *
            // scalar. With friction 0.01, ramp 2 and a tick of 0.02, velocity keeps 99% and
            // friction becomes 0.0104.
            _direction *= Fixed.One - Fixed.Min(_friction, Fixed.One);
            _friction = Fixed.Min(tankFizz.FrictionMax * Game.FixedTickScalar, _friction + _friction * tankFizz.FrictionRamp * Game.FixedTickTime);

            supportPower.FixedTick();
        }

        // The wheels turn from the base-class velocity. RollWheels floors its multiplier at one,
        // so tracks and wheels advance on every tick.
        RollWheels((Vector3)velocity);
        // Tuning is copied into the spin and spring each tick, so edits to TankThings apply at
        // once. Yaw comes solely from the spin.
        _spin.mass = tankFizz.SpinMass; _spin.damping = tankFizz.SpinDamping;
        _spin.Update();
        rotation = FixedQuat.Euler(Fixed.Zero, _spin.angle, Fixed.Zero);

        _spring.mass = tankFizz.SpringMass; _spring.springiness = tankFizz.Springiness; _spring.damping = tankFizz.SpringDamping;
        _spring.Update();

        if (Fixed.Zero < _releaseTimer)
        {
            _releaseTimer -= Game.FixedTickTime;
            if (Fixed.Zero > _releaseTimer)
            {
                _releaseTimer = Fixed.Zero;
            }
        }

        // output to the weeble transform and the mesh
        var eulerAngles = _SpringEnergyToRotationalAxes(_spring) * tankFizz.MaxWeebleAngle;
        // Spring energy becomes tilt angles in degrees, scaled by MaxWeebleAngle, and each axis is
        // clamped to plus or minus that angle.
        eulerAngles.x = Mathf.Clamp(eulerAngles.x, -tankFizz.MaxWeebleAngle, tankFizz.MaxWeebleAngle);
        eulerAngles.y = Mathf.Clamp(eulerAngles.y, -tankFizz.MaxWeebleAngle, tankFizz.MaxWeebleAngle);

        // Tilt angles become arc lengths on a circle of WeebleRadius, so the root slides as it
        // rolls. Lift is the larger magnitude of the two, so the model rises while tipped.
        var z = _ArcLength(eulerAngles.x, tankFizz.WeebleRadius);
        var y = _ArcLength(eulerAngles.y, tankFizz.WeebleRadius);
        var lift = Mathf.Max(Mathf.Abs(z), Mathf.Abs(y));

        //When a direction is being set we don't want to do any collision calcs and just keep the tank in place
        if (Fixed.Zero < _direction.sqrMagnitude)
        {
            // While the tank has velocity, the horizontal roll offsets are dropped, but lift and
            // tilt still apply.
            z = 0;
            y = 0;
        }

        var root = ModelRoot;
        // Positions are rebuilt from the saved rest offsets each tick, so they never accumulate. X
        // moves by minus y, and Z moves by z.
        root.localPosition = new Vector3(
            _modelRootOffset.x - y,
            _modelRootOffset.y + lift,
            _modelRootOffset.z + z);
        // Tilt x is pitch about X and tilt y is roll about Z; yaw stays with the parent.
        var rootRotation = Quaternion.Euler(eulerAngles[0], 0, eulerAngles[1]);
        root.localRotation = rootRotation;

        // Tracks follow the root only partly. Their offsets are scaled by TracksPosDelta and their
        // rotation is slerped from identity by TracksRotDelta, while they take the full lift.
        for (int i = 0; i < Tracks.Length; ++i)
        { 
            root = Tracks[i];
            if (null != root)
            {
                var offset = _tracksOffset[i];
                root.localPosition = new Vector3(
                    offset.x - y * tankFizz.TracksPosDelta,
                    offset.y + lift,
                    offset.z + z * tankFizz.TracksPosDelta);
                var rotation = Quaternion.Slerp(Quaternion.identity, rootRotation, tankFizz.TracksRotDelta);
                root.localRotation = rotation;
            }
        }
    }

    /// <summary>
    /// Converts spring energy into an output rotation
    /// </summary>
    static Vector2 _SpringEnergyToRotationalAxes(FixedSpring spring)
    {
        // note that we rotate the x and y direction
        var fixedEnergy = spring.energy;
        // Swaps axes: energy y becomes the pitch value, and minus energy x becomes the roll value.
        return new Vector2((float)fixedEnergy.y, -(float)fixedEnergy.x);
    }

    /// <summary>
    /// Helper method to convert the current spin on an axis of rotation into something 
    /// that feels consistent (also good for debugging)
    /// </summary>
    /// <param name="angle"></param>
    /// <returns></returns>
    static float _NormaliseAngle(float angle)
    {
        // Wraps into [-180, 180). For 190: 370 % 360 = 10, minus 180 gives -170. For -190: -10,
        // then 350, then 170. The negative step is needed because C# % keeps the sign of the
        // dividend.
        angle = (angle + 180f) % 360f;
        if (angle < 0f)
        {
            angle += 360f;
        }

        return angle - 180f;
    }

    static float _ArcLength(float angle, float radius)
    {
        // Arc length for the wrapped angle. For example, 90 degrees on radius 1 gives 2 * pi / 4,
        // about 1.571, and the sign follows the angle.
        return 2 * Mathf.PI * radius * (_NormaliseAngle(angle) / 360f);
    }

    /// <summary>
    /// Drives the tank toward target with Perlin-noise weaving, using frame time and floats rather
    /// than the fixed tick, and latches _reachedTarget on arrival.
    /// </summary>
    public void MoveToTarget(Fixed3 target)
    {
        if (!_reachedTarget)
        {
            float dist = (float)Fixed3.Distance(position, target);
            Vector3 forward = (Vector3)(target - position).normalized;

            // Define the bounds of our perlin noise lerp so we cut back on turning as they near their target.
            float zOffset = 10.0f;

            // The bounds sit 7 units to either side, and which one counts as left flips with the
            // sign of forward.z. Only their x is used below.
            float leftOffset = forward.z > 0.0f ? -7.0f : 7.0f;
            Vector3 leftBound = new Vector3(leftOffset, 0.0f, zOffset);

            float rightOffset = forward.z > 0.0f ? 7.0f : -7.0f;
            Vector3 rightBound = new Vector3(rightOffset, 0.0f, zOffset);

            // Vector3.Lerp clamps t to [0,1]. So minTrundle and maxTrundle point fully left or
            // right when the tank is a unit or more from that bound, and fall back toward forward
            // as it nears the bound. At x = -6.5 with a bound at -7, the blend is halfway.
            Vector3 minTrundle = Vector3.Lerp(forward, Vector3.left, Mathf.Abs((float)position.x - leftBound.x));
            Vector3 maxTrundle = Vector3.Lerp(forward, Vector3.right, Mathf.Abs((float)position.x - rightBound.x));

            // The same noise input is used on both axes. The sample falls roughly in [0,1] and
            // picks the weave.
            _trundleDirection = Mathf.PerlinNoise(Time.time * _trundleTurnRate + _trundleOffset, Time.time * _trundleTurnRate + _trundleOffset);

            // Low noise leans left and high noise leans right. Noise 0.25 gives halfway between
            // minTrundle and forward, with no right blend. Noise 0.9 gives full forward, then 0.75
            // toward maxTrundle, since 0.8 is clamped.
            Vector3 lerpedForward = Vector3.Lerp(minTrundle, forward, Mathf.Clamp(_trundleDirection * 2.0f, 0.25f, 1.0f));
            lerpedForward = Vector3.Lerp(lerpedForward, maxTrundle, Mathf.Clamp((_trundleDirection - 0.5f) * 2.0f, 0.0f, 0.75f));

            // Weaving fades near the target: it is full beyond 4 units, none within 1, and half at
            // 2.5 units.
            Vector3 lerpedForward2 = Vector3.Lerp(forward, lerpedForward, Mathf.Clamp01((dist - 1.0f) / 3.0f));
            // Facing blends back to the original forward within 1.1 units; beyond that, the tank
            // faces its travel direction.
            this.forward = (Fixed3)Vector3.Lerp((Vector3)_originalForward, lerpedForward2, Mathf.Clamp01(dist - PULSE_AMOUNT));

            // The turret blends between the original and travel forward by dist / 2 - 0.1, which
            // is 0.5 at 1.2 units.
            LerpTurretDirection(Fixed2.Lerp(new Fixed2(_originalForward.x, _originalForward.z), new Fixed2(forward.x, forward.z), (dist / 2) - PULSE_AMOUNT));

            // Stopped trails are started, and every trail is pointed along the hull's current
            // forward.
            foreach (TreadTrail trail in trails)
            {
                if (!trail.trailParticleSystem.isPlaying)
                    trail.trailParticleSystem.Play();

                trail.direction = transform.forward;
            }

            // Wobble amplitude grows with distance. At 1.5 units it is (1.5 - 0.5) / 2 = 0.5; it
            // is capped at 0.75 and is zero within 0.5 units.
            _wobble = Mathf.Clamp((dist - 0.5f) / 2f, 0f, 0.75f);
            if (_wobble > 0f)
                Wobble();

            if (dist > PULSE_AMOUNT)
            {
                // The step is clamped to the remaining distance, so the tank cannot overshoot.
                var movement = Vector3.ClampMagnitude(lerpedForward2 * _trundleSpeed * IxvoFen.deltaTime, dist);
                position += (Fixed3)movement;

                RollWheels(movement);
            }
            else
            {
                // Within 0.1 units, the tank snaps onto the target, latches _reachedTarget and is
                // knocked backward, against its original forward, by ReachedPosPower.
                if (_reachedTarget == false)
                {
                    position = target;
                    _reachedTarget = true;
                    Knock(new Fixed2(-_originalForward.x, -_originalForward.z), jFiz.TankThings.ReachedPosPower);
                }
            }
        }
    }

    /// <summary>
    /// Scrolls track textures and turns wheels by a multiplier of at least one, multiplied by
    /// spring energy * 10 while aiming.
    /// </summary>
    private void RollWheels(Vector3 velocity)
    {
        float direction = 1.0f;
        float wheelMul = Mathf.Max(1.0f, velocity.magnitude);

        if (_recievingPlayerInput) wheelMul *= (float)_spring.energy.magnitude * 10.0f;

        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        // The offset accumulates: the current _uvOffset x is read from the first track's block and
        // shifted, then the same block is applied to both tracks, so trackRenderers needs two
        // entries.
        trackRenderers[0].GetPropertyBlock(mpb);
        mpb.SetVector("_uvOffset", new Vector2(-direction * wheelMul * TRACK_SPEED_MAX + mpb.GetVector("_uvOffset").x, 0.0f));
        trackRenderers[0].SetPropertyBlock(mpb);
        trackRenderers[1].SetPropertyBlock(mpb);

        // Each wheel turns wheelMul * 2.5 degrees about X per call. rightWheels is indexed by the
        // length of leftWheels, so it must be at least as long.
        for (int i = 0; i < leftWheels.Length; i++)
        {
            leftWheels[i].transform.Rotate(direction * wheelMul * (float)SPEED_MAX * WHEEL_SPEED_MAX, 0.0f, 0.0f);
            rightWheels[i].transform.Rotate(direction * wheelMul * (float)SPEED_MAX * WHEEL_SPEED_MAX, 0.0f, 0.0f);
        }
    }

    public void DoFireAnim()
    {
        _animator.Play("WeaponFire", 0);
    }

    /// <summary>
    /// Frame-driven bounce. The timer advances at twice deltaTime, so each hop lasts half a second.
    /// Passing one subtracts one and flips the direction.
    /// </summary>
    public void Hop()
    {
        float hopStep = Time.deltaTime * (1 / 0.5f);
        _hopTimer += hopStep;

        if (1.0f < _hopTimer)
        {
            _hopUp = !_hopUp; // Flip the rotation direction
            _hopTimer--;
        }

        float hopPercent = _hopTimer / 1.0f; // Stopped using HOP_DURATION as it was too much, need to fiddle with further and adjust this.
        // Height follows one half sine wave, going from zero to one and back to zero. Tilt sweeps
        // from -45 to 45 degrees and is mirrored when _hopUp is set. At timer 0.25, height is
        // about 0.707 and tilt is -22.5, or 22.5 when _hopUp.
        float height = Mathf.Sin(Mathf.PI * hopPercent);
        height = Mathf.Max(0.0f, height);

        Vector3 localPosition = transform.localPosition;
        localPosition.y = height;
        transform.localPosition = localPosition;

        float rotation = Mathf.Lerp(-45.0f, 45.0f, hopPercent);
        if (_hopUp)
            rotation = -rotation;

        // The pitch is layered on the current rotation and written straight to the transform.
        Quaternion rotationOverride = (Quaternion)this.rotation * Quaternion.Euler(rotation, 0, 0);
        transform.localRotation = rotationOverride;
    }
    
    /// <summary>
    /// Clears the hop state and drops the tank back to ground height.
    /// </summary>
    private void ResetHop()
    {
        _hopTimer = 0.0f;
        _hopUp = true;
        position = new Fixed3(position.x, Fixed.Zero, position.z);
        rotation = rotation;
    }
    
    public void Knock(Fixed2 direction, Fixed force)
    {
        // The direction is normalized, so only force sets the strength of the push into the
        // spring.
        _spring.ApplyForce(direction.normalized * force);
    }

    /// <summary>
    /// Method to set the turret direction to the value passed in as the argument. Ignores movement direction with _trundleDirection.
    /// </summary>
    public void SetTurretDirection(Fixed2 dir)
    {
        // With SignedAngle(dir) of 90 and a hull yaw of 90, the turret's local yaw comes out as 0.
        _turretDirection = dir.normalized;

        // Explicitly subtract the rotation of the body to maintain turret rotation independence.
        _turretRotation = FixedQuat.Euler(Fixed.Zero, Fixed2.SignedAngle(dir) - rotation.eulerAngles.y, Fixed.Zero);
    }

    /// <summary>
    /// Method to move the turret direction towards the value passed in as the argument. Ignores movement direction with _trundleDirection.
    /// </summary>
    void LerpTurretDirection(Fixed2 dir)
    {
        // Writes the transform directly and updates neither _turretRotation nor _turretDirection,
        // so each call slerps from the stored rotation by deltaTime * TURRET_ROTATION_SMOOTH.
        Fixed angle = Fixed2.SignedAngle(dir);

        // Explicitly subtract the rotation of the body to maintain turret rotation independence.
        turretObj.transform.localRotation = (Quaternion)FixedQuat.Slerp(_turretRotation, FixedQuat.Euler(Fixed.Zero, angle - rotation.eulerAngles.y, Fixed.Zero), IxvoFen.deltaTime * TURRET_ROTATION_SMOOTH);
    }

    private void ResetTurretDirection()
    {
        _turretRotation = FixedQuat.identity;
        turretObj.transform.localRotation = Quaternion.identity;
    }

    private void ResetRotation()
    {
        // Spin and rotation are set together; otherwise FixedTick would bring the old yaw back
        // from the spin.
        _spin.angle = _originalRotation;
        rotation = FixedQuat.Euler(Fixed.Zero, _originalRotation, Fixed.Zero);
    }

    private void Wobble()
    {
        // Pitch and roll trace a circle using the sine and cosine of time, at an amplitude of
        // _wobble * 8 degrees, while yaw is kept. Rotation eases toward this at deltaTime * 20,
        // and the amplitude decays by deltaTime per call.
        FixedQuat wobbleRotation = FixedQuat.Euler(
            Mathf.Sin(Time.time * WOBBLE_MAX_SPEED) * _wobble * WOBBLE_MAX_ANGLE,
            rotation.eulerAngles.y,
            Mathf.Cos(Time.time * WOBBLE_MAX_SPEED) * _wobble * WOBBLE_MAX_ANGLE);
        
        rotation = FixedQuat.Lerp(rotation, wobbleRotation, IxvoFen.deltaTime * 20.0f);
        _wobble -= IxvoFen.deltaTime;
    }

    private void ResetWobble()
    {
        rotation = FixedQuat.identity;
    }

    public void AddRotationForce(Fixed force)
    {
        //Update the torque to rotate the tank
        _spin.ApplyForce(force);
    }

    /// <summary>
    /// Checks whether an incoming direction hits any weak spot and stores the result in
    /// _criticalHit. The first match wins, and a null weakSpots gives false.
    /// </summary>
    public bool TestWeakSpots(Fixed2 direction)
    {
        if (weakSpots != null)
        {
            for (int i = 0; i < weakSpots.Length; i++)
            {
                // Each spot's direction is rotated by the hull's spin angle and mirrored in x
                // before the comparison.
                Fixed2 dir = Fixed2.Rotate(weakSpots[i].direction, _spin.angle);
                dir.x = -dir.x;

                // positionXZ cancels out, so the threshold is the normalized XZ extents dotted
                // with up. Taking up as (0,1), equal extents give about 0.707, a 45-degree cone.
                // direction is not normalized here, so its length scales the dot product.
                Fixed threshold = Fixed2.Dot((positionXZ + new Fixed2(extents.x, extents.z) - positionXZ).normalized, Fixed2.up);
                if (Fixed2.Dot(dir.normalized, direction) >= threshold)
                {
                    return _criticalHit = true;
                }
            }
        }

        return _criticalHit = false;
    }

    /// <summary>
    /// Fades each counter image and its ComboText child to clear over 0.5 and destroys the counter
    /// after 0.5, so every counter needs that child.
    /// </summary>
    void FadeComboCounters()
    {
        foreach (Image counter in _comboCounters)
        {
            if (counter != null)
            {
                Text counterText = counter.transform.Find("ComboText").GetComponent<Text>();
                Color fadeColour = new Color(0f, 0f, 0f, 0f);

                JaldaFen.DDTween.TweenColor(counter, JaldaFen.DDTween.EaseType.EaseOut, 0.5f, fadeColour, true, 0f, false, -1f, false);
                JaldaFen.DDTween.TweenColor(counterText, JaldaFen.DDTween.EaseType.EaseOut, 0.5f, fadeColour, true, 0f, false, -1f, false);

                Destroy(counter.gameObject, 0.5f);
            }
        }
    }

    public void HitWall()
    {
        _hitWall = true;
    }
    
    public bool PreviouslyHitWall()
    {
        return _hitWall;
    }

    /// <summary>
    /// Handles hits from a tank or its support power. A shield absorbs the whole hit and then
    /// drops. Otherwise damage applies only outside firing range, while the tank is alive, and with
    /// the match state between Settling and KO inclusive, in enum order.
    /// </summary>
    public void TakeDamage(Tank attacker, int amount, int index, bool critical, bool trickshot, SupportPower.SupportType supportType = SupportPower.SupportType.None)
    {
        if (!_shielded)
        {
            if (!DebugPanel.FIRING_RANGE && !_dead && Game.Instance.CurrentMatch.CurrentState >= Match.MatchState.Settling && Game.Instance.CurrentMatch.CurrentState <= Match.MatchState.KO)
            {
                // Shot medals go only to the side that matches invertAllTheThings, and only for
                // plain tank hits. Kissshot is awarded when the attacker was not the active tank,
                // and Longshot when its fired power was at least 0.9 and its speed at most 0.5.
                if (playerOwned == Game.Instance.CurrentMatch.invertAllTheThings && supportType == SupportPower.SupportType.None)
                {
                    // did we hit a trick shot?
                    if (trickshot)
                        MedalManager.NewMedal(Medal.MedalType.Trickshot);

                    if (critical)
                        MedalManager.NewMedal(Medal.MedalType.Bullseye);
                    
                    if (!attacker.active)
                        MedalManager.NewMedal(Medal.MedalType.Kissshot);

                    if (attacker._firedPower >= (Fixed)0.9m)
                    {
                        // less than 0.5f movement speed.
                        if (attacker.direction.magnitude <= (Fixed)0.5m)
                        {
                            MedalManager.NewMedal(Medal.MedalType.Longshot);
                        }
                    }
                }

                // Combo and hit counters appear on this tank's edge, facing the attacker, and the
                // attacker's comboCount is incremented first. Health then clamps at zero, or drops
                // straight to zero under InstantKill.
                Game.Instance.CurrentMatch.tankUI.NewComboCounter(attacker, positionXZ + (attacker.positionXZ - positionXZ).normalized * radius, ++attacker.comboCount);
                Game.Instance.CurrentMatch.tankUI.NewHitCounter(attacker, base.transform.position + (attacker.transform.position - base.transform.position).normalized * (float)radius, amount, critical, trickshot);
                _currentHealth = Game.Instance.CurrentMatch.InstantKill ? 0 : Mathf.Max(0, _currentHealth - amount);
                UpdateHealthAnims();

                if (_currentHealth <= 0)
                {

                    // A kill by a support power on the medal side earns that power's medal; other
                    // types earn none here.
                    if (playerOwned == Game.Instance.CurrentMatch.invertAllTheThings)
                    {
                        switch (supportType)
                        {
                            case SupportPower.SupportType.Grenades:
                                MedalManager.NewMedal(Medal.MedalType.SplashDamage);
                                break;
                            case SupportPower.SupportType.Missiles:
                                MedalManager.NewMedal(Medal.MedalType.MissileStrike);
                                break;
                            case SupportPower.SupportType.Mines:
                                MedalManager.NewMedal(Medal.MedalType.BoobyTrap);
                                break;
                            case SupportPower.SupportType.Laser:
                                MedalManager.NewMedal(Medal.MedalType.Terminated);
                                break;
                            case SupportPower.SupportType.Blast:
                                MedalManager.NewMedal(Medal.MedalType.Kaboom);
                                break;
                            case SupportPower.SupportType.PowerUp:
                                MedalManager.NewMedal(Medal.MedalType.Juggernaut);
                                break;
                            case SupportPower.SupportType.Cannonball:
                                MedalManager.NewMedal(Medal.MedalType.WreckingBall);
                                break;
                            case SupportPower.SupportType.Nuke:
                                MedalManager.NewMedal(Medal.MedalType.Armageddon);
                                break;
                        }
                    }

                    DestroyTank(attacker.transform);
                }
            }
        }
        else
        {
            DeactivateShield();
        }
    }

    /// <summary>
    /// Handles damage from an obstacle, credited in the UI to the match's active tank. Zero or
    /// negative amounts are ignored.
    /// </summary>
    public void TakeDamage(Obstacle obstacle, int amount)
    {
        if (!_shielded)
        {
            if (!_dead && 0 < amount && Game.Instance.CurrentMatch.CurrentState >= Match.MatchState.Settling && Game.Instance.CurrentMatch.CurrentState <= Match.MatchState.KO)
            {
                // Counters show only for the first obstacle hit in a turn, because _buildingHit
                // stays set until Settle; every hit still costs health.
                if (!_buildingHit)
                {
                    Game.Instance.CurrentMatch.tankUI.NewComboCounter(Game.Instance.CurrentMatch.ActiveTank, positionXZ, ++Game.Instance.CurrentMatch.ActiveTank.comboCount);
                    Game.Instance.CurrentMatch.tankUI.NewHitCounter(Game.Instance.CurrentMatch.ActiveTank, base.transform.position, amount, false, false);
                }

                _buildingHit = true;
                _currentHealth = Game.Instance.CurrentMatch.InstantKill ? 0 : Mathf.Max(0, _currentHealth - amount);
                UpdateHealthAnims();

                if (_currentHealth <= 0)
                {
                    // A kill by an obstacle on the medal side earns Pancake.
                    if (playerOwned == Game.Instance.CurrentMatch.invertAllTheThings)
                        MedalManager.NewMedal(Medal.MedalType.Pancake);

                    if (OptionsPanel.EnableSFX)
                        JaldaFen.DDAudio.PlayEffect(this.flattenSFX, Game.AdjustAudioPosition(position));
                    DestroyTank(obstacle.transform);
                }
            }
        }
        else
        {
            DeactivateShield();
        }
    }

    public void GiveHealth(int amount)
    {
        // Heals up to the maximum health; for example, 90 of 100 plus 25 gives 100.
        _currentHealth = Mathf.Min(health, _currentHealth+amount);
        UpdateHealthAnims();
    }

    /// <summary>
    /// Feeds the health fraction to the animator and drives the idle particles. Below 25%, emission
    /// turns on at baseline * (1 - fraction): a baseline of 20 at 20 of 100 health gives 16. At 25%
    /// or above, emission is off.
    /// </summary>
    public void UpdateHealthAnims()
    {
        float healthPercentage = (float)_currentHealth / (float)health;
        _animator.SetFloat("Health", healthPercentage);

        for (int i = 0; i < idleParticles.Length; i++)
        {
            var main = idleParticles[i].main;

            var emission = idleParticles[i].emission;
            if (healthPercentage < 0.25f)
            {
                if (!emission.enabled)
                    emission.enabled = true;

                // this should really only need to execute once
                if (emission.burstCount > 0)
                {
                    // Below 25%, the bursts are rewritten on every call, and the scaled count is
                    // cast to short.
                    ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[emission.burstCount];
                    emission.GetBursts(bursts);
                    bursts[0].maxCount = (short)(_idleEmissionRates[i] * (1 - healthPercentage));
                    emission.SetBursts(bursts);
                }
                else
                {
                    var rate = emission.rateOverTime;
                    rate.constant = _idleEmissionRates[i] * (1 - healthPercentage);
                    emission.rateOverTime = rate;
                }
            }
            else
            {
                if (emission.enabled)
                    emission.enabled = false;
            }
        }
        
    }

    /// <summary>
    /// Shows the troop by sliding them out of the ground.
    /// </summary>
    public void ShowTroop()
    {
        // Plays TroopShow only when the troop is not already showing, idle or hiding, so repeated
        // calls do not restart it.
        if (!_animator.GetCurrentAnimatorStateInfo(0).IsName("TroopShow") &&
            !_animator.GetCurrentAnimatorStateInfo(0).IsName("TroopIdle") && !_animator.GetCurrentAnimatorStateInfo(0).IsName("TroopHide"))
        {
            _animator.Play("TroopShow", 0);

            if (OptionsPanel.EnableSFX)
            {
                JaldaFen.DDAudio.PlayEffect(troopShowSFX, Game.AdjustAudioPosition(transform.position), 0.5f, 0.8f);
            }
        }
    }

    /// <summary>
    /// Hides this troop by sliding them down into the ground.
    /// </summary>
    public void HideTroop()
    {
        // Only a showing or idle troop is hidden; other states are left alone.
        if (_animator.GetCurrentAnimatorStateInfo(0).IsName("TroopShow") || _animator.GetCurrentAnimatorStateInfo(0).IsName("TroopIdle"))
        {
            _animator.Play("TroopHide", 0);
        }
    }

    /// <summary>
    /// Kills the tank when not in firing range. It tallies the kill for the killer's side, awards
    /// multi-kill or Karma medals, marks the tank dead, plays the matching break-up, effects and
    /// voice, then settles the tank without charging.
    /// </summary>
    public void DestroyTank(Transform attacker)
    {
        if (!DebugPanel.FIRING_RANGE)
        {
            // An enemy tank dying counts as a player kill, and the reverse.
            if (!playerOwned)
                Game.Instance.CurrentMatch.playerTurnKills++;
            else
                Game.Instance.CurrentMatch.enemyTurnKills++;

            // On the medal side, the running kill count picks the medal: 2 gives Double, 3 gives
            // Triple, 4 or more gives Multi, and 0 or 1 gives none.
            if (playerOwned == Game.Instance.CurrentMatch.invertAllTheThings)
            {
                if (!playerOwned)
                {
                    switch (Game.Instance.CurrentMatch.playerTurnKills)
                    {
                        case 0:
                        case 1:
                            break;
                        case 2:
                            MedalManager.NewMedal(Medal.MedalType.DoubleTank);
                            break;
                        case 3:
                            MedalManager.NewMedal(Medal.MedalType.TripleTank);
                            break;
                        default:
                            MedalManager.NewMedal(Medal.MedalType.MultiTank);
                            break;
                    }
                }
                else
                {
                    switch (Game.Instance.CurrentMatch.enemyTurnKills)
                    {
                        case 0:
                        case 1:
                            break;
                        case 2:
                            MedalManager.NewMedal(Medal.MedalType.DoubleTank);
                            break;
                        case 3:
                            MedalManager.NewMedal(Medal.MedalType.TripleTank);
                            break;
                        default:
                            MedalManager.NewMedal(Medal.MedalType.MultiTank);
                            break;
                    }
                }
            }
            else if (playerOwned != Game.Instance.CurrentMatch.playerTurn)
            {
                // Otherwise, when the dying tank's side is not the side whose turn it is, Karma is
                // awarded if that side already has kills this turn.
                if ((!playerOwned && Game.Instance.CurrentMatch.enemyTurnKills > 0) ||
                    (playerOwned && Game.Instance.CurrentMatch.playerTurnKills > 0))
                    MedalManager.NewMedal(Medal.MedalType.Karma);
            }

            _dead = true;

            // Targets break into physics pieces, while tanks explode their parts and turn
            // transparent.
            if(_isTarget)
            {
                SpawnParts(attacker);
            }
            else
            {
                _ExplodeParts(attacker);
            }
            

            if (!_isTarget && explosionParticles != null)
            {
                GameObject particle = Instantiate(explosionParticles, transform.position, Quaternion.identity);
                particle.transform.localScale *= 1f;
                // Explosion particles are removed after three times the system's duration.
                Destroy(particle, particle.GetComponent<ParticleSystem>().main.duration * 3f);
            }

            if (!_isTarget)
            {
                // playerKOVO plays when the dying tank is not on the medal side and enemyKOVO
                // plays when it is. Critical deaths use criticalDeathSFX if it is assigned.
                if (playerOwned != Game.Instance.CurrentMatch.invertAllTheThings)
                {
                    if(OptionsPanel.EnableVO)
                        JaldaFen.DDAudio.PlayEffect(playerKOVO, Vector3.zero);
                }
                else
                {
                    if (OptionsPanel.EnableVO)
                        JaldaFen.DDAudio.PlayEffect(enemyKOVO, Vector3.zero);
                }

                if (_criticalHit && this.criticalDeathSFX != null)
                {
                    if (OptionsPanel.EnableSFX)
                    {
                        JaldaFen.DDAudio.PlayEffect(this.criticalDeathSFX, Game.AdjustAudioPosition(transform.position));
                    }
                }
                else
                {
                    if(this.deathSFX != null && OptionsPanel.EnableSFX)
                    {
                        JaldaFen.DDAudio.PlayEffect(deathSFX, Game.AdjustAudioPosition(transform.position));
                    }
                }
            }
            else
            {
                if (OptionsPanel.EnableSFX)
                {
                    JaldaFen.DDAudio.PlayEffect(targetDeathSFX, Game.AdjustAudioPosition(transform.position), 0.25f);
                }

                // For targets, the KO voice plays only while the player has at most one kill this
                // turn, and the match is told which target fell.
                if(Game.Instance.CurrentMatch.playerTurnKills <= 1)
                {
                    if (OptionsPanel.EnableVO)
                        JaldaFen.DDAudio.PlayEffect(enemyKOVO, Vector3.zero);
                }

                Game.Instance.CurrentMatch.MissionDestroyTarget(this.gameObject);
            }

            Settle();
        }
    }

    /// <summary>
    /// Breaks a target into physics pieces; for a non-target, it drops a grave sprite that Reset
    /// later destroys.
    /// </summary>
    private void SpawnParts(Transform attacker)
    {
        if (!DebugPanel.FIRING_RANGE)
        {
            if (_isTarget)
            {
                // The pieces prefab is raised by its own y and scaled to the target model's world
                // scale.
                GameObject targetPartModel = Instantiate<GameObject>(targetPartsPrefab, transform.position, rotation);
                targetPartModel.transform.position += new Vector3(0.0f, targetPartsPrefab.transform.position.y, 0.0f);

                targetPartModel.transform.localScale = targetModel.transform.lossyScale;

                // GetComponentsInChildren includes the root, so every piece, the root included, is
                // unparented and scheduled for destruction in 2 to 3 seconds with a matching fade.
                // Detaching first lets the pieces outlive the immediate Destroy of the root below.
                Transform[] targetTransforms = targetPartModel.transform.GetComponentsInChildren<Transform>();
                foreach (Transform target in targetTransforms)
                {
                    target.transform.parent = null;

                    float delayTime = UnityEngine.Random.Range(2.0f, 3.0f);

                    Destroy(target.gameObject, delayTime);

                    TankPart tankPart = target.GetComponent<TankPart>();

                    if (null != tankPart)
                    {
                        tankPart.StartFade(colour, delayTime);
                    }

                    Rigidbody rb = target.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        // The push direction weighs outward from the tank twice, away from the
                        // attacker once and up by 0.5. It is then normalized, jittered by up to
                        // 0.5 in x and y and 0.2 in z, and scaled by 25 to 100.
                        Vector3 dirToAdd = (target.transform.position - transform.position).normalized * 2.0f;
                        dirToAdd += (transform.position - attacker.position).normalized + new Vector3(0f, 0.5f, 0f);

                        dirToAdd.Normalize();
                        dirToAdd = new Vector3(dirToAdd.x + Random.Range(-0.5f, 0.5f),
                                                dirToAdd.y + Random.Range(-0.5f, 0.5f),
                                                    dirToAdd.z + Random.Range(-0.2f, 0.2f));

                        rb.AddForce(dirToAdd * Random.Range(25.0f, 100.0f));
                    }
                }

                Destroy(targetPartModel);
                // The whole tank object is deactivated once the pieces are out.
                gameObject.SetActive(false);
            }
            else
            {
                GraveSprite = Instantiate(GraveSpritePrefab, transform.position, GraveSpritePrefab.transform.rotation);
                // The grave sits at height 0.025, shifted 0.5 along Z.
                GraveSprite.transform.position = new Vector3(GraveSprite.transform.position.x, 0.025f, GraveSprite.transform.position.z + 0.5f);
            }
        }
    }

    void _SetColour(Color colour)
    {
        // Set the badge colour specifically.
        if (! playerOwned)
        {
            // Enemy badges take the enemy colour in mission mode and white otherwise, whatever
            // colour is passed in.
            for (int i = 0; i < badges.Length; ++i)
            {
                badges[i].sharedMaterial.color = Game.MISSION_MODE ? Game.Instance.enemyColor : Color.white;
            }
        }

        _colour = colour;
        DebugColor = _colour;

        // The driver's colour goes through Renderer.material, which gives that renderer its own
        // material instance.
        driverRenderer.material.SetColor("_Color2", colour);

        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        // HDR isn't exposed in the inspector.
        Color highlight = _colour;
        // Lowlight is 15% of the colour, with alpha forced to one: (1, 0.5, 0) gives (0.15, 0.075,
        // 0, 1). Property blocks set these per renderer without changing the shared material.
        Color lowlight = _colour * 0.15f;
        lowlight.a = 1.0f;

        // Set colour.
        foreach (var renderer in _renderers)
        {
            renderer.GetPropertyBlock(mpb);
            mpb.SetColor("_Highlight", highlight);
            mpb.SetColor("_Lowlight", lowlight);
            renderer.SetPropertyBlock(mpb);
        }
    }

    void _SetTransparent(bool transparent)
    {
        // Swaps the cached renderers between reference material 1 for transparent and 0 for
        // opaque, so transparency needs at least two entries. The highlight and lowlight pair is
        // then reapplied.
        Material mat = referenceMaterials[transparent ? 1 : 0];

        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        Color highlight = _colour;
        Color lowlight = _colour * 0.15f;
        lowlight.a = 1f;

        // Set colour and transparency.
        foreach (var renderer in _renderers)
        {
            renderer.sharedMaterial = mat;
            renderer.GetPropertyBlock(mpb);
            mpb.SetColor("_Highlight", highlight);
            mpb.SetColor("_Lowlight", lowlight);
            renderer.SetPropertyBlock(mpb);
        }
    }

    public void ActivateShield()
    {
        tankShield.ActivateShield(true);
    }

    public void DeactivateShield()
    {
        // Manual deactivation animates over 2, unlike the zero-time, unanimated deactivation in
        // Init and Reset.
        tankShield.DeactivateShield((Fixed)2.0m, true);
    }

    public void ActivatePowerUp()
    {
        tankPowerUp.ActivatePowerUp(this, true);
    }

    public void DeactivatePowerUp(bool animated)
    {
        tankPowerUp.DeactivatePowerUp(this, animated);
    }

    /// <summary>
    /// Shows the object either as a tank or as a target model. The _isTarget value set here decides
    /// which path DestroyTank takes.
    /// </summary>
    public void ShowTank(bool asTarget = false)
    {
        gameObject.SetActive(true);
        if(asTarget)
        {
            _isTarget = true;
            ModelRoot.gameObject.SetActive(false);
            targetModel.SetActive(true);
        }
        else
        {
            _isTarget = false;
            ModelRoot.gameObject.SetActive(true);
            targetModel.SetActive(false);
        }
    }

    protected override void _DrawGizmos()
    {
        base._DrawGizmos();

        // Draws the movement arrow only while _direction is non-zero, placed at radius along its
        // normalized direction.
        if (Fixed2.zero != _direction)
        {
            var direction = new Vector3((float)_direction.x, 0, (float)_direction.y).normalized;
            var point     = direction * (float)radius;
            DebugExtension.DrawArrow(point, direction, DebugColor);
        }
    }

    /// <summary>
    /// Adds a TankPart to each Parts transform once; the null check keeps later calls from adding
    /// duplicates.
    /// </summary>
    private void _InitParts()
    {
        if (null == _parts)
        {
            _parts = new TankPart[Parts.Length];
            for (int i = 0; i < Parts.Length; ++i)
            {
                var part = Parts[i].gameObject.AddComponent<TankPart>();
                part.Init(this);
                _parts[i] = part;
            }
        }
    }

    /// <summary>
    /// Hides the driver, stops the animator and idle particles, and turns the hull transparent. It
    /// then sends every part away from the attacker with one shared random duration of 3 to 5.
    /// </summary>
    private void _ExplodeParts(Transform attacker)
    {
        driverRenderer.enabled = false;
        _animator.StopPlayback();
        foreach (var particle in idleParticles)
        {
            var emission = particle.emission;
            emission.enabled = false;
        }

        _SetTransparent(true);

        var duration = UnityEngine.Random.Range(3f, 5f);
        var direction = (transform.position - attacker.position).normalized;

        foreach (var part in _parts)
        {
            part.Explode(direction, duration);
        }
    }

    /// <summary>
    /// Reverses _ExplodeParts: it makes sure the parts exist, restores the opaque material, resets
    /// each part, shows the driver and restarts HealthBlend at a random time.
    /// </summary>
    private void _ResetParts()
    {
        _InitParts();

        _SetTransparent(false);

        foreach (var part in _parts)
        {
            part.Reset();
        }

        driverRenderer.enabled = true;
        _animator.Play("HealthBlend", 0, Random.value);
    }
}
