/*
 * Holds a preview's tank image and icon, giving the image its own material copy on wake.
 */
using UnityEngine;
using UnityEngine.UI;

public class TankPreview : MonoBehaviour 
{
	public Sprite	blueTank;
	public Sprite	redTank;

	public Image 	tankImage;
	public SupportIconUI	supportIconUI;

	void Awake()
	{
		tankImage.material		= Instantiate( tankImage.material );
	}
}
