// Stand-in for UnityEngine's Material, MaterialPropertyBlock, Shader, Texture, Texture2D, Sprite and Mesh: they hold their values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        internal Dictionary<string, object> _values = new Dictionary<string, object>();
        internal Renderer _owner;

        private Material() { }

        public Material(Material source)
        {
            name = source.name;
            _values = new Dictionary<string, object>(source._values);
        }

        public Color color { get => _values.TryGetValue("_Color", out object v) ? (Color)v : Color.white; set => _values["_Color"] = value; }

        public Texture mainTexture { get => _values.TryGetValue("_MainTex", out object v) ? (Texture)v : null; set => _values["_MainTex"] = value; }

        public void SetColor(string name, Color value) => _values[name] = value;

        public void SetFloat(string name, float value) => _values[name] = value;

        public float GetFloat(string name) => _values.TryGetValue(name, out object v) ? (float)v : 0f;

        public void SetTexture(string name, Texture value) => _values[name] = value;

        internal static Material Blank() => new Material();
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> _values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => _values[name] = value;

        public void SetColor(string name, Color value) => _values[name] = value;

        // The game only sets 2D offsets.
        public void SetVector(string name, Vector2 value) => _values[name] = value;

        public Vector2 GetVector(string name) => _values.TryGetValue(name, out object v) ? (Vector2)v : Vector2.zero;
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Color> __globalColors = new Dictionary<string, Color>();

        public static void SetGlobalColor(string name, Color value) => __globalColors[name] = value;

        public static Color GetGlobalColor(string name) => __globalColors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is ignored here, while Unity keeps it as the sprite's pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect };
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// Reads give back the stored array itself here, while Unity returns a new copy on each
        /// read.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
    }
}
