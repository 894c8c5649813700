/*
 * A breakable piece of an obstacle. InitRigidbody records the piece's rest pose and sets up a
 * kinematic rigidbody. Fire releases the piece with an explosion impulse and schedules it to
 * deactivate; when ParticlesOnDestroy has set an owner, a PreDestroy step first spawns the owner's
 * particles. Reset cancels pending invokes and puts the piece back, hidden, at its recorded pose.
 */
using UnityEngine;


public class ObstaclePart : FancyObject
{
	public enum BodyType
	{
		Sphere,
		Box,
		Mesh
	}

	[HideInInspector]
	public Rigidbody body;
	private bool _fired;
	public bool fired
    {
        get
        {
			return this._fired;
        }
    }
	private float _fireDelay;
	private float _force_radius;
	[HideInInspector]
	public float maxDeprenetationVelocity = -1;
	private float _force;
	private Renderer _renderer;
	private Obstacle _obstacle;
	/// <summary>
	/// When false, Fire skips the physics and only schedules the removal.
	/// </summary>
	public bool _Fire = true;
	private Quaternion _originalRot;
	private Vector3 _originalPos;
	private Vector3 _force_position;
	
    #region DDNet | INITIALIZATION

    protected override void Awake() 
	{
		base.Awake();

		this._renderer = base.GetComponent<Renderer>();
    }

	

	/// <summary>
	/// Relies on the pose recorded by InitRigidbody; CancelInvoke drops any pending PreDestroy or
	/// _Destroy.
	/// </summary>
	public void Reset(Obstacle obstacle)
    {
		this.CancelInvoke();
		this.body.isKinematic = true;
		this._fired = false;
		this.gameObject.SetActive(false);
		this.transform.SetParent(obstacle.transform, false);
		this.transform.localPosition = this._originalPos;
		this.transform.localRotation = this._originalRot;
    }

	public void ParticlesOnDestroy(Obstacle obstacle)
    {
		this._obstacle = obstacle;
    }

	public void InitRigidbody(BodyType bodyType, float mass, float drag)
    {
		// The pose is captured before any physics runs, so Reset can restore it.
		this._originalPos = this.transform.localPosition;
		this._originalRot = this.transform.localRotation;
		this.body = base.GetComponent<Rigidbody>();
		if (null == this.body)
        {
			this.body = this.gameObject.AddComponent<Rigidbody>();
        }
		this.body.isKinematic = true;
		this.body.collisionDetectionMode = CollisionDetectionMode.Discrete;
		this.body.interpolation = RigidbodyInterpolation.Interpolate;
		this.body.drag = drag;
		this.body.mass = mass;
		if(this.maxDeprenetationVelocity >= 0)
        {
			this.body.maxDepenetrationVelocity = this.maxDeprenetationVelocity;
			this.body.velocity = Vector3.ClampMagnitude(this.body.velocity, this.body.maxDepenetrationVelocity);
		}
    }

    #endregion

    #region DDNet | PUBLIC FUNCTIONS

	public void Fire(Vector3 position, float force, float radius, float delay)
	{
		if (this._Fire)
		{
			this._fired = true;
			this._force_radius = radius;
			this._force = force;
			this._force_position = position;
			this._DelayedFire();
		}
		else
        {
			this._DoDestroy();
        }
	}

	#endregion

	#region DDNet | PRIVATE FUNCTIONS

	private void _DelayedFire()
    {
		this.transform.SetParent(this.transform.parent, false);
		this.body.isKinematic = false;
		// The force value is also passed as the upwards modifier.
		this.body.AddExplosionForce(this._force, this._force_position, this._force_radius, this._force, ForceMode.Impulse);
		this._DoDestroy();
	}

	/// <summary>
	/// Removal follows a random 1 to 1.5 second wait.
	/// </summary>
	private void _DoDestroy()
    {
		if(this._obstacle != null)
        {
			this.Invoke("PreDestroy", Random.Range(1.0f, 1.5f));
        } else
        {
			this.Invoke("_Destroy", Random.Range(1.0f, 1.5f));
		}
    }

	/// <summary>
	/// With the renderer enabled, the spawner components are removed, particles are spawned and
	/// removal is scheduled; with it disabled, nothing further is scheduled and the piece stays
	/// active.
	/// </summary>
	private void PreDestroy()
    {
		if(this._obstacle != null)
        {
			if(this._renderer.enabled)
            {
				HorizontalSpawner hs = GetComponent<HorizontalSpawner>();
				HeightSpawner hgs = GetComponent<HeightSpawner>();
				if(null != hs)
				{
					Destroy(hs);
				}
				if(null != hgs)
                {
					Destroy(hgs);
                }
				this._obstacle.SpawnParticles(false, true);
				this.Invoke("_Destroy", Random.Range(1.0f, 1.5f));
				return;
			}
        }
    }

	/// <summary>
	/// Deactivating rather than destroying lets Reset reuse the piece.
	/// </summary>
	private void _Destroy()
    {
		this.gameObject.SetActive(false);
		
	}

    #endregion
}
