/*
 * Handles one detachable tank piece. Init records its parent and local transform and makes it
 * inert. Explode turns on physics and flings the piece, and a timed alpha fade then deactivates
 * the piece and its tank. Reset restores what Init recorded.
 */
using UnityEngine;

public class TankPart : MonoBehaviour {
	const float FADE_TIME = 0.5f;
		
	Tank				_tank;
	Transform			_parent;
	Vector3				_pos = Vector3.zero;
	Quaternion			_rot = Quaternion.identity;
	Vector3				_scale = Vector3.one;
	Vector3				_ping = Vector3.up;
	Rigidbody			_rigidBody = null;
	Collider			_collider = null;
	Renderer			_renderer = null;
	float				_fadeTimer = 0f;

	public void Init(Tank tank) {
		_tank = tank;
		Transform t = transform;
		_parent = t.parent;
		_pos = t.localPosition;
		_rot = t.localRotation;
		_scale = t.localScale;
		// Points outward from the tank's center at length 2, which pushes the Explode direction
		// away from the body.
		_ping = (t.position - tank.transform.position).normalized * 2f;

		_rigidBody = t.GetComponent<Rigidbody>();
		_rigidBody.isKinematic = true;
		// Parts tagged LightBodyPart keep a tenth of their mass; any other tag keeps half.
		if("LightBodyPart" != t.tag) _rigidBody.mass *= 0.5f;
		else _rigidBody.mass *= 0.1f;

		_collider = t.GetComponent<Collider>();
		_collider.enabled = false;

		_renderer = t.GetComponent<Renderer>();
		_SetFade(1f);
	}
	
	public void StartFade(Color tankColor, float delay) {
		if(null == _renderer) _renderer = GetComponent<Renderer>();
		_renderer.material.SetColor("_Color1", tankColor);
		// Alpha holds at 1 until the timer drops to FADE_TIME, then ramps to 0. A delay of 3
		// finishes 2.5 s later, and a delay of FADE_TIME or less never fades.
		_fadeTimer = delay - FADE_TIME;
	}
	
	public void Explode(Vector3 force, float fadeDelay) {
		Vector3 direction = (_ping + force + new Vector3(0f,0.5f,0f)).normalized;
		direction = new Vector3(direction.x + Random.Range(-0.2f,0.2f),direction.y + Random.Range(0f,0.5f),direction.z + Random.Range(-0.2f,0.2f));
		direction *= Random.Range(250f,500f);
		_collider.enabled = true;
		_rigidBody.isKinematic = false;
		_rigidBody.AddForce(direction);
		_rigidBody.AddTorque(Random.Range(200f,300f)*new Vector3((Random.value - 0.5f)*2f,(Random.value - 0.5f)*2f,(Random.value - 0.5f)*2f),ForceMode.Impulse);
		_fadeTimer = fadeDelay - FADE_TIME;
	}

	public void Reset() {
		_rigidBody.isKinematic = true;
		_collider.enabled = false;
		Transform t = transform;
		t.parent = _parent;
		t.localPosition = _pos;
		t.localRotation = _rot;
		t.localScale = _scale;
		_fadeTimer = 0f;
		_SetFade(1f);
		gameObject.SetActive(true);
	}

	void Update() {
		if(_fadeTimer > 0f) {
			_fadeTimer -= Time.deltaTime;
			_SetFade(Mathf.Lerp(0f,1f,_fadeTimer / FADE_TIME));
			if(0f >= _fadeTimer) {
				_fadeTimer = 0f;
				gameObject.SetActive(false);
				// When any one part finishes its fade, the whole tank object is deactivated.
				if(null != _tank) _tank.gameObject.SetActive(false);
			}
		}
	}

	void _SetFade(float fade) {
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		// Reading the current block first keeps the renderer's other per-renderer properties while
		// only _Alpha changes.
		_renderer.GetPropertyBlock(block);
		block.SetFloat("_Alpha", fade);
		_renderer.SetPropertyBlock(block);
	}
}
