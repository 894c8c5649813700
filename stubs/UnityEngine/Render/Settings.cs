// Stand-in for UnityEngine's QualitySettings, LayerMask, Canvas and Gizmos: settings held, nothing drawn.

namespace UnityEngine
{
    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
    }

    public struct LayerMask
    {
        // The built-in layers and the game's own AR layer.
        private static readonly string[] __names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "AR" };

        public int value;

        /// <summary>
        /// Only int-to-mask converts here; Unity also converts a LayerMask back to int implicitly.
        /// </summary>
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => layerName is null ? -1 : System.Array.IndexOf(__names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public sealed class Canvas : Behaviour { }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawRay(Vector3 from, Vector3 direction) { }

        public static void DrawWireCube(Vector3 center, Vector3 size) { }

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
