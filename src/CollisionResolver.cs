/*
 * Runs one fixed-point collision pass per simulation step for tanks in an arena and applies its
 * gameplay effects. Resolve sorts the tanks by squared direction magnitude and handles the largest
 * first: each live tank is bounced off the arena boundary, then swept against other tanks and
 * obstacles. Only the nearest hit per tank is applied, picked from the shared _collisions list.
 * Obstacle-versus-obstacle contacts, registered particle tests, item drops and power-ups follow,
 * in that order. Each tank's interactions collection stops the same pair from colliding again on
 * every step while it stays in contact. Static wrappers reach the single scene component through a
 * lazy FindObjectOfType lookup.
 */
using System;
using System.Collections.Generic;
using JaldaFen;
using UnityEngine;

public partial class CollisionResolver : MonoBehaviour
{
    #region Private Variables
    /// <summary>
    /// Cached scene instance, filled on first use by _Instance.
    /// </summary>
    private static CollisionResolver __instance = null;

    /// <summary>
    /// One candidate contact from the swept sphere test. CompareTo orders by distance, so List.Sort
    /// places the nearest candidate at index 0. Both places in this class that construct one pass
    /// false for isStatic.
    /// </summary>
    private class jFizCollision : IComparable<jFizCollision>
    {
        public FixedObject fixedObject;
        public ObjectType objectType;
        public bool isStatic;
        /// <summary>
        /// Holds a squared distance, as produced by _GetSphereObjectCollision; it is only ever
        /// compared, never used as a length.
        /// </summary>
        public Fixed distance;
        public Fixed3 reflectionNormal;
        /// <summary>
        /// Contact position of the moving sphere; the collide methods snap the tank to it.
        /// </summary>
        public Fixed3 adjustedPosition;

        public jFizCollision(FixedObject o, ObjectType ot, bool s, Fixed d, Fixed3 rn, Fixed3 p)
        {
            fixedObject = o;
            objectType = ot;
            isStatic = s;
            distance = d;
            reflectionNormal = rn;
            adjustedPosition = p;
        }

        public int CompareTo(jFizCollision other)
        {
            // Ascending order by squared distance. List.Sort is unstable, so candidates with equal
            // distance come out in no guaranteed order.
            return distance.CompareTo(other.distance);
        }
    }

    private partial class DebugPosition
    {
        #region Private Variables
        private string description;
        private float timer;
        private Vector3 objectPos, objectDir, objectVel;
        #endregion

        /// <summary>
        /// Snapshots a tank's world-space position, heading and velocity for arrow drawing. The 2D
        /// direction's x maps to world x and its y to world z. When the tank is moving, the unit
        /// heading is scaled to half its speed: a speed of 4 gives an arrow 2 long. The timer
        /// starts at 5 seconds.
        /// </summary>
        public DebugPosition(Tank tank, int index)
        {
            this.description = "[" + index + "] " + tank.name;
            // position is in the parent's local space; TransformPoint converts it to world space
            // for drawing.
            this.objectPos = tank.transform.parent.TransformPoint(tank.position);
            var velocity = (Vector3)tank.velocity;
            var direction = new Vector3((float)tank.direction.x, 0f, (float)tank.direction.y).normalized;
            if (Fixed.Zero < tank.velocity.sqrMagnitude)
                direction *= velocity.magnitude * 0.5f;
            this.objectDir = tank.transform.parent.TransformVector(direction);
            this.objectVel = tank.transform.parent.TransformVector(velocity);
            timer = 5f;
        }

        /// <summary>
        /// Draws magenta heading and yellow velocity arrows while moving, or only a cyan heading
        /// when stationary. The timer counts down by frame time whether or not drawing happens. The
        /// return value stays true until 5 seconds have elapsed, so a caller can drop entries once
        /// it returns false.
        /// </summary>
        public bool Tick(bool draw)
        {
            if (draw)
            {
                if (0f < this.objectVel.sqrMagnitude)
                {
                    DebugExtension.DrawArrow(objectPos, objectDir, Color.magenta);
                    DebugExtension.DrawArrow(objectPos, objectVel, Color.yellow);
                }
                else
                {
                    DebugExtension.DrawArrow(objectPos, objectDir, Color.cyan);
                }
            }

            this.timer -= Time.deltaTime;

            return 0f < timer;
        }
    }

    private partial class DebugCollision
    {
        #region Private Variables
        private string description;
        private Quaternion objectRot;
        private FixedObject.ExtentsShape objectShape;
        private Quaternion otherRot;
        private FixedObject.ExtentsShape otherShape;
        private float timer;
        private Vector3 objectPos, objectDir, objectLastPos, objectExtents, adjustedPos, adjustedDir, otherPos, otherDir, otherExtents;
        #endregion

        /// <summary>
        /// Snapshots both objects at a tank contact, all in world space. The moving object's last
        /// position is drawn grey, its current position red and its adjusted contact position
        /// green; the other object is drawn blue. Each entry lives 5 seconds, counted down in Tick.
        /// </summary>
        public DebugCollision(FixedObject objA, FixedObject objB, Fixed3 adjustedObjPos, Fixed3 adjustedObjDir, int index)
        {
            this.description = "[" + index + "] " + objA.name + " > " + objB.name;
            this.objectPos = objA.transform.parent.TransformPoint(objA.position);
            this.objectLastPos = objA.transform.parent.TransformPoint(objA.lastPosition);
            this.objectDir = objA.transform.parent.TransformDirection(objA.velocity.normalized);
            this.objectRot = objA.rotation;
            this.objectExtents = objA.transform.parent.TransformVector(objA.extents);
            this.objectShape = objA.extentsShape;
            this.adjustedPos = objA.transform.parent.TransformPoint(adjustedObjPos);
            this.adjustedDir = adjustedObjDir.normalized;
            this.otherPos = objB.transform.parent.TransformPoint(objB.position);
            this.otherDir = objB.transform.parent.TransformDirection(objB.velocity.normalized);
            this.otherRot = objB.rotation;
            this.otherExtents = objB.transform.parent.TransformVector(objB.extents);
            this.otherShape = objB.extentsShape;
            timer = 5f;
        }

