// Stand-in for UnityEngine's Rigidbody, colliders and RaycastHit: bodies hold their state and are not simulated; the sphere's ray test is real.
namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }

        public float mass { get; set; } = 1f;

        public float drag { get; set; }

        public Vector3 velocity { get; set; }

        public float maxDepenetrationVelocity { get; set; } = 1e32f;

        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public RigidbodyInterpolation interpolation { get; set; }

        // Forces and spin are not simulated.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode) { }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// Colliders with no override, MeshCollider among them here, report an empty box at the
        /// object's position; Unity gives the box around the collider's shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 min = Vector3.zero, max = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + new Vector3(((i & 1) - 0.5f) * size.x, (((i >> 1) & 1) - 0.5f) * size.y, (((i >> 2) & 1) - 0.5f) * size.z);
                    Vector3 p = transform.TransformPoint(corner);
                    min = i == 0 ? p : new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = i == 0 ? p : new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy) return false;
            Vector3 c = transform.TransformPoint(center), scale = transform.lossyScale;
            // The sphere grows with its object's largest scale axis.
            float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            Vector3 d = ray.direction.normalized;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, d);
            float disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0f) return false;
            float t = -b - Mathf.Sqrt(disc);
            return t >= 0f && t <= maxDistance;
        }
    }

    public sealed class MeshCollider : Collider
    {
        public bool convex { get; set; }

        public bool inflateMesh { get; set; }

        public float skinWidth { get; set; }
    }

    // The game only asks whether a ray hit.
    public struct RaycastHit { }
}
