/*
 * A rolling projectile fired by a tank. It bounces off the rectangular arena wall and off building
 * and rock obstacles, and it loses speed at each bounce while its child mesh hops and rolls. Fire
 * sets the owner colour, the team particles and the heading. Each FixedTick resolves wall contact,
 * then sweeps the step against obstacles that still have hits, moves on the ground plane and
 * animates the mesh. Hits on shielded tanks and on solid obstacles also turn it along the contact
 * normal, and destruction hands the final position to the SupportPower for particles and sound.
 */
using UnityEngine;
using JaldaFen;

public class Cannonball : SupportPowerItem
{
  public Fixed speed;
  public Fixed decel;
  public GameObject blueParticles;
  public GameObject redParticles;
  public GameObject navalMine;

  /// <summary>
  /// Heading on the ground plane; its y component is applied to world z.
  /// </summary>
  Fixed2 _direction;
  SupportPower _supportPower;
  Fixed _rollRot = Fixed.Zero;
  /// <summary>
  /// Vertical hop velocity; it moves only the navalMine mesh, never position.
  /// </summary>
  Fixed _directionY = Fixed.Zero;
  Fixed _currentSpeed;

  protected override void Awake(){
    base.Awake ();
    SetExtentsFromCollider (GetComponent<Collider>());
    _currentSpeed = speed;
  }

  public void Fire (SupportPower supportPower, Tank fireTank, Fixed2 direction)
  {
    fireTank.DoFireAnim();
    ColorRenderers (fireTank);
    _supportPower = supportPower;
    if (fireTank.playerOwned) {
      if (null != blueParticles) {
        blueParticles.SetActive (true);
      }
    } else if (null != redParticles) {
      redParticles.SetActive (true);
    }
    _direction = direction;
  }
  
