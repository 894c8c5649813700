/*
 * A pickup with a floating UI icon. Awake creates the icon under the object tagged TankUI, and
 * Update keeps it over the pickup on screen. CollectPickup applies the effect, unregisters the
 * pickup from PowerUpSpawner and destroys both the icon and the pickup.
 */
using UnityEngine;
using UnityEngine.UI ;
using JaldaFen;

/// <summary>
/// PowerUp.
/// demo only.
/// </summary>
public class PowerUp : MonoBehaviour
{
    public enum PowerUpType { Repair }

    public PowerUpType type;
    public float chance;
    public JaldaFen.SFXGroup sfx;
    public GameObject particlePrefab;
    public Image imagePrefab;
    public Sprite powerUpSprite;
    private Tank _creator;
    private Image _image;

    public Tank creator
    {
        get { return _creator; }
        set { _creator = value; }
    }

    private void Awake()
    {
        _image = UnityEngine.Object.Instantiate(imagePrefab);
        _image.sprite = powerUpSprite;
        _image.transform.SetParent(GameObject.FindWithTag("TankUI").transform, false);
    }

    private void Update()
    {
        _image.rectTransform.anchoredPosition = TankUI.GetScreenPos(transform.position);
    }

    public void SetCreator(Tank creator)
    {
        _creator = creator;
    }

    public void CollectPickup(Tank collectTank)
    {
        switch (type)
        {
            case PowerUpType.Repair:
                // Repair restores the tank's current health to its full health value.
                collectTank.currentHealth = collectTank.health;

                if (OptionsPanel.EnableSFX)
                    JaldaFen.DDAudio.PlayEffect(sfx, Game.AdjustAudioPosition(collectTank.transform.position));
                // The particles are parented to the tank so they move with it.
                Instantiate(particlePrefab, collectTank.transform.position, particlePrefab.transform.rotation).transform.parent = collectTank.transform;
                break;
        }
        PowerUpSpawner.Instance.DestroyPowerUp(this);
        gameObject.SetActive(false);
        // The icon lives under the UI object rather than under this one, so it is destroyed
        // separately.
        Destroy(_image.gameObject);
        Destroy(gameObject);
    }
}
