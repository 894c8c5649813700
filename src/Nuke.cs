/*
 * Flies a nuke over several turns. Fire records the owner, the start turn and the turn offset,
 * aims at the average position of the living opposing tanks, and shows a pulsing blast marker and
 * a siren there. FixedTick launches it from the tank after the delay and lifts it until it reaches
 * _CeilingHeight, where it hides and calls the ceiling callback. When the match turnCount equals
 * start turn plus offset, ReturnToDetonate drops it above the target. On reaching the ground it
 * fires a large explosion test and calls the floor callback. If the match is missing or in another
 * state, FixedTick tears everything down and releases resources.
 */
using UnityEngine;
using JaldaFen;

public class Nuke : SupportPowerItem
{
	/// <summary>
	/// The launch climb stops here. The descent starts from 95% of this height.
	/// </summary>
	[SerializeField] private Fixed _CeilingHeight = new Fixed( 80.0M );
	[SerializeField] private Fixed _Gravity = new Fixed(9.8M);
	/// <summary>
	/// Units per time unit, used both to move and to time the impact sound.
	/// </summary>
	[SerializeField] private Fixed _Speed = new Fixed( 20.0M );

	[SerializeField] private SFXGroup _FireSFX = null;
	[SerializeField] private SFXGroup _FloorHitSFX = null;
	[SerializeField] private SFXGroup _FallSFX = null;
	[SerializeField] private SFXGroup _SirenSFX = null;
	[SerializeField] private ParticleSystem _FloorHitVFX = null;

	[SerializeField] private ParticleCollisionTest _FloorHitPCT = null;

	[SerializeField] private NukeIndicator _BlastAreaIndicator = null;
	/// <summary>
	/// The SupportPower given to Fire. The explosion test is registered with it.
	/// </summary>
	private SupportPower _supportPowerParent;

	private Tank _tank = null;
	private Fixed _delay = Fixed.Zero;
	private Fixed3 _direction = Fixed3.up;
	private bool _fired = false;
	private bool _detonate = false;
	private bool _detonated = false;
	private ParticleSystem _vfx = null;
	private ParticleCollisionTest _explosionPCT = null;
	private Fixed _rollRot = Fixed.Zero;
	private NukeIndicator _blastIndicator = null;
	/// <summary>
	/// The nuke returns when the match turnCount equals _startTurn + _turnCounter.
	/// </summary>
	private int _startTurn;
	private int _turnCounter;
	/// <summary>
	/// Only x and z are used. They aim the marker, the siren and the drop point.
	/// </summary>
	private Fixed3 _targetPosition;

	public delegate void NukeHitFloorDelegate(Nuke nuke);
	private NukeHitFloorDelegate _hitCeilingDelegate = null;
	private NukeHitFloorDelegate _returnDelegate = null;
	private NukeHitFloorDelegate _hitFloorDelegate = null;

	/// <summary>
	/// Handle to the siren. Detonation, teardown and ReleaseResources stop it.
	/// </summary>
	private AudioSource _sirenSource;

	//########################################################################################

	public override void AllocateResources (string reference = "")
	{
		base.AllocateResources( reference );

		if ( null == _vfx && null != _FloorHitVFX )
		{
			_vfx = GameObject.Instantiate<ParticleSystem>( _FloorHitVFX, Vector3.zero, Quaternion.Euler( 0, 360.0f * Random.value, 0 ) );
			_vfx.transform.SetParent( Game.rootTransform, false );
			_vfx.transform.localPosition = Vector3.zero;
			_vfx.Stop();
			_vfx.gameObject.SetActive( false );
			_vfx.name = "NukeVFX" + reference;
		}

		if ( null == _explosionPCT )
		{
			_explosionPCT = GameObject.Instantiate<ParticleCollisionTest>( _FloorHitPCT, Vector3.zero, Quaternion.identity );
			_explosionPCT.transform.SetParent( Game.rootTransform, false );
			_explosionPCT.transform.localPosition = Vector3.zero;
			_explosionPCT.gameObject.SetActive( false );
			_explosionPCT.name = "NukePCT" + reference;
		}

		if ( null != _BlastAreaIndicator )
		{
			// Raised 0.05 above the ground and hidden until Fire moves it under the target.
			_blastIndicator = GameObject.Instantiate<NukeIndicator>( _BlastAreaIndicator );
			_blastIndicator.transform.SetParent( Game.rootTransform, false );
			_blastIndicator.transform.localPosition = new Vector3(0, 0.05f, 0);
			_blastIndicator.gameObject.SetActive( false );
		}
	}

