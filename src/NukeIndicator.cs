/*
 * Drives the blast-area marker. Awake shrinks it to 85% in x and y, StartPulsing sets the cycle
 * length, and Update spins it and eases its scale between full and shrunk.
 */
using UnityEngine;

public partial class NukeIndicator : MonoBehaviour
{
	public Renderer nukeRenderer;

	private float _pulseTimer;
	private float _pulseTime;
	private Vector3 _originalScale;
	private Vector3 _shrinkScale;

	void Awake()
	{
		_originalScale = transform.localScale;
		_shrinkScale =  new Vector3(_originalScale.x * 0.85f, _originalScale.y * 0.85f, _originalScale.z);

		transform.localScale = _shrinkScale;
	}

	public void SetColor(Color teamColor)
	{
		teamColor.a = 0.5f;
		nukeRenderer.material.color = teamColor;
	}

	public void StartPulsing(float timer)
	{
		_pulseTime = timer;
		_pulseTimer =  0;
	}

	void Update()
	{
		_pulseTimer += Time.deltaTime;
		transform.Rotate(0, 0, 0.5f);
		// At timer 0, cos gives 1 and the scale is full. At half the period it is fully shrunk.
		transform.localScale = Vector3.Lerp(_originalScale, _shrinkScale, (Mathf.Cos(2 * Mathf.PI * _pulseTimer * (1.0f / _pulseTime)) + 1) / 2);
	}
}
