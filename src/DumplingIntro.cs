/*
 * Plays the intro splash. Awake enables the background and deactivates the logo object. Start runs
 * FadeIn and schedules FadeOut after ShowDuration seconds, which fades the logo and the background
 * to transparent over FadeOutTime.
 */
using UnityEngine;
using UnityEngine.UI;

using JaldaFen;

public class DumplingIntro : MonoBehaviour {

	public Image Background;
	public Image Logo;

	public float ShowDuration = 2.5f;
	public float FadeOutTime = 0.25f;

	public AudioClip dumplingSFX;

	private void Awake () {
		Background.enabled = true;
		Logo.gameObject.SetActive(false);
	}

	// Use this for initialization
	private void Start () {
		FadeIn();
		// Invoke finds the method by its name string, so renaming FadeOut silently stops the
		// scheduled call.
		Invoke("FadeOut", ShowDuration);
	}

	private void FadeIn () {
		// The logo starts fully transparent and at zero scale so the tweens bring it up to opaque
		// white at scale 1.
		Logo.color = new Color(1.0f,1.0f,1.0f,0.0f);
		Logo.rectTransform.localScale = Vector3.zero;
		DDTween.TweenColor( Logo, DDTween.EaseType.EaseIn, 0.25f, Color.white, true, 0.75f);
		DDTween.TweenScale( Logo.rectTransform, DDTween.EaseType.EaseIn, 0.25f, 1.0f, true, 0.75f);

		if(OptionsPanel.EnableSFX) {
			DDAudio.PlayEffect(dumplingSFX, Vector3.zero, 1.0f, 1.0f, 0.75f, false);
		}
	}
	
	private void FadeOut () {
		Logo.color = new Color(1.0f,1.0f,1.0f,1.0f);
		DDTween.TweenColor( Logo, DDTween.EaseType.EaseOut, FadeOutTime, new Color(1.0f,1.0f,1.0f,0.0f), false);

		Background.color = new Color(1.0f ,1.0f, 1.0f, 1.0f);
		DDTween.TweenColor( Background, DDTween.EaseType.EaseOut, FadeOutTime, new Color(1.0f,1.0f,1.0f,0.0f), false);
	}
}