	public override void ReleaseResources ()
	{
		// The siren is stopped and its object destroyed before the other helpers are released.
		if(_sirenSource != null)
		{
			_sirenSource.Stop();
			GameObject.Destroy(_sirenSource.gameObject);
		}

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

		if ( null != _blastIndicator )
		{
			GameObject.Destroy( _blastIndicator.gameObject );
			_blastIndicator = null;
		}
	}

	//----------------------------------------------------------------------------------------

	public void Fire( SupportPower supportPower, int currentTurn, int turnCounter, Tank fireTank, Randoom random, Fixed delay, NukeHitFloorDelegate hitCeilingDelegate, NukeHitFloorDelegate returnDelegate, NukeHitFloorDelegate hitFloorDelegate )
	{
		// Tints the nuke's renderers with the firing tank's colour.
		ColorRenderers(fireTank);

		_supportPowerParent = supportPower;

		_detonate = false;
		_detonated = false;
		_tank = fireTank;
		_delay = delay;
		_fired = false;
		_startTurn = currentTurn;
		_turnCounter = turnCounter;

		_hitCeilingDelegate = hitCeilingDelegate;
		_returnDelegate = returnDelegate;
		_hitFloorDelegate = hitFloorDelegate;

		_targetPosition = Fixed3.zero;
		// Aims at the side opposing the firing tank.
		Tank[] targetTanks = fireTank.playerOwned ? Game.Instance.CurrentMatch.enemyTanks : Game.Instance.CurrentMatch.playerTanks;
		int targets = 0;
		foreach(Tank t in targetTanks)
		{
			if(!t.dead)
			{
				targets++;
				_targetPosition += t.position;
			}
		}
		// Average of the living targets' positions; with no living targets it stays at the centre.
		if (targets > 0) _targetPosition /= targets;

		_blastIndicator.transform.localPosition = new Vector3((float) _targetPosition.x, 0.05f, (float) _targetPosition.z);
		_blastIndicator.SetColor(_tank.colour);
		// The pulse period equals the siren clip length, so one scale cycle matches one clip
		// length.
		_blastIndicator.StartPulsing(_SirenSFX.clip.length);
		_blastIndicator.gameObject.SetActive(true);

		// _detonate was just cleared, so the nuke always starts pointing up.
		up = _detonate ? -Fixed3.up : Fixed3.up;

		if ( OptionsPanel.EnableSFX )
		{
			// The siren sounds at the marker, not at the missile.
			_sirenSource = DDAudio.PlayEffect( _SirenSFX, Game.AdjustAudioPosition( _blastIndicator.transform.position ), 1.0f, 1.0f, 0, true );
		}
	}

	/// <summary>
	/// Reached once the return turn arrives. It sets _detonate, so later ticks skip the turn check.
	/// </summary>
	void ReturnToDetonate()
	{
		if ( null != _returnDelegate )
		{
			_returnDelegate( this );
		}

		if ( OptionsPanel.EnableSFX )
		{
			DDAudio.PlayEffect( _FallSFX, Game.AdjustAudioPosition( transform.position ), 1.0f, 1.0f, 2.0f );
		}

		gameObject.SetActive(true);
		_detonate = true;
		// Placing it below the ceiling makes the climb branch in FixedTick move it again, now
		// downward because _detonate is set.
		position = new Fixed3(_targetPosition.x, _CeilingHeight * (Fixed)0.95M, _targetPosition.z);
		up = _detonate ? -Fixed3.up : Fixed3.up;

		if (OptionsPanel.EnableSFX)
		{
			float delayOffset = 1.5f;
			// With the defaults, 80 * 0.95 / 20 = 3.8 time units to the ground. Minus the 1.5
			// offset, the impact sound is scheduled 2.3 later.
			Fixed delayTime = _CeilingHeight * (Fixed)0.95M / _Speed;

			DDAudio.PlayEffect(_FloorHitSFX, Game.AdjustAudioPosition((Vector3)new Fixed3(_targetPosition.x, _CeilingHeight * (Fixed)0.95M, _targetPosition.z)), 1.0f, 1.0f,(float)delayTime - delayOffset);
		}
	}

