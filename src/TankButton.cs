/*
 * Holds the references for one selectable tank cell and gives its panel and tank image their own
 * material copies on wake.
 */
using UnityEngine;
using UnityEngine.UI;

public class TankButton : MonoBehaviour 
{
	public Sprite	blueTank;
	public Sprite	redTank;

	public bool		locked;	
	public Button	button;
	public Button	subButton;
	public Image 	panel;
	public Image	tankImage;
	public Image	graveImage;
	public SupportIconUI	supportIconUI;
	public Text		supportWeaponText;

	void Awake()
	{
		// Assigning a copy lets this cell change its materials without touching others sharing
		// them.
		panel.material		= Instantiate( panel.material );
		tankImage.material	= Instantiate( tankImage.material );
	}
}
