/*
 * Models a destructible tower made of a base and a stack of floor blocks topped by a roof, which
 * move together through the Idle, Falling, Settling and Settled states. Init builds the stack and
 * links each block to its neighbours. FixedTick then advances the tower's own state timer and
 * passes the resulting progress ratio to itself and to every block. Damage records directions
 * towards each damage source. If the tower is destroyed before it settles, the mean of those
 * directions becomes its fall direction, which is turned away from nearby unsettled towers. When
 * the fall timer runs out the tower knocks nearby obstacles and settles; once settled, a further
 * destruction goes to the base class.
 */
using JaldaFen;
using UnityEngine;
using System.Collections.Generic;

public class Tower : TowerBlock
{
    // consts
    // =========================================================================

    private const float DEMOLITION_KNOCK_AMOUNT = 1f; // when destroyed;

    #region Inspector
    // -----------------------

    [Space]
    [Header("Tower")]
    [SerializeField]
    private TowerBlock _BlockPrefab;
    [SerializeField]
    private TowerBlock _RoofPrefab;

    /// <summary>
    /// Floors above the base, created in Init; the last entry is always the roof instance, and the
    /// field is null after OnDestroy.
    /// </summary>
    private TowerBlock[] _blocks;
    /// <summary>
    /// Number of entries in _blocks; it also scales the per-tick crumble sound chance and picks
    /// which settle sound plays.
    /// </summary>
    private int _blockCount;

    [SerializeField]
    private int _MaxNumFloors = 10;

    [SerializeField]
    private Fixed _FallTimeMin = Fixed.One;
    [SerializeField]
    private Fixed _FallTimeMax = new Fixed( 5 );

    [SerializeField]
    private Fixed _SettleTimeMin = Fixed.One;
    [SerializeField]
    private Fixed _SettleTimeMax = Fixed.Two;

    [SerializeField]
    private SFXGroup _FallSFX;
    [SerializeField]
    private SFXGroup _SettleLargeSFX;
    [SerializeField]
    private SFXGroup _SettleMedSFX;
    [SerializeField]
    private SFXGroup _SettleSmallSFX;
    [SerializeField]
    private SFXGroup _CrumbleSFX;

    [SerializeField]
    private GameObject _Shadow;

    /// <summary>
    /// Countdown and its starting length, shared by the falling and settling phases; each phase
    /// reloads both when it begins.
    /// </summary>
    private Fixed _stateTimer = Fixed.Zero;
    private Fixed _stateDuration = Fixed.Zero;
    /// <summary>
    /// Unit XZ vectors from this tower towards each object that damaged it, averaged when the tower
    /// is destroyed.
    /// </summary>
    private List<Fixed2> _fallDirection = new List<Fixed2> { };

    #endregion Inspector

    public override void
    SetPosition (Fixed3 position, bool forceLastPosition = false) 
    {
        position.y += _yOffset;
        SetLogicalPosition(
            position,
            forceLastPosition
        );
        transform.localPosition = (Vector3)this.position;

        // The shadow is offset by -_yOffset, so it stays at the height before the lift and sits
        // 0.001 above it.
        _Shadow.transform.localPosition = new Vector3(
            0,
            -(float)_yOffset + 0.001f,
            0
        );
    }

