/*
 * A delayed laser shot. Fire plays the tank's fire animation and spawns a charge effect on the
 * barrel, blue for the player and red otherwise. When the delay expires, FixedTick starts the beam
 * particles and a collision test from the tank position, and schedules both and itself for
 * destruction after 2.5 seconds. While the test exists, the beam's particle start speed follows
 * the distance the test has travelled.
 */
using UnityEngine;
using JaldaFen;

public class Laser : SupportPowerItem
{
  public ParticleSystem blueLaserChargeParticles;
  public ParticleSystem redLaserChargeParticles;

  SupportPower _supportPower;
  Tank _tank;
  Fixed2 _direction;
  Renderer _renderer;
  Fixed _delay;
  ParticleSystem _particleSystem;
  ParticleCollisionTest _pct;
  Vector3 _firePosition;

  protected override void Awake ()
  {
    base.Awake ();
    _renderer = GetComponent<Renderer> ();
  }

  public void Fire (SupportPower supportPower, Tank tank, Fixed2 direction, Fixed delay)
  {
    tank.DoFireAnim();
    _supportPower = supportPower;
    _tank = tank;
    _direction = direction;
    _delay = delay;
    ParticleSystem pSystem = GameObject.Instantiate (tank.playerOwned ? blueLaserChargeParticles : redLaserChargeParticles);
    pSystem.transform.parent = tank.barrelLocTransform;
    pSystem.transform.localPosition = Vector3.zero;
    // The charge effect removes itself after one duration of its main module.
    Destroy (pSystem.gameObject, pSystem.main.duration);
  }

  public override void FixedTick ()
  {
    base.FixedTick ();
    if (_delay > Fixed.Zero) {
      _delay -= Game.FixedTickTime;
      if (_delay <= Fixed.Zero) {
        _firePosition = _tank.transform.position;
        _particleSystem = _supportPower.StartParticles (_tank.position, _direction);
        _supportPower.PlayFireSFX (_tank.transform.position);
        _pct = _supportPower._NewParticleCollisionTest (_supportPower, _tank.position, _direction);
        _pct.Fire ();
        Destroy (_pct.gameObject, 2.5f);
        Destroy (_particleSystem.gameObject, 2.5f);
        Destroy (this.gameObject, 2.5f);
      }
    }
    if (null != _pct && null != _pct.gameObject && null != _particleSystem) {
      ParticleSystem.MainModule main = _particleSystem.main;
      ParticleSystem.MinMaxCurve curve = main.startSpeed;
      // Speed is four times the distance travelled, capped at 150; a test 10 units away gives 40,
      // and the cap is reached at 37.5.
      curve.constant = Mathf.Min (150f, Vector3.Distance (_firePosition, _pct.transform.position) * 4f);
      main.startSpeed = curve;
    }
  }
}