  public override void FixedTick ()
  {
    base.FixedTick ();
    Fixed2 boundsBL = WallBoundary.WALL_BL;
    Fixed2 boundsTR = WallBoundary.WALL_TR;

    Fixed2 cur_size_min = (positionXZ) - radius;
    Fixed2 cur_size_max = (positionXZ) + radius;

    // The else-if chain handles at most one wall per tick. Each test also requires motion toward
    // that wall, so a ball still overlapping after reflecting is not reflected back. The ball is
    // clamped to exactly radius inside the wall.
    if (cur_size_min.x <= boundsBL.x && _direction.x < Fixed.Zero) {
      position = new Fixed3(boundsBL.x + radius, position.y, position.z);
      _direction = Fixed2.Reflect(_direction, Fixed2.right);
      _currentSpeed -= decel;
    }
    else if (cur_size_max.x >= boundsTR.x && _direction.x > Fixed.Zero) {
      position = new Fixed3(boundsTR.x - radius, position.y, position.z);
      _direction = Fixed2.Reflect(_direction, Fixed2.left);
      _currentSpeed -= decel;
    }
    else if(cur_size_min.y <= boundsBL.y && _direction.y < Fixed.Zero){
      position = new Fixed3 (position.x, position.y, boundsBL.y + radius);
      _direction = Fixed2.Reflect (_direction, Fixed2.up);
      _currentSpeed -= decel;
    } else if (cur_size_max.y >= boundsTR.y && _direction.y > Fixed.Zero) {
      position = new Fixed3 (position.x, position.y, boundsTR.y - radius);
      _direction = Fixed2.Reflect (_direction, Fixed2.down);
      _currentSpeed -= decel;
    }
    // Speed never reaches zero: with speed 10 and decel 4, bounces go 10, 6, 2, then -2, which is
    // replaced by 4.
    if (Fixed.Zero >= _currentSpeed) {
      _currentSpeed = decel;
    }
    Fixed3 step = new Fixed3 (_direction.x, _directionY, _direction.y) * _currentSpeed * Game.FixedTickTime;

    for (int i = 0; i < ObstacleManager.Obstacles.Count; i++) {
      Obstacle obs = ObstacleManager.Obstacles [i];
      // Every intersected obstacle with hits left is reported to ParticleHit, but only buildings
      // and rocks deflect. The step is rebuilt after a reflection, so later obstacles in the loop
      // are tested against the new path.
      if (obs.hits > 0) {
        Fixed3 closestPoint;
        Fixed3 normal;
        if (FixedPhysics.SphereIntersectsStaticSphere (position, radius, step, obs.position, obs.radius, out closestPoint, out normal)) {
          _supportPower.ParticleHit (obs, step.xz);
          if (obs.obstacleType == Obstacle.ObstacleType.Building || obs.obstacleType == Obstacle.ObstacleType.Rocks) {
            Fixed2 normal2 = new Fixed2 (normal.x, normal.z).normalized;
            position = closestPoint;
          
            _direction = Fixed2.Reflect (_direction, normal2);
            step = new Fixed3 (_direction.x, _directionY, _direction.y) * _currentSpeed * Game.FixedTickTime;
          }
        }
      }
    }
      
    // The y part of step is dropped here and used only for the mesh below.
    position += new Fixed3 (step.x, Fixed.Zero, step.z);

    navalMine.transform.localPosition += new Vector3 (0, (float)step.y, 0);
   
    // Arc length over radius gives the roll in radians, converted to degrees and halved; the total
    // keeps growing without wrapping.
    _rollRot += step.magnitude / radius * Fixed.Rad2Deg / Fixed.Two;

    navalMine.transform.forward = new Fixed3(step.x, Fixed.Zero, step.z).normalized;
    navalMine.transform.localRotation *= FixedQuat.Euler (new Fixed3 (_rollRot, Fixed.Zero, Fixed.Zero));
    

    // Vertical velocity falls by 2 per second. When the mesh touches down, a new upward speed of
    // (r + 1) × 0.3 is scaled by current over initial speed. For example, r = 0.5 at half speed
    // gives 0.45 × 0.5 = 0.225, so hops shrink as the ball slows.
    _directionY -= (Fixed)2 * Game.FixedTickTime;
    if (Fixed.Zero >= (Fixed)navalMine.transform.localPosition.y - radius) {
      _directionY = (((Fixed)Game.Instance.CurrentMatch.random.NextDouble ("Cannonball.FixedTick") + Fixed.One) * (Fixed)0.3M) * (_currentSpeed / speed);
    }
  }

  /// <summary>
  /// Only shielded tanks deflect the ball. It snaps to the contact point at height zero and takes
  /// the contact normal's XZ as its new heading rather than a reflection, losing decel.
  /// </summary>
  public override void OnTankHit (Tank tank)
  {
    base.OnTankHit (tank);
    if (tank.shielded) {
      Fixed3 normal = Fixed3.zero;
      Fixed3 closestPoint = Fixed3.zero;
      if (FixedPhysics.SphereIntersectsStaticSphere (position, radius, velocity, tank.position, tank.radius, out closestPoint, out normal)) {
        closestPoint.y = Fixed.Zero;
        position = closestPoint;
        _direction = normal.xz;
        _currentSpeed -= decel;
      }
    }
  }

  public override void OnObstacleHit (Obstacle obstacle)
  {
    base.OnObstacleHit (obstacle);
    // Same deflection as for shielded tanks, applied to any obstacle that is not PassThrough.
    if (!obstacle.PassThrough) {
      Fixed3 normal = Fixed3.zero;
      Fixed3 closestPoint = Fixed3.zero;
      if (FixedPhysics.SphereIntersectsStaticSphere (position, radius, velocity, obstacle.position, obstacle.radius, out closestPoint, out normal)) {
        closestPoint.y = Fixed.Zero;
        position = closestPoint;
        _direction = normal.xz;
        _currentSpeed -= decel;
      }
    }
  }

  public void OnDestroy ()
  {
    // Explosion particles start at the final position with no direction.
    _supportPower.StartParticles(position, Vector2.zero);
    _supportPower.PlayFireSFX(this.transform.position);
  }
}
