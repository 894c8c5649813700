/*
 * Keeps an object's position, rotation and scale in fixed-point values that are the source of
 * truth, and writes them to the Unity transform whenever they are set through the setters. Awake
 * and Init read the transform once to seed that state. After that, FixedTick snapshots the
 * position so velocity is the movement since the last tick. Extents read from a collider give a
 * sphere radius that Intersects tests against other objects. Random helpers draw from the
 * generator passed to Init, so they need Init to have run first.
 */
using UnityEngine;
using JaldaFen;

public partial class FixedObject : MonoBehaviour
{
    public FixedObject()
    {
        // set some non-zero values, so this object always has a valid state,
        // even if init is never called
        DebugExtents = true;
        DebugColor = Color.green;
        _position = Fixed3.zero;
        _lastPosition = Fixed3.zero;
        _extents = Fixed3.one;
        _extentsOffset = Fixed3.zero;
        _radius = Fixed.One;
        _rotation = FixedQuat.identity;
        _scale = Fixed3.one;
    }

    [Space, Header("Fixed Object")]
    public bool DebugExtents;
    public Color DebugColor;
    public Transform gameTransform { get { return transform; } }
    private Fixed3 _position;
    private Fixed3 _lastPosition;
    private Fixed3 _extents;
    private Fixed3 _extentsOffset;
    private ExtentsShape _extentsShape;
    private Fixed _radius;
    protected FixedQuat _rotation;
    protected Fixed3 _scale;
    protected Randoom _random;
    /// <summary>
    /// Stays false until the first FixedTick; while it is false, every position set also resets
    /// _lastPosition, so velocity stays zero during setup.
    /// </summary>
    private bool _ticked;

    protected virtual void Awake()
    {
        // Seeds the fixed-point state from the local transform before Init runs, so position and
        // rotation are usable even without Init.
        _CopyTransformValues();
    }

    public virtual void Init(Randoom random, int option)
    {
        // The base version does not use option and just forwards to the single-argument Init.
        Init(random);
    }

    public virtual void Init(Randoom random)
    {
        _random = random;
        // Copies the transform again so transform changes made between Awake and Init are picked
        // up.
        _CopyTransformValues();
    }

    private void _CopyTransformValues()
    {
        // Goes through SetLogicalPosition rather than SetPosition because the values come from the
        // transform and need not be written back; all values are local-space.
        SetLogicalPosition((Fixed3)transform.localPosition);
        _rotation = (FixedQuat)transform.localRotation;
        _scale = (Fixed3)transform.localScale;
    }

    public enum ExtentsShape
    {
        Sphere,
        Cylinder,
        AABB,
    }

    public Fixed3 position
    {
        get { return _position; }
        set { SetPosition(value); }
    }
    public Fixed3 lastPosition { get { return _lastPosition; } }

    public Fixed2 positionXZ
    {
        get { return new Fixed2(_position.x, _position.z); }
        // Fixed2.y maps to z and the current height is kept, e.g. with y = 3, setting (2, 7) gives
        // (2, 3, 7).
        set { SetPosition(new Fixed3(value.x, _position.y, value.y)); }
    }

    public virtual void SetPosition(Fixed3 position, bool forceLastPosition = false)
    {
        // Pass forceLastPosition = true for a teleport: lastPosition then matches the new position
        // and velocity reads zero instead of the jump.
        SetLogicalPosition(position, forceLastPosition);
        transform.localPosition = (Vector3)_position;
    }

    protected void SetLogicalPosition(Fixed3 position, bool forceLastPosition = false)
    {
        // Updates only the fixed-point value and leaves the transform untouched.
        _position = position;
        if (!_ticked || forceLastPosition)
        {
            _lastPosition = _position;
        }
    }
    
    public virtual Fixed3 scale
    {
        get { return _scale; }
        set
        {
            _scale = value;
            transform.localScale = (Vector3)_scale;
        }
    }