    public override void
    Init( Randoom random, int option_1, int option_2, Obstacle.ExtentsShape extentShape, Color debugColour )
    {
        base.Init(random);

        _blockCount = _MaxNumFloors;
        // Option_1 at or below 0 picks a random height between 1 and _MaxNumFloors. When both
        // options are positive, the height comes from the range (option_1-1, option_2), with a
        // minimum of 1, and is capped at _MaxNumFloors. Otherwise it is fixed at option_1-1, with
        // a minimum of 1.
        if (0 >= option_1)
        {
            _blockCount = random.Next(
                1,
                Mathf.Max(1, _MaxNumFloors),
                "Tower:Init"
        );
        }
        else if (0 < option_2)
        {
            _blockCount = Mathf.Min(
                random.Next(
                    Mathf.Max(1, option_1 - 1),
                    option_2,
                    "Tower:Init"
                ),
                _MaxNumFloors
            );
        }
        else
        {
            _blockCount = Mathf.Max(1, option_1 - 1);
        }

        // The loop fills every slot but the last with a floor block, and the roof always takes the
        // final slot, so a one-floor tower is just a roof.
        _blocks = new TowerBlock[_blockCount];
        for (int i = 0; i < _blockCount - 1; ++i)
        {
            _blocks[i] = Instantiate(_BlockPrefab).GetComponent<TowerBlock>();
        }
        _blocks[_blockCount - 1] = Instantiate(_RoofPrefab).GetComponent<TowerBlock>();

        // Links the tower itself as the bottom of the chain: no owner, no previous link, and the
        // first block as its next link.
        Init(
            null,
            null,
            0 < _blockCount ? _blocks[0] : null,
            transform.parent,
            random,
            extentShape, debugColour
        );
        for (int i = 0; i < _blockCount; ++i)
        {
            // Each block is owned by this tower; the first block's previous link is the tower, and
            // the roof has no next link.
            var prev = (i == 0) ? this : _blocks[i - 1];
            var next = (i < _blockCount - 1) ? _blocks[i + 1] : null;
            _blocks[i].Init(
                this,
                prev,
                next,
                transform.parent,
                random,
                extentShape, debugColour
            );
        }
        // The shadow stays hidden until DoIntroAnim reaches a delta of 1.
        _Shadow.SetActive(false);
    }

    public override void
    IntroAnim( float delay )
    {
        const float min = 0.9f;
        const float max = 1f;

        // One duration drawn between 0.9 and 1 is shared by the tower and every block, so the
        // whole stack animates in step.
        float time = RandomRange(min, max, "Tower:IntroAnim");
        IntroAnim(delay, time, false);
        for (int i = 0; i < _blocks.Length; ++i)
        {
            _blocks[i].IntroAnim(delay, time, false);
        }
    }

    public override void
    OutroAnim( float time )
    {
        // Only an Idle tower runs the outro; a tower that is falling, settling or settled is left
        // as it is.
        if (TowerBlockState.Idle == State)
        {
            // The delay is drawn from the last 0.1 s of the given time, clamped so it never
            // starts below 0.
            float offset = Mathf.Max(
                0f,
                time - 0.1f
            );
            float delay = RandomRange(
                offset,
                time,
                "Tower:OutroAnim"
            );
            // The drawn value goes into the same duration slot that IntroAnim uses, with the flag
            // set true. For a time of 1 it lies between 0.9 and 1; for 0.05 the offset clamps to 0
            // and it lies between 0 and 0.05.
            IntroAnim(0f, delay, true);
            for (int i = 0; i < _blocks.Length; ++i)
            {
                _blocks[i].IntroAnim(0f, delay, true);
            }
        }
    }

    protected override void
    DoIntroAnim( float delta )
    {
        base.DoIntroAnim(delta);
        // Deltas strictly between 0 and 1 leave the shadow as it was.
        if (1f <= delta)
        {
            _Shadow.SetActive(true);
        }
        else if (0f >= delta)
        {
            _Shadow.SetActive(false);
        }
    }

    protected override void
    OnDestroy()
    {
        // Guards against destruction before Init; nulling the array makes a second call skip the
        // loop.
        if (null != _blocks)
        {
            foreach (var block in _blocks)
            {
                Object.Destroy(block);
            }
            _blocks = null;
        }
        base.OnDestroy();
    }