        public bool Tick(bool draw)
        {
            if (draw)
            {
                // The largest extent component is used as the sphere or cylinder radius and as the
                // ray offset. For extents (1, 0.5, 2) this gives 2.
                var maxD = Math.Max(Math.Max(this.objectExtents.x, this.objectExtents.y), this.objectExtents.z);
                // Sphere and any unlisted shape share the default branch.
                switch (objectShape)
                {
                    case FixedObject.ExtentsShape.Sphere:
                    default:
                        Gizmos.color = Color.grey;
                        Gizmos.DrawWireSphere(this.objectLastPos, maxD);
                        Gizmos.color = Color.red;
                        Gizmos.DrawWireSphere(this.objectPos, maxD);
                        // The ray starts on the sphere's surface in the direction of motion
                        // instead of at its centre.
                        Gizmos.DrawRay(this.objectPos + (this.objectDir * maxD), this.objectDir);
                        Gizmos.color = Color.green;
                        Gizmos.DrawWireSphere(this.adjustedPos, maxD);
                        Gizmos.DrawRay(this.adjustedPos + (this.adjustedDir * maxD), this.adjustedDir);
                        break;
                    case FixedObject.ExtentsShape.Cylinder:
                        // A cylinder is drawn as a vertical segment from y-extent below the centre
                        // to y-extent above it. A centre at y 3 with extent 0.5 spans 2.5 to 3.5.
                        var maxH = this.objectExtents.y;
                        Vector3 p, p1;
                        p = this.objectLastPos;
                        p.y -= maxH;
                        p1 = this.objectLastPos;
                        p1.y += maxH;
                        DebugExtension.DrawCylinder(p, p1, Color.grey, maxD);
                        p = this.objectPos;
                        p.y -= maxH;
                        p1 = this.objectPos;
                        p1.y += maxH;
                        DebugExtension.DrawCylinder(p, p1, Color.red, maxD);
                        Gizmos.DrawRay(this.objectPos + (this.objectDir * maxD), this.objectDir);
                        p = this.adjustedPos;
                        p.y -= maxH;
                        p1 = this.adjustedPos;
                        p1.y += maxH;
                        DebugExtension.DrawCylinder(p, p1, Color.green, maxD);
                        Gizmos.DrawRay(this.adjustedPos + (this.adjustedDir * maxD), this.adjustedDir);
                        break;
                    case FixedObject.ExtentsShape.AABB:
                        // A box is drawn as a cube of size extents*2 at the origin, under a
                        // translate-then-rotate matrix. The matrix is reset to identity after each
                        // cube so the following rays and spheres are not transformed. The adjusted
                        // box reuses the object's own rotation.
                        var p_m = Matrix4x4.Translate(this.objectLastPos) * Matrix4x4.Rotate(this.objectRot);
                        Gizmos.color = Color.grey;
                        Gizmos.matrix = p_m;
                        Gizmos.DrawWireCube(Vector3.zero, this.objectExtents * 2f);
                        Gizmos.matrix = Matrix4x4.identity;
                        p_m = Matrix4x4.Translate(this.objectPos) * Matrix4x4.Rotate(this.objectRot);
                        Gizmos.color = Color.red;
                        Gizmos.matrix = p_m;
                        Gizmos.DrawWireCube(Vector3.zero, this.objectExtents * 2f);
                        Gizmos.matrix = Matrix4x4.identity;
                        Gizmos.DrawRay(this.objectPos + (this.objectDir * maxD), this.objectDir);
                        Gizmos.color = Color.green;
                        Gizmos.matrix = Matrix4x4.Translate(this.adjustedPos) * Matrix4x4.Rotate(this.objectRot);
                        Gizmos.DrawWireCube(Vector3.zero, this.objectExtents * 2f);
                        Gizmos.matrix = Matrix4x4.identity;
                        Gizmos.DrawRay(this.adjustedPos + (this.adjustedDir * maxD), this.adjustedDir);
                        break;
                }

                // The other object is drawn only at its current position, with the same radius
                // rule as above.
                maxD = Math.Max(Math.Max(this.otherExtents.x, this.otherExtents.y), this.otherExtents.z);
                switch (otherShape)
                {
                    case FixedObject.ExtentsShape.Sphere:
                    default:
                        Gizmos.color = Color.blue;
                        Gizmos.DrawWireSphere(this.otherPos, maxD);
                        break;
                    case FixedObject.ExtentsShape.Cylinder:
                        var maxH = this.otherExtents.y;
                        Vector3 p, p1;
                        p = this.otherPos;
                        p.y -= maxH;
                        p1 = this.otherPos;
                        p1.y += maxH;
                        DebugExtension.DrawCylinder(p, p1, Color.blue, maxD);
                        break;
                    case FixedObject.ExtentsShape.AABB:
                        Gizmos.color = Color.blue;
                        Gizmos.matrix = Matrix4x4.Translate(this.otherPos) * Matrix4x4.Rotate(otherRot);
                        Gizmos.DrawWireCube(Vector3.zero, this.otherExtents * 2f);
                        Gizmos.matrix = Matrix4x4.identity;
                        break;
                }
            }

            this.timer -= Time.deltaTime;

            return 0f < timer;
        }
    }
    #endregion

