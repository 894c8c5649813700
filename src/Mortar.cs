/*
 * Simulates a mortar shell on a ballistic arc. Fire stores the firing tank, a countdown and a
 * launch velocity built from three seeded random draws. FixedTick counts the delay down, places
 * the shell on top of the tank and starts its pct, and then integrates the arc each tick. When the
 * height reaches zero it sets off a ground explosion test, effects and sound, hides itself and
 * calls the callback. AllocateResources must run before a landing, because the landing branch uses
 * _explosionPCT.
 */
using UnityEngine;
using JaldaFen;

public class Mortar : SupportPowerItem
{
	/// <summary>
	/// Elevation range in degrees. Fire interpolates within it using a random draw.
	/// </summary>
	[SerializeField] private Fixed _ElevationMin = new Fixed(70.0M);
	[SerializeField] private Fixed _ElevationMax = new Fixed(85.0M);
	[SerializeField] private Fixed _PowerMin = new Fixed(5.0M);
	[SerializeField] private Fixed _PowerMax = new Fixed(15.0M);
	[SerializeField] private Fixed _Gravity = new Fixed(9.8M);
	/// <summary>
	/// Time multiplier for the flight. Each tick advances the arc by FixedTickTime * _Speed, so 2
	/// plays the arc at double speed.
	/// </summary>
	[SerializeField] private Fixed _Speed = new Fixed(2.0M);

	[SerializeField] private SFXGroup _FireSFX = null;
	[SerializeField] private SFXGroup _FloorHitSFX = null;
	[SerializeField] private ParticleSystem _FloorHitVFX = null;

	[SerializeField] private ParticleCollisionTest _FloorHitPCT = null;

	private Tank _tank = null;
	private Fixed _delay = Fixed.Zero;
	/// <summary>
	/// Current velocity. Fire sets it, and FixedTick takes gravity off its y each tick.
	/// </summary>
	private Fixed3 _direction = Fixed3.up;
	private bool _fired = false;
	private ParticleSystem _vfx = null;
	private ParticleCollisionTest _explosionPCT = null;
	/// <summary>
	/// Accumulated roll angle in degrees. It is never reset, so the roll carries on from earlier
	/// flights.
	/// </summary>
	private Fixed _rollRot = Fixed.Zero;

	public delegate void MortarHitFloorDelegate(Mortar mortar);
	private MortarHitFloorDelegate _hitFloorDelegate = null;

	//########################################################################################

	public override void AllocateResources (string reference = "")
	{
		base.AllocateResources( reference );

		if ( null == _vfx && null != _FloorHitVFX )
		{
			// The random yaw uses UnityEngine.Random, not the seeded Randoom, so it only changes
			// how the effect looks.
			_vfx = GameObject.Instantiate<ParticleSystem>( _FloorHitVFX, Vector3.zero, Quaternion.Euler( 0, 360.0f * Random.value, 0 ) );
			_vfx.transform.SetParent( Game.rootTransform, false );
			_vfx.transform.localPosition = Vector3.zero;
			_vfx.Stop();
			_vfx.gameObject.SetActive( false );
			_vfx.name = "MortarVFX" + reference;
		}

		if ( null == _explosionPCT )
		{
			// Kept inactive and reused for every landing of this mortar.
			_explosionPCT = GameObject.Instantiate<ParticleCollisionTest>( _FloorHitPCT, Vector3.zero, Quaternion.identity );
			_explosionPCT.transform.SetParent( Game.rootTransform, false );
			_explosionPCT.transform.localPosition = Vector3.zero;
			_explosionPCT.gameObject.SetActive( false );
			_explosionPCT.name = "MortarPCT" + reference;
		}
	}

	//----------------------------------------------------------------------------------------

	public override void ReleaseResources ()
	{
		base.ReleaseResources();

		if ( null != _vfx )
		{
			GameObject.Destroy( _vfx.gameObject );
			_vfx = null;
		}

		if ( null != _explosionPCT )
		{
			GameObject.Destroy( _explosionPCT.gameObject );
			_explosionPCT = null;
		}
	}

	//----------------------------------------------------------------------------------------