    public override void
    FixedTick()
    { 
        base.FixedTick();

        // Idle and Settled keep the ratio at 1. The Falling and Settling updates return progress
        // rising from 0 towards 1, and return 0 on the tick that changes state.
        Fixed ratio = Fixed.One;
        switch (State)
        {
            case TowerBlockState.Idle:
            default:
                break;
            case TowerBlockState.Falling:
                ratio = _UpdateFalling();
                break;
            case TowerBlockState.Settling:
                ratio = _UpdateSettling();
                break;
            case TowerBlockState.Settled:
                break;
        }
        _TowerBlockUpdate(ratio);
        // Blocks tick after the tower, so they see any state change the tower made this tick, and
        // each receives the same ratio.
        foreach (var block in _blocks)
        {
            block.FixedTick();
            block._TowerBlockUpdate(ratio);
        }
    }

    public void
    FallRandomly()
    {
        // One unit draw sets both the heading, as a fraction of a full turn, and the force. For
        // example, 0.25 gives a quarter turn (sin 1, cos 0, along +x) and a force of 0.25.
        var random = RandomFixedUnit("Tower:FallRandomly");
        var randomR = random * Fixed.Pi * Fixed.Two;

        var fallVector = __FallVector(randomR);
        _SetFalling(fallVector, random);
    }

    public void
    Fall( Fixed2 direction, Fixed force )
    {
        // The XZ direction is lifted into 3D with y zero and normalized; the force is passed on
        // unchanged.
        _SetFalling(
            new Fixed3(
                direction.x,
                Fixed.Zero,
                direction.y
            ).normalized,
            force
        );
    }

    protected override void
    _TakeDamage( FixedObject fromObject, Fixed force )
    {
        base._TakeDamage(fromObject, force);

        // Stores the unit vector pointing from this tower towards the damage source.
        _fallDirection.Add(
            (fromObject.positionXZ - positionXZ).normalized
        );
    }

    protected override void
    _UpdateVisualDamage( int hits )
    {
        // Any nonzero hit count gives the same red tint; zero restores _originalColor.
        var c = new Color(1f, 0.28f, 0.28f, 1f);

        if (0 == hits)
        {
            c = _originalColor;
        }

        // A MaterialPropertyBlock sets the colour per renderer without changing the shared
        // material; null renderer slots are skipped.
        var mpb = new MaterialPropertyBlock();
        mpb.SetColor("_Color", c);
        for (int i = 0; i < _foRenderers.Length; ++i)
        {
            if (null != _foRenderers[i])
            {
                _foRenderers[i].SetPropertyBlock(mpb);
            }
        }
    }

    protected override void
    _DestroyObstacle( FixedObject destroyer, Fixed force )
    {
        // A settled tower is destroyed by the base class. Otherwise destruction makes it fall
        // along the mean of the recorded damage directions, using the destroying force.
        if (TowerBlockState.Settled == State)
        {
            base._DestroyObstacle(destroyer, force);
        }
        else
        {
            var fallDir = Fixed2.zero;
            foreach (var fd in _fallDirection)
            {
                fallDir += fd;
            }
            // For example, (1,0) and (0,1) average to (0.5,0.5), which Fall normalizes to about
            // (0.71, 0, 0.71).
            fallDir /= _fallDirection.Count;
            Fall(fallDir, force);
        }
    }

    private static bool
    __IsTowerAt( int x, int z )
    {
        // A grid cell counts as taken only when it holds a Building obstacle that is a Tower not
        // yet Settled; settled towers and other obstacles leave it free.
        var obstacle = ObstacleManager.GetObstacleAtGridPos(x, z);
        if (null != obstacle && Obstacle.ObstacleType.Building == obstacle.obstacleType)
        {
            var tower = obstacle as Tower;
            // The test on tower uses Unity's object truth check, which is false for a failed cast.
            if (tower && TowerBlockState.Settled != tower.State)
            {
                return true;
            }
        }
        return false;
    }

