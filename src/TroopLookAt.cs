/*
 * Each frame turns the object to face along the flattened line between the camera and the object.
 * It faces away from the camera when the turret points toward the camera's left, and toward the
 * camera otherwise.
 */
using UnityEngine;

public class TroopLookAt : MonoBehaviour
{
    public Transform turret;

    // Update is called once per frame
    void Update()
    {
        Vector3 toCamera = -(Game.Instance.WorldCamera.transform.position - transform.position).normalized;
        toCamera.y = 0;

        Vector2 turrRot = new Vector2(turret.transform.forward.x, turret.transform.forward.z);

        // Up crossed with the camera's forward gives the camera's horizontal right direction.
        Vector3 cross = Vector3.Cross(Vector3.up, Game.Instance.WorldCamera.transform.forward);
        float dot = Vector2.Dot(turrRot, new Vector2(cross.x, cross.z));

        transform.forward = dot < 0.0f ? toCamera : -toCamera;
    }
}
