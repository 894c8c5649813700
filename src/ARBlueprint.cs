/*
 * Holds serialized width and height, both defaulting to 1, plus a public pressed flag.
 */
using UnityEngine;

public class ARBlueprint : MonoBehaviour
{
	[SerializeField]
	private float _Width = 1f;

	[SerializeField]
	private float _Height = 1f;

	public bool pressed;

	public float GetWidth()
	{
		return _Width;
	}

	public float GetHeight()
	{
		return _Height;
	}
}
