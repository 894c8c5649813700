/*
 * Fades a top and a bottom banner in to a given team colour and out again. Show starts both
 * banners at that colour with alpha 0 and tweens them to the full colour. Hide fades both to
 * transparent.
 */
using UnityEngine;
using UnityEngine.UI;
using JaldaFen;

public class DangerBanners : MonoBehaviour
{
    public Image TopBanner;
    public Image BottomBanner;

    private const float SCROLL_SPEED = 0.1f;
    private bool _showing;

    public void ShowDangerBanners(Color teamColor)
    {
        Color hideColor = teamColor;
        hideColor.a = 0f;
        TopBanner.color = hideColor;
        BottomBanner.color = hideColor;

		DDTween.TweenColor(TopBanner, DDTween.EaseType.EaseIn, 0.5f, teamColor, true, 0.0f);
		DDTween.TweenColor(BottomBanner, DDTween.EaseType.EaseIn, 0.5f, teamColor, true, 0.0f);
    }

    public void HideDangerBanners()
    {
        // The top banner's current colour is the source for both banners, so the bottom banner
        // snaps to it before fading. Alpha is zeroed only on the local copy, which becomes the
        // tween target.
        Color showColor = TopBanner.color;
        TopBanner.color = showColor;
        BottomBanner.color = showColor;
        showColor.a = 0f;

		DDTween.TweenColor(TopBanner, DDTween.EaseType.EaseIn, 0.5f, showColor, false, 0.0f);
		DDTween.TweenColor(BottomBanner, DDTween.EaseType.EaseIn, 0.5f, showColor, false, 0.0f);
    }
}