    private bool
    _IsTowerAt( int directionIndex )
    {
        // Each cardinal direction checks the two cells in a line from this tower's cell; each
        // diagonal checks the 2x2 cells in that corner, as labelled below.
        bool found = false;
        switch (directionIndex)
        {
            case 0: // north
                found |= __IsTowerAt(x, z - 1);
                found |= __IsTowerAt(x, z - 2);
                break;
            case 1: // north-east
                found |= __IsTowerAt(x + 1, z - 1);
                found |= __IsTowerAt(x + 1, z - 2);
                found |= __IsTowerAt(x + 2, z - 2);
                found |= __IsTowerAt(x + 2, z - 1);
                break;
            case 2: // east
                found |= __IsTowerAt(x + 1, z);
                found |= __IsTowerAt(x + 2, z);
                break;
            case 3: // south-east
                found |= __IsTowerAt(x + 1, z + 1);
                found |= __IsTowerAt(x + 2, z + 1);
                found |= __IsTowerAt(x + 2, z + 2);
                found |= __IsTowerAt(x + 1, z + 2);
                break;
            case 4: // south
                found |= __IsTowerAt(x, z + 1);
                found |= __IsTowerAt(x, z + 2);
                break;
            case 5: // s-west
                found |= __IsTowerAt(x - 1, z + 1);
                found |= __IsTowerAt(x - 1, z + 2);
                found |= __IsTowerAt(x - 2, z + 2);
                found |= __IsTowerAt(x - 2, z + 1);
                break;
            case 6: // west
                found |= __IsTowerAt(x - 1, z);
                found |= __IsTowerAt(x - 2, z);
                break;
            case 7: // n-west
                found |= __IsTowerAt(x - 1, z - 1);
                found |= __IsTowerAt(x - 2, z - 1);
                found |= __IsTowerAt(x - 2, z - 2);
                found |= __IsTowerAt(x - 1, z - 2);
                break;
        }
        return found;
    }

    /// <summary>
    /// Angle 0 points along +z and positive angles turn towards +x, matching the Atan2(x, z) used
    /// to read angles back.
    /// </summary>
    private static Fixed3
    __FallVector( Fixed angleR )
    {
        return new Fixed3 (
            Fixed.FastSin(angleR),
            Fixed.Zero,
            Fixed.FastCos(angleR)
        );
    }

    /// <summary>
    /// Row i lists the three sectors blocked when direction i holds a tower: a cardinal blocks its
    /// own sector and both neighbours, a diagonal only its own, counted three times. Only whether a
    /// count exceeds zero matters.
    /// </summary>
    private static readonly int[,] __ExludeAngles =
    {
        { 7, 0, 1 } , // north
        { 1, 1, 1 } , // north-east
        { 1, 2, 3 } , // east
        { 3, 3, 3 } , // south-east
        { 3, 4, 5 } , // south
        { 5, 5, 5 } , // s-west
        { 5, 6, 7 } , // west
        { 7, 7, 7 } , // n-west
    };

