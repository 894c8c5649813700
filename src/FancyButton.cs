/*
 * A UI Button that, on Start, finds a TranslucentImageSource and its own TranslucentImage. Pointer
 * enter and exit only call the base Button.
 */
using UnityEngine;
using UnityEngine.UI;
using JaldaFen;
using LeTai.Asset.TranslucentImage;
using UnityEngine.EventSystems;

public class FancyButton : Button {
	[SerializeField] private TranslucentImageSource _source = null;
	private TranslucentImage _image = null;
	protected override void Start () {
		base.Start();
		// Searches the scene only when no source is assigned.
		_source = _source ?? GameObject.FindObjectOfType<TranslucentImageSource>();
		_image = GetComponent<TranslucentImage>();
	}
	public override void OnPointerEnter(PointerEventData eventData) {
		base.OnPointerEnter(eventData);
	}
	
	public override void OnPointerExit(PointerEventData eventData) {
		base.OnPointerExit(eventData);
	}
}