    /// <summary>
    /// Category stored on each candidate contact. _ResolveTankCollisions dispatches only Tank and
    /// Obstacle; any other value reaches its empty default case.
    /// </summary>
    public enum ObjectType
    {
        Tank,
        Obstacle,
        Wall,
        Item
    }

    #region Public Variables
    [Space]
    [Header("Debug")]
    public bool ShowCollisionDebug = true;
    public bool ShowMovementDebug = true;
    public bool PauseCollisionDebug;
    [Space]
    [Header("Particles")]
    public GameObject wallCollisionParticle;
    public GameObject tankHitParticle;
    public GameObject criticalTankHitParticle;
    #endregion

    #region Private Variables
    /// <summary>
    /// Scratch list reused for every tank. It is cleared at the start of _ResolveTankCollisions,
    /// filled by both find methods, then sorted in _ResolveCollisions.
    /// </summary>
    private List<jFizCollision> _collisions = new List<jFizCollision>();
    private List<DebugPosition> _debugPositions = new List<DebugPosition>();
    private List<DebugCollision> _debugCollisions = new List<DebugCollision>();
    private int _debugIndex = 0;
    private double _debugTimer;

    /// <summary>
    /// Particle tests registered through AddParticleTest. Each one is ticked once per Resolve.
    /// </summary>
    private List<ParticleCollisionTest> _particleCollisionTests = new List<ParticleCollisionTest>();
    #endregion

    #region Properties
    /// <summary>
    /// Unity's overloaded null check treats a destroyed cached component as null, which triggers a
    /// fresh lookup. If no component exists, this returns null. Resolve, AddParticleTest and
    /// ParticleCollisionsTests use the result directly, while RemoveParticleTest and
    /// TestObstructionAtPosition check it first.
    /// </summary>
    private static CollisionResolver _Instance
    {
        get
        {
            if (null == __instance)
                __instance = FindObjectOfType<CollisionResolver>();
            return __instance;
        }
    }

    /// <summary>
    /// Exposes the live list itself, so callers see and affect registrations directly.
    /// </summary>
    public static List<ParticleCollisionTest> ParticleCollisionsTests => _Instance._particleCollisionTests;
    #endregion

    /// <summary>
    /// index is passed through to damage calls and debug labels.
    /// </summary>
    public static void Resolve(Tank[] tanks, Randoom random, int index)
    {
        _Instance._Resolve(tanks, random, index);
    }

    /// <summary>
    /// The tanks are copied into srt, so the caller's array order is left unchanged; the
    /// tank-to-tank search still receives the original array.
    /// </summary>
    private void _Resolve(Tank[] tanks, Randoom random, int index)
    {
        var srt = new Tank[tanks.Length];
        var key = new Fixed[tanks.Length];
        for (int i = 0; i < key.Length; i++)
        {
            var tank = tanks[i];
            srt[i] = tank;
            key[i] = tank.direction.sqrMagnitude;
        }
        // Array.Sort(keys, items) sorts keys ascending and rearranges srt to match. The reverse
        // loop then visits the tank with the largest direction first: squared magnitudes 9, 1 and
        // 4 are visited as 9, 4, 1. This order matters because a collision also rewrites the other
        // tank's direction and interactions before that tank gets its own turn.
        Array.Sort(key, srt);
        for (int i = srt.Length - 1; 0 <= i; i--)
        {
            var tank = srt[i];
            // Dead tanks get no wall or collision handling, although they still appear as sweep
            // targets until _FindTankCollisions filters them.
            if (!tank.dead)
            {
                _ResolveWallCollisions(tank, random, index);
                _ResolveTankCollisions(tank, tanks, random, index);
            }
        }

        // These phases run after every tank has moved and bounced, so they see the final positions
        // of this step.
        _ResolveObstacles(ObstacleManager.Obstacles, index);

        _ResolveParticles(tanks, _particleCollisionTests, random, index);
        
        _ResolveItemDrops(tanks, ItemDropManager.ItemDrops);
    }

