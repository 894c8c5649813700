/*
 * Runs one tank's special weapon as a ScriptableObject: it builds up a charge, fires once that
 * charge is full, and then tracks the effects it spawned. HitObject turns collisions into weighted
 * additions to a charge value held in [0,1]. Once the charge is full, a qualifying contact inside
 * Hit calls Activate. Activate spends the charge, aims the turret and picks a firing routine from
 * supportType. Spawned projectiles are kept in _spawnedItems and driven by FixedTick, while
 * _active counts effects still in play. Their ParticleCollisionTest objects call back into the
 * ParticleHit overloads to apply damage, knockback, healing and chained team charging. Reset binds
 * the owning tank that most methods dereference.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using JaldaFen;

using Fixed = JaldaFen.Fixed;
using Fixed2 = JaldaFen.Fixed2;
using Fixed3 = JaldaFen.Fixed3;

public class SupportPower : ScriptableObject
{
	/// <summary>
	/// Chooses the firing branch in Activate and the special cases in ParticleHit, StartParticles
	/// and ParticleHit for mines.
	/// </summary>
	public enum SupportType
	{
		None 		= 0, //Don't change this value
		Laser		= 1,
		Cluster 	= 2,
		Cannonball 	= 3,
		Missiles 	= 4,
		Mines 		= 5,
		Blast 		= 6,
		Repair 		= 7,
		Shield 		= 8,
		Random 		= 9,
		Nuke 		= 10,
		PowerUp		= 11,
		Grenades 	= 12,
	}

	/// <summary>
	/// Count of effects still in play. FireBeam, FireBlast, FireMines, FireMissiles,
	/// FireCannonball, FireRepair and AddTempParticleCollisionTest raise it once per spawned thing.
	/// ParticleDeath and ItemFinishedMoving lower it. Reset zeroes it.
	/// </summary>
	protected int _active = 0;
	public virtual bool active { get { return (_active > 0); } }

	/// <summary>
	/// Set by Activate and cleared only by Reset. While it is set, Hit returns false, so contacts
	/// neither add charge nor trigger another activation.
	/// </summary>
	protected bool _fired = false;
	protected Fixed _hits = Fixed.Zero;
	/// <summary>
	/// Charge level. The setter clamps, so additions saturate: 0.8 plus a weight of 0.5 stores 1.
	/// The getter reports one whenever the FIRING_RANGE debug flag is on, whatever is stored.
	/// </summary>
	public Fixed hits
	{
		get
		{
			return DebugPanel.FIRING_RANGE ? Fixed.One : _hits;
		}
		set
		{
			_hits = Fixed.Clamp01(value);
		}
	}

	[HideInInspector] public Tank tank;
	public SupportType supportType;
	public Sprite icon;
	public Fixed[] spawnChance;
	/// <summary>
	/// Designer weights per contact kind. A value of zero or less stops that kind of contact from
	/// adding charge in HitObject; Awake copies each into its Fixed twin for the actual arithmetic.
	/// </summary>
	public float teamHit = 1f;
	public float enemyHit;
	public float obstacleHit;
	public float wallHit;
	public float itemHit;

	/// <summary>
	/// Fixed copies filled by Awake. HitObject and TurnCharge add these, while the enabling checks
	/// read the float fields.
	/// </summary>
	private Fixed _teamHit;
	private Fixed _enemyHit;
	private Fixed _obstacleHit;
	private Fixed _wallHit;
	private Fixed _itemHit;

	public float turnCharge;
	private Fixed _turnCharge;
	/// <summary>
	/// When true, Hit may activate even while the owning tank is active. The other activation flags
	/// pick which contact kinds can set off a charged weapon.
	/// </summary>
	public bool activeActivate;
	public bool teamActivate = true;
	public bool enemyActivate;
	public bool obstacleActivate;
	public bool itemActivate;
	public bool wallActivate;
	/// <summary>
	/// Lets ParticleHit pass a hit on an idle allied tank into that ally's own support power as a
	/// charging contact.
	/// </summary>
	public bool teamTrigger;

	/// <summary>
	/// Reset clears hits only when resetHits is passed or both flags are false. With
	/// roundPersistence false but persistent true, the charge is kept.
	/// </summary>
	public bool persistent = true;
	public bool roundPersistence = true;

	public int damage = 10;
	/// <summary>
	/// Fixed copy of force made in Awake. It is the knockback magnitude in ParticleHit and ItemHit.
	/// </summary>
	Fixed _fixedForce = Fixed.Zero;
	public int force = 10;

	/// <summary>
	/// Projectiles owned by this power. FixedTick ticks them and drops destroyed ones;
	/// ReleaseResources destroys the rest.
	/// </summary>
	protected List<SupportPowerItem> _spawnedItems = new List<SupportPowerItem>();

	protected bool _rolling;
	public bool rolling { get { return _rolling; } }

	public GameObject[] items;

	public GameObject[] blueParticles;
	public GameObject[] redParticles;
	public GameObject[] activateParticles;

	public JaldaFen.SFXGroup readySFX;
	public JaldaFen.SFXGroup[] activateSfx;
	public JaldaFen.SFXGroup[] fireSfx;
	public JaldaFen.SFXGroup[] hitSfx;

	public ParticleCollisionTest particleCollisionTest;

	private void _InstatiateObjects()
	{
	}

	public Color color = Color.white;

	/// <summary>
	/// Changes made to the float fields after this runs are not seen by the charge and knockback
	/// arithmetic, which reads only the Fixed copies.
	/// </summary>
	void Awake()
	{
		_fixedForce = new Fixed( force );
		_teamHit = (Fixed)teamHit;
		_enemyHit = (Fixed)enemyHit;
		_obstacleHit = (Fixed)obstacleHit;
		_wallHit = (Fixed)wallHit;
		_itemHit = (Fixed)itemHit;
		_turnCharge = (Fixed)turnCharge;
	}

	/// <summary>
	/// Binds the power to a tank, clears the fired flag and the active count, then calls the
	/// subclass allocation hook. Charge survives unless the persistence rules above allow clearing
	/// it.
	/// </summary>
	public virtual void Reset( Tank tank, bool resetHits = false )
	{
		this.tank = tank;
		_fired = false;
		_active = 0;

		if( !roundPersistence || resetHits )
		{
			if( !persistent || resetHits )
			{
				_hits = Fixed.Zero;
			}
		}

		_AllocateResources();
	}

	/// <summary>
	/// Runs the subclass hook first, then releases and destroys each spawned item whose object
	/// still exists. The gameObject check skips entries Unity has already destroyed.
	/// </summary>
	public void ReleaseResources()
	{
		_ReleaseResources();
		for( int i = 0; i < _spawnedItems.Count; ++i )
		{
			var item = _spawnedItems[ i ];
			if( null != item && null != item.gameObject )
			{
				item.ReleaseResources();
				GameObject.Destroy( item.gameObject );
			}
		}

		_spawnedItems.Clear();
	}

	/// <summary>
	/// Binds an externally created collision test to this power with no parent object and counts it
	/// as active, to be balanced by ParticleDeath.
	/// </summary>
	public void AddTempParticleCollisionTest( ParticleCollisionTest pct )
	{
		pct.SetParentSupportPower( this, null );
		_active++;
	}

	/// <summary>
	/// The floor keeps the count from going negative when deaths outnumber increments.
	/// </summary>
	public virtual void ParticleDeath()
	{
		_active--;
		_active = Mathf.Max( 0, _active );
	}

	protected virtual void _AllocateResources() {}
	protected virtual void _ReleaseResources() {}
	public virtual void FixedTick()
	{
		// Walks backward so that RemoveAt does not shift entries not yet visited.
		for( int i = ( _spawnedItems.Count - 1 ); 0 <= i; --i )
		{
			var item = _spawnedItems[ i ];
			if( null != item && null != item.gameObject )
			{
				item.FixedTick();
			}
			else
			{
				_spawnedItems.RemoveAt( i );
			}
		}
	}

	/// <summary>
	/// Adds charge only while the owner's side has the turn. The target is classified first as a
	/// Tank, then an Obstacle, then by tag. Each branch needs a positive weight and a true result
	/// from Hit before it adds that kind's Fixed weight.
	/// </summary>
	public void HitObject( GameObject gameObject, Randoom random )
	{
		// Captured before any addition, so the ready sound plays only on the crossing (e.g. 0.9 to
		// 1) and not on later contacts while the charge is already full.
		Fixed old_hits = hits;

		if( tank.playerOwned == Game.Instance.CurrentMatch.playerTurn )
		{
			Tank gameTank = gameObject.GetComponent<Tank>();
			if( gameTank != null )
			{
				if( ( this.teamHit > 0.0f && this.tank.playerOwned == gameTank.playerOwned	) ||
				    ( this.enemyHit > 0.0f && this.tank.playerOwned != gameTank.playerOwned ) )
				{
					// Given the enclosing turn check, comparing the target with the turn's side is
					// the same as comparing it with the owner's side. A true team flag therefore
					// selects the teamHit weight.
					if ( true == Hit( gameObject, CollisionResolver.ObjectType.Tank, gameTank.playerOwned == Game.Instance.CurrentMatch.playerTurn, random ) )
					{
						hits += ( ( gameTank.playerOwned == Game.Instance.CurrentMatch.playerTurn ) ? this._teamHit : _enemyHit );
					}
				}
			}
			else if( gameObject.GetComponent<Obstacle>() != null )
			{
				if( this.obstacleHit > 0.0f && true == Hit( gameObject, CollisionResolver.ObjectType.Obstacle, true, random ) )
				{
					hits += ( _obstacleHit );
				}
			}
			else
			{
				switch( gameObject.tag )
				{
					case "SupportItem" :
						if( this.itemHit > 0.0f && true == Hit( gameObject, CollisionResolver.ObjectType.Item, true, random ) )
						{
							hits += _itemHit;
						}
						break;

					case "Wall" :
						if( this.wallHit > 0.0f && Hit( gameObject, CollisionResolver.ObjectType.Wall, true, random ) )
						{
							hits += _wallHit;
						}
						break;

					default :
						Debug.LogError( "SupportPower hit tick on unhandled gameObject" );
						break;
				}
			}
		}

		//If the hit count maxed sound cues
		if( old_hits < Fixed.One && hits >= Fixed.One && OptionsPanel.EnableSFX )
		{
			JaldaFen.DDAudio.PlayEffect( readySFX, tank.transform.position );
		}
	}

	/// <summary>
	/// Both gates charge and may activate. Once fired it returns false. When full and allowed,
	/// BUMP_WEAPONS is set, and the contact kind matches an enabled activation flag, it fires and
	/// returns false. Otherwise it returns true unless ITEM_DROPS is on, which blocks charge from
	/// collisions.
	/// </summary>
	private bool Hit( GameObject gameObject, CollisionResolver.ObjectType objectType, bool teamHit, Randoom random )
	{
		if ( true == this._fired ) { return false; }

		if( hits >= Fixed.One )
		{
			if( false == this.tank.active || true == this.activeActivate )
			{
				if( true == DebugPanel.BUMP_WEAPONS )
				{
					if( ( CollisionResolver.ObjectType.Tank == objectType && teamHit					&& this.teamActivate ) ||
					    ( CollisionResolver.ObjectType.Tank == objectType && false == teamHit			&& this.enemyActivate ) ||
					    ( CollisionResolver.ObjectType.Obstacle == objectType && this.obstacleActivate ) ||
					    ( CollisionResolver.ObjectType.Item == objectType && this.itemActivate ) ||
						( CollisionResolver.ObjectType.Wall     == objectType && this.wallActivate ) )
					{
						this.Activate( gameObject, random, Fixed2.zero, SupportType.None );
						return false; //By returning false on the first collision, it can never get more than one hit on this weapon per match
					}
				}
			}
		}

		return false == DebugPanel.ITEM_DROPS;
	}

	/// <summary>
	/// Adds the per-turn charge. Like collision charge, it is suppressed by ITEM_DROPS.
	/// </summary>
	public void TurnCharge()
	{
		if( false == DebugPanel.ITEM_DROPS )
		{
			hits += _turnCharge;
		}
	}

	/// <summary>
	/// Plays activation effects at the owner and marks the power fired. It empties the charge
	/// directly, bypassing the hits setter. It then aims and fires: a tank given as gameObject
	/// supplies its own movement direction, otherwise inputDirection is used.
	/// </summary>
	public virtual void Activate( GameObject gameObject, Randoom random, Fixed2 inputDirection, SupportType overrideType = SupportType.None )
	{
		inputDirection.Normalize();

		StartActivateParticles( tank.position );
		PlayActivateSFX( tank.transform.position );

        _fired = true;
		_hits = Fixed.Zero;

		Tank gameTank = ( gameObject == null ) ? null : gameObject.GetComponent<Tank>();

		// The touched tank's heading is used, not the vector from the owner toward it.
		tank.SetTurretDirection( ( null != gameTank ) ? gameTank.direction.normalized : inputDirection );
		tank._animator.Play( "WeaponFire", 0 );

		switch( supportType )
		{
			case SupportType.None:
				Debug.LogWarning( "None SupportPower Firing" );
				break;
			case SupportType.Laser:
				{
					FireBeam( new Fixed2[] { ( null == gameTank ) ? inputDirection : gameTank.direction }, random, Fixed.Zero );
				}
				break;
			case SupportType.Cluster:
				break;
			case SupportType.Cannonball:
			{
				Fixed2 fire_direction = ( null == gameTank ) ? inputDirection : gameTank.direction;
				FireCannonball( fire_direction );
				break;
			}
			case SupportType.Missiles:
				FireMissiles( random );
				break;
			case SupportType.Mines:
			{
				Fixed2 fire_direction = ( null == gameTank ) ? inputDirection : gameTank.direction;
				FireMines( fire_direction );
				break;
			}
			case SupportType.Blast:
				FireBlast();
				break;
			case SupportType.Repair:
				FireRepair();
				break;
			case SupportType.Nuke:
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Handles a collision test touching a tank. With an item, ItemHit applies the effect along the
	/// direction from the item to the tank. Otherwise enemies, or anyone for Blast and Nuke, are
	/// knocked. Allies under Repair are healed by damage. Finally, an idle ally may receive a
	/// charging contact.
	/// </summary>
	public void ParticleHit( Tank tank, Fixed2 direction, Randoom random, int index, FixedObject item = null )
	{
		if( null != item )
		{
			direction = ( tank.positionXZ - item.positionXZ ).normalized;
			ItemHit( tank, direction, item, index );
		}
		else if( tank.playerOwned != this.tank.playerOwned ||
				 SupportType.Blast == supportType ||
				 SupportType.Nuke  == supportType )
		{
			if( this.supportType == SupportType.Blast || this.supportType == SupportType.Nuke )
			{
				// Blast and Nuke push radially away from the owner instead of along the incoming
				// direction.
				direction = ( tank.positionXZ - this.tank.positionXZ ).normalized;
			}
			{
				ObstacleManager.KnockObstacles( this.tank.positionXZ, 1.0f );
			}

			if( tank.playerOwned != this.tank.playerOwned )
			{
				PlayHitSFX( tank.transform.position );

				if( SupportType.Repair != supportType )
				{
					tank.TakeDamage( this.tank, damage, index, false, false, supportType );
				}
				tank.Knock( direction, _fixedForce );
				tank.SetDirection( ( direction * _fixedForce * tank.bounce ) );
			}
			else
			{
				// Only allies under Blast or Nuke reach here. The push is scaled by the ally's
				// weapon modifier if that ally's own power is fully charged, otherwise by its
				// plain team modifier.
				tank.Knock( direction, _fixedForce * ( Fixed.One <= tank.supportPower.hits ? tank.teamWeaponCollisionForceModifier : tank.teamCollisionForceModifier ) );
				tank.SetDirection( ( direction * _fixedForce * tank.bounce * ( Fixed.One <= tank.supportPower.hits ? tank.teamWeaponCollisionForceModifier : tank.teamCollisionForceModifier ) ) );
			}
		}
		else if( tank.playerOwned == this.tank.playerOwned &&
				 SupportType.Repair == supportType )
		{
			ObstacleManager.KnockObstacles( this.tank.positionXZ, 1.0f );
			tank.GiveHealth( damage );
		}

		if( false == DebugPanel.FIRING_RANGE &&
			SupportType.Mines  != supportType &&
			SupportType.Repair != supportType &&
			teamTrigger && false == tank.active && tank.playerOwned == this.tank.playerOwned )
		{
			// Passes the owner's object as the contact, so the ally's HitObject classifies it as a
			// same-side tank and uses its teamHit weight. That power's own turn check and Hit
			// rules still apply.
			tank.supportPower.HitObject( this.tank.gameObject, random );
		}
	}

	/// <summary>
	/// Every spawned item hears of the obstacle contact first; the obstacle then takes damage
	/// unless this is Repair.
	/// </summary>
	public void ParticleHit( Obstacle obstacle, Fixed2 direction )
	{
		foreach( var item in _spawnedItems )
		{
			item.OnObstacleHit( obstacle );
		}
		if( SupportType.Repair != supportType )
		{
			obstacle.TakeDamage( tank, direction, Fixed.One );
		}
	}

	/// <summary>
	/// Chain detonation for mines. An explosion particle touching a DumbMine spawns that mine's
	/// explosion collision test, itself flagged as an explosion so it can set off further mines.
	/// The mine is then destroyed.
	/// </summary>
	public void ParticleHit( ParticleCollisionTest particle, FixedObject item )
	{
		if( SupportType.Mines == supportType && particle.explosion && null != item )
		{
			var dumbMine = item.GetComponent<DumbMine>();
			if( null != dumbMine )
			{
				ParticleCollisionTest explosion = _NewParticleCollisionTest( this, item.position, Fixed2.zero, dumbMine.explosionParticleCollisionTest );
				explosion.explosion = true;
				explosion.Fire();
				GameObject.Destroy( explosion.gameObject, 1.0f );

				StartParticles( particle.position, Vector2.zero );
				PlayHitSFX( particle.transform.position );
				PlayFireSFX( particle.transform.position );

				GameObject.Destroy( item.gameObject );
			}
		}
	}

	/// <summary>
	/// Affects only enemy tanks, or any tank in FIRING_RANGE. The item must be a SupportPowerItem
	/// because of the cast. Mines explode. Cannonballs, mortars and missiles survive the contact,
	/// and missiles are stopped. Every other item is destroyed.
	/// </summary>
	public void ItemHit( Tank tank, Fixed2 direction, FixedObject item, int index )
	{
		if( tank.playerOwned != this.tank.playerOwned || DebugPanel.FIRING_RANGE )
		{
			if( null != item )
			{
				( (SupportPowerItem)item ).OnTankHit( tank );

				tank.TakeDamage( this.tank, damage, index, false, false, supportType );
				tank.Knock( direction, _fixedForce );
				tank.SetDirection( ( direction * _fixedForce * tank.bounce ) );

				StartParticles( item.position, Vector2.zero );
				PlayHitSFX( item.transform.position );
				PlayFireSFX( item.transform.position );

				var dumbMine = item.GetComponent<DumbMine>();
				var mortar = item.GetComponent<Mortar>();
				var cannonBall = item.GetComponent<Cannonball>();
				var hails = item.GetComponent<HailfireMissile>();
				if( null != dumbMine )
				{
					ParticleCollisionTest explosion = _NewParticleCollisionTest( this, item.position, Fixed2.zero, dumbMine.explosionParticleCollisionTest );
					explosion.explosion = true;
					explosion.Fire();
					GameObject.Destroy( explosion.gameObject, 1.0f );
				}

				if( (null == cannonBall) && (null == hails) && (null == mortar) )
				{
					GameObject.Destroy( item.gameObject );
				}
				else if( null != hails )
				{
					hails.StopMissile( false );
				}
			}
		}
	}

	/// <summary>
	/// Spawns one laser per direction, each counted as active. Each direction is rotated about up
	/// by cameraYRotation; Activate passes zero, leaving it unchanged. The charge effects come from
	/// the first blue and red prefabs, so both arrays need at least one entry.
	/// </summary>
	void FireBeam( Fixed2[] directions, Randoom random, Fixed cameraYRotation)
	{
		for(int i = 0; i < directions.Length; ++i)
		{
			_active++;
			Laser laser = ( new GameObject( "Laser" ) ).AddComponent<Laser>();
			laser.position = tank.position;
			laser.blueLaserChargeParticles = blueParticles[ 0 ].GetComponent<ParticleSystem>();
			laser.redLaserChargeParticles = redParticles[ 0 ].GetComponent<ParticleSystem>();
			Fixed3 rotatedDirection = JaldaFen.FixedQuat.AngleAxis( cameraYRotation, Fixed3.up ) * new Fixed3( directions[ i ].x, Fixed.Zero, directions[ i ].y );
			laser.Fire( this, tank, new Fixed2( rotatedDirection.x, rotatedDirection.z ), ( Fixed )0.13m );
			_spawnedItems.Add( laser );
		}
	}

	/// <summary>
	/// Knocks nearby obstacles, shows team particles, and fires one collision test at the owner's
	/// position with a zero direction. The test is destroyed after two seconds.
	/// </summary>
	void FireBlast()
	{
		_active++;
		ObstacleManager.KnockObstacles( tank.positionXZ, 2.0f );
		StartParticles( tank.position, Vector2.zero );
		PlayFireSFX( tank.transform.position );
		ParticleCollisionTest projectile = _NewParticleCollisionTest( this, tank.position, Fixed2.zero );
		projectile.Fire();

		GameObject.Destroy( projectile.gameObject, 2.0f );
	}

	/// <summary>
	/// For each prefab in items, places three mines 2.5 tank radii ahead: one centred and one each
	/// side at the same distance. Example: radius 1 facing +x gives cross((1,0,0),up) = (0,0,1), so
	/// the centre is at +2.5 x and the sides are at z ±2.5. Targets are clamped inside the wall
	/// rectangle at height zero.
	/// </summary>
	void FireMines( Fixed2 fire_direction )
	{
		Fixed3 forward_direction = new Fixed3( fire_direction.normalized.x, Fixed.Zero, fire_direction.normalized.y );
		Fixed3 orthogonal_direction = Fixed3.Cross( forward_direction, Fixed3.up );

		foreach( GameObject item in items )
		{
			int num_mines = 3;
			Fixed mine_radius = tank.radius * ( Fixed )2.5m;

			Fixed3 center_mine_position = tank.position + forward_direction * mine_radius;
			Fixed3[] mine_positions = new Fixed3[] { center_mine_position, center_mine_position + orthogonal_direction * mine_radius, center_mine_position - orthogonal_direction * mine_radius };

			for( int i = 0; i < num_mines; ++i )
			{
				mine_positions[ i ] = new Fixed3( Fixed.Clamp( mine_positions[ i ].x, WallBoundary.WALL_BL.x, WallBoundary.WALL_TR.x ), Fixed.Zero, Fixed.Clamp( mine_positions[ i ].z, WallBoundary.WALL_BL.y, WallBoundary.WALL_TR.y ) );
			}

			for(int i = 0; i < num_mines; ++i)
			{
				_active++;
				GameObject mg = GameObject.Instantiate(item, Vector3.zero, item.transform.rotation );
				mg.transform.SetParent( Game.rootTransform, false );
				mg.transform.localScale *= 1.0f;

				DumbMine dumbMine =  mg.GetComponent<DumbMine>();
				dumbMine.SetParentSupportPower( this );

				// Each mine starts one unit above the owner, with its right axis pointing at its
				// target; start and target positions are stored on the mine.
				dumbMine.position = tank.position + new Fixed3( Fixed.Zero, Fixed.One, Fixed.Zero );
				dumbMine.right = mine_positions[ i ] - tank.position;
				dumbMine.ColorRenderers( tank );
				FixedQuat start_rotation = dumbMine.rotation;
				_spawnedItems.Add( dumbMine );

				dumbMine.start_position = dumbMine.position;
				dumbMine.target_position = mine_positions[ i ];
				JaldaFen.DDTween.TweenRotation( dumbMine.transform, JaldaFen.DDTween.EaseType.EaseOut, 0.25f, item.transform.rotation, true, 0.0f, false, -1.0f, false );
				JaldaFen.DDTween.TweenScale( dumbMine.transform, JaldaFen.DDTween.EaseType.Linear, 0.75f, 1.2f, true, 0.25f, true, -1.0f, true );

				// The mine's collision test is not an explosion, so ParticleHit for mines will not
				// treat it as a detonator.
				ParticleCollisionTest particle = _NewParticleCollisionTest( this, dumbMine );
				particle.explosion = false;
				particle.Fire();
			}
		}
	}

	/// <summary>
	/// Fires ten missiles per prefab, each counted as active. While no round winner exists, each
	/// picks a random opposing tank: enemies for the player unless FIRING_RANGE is on, otherwise
	/// player tanks. The pick repeats until the tank is non-null, alive and not the owner. Once
	/// there is a winner, the target stays null.
	/// </summary>
	void FireMissiles(Randoom random)
	{
		foreach( GameObject item in items)
		{
			for(int i = 0; i < 10; i++)
			{
				_active++;
				GameObject mg = GameObject.Instantiate(item, Vector3.zero, item.transform.rotation);
				mg.GetComponent<Renderer>().material.color = tank.colour;
				mg.transform.SetParent(Game.rootTransform, false);
				mg.transform.localScale *= 1.0f;

				//Give destination
				Match match = Game.Instance.CurrentMatch;
				Tank targetTank = null;
				if( false == match.CheckRoundWinner() )
				{
					var tankArray = tank.playerOwned && false == DebugPanel.FIRING_RANGE ? match.enemyTanks : match.playerTanks;
					do 
					{
						targetTank = tankArray[ random.Next( 0, tankArray.Length, "SupportPower:FireMissiles" ) ];
					}
					while( null == targetTank || targetTank.dead || targetTank == tank );
				}

				HailfireMissile missile = mg.GetComponent<HailfireMissile>();

				// The last argument is 0.1 times the missile's index, giving 0, 0.1, … 0.9 across
				// the ten missiles.
				missile.Fire( this, tank, targetTank, random, ( Fixed )0.1m * new Fixed( i ) );
				missile.position = tank.position;
				_spawnedItems.Add( missile );
				ParticleCollisionTest particle = _NewParticleCollisionTest( this, missile );
				particle.Fire();
			}
		}
	}


	/// <summary>
	/// One cannonball per prefab, tinted with the team colour. It starts half a unit above the
	/// owner, moves along the normalised direction, and is destroyed after six seconds.
	/// </summary>
	void FireCannonball( Fixed2 direction )
	{
		foreach(var item in items)
		{
			_active++;
			GameObject go = GameObject.Instantiate(item, Vector3.zero, item.transform.rotation);
			go.transform.SetParent( Game.rootTransform, false );
			go.GetComponent<Renderer>().material.color = tank.colour;
			go.transform.localScale *= 1.0f;

			Cannonball cannonBall = go.GetComponent<Cannonball>();
			cannonBall.position = tank.position + new Fixed3( Fixed.Zero, ( Fixed )0.5m, Fixed.Zero );
			cannonBall.Fire( this, tank, direction.normalized );
			_spawnedItems.Add( cannonBall );

			ParticleCollisionTest particle = _NewParticleCollisionTest( this, cannonBall );
			particle.Fire();

			GameObject.Destroy( cannonBall.gameObject, 6.0f );
		}
	}

	/// <summary>
	/// Same sequence as FireBlast without knocking obstacles. Healing itself happens in ParticleHit
	/// for same-side tanks.
	/// </summary>
	void FireRepair()
	{
		_active++;
		StartParticles( tank.position, Vector2.zero );
		PlayFireSFX( tank.transform.position );
		ParticleCollisionTest projectile = _NewParticleCollisionTest( this, tank.position, Fixed2.zero );
		projectile.Fire();

		GameObject.Destroy( projectile.gameObject, 2.0f );
	}

	/// <summary>
	/// Same sequence as FireBlast with a knock-radius argument of 20.
	/// </summary>
	void FireNuke()
	{
		_active++;
		ObstacleManager.KnockObstacles( tank.positionXZ, 20.0f );
		StartParticles( tank.position, Vector2.zero );
		PlayFireSFX( tank.transform.position );
		ParticleCollisionTest projectile = _NewParticleCollisionTest( this, tank.position, Fixed2.zero );
		projectile.Fire();

		GameObject.Destroy( projectile.gameObject, 2.0f );
	}

	/// <summary>
	/// Each prefab is placed at the owner at the prefab's own height and destroyed after its
	/// particle system's duration, so every prefab needs a ParticleSystem.
	/// </summary>
	public void StartActivateParticles( Fixed3 position )
	{
		if( null != activateParticles )
		{
			for( int i = 0; i < activateParticles.Length; ++i )
			{
				GameObject activateParticle = GameObject.Instantiate( activateParticles[ i ], Vector3.zero, activateParticles[ i ].transform.rotation );
				activateParticle.transform.SetParent( Game.rootTransform, false );
				activateParticle.transform.localPosition = (Vector3)position + new Vector3( 0.0f, activateParticles[ i ].transform.position.y, 0.0f );
				GameObject.Destroy( activateParticle, activateParticle.GetComponent<ParticleSystem>().main.duration );
			}
		}
	}

	/// <summary>
	/// Spawns every prefab of the owner's colour set. Only the last one spawned gets the Laser and
	/// Repair adjustments and the destroy timer, and it alone is returned. An empty set returns
	/// null.
	/// </summary>
	public ParticleSystem StartParticles(Fixed3 position, Vector2 direction, Transform parent = null)
	{
		GameObject particle = null;
		if (tank.playerOwned)
		{
			for( int i = 0; i < blueParticles.Length; ++i )
			{
				particle = GameObject.Instantiate(blueParticles[i], Vector3.zero, blueParticles[i].transform.rotation);
				particle.transform.SetParent( Game.rootTransform, false );
				particle.transform.localPosition = (Vector3)position + new Vector3( 0.0f, blueParticles[ i ].transform.position.y, 0.0f );
			}
		}
		else
		{
			for( int i = 0; i < redParticles.Length; ++i )
			{
				particle = GameObject.Instantiate(redParticles[i], Vector3.zero, redParticles[i].transform.rotation);
				particle.transform.SetParent( Game.rootTransform, false );
				particle.transform.localPosition = (Vector3)position + new Vector3( 0.0f, redParticles[ i ].transform.position.y, 0.0f );
			}
		}

		if( null != particle )
		{
			particle.transform.localScale *= 1.0f;

		#region Special Support Particle Logic
			if (supportType == SupportType.Laser)
			{
				particle.transform.forward = Game.rootTransform.TransformDirection( new Vector3( direction.x, 0.0f, direction.y ) );
			}

			if (supportType == SupportType.Repair)
			{
		    	// Repair effects shift 0.75 back along world z; with a parent given,
		    	// ParticleTracking makes the effect follow it.
		    	particle.transform.position = particle.transform.position - new Vector3(0, 0, 0.75f);

				if( null != parent )
				{
					particle.gameObject.AddComponent<ParticleTracking>().target = parent;
				}
			}
		#endregion


			// Looping systems get no timed destruction here.
			if ( false == particle.GetComponent<ParticleSystem>().main.loop )
			{
				GameObject.Destroy( particle, particle.GetComponent<ParticleSystem>().main.duration );
			}

			return particle.GetComponent<ParticleSystem>();
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Each non-null group plays at Game.AdjustAudioPosition of the position, but only while SFX
	/// are enabled; the fire and hit variants below work the same way.
	/// </summary>
	public void PlayActivateSFX( Vector3 position )
	{
		for( int i = 0; i < activateSfx.Length; ++i )
		{
			if( null != activateSfx[ i ] && OptionsPanel.EnableSFX )
			{
				JaldaFen.DDAudio.PlayEffect( activateSfx[ i ], Game.AdjustAudioPosition( position ) );
			}
		}
	}
	public void PlayFireSFX( Vector3 position )
	{
		for( int i = 0; i < fireSfx.Length; ++i )
		{
			if( null != fireSfx[ i ] && OptionsPanel.EnableSFX )
			{
				JaldaFen.DDAudio.PlayEffect( fireSfx[ i ], Game.AdjustAudioPosition( position ) );
			}
		}
	}

	public void PlayHitSFX( Vector3 position )
	{
		for( int i = 0; i < hitSfx.Length; ++i )
		{
			if( null != hitSfx[ i ] && OptionsPanel.EnableSFX )
			{
				JaldaFen.DDAudio.PlayEffect( hitSfx[ i ], Game.AdjustAudioPosition( position ) );
			}
		}
	}
	
	/// <summary>
	/// Lowers the active count for an item reporting that it has stopped; unlike ParticleDeath,
	/// there is no floor at zero here.
	/// </summary>
	public void ItemFinishedMoving()
	{
		_active--;
	}

	/// <summary>
	/// Builds a collision test from this power's prefab and binds it to supportPower and the parent
	/// object. It is parented under Game.rootTransform only when no parent object is given.
	/// </summary>
	public ParticleCollisionTest _NewParticleCollisionTest( SupportPower supportPower, FixedObject parentObject )
	{
		GameObject ctgo = GameObject.Instantiate( this.particleCollisionTest.gameObject, Vector3.zero, Quaternion.identity );
		ParticleCollisionTest ct = ctgo.GetComponent<ParticleCollisionTest>();
		ct.SetParentSupportPower( supportPower, parentObject );
		if( null == parentObject )
		{
			ct.transform.SetParent( Game.rootTransform, false );
		}
		return ct;
	}

	/// <summary>
	/// Like the previous overload but with no parent object. The test is placed under
	/// Game.rootTransform at the given position and direction.
	/// </summary>
	public ParticleCollisionTest _NewParticleCollisionTest( SupportPower supportPower, Fixed3 position, Fixed2 direction )
	{
		GameObject ctgo = GameObject.Instantiate( this.particleCollisionTest.gameObject, Vector3.zero, Quaternion.identity );
		ParticleCollisionTest ct = ctgo.GetComponent<ParticleCollisionTest>();
		ct.SetParentSupportPower( supportPower, null );
		ct.transform.SetParent( Game.rootTransform, false );
		ct.position = position;
		ct.direction = direction;
		return ct;
	}

	/// <summary>
	/// Same as the previous overload but built from a caller-supplied prefab, such as a mine's
	/// explosion test.
	/// </summary>
	public ParticleCollisionTest _NewParticleCollisionTest( SupportPower supportPower, Fixed3 position, Fixed2 direction, ParticleCollisionTest particleCollisionTest )
	{
		GameObject ctgo = GameObject.Instantiate( particleCollisionTest.gameObject, Vector3.zero, Quaternion.identity );
		ParticleCollisionTest ct = ctgo.GetComponent<ParticleCollisionTest>();
		ct.SetParentSupportPower( supportPower, null );
		ct.transform.SetParent( Game.rootTransform, false );
		ct.position = position;
		ct.direction = direction;
		return ct;
	}

}
