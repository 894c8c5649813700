/*
 * Handles a collision volume for support-power effects. Fire registers it with CollisionResolver.
 * Each FixedTick then tests it against obstacles, tanks and mine tests from other support powers,
 * reports hits to the owning SupportPower and plays one hit sound. After that it follows its
 * parent, holds, grows or moves, and counts down an optional lifetime. Reset unregisters it,
 * restores the serialized direction and speed and clears its hit records. Deactivate unregisters
 * it, reports the particle's death and hides it. SetParentSupportPower must run before FixedTick,
 * which dereferences _supportPower.
 */
using UnityEngine;
using JaldaFen;
using System.Collections.Generic;

public partial class ParticleCollisionTest : FixedObject
{
	[SerializeField] private Vector2 Direction = Vector2.zero;
	[SerializeField] private float Speed = 0.0f;
	[SerializeField] private bool Explosion = true;
	[SerializeField] private bool ExpandingExplosion = false;
	[SerializeField] private bool MultipleHits = false;
	[SerializeField] private bool InstaObstacleKill = false;
	[SerializeField] private bool StopOnHit = false;
	[SerializeField] private JaldaFen.SFXGroup HitSFX = null;

	private SupportPower _supportPower = null;

	private FixedObject _parentObject = null;

	private Fixed2 _direction = Fixed2.zero;
	private Fixed _speed = Fixed.Zero;

	private bool _fired = false;
	private Fixed _lifetime = Fixed.Zero;

	/// <summary>
	/// Passed as true to SetLogicalPosition only on the first tick that follows the parent.
	/// </summary>
	private bool _forceLastPosition = true;

	/// <summary>
	/// Hit counts per target. Without MultipleHits, any entry stops that target from being hit
	/// again.
	/// </summary>
	private Dictionary<FixedObject, int> _hits = new Dictionary<FixedObject, int>();

	private bool _frameHit = false;

	/// <summary>
	/// Target scale for expanding explosions, read from the serialized scale.x in Awake.
	/// </summary>
	private Fixed _maxExtents = Fixed.Zero;
	private bool _expandingExplosion = false;

	public Fixed2 direction
	{
		get { return _direction; }
		set { _direction = value; }
	}

	public Fixed speed
	{
		get { return _speed; }
		set { _speed = value; }
	}

	public bool explosion
	{
		get { return Explosion; }
		set { Explosion = value; }
	}

	//----------------------------------------------------------------------------------------

	public void SetParentSupportPower( SupportPower supportPower, FixedObject parentObject = null )
	{
		_supportPower = supportPower;
		_parentObject = parentObject;

		if ( null != _parentObject )
		{
			// Attached with worldPositionStays false and a zeroed local pose, so it sits exactly
			// on the parent.
			gameObject.transform.SetParent( _parentObject.transform, false );
			position = Fixed3.zero;
			rotation = FixedQuat.identity;
		}
	}

	//----------------------------------------------------------------------------------------

	protected override void Awake ()
	{
		base.Awake();

		SetLogicalPosition( (Fixed3)transform.localPosition, false );

		_direction = (Fixed2)Direction;
		_speed = Speed;

		SetExtentsFromCollider( gameObject.GetComponent<Collider>() );

		if (ExpandingExplosion)
		{
			_expandingExplosion = true;
			// It starts at zero scale and grows by speed per time unit. A scale of 3 with speed 6
			// takes 0.5 time units to reach full size.
			_maxExtents = scale.x;
			scale = Fixed3.zero;
		}
	}

	//----------------------------------------------------------------------------------------

	public void Fire ()
	{
		// A lifetime of zero never expires, because the countdown only runs while the lifetime is
		// above zero.
		Fire( Fixed.Zero );
	}

	//----------------------------------------------------------------------------------------

	public void Fire ( Fixed lifetime )
	{
		CollisionResolver.AddParticleTest( this );
		_fired = true;
		_lifetime = lifetime;
	}

	//----------------------------------------------------------------------------------------

	public void Reset ()
	{
		CollisionResolver.RemoveParticleTest( this );
		position = Fixed3.zero;
		_direction = (Fixed2)Direction;
		_speed = Speed;
		_fired = false;
		// Clearing the hit records lets a reused test hit the same targets again.
		_hits.Clear();
	}

	//----------------------------------------------------------------------------------------

	public void Deactivate ()
	{
		// Zeroing the lifetime stops a pending countdown from deactivating it a second time.
		_lifetime = Fixed.Zero;

		CollisionResolver.RemoveParticleTest( this );
		if ( null != _supportPower )
		{
			_supportPower.ParticleDeath();
		}
		gameObject.SetActive( false );
	}

	//----------------------------------------------------------------------------------------