    /// <summary>
    /// Treats the tank as a square of half-size radius against the arena rectangle bl..tr, with
    /// positionXZ's y standing for world z. An axis counts as hit only when the tank extends past a
    /// boundary and is moving toward it, so a tank already heading away is not reflected again. The
    /// two axes are checked separately, so a corner hit reflects both.
    /// </summary>
    private void _ResolveWallCollisions(Tank tank, Randoom random, int index)
    {
        var exts = tank.radius;
        var bl = WallBoundary.WALL_BL;
        var tr = WallBoundary.WALL_TR;
        var hasCol = false;
        // Bounds come from the position before any snapping, so the y-axis test is unaffected by
        // an x snap. last_direction keeps the pre-reflection heading for the rotation force.
        var last_position = tank.positionXZ;
        var min = last_position - exts;
        var max = last_position + exts;
        var last_direction = tank.direction;
        var reflect = Vector2.zero;
        if (min.x < bl.x && tank.direction.x < 0)
        {
            // flip x
            var pos = tank.position;
            // The tank is snapped so its edge touches the wall. With bl.x -10 and radius 1, a tank
            // at x -9.5 moving with x -3 has min.x -10.5, so it is moved to -9 and its x direction
            // is mirrored away from the wall.
            tank.SetPosition(new Fixed3(bl.x + exts, pos.y, pos.z), true);
            tank.SetDirection(Fixed2.Reflect(tank.direction, Fixed2.right));
            // reflect records which side was hit as -1 or +1 per axis. _WallCollideFX uses it to
            // offset the particle toward that wall.
            reflect.x = -1f;
            hasCol = true;
        }
        else if (tr.x < max.x && 0 < tank.direction.x)
        {
            // flip x
            var pos = tank.position;
            tank.SetPosition(new Fixed3(tr.x - exts, pos.y, pos.z), true);
            tank.SetDirection(Fixed2.Reflect(tank.direction, Fixed2.left));
            reflect.x = 1f;
            hasCol = true;
        }
        if (min.y < bl.y && tank.direction.y < 0)
        {
            // flip y
            var pos = tank.position;
            tank.SetPosition(new Fixed3(pos.x, pos.y, bl.y + exts), true);
            tank.SetDirection(Fixed2.Reflect(tank.direction, Fixed2.up));
            reflect.y = -1f;
            hasCol = true;
        }
        else if (tr.y < max.y && 0 < tank.direction.y)
        {
            // flip y
            var pos = tank.position;
            tank.SetPosition(new Fixed3(pos.x, pos.y, tr.y - exts), true);
            tank.SetDirection(Fixed2.Reflect(tank.direction, Fixed2.down));
            reflect.y = 1f;
            hasCol = true;
        }
        // The response runs once even if both axes were hit.
        if (hasCol)
        {
            tank.power = Fixed.Two;
            tank.HitWall();
            tank.Knock(tank.direction, (Fixed)jFiz.TankThings.WallBonkPower);
            _AddTankRotationForce(tank, last_direction, tank.direction);
            _WallCollideFX(tank, tank.direction, reflect, random);
        }
    }

    #region Collision Methods
    /// <summary>
    /// Sorts the shared list in place and returns its first entry. The parameters are not read.
    /// </summary>
    private jFizCollision _ResolveCollisions(Fixed3 spherePos, Fixed sphereRadius, Fixed3 sphereVelocity)
    {
        // Returns the nearest entry, or null when nothing was found, which means no collision this
        // step.
        _collisions.Sort();
        jFizCollision nearest = 0 < _collisions.Count ? _collisions[0] : null;

        return nearest;
    }

