/*
 * Gives a fractured chunk a limited lifetime. Once KillChunk is called, the chunk is destroyed
 * after a random 3 to 5 seconds by default, fading its shader _Alpha over the final _Fade seconds.
 */
using UnityEngine;

public class TowerChunk : FracturedChunk
{
    [SerializeField]
    private float _DurationMin = 3f;

    [SerializeField]
    private float _DurationMax = 5f;

    [SerializeField]
    private float _Fade = 0.5f;

    private bool _doFade = false;
    private float _timer = 0f;
    private MaterialPropertyBlock _props = null;

    protected override void Awake()
    {
        base.Awake();
        if (Application.isPlaying)
        {
            _props = new MaterialPropertyBlock();
        }
    }

    public void KillChunk()
    {
        // The lifetime is never shorter than the fade, so the full fade plays; calling this again
        // restarts the timer.
        _timer = Mathf.Max(_Fade, Random.Range(_DurationMin, _DurationMax));
    }

    protected override void Update()
    {
        base.Update();
        if (0f < _timer)
        {
            _timer -= Time.deltaTime;
            if (0f >= _timer)
            {
                _timer = 0f;
                Destroy(this.gameObject);
            }
            else if (_timer <= _Fade)
            {
                // Apply fade
                float a = Mathf.Clamp01(_timer / _Fade);
                _props.SetFloat("_Alpha", a);
                m_rRenderer.SetPropertyBlock(_props);
            }
        }
    }
}
