/*
 * Holds UI references for an enemy profile card; enabling it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyProfileCard : MonoBehaviour
{
    public Image profileImage;
    public Text profileText;
    
    public RolladexAlpha rollAlpha;
    
    public void OnEnable() 
    {

    }
}