    private Fixed3
    _AdjustedFallDirection( Fixed3 direction )
    {
        // 
        // check surrounding space for other towers
        // align tower to fall into free spaces.
        //

        var fallAngle = Fixed.Atan2(
            direction.x,
            direction.z
        ) * Fixed.Rad2Deg;
        // Atan2 yields -180 to 180, so negative angles are moved into 0 to 360 for the sector
        // maths.
        if (Fixed.Zero > fallAngle)
        {
            fallAngle += Fixed.ThreeHundredAndSixty;
        }

        bool[] hasTower = new bool [8];
        for (int i = 0; i < hasTower.Length; ++i)
        {
            hasTower[i] = _IsTowerAt(i);
        }

        int[] exclude = new int [8];
        for (int i = 0; i < hasTower.Length; ++i)
        {
            if (hasTower[i])
            {
                for (int j = 0; j < 3; ++j)
                {
                    ++exclude[__ExludeAngles[i,j]];
                }
            }
        }

        // The 45-degree sector holding the requested angle, 0 to 7; for example, 100 degrees is
        // sector 2.
        int bestIndex = (int)Fixed.Floor(
            fallAngle / new Fixed(45)
        );
        Fixed bestAngle = fallAngle;
        bool rightFlag = false;
        // Sweeps upwards from that sector. Each blocked sector sets bestAngle to the next multiple
        // of 90 above it (sector 1 gives 90, sector 7 gives 360) and clears rightFlag. The sweep
        // stops at the second free sector in a row, so rightFlag ends true only if a free sector
        // followed the last blocked one.
        for (int i = 0; i < hasTower.Length; ++i)
        {
            int index = (bestIndex + i) % hasTower.Length;
            if (0 < exclude[index])
            {
                bestAngle = Fixed.Ninety * new Fixed( index / 2 + 1 );
                rightFlag = false;
            }
            else if (!rightFlag)
            {
                rightFlag = true;
            }
            else
            {
                break; // bail
            }
        }

        Fixed leftAngle = fallAngle;
        bool leftFlag = false;
        // Sweeps downwards, starting one sector above the requested one. For a blocked sector it
        // steps one lower (wrapping 0 to 7) and sets leftAngle to that multiple of 90 (sector 3
        // gives 90, sector 0 gives 270). The stop rule and flag rule match the upward sweep.
        for (int i = 0; i < hasTower.Length; ++i)
        {
            int index = (bestIndex + 1 - i) % hasTower.Length;
            if (0 > index)
            {
                index += hasTower.Length;
            }
            if (0 < exclude[index])
            {
                // start from next index down
                --index;
                if (0 > index)
                {
                    index += hasTower.Length;
                }

                leftAngle = Fixed.Ninety * new Fixed( index / 2 );
                leftFlag = false;
            }
            else if (!leftFlag)
            {
                leftFlag = true;
            }
            else
            {
                break; // bail
            }
        }

        // The angle changes only when both sweeps moved off it. Example: 100 degrees with only an
        // east tower blocks sectors 1 to 3; the sweeps end at 180 and 0, both flags true, and 180
        // is nearer (80 against 100), so it is chosen.
        if (bestAngle != fallAngle && leftAngle != fallAngle)
        {
            var original = fallAngle;
            if (rightFlag && leftFlag)
            {
                // Equal distances go to leftAngle.
                if ( Fixed.Abs(fallAngle - bestAngle) < Fixed.Abs(fallAngle - leftAngle) )
                {
                    fallAngle = bestAngle;
                }
                else
                {
                    fallAngle = leftAngle;
                }
            }
            else if (rightFlag)
            {
                fallAngle = bestAngle;
            }
            else
            {
                fallAngle = leftAngle;
            }
            // The direction is rebuilt as a unit vector from the chosen angle, and the log shows
            // the requested angle, the chosen one and the angle read back.
            var fallAngleR = fallAngle * Fixed.Deg2Rad;
            direction = __FallVector(fallAngleR);
            Debug.Log(System.String.Concat(
               "Adjusted Tower Fall Angle: ",
               original.ToString(3), " to: ", fallAngle.ToString(3), " (",
               (Fixed.Atan2(direction.x, direction.z) * Fixed.Rad2Deg).ToString(3), ")"
            ));
        }

        return direction;
    }

    private void
    _SetFalling( Fixed3 direction, Fixed force  )
    {
        // The direction is adjusted before the axis is taken, so the axis, perpendicular to both
        // the heading and straight down, matches the final heading.
        direction = _AdjustedFallDirection( direction );
        var perp = Fixed3.Cross(
            direction,
            Fixed3.down
        );

        // start falling animation
        if (OptionsPanel.EnableSFX)
        {
            DDAudio.PlayEffect(
                _FallSFX,
                Game.AdjustAudioPosition(transform.position),
                3f
            );
        }

        // start falling
        _stateDuration = Fixed.Lerp(
            _FallTimeMax,
            _FallTimeMin,
            Fixed.Clamp01(force)
        );
        // Force is clamped to 0..1 and maps inversely to fall time: 0 gives _FallTimeMax and 1
        // gives _FallTimeMin, so with the defaults 5 and 1 a force of 0.5 gives 3.
        _stateTimer = _stateDuration;

        var obstacles = ObstacleManager.Obstacles;
        // The tower and every block start falling with the same axis, direction, tower rotation
        // and duration, and each block is added to ObstacleManager.Obstacles.
        _SetFalling(perp, direction, rotation, _stateDuration);
        foreach (var block in _blocks)
        {
            block._SetFalling(perp, direction, rotation, _stateDuration);
            obstacles.Add(block);
        }

        _Shadow.SetActive(false);
    }

