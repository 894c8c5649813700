// Stand-in for LeTai.Asset.TranslucentImage's TranslucentImage and TranslucentImageSource: a blurred-background image drawn as nothing.
using UnityEngine;
using UnityEngine.UI;

namespace LeTai.Asset.TranslucentImage
{
    public class TranslucentImage : Image { }

    public class TranslucentImageSource : MonoBehaviour { }
}
