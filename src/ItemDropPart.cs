/*
 * A chunk of the crate that stays kinematic until ItemDrop.CollectDrop calls Fire. After a short
 * delay it becomes a physics body, is blown away from the tank, spins, fades out and is destroyed.
 * InitRigidbody must run before Fire, because Update uses the body it creates.
 */
using UnityEngine;

using JaldaFen;

/// <summary>
/// Base class for ItemDrop chunks.
/// </summary>
public partial class ItemDropPart : FancyObject
{
    public enum BodyType : int
    {
        Sphere = 0,
        Box,
        Mesh
    }
    
    private const float FADE_TIME = 0.25f ;
    
    [HideInInspector] public Rigidbody body;
    /// <summary>
    /// A negative value keeps the engine default, and only values of zero or more are applied.
    /// </summary>
    [HideInInspector] public float maxDeprenetationVelocity = -1f ;

    private bool _fired ;

    private float _fireDelay ;
    private float _obstacle_radius ;
    private float _force ;
    private Vector3 _force_position ;
    
    private Renderer _renderer ;

    private Obstacle _obstacle ;

    private bool _fadePart ;
    private float _fadeTimer ;

	public bool fired { get { return _fired ; } }
    
    protected override void Awake()
    {
        base.Awake() ;

        _renderer = GetComponent<Renderer>() ;
    }

    ///
    /// Creates and sets base attributes of the RigidBody component.
    /// 
    public void InitRigidbody(BodyType bodyType, float mass, float drag)
    {
        switch (bodyType)
        {
            case BodyType.Sphere:
                gameObject.AddComponent<SphereCollider>() ;
                break;
            case BodyType.Box:
                gameObject.AddComponent<BoxCollider>() ;
                break;
            case BodyType.Mesh:
                // The collider is made convex because the body becomes non-kinematic once fired,
                // and a non-convex MeshCollider cannot sit on such a body.
                MeshCollider meshCollider = gameObject.AddComponent<MeshCollider>() ;
                meshCollider.skinWidth = 0.001f ;
                meshCollider.inflateMesh = true ;
                meshCollider.convex = true ;
                break;
        }

        body = gameObject.AddComponent<Rigidbody>() ;
        
        // The kinematic flag keeps the part in place inside the crate. It also marks that the part
        // has not yet been released, because Update clears it on firing.
        body.isKinematic = true ;
        body.collisionDetectionMode = CollisionDetectionMode.Discrete ;
        body.interpolation = RigidbodyInterpolation.Interpolate ;
        body.drag = drag ;
        body.mass = mass ;
        
        if (maxDeprenetationVelocity >= 0f)
        {
            body.maxDepenetrationVelocity = maxDeprenetationVelocity ;
            body.velocity = Vector3.ClampMagnitude(body.velocity, body.maxDepenetrationVelocity) ;
        }
    }

    private void Update()
    {
        if (_fired && body.isKinematic)
        {
            _fireDelay -= Time.deltaTime ;

            // The release happens once, because clearing isKinematic ends this branch.
            if (_fireDelay <= 0f)
            {
                transform.SetParent(transform.parent, false) ;
                
                body.isKinematic = false ;

                // The upwards modifier is set equal to the force.
                body.AddExplosionForce(_force, _force_position, _obstacle_radius, _force, ForceMode.Impulse) ;
                
                body.AddTorque(new Vector3(Random.Range(-50f, 50f), Random.Range(-50f, 50f), Random.Range(-50f, 50f))) ;

                // Each chunk lives between 1 and 1.5 seconds, and the fade below runs on the same
                // timer.
                float chunkLifeTime = Random.Range(1f, 1.5f) ;

                _fadeTimer = chunkLifeTime ;
                _fadePart = true ;
                    
                Destroy( gameObject, chunkLifeTime ) ;
            }
        }

        if (_fadePart && _fadeTimer > 0f)
        {
            MaterialPropertyBlock propBlock = new MaterialPropertyBlock() ;

            _renderer.GetPropertyBlock(propBlock) ;

            _fadeTimer -= Time.deltaTime ;

            // The alpha is fadeTimer/FADE_TIME, clamped by Lerp, so the part stays opaque until
            // its last 0.25 seconds. With 0.1 seconds left the alpha is 0.4.
            propBlock.SetFloat("_Alpha", Mathf.Lerp(0f, 1f, _fadeTimer/FADE_TIME)) ;

            _renderer.SetPropertyBlock(propBlock) ;
        }
    }
    
    public void Fire(Vector3 position, float force, float radius, float delay)
    {
        _fired = true ;
        _obstacle_radius = radius ;
        // Fire stores half the given force. Update applies it once the delay has elapsed.
        _force = force*0.5f ;
        _force_position = position ;
        
        _fireDelay = delay ;
    }
}
