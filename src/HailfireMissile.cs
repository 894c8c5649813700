/*
 * A homing missile. Fire randomises speed, turn rate and a sideways and upward offset push.
 * FixedTick waits out the delay and launches the missile, then each tick steers it toward the
 * target tank's live position, or its last known position. The offset blends away over time and
 * the missile slows while pointing off target. StopMissile runs once: it stops the trail, detaches
 * it so it can finish, and destroys the missile.
 */
using UnityEngine;
using JaldaFen;

public class HailfireMissile : SupportPowerItem
{
  public ParticleSystem smokeTrail;
  public ParticleSystem rocketFire;
  public SFXGroup launchSFX;
  public Fixed speed;
  
  SupportPower _fireSupportPower;
  Tank _fireTank;
  Tank _targetTank;
  bool _exploded = false;
  
  Fixed3 _targetPosition;
  Fixed3 _directionOffset;
  Renderer _renderer;
  Fixed _delay;
  Fixed _randomTurnSpeed;
  Fixed _currentSpeed;

  protected override void Awake ()
  {
    base.Awake ();
    _renderer = GetComponent<Renderer> ();
    _currentSpeed = speed;
  }

  public void Fire (SupportPower fireSupportPower, Tank fireTank, Tank targetTank, Randoom random, Fixed delay)
  {
    _fireTank = fireTank;
    _fireSupportPower = fireSupportPower;
    ColorRenderers (fireTank);
    _delay = delay;

    // For a unit value u, the multiplier is 1 + (u - 0.25) × 0.5, ranging from 0.875 to 1.375.
    _currentSpeed *= (Fixed)(1.0 + (random.NextUnit ("HailfireMissile:Fire:speed") - 0.25f) * .5f);
    _randomTurnSpeed = (Fixed)(1.0 + random.NextUnit ("HailfireMissile:Fire:turnspeed") * 2f);
    // Offset size is an integer from Next(8, 32) divided by 4, e.g. 20 gives 5, with a random
    // sign.
    Fixed offsetValueX = (Fixed)(random.Next (8, 32, "HailfireMissile:Fire:offsetx") / 4.0 * (random.NextUnit ("HailfireMissile:Fire:offsetx") > .5f ? -1 : 1));
    Fixed offsetValueZ = (Fixed)(random.Next (8, 32, "HailfireMissile:Fire:offsetz") / 4.0 * (random.NextUnit ("HailfireMissile:Fire:offsetz") > .5f ? -1 : 1));

    _directionOffset = fireTank.right * offsetValueX + fireTank.forward * offsetValueZ;
    // Adds a random upward push of Next(50, 150) divided by 10.
    _directionOffset += new Fixed3 (Fixed.Zero, (Fixed)(random.Next (50, 150, "HailfireMissile:Fire:dirOffset") / 10.0), Fixed.Zero);

    _targetTank = targetTank;
  }

  public override void FixedTick ()
  {
    base.FixedTick ();
    if (_delay > Fixed.Zero) {
      _delay -= Game.FixedTickTime;
      if (_delay <= Fixed.Zero) {
        _fireTank.DoFireAnim ();
        gameObject.SetActive (true);
        pct.Fire ();
        if (OptionsPanel.EnableSFX) {
          DDAudio.PlayEffect (launchSFX, transform.position);
        }
      }
    } else {
      // After the target dies or is gone, the missile flies to its last position and explodes
      // itself within 1 unit of it.
      if (null != _targetTank && !_targetTank.dead) {
        _targetPosition = _targetTank.position;
      } else if (Fixed3.Distance (position, _targetPosition) < Fixed.One) {
        StopMissile (true);
      }

      Fixed3 targetDirection = (_targetPosition - position).normalized;
      Fixed3 finalDirection = (targetDirection + _directionOffset).normalized;
      // Full speed when aligned with the target (dot 1), down to max(1, speed - 10) at dot 0. For
      // example, speed 20 at dot 0.5 moves 15 units per second.
      Fixed delta = Fixed.Lerp (Fixed.Max (Fixed.One, _currentSpeed - new Fixed (10)), _currentSpeed, Fixed3.Dot (finalDirection, targetDirection));
      position += finalDirection * delta * Game.FixedTickTime;
      
      // Each tick the offset shrinks by a fraction of tick time × turn speed, curving the missile
      // onto the direct path.
      _directionOffset = Fixed3.Lerp (_directionOffset, Fixed3.zero, Game.FixedTickTime * _randomTurnSpeed);
      forward = velocity.normalized;
    }
  }

  public void StopMissile (bool self = false)
  {
    // _exploded makes this one-shot. self is true only for the missile's own arrival, which plays
    // the impact effects here.
    if (!_exploded) {
      if(self){
        _fireSupportPower.StartParticles (position, Vector2.zero);
        _fireSupportPower.PlayHitSFX (transform.position);
        _fireSupportPower.PlayFireSFX (transform.position);
      }
      _exploded = true;
      ParticleSystem.EmissionModule smokeTrailEmission = smokeTrail.emission;
      smokeTrailEmission.rateOverTime = 0f;
      
      ParticleSystem.EmissionModule rocketFireEmission = rocketFire.emission;
      ParticleSystem.Burst[] burst = new ParticleSystem.Burst[rocketFireEmission.burstCount];
      rocketFireEmission.GetBursts (burst);
      burst [0].minCount = 0;
      burst [0].maxCount = 0;
      rocketFireEmission.SetBursts (burst);

      // The trail is reparented before the missile is destroyed, so it outlives it for one more
      // particle duration.
      Destroy (smokeTrail.gameObject, smokeTrail.main.duration);
      smokeTrail.transform.parent = transform.parent;

      Destroy (gameObject);
    }
  }
}
