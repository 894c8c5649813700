/*
 * On each enable, copies PlayerProfile's cached name and sprite into the card's text and image,
 * even if not yet loaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileCard : MonoBehaviour
{
    public Image profileImage;
    public Text profileText;
    
    public void OnEnable() 
    {
        profileText.text = PlayerProfile.profileData.name;
        profileImage.sprite = PlayerProfile.profileData.profileSprite;
    }
}
