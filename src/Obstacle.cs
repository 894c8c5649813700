/*
 * Models a destructible obstacle with a fixed-point position and extents from its base class. Init
 * sets extents, randomizes sink timing and allocates per-stage arrays; InitDestruction then
 * instantiates the foundation, the hidden damage-state prefabs with their physics parts, and the
 * particle systems. TakeDamage and Destroy both run _HitParts, _TakeDamage, _UpdateVisualDamage
 * and _DestroyObstacle in that order, and subclasses override those hooks. _UpdateVisualDamage and
 * the per-frame UpdateSink share _shownHits, _sinkDelay, _sinkTimer and the two particle timers to
 * pace visible damage one step at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldaFen;
using UnityEngine;

public class Obstacle : FancyObject
{
    public enum ObstacleType
    {
        None = 0,
        Trees,
        Rocks,
        Building,
    }

	[Header("Obstacle")]
	public ObstacleType obstacleType;

	/// <summary>
	/// TakeDamage makes no change while this is set; Destroy does not check it.
	/// </summary>
	public bool Invincible;
	public bool PassThrough;
	/// <summary>
	/// Parts tagged ParticleMesh get ParticlesOnDestroy(this) in InitDestruction only when this is
	/// set.
	/// </summary>
	public bool ParticlesOnDestroy;

	[HideInInspector]
	public bool Pooled;

	/// <summary>
	/// Given to every ObstaclePart in InitDestruction (body type, mass, drag) and in _HitParts,
	/// where a force drawn between PartForceMin and PartForceMax is divided by distance.
	/// </summary>
	public ObstaclePart.BodyType	PartBodyType;
	public float				PartForceMin;
	public float				PartForceMax;
	public float				PartForceRadius;
	public float PartMass;
	public float PartDrag;

	private Color _mainColor;
	private Vector3 _originalUp, _upDirection, _upTargetDirection;
	private Vector2 _originalXZ;

	/// <summary>
	/// Sets defaults on construction; Unity applies serialized inspector values afterwards, so
	/// those replace any of these fields that are serialized.
	/// </summary>
	public Obstacle () {
		PartForceMin = 1.0f;
		PartForceMax= 1.0f;
		PartForceRadius = 2.0f;
		PartMass= 200;
		PartDrag = 10.0f;
		flashColor = new Color (0, 0, 0, 0);
		hits = DEFAULT_REQUIRED_HITS;
		minDeprenetationVelocity = -1.0f;
		maxDeprenetationVelocity = -1.0f;
		bounceSpeed = BOUNCE_SPEED;
		slowSpeed = SLOW_SPEED;
        heightOffset = 1.2f;
		particles_start_time = 0.01f;
		particles_end_time = 1.0f;

		_currentHeight = JaldaFen.Fixed.Zero;
        x = -1;
        z = -1;
        SinkTime = SINK_TIME;
        SinkDelay = SINK_DELAY;
        _sinkTimer = SinkTime;
        _mainColor = Color.white;
	}

    public virtual bool IsBusy { get { return false; } }

    public float SpawnChance;
	public float PulseScale;
	[SerializeField]bool AABB;

	/// <summary>
	/// Hits left; TakeDamage decrements it and destroys the obstacle at zero. Awake copies the
	/// serialized value into _originalHits for Reset.
	/// </summary>
	public int hits;
	/// <summary>
	/// One prefab per damage stage; InitDestruction instantiates each under this transform, hidden,
	/// and ShowParts activates them by stage index.
	/// </summary>
	public ObstacleState[] buildingStates;
	/// <summary>
	/// Each part gets a random value between these; with both at the default -1, every part gets
	/// -1.
	/// </summary>
	public float minDeprenetationVelocity;
	public float maxDeprenetationVelocity;

	public float bounceSpeed;
	public float slowSpeed;
	public const int DEFAULT_REQUIRED_HITS = 1;
	public const float BOUNCE_SPEED = 1.5f;
	public const float SLOW_SPEED = 0.5f;
	public const float KNOCK_BACK_RANGE = 0.1f;
	public const float KNOCK_PULL_SMOOTH = 15.0f;
	public const float KNOCK_PUSH_SMOOTH = 20.0f;
	public const float OBSTACLE_KNOCK_AMOUNT = 10.0f;
	public const float SINK_DELAY = 0.75f;
	public const float SINK_TIME = 1.5f;

    // the foundation to display when the building is destroyed
    public ObstacleFoundation foundationPrefab;

    // Obstacles container
    [HideInInspector]
    public int x;
    [HideInInspector]
    public int z;

	/// <summary>
	/// Per-instance sink duration and delay; Init scales both by a random 0.75–1.25 factor, so
	/// values differ between obstacles.
	/// </summary>
	private float SinkTime = SINK_TIME;
	protected float SinkDelay = SINK_DELAY;

    public float 	heightOffset;
    protected Fixed3	_originalScale;
	protected Fixed3 	_originalPosition;
	private int			_originalHits = 0;

	// spawned
	private ObstacleFoundation	_foundation = null;
    private Renderer[]			_originalRenderers = null;
    private ObstacleState[]		_spawnedStates = null;
    private ObstaclePart[][]	_spawnedParts = null;
	private float				_obstacleTotalHeight = 0.0f;
	private float				_obstalceHeightOffset = 0.0f;
	private ParticleSystem[]	_spawnedStartParticles = null;
	private ParticleSystem[]	_spawnedEndParticles = null;

    /// <summary>
    /// Fixed-point height that InitDestruction seeds from position.y and each visual damage step
    /// lowers by heightOffset.
    /// </summary>
    private Fixed   _currentHeight = Fixed.Zero;
    /// <summary>
    /// Set after a damage step; while positive, UpdateSink holds _sinkTimer at zero, and once
    /// negative the sink timer runs.
    /// </summary>
    private float _sinkDelay = 0f;
    private float _sinkTimer;
    private Fixed _preSinkHeight;
    /// <summary>
    /// Captures the serialized hit count, then gives every renderer except shadow-only ones a
    /// single shared property block with a random _Lerp, so all visible pieces of this obstacle get
    /// the same value.
    /// </summary>
    protected override void Awake()
    {
		base.Awake();

		_originalHits = hits;

        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_Lerp", UnityEngine.Random.value);

        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly)
            {
                renderers[i].SetPropertyBlock(block);
            }
        }
    }

	/// <summary>
	/// Seconds from a visual damage step to the start and end particle bursts, counted down in
	/// UpdateSink.
	/// </summary>
	public float particles_start_time = 0.01f;
	public float particles_end_time = 1.0f;
	public JaldaFen.SFXGroup popSFX;

	/// <summary>
	/// Hit count currently shown; it picks the stage for _HitParts and can differ from hits while a
	/// sink step is pending.
	/// </summary>
	private int _shownHits = 0;

	private float				_particleStartTimer = 0.0f;
	private float				_particleEndTimer = 0.0f;

    public ParticleSystem ambient_particles;
    public GameObject[] start_particles;
    public GameObject[] end_particles;

    public virtual void Init(Randoom random, int option_1, int option_2, FixedObject.ExtentsShape extentShape, Color debugColour)
    {
        // Extents come from the collider and must be set before the height below is read.
        base.Init(random);

		gameObject.SetActive( true );

		SetExtentsFromCollider(gameObject.GetComponent<Collider>());

        extentsShape = extentShape;
		// Full height is twice extents.y, for example 1.5 gives 3.0.
		_obstacleTotalHeight = (float)(extents.y * Fixed.Two);
		_obstalceHeightOffset = heightOffset;

        // From the defaults 1.5 and 0.75 this gives 1.125–1.875 s and 0.5625–0.9375 s. _sinkTimer
        // then starts at the full SinkTime, so the first hit passes the gate in
        // _UpdateVisualDamage.
        SinkTime *= UnityEngine.Random.Range(0.75f, 1.25f);
        SinkDelay *= UnityEngine.Random.Range(0.75f, 1.25f);

        _sinkTimer = SinkTime;
		// The renderers present before any state prefab is added; ShowParts hides these and Reset
		// re-enables them.
		_originalRenderers = gameObject.GetComponentsInChildren<Renderer>();

        _spawnedStates = new ObstacleState[buildingStates.Length];
		_spawnedParts = new ObstaclePart[buildingStates.Length][];
		_spawnedStartParticles = new ParticleSystem[buildingStates.Length];
		_spawnedEndParticles = new ParticleSystem[buildingStates.Length];

		// The particle arrays are sized by the start_particles and end_particles lists, with a
		// null list giving zero length; InitDestruction and SpawnParticles loop over these
		// lengths.
		_spawnedStartParticles = new ParticleSystem[start_particles == null ? 0 : start_particles.Length];
		_spawnedEndParticles = new ParticleSystem[end_particles == null ? 0 : end_particles.Length];


		DebugColor = debugColour;
    }

	/// <summary>
	/// Restores a pooled obstacle; requires InitDestruction to have run, because it reads
	/// _spawnedParts and _spawnedStates without a null check.
	/// </summary>
	public void Reset()
	{

		hits = _originalHits;
		_shownHits = 0;
		_sinkDelay = 0f;
		_sinkTimer = SinkTime;
		_particleStartTimer = 0.0f;
		_particleEndTimer = 0.0f;

		for(int i = 0; i < _spawnedParts.GetLength(0); ++i)
		{
			for(int j = 0; j < _spawnedParts[i].Length; ++j)
			{
				_spawnedParts[i][j].Reset(this);
			}
			// Each state is hidden again after its parts are reset.
			_spawnedStates[i].gameObject.SetActive(false);
		}

		if (null != _originalRenderers && 0 < _originalRenderers.Length)
		{
			for(int i = 0; i < _originalRenderers.Length; ++i)
			{
				_originalRenderers[i].enabled = true;
			}
		}

		if (_foundation != null)
		{
			// Undoes ShowParts: the foundation goes back under this transform and is hidden.
			_foundation.transform.SetParent(transform, false);
			_foundation.gameObject.SetActive(false);
		}
	}

	public void InitDestruction()
	{
		// The foundation is created once, parented here at zero position and hidden until
		// ShowParts reveals it.
		if (foundationPrefab != null)
		{
			_foundation = Instantiate(foundationPrefab);
			_foundation.transform.SetParent(transform, false);
			_foundation.position = Fixed3.zero;
			_foundation.gameObject.SetActive(false);

        // temp fix for shader lerp
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        Renderer[] rendererFoundations = _foundation.GetComponentsInChildren<Renderer>();

        // Copies the shared _Lerp block to foundation renderers whose names match an original
        // renderer. The foundation was just deactivated, so the default GetComponentsInChildren
        // call above leaves its renderers out of the originals list.
        for (int i = 0; i < rendererFoundations.Length; ++i)
        {
            // With more than two foundation renderers all are kept; with one or two, RandomBool
            // decides each, and the rest are destroyed below.
            if (rendererFoundations.Length > 2 ||
                RandomBool("Obstacle:InitDestruction"))
            {
                for (int j = 0; j < renderers.Length; j++)
                {
                    if (renderers[j].name == rendererFoundations[i].name)
                    {
                        // The block is copied only when one of the foundation's materials has the
                        // same name as the original's first shared material.
                        foreach (Material mat in rendererFoundations[i].GetComponent<Renderer>().sharedMaterials)
                        {
                            if (mat.name == renderers[j].sharedMaterial.name)
                            {
                                MaterialPropertyBlock block = new MaterialPropertyBlock();
                                renderers[j].GetPropertyBlock(block);
                                rendererFoundations[i].GetComponent<Renderer>().SetPropertyBlock(block);
                            }
                        }

                        // Only the first name match is used.
                        break;
                    }
                }
            }
            else
            {
                Destroy(rendererFoundations[i].gameObject);
            }
        }
    }

		if (buildingStates != null)
		{

			for(int i = 0; i < buildingStates.Length; ++i)
			{
				// These run inside the state loop but only for the first state, so one set of
				// particle instances is made however many states there are.
				for(int j = 0; 0 == i && j < _spawnedStartParticles.Length; ++j){
					_spawnedStartParticles[j] = Instantiate(start_particles[j]).GetComponent<ParticleSystem>();
					_spawnedStartParticles[j].transform.SetParent(ObstacleManager.ParticleParent, false);
					_spawnedStartParticles[j].Stop(true);
				}

				for(int j = 0; 0 == i && j < _spawnedEndParticles.Length; ++j){
					_spawnedEndParticles[j] = Instantiate(end_particles[j]).GetComponent<ParticleSystem>();
					_spawnedEndParticles[j].transform.SetParent(ObstacleManager.ParticleParent, false);
					_spawnedEndParticles[j].Stop(true);
				}

				// Each state is instantiated under this transform at local origin and hidden at
				// the end of this loop body.
				_spawnedStates[i] = Instantiate(buildingStates[i]);
				_spawnedStates[i].transform.SetParent(transform, false);	
				_spawnedStates[i].transform.localPosition = Vector3.zero;

                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                Renderer[] rendererStates = _spawnedStates[i].GetComponentsInChildren<Renderer>();

                // Uses the same name-and-material match as the foundation, so the state's pieces
                // receive the intact obstacle's _Lerp block.
                foreach (Renderer rendererState in rendererStates)
                {
                    foreach (Renderer renderer in renderers)
                    {
                        if (renderer.name == rendererState.name)
                        {
                            foreach (Material mat in rendererState.GetComponent<Renderer>().sharedMaterials)
                            {
                                if (mat.name == renderer.sharedMaterial.name)
                                {
                                    MaterialPropertyBlock block = new MaterialPropertyBlock();
                                    renderer.GetPropertyBlock(block);
                                    rendererState.GetComponent<Renderer>().SetPropertyBlock(block);
                                }
                            }

                            break;
                        }
                    }
                }

                List<ObstaclePart> parts = new List<ObstaclePart>();
				ObstaclePart[] childParts = _spawnedStates[i].GetComponentsInChildren<ObstaclePart>();
				foreach(ObstaclePart p in childParts)
				{
					parts.Add(p);
					p.maxDeprenetationVelocity = UnityEngine.Random.Range(minDeprenetationVelocity, maxDeprenetationVelocity);
					p.InitRigidbody(PartBodyType, PartMass, PartDrag);
					p.DebugExtents = false;

					// A ParticleMesh part becomes _particleRenderer (the last one, if several) and
					// gets a HeightSpawner. stop_end_timer then makes the timed end burst skip,
					// leaving the HeightSpawner's forced call to trigger it.
					if(p.gameObject.tag == "ParticleMesh"){
						if(ParticlesOnDestroy){
							p.ParticlesOnDestroy(this);
						}
						_particleRenderer = p.GetComponent<MeshRenderer>();
					
						HeightSpawner hs = p.gameObject.AddComponent<HeightSpawner>();
						hs.obstacle = this;
						stop_end_timer = true;
					}

				}
				_spawnedStates[i].gameObject.SetActive(false);

				// _spawnedParts[i] lines up with _spawnedStates[i], so both use the same stage
				// index.
				_spawnedParts[i] = parts.ToArray();
			}
		}

        // Orientation and height are captured after all children are in place.
        _originalUp = transform.up;
        _upTargetDirection = _originalUp;
        _upDirection = _originalUp;
        _currentHeight = this.position.y;
    }

	private MeshRenderer _particleRenderer = null;
	private bool stop_end_timer = false;

    protected virtual void Update()
    {
        UpdateKnock();
		UpdateSink ();
    }

    public virtual void IntroAnim(float delay)
    {
        // The tween target is the fixed-point scale saved before the transform is zeroed; growth
        // takes 1 s after the delay.
        _originalScale = scale;

		float totalTime = delay;
		float growTime = 1.0f;
        transform.localScale = Vector3.zero;
        JaldaFen.DDTween.TweenScale(transform, JaldaFen.DDTween.EaseType.EaseInBounce, growTime, (Vector3)_originalScale,
            true, totalTime);

		if(UnityEngine.Random.value < 0.75f) {
			if (popSFX!=null)
			{
			}
		}

        // Invoke looks the method up by this name string, so renaming StartAmbientParticles stops
        // ambient particles from starting.
        Invoke("StartAmbientParticles", delay);
    }

    private void StartAmbientParticles()
    {
        if (ambient_particles != null)
        {
            ambient_particles.Play();
        }
    }

    public virtual void OutroAnim(float time)
    {
		// Obstacles with no hits left keep their scale; only obstacles still standing shrink away.
		if (hits > 0)
		{
			JaldaFen.DDTween.TweenScale(transform, JaldaFen.DDTween.EaseType.EaseOutBack, time, Vector3.zero);
		}
    }
    /// <summary>
    /// Applies one hit unless the obstacle is invincible, has no hits left, or is a building while
    /// demolition is off. A tank with an activated power-up drops hits straight to 0. _HitParts
    /// reads _shownHits before _UpdateVisualDamage changes it. Counters appear only for tank
    /// attackers, including on the destroying hit.
    /// </summary>
    public void TakeDamage(FixedObject fromObject, Fixed2 direction, Fixed force)
    {
        // A building can only be damaged when demolition is enabled
        if ((!RulesPanel.Demolition && obstacleType == ObstacleType.Building))
            return;

        // if the obstacle is not invincible, and has some hits left
        if (!Invincible && 0 < hits)
        {
			hits--;

			// Powerup
			if(null != fromObject)
			{
				Tank tank = fromObject as Tank;

				if (null != tank)
				{
					if (tank.tankPowerUp.activated)
					{
						hits = 0;
					}
				}
			}

			_HitParts(fromObject, _shownHits, direction);
            _TakeDamage(fromObject, force);
            _UpdateVisualDamage(hits);

            // detect if it's destroyed
            if (0 >= hits)
            {
                _DestroyObstacle(fromObject, force);
            }

			if (null != fromObject)
			{
				Tank tank = fromObject as Tank;
				
				if (null != tank)
				{
					// The counter sits on this obstacle's edge toward the attacker: with this at
					// (0,0), the tank at (4,0) and radius 1, it lands at (1,0). comboCount is
					// incremented before use.
					Game.Instance.CurrentMatch.tankUI.NewComboCounter(tank, (Vector2)(positionXZ + (fromObject.positionXZ - positionXZ).normalized * radius), ++tank.comboCount);

					Game.Instance.CurrentMatch.tankUI.NewHitCounter(tank, base.transform.position + (fromObject.transform.position - base.transform.position).normalized * (float)radius, (int)tank.power, false, false);
				}
			}
        }
    }

    protected virtual void _TakeDamage(FixedObject fromObject, Fixed force)
    {
    }

    /// <summary>
    /// Example: _shownHits 0, hits now 1, gate open. _shownHits becomes -1 and then 1, the delay
    /// restarts, the height drops by heightOffset and both particle timers are armed. A second hit
    /// during the delay only decrements _shownHits to 0. A negative argument changes nothing.
    /// </summary>
    protected virtual void _UpdateVisualDamage(int hits)
    {
		if(hits >= 0){
			_shownHits--;

			// A new step starts only when no delay is running and the previous sink has finished.
			if(_sinkDelay <= 0 && _sinkTimer >= SinkTime){
				_shownHits = hits;

				_sinkDelay = SinkDelay;
				_sinkTimer = 0;

				_currentHeight -= (Fixed)heightOffset;

				_particleStartTimer = particles_start_time;
				_particleEndTimer = particles_end_time;
			}
		}
    }

    /// <summary>
    /// Runs the same hooks as TakeDamage, ignoring Invincible, the demolition rule and the
    /// remaining hits, and shows no counters.
    /// </summary>
    public void Destroy(FixedObject killerObject, Fixed2 direction, Fixed force)
    {
        hits = 0;
		_HitParts(killerObject, _shownHits, direction);
        _TakeDamage(killerObject, force);
        _UpdateVisualDamage(hits);
        _DestroyObstacle(killerObject, force);
    }
	
	/// <summary>
	/// Only the Building type has priority, whatever the other obstacle is.
	/// </summary>
	public virtual bool HasCollisionPriority(Obstacle otherObstacle)
	{		
		return ObstacleType.Building == obstacleType;
	}

	/// <summary>
	/// Plays every start system, or every end system. The end branch is skipped when a ParticleMesh
	/// part exists, unless force_end is set, as HeightSpawner and HorizontalSpawner do.
	/// </summary>
	public void SpawnParticles(bool start, bool force_end = false){
		if(start){
			if(_spawnedStartParticles != null && _spawnedStartParticles.Length > 0){
				for(int i = 0; i < _spawnedStartParticles.Length; ++i){
					if(hits < 0){
						Debug.LogError("BAD");
					}
					ParticleSystem s = _spawnedStartParticles[i];

					// Height is the prefab's own y shifted by the gap between the transform's y
					// and the fixed-point y. For example, transform 1.0, fixed 0.8 and prefab 0.5
					// give 0.7.
					s.transform.position = new Vector3(transform.position.x, transform.position.y - (float)position.y + start_particles[i].transform.position.y, transform.position.z);
					if(s.collision.enabled){
						if(s.collision.type == ParticleSystemCollisionType.Planes){
							// Plane collision uses the scene object named Ground, looked up on
							// every call.
							s.collision.SetPlane(0, GameObject.Find("Ground").transform);
						}
					}
					if(s.shape.shapeType == ParticleSystemShapeType.MeshRenderer)
					{
						ParticleSystem.ShapeModule m = s.shape;
						m.useMeshColors = false;
						m.meshRenderer = _particleRenderer;
					}
					
					ParticleSystem.MainModule main = s.main;
					ParticleSystem.MinMaxGradient col = main.startColor;			
					// Tint lies between the global _Leaves0 and _Leaves1 colours: 0.5 without a
					// ParticleMesh renderer, otherwise that renderer material's _Lerp.
					col.color = Color.Lerp(Shader.GetGlobalColor("_Leaves0"), Shader.GetGlobalColor("_Leaves1"), null == _particleRenderer? 0.5f : _particleRenderer.material.GetFloat("_Lerp"));
					main.startColor = col;
					
					s.Play(true);
				}
			}
		}else{
			if(stop_end_timer && !force_end){
				return;
			}

			if(_spawnedEndParticles != null && _spawnedEndParticles.Length > 0){
				for(int i = 0; i < _spawnedEndParticles.Length; ++i){
					ParticleSystem s = _spawnedEndParticles[i];

					s.transform.position = new Vector3(transform.position.x, transform.position.y - (float)position.y + end_particles[i].transform.position.y, transform.position.z);
					if(s.collision.enabled){
						if(s.collision.type == ParticleSystemCollisionType.Planes){
							s.collision.SetPlane(0, GameObject.Find("Ground").transform);
						}
					}
					if(s.shape.shapeType == ParticleSystemShapeType.MeshRenderer)
					{
						ParticleSystem.ShapeModule m = s.shape;
						m.useMeshColors = false;
						m.meshRenderer = _particleRenderer;
						// Hides the source mesh, when a ParticleMesh part was found, so it looks
						// replaced by its particles.
						if (null != _particleRenderer)
						{
							_particleRenderer.enabled = false;
						}
					}
					
					ParticleSystem.MainModule main = s.main;
					ParticleSystem.MinMaxGradient col = main.startColor;			
					col.color = Color.Lerp(Shader.GetGlobalColor("_Leaves0"), Shader.GetGlobalColor("_Leaves1"), null == _particleRenderer? 0.5f : _particleRenderer.material.GetFloat("_Lerp"));
					main.startColor = col;
					
					s.Play(true);
				}
			}
		}
	}

    /// <summary>
    /// Changes nothing when the stage index is out of range or that state is already active.
    /// </summary>
    private void ShowParts(int stage)
    {
        if (null != _spawnedStates
			&& _spawnedStates.Length > stage 
			&& !_spawnedStates[stage].gameObject.activeSelf)
        {
            _originalXZ = new Vector2(transform.position.x, transform.position.z);

            if (null != _originalRenderers && 0 < _originalRenderers.Length)
            {
                for (int i = 0; i < _originalRenderers.Length; ++i)
                {
                    _originalRenderers[i].enabled = false;
                }
            }

            // foundation spawn
            if (_foundation != null)
            {
                // Moving the foundation to this obstacle's parent takes it out from under this
                // transform, so later scale changes or hiding of the obstacle leave it alone.
                _foundation.transform.SetParent(transform.parent, false);
                _foundation.gameObject.SetActive(true);
            }

            // Only the next state is hidden here, not earlier ones.
            if (stage + 1 < _spawnedStates.Length)
            {
                _spawnedStates[stage + 1].gameObject.SetActive(false);
            }

            _spawnedStates[stage].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Fires each part of the stage that has not fired yet, from the attacker's position, with a
    /// random delay of 0.01–0.25 s. The attacker must be non-null whenever that stage has parts.
    /// </summary>
    protected virtual void _HitParts(FixedObject attacker, int stage, Fixed2 direction)
    {
		ShowParts(stage);

        if (_spawnedParts != null &&
            _spawnedParts.Length > stage &&
            _spawnedParts[stage].Length > 0)
        {
            for (int i = _spawnedParts[stage].Length - 1; i >= 0; --i)
            {
                if (null != _spawnedParts[stage][i])
                {
					float distance = Vector3.Distance(_spawnedParts[stage][i].transform.position, attacker.transform.position);

					if(!_spawnedParts[stage][i].fired){
						float delay = UnityEngine.Random.Range(0.01f, 0.25f);

						// Force falls off with distance: with the default 1.0 range, a part 2
						// units away gets 0.5.
						float force = (UnityEngine.Random.Range(PartForceMin, PartForceMax)/distance);
						_spawnedParts[stage][i].Fire(attacker.transform.position, force, PartForceRadius, delay);
					}
                }
            }
        }
    }

    /// <summary>
    /// Counts down the particle timers and fires each burst once when it reaches zero, then runs
    /// the sink cycle.
    /// </summary>
    private void UpdateSink()
    {
		if(_particleStartTimer > 0.0f){
			_particleStartTimer -= Time.deltaTime;

			if(_particleStartTimer <= 0.0f){
				SpawnParticles(true);
			}
		}

		if(_particleEndTimer > 0.0f){
			_particleEndTimer -= Time.deltaTime;

			if(_particleEndTimer <= 0.0f){
				SpawnParticles(false);
			}
		}

		// Example: hits and _shownHits are both 2 during the delay, and a power-up hit makes hits
		// 0 and _shownHits 1. After the sink completes, this calls _UpdateVisualDamage(0), which
		// starts one more step ending at 0.
		if(_sinkDelay < 0.0f)
        {
			if(_sinkTimer < SinkTime)
			{
				_sinkTimer += Time.deltaTime;

				if(hits != _shownHits)
				{
                    if(_sinkTimer >= SinkTime && _shownHits > 0)
                    {
                        _UpdateVisualDamage(_shownHits - 1);
                    }
				}
			}
        }
        else if(_sinkDelay > 0.0f)
        {
            Tremble();

            _sinkDelay -= Time.deltaTime;
            // While the delay runs, the sink timer stays at zero and the pre-sink height follows
            // position.y.
            _sinkTimer = 0.0f;
            _preSinkHeight = position.y;
        }
    }

    private void Tremble()
    {
    }

	public virtual void Knock(Vector2 sourcePosition)
	{
	}

	public virtual void UpdateKnock()
	{
	}

	public virtual int GetCollideWithTankDamage(Tank tank)
	{
		return (0);
	}

    protected virtual void _DestroyObstacle(FixedObject destroyer, Fixed force)
    {
    }

    /// <summary>
    /// Once ShowParts has moved the foundation out from under this object, it is no longer
    /// destroyed with it, so it is destroyed here.
    /// </summary>
    void OnDestroy()
    {
        if (null != _foundation && null != _foundation.gameObject)
        {
            Destroy(_foundation.gameObject);
            _foundation = null;
        }
    }

    /// <summary>
    /// Gizmos are drawn only while hits remain; both gizmo overrides use this rule.
    /// </summary>
    protected override void _DrawGizmos()
	{
		if (0 < hits)
		{
			base._DrawGizmos();
		} 
	}

	protected override void _DrawOrientedGizmos()
	{
		if (0 < hits)
		{
			base._DrawOrientedGizmos();
		}
	}
}
