/*
 * Builds and animates one block in a stack of blocks. Each block is parented onto the block
 * beneath it, sized from the collider of a fractured prefab picked at random, and linked to its
 * neighbours. An intro or outtro grows or shrinks the stack from the ground. A caller drives a
 * fall through _SetFalling, then repeated _TowerBlockUpdate calls with progress from zero to one,
 * then _SetSettling and _SetSettled. Each upper block computes its pose from the block beneath, so
 * the stack moves as a chain, and chunks detached by damage are passed to TowerChunk to fade out.
 */
using UnityEngine;
using JaldaFen;

public class TowerBlock : Obstacle
{
    /// <summary>
    /// Prefab pool. Init picks one entry per block with the seeded random and clones it.
    /// </summary>
    [SerializeField, Space]
    [Header("Tower Block")]
    private FracturedObject[] _FracturedObjectPrefabs = null;

    /// <summary>
    /// Per-fall random ranges for tilt angle, sink (a fraction of half-height) and spin.
    /// _SetFalling draws one value from each range.
    /// </summary>
    [SerializeField]
    private Fixed _FallAngleMin = new Fixed(5);

    [SerializeField]
    private Fixed _FallAngleMax = Fixed.Ten;

    [SerializeField]
    private Fixed _FallSinkMin = Fixed.Zero;

    [SerializeField]
    private Fixed _FallSinkMax = Fixed.One;

    [SerializeField]
    private Fixed _FallSpinMin = Fixed.Zero;

    [SerializeField]
    private Fixed _FallSpinMax = Fixed.Ten;

    /// <summary>
    /// These particle prefabs are cloned per block in _InitParticles and played on fall, rest and
    /// break respectively.
    /// </summary>
    [SerializeField]
    private ParticleSystem[] _FallParticles = null;

    /// <summary>
    /// Rest spread is a fraction of half-height that upper blocks slide outward while settling.
    /// </summary>
    [SerializeField]
    private Fixed _RestSpreadMin = Fixed.Zero;

    [SerializeField]
    private Fixed _RestSpreadMax = Fixed.One;

    [SerializeField]
    private ParticleSystem[] _RestParticles = null;

    [SerializeField]
    private ParticleSystem[] _BreakParticles = null;

    /// <summary>
    /// Optional. When set, Init spawns roof details under the fractured object.
    /// </summary>
    [SerializeField]
    [Header("Roof Details?")]
    private TowerRoofDetails _RoofDetailsPrefab = null;

    /// <summary>
    /// Stack neighbours: _prev is the block below (null for the base) and _next the block above.
    /// Intersects walks both chains.
    /// </summary>
    private TowerBlock _prev = null;
    private TowerBlock _next = null;
    /// <summary>
    /// Common parent that the block, its fractured object and its particles move under once falling
    /// starts.
    /// </summary>
    private Transform _parent = null;
    protected FracturedObject _fo = null;
    private Material _foMaterial = null;
    /// <summary>
    /// _foRotation is the fall rotation and _foOrientation the orientation passed to _SetFalling.
    /// While falling and settling, the fractured object's local rotation is set to their product.
    /// </summary>
    private FixedQuat _foRotation = FixedQuat.identity;
    private FixedQuat _foOrientation = FixedQuat.identity;
    /// <summary>
    /// Prefab scale of the fractured object, kept so the intro can scale only its y.
    /// </summary>
    private Vector3 _foScale = Vector3.one;

    private TowerBlockState _state = TowerBlockState.Idle;
    /// <summary>
    /// Set in _SetFalling; only the base block's fall reads it.
    /// </summary>
    private Fixed3 _basePos = Fixed3.zero;
    /// <summary>
    /// Height of this block's centre above the centre of the block beneath: its own half-height
    /// plus the lower block's half-height, or its own half-height alone for the base.
    /// </summary>
    protected Fixed _yOffset = Fixed.Zero;
    private Fixed3 _fallAxis = Fixed3.forward;
    private Fixed3 _fallDirection = Fixed3.left;
    private Fixed _fallAngle = Fixed.Zero;
    private Fixed _fallSink = Fixed.Zero;
    private Fixed _fallSpin = Fixed.Zero;
    private Fixed _restSpread = Fixed.Zero;
    private Fixed _restAngle = Fixed.Zero;
    private ParticleSystem[] _fallParticles = null;
    private ParticleSystem[] _restParticles = null;
    private ParticleSystem[] _breakParticles = null;

