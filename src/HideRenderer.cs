/*
 * Counts time down each frame and disables the Renderer when it reaches zero; a start of zero or
 * less never hides it.
 */
using UnityEngine;

public class HideRenderer : MonoBehaviour
{
    public float time;

    private Renderer _renderer;

    private void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

	// Update is called once per frame
	void Update()
    {
        if (0 < time)
        {
            time -= Time.deltaTime;

            if (0 >= time)
            {
                _renderer.enabled = false;
            }
        }	
	}
}
