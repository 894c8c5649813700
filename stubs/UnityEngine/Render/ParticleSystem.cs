// Stand-in for UnityEngine's ParticleSystem and the modules the game sets: it holds settings and a playing flag, and emits nothing.
namespace UnityEngine
{
    public enum ParticleSystemShapeType { Sphere, Hemisphere, Cone, Box, Mesh, MeshRenderer, SkinnedMeshRenderer, Circle, Edge }

    public enum ParticleSystemCollisionType { Planes, World }

    public sealed class ParticleSystem : Component
    {
        private float _duration = 5f;
        private bool _loop = true;
        private MinMaxGradient _startColor = new MinMaxGradient { color = Color.white };
        private MinMaxCurve _startSpeed = 5f;
        private MinMaxCurve _startRotation = 0f;
        private bool _emissionEnabled = true;
        private MinMaxCurve _rateOverTime = 10f;
        private Burst[] _bursts = new Burst[0];
        private ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Cone;
        private MeshRenderer _shapeMeshRenderer;
        private bool _useMeshColors = true;
        private bool _collisionEnabled;
        private ParticleSystemCollisionType _collisionType;
        private bool _playing = true;

        public bool isPlaying => _playing;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public CollisionModule collision => new CollisionModule(this);

        // The game always plays and stops a system with its children.
        public void Play(bool withChildren = true) => SetPlaying(true);

        public void Stop(bool withChildren = true) => SetPlaying(false);

        /// <summary>
        /// The withChildren argument is ignored: both calls reach this system and every descendant,
        /// inactive ones included, where Unity with false touches only this system.
        /// </summary>
        private void SetPlaying(bool playing)
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) ps._playing = playing;
        }

        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        public struct MinMaxGradient
        {
            public Color color;
        }

        public struct Burst
        {
            public short minCount;
            public short maxCount;
        }

        public struct MainModule
        {
            private readonly ParticleSystem _ps;

            internal MainModule(ParticleSystem ps) { _ps = ps; }

            /// <summary>
            /// Duration and loop cannot be set in this stub, unlike Unity's main module.
            /// </summary>
            public float duration => _ps._duration;

            public bool loop => _ps._loop;

            public MinMaxGradient startColor { get => _ps._startColor; set => _ps._startColor = value; }

            public MinMaxCurve startSpeed { get => _ps._startSpeed; set => _ps._startSpeed = value; }

            public MinMaxCurve startRotation { get => _ps._startRotation; set => _ps._startRotation = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _ps;

            internal EmissionModule(ParticleSystem ps) { _ps = ps; }

            public bool enabled { get => _ps._emissionEnabled; set => _ps._emissionEnabled = value; }

            public MinMaxCurve rateOverTime { get => _ps._rateOverTime; set => _ps._rateOverTime = value; }

            public int burstCount => _ps._bursts.Length;

            public int GetBursts(Burst[] bursts)
            {
                int n = System.Math.Min(bursts.Length, _ps._bursts.Length);
                System.Array.Copy(_ps._bursts, bursts, n);
                return n;
            }

            public void SetBursts(Burst[] bursts) => _ps._bursts = (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem _ps;

            internal ShapeModule(ParticleSystem ps) { _ps = ps; }

            /// <summary>
            /// The shape type is read-only here, while Unity lets it be set.
            /// </summary>
            public ParticleSystemShapeType shapeType => _ps._shapeType;

            public MeshRenderer meshRenderer { get => _ps._shapeMeshRenderer; set => _ps._shapeMeshRenderer = value; }

            public bool useMeshColors { get => _ps._useMeshColors; set => _ps._useMeshColors = value; }
        }

        public struct CollisionModule
        {
            private readonly ParticleSystem _ps;

            internal CollisionModule(ParticleSystem ps) { _ps = ps; }

            public bool enabled { get => _ps._collisionEnabled; set => _ps._collisionEnabled = value; }

            public ParticleSystemCollisionType type { get => _ps._collisionType; set => _ps._collisionType = value; }

            /// <summary>
            /// No plane is kept in this stub; Unity's SetPlane sets the plane that collision uses
            /// at that index.
            /// </summary>
            public void SetPlane(int index, Transform transform) { }
        }
    }
}
