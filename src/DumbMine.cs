/*
 * Slides a mine from start_position to target_position over 0.25 seconds with a quadratic ease-out
 * on each axis, then snaps it to the target and tells the parent SupportPower.
 * SetParentSupportPower must run before the move ends.
 */
using UnityEngine;
using JaldaFen;

public class DumbMine : SupportPowerItem
{
  static readonly decimal _duration = 0.25M;

  public Fixed3 start_position;
  public Fixed3 target_position;
  public ParticleCollisionTest explosionParticleCollisionTest;

  Fixed _time;
  SupportPower _supportPower;

  public void SetParentSupportPower(SupportPower supportPower)
  {
    _supportPower = supportPower;
  }

  public override void FixedTick ()
  {
    base.FixedTick ();
    if (_time < _duration) {
      position = new Fixed3 (FixedTween.Interpolate (FixedTweenType.QuadraticOut, start_position.x, target_position.x, _time, _duration),
                   FixedTween.Interpolate (FixedTweenType.QuadraticOut, start_position.y, target_position.y, _time, _duration),
       FixedTween.Interpolate (FixedTweenType.QuadraticOut, start_position.z, target_position.z, _time, _duration));
      _time += Game.FixedTickTime;
      // Once _time reaches _duration the outer test fails, so ItemFinishedMoving is called a
      // single time.
      if (_time >= _duration) {
        position = target_position;
        _supportPower.ItemFinishedMoving ();
      }
    }
  }
}