    private int _hits = 1;
    protected Color _originalColor = Color.white;

    /// <summary>
    /// Intro state: seconds of delay left, total and remaining duration, and whether the animation
    /// runs in reverse.
    /// </summary>
    private float _introDelay = 0f;
    private float _introDuration = 0f;
    private float _introTimer = 0f;
    private bool _introOuttro = false;

    /// <summary>
    /// Shape to restore when settling, because _SetFalling switches extents to Sphere.
    /// </summary>
    private ExtentsShape _prevExtentShape = ExtentsShape.AABB;
    protected Renderer[] _foRenderers = null;

    private TowerRoofDetails _roofDetails = null;

    protected TowerBlockState State { get { return _state; } }
    public override bool IsBusy {
        get {
            // Busy only while Falling or Settling; the check relies on the enum's declaration
            // order.
            return TowerBlockState.Idle < _state && TowerBlockState.Settled > _state;
        }
    }

    protected int HitCount { get { return _hits; } }

    /// <summary>
    /// The single-argument init does nothing; blocks are set up through the overload below.
    /// </summary>
    public override void Init(Randoom random)
    {

    }
    /// <summary>
    /// The lower block must already be initialised, because its extents, transform and renderers
    /// are read here.
    /// </summary>
    public void Init(Tower tower, TowerBlock prev, TowerBlock next, Transform parent, Randoom random, ExtentsShape extentShape, Color debugColour)
    {
        gameObject.SetActive(true);
        _random = random;
        _prev = prev;
        _next = next;
        _parent = parent;
        if(null != tower)
        {
            name = tower.name + "_" + name;
        }
        DebugColor = debugColour;

        // Picks the fractured prefab with the seeded random and clones it at the block's origin.
        FracturedObject fo = _FracturedObjectPrefabs[_random.Next(_FracturedObjectPrefabs.Length, "TowerBlock:Init")];
        _fo = GameObject.Instantiate(fo).GetComponent<FracturedObject>();
        _fo.transform.SetParent(transform, false);
        _fo.transform.localPosition = Vector3.zero;
        _fo.transform.localRotation = Quaternion.identity;
        _fo.name = name + "_FracturedObject";
        // Stored before extents are scaled, so the intro can restore the prefab scale.
        _foScale = _fo.transform.localScale;
        _fo.IsUsingSingleMeshObjectDraw = true;
        _fo.SetSingleMeshVisibility(false);
        _foRenderers = _fo.GetComponentsInChildren<Renderer>();
        _fo.SetSingleMeshVisibility(true);
        // Detach events from the fractured object are routed by method name to KillChunk on this
        // object.
        _fo.EventDetachedAnyCallGameObject = gameObject;
        _fo.EventDetachedAnyCallMethod = "KillChunk";
        // Extents come from the single-mesh collider, scaled by the prefab scale so they match
        // what is drawn.
        SetExtentsFromCollider(_fo.SingleMeshObject.GetComponent<Collider>());
        extents *= (Fixed3)_foScale;
        extentsShape = extentShape;
        _prevExtentShape = extentShape;
        
        // Stacking works by parenting: each block is a child of the one beneath, so moving a lower
        // block carries every block above it.
        transform.SetParent((null != prev) ? prev.transform : _parent, false);

        // Example: a block with half-height 1.5 on a block with half-height 1 gets _yOffset 2.5
        // and sits 2.5 above its parent's origin. The base block keeps its own position.
        _yOffset = extents.y;
        if(null != _prev)
        {
            _yOffset += _prev.extents.y;
            position = new Fixed3(Fixed.Zero, _yOffset, Fixed.Zero);
        }
        rotation = FixedQuat.identity;
        // _hits copies the obstacle's hits at spawn, and the visual damage is set to match.
        _hits = hits;
        _UpdateVisualDamage(hits);
        _InitParticles();
        SinkDelay = 0f;

        // Syncronise colour animations between tower blocks
        MaterialPropertyBlock props = new MaterialPropertyBlock();
        // Above the base, the property block is copied from the lower block's first child
        // renderer, so the whole stack carries the base's random _Lerp value.
        if (null != _prev)
        {
            Renderer prevRenderer = _prev.GetComponentInChildren<Renderer>();
            prevRenderer.GetPropertyBlock(props);
        }
        else
        {
            props.SetFloat("_Lerp", RandomUnit("TowerBlock:Init:_Lerp"));
        }
        Renderer[] thisRenderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in thisRenderers)
        {
            renderer.SetPropertyBlock(props);
        }

