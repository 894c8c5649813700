// Stand-in for UnityEngine's Light: it holds its settings and lights nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float shadowBias { get; set; } = 0.05f;
    }
}
