// Stand-in for UnityEngine.UI's Graphic, Image, Text and GridLayoutGroup: they hold what they would draw.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material __defaultMaterial;
        private Material _material;

        public Color color { get; set; } = Color.white;

        // With none set, the shared default material, as the engine does.
        public Material material
        {
            get => _material ?? (__defaultMaterial ?? (__defaultMaterial = Material.Blank()));
            set => _material = value;
        }

        // A graphic always sits on a RectTransform; asking for it makes sure there is one.
        public RectTransform rectTransform => gameObject.AddComponent<RectTransform>();
    }

    public class Image : Graphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";

        public int fontSize { get; set; } = 14;
    }

    public class GridLayoutGroup : UIBehaviour { }
}
