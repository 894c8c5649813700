// Stand-in for UnityEngine's Renderer, MeshRenderer, SpriteRenderer and MeshFilter: they hold what they would draw.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private Dictionary<string, object> _block = new Dictionary<string, object>();

        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set => _sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials { get => (Material[])_sharedMaterials.Clone(); set => _sharedMaterials = (Material[])value.Clone(); }

        // Like the engine: the first read makes this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared is object && shared._owner == this) return shared;
                // The copy keeps the shared material's name, while Unity adds " (Instance)" to it.
                Material own = shared is null ? Material.Blank() : new Material(shared);
                own._owner = this;
                sharedMaterial = own;
                return own;
            }
            set => sharedMaterial = value;
        }

        // World-space box of the mesh drawn, or an empty box at the object's position when there is none.
        public Bounds bounds
        {
            // The box is fitted to the transformed vertices; Unity transforms the mesh's local box
            // instead, which can come out larger when the object is rotated.
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh is null || mesh.vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 min = transform.TransformPoint(mesh.vertices[0]), max = min;
                foreach (Vector3 v in mesh.vertices)
                {
                    Vector3 p = transform.TransformPoint(v);
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block = new Dictionary<string, object>(properties._values);

        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest._values = new Dictionary<string, object>(_block);
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
