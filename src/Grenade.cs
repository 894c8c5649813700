/*
 * A lobbed grenade that bounces until it settles and then detonates. Fire picks a random launch
 * velocity around the tank's heading. FixedTick waits out the delay, spawns the grenade on top of
 * the tank and then integrates a gravity arc. Each floor contact keeps part of the vertical speed,
 * until the bounce is tiny or the lifetime runs out. Detonation places a pooled collision test and
 * floor effect at ground level, hides the grenade and calls the hit-floor callback.
 * AllocateResources creates that pooled test and effect, and ReleaseResources destroys them.
 */
using UnityEngine;
using JaldaFen;

public class Grenade : SupportPowerItem
{
  public delegate void GrenadeHitFloorDelegate(Grenade grenade);

  [SerializeField]
  private SFXGroup _FireSFX;
  [SerializeField]
  private SFXGroup _FireHeavySFX;
  [SerializeField]
  private SFXGroup _FloorHitSFX;
  [SerializeField]
  private SFXGroup _FloorClinkSFX;
  [SerializeField]
  private ParticleSystem _FloorHitVFX;
  [SerializeField]
  private ParticleCollisionTest _FloorHitPCT;
  [SerializeField]
  Fixed _HeightDecayModifier = 0.75M;
  [SerializeField]
  Fixed _MaxLifetime = 3.0M;
  [SerializeField]
  Fixed _ElevationMin = 70.0M;
  [SerializeField]
  Fixed _ElevationMax = 85.0M;
  [SerializeField]
  Fixed _PowerMin = 5.0M;
  [SerializeField]
  Fixed _PowerMax = 15.0M;
  [SerializeField]
  Fixed _Gravity = 9.8M;
  [SerializeField]
  Fixed _Speed = 2.0M;
  
  /// <summary>
  /// Time left before launch, counted down in FixedTick.
  /// </summary>
  Fixed _delay = Fixed.Zero;

  Tank _tank;
  bool _fired = false;
  ParticleSystem _vfx;
  ParticleCollisionTest _explosionPCT;
  Fixed3 _direction = Fixed3.up;
  Fixed _rollRot = Fixed.Zero;
  Fixed _maxTimer = 3.0M;
  GrenadeHitFloorDelegate _hitFloorDelegate;

  public override void AllocateResources (string reference = "")
  {
    base.AllocateResources (reference);
    // Each object is created only while its field is null, so repeated allocation reuses it;
    // reference tags the object names.
    if (null == _vfx && null != _FloorHitVFX) {
      _vfx = GameObject.Instantiate (_FloorHitVFX, Vector3.zero, Quaternion.Euler (0, UnityEngine.Random.value * 360f, 0));
      _vfx.transform.SetParent (Game.rootTransform, false);
      _vfx.transform.localPosition = Vector3.zero;
      _vfx.Stop ();
      _vfx.gameObject.SetActive (false);
      _vfx.name = "GrenadeVFX" + reference;
    }
    if (null == _explosionPCT) {
      _explosionPCT = GameObject.Instantiate (_FloorHitPCT, Vector3.zero, Quaternion.identity);
      _explosionPCT.transform.SetParent (Game.rootTransform, false);
      _explosionPCT.transform.localPosition = Vector3.zero;
      _explosionPCT.gameObject.SetActive (false);
      _explosionPCT.name = "GrenadePCT" + reference;
    }
  }

  public override void ReleaseResources ()
  {
    base.ReleaseResources ();
    if (null != _vfx) {
      GameObject.Destroy (_vfx.gameObject);
      _vfx = null;
    }
    if (null != _explosionPCT) {
      GameObject.Destroy (_explosionPCT.gameObject);
      _explosionPCT = null;
    }
  }

  public void Fire (Tank fireTank, Fixed2 direction, Randoom random, Fixed delay, GrenadeHitFloorDelegate hitFloorDelegate)
  {
    _tank = fireTank;
    ColorRenderers (fireTank);
    _delay = delay;
    _fired = false;
    _maxTimer = _MaxLifetime;
    _hitFloorDelegate = hitFloorDelegate;
    
    // A unit random value mapped to -1..1 jitters the heading by up to 0.08 of a full turn, about
    // ±28.8 degrees.
    Fixed offsetAngleRad = Fixed2.AngleRadians (direction) + Fixed.PiTimes2 * (0.08M) * ((Fixed)random.NextUnit("Grenade:Fire") * 2.0M - 1.0M);

    Fixed elevationMin = _ElevationMin;
    Fixed elevationMax = _ElevationMax;
    // Defaults give a steep lob of 70 to 85 degrees and a launch speed between 5 and 15.
    Fixed elevationDeg = elevationMin + (elevationMax - elevationMin) * (Fixed)random.NextUnit("Grenade:Fire:elevation");
    Fixed elevationRad = elevationDeg * Fixed.Deg2Rad;

    Fixed powerMin = _PowerMin;
    Fixed powerMax = _PowerMax;
    Fixed power = powerMin + (powerMax - powerMin) * (Fixed)random.NextUnit("Grenade:Fire:power");

    // Spherical to Cartesian. The horizontal share power × cos(elevation) is split between x and z
    // by the sin and cos of the heading, so an elevation of 90 degrees throws straight up.
    _direction = new Fixed3(
      power * Fixed.FastCos(elevationRad) * Fixed.FastSin(offsetAngleRad),
      power * Fixed.FastSin(elevationRad),
      power * Fixed.FastCos(elevationRad) * Fixed.FastCos(offsetAngleRad)
    );
  }
  
