/*
 * Marks a weak spot whose direction is its XZ position normalized after base setup.
 */
using UnityEngine;
using JaldaFen;

public class WeakSpot : FixedObject {
	public SpriteRenderer weakSpotIndicator;
	public SpriteRenderer criticalHitIndicator;
	public Fixed2 direction;

	protected override void Awake() {
		base.Awake();
		direction = positionXZ.normalized;
	}
}