        // Add roof details if a prefab is specified
        if(null != _RoofDetailsPrefab)
        {
            _roofDetails = Instantiate<TowerRoofDetails>(_RoofDetailsPrefab);
            _roofDetails.transform.SetParent(_fo.transform, false);
            _roofDetails.transform.localPosition = Vector3.zero;
            _roofDetails.transform.localRotation = Quaternion.identity;
            _roofDetails.SpawnDetails();
        }
    }

    // Add loose particles (crumble and stuff)
    private void _InitParticles()
    {
        // Each non-null prefab becomes a stopped clone under this block. Null slots stay null, and
        // an empty prefab array leaves the runtime array null; _StartParticles and
        // _DestroyParticles skip both cases.
        int i;
        int count;
        count = _FallParticles.Length;
        if(0 < count)
        {
            _fallParticles = new ParticleSystem[count];
            for (i = 0; i < count; i++)
            {
                if(null != _FallParticles[i])
                {
                    ParticleSystem ps = GameObject.Instantiate(_FallParticles[i]).GetComponent<ParticleSystem>();
                    ps.transform.SetParent(transform, false);
                    ps.Stop(true);
                    ps.name = name + "_FallParticle" + i;
                    _fallParticles[i] = ps;
                }
            }
        }
        count = _RestParticles.Length;
        if (0 < count)
        {
            _restParticles = new ParticleSystem[count];
            for (i = 0; i < count; i++)
            {
                if (null != _RestParticles[i])
                {
                    ParticleSystem ps = GameObject.Instantiate(_RestParticles[i]).GetComponent<ParticleSystem>();
                    ps.transform.SetParent(transform, false);
                    ps.Stop(true);
                    ps.name = name + "_RestParticle" + i;
                    _restParticles[i] = ps;
                }
            }
        }
        count = _BreakParticles.Length;
        if (0 < count)
        {
            _breakParticles = new ParticleSystem[count];
            for (i = 0; i < count; i++)
            {
                if (null != _BreakParticles[i])
                {
                    ParticleSystem ps = GameObject.Instantiate(_BreakParticles[i]).GetComponent<ParticleSystem>();
                    ps.transform.SetParent(transform, false);
                    ps.Stop(true);
                    ps.name = name + "_BreakParticle" + i;
                    _breakParticles[i] = ps;
                }
            }
        }
    }

    /// <summary>
    /// Clones are reparented to _parent when played, so they may no longer be children of this
    /// block and are destroyed explicitly.
    /// </summary>
    private void _DestroyParticles()
    {
        int i;
        if(null != _fallParticles)
        {
            for (i = 0; i < _fallParticles.Length; i++)
            {
                if (null != _fallParticles[i])
                {
                    Destroy(_fallParticles[i].gameObject);
                }
            }
            _fallParticles = null;
        }
        if(null != _restParticles)
        {
            for (i = 0; i < _restParticles.Length; i++)
            {
                if (null != _restParticles[i])
                {
                    Destroy(_restParticles[i].gameObject);
                }
            }
            _restParticles = null;
        }
        if(null != _breakParticles)
        {
            for (i = 0; i < _breakParticles.Length; i++)
            {
                if (null != _breakParticles[i])
                {
                    Destroy(_breakParticles[i].gameObject);
                }
            }
            _breakParticles = null;
        }
    }

    /// <summary>
    /// Releases what this block created: the fractured object with its chunks, the roof details and
    /// the particle clones. After a fall these live under _parent rather than under this block.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (null != _foMaterial)
        {
            Destroy(_foMaterial);
            _foMaterial = null;
        }
        if (null != _fo)
        {
            _fo.DeleteChunks();
            Destroy(_fo.gameObject);
            _fo = null;
        }
        if (null != _roofDetails)
        {
            _roofDetails.DeleteDetails();
            Destroy(_roofDetails.gameObject);
            _roofDetails = null;
        }
        _DestroyParticles();
    }

    protected override void _DestroyObstacle(FixedObject destroyer, Fixed force)
    {
        _DoDestroyThings();
    }
    /// <summary>
    /// Plays the break particles, then collapses the fractured object into its chunks.
    /// </summary>
    protected void _DoDestroyThings()
    {
        _StartParticles(_breakParticles);
        _fo.CollapseChunks();
    }
    /// <summary>
    /// Callback target for chunk detach events. Only TowerChunk instances start their timed fade;
    /// other chunk types are left as they are.
    /// </summary>
    public void KillChunk(FracturedChunk chunk)
    {
        TowerChunk tc = chunk as TowerChunk;
        if (null != tc)
        {
            tc.KillChunk();
        }
    }

    protected override void _TakeDamage(FixedObject fromObject, Fixed force)
    {
        // The obstacle radius, as a float, serves as both the blast radius and the origin offset.
        float blastRadius = (float)radius;
        // Self-damage, as issued by _SetSettling, blasts from 1.25 radii below the fractured
        // object and pushes chunks downward.
        if (fromObject == this)
        {
            // HACK! BOOM!
            Vector3 upTowards = Vector3.down * (blastRadius * 1.25f);
            Vector3 origin = _fo.transform.position + upTowards;
            _fo.Explode(origin, blastRadius, Vector3.down);
        }
        else
        {
            // Points from this block toward the damage source on the ground plane, then converts
            // that to world space through the game root.
            Vector2 awayFrom = (fromObject.positionXZ - positionXZ).normalized;
            Vector3 launch = Game.rootTransform.TransformDirection(new Vector3(awayFrom.x, 0f, awayFrom.y));
            Vector3 origin = _fo.transform.position + (launch * blastRadius);
            // Upper blocks and the base use different Explode overloads. Only the base gets a
            // launch vector, 4.5 times the direction toward the source.
            if (null != _prev)
            {
                _fo.Explode(origin, 100f, blastRadius, false, false, false, false);
            }
            else
            {
                _fo.Explode(origin, blastRadius, launch * 4.5f);
            }
        }
    }

    public override int GetCollideWithTankDamage(Tank tank)
    {
        // Zero once no hits remain. Inside the block's radius the damage is 100; beyond it, damage
        // falls linearly from 50 at the edge to 0 one tank radius further out, clamped by
        // Mathf.Lerp. Example: radius 2, tank radius 1 and distance 2.5 give t = 0.5 and damage
        // 25.
        if (0 < hits)
        {
            Fixed dist = (positionXZ - tank.positionXZ).magnitude;
            if (radius > dist)
            {
                return 100;
            }
            dist -= radius;
            return (int)Mathf.Lerp(50f, 0f, (float)(dist / tank.radius));
        }
        return 0;
    }

    /// <summary>
    /// Arms the animation. For an intro, the fractured object stays hidden until the delay runs out
    /// and _DoIntroAnim reactivates it.
    /// </summary>
    public void IntroAnim(float delay, float duration, bool isOuttro)
    {
        _introDuration = duration;
        _introTimer = _introDuration;
        _introDelay = delay;
        _introOuttro = isOuttro;
        if (false == isOuttro)
        {
            _fo.gameObject.SetActive(false);
        }
    }
    protected override void Update()
    {
        // calling base will control the ground sinking thing
        base.Update();
        // Update intro!
        if (0f < _introTimer || _introOuttro)
        {
            // Delay is clamped at zero, so the animation begins on the same frame the delay runs
            // out.
            if (0f < _introDelay)
            {
                _introDelay -= Time.deltaTime;
                if (0f > _introDelay)
                {
                    _introDelay = 0f;
                }
            }
            if (0f >= _introDelay)
            {
                _DoIntroAnim();
            }
        }
    }
    private void _DoIntroAnim()
    {
        if (0f < _introTimer)
        {
            _fo.gameObject.SetActive(true);
            _introTimer -= Time.deltaTime;
            if (0f > _introTimer)
            {
                _introTimer = 0f;
            }

            // Pop from bottom!
            float delta = 1f - (_introTimer / _introDuration);
            FloatTweenType tweenType = FloatTweenType.BackOut;
            if (_introOuttro)
            {
                delta = 1f - delta;
            }
            delta = FloatTween.Interpolate(tweenType, 0f, 1f, delta, 1f);
            // HACK!!
            Vector3 s = _foScale;
            s.y = s.y * delta;
            _fo.transform.localScale = s;
            // Lowers the fractured object by the ungrown part of its own height and of every block
            // beneath it, because each block is parented on the one below. Example: half-heights
            // of 1 here and 1 below at delta 0.5 give -2 + 1 = -1, then minus (2 - 1), for -2.
            float localHeight = (float)extents.y * 2f;
            float localPosition = -localHeight + localHeight * delta;
            for (TowerBlock b = _prev; null != b; b = b._prev)
            {
                localHeight = (float)b.extents.y * 2f;
                localPosition -= localHeight - localHeight * delta;
            }
            _fo.transform.localPosition = new Vector3(0f, localPosition, 0f);

            // Subclass hook that receives the eased progress.
            DoIntroAnim(delta);
        }
    }
    protected virtual void DoIntroAnim(float delta)
    {

    }

    /// <summary>
    /// Indexed [this state, other state] in enum order Idle, Falling, Settling, Settled. Idle and
    /// Settled blocks have priority over every block; Falling and Settling blocks only over
    /// Settling and Settled ones. Example: Falling against Idle gives false, while Idle against
    /// Falling gives true.
    /// </summary>
    private static bool[,] __priorityMatrix = new bool[,] { { true, true, true, true }, { false, false, true, true }, { false, false, true, true }, { true, true, true, true } };

    /// <summary>
    /// delta is fall or settle progress from zero to one, since the Interpolate calls below treat
    /// one as the end. Idle and Settled need no per-step work.
    /// </summary>
    public void _TowerBlockUpdate(Fixed delta)
    {
        switch(State)
        {
            case TowerBlockState.Idle:
                {
                    // nothing...
                    break;
                }
            case TowerBlockState.Falling:
                _UpdateFalling(delta);
                break;
            case TowerBlockState.Settling:
                _UpdateSettling(delta);
                break;
            case TowerBlockState.Settled:
                break;
        }
    }
    /// <summary>
    /// Starts a fall: draws a random angle, sink and spin, switches extents to a sphere, and moves
    /// the block, its fractured object and its fall particles under _parent, so poses are set
    /// directly rather than through the parent chain.
    /// </summary>
    public virtual void _SetFalling(Fixed3 axis, Fixed3 direction, FixedQuat orientation, Fixed duration)
    {
        _state = TowerBlockState.Falling;
        extentsShape = ExtentsShape.Sphere;
        _fallAxis = axis;
        _fallDirection = direction;
        // Sink is a fraction of the half-height, and spin gets a random sign.
        _fallSink = extents.y * RandomFixedRange(_FallSinkMin, _FallSinkMax, "TowerBlock:_SetFalling:_fallSink");
        _fallAngle = RandomFixedRange(_FallAngleMin, _FallAngleMax, "TowerBlock:_SetFalling:_fallAngle");
        _fallSpin = RandomFixedRange(_FallSpinMin, _FallSpinMax, "TowerBlock:_SetFalling:_fallSpin");
        if(RandomBool("TowerBlock:_SetFalling"))
        {
            _fallSpin = -_fallSpin;
        }
        transform.SetParent(_parent, false);
        // The base pivots from half its height below its centre. Upper blocks start from the lower
        // block's position plus the stacking offset.
        if (null != _prev)
        {
            _basePos = _prev.position;
            _basePos.y += _yOffset;
        }
        else
        {
            _basePos = position;
            _basePos.y -= _yOffset; // support
        }
        _fo.transform.SetParent(_parent, false);
        _fo.transform.localPosition = position;
        _foOrientation = orientation;
        _fo.transform.localRotation = _foOrientation;
        _StartParticles(_fallParticles);
        // Applies the zero-progress pose at once, so the fractured object matches the block on
        // this frame.
        _UpdateFalling(Fixed.Zero);

        if(null != _roofDetails)
        {
            // Roof details are scheduled for destruction over the fall duration and are no longer
            // tracked.
            _roofDetails.DestroyDetails((float)duration);
            _roofDetails = null;
        }
    }
    /// <summary>
    /// Moves each clone to _parent at the block's current position, so it stays behind as the block
    /// moves. It also binds plane collision to the object named Ground when one exists.
    /// </summary>
    private void _StartParticles(ParticleSystem[] particles)
    {
        if (null != particles)
        {
            GameObject ground = GameObject.Find("Ground");
            Transform groundXform = (null != ground) ? ground.transform : null;
            foreach (ParticleSystem ps in particles)
            {
                if (null != ps)
                {
                    ps.transform.SetParent(_parent, false);
                    ps.transform.localPosition = position;
                    if (ps.collision.enabled)
                    {
                        if (ps.collision.type == ParticleSystemCollisionType.Planes && null != groundXform)
                        {
                            ps.collision.SetPlane(0, groundXform);
                        }
                    }
                    ps.Play(true);
                }
            }
        }
    }
    private void _UpdateFalling(Fixed delta)
    {
        // Upper blocks read the lower block's rotation and position as they currently stand, so
        // the lower block should be updated first in each step to keep the stack joined.
        if (null != _prev)
        {
            // Tilts opposite to the base, relative to the lower block, and adds a spin about its
            // own up axis; both ease in quadratically.
            Fixed angle = FixedTween.Interpolate(FixedTweenType.QuadraticIn, Fixed.Zero, _fallAngle, delta, Fixed.One);
            _foRotation = _prev._foRotation * FixedQuat.AngleAxis(-angle, _fallAxis);
            Fixed spin = FixedTween.Interpolate(FixedTweenType.QuadraticIn, Fixed.Zero, _fallSpin, delta, Fixed.One);
            _foRotation = _foRotation * FixedQuat.Euler(Fixed.Zero, spin, Fixed.Zero);
            Fixed sinkOffset = _yOffset;
            // Sink follows sin(pi * delta): zero at both ends and deepest at delta 0.5, so the
            // block dips and then returns onto the block beneath.
            if (Fixed.Zero < _fallSink)
            {
                Fixed sinkDelta = Fixed.FastSin(delta * Fixed.Pi);
                sinkOffset -= FixedTween.Interpolate(FixedTweenType.QuadraticIn, Fixed.Zero, _fallSink, sinkDelta, Fixed.One);
            }
            // The offset is rotated by the lower block's rotation, so the block rides on that
            // block's tilted top.
            Fixed3 posOffset = _prev._foRotation * new Fixed3(Fixed.Zero, sinkOffset, Fixed.Zero);
            position = _prev.position + posOffset;
        }
        else
        {
            // The base tips about the fall axis and moves along the fall direction by the arc
            // length of that angle at radius extents.x, so its travel matches rolling over that
            // radius.
            Fixed angle = FixedTween.Interpolate(FixedTweenType.QuinticIn, Fixed.Zero, _fallAngle, delta, Fixed.One);
            _foRotation = FixedQuat.AngleAxis(angle, _fallAxis);
            Fixed3 newPos = _basePos + (_fallDirection * Fixed.ArcLength(angle, extents.x));
            if (Fixed.Zero < _fallSink)
            {
                // The base's sink grows steadily to the full amount rather than dipping and
                // returning.
                newPos.y -= FixedTween.Interpolate(FixedTweenType.QuadraticIn, Fixed.Zero, _fallSink, delta, Fixed.One);
            }
            position = newPos;
        }
        _ApplyFOPos();
        _fo.transform.localRotation = _foRotation * _foOrientation;
    }
    public virtual void _SetSettling()
    {
        // Snaps to the end of the fall before changing state.
        _UpdateFalling(Fixed.One);
        _state = TowerBlockState.Settling;
        // Upper blocks drop the fall tilt and keep only the lower block's rotation plus the full
        // spin.
        if (null != _prev)
        {
            _foRotation = _prev._foRotation * FixedQuat.Euler(Fixed.Zero, _fallSpin, Fixed.Zero);
            _fo.transform.localRotation = _foRotation * _foOrientation;
        }
        _restSpread = extents.y * RandomFixedRange(_RestSpreadMin, _RestSpreadMax, "Tower:_SetSettling");
        _StartParticles(_restParticles);

        // Faces the fall direction, replaces extents with the box bound of the fallen block in
        // that frame, and restores the shape saved at Init.
        forward = _fallDirection;
        extents = _GetAABBExtents();
        extentsShape = _prevExtentShape;

        // A block with hits left damages itself; _TakeDamage treats a source equal to this block
        // as the downward blast.
        if (0 < this.hits)
        {
            TakeDamage(this, Fixed2.zero, Fixed.Zero);
        }
    }
    private void _UpdateSettling(Fixed delta)
    {
        // Only upper blocks with some spread move. They slide along the lower block's rotated up
        // axis, easing out to _yOffset plus _restSpread.
        if (null != _prev && Fixed.Zero < _restSpread)
        {
            Fixed offset = _yOffset + FixedTween.Interpolate(FixedTweenType.QuadraticOut, Fixed.Zero, _restSpread, delta, Fixed.One);
            Fixed3 posOffset = _prev._foRotation * new Fixed3(Fixed.Zero, offset, Fixed.Zero);
            position = _prev.position + posOffset;
            _ApplyFOPos();
        }
    }
    private void _ApplyFOPos()
    {
        _fo.transform.localPosition = position;
    }

    /// <summary>
    /// Rotates the eight box corners by the fall rotation, removes the yaw of the fall direction,
    /// and keeps the largest absolute value on each axis. Example: extents (1,2,1) tipped a quarter
    /// turn about z, with a fall direction along z and so no yaw, give (2,1,1).
    /// </summary>
    private Fixed3 _GetAABBExtents()
    {
        // HACK!!
        Fixed3 aabb = Fixed3.zero;
        Fixed3 e = extents;
        Fixed3[] verts = new Fixed3[]
        {
            new Fixed3(-e.x, e.y, e.z),
            new Fixed3(e.x, e.y, e.z),
            new Fixed3(e.x, e.y, -e.z),
            new Fixed3(-e.x, e.y, -e.z),
            new Fixed3(-e.x, -e.y, e.z),
            new Fixed3(e.x, -e.y, e.z),
            new Fixed3(e.x, -e.y, -e.z),
            new Fixed3(-e.x, -e.y, -e.z),
        };
        Fixed r = Fixed.Atan2(_fallDirection.x, _fallDirection.z);
        FixedQuat undoYaw = FixedQuat.EulerRadians(Fixed.Zero, -r, Fixed.Zero);
        foreach (Fixed3 v in verts)
        {
            Fixed3 rotated = undoYaw * ((_foRotation) * v);
            Fixed3 av = new Fixed3(Fixed.Abs(rotated.x), Fixed.Abs(rotated.y), Fixed.Abs(rotated.z));
            if (av.x > aabb.x)
            {
                aabb.x = av.x;
            }
            if (av.y > aabb.y)
            {
                aabb.y = av.y;
            }
            if (av.z > aabb.z)
            {
                aabb.z = av.z;
            }
        }
        return aabb;
    }

    /// <summary>
    /// Applies the final settle pose; after this no per-step work runs.
    /// </summary>
    public virtual void _SetSettled()
    {
        _UpdateSettling(Fixed.One);
        _state = TowerBlockState.Settled;
    }

    public override bool Intersects(FixedObject otherObject)
    {
        if (otherObject == this)
        {
            return false;
        }
        TowerBlock tb = otherObject as TowerBlock;
        // Blocks reached through either the below chain or the above chain are ignored, so the
        // whole stack passes through itself, not only direct neighbours.
        if (null != tb)
        {
            // Tower blocks don't intersect with adjacent tower blocks as they can "nudge" them over...
            TowerBlock b = _prev;
            while (null != b)
            {
                if (b == otherObject)
                {
                    return false;
                }
                b = b._prev;
            }
            b = _next;
            while (null != b)
            {
                if (b == otherObject)
                {
                    return false;
                }
                b = b._next;
            }
        }
        return base.Intersects(otherObject);
    }
    public override bool HasCollisionPriority(Obstacle otherObstacle)
    {
        TowerBlock tb = otherObstacle as TowerBlock;
        if (null != tb)
        {
            return __priorityMatrix[(int)this.State, (int)tb.State];
        }
        return base.HasCollisionPriority(otherObstacle);
    }

    protected enum TowerBlockState
    {
        Idle,
        Falling,
        Settling,
        Settled
    }
}