  public override void FixedTick ()
  {
    if (!_fired) {
      // A zero delay still launches on the first tick, because it is decremented to below zero.
      if (_delay >= Fixed.Zero) {
        _delay -= Game.FixedTickTime;
        if (_delay <= Fixed.Zero) {
          _tank.DoFireAnim();
          _fired = true;
          _delay = Fixed.Zero;
          Fixed3 pos = _tank.position;
          pos.y += _tank.extents.y;
          position = pos;
          pct.Fire ();
          // The heavy fire sound is tied to _FireSFX being assigned; both sounds obey the SFX
          // option.
          if (null != _FireSFX) {
            if (OptionsPanel.EnableSFX) {
              DDAudio.PlayEffect (_FireSFX, Game.AdjustAudioPosition(this.transform.position));
            }
            if (OptionsPanel.EnableSFX) {
              DDAudio.PlayEffect(_FireHeavySFX, Game.AdjustAudioPosition(this.transform.position));
            }
          }
          this.gameObject.SetActive (true);
        }
      }
    }
    
    if (_fired) {
      // _Speed scales time for both gravity and motion. Velocity is updated before position each
      // tick.
      Fixed step = Game.FixedTickTime * _Speed;
      _maxTimer -= Game.FixedTickTime;
      _direction.y -= _Gravity * step;
      
      position += _direction * step;

      // Roll grows with the velocity magnitude, not the distance moved this tick.
      _rollRot += _direction.magnitude / radius * Fixed.Rad2Deg / Fixed.Two;
      forward = new Fixed3 (_direction.x, Fixed.Zero, _direction.z).normalized;
      rotation *= FixedQuat.Euler (new Fixed3 (_rollRot, Fixed.Zero, Fixed.Zero));

      // Ground contact is at height 0.25 while falling. Running out of lifetime is treated as
      // contact too.
      if ((Fixed.Zero >= position.y - 0.25M && Fixed.Zero >= _direction.y) || _maxTimer <= Fixed.Zero) {
        // The clink plays only for impacts with a vertical speed above 1.
        if (Mathf.Abs ((float)_direction.y) > 1f && OptionsPanel.EnableSFX) {
          DDAudio.PlayEffect (_FloorClinkSFX, Game.AdjustAudioPosition(this.transform.position), 0.5f);
        }
        // The bounce reverses vertical speed and scales it by _HeightDecayModifier, so -8 becomes
        // 6 at 0.75; horizontal speed is kept.
        _direction.y = -_direction.y * _HeightDecayModifier;
        // Detonates when the rebound would be under 0.05, or when the lifetime has run out.
        if (_maxTimer <= Fixed.Zero || Fixed.Abs(_direction.y) < 0.05M) {
          Fixed3 pos = position;
          pos.y = Fixed.Zero;

          _explosionPCT.gameObject.SetActive (true);
          // The pooled test is reset before being moved to the ground point and fired, then
          // registered with the tank's support power as temporary.
          _explosionPCT.Reset ();
          _explosionPCT.position = pos;
          _explosionPCT.Fire (Fixed.Half);
          _tank.supportPower.AddTempParticleCollisionTest (_explosionPCT);
          
          Vector3 visualPos = pos;
          if (null != _vfx) {
            _vfx.transform.localPosition = visualPos;
            // The effect object is switched off and on again so it is re-enabled even if it was
            // already active.
            _vfx.gameObject.SetActive (false);
            _vfx.gameObject.SetActive (true);
          }
          if (null != _FloorHitSFX && OptionsPanel.EnableSFX) {
            DDAudio.PlayEffect (_FloorHitSFX, Game.AdjustAudioPosition(visualPos));
          }
          pct.Deactivate ();
          this.gameObject.SetActive (false);
          // The grenade is hidden and parked at the origin before the callback, so the receiver
          // sees it already finished.
          position = Fixed3.zero;
          if (null != _hitFloorDelegate) {
            _hitFloorDelegate (this);
          } 
        }
      }
    }
  }
}