	public void Fire( Tank fireTank, Randoom random, Fixed delay, MortarHitFloorDelegate hitFloorDelegate )
	{
		_tank = fireTank;
		_delay = delay;
		_fired = false;

		_hitFloorDelegate = hitFloorDelegate;

		Fixed yaw = Fixed.PiTimes2 * random.NextUnit( "Mortar:Fire" );

		Fixed elevationMin = this._ElevationMin;
		Fixed elevationMax = this._ElevationMax;
		// A draw of 0.5 gives 70 + 15 * 0.5 = 77.5 degrees.
		Fixed elevationDeg =  elevationMin + ( elevationMax - elevationMin ) * random.NextUnit( "Mortar:Fire:elevation" );
		Fixed radElevation = elevationDeg * Fixed.Deg2Rad;

		Fixed powerMin = this._PowerMin;
		Fixed powerMax = this._PowerMax;
		// A draw of 0.5 gives a power of 10.
		Fixed power = powerMin + ( powerMax - powerMin ) * random.NextUnit( "Mortar:Fire:power" );

		// Converts spherical to Cartesian. Take elevation 77.5 and power 10. The vertical part is
		// about 10 * 0.976 = 9.76. The horizontal part is about 2.16, and yaw splits it between x
		// (sin) and z (cos).
		_direction = new Fixed3( power * Fixed.FastCos( radElevation ) * Fixed.FastSin( yaw ), power * Fixed.FastSin( radElevation ), power * Fixed.FastCos( radElevation ) * Fixed.FastCos( yaw ) );
	}

	//----------------------------------------------------------------------------------------

	public override void FixedTick ()
	{
		// After launch _fired is true, so the countdown stops. A delay of zero fires on the first
		// tick.
		if ( !_fired && Fixed.Zero <= _delay )
		{
			_delay -= Game.FixedTickTime;
			if ( _delay <= Fixed.Zero )
			{
				_fired = true;
				_delay = Fixed.Zero;

				// The shell launches from the top of the tank's bounding extents.
				Fixed3 pos = _tank.position;
				pos.y += _tank.extents.y;
				position = pos;

				// Trigger the PCT.
				pct.Fire();

				// Play an effect.
				if ( null != _FireSFX && OptionsPanel.EnableSFX )
				{
					DDAudio.PlayEffect( _FireSFX, Game.AdjustAudioPosition( pos ), 1.0f, 1.0f, 0 );
				}

				gameObject.SetActive( true );
			}
		}

		if ( _fired )
		{
			// s is the scaled time step shared by the gravity update and the move.
			Fixed s = Game.FixedTickTime * _Speed;

			// Velocity is updated before position, so this tick's gravity already bends this
			// tick's step.
			_direction.y -= _Gravity * s;
			position += _direction * s;

			// Rotate the mortar to simulate a rolling motion.
			_rollRot += _direction.magnitude / radius * Fixed.Rad2Deg / Fixed.Two;
			// The shell faces its horizontal heading. The accumulated roll is then applied on top.
			forward = new Fixed3( _direction.x, Fixed.Zero, _direction.z ).normalized;
			rotation *= FixedQuat.Euler( new Fixed3( _rollRot, Fixed.Zero, Fixed.Zero ) );

			// Test for collision.
			if ( Fixed.Zero >= position.y )
			{
				// Clamps to ground level so the explosion never sits below the floor when the last
				// step overshoots.
				Fixed3 newPosition = position;
				newPosition.y = Fixed.Zero;

				// Trigger the PCT.
				_explosionPCT.gameObject.SetActive( true );
				_explosionPCT.Reset();
				_explosionPCT.position = newPosition;
				// The explosion test ends on its own after half a time unit through its lifetime
				// countdown.
				_explosionPCT.Fire( Fixed.Half );
				// Registered as a temporary test on the firing tank's support power.
				_tank.supportPower.AddTempParticleCollisionTest( _explosionPCT );

				// Trigger the VFX.
				Vector3 pos;
				if ( null != _vfx )
				{
					pos = new Vector3( (float)newPosition.x, (float)newPosition.y, (float)newPosition.z );
					_vfx.transform.localPosition = pos;
					// Toggling the object off and then on re-enables the effect even if it is
					// still active from an earlier landing.
					_vfx.gameObject.SetActive( false );
					_vfx.gameObject.SetActive( true );
				}

				// Trigger the SFX.
				if ( null != _FloorHitSFX && OptionsPanel.EnableSFX )
				{
					pos = new Vector3( (float)newPosition.x, (float)newPosition.y, (float)newPosition.z );
					DDAudio.PlayEffect( _FloorHitSFX, Game.AdjustAudioPosition( pos ), 1.0f, 1.0f, 0 );
				}

				// The shell is parked inactive at the origin before the callback, so the callback
				// sees an idle mortar.
				pct.Deactivate();
				gameObject.SetActive( false );
				position = Fixed3.zero;
				
				if ( null != _hitFloorDelegate )
				{
					_hitFloorDelegate( this );
				}
			}
		}
	}
}