    public Fixed3 extents
    {
        // _extents is stored unscaled and scaled on read, so later scale changes are reflected
        // without recomputing.
        get { return _extents * _scale; }
        protected set
        {
            _extents = value;
            // The radius covers only the horizontal axes and ignores height, e.g. extents (1, 4,
            // 3) give radius 3.
            _radius = Fixed.Max(_extents.x, _extents.z);

        }
    }

    public ExtentsShape extentsShape
    {
        get { return _extentsShape; }
        set { _extentsShape = value; }
    }

    public Fixed3 extentsPos
    {
        // The offset is rotated with the object but not scaled.
        get { return position + (rotation * _extentsOffset); }
    }

    public Fixed3 extentsOffset
    {
        get { return _extentsOffset; }
    }

    public Fixed3 lastExtentsPos
    {
        // Pairs the last position with the current rotation; no earlier rotation is stored.
        get { return _lastPosition + (rotation * _extentsOffset); }
    }

    public Fixed radius
    {
        // Uses the larger horizontal scale, e.g. radius 3 with scale (2, 1, 1) gives 6.
        get { return _radius * Fixed.Max(_scale.x, _scale.z); }
    }

    public FixedQuat rotation
    {
        get { return _rotation; }
        set { SetRotation(value); }
    }

    public virtual void SetRotation(FixedQuat rotation)
    {
        _rotation = rotation;
        transform.localRotation = (Quaternion)_rotation;
    }

    public Fixed3 forward
    {
        get { return _rotation * Fixed3.forward; }
        // Builds the rotation that turns the base axis onto value and assigns it through rotation,
        // so the transform is updated too.
        set { rotation = FixedQuat.FromToRotation(Fixed3.forward, value); }
    }

    public Fixed3 up
    {
        get { return _rotation * Fixed3.up; }
        set { rotation = FixedQuat.FromToRotation(Fixed3.up, value); }
    }

    public Fixed3 right
    {
        get { return _rotation * Fixed3.right; }
        set { rotation = FixedQuat.FromToRotation(Fixed3.right, value); }
    }

    public Fixed3 velocity
    {
        // This is the displacement per tick, not per second.
        get { return _position - _lastPosition; }
    }

    protected bool RandomBool(string context)
    {
        // The context string is passed to the generator with each draw; the result is true when
        // the unit value is above one half.
        return 0.5f < _random.NextUnit(context);
    }

    protected float RandomUnit(string context)
    {
        return _random.NextUnit(context);
    }

    protected float RandomRange(float min, float max, string context)
    {
        // Maps the unit value linearly, e.g. min 2, max 6 and unit 0.25 give 3.
        return Mathf.Lerp(min, max, RandomUnit(context));
    }

    protected Fixed RandomFixedUnit(string context)
    {
        return (Fixed)_random.NextUnit(context);
    }

    protected Fixed RandomFixedRange(Fixed min, Fixed max, string context)
    {
        return Fixed.Lerp(min, max, RandomFixedUnit(context));
    }


    public virtual void FixedTick()
    {
        // Call once per simulation step. After the first call, position sets no longer move
        // _lastPosition, so velocity reports movement since the latest tick.
        _lastPosition = _position;
        _ticked = true;
    }

    public virtual bool Intersects(FixedObject otherObject)
    {
        // An object is never reported as intersecting itself.
        if (otherObject == this)
        {
            return false;
        }

        // Always a sphere test at the object's position using the scaled radius, whatever
        // extentsShape is set to.
        return FixedPhysics.StaticSphereIntersectsStaticSphere(
            position,
            radius,
            otherObject.position,
            otherObject.radius);
    }

