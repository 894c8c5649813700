/*
 * Fades a card's images and texts as the card moves away from its container's vertical center.
 */
using JaldaFen;
using UnityEngine;
using UnityEngine.UI;

public class RolladexAlpha : MonoBehaviour {

	public RectTransform container;
	public RectTransform card;
	public Image[] images;
	public Text[] texts;

	public float targetAlpha = 0.5f;

	void Update () {
		// With a container 400 high, a card at y 0 gets targetAlpha, at y 100 half of it, and at
		// 200 or beyond zero, since Lerp clamps.
		SetAlpha(Mathf.Lerp(0f, targetAlpha, (Mathf.Abs(container.sizeDelta.y / 2f) - Mathf.Abs(card.anchoredPosition.y)) / (container.sizeDelta.y / 2f)));
	}

	public void SetAlpha(float alpha) {
		if (images != null && images.Length > 0) {
			foreach (Image im in images) {
				im.color = im.color.SetAlpha(alpha);
			}
		}
		if (texts != null && texts.Length > 0) {
			foreach (Text tt in texts) {
				tt.color = tt.color.SetAlpha(alpha);
			}
		}
	}
}
