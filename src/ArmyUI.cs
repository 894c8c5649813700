/*
 * Animates a versus screen in which a blue panel and a red panel slide between off-screen and
 * their resting places, while a versus text and a middle line fade. Awake records each panel's
 * resting anchored position. ShowScreen places the panels off to either side and tweens them back
 * to those positions, and HideScreen does the reverse. Awake must run before either method,
 * because both read the stored positions.
 */
using UnityEngine;
using UnityEngine.UI;
using JaldaFen;

public class ArmyUI : UIScreen
{
    public Image bluePanel;
    public Image redPanel;
    public Image midLine;

    public Text versusText;

    void Awake() 
    {
        // These positions come from the layout before any tween has moved the panels, and both
        // show and hide use them as the resting targets.
        bluePos = bluePanel.rectTransform.anchoredPosition;
        redPos = redPanel.rectTransform.anchoredPosition;
    }

    public override void ShowScreen()
    {
        // Offset by the panel's own width with y kept. For example, a 400-wide blue panel starts
        // at x = -400, and the red panel goes to +width on the other side.
        bluePanel.rectTransform.anchoredPosition = new Vector2(-bluePanel.rectTransform.rect.width, bluePanel.rectTransform.anchoredPosition.y);
        redPanel.rectTransform.anchoredPosition = new Vector2(redPanel.rectTransform.rect.width, redPanel.rectTransform.anchoredPosition.y);
        
		DDTween.TweenPosition(bluePanel.rectTransform, DDTween.EaseType.EaseIn, 0.5f, bluePos, true, 0.0f);
		DDTween.TweenPosition(redPanel.rectTransform, DDTween.EaseType.EaseIn, 0.5f, redPos, true, 0.0f);

        // Color is a struct, so the text is set to alpha 0 before the copy's alpha goes back to 1.
        // The tween then fades from transparent to opaque, whatever alpha the text had been left
        // with.
        Color versusColor = versusText.color;
        versusColor.a = 0.0f;
		versusText.color = versusColor;
        versusColor.a = 1.0f;

		DDTween.TweenColor(versusText, DDTween.EaseType.Linear, 0.25f, versusColor, true, 0.5f);
		DDTween.TweenScale(versusText.rectTransform, DDTween.EaseType.EaseInBack, 0.25f, 1.0f, true, 0.5f);

		Color midColor = midLine.color;
		midColor.a = 0.0f;
		midLine.color = midColor;
		midColor.a = 1.0f;
			
		DDTween.TweenColor(midLine, DDTween.EaseType.Linear, 0.5f, midColor, true, 0.0f);
    }

    public override void HideScreen()
    {
        // Snap to rest first so the slide-out starts from the resting spot, and so the y read in
        // the targets below is the resting y.
        bluePanel.rectTransform.anchoredPosition = bluePos;
        redPanel.rectTransform.anchoredPosition = redPos;
        
		DDTween.TweenPosition(bluePanel.rectTransform, DDTween.EaseType.EaseIn, 0.5f, new Vector2(-bluePanel.rectTransform.rect.width, bluePanel.rectTransform.anchoredPosition.y), false, 0.0f);
		DDTween.TweenPosition(redPanel.rectTransform, DDTween.EaseType.EaseIn, 0.5f, new Vector2(redPanel.rectTransform.rect.width, redPanel.rectTransform.anchoredPosition.y), false, 0.0f);

        // Same fade setup as in ShowScreen, reversed: the text is forced fully opaque, and the
        // tween target has alpha 0.
        Color versusColor = versusText.color;
        versusColor.a = 1.0f;
        versusText.color = versusColor;
        versusColor.a = 0.0f;

		DDTween.TweenColor(versusText, DDTween.EaseType.Linear, 0.25f, versusColor, true, 0.0f);
		DDTween.TweenScale(versusText.rectTransform, DDTween.EaseType.EaseInBack, 0.25f, 0.0f, false, 0.0f);

		Color midColor = midLine.color;
		midColor.a = 1.0f;
		midLine.color = midColor;
		midColor.a = 0.0f;

		DDTween.TweenColor(midLine, DDTween.EaseType.Linear, 0.5f, midColor, false, 0.0f);
    }
}
