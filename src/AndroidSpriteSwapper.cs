/*
 * On Awake, puts androidSprite into the target Image, with no platform check here.
 */
using UnityEngine;
using UnityEngine.UI;

public class AndroidSpriteSwapper : MonoBehaviour {

	public Image target;
	public Sprite androidSprite;

	void Awake () {
		target.sprite = androidSprite;
	}
}