	public void FixedTick ( Tank[] tanks, Randoom random, int index )
	{
		base.FixedTick();

		if ( _fired )
		{
			_frameHit = false;

			// Obstacles.
			for ( int i = 0; i < ObstacleManager.Obstacles.Count; i++ )
			{
				Obstacle obs = ObstacleManager.Obstacles[i];

				if ( obs.hits > 0 )
				{
					if ( !_hits.ContainsKey( obs ) || MultipleHits )
					{
						if( _supportPower.supportType == SupportPower.SupportType.Laser)
						{
							// Use the sweep test to see if it would hit this turn
							Fixed3 collisionPoint, contactNormal;

							// Lasers use a sweep over this tick's movement, not a plain overlap
							// test.
							if( FixedPhysics.SphereIntersectsStaticSphere(position, radius, new Fixed3(direction.x, Fixed.Zero, direction.y) * speed * Game.FixedTickTime
								, obs.position, obs.radius, out collisionPoint, out contactNormal))
							{
								// On a hit, move the laser to the point of contact.
								position = collisionPoint;

								// Example with MultipleHits on and InstaObstacleKill off. The
								// count checked is the one before this hit, so a building is first
								// reported on its 17th overlapping tick (16 > 15). Other obstacles
								// are first reported on their 7th tick.
								if ( InstaObstacleKill || !MultipleHits || ( _hits.ContainsKey( obs ) && _hits[obs] > ( obs.obstacleType == Obstacle.ObstacleType.Building ? 15 : 5 ) ) )
								{
									_supportPower.ParticleHit( obs, direction );
								}
								if ( !_hits.ContainsKey( obs ) )
								{
									_hits.Add( obs, 1 );
								}
								else
								{
									_hits[obs]++;
								}

								_frameHit = true;
							}
						}
						else if ( Intersects( obs ) )
						{
							if ( InstaObstacleKill || !MultipleHits || ( _hits.ContainsKey( obs ) && _hits[obs] > ( obs.obstacleType == Obstacle.ObstacleType.Building ? 15 : 5 ) ) )
							{
								_supportPower.ParticleHit( obs, direction );
							}
							if ( !_hits.ContainsKey( obs ) )
							{
								_hits.Add( obs, 1 );
							}
							else
							{
								_hits[obs]++;
							}

							_frameHit = true;
						}
					}        
				}
			}

			// Tanks.
			for ( int i = 0; i < tanks.Length; i++ )
			{
				// Repair powers should also hit their owner, along with any other tank
				if ( ( _supportPower.tank != tanks[i] || _supportPower.supportType == SupportPower.SupportType.Repair ) &&
					!tanks[i].dead &&
					( !_hits.ContainsKey( tanks[i] ) || MultipleHits && ( tanks[i].playerOwned != _supportPower.tank.playerOwned || _supportPower.supportType == SupportPower.SupportType.Repair || DebugPanel.FIRING_RANGE ) ) )
				{
					// The owner is skipped unless this is Repair, and dead tanks are skipped. A
					// tank already hit is hit again only with MultipleHits and when it is on the
					// other side, or this is Repair, or FIRING_RANGE is set.
					if ( Intersects( tanks[i] ) )
					{
						Fixed2 direction = this.direction;
						if ( _supportPower.supportType == SupportPower.SupportType.Cluster )
						{
							// Cluster hits push each tank away from the particle's centre, not
							// along the travel direction.
							direction = ( tanks[i].positionXZ - positionXZ ).normalized;
						}

						_supportPower.ParticleHit( tanks[i], direction, random, index, _parentObject );

						if ( !_hits.ContainsKey( tanks[i] ) )
						{
							_hits.Add( tanks[i], 1 );
						}
						else
						{
							_hits[tanks[i]]++;
						}

						_frameHit = true;
					}
				}
			}

			List<ParticleCollisionTest> particleCollisionTests = CollisionResolver.ParticleCollisionsTests;

			// Mines.
			for ( int i = particleCollisionTests.Count - 1; i >= 0; i-- )
			{
				// Only active mine tests from a different support power qualify. Each one is
				// reported at most once per this test.
				if ( particleCollisionTests[i] != null &&
					 particleCollisionTests[i] != this &&
					 particleCollisionTests[i].gameObject.activeInHierarchy &&
					 particleCollisionTests[i]._supportPower != _supportPower &&
					 particleCollisionTests[i]._supportPower.supportType == SupportPower.SupportType.Mines &&
					 !_hits.ContainsKey( particleCollisionTests[i] ) &&
					 Intersects( particleCollisionTests[i] )
					)
				{
					_supportPower.ParticleHit( particleCollisionTests[i], _parentObject );

					if ( !_hits.ContainsKey( particleCollisionTests[i] ) )
					{
						_hits.Add( particleCollisionTests[i], 1 );
					}
					else
					{
						_hits[particleCollisionTests[i]]++;
					}
				}
			}

			// One quiet sound per tick, however many targets were hit.
			if ( _frameHit )
			{
				// Play an effect.
				if ( OptionsPanel.EnableSFX )
				{
					DDAudio.PlayEffect( HitSFX, Game.AdjustAudioPosition( transform.position ), 0.2f, 1.0f, 0 );
				}
			}

			if ( null != _parentObject )
			{
				SetLogicalPosition( _parentObject.position, _forceLastPosition );
				_forceLastPosition = false;
			}
			else if (StopOnHit && _frameHit)
			{
				//have the particle not move when you hit a thing if this option is on and we hit
			}
			else if ( _expandingExplosion && scale.x < _maxExtents )
			{
				// Scale grows toward _maxExtents and is clamped per axis so it never passes it.
				scale = scale + new Fixed3( speed, speed, speed) * Game.FixedTickTime;

				scale = new Fixed3( Fixed.Min ( scale.x, _maxExtents ), Fixed.Min( scale.y, _maxExtents ), Fixed.Min( scale.z, _maxExtents ) );
			}
			else
			{
				// Moves in the XZ plane. A laser that hit may already have been snapped to the
				// contact point above.
				position += new Fixed3(direction.x, Fixed.Zero, direction.y) * speed * Game.FixedTickTime;
			}
	

			// Retire this particle test once the lifetime has elapsed.
			if ( Fixed.Zero < _lifetime )
			{
				// Once the countdown crosses zero, Deactivate unregisters the test and reports its
				// death.
				_lifetime -= Game.FixedTickTime;
				if ( Fixed.Zero >= _lifetime )
				{
					Deactivate();
				}
			}
		}
	}

    //------------------------------------------------------------------------

    private void OnDestroy()
    {
        // Remove the particle if it has been removed from the scene hierarchy; one already
        // deactivated has reported its death.
        if ( gameObject.activeSelf ) this.Deactivate();
    }
}
