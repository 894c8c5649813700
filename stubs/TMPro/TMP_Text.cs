// Stand-in for TMPro's TMP_Text, TextMeshPro and TextMeshProUGUI: they hold their text and settings.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = "";

        public float fontSize { get; set; } = 36f;

        // No font is laid out: each character is taken as half the font size wide.
        public float preferredWidth => (text ?? "").Length * fontSize * 0.5f;
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
