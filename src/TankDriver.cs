/*
 * Turns a tank sprite along the camera line, snapped to 45 degrees, and swaps in one of five
 * directional sprites based on the turret's heading. Awake gives each instance a random tint.
 */
using UnityEngine;

public class TankDriver : MonoBehaviour {
	public Transform turret;
	public SpriteRenderer spriteRenderer;
	public Sprite[] colorMapDirs;
	public Sprite[] detailMapDirs;
	public Gradient skinGradients;
	int prevIndex = -1;

	void Awake() {
		spriteRenderer.material.SetColor("_Color1", skinGradients.Evaluate(Random.value));
	}

	void Update() {
		Vector3 towardCamera = -(Game.Instance.WorldCamera.transform.position - transform.position).normalized;
		towardCamera.y = 0;
		Vector2 turretForward = new Vector2(turret.transform.forward.x, turret.transform.forward.z);
		Vector3 forwardCross = Vector3.Cross(Vector3.up, Game.Instance.WorldCamera.transform.forward);
		// rightCross is the camera's forward, flattened and negated: a camera looking along +Z
		// gives (0,0,-1).
		Vector3 rightCross = Vector3.Cross(Game.Instance.WorldCamera.transform.right, Vector3.down);
		bool faceLeft = Vector2.Dot(turretForward, new Vector2(forwardCross.x, forwardCross.z)) < 0;
		transform.forward = faceLeft ? towardCamera : -towardCamera;

		transform.localRotation = Quaternion.Euler(0, Mathf.Round(transform.localRotation.eulerAngles.y/45)*45, 0);

		// Dot values 1, 0 and -1 map to indices 0, 2 and 4. The clamp keeps the turret vector,
		// which isn't normalized, in range.
		int dirIndex = Mathf.RoundToInt(Mathf.Clamp((-(Vector2.Dot(turretForward, new Vector2(rightCross.x, rightCross.z)) - 1)/2f)*4, 0f, 4f));
		if (prevIndex != dirIndex) {
			prevIndex = dirIndex;
			spriteRenderer.sprite = colorMapDirs[dirIndex];
			spriteRenderer.material.SetTexture("_DetailTex", detailMapDirs[dirIndex].texture);
		}
	}
}