	//----------------------------------------------------------------------------------------

	public override void FixedTick ()
	{
		// Only run while the match state lies in the six states before RoundEnding (Settling to
		// KO); in any other state the missile is torn down.
		if ( Game.Instance.CurrentMatch != null && Game.Instance.CurrentMatch.CurrentState < Match.MatchState.RoundEnding && Game.Instance.CurrentMatch.CurrentState > Match.MatchState.RoundEnding - 7)
		{
			// Same launch countdown as the mortar. A delay of zero launches on the first tick.
			if ( !_fired && Fixed.Zero <= _delay )
			{
				_delay -= Game.FixedTickTime;
				if ( _delay <= Fixed.Zero )
				{
					_fired = true;
					_delay = Fixed.Zero;

					Fixed3 pos = _tank.position;
					pos.y += _tank.extents.y;
					position = pos;

					// Play an effect.
					if ( OptionsPanel.EnableSFX )
					{
						DDAudio.PlayEffect( _FireSFX, Game.AdjustAudioPosition( pos ), 1.0f, 1.0f, 0 );
					}

					gameObject.SetActive( true );
				}
			}

			if ( _fired )
			{
				Fixed dt = Game.FixedTickTime;

				Fixed s = dt * _Speed;

				// Moves only while below the ceiling: upward on launch, downward after
				// ReturnToDetonate.
				if ( _CeilingHeight > position.y )
				{
					position += (_detonate ? -Fixed3.up : Fixed3.up) * s;

					// Spins 5 degrees about y every tick it moves.
					rotation *= FixedQuat.Euler(Fixed.Zero, (Fixed)5.0M, Fixed.Zero);

					// Reachable only while climbing. At the ceiling it hides and stays parked
					// until the return turn.
					if ( _CeilingHeight <= position.y )
					{
						gameObject.SetActive( false );

						if ( null != _hitCeilingDelegate )
						{
							_hitCeilingDelegate( this );
						}
					}
				}

				if ( _detonate )
				{
					// Test for collision.
					if ( !_detonated && Fixed.Zero >= position.y - radius )
					{
						// Detonates when the bottom of its sphere (y - radius) reaches zero.
						// _detonated makes sure this happens only once.
						if(_sirenSource != null)
						{
							_sirenSource.Stop();
						}

						_detonated = true;

						Fixed3 newPosition = position;
						newPosition.y = Fixed.Zero;

						_explosionPCT.gameObject.SetActive( true );
						_explosionPCT.Reset();
						_explosionPCT.position = newPosition;
						// The explosion test lives for 4 time units.
						_explosionPCT.Fire( (Fixed)4.0M );
						_supportPowerParent.AddTempParticleCollisionTest( _explosionPCT );

						// Trigger the VFX.
						Vector3 pos;
						if ( null != _vfx )
						{
							pos = new Vector3( (float)newPosition.x, (float)newPosition.y, (float)newPosition.z );
							_vfx.transform.localPosition = pos;
							_vfx.gameObject.SetActive( false );
							_vfx.gameObject.SetActive( true );
						}

						gameObject.SetActive( false );
						position = Fixed3.zero;
						// The marker is hidden together with the missile, before the floor
						// callback.
						_blastIndicator.gameObject.SetActive( false);
						_hitFloorDelegate( this );
					}
				}
				else
				{
					// Checked every tick while parked. Equality means it fires only on that exact
					// turn count.
					if (_startTurn + _turnCounter == Game.Instance.CurrentMatch.turnCount)
					{
						ReturnToDetonate();
					}
				}
			}
		}
		else
		{
			// Teardown when there is no match or the state is outside the allowed range.
			if (_sirenSource != null)
			{
				_sirenSource.Stop();
			}

			_explosionPCT.Deactivate();
			gameObject.SetActive( false );
			position = Fixed3.zero;
			_hitFloorDelegate(this);
			_blastIndicator.gameObject.SetActive( false);
			// Destroys the VFX, explosion test and marker and nulls their fields, so
			// AllocateResources must run again before another Fire.
			ReleaseResources();		
		}
	}
}