    protected void SetExtentsFromCollider(Collider collider)
    {
        // These defaults, a sphere with extents of one half, are still applied when the collider
        // is null or of an unsupported type, after the error is logged.
        Fixed3 extents = Fixed3.one / Fixed.Two;
        Fixed3 extentsOffset = Fixed3.zero;
        ExtentsShape shape = ExtentsShape.Sphere;

        if (collider != null)
        {
            bool wasEnabled = collider.enabled;
            if (!wasEnabled)
            {
                // A disabled collider is enabled for the read and restored afterwards.
                collider.enabled = true;
            }

            System.Type colType = collider.GetType();
            // The types are matched exactly, so a subclass of these colliders goes to the error
            // branch.
            if (typeof(SphereCollider) == colType)
            {
                SphereCollider sphere = (SphereCollider)collider;

                Fixed radius = (Fixed)sphere.radius;
                extents = new Fixed3(radius, radius, radius);
                extentsOffset = (Fixed3)sphere.center;
                shape = ExtentsShape.Sphere;
            }
            else if (typeof(BoxCollider) == colType)
            {
                BoxCollider box = (BoxCollider)collider;

                Fixed3 size = new Fixed3((Fixed)box.size.x, (Fixed)box.size.y, (Fixed)box.size.z);
                // Box size is converted to half-extents, e.g. size (2, 4, 6) gives extents (1, 2,
                // 3) and radius 3.
                extents = size / Fixed.Two;
                extentsOffset = (Fixed3)box.center;
                shape = ExtentsShape.AABB;
            }
            else
            {
                Debug.LogError("Incorrect collider type for " + gameObject.name + " extents");
            }

            if (!wasEnabled)
            {
                collider.enabled = false;
            }
        }
        else
        {
            Debug.LogError("Null collider for " + gameObject.name + " extents");
        }

        // Assigning through the property also recomputes _radius.
        this.extents = extents;
        _extentsOffset = extentsOffset;
        extentsShape = shape;
    }

    protected virtual void _DrawGizmos()
    {
        Fixed3 vel = velocity;
        if (vel != Fixed3.zero)
        {
            Vector3 vec = (Vector3)vel;
            // Drawn in the translated and scaled gizmo frame, before rotation is applied: an arrow
            // that starts radius units out along the velocity and is five times the velocity long.
            Vector3 start = vec.normalized * (float)radius;
            DebugExtension.DrawArrow(start, vec * 5f, Color.yellow); // debug velocity
        }
    }

    protected virtual void _DrawOrientedGizmos()
    {
        DebugExtension.DrawPoint(Vector3.zero, DebugColor, 0.5f);

        if (DebugExtents)
        {
            // Uses the unscaled values because the gizmo matrix already applies the object scale.
            Vector3 pos = (Vector3)_extentsOffset;

            switch (_extentsShape)
            {
                default:
                case ExtentsShape.Sphere:
                    Gizmos.color = DebugColor;
                    Gizmos.DrawWireSphere(pos, (float)_radius);
                    break;

                case ExtentsShape.Cylinder:
                    float height = (float)_extents.y;
                    Vector3 start = pos;
                    // The cylinder spans from minus to plus extents.y around the offset, so its
                    // full height is twice extents.y.
                    start.y -= height;
                    Vector3 end = pos;
                    end.y += height;
                    DebugExtension.DrawCylinder(start, end, DebugColor, (float)_radius);
                    break;

                case ExtentsShape.AABB:
                    Vector3 volume = (Vector3)(_extents * Fixed.Two);
                    Gizmos.color = DebugColor;
                    Gizmos.DrawWireCube(pos, volume);
                    break;
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (gameObject.activeInHierarchy)
        {
            // position and scale are local-space, so they are converted through the parent to
            // world space when a parent exists.
            Vector3 worldpos = transform.parent != null ? transform.parent.TransformPoint((Vector3)position) : (Vector3)position;
            Vector3 scale = transform.parent != null ? transform.parent.TransformVector((Vector3)this.scale) : (Vector3)this.scale;
            Gizmos.matrix = Matrix4x4.Translate(worldpos) * Matrix4x4.Scale(scale);
            _DrawGizmos();

            // Rotation is added only after _DrawGizmos, so the velocity arrow stays unrotated
            // while the extents follow the object's orientation.
            Gizmos.matrix *= Matrix4x4.Rotate((Quaternion)rotation);
            _DrawOrientedGizmos();
        }
    }
}