    /// <summary>
    /// Sweeps the sphere from lastPosition along velocity against all tanks and obstacles, then
    /// applies only the nearest contact. If a tank would hit something at squared distance 4 and an
    /// obstacle at 1, only the obstacle is handled this step.
    /// </summary>
    private void _ResolveTankCollisions(Tank tank, Tank[] tanks, Randoom random, int index)
    {
        _collisions.Clear();
        var spherePos = tank.lastPosition;
        var sphereRadius = tank.radius;
        var sphereVelocity = tank.velocity;
        _FindTankCollisions(tank, spherePos, sphereRadius, sphereVelocity, tanks, index);
        _FindObstacleCollisions(tank, spherePos, sphereRadius, sphereVelocity, ObstacleManager.Obstacles, index);
        jFizCollision nextCollision = _ResolveCollisions(spherePos, sphereRadius, sphereVelocity);

        // Handle nearest
        if (null != nextCollision)
        {
            switch (nextCollision.objectType)
            {
                case ObjectType.Tank:
                    _CollideTankWithTank(tank, nextCollision, random, index);
                    break;
                case ObjectType.Obstacle:
                    _CollideTankWithObstacle(tank, nextCollision, random, index);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Builds a candidate contact for one target, or returns null when there is no hit. Cylinder
    /// targets, and any other shape including AABB, are tested as circles of the target's radius:
    /// both centres are flattened to y = 0. Sphere targets use full 3D centres.
    /// </summary>
    private static jFizCollision _GetSphereObjectCollision(Fixed3 spherePos, Fixed sphereRadius, Fixed3 sphereVelocity, FixedObject fixedObject, ObjectType objectType)
    {
        switch (fixedObject.extentsShape)
        {
            case FixedObject.ExtentsShape.Cylinder:
            default:
                {
                    var Oa = spherePos;
                    Oa.y = Fixed.Zero;
                    var Ob = fixedObject.position;
                    Ob.y = Fixed.Zero;
                    // On a hit, FixedPhysics outputs the contact position and the reflection
                    // normal used by the collide methods.
                    if (FixedPhysics.SphereIntersectsStaticSphere(
                            Oa, sphereRadius, sphereVelocity,
                            Ob, fixedObject.radius,
                            out Fixed3 detection, out Fixed3 reflectionNormal))
                    {
                        // Distance is the squared distance from the start of the step to the contact
                        // position, not a true length. Only comparisons are made with it.
                        return new jFizCollision(fixedObject, objectType, false, (detection - Oa).sqrMagnitude, reflectionNormal, detection);
                    }
                }
                break;
            case FixedObject.ExtentsShape.Sphere:
                {
                    if (FixedPhysics.SphereIntersectsStaticSphere(
                            spherePos, sphereRadius, sphereVelocity,
                            fixedObject.position, fixedObject.radius,
                            out Fixed3 detection, out Fixed3 reflectionNormal))
                    {
                        // Same squared-distance measure as the cylinder branch, measured from the
                        // unflattened start.
                        return new jFizCollision(fixedObject, objectType, false, (detection - spherePos).sqrMagnitude, reflectionNormal, detection);
                    }
                }
                break;
        }
        return null;
    }

    /// <summary>
    /// Adds contacts with other tanks to _collisions. A tank listed in interactions is ignored
    /// while the sweep still hits it, and removed once the sweep misses it. This way a pair
    /// collides once per contact instead of on every overlapping step. For example, B is recorded
    /// on step n, skipped on step n+1 while still overlapping, and removed on step n+2 when clear.
    /// </summary>
    private void _FindTankCollisions(Tank tank, Fixed3 spherePos, Fixed sphereRadius, Fixed3 sphereVelocity, Tank[] tanks, int index)
    {
        if (!tank.dead)
        {
            var tankVelSqrMag = tank.velocity.sqrMagnitude;
            foreach (Tank t in tanks)
            {
                // && binds tighter than ||. A target is skipped when it is dead, when it is this
                // tank, or when both tanks are stationary; one moving tank is enough for a test.
                if (t.dead || t == tank || tankVelSqrMag <= Fixed.Zero && t.velocity.sqrMagnitude <= Fixed.Zero)
                    continue;
                var result = _GetSphereObjectCollision(spherePos, sphereRadius, sphereVelocity, t, ObjectType.Tank);
                if (null != result)
                {
                    if (!tank.interactions.Contains(t))
                    {
                        _collisions.Add(result);
                    }
                }
                else if (tank.interactions.Contains(t))
                {
                    tank.interactions.Remove(t);
                }
            }
        }
    }

    /// <summary>
    /// Applies the nearest tank-to-tank contact. The team factor applies only between tanks of the
    /// same owner: it is tankB's weapon modifier once tankB.supportPower has at least one hit,
    /// otherwise its team modifier; opposing tanks use 1. Both support powers are notified whatever
    /// the mode.
    /// </summary>
    private void _CollideTankWithTank(Tank tank, jFizCollision collision, Randoom random, int index)
    {
        _debugCollisions.Add(new DebugCollision(tank, collision.fixedObject, collision.adjustedPosition, collision.reflectionNormal, index));
        var tankB = collision.fixedObject as Tank;
        Fixed teamForceFactor = tank.playerOwned == tankB.playerOwned ? tankB.supportPower.hits >= 1 ? tankB.teamWeaponCollisionForceModifier : tankB.teamCollisionForceModifier : Fixed.One;
        tank.supportPower.HitObject(tankB.gameObject, random);
        tankB.supportPower.HitObject(tank.gameObject, random);
        // The contact normal is reduced to the horizontal plane and renormalised for 2D
        // reflection.
        var n = new Fixed2(collision.reflectionNormal.x, collision.reflectionNormal.z).normalized;
        if (!Game.MISSION_MODE)
        {
            var prevDirection = tank.direction;
            // A powered-up tank keeps its position and heading and records no interaction with
            // tankB. tankB still records tank below.
            if (!tank.tankPowerUp.activated)
            {
                tank.power = Fixed.Two;
                tank.SetPosition(collision.adjustedPosition, true);
                tank.SetDirection(Fixed2.Reflect(prevDirection, n));
                tank.Knock(tank.direction, (Fixed)jFiz.TankThings.TankBonkPower);
                _AddTankRotationForce(tank, prevDirection, tank.direction);
                tank.interactions.Add(tankB);
            }

            // Tank B
            tankB.power = Fixed.One;
            prevDirection = tankB.direction;
            // tankB is pushed opposite the normal using tank's speed after reflection. If tank's
            // direction has length 4, bounce is 0.5 and the factor is 1, tankB's new direction has
            // length 2.
            tankB.SetDirection((-n) * tank.direction.magnitude * tankB.bounce * teamForceFactor);
            tankB.Knock(tankB.direction, (Fixed)jFiz.TankThings.TankBonkPower * teamForceFactor);
            _AddTankRotationForce(tankB, prevDirection, tankB.direction);
            tankB.interactions.Add(tank);
        }

        // If Tank A is firing on Tank B allow Tank A to recover from Gravity Bump
        if (tank.playerOwned == tankB.playerOwned)
            tank.HitWall();

        // Damage and effects run in every mode; MISSION_MODE only disables the movement response
        // above.
        _TankCollideFX(tank, tankB, tank.direction, random, index);
    }

    /// <summary>
    /// Adds contacts with obstacles to _collisions. An obstacle is tested when it is a busy
    /// Building, even against a stationary tank, or when it has hits left and the tank is moving;
    /// everything else is skipped. It uses the same interactions rule as _FindTankCollisions.
    /// </summary>
    private void _FindObstacleCollisions(Tank tank, Fixed3 spherePos, Fixed sphereRadius, Fixed3 sphereVelocity, List<Obstacle> obstacles, int index)
    {
        if (!tank.dead)
        {
            var tankVelSqrMag = tank.velocity.sqrMagnitude;
            for (var i = 0; i < obstacles.Count; i++)
            {
                if ((obstacles[i].obstacleType != Obstacle.ObstacleType.Building
                    || !obstacles[i].IsBusy)
                    && (0 >= obstacles[i].hits || tankVelSqrMag <= Fixed.Zero))
                    continue;
                jFizCollision result = _GetSphereObjectCollision(spherePos, sphereRadius, sphereVelocity, obstacles[i], ObjectType.Obstacle);
                if (null != result)
                {
                    if (!tank.interactions.Contains(obstacles[i]))
                    {
                        _collisions.Add(result);
                    }
                }
                else if (tank.interactions.Contains(obstacles[i]))
                {
                    tank.interactions.Remove(obstacles[i]);
                }
            }
        }
    }

    /// <summary>
    /// A busy obstacle damages the tank and, if the tank survives, snaps it to the contact point.
    /// No interaction is recorded on that path, so the same obstacle can be reported again on the
    /// next step.
    /// </summary>
    private void _CollideTankWithObstacle(Tank tank, jFizCollision collision, Randoom random, int index)
    {
        var obstacle = collision.fixedObject as Obstacle;

        if (obstacle.IsBusy)
        {
            var damage = obstacle.GetCollideWithTankDamage(tank);
            tank.TakeDamage(obstacle, damage);
            if (!tank.dead) tank.SetPosition(collision.adjustedPosition, true);
            return;
        }
        // When the tank passes through, the debug entry shows the tank's own heading; otherwise it
        // shows the contact normal.
        _debugCollisions.Add(new DebugCollision(tank, obstacle, collision.adjustedPosition, obstacle.PassThrough || tank.tankPowerUp.activated ? new Fixed3(tank.direction.x, Fixed.Zero, tank.direction.y) : collision.reflectionNormal, index));
        tank.interactions.Add(obstacle);
        tank.supportPower.HitObject(obstacle.gameObject, random);
        Fixed2 vlc = tank.direction;
        Fixed2 prevDirection = vlc;
        // Solid contact: the tank snaps to the contact point and its heading is mirrored about the
        // normal. A pass-through obstacle or an active power-up keeps the heading unchanged.
        if (!obstacle.PassThrough && !tank.tankPowerUp.activated)
        {
            tank.SetPosition(collision.adjustedPosition, true);
            Fixed2 n = new Fixed2(collision.reflectionNormal.x, collision.reflectionNormal.z).normalized;
            vlc = Fixed2.Reflect(prevDirection, n);
            tank.HitWall();
        }
        // Direction (3, 0) against normal (-1, 0) reflects to (-3, 0); a bounceSpeed of 0.5 then
        // gives (-1.5, 0).
        vlc *= (Fixed)obstacle.bounceSpeed;
        // The effects, including the obstacle's damage, receive the final scaled direction before
        // it is applied to the tank.
        _ObstacleCollideFX(tank, obstacle, vlc);
        tank.power = Fixed.Two;
        tank.SetDirection(vlc);
        tank.Knock(tank.direction, (Fixed)jFiz.TankThings.ObstacleBonkPower);
        _AddTankRotationForce(tank, prevDirection, tank.direction);
    }

    #endregion

    #region Obstacle game logic
    /// <summary>
    /// Iterates over an array copy, so any change Destroy or TakeDamage makes to the manager's list
    /// does not disturb this pass. Only busy obstacles act as A. Each ordered pair is visited, so
    /// two busy obstacles are handled once from each side.
    /// </summary>
    private void _ResolveObstacles(List<Obstacle> obstacles, int index)
    {
        Obstacle[] buildings = obstacles.ToArray();
        foreach (Obstacle A in buildings)
        {
            if (!A.IsBusy) { continue; }

            foreach (Obstacle B in buildings)
            {
                if (A == B || B.hits <= 0 || !A.Intersects(B)) { continue; }

                if (A.obstacleType == Obstacle.ObstacleType.Building)
                {
                    if (A.HasCollisionPriority(B))
                    {
                        // The loser is destroyed with a direction pointing from itself toward the
                        // obstacle with priority.
                        B.Destroy(A, (A.positionXZ - B.positionXZ).normalized, 1);
                    }
                    else
                    {
                        A.Destroy(B, (B.positionXZ - A.positionXZ).normalized, 1);
                    }
                }
                else if (A.HasCollisionPriority(B))
                {
                    // A non-building busy obstacle only damages B, and only when it has priority;
                    // the direction points from A toward B.
                    B.TakeDamage(A, (B.positionXZ - A.positionXZ).normalized, 1);
                }
            }
        }
    }
    #endregion

    private void _ResolveParticles(Tank[] tanks, List<ParticleCollisionTest> particles, Randoom random, int index)
    {
        // Iterating backwards keeps unvisited indices valid if a test removes itself from this
        // list during its tick.
        for (int i = particles.Count - 1; 0 <= i; i--)
        {
            particles[i].FixedTick(tanks, random, index);
        }
    }

    /// <summary>
    /// Only living tanks collect. Null and already-collected drops are skipped, and every remaining
    /// drop a tank intersects is collected.
    /// </summary>
    private void _ResolveItemDrops(Tank[] tanks, ItemDrop[] itemDrops)
    {
        foreach (Tank tank in tanks)
        {
            if (tank.dead) { continue; }

            foreach (ItemDrop itemDrop in itemDrops)
            {
                if (null != itemDrop && !itemDrop.collected && tank.Intersects(itemDrop))
                {
                    itemDrop.CollectDrop(tank);
                }
            }

            // Air-dropped power-ups sit in world space; a tank whose circle covers one collects it.
            foreach (PowerUp powerUp in PowerUpSpawner.Instance.PowerUps)
            {
                // The power-up's world position is brought into the root's local space to match
                // positionXZ. The strict < means a power-up exactly radius away is not collected.
                Vector3 spot = Game.rootTransform.InverseTransformPoint(powerUp.transform.position);
                if (Fixed2.Distance(tank.positionXZ, (Fixed2)new Vector2(spot.x, spot.z)) < tank.radius)
                {
                    powerUp.CollectPickup(tank);
                }
            }
        }
    }

    #region Collision FX
    /// <summary>
    /// Only the tank owned by the player whose turn it is deals damage. If neither tank is that
    /// player's, nothing is damaged or pulsed, but particles and sounds still play. Damage is
    /// currentDamage times weakSpotDamageModifier on a critical hit, truncated to int: 10 with
    /// modifier 1.5 gives 15, or 10 without a critical. isPrimary records which tank attacked.
    /// </summary>
    private void _TankCollideFX(Tank primary, Tank secondary, Fixed2 direction, Randoom random, int index)
    {
        bool isPrimary = false,
            wasCritical = false,
            hitWall = false;
        if (primary.playerOwned == Game.Instance.CurrentMatch.playerTurn)
        {

            primary.Pulse(primary.tankPulseScale, new Fixed(0.25), 1);
            primary.Flash(Color.white, new Fixed(0.25), 1);
            if (secondary.playerOwned != primary.playerOwned
                || RulesPanel.FriendlyFire)
            {
                // Hit!
                var crit = secondary.TestWeakSpots((primary.positionXZ - secondary.positionXZ).normalized);
                var dmg = (int)(primary.currentDamage * (crit ? primary.weakSpotDamageModifier : Fixed.One));
                secondary.TakeDamage(primary, dmg, index, crit, primary.PreviouslyHitWall());
                isPrimary = true;
                wasCritical = crit;
                hitWall = primary.PreviouslyHitWall();

                secondary.Pulse(crit ? secondary.criticalPulseScale : secondary.tankPulseScale, new Fixed(0.25), 1);
                secondary.Flash(crit ? Color.yellow : Color.white, new Fixed(0.25), 1);
            }
            else
            {
                // Avoid friendly fire!
                secondary.Pulse(secondary.tankPulseScale, new Fixed(0.25), 1);
                secondary.Flash(Color.white, new Fixed(0.25), 1);
            }
        }
        else if (secondary.playerOwned == Game.Instance.CurrentMatch.playerTurn)
        {

            secondary.Pulse(secondary.tankPulseScale, new Fixed(0.25), 1);
            secondary.Flash(Color.white, new Fixed(0.25), 1);
            if (primary.playerOwned != secondary.playerOwned
                || RulesPanel.FriendlyFire)
            {
                // Hit!
                var crit = primary.TestWeakSpots((secondary.positionXZ - primary.positionXZ).normalized);
                var dmg = (int)(secondary.currentDamage * (crit ? secondary.weakSpotDamageModifier : Fixed.One));
                primary.TakeDamage(secondary, dmg, index, crit, secondary.PreviouslyHitWall());
                isPrimary = false;
                wasCritical = crit;
                hitWall = secondary.PreviouslyHitWall();

                primary.Pulse(crit ? primary.criticalPulseScale : primary.tankPulseScale, new Fixed(0.25), 1);
                primary.Flash(crit ? Color.yellow : Color.white, new Fixed(0.25), 1);
            }
            else
            {
                // Avoid friendly fire!
                primary.Pulse(primary.tankPulseScale, new Fixed(0.25), 1);
                primary.Flash(Color.white, new Fixed(0.25), 1);
            }
        }

        if (tankHitParticle != null)
        {
            // The particle spawns a quarter of the way from primary to secondary. Its start
            // rotation is the direction's angle plus 90 degrees, in radians, and the particle is
            // destroyed after three times its system's duration.
            var particle = Instantiate(wasCritical ? criticalTankHitParticle : tankHitParticle,
            primary.transform.position + (secondary.transform.position - primary.transform.position) / 4,
            Quaternion.identity);
            var main = particle.GetComponent<ParticleSystem>().main;
            var rot = main.startRotation;
            rot.constant = Mathf.Deg2Rad * (90 + Game.VecAngle(((Vector2)direction).normalized));
            main.startRotation = rot;
            Destroy(particle, particle.GetComponent<ParticleSystem>().main.duration * 3f);
        }

        {
            // When no damage branch ran, isPrimary stays false, so secondary is treated as the
            // attacker for sound selection.
            var primaryTank = isPrimary ? primary : secondary;
            var secondaryTank = isPrimary ? secondary : primary;
            // The trickshot line plays only when the victim survives, the attacker had hit a wall
            // earlier, it is the local player's turn and SFX are enabled.
            if (0 < secondaryTank.currentHealth && hitWall && Game.Instance.CurrentMatch.myTurn && OptionsPanel.EnableSFX)
            {
                // This is a primary DoodleTank (DDAudioSource) specific sound. Use JaldaFen.DDAudio.
                DDAudio.PlayEffect(primaryTank.trickshotVO, Vector3.zero);
            }
            // The critical sound is chosen by the victim's critialHit flag, not by this call's
            // crit result. Either sound plays at the midpoint between the tanks.
            if (secondaryTank.critialHit)
            {
                if (OptionsPanel.EnableSFX)
                {
                    // This is a primary DoodleTank (DDAudioSource) specific sound. Use JaldaFen.DDAudio.
                    DDAudio.PlayEffect(
                    primaryTank.crticalCollisionSFX,
                    Game.AdjustAudioPosition(((primary.transform.position + (secondary.transform.position - primary.transform.position) / 2))));
                }
            }
            else if (OptionsPanel.EnableSFX)
            {
                // This is a primary DoodleTank (DDAudioSource) specific sound. Use JaldaFen.DDAudio.
                DDAudio.PlayEffect(
                primaryTank.tankCollisionSFX,
                Game.AdjustAudioPosition(((primary.transform.position + (secondary.transform.position - primary.transform.position) / 2))));
            }
        }
    }

    /// <summary>
    /// position is the per-axis -1/+1 wall side from _ResolveWallCollisions. The particle is offset
    /// 0.8 radius toward that wall and faces along the new direction.
    /// </summary>
    private void _WallCollideFX(Tank tank, Fixed2 direction, Vector2 position, Randoom random)
    {
        if (tank.wallCollisionParticle != null)
        {
            float radius = (float)tank.radius;
            var p = tank.transform.position + new Vector3(position.x * radius * 0.8f, 0, position.y * radius * 0.8f);
            var particle = Instantiate(tank.wallCollisionParticle, Game.rootTransform.TransformPoint(p), Quaternion.identity);
            particle.transform.SetParent(Game.rootTransform, false);
            particle.transform.forward = Game.rootTransform.TransformDirection(new Vector3((float)direction.x, 0, (float)direction.y).normalized);
            Destroy(particle, particle.GetComponent<ParticleSystem>().main.duration * 3f);
        }

        // The clip index scales speed as a fraction of PowerMax over the clip range. Speed 5 with
        // PowerMax 10 and 9 clips gives round(0.5 × 8) = 4. The offset from random.Next(-2, 3) is
        // then added and the result clamped to 0..clipCount-1, so 10 becomes 8. The random draw
        // happens whether or not SFX is enabled, so the values consumed from random do not depend
        // on that option.
        int soundIndex = (int)Mathf.Round(((float)tank.direction.magnitude / jFiz.TankThings.PowerMax) * (tank.wallCollisionSFX.clipCount - 1));
        soundIndex = Mathf.Clamp(soundIndex + random.Next(-2, 3, "CollisionResolver:_WallCollideFX"), 0, tank.wallCollisionSFX.clipCount - 1);
        // This is a primary DoodleTank (DDAudioSource) specific sound. Use JaldaFen.DDAudio.
        if (OptionsPanel.EnableSFX)
        {
            DDAudio.PlayEffect(
            tank.wallCollisionSFX.GetClip(soundIndex),
            Game.AdjustAudioPosition(tank.gameTransform.position));
        }
    }

    /// <summary>
    /// Does nothing for an inactive obstacle. Otherwise the tank pulses and the obstacle takes 1
    /// damage along the tank's outgoing direction. A particle spawns a quarter of the way toward
    /// the obstacle and a sound plays at the midpoint.
    /// </summary>
    private void _ObstacleCollideFX(Tank tank, Obstacle obstacle, Fixed2 direction)
    {
        if (obstacle.gameObject.activeSelf)
        {
            tank.Pulse(tank.obstaclePulseScale, new Fixed(0.25), 1);
            obstacle.TakeDamage(tank, direction, Fixed.One);

            if (tankHitParticle != null)
            {
                var particle = GameObject.Instantiate(tankHitParticle, tank.gameTransform.position + (obstacle.gameTransform.position - tank.gameTransform.position) / 4, Quaternion.identity);
                var main = particle.GetComponent<ParticleSystem>().main;
                var rot = main.startRotation;
                rot.constant = Mathf.Deg2Rad * (90 + Game.VecAngle(((Vector2)direction).normalized));
                main.startRotation = rot;
                GameObject.Destroy(particle, particle.GetComponent<ParticleSystem>().main.duration * 3f);
            }
            // This is a primary DoodleTank (DDAudioSource) specific sound. Use JaldaFen.DDAudio.
            if (OptionsPanel.EnableSFX)
            {
                DDAudio.PlayEffect(
                tank.wallCollisionSFX,
                Game.AdjustAudioPosition(tank.gameTransform.position + (obstacle.gameTransform.position - tank.gameTransform.position) / 2));
            }
        }
    }

    /// <summary>
    /// The rotation force is the dot product of the unit old and new headings: 1 when unchanged, 0
    /// after a right-angle turn, and -1 when reversed, as when (1, 0) becomes (-1, 0).
    /// </summary>
    private void _AddTankRotationForce(Tank tank, Fixed2 direction, Fixed2 reflection)
    {
        Fixed dot = Fixed2.Dot(direction.normalized, reflection.normalized);
        tank.AddRotationForce(dot);
    }
    #endregion

    #region Particle Collisions
    public static void AddParticleTest(ParticleCollisionTest test)
    {
        _Instance._AddParticleTest(test);
    }

    private void _AddParticleTest(ParticleCollisionTest test)
    {
        // Duplicate registrations are ignored, so a test is ticked at most once per Resolve.
        if (!_particleCollisionTests.Contains(test))
        {
            _particleCollisionTests.Add(test);
        }
    }

    public static void RemoveParticleTest(ParticleCollisionTest test)
    {
        var instance = _Instance;
        // Removal is skipped when no resolver exists.
        if (null != instance)
        {
            instance._RemoveParticleTest(test);
        }
    }

    public void _RemoveParticleTest(ParticleCollisionTest test)
    {
        if (_particleCollisionTests.Contains(test))
        {
            _particleCollisionTests.Remove(test);
        }
    }
    #endregion

    #region Utility Methods
    /// <summary>
    /// Returns true if a circle at position overlaps any tank's circle, meaning the distance is
    /// less than the sum of the radii. A radius of 1 against a tank of radius 1.5 at distance 2
    /// gives 2 &lt; 2.5, which is true. Dead tanks are included. Returns false when no resolver is
    /// found.
    /// </summary>
    public static bool TestObstructionAtPosition(Fixed2 position, Fixed radius, Tank[] tanks)
    {
        var instance = _Instance;
        if (null != instance)
        {
            return instance._TestObstructionAtPosition(position, radius, tanks);
        }
        return false;
    }

    public bool _TestObstructionAtPosition(Fixed2 position, Fixed radius, Tank[] tanks)
    {
        for (int i = 0; i < tanks.Length; i++)
        {
            var d = Fixed2.Distance(position, tanks[i].positionXZ);
            if (d < radius + tanks[i].radius)
            {
                return true;
            }
        }
        return false;
    }
    #endregion
}
