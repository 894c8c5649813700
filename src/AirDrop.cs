/*
 * Moves a crate toward targetPosition each frame until it falls to FLOOR_Y, then breaks it into
 * pieces and spawns a power-up where it landed. Update only moves the crate, and Land runs once
 * because it sets _landed, scatters the children and destroys the root.
 */
using UnityEngine;

/// <summary>
/// Air Drop prefab script.
/// demo only.
/// </summary>
public partial class AirDrop : MonoBehaviour
{

    public JaldaFen.SFXGroup dropSFX;
    public JaldaFen.SFXGroup landSFX;

    public const float DROP_TIME = 2f;
    public const float DROP_SPEED = 2f;
    public const float FLOOR_Y = 0.75f;

    private bool _landed;
    public Vector3 targetPosition;

	private void Awake()
    {
        if (OptionsPanel.EnableSFX)
            JaldaFen.DDAudio.PlayEffect(dropSFX, Game.AdjustAudioPosition(transform.position));
	}
	
	private void Update()
    {
        if (!_landed)
        {
            if (transform.position.y > FLOOR_Y)
            {
                // The lerp factor deltaTime*10 applies to a step of DROP_SPEED units. At a
                // deltaTime of 0.016 that is 0.16 of a 2-unit step, so the crate moves about 0.32
                // units per frame toward the target.
                transform.position = Vector3.Lerp(transform.position, transform.position + ((targetPosition - transform.position).normalized * DROP_SPEED), JaldaFen.IxvoFen.deltaTime * 10f);
            }
            else if(!_landed)
            {
                Land();
            }
        }
	}

    private void Land()
    {
        if (OptionsPanel.EnableSFX)
            JaldaFen.DDAudio.PlayEffect(landSFX, Game.AdjustAudioPosition(transform.position));
        _landed = true;
        // GetComponentsInChildren also returns the root's own transform, which is why the check
        // below skips it. Each child is unparented first, so it outlives Destroy(gameObject) and
        // falls for its own 2 seconds.
        Transform[] parts = gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform part in parts)
        {
            if (part != transform)
            {
                part.parent = null;
                part.gameObject.AddComponent<BoxCollider>();
                Rigidbody body = part.gameObject.AddComponent<Rigidbody>();
                body.mass = 100f;
                Destroy(part.gameObject, 2f);
            }
        }

        PowerUp pickup = null;

        // The loop keeps asking the spawner until it returns a power-up.
        while (pickup == null)
        {
            pickup = PowerUpSpawner.Instance.GetPowerUp();
        }
        PowerUpSpawner.Instance.SpawnPowerUp(pickup, null, transform.position);

        Destroy(gameObject);
    }
}