    private Fixed
    _UpdateFalling()
    {
        // Uses Random.value, not the tower's own labelled random draws, only to decide whether the
        // crumble sound plays; the chance is 1% per floor each tick, so 10 floors give 10%.
        float random = Random.value;
        float crumbleChance = _blockCount * 0.01f;
        if ( OptionsPanel.EnableSFX && random < crumbleChance )
        {
            DDAudio.PlayEffect(
                _CrumbleSFX,
                Game.AdjustAudioPosition( transform.position),
                1f
            );
        }

        Fixed ratio = Fixed.One;
        if (Fixed.Zero < _stateTimer)
        {
            // The timer is clamped at zero so the ratio stays within 0..1.
            _stateTimer -= Game.FixedTickTime;
            if (Fixed.Zero > _stateTimer)
            {
                _stateTimer = Fixed.Zero;
            }
            ratio = _stateTimer / _stateDuration;
            if (Fixed.Zero >= _stateTimer)
            {
                // On expiry the settle phase starts and reloads _stateTimer and _stateDuration,
                // and this tick reports progress 0.
                __SetSettling();
                ratio = Fixed.One;
            }
        }

        return (Fixed.One - ratio);
    }

    public override void
    _SetSettling()
    {
        base._SetSettling();

        _fo.CollapseChunks();
    }

    private void
    __SetSettling()
    {
        // Knocks obstacles around the tower's XZ position before the settle sound and state
        // change.
        ObstacleManager.KnockObstacles(positionXZ, DEMOLITION_KNOCK_AMOUNT);

        // start settling animation
        if (OptionsPanel.EnableSFX)
        {
            // The settle sound follows floor count: below 1 gives small, 1 or 2 gives medium, and
            // 3 or more gives large.
            if (_blockCount < 1)
            {
                DDAudio.PlayEffect(
                    _SettleSmallSFX,
                    Game.AdjustAudioPosition(transform.position) ,
                    1
                );
            }
            else
            {
                if (2 < _blockCount)
                {
                    DDAudio.PlayEffect(
                        _SettleLargeSFX,
                        Game.AdjustAudioPosition(transform.position),
                        1
                    );
                }
                else
                {
                    DDAudio.PlayEffect(
                        _SettleMedSFX,
                        Game.AdjustAudioPosition(transform.position),
                        1
                    );
                }
            }
        }

        // start settling
        _stateDuration = RandomFixedRange(
            _SettleTimeMin,
            _SettleTimeMax,
            "Tower:__SetSettling"
        );
        // The settle timer is loaded before the state changes; the tower's own _SetSettling
        // override runs first, then every block's.
        _stateTimer = _stateDuration;
        _SetSettling();

        foreach (var block in _blocks)
        {
            block._SetSettling();
        }
    }

    private Fixed
    _UpdateSettling()
    {
        Fixed ratio = Fixed.One;
        if (Fixed.Zero < _stateTimer)
        {
            _stateTimer -= Game.FixedTickTime;
            if (Fixed.Zero > _stateTimer)
            {
                _stateTimer = Fixed.Zero;
            }
            ratio = _stateTimer / _stateDuration;

            // Once the timer runs out, the tower and every block become Settled. From then on
            // FixedTick keeps the ratio at 1, and __IsTowerAt no longer counts this tower when
            // neighbours adjust their fall direction.
            if (Fixed.Zero >= _stateTimer)
            {
                _SetSettled();
                foreach (var block in _blocks)
                {
                    block._SetSettled();
                }
                ratio = Fixed.One;
            }
        }

        return (Fixed.One - ratio);
    }
}
