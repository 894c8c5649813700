/*
 * Obstacle variant that runs the base Init, which builds extents, sink timing and arrays, and then
 * caches its Animator. It also declares knock timing constants and overrides the knock hooks.
 */
using UnityEngine;

public class Obstacle_Tree : Obstacle
{
    private const float DISTANCE_FALLOFF = 1.5f;
    private const float RETURN_SMOOTH = 2.5f;
    private const float KNOCK_TIME = 0.1f;
    private const float KNOCK_DELAY_MODIFIER = 0.02f;

    private Animator _animator;
    private float _return_smooth_offset;
	private float _knockDelay = 0.0f;
	private float _knockLerp = 0.0f;

	public override void Init(Randoom random, int option_1, int option_2, FixedObject.ExtentsShape extentShape, Color debugColour)
    {
        base.Init(random, option_1, option_2, extentShape, debugColour);

        // GetComponent returns null when no Animator is attached, so _animator may be null.
        _animator = GetComponent<Animator>();    
    }

	public override void Knock(Vector2 sourcePosition)
	{
	}

    private void PerformKnock()
    {
    }

	public override void UpdateKnock()
    {
    }
}
