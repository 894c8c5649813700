/*
 * Pools homing missile instances up to the serialized count and, on activation, fires all of them
 * from just above the owning tank, each at a randomly chosen living tank of the opposing side.
 * _AllocateResources only appends missiles after the current list length. _ReleaseResources
 * destroys the missiles and their collision-test objects, then empties the list, so the next
 * Activate builds a full pool again. Each fired missile is added to the shared _spawnedItems list.
 */
using System.Collections.Generic;
using UnityEngine;

using JaldaFen;

public class SupportPowerMissiles : SupportPower
{
	[SerializeField]
	private HailfireMissile _MissilePrefab;
	[SerializeField]
	private int _Count = 15;
	[SerializeField]
	private float _Delay = 1.5f;
	private List<HailfireMissile> _missiles = new List<HailfireMissile>();

	protected override void _AllocateResources()
	{
		base._AllocateResources();

		// Only the tail of the list is filled: a list of 10 with _Count 15 gains indices 10 to 14,
		// and existing slots are not checked for destroyed missiles.
		if (_missiles.Count < _Count)
		{
			for (int missileIter = _missiles.Count; missileIter < _Count; ++missileIter)
			{
				string nameIndex = "_" + missileIter;
				HailfireMissile missile = GameObject.Instantiate(_MissilePrefab, Vector3.zero, Quaternion.identity);
				missile.transform.SetParent(Game.rootTransform, false);
				missile.gameObject.SetActive(false);
				missile.name = "Missile" + nameIndex;
				missile.AllocateResources(nameIndex);
				missile.pct = _NewParticleCollisionTest(this, missile);
				_missiles.Add(missile);
			}
		}
	}

	protected override void _ReleaseResources()
	{
		base._ReleaseResources();

		for (int iter = 0; iter < _missiles.Count; ++iter)
		{
			var missile = _missiles[iter];
			if (null != (Object)missile && null != missile.gameObject)
			{
				_spawnedItems.Remove(missile);

				missile.ReleaseResources();
				if (null != (Object)missile.pct)
				{
					GameObject.Destroy(missile.pct.gameObject);
					missile.pct = null;
				}
				GameObject.Destroy(missile.gameObject);
				_missiles[iter] = null;
			}
		}

		_missiles.Clear();
	}

	public override void Activate(GameObject gameObject, Randoom random, JaldaFen.Fixed2 inputDirection, SupportPower.SupportType overrideType = SupportPower.SupportType.None)
	{
		base.Activate(gameObject, random, inputDirection);

		_AllocateResources();

		JaldaFen.Fixed timeStep = JaldaFen.Fixed.Zero;
		JaldaFen.Fixed initialDelay = (JaldaFen.Fixed)_Delay;

		JaldaFen.Fixed3 position = tank.position;
		position.y += tank.extents.y;

		// Update the turret direction to reflect the Tank direction if possible, otherwise SupportPower direction
		var t = gameObject == null ? null : gameObject.GetComponent<Tank>();
		tank.SetTurretDirection((t != null ? t.direction.normalized : inputDirection));

		var match = Game.Instance.CurrentMatch;
		var isPlayer = tank.playerOwned;
		if (match.invertAllTheThings)
			isPlayer = !isPlayer;

		// The targeted side follows tank ownership, flipped when the match inverts everything; the
		// firing-range debug flag makes player tanks target the player list.
		Tank[] targets = (isPlayer && !DebugPanel.FIRING_RANGE) ? match.enemyTanks : match.playerTanks;

		// Missiles Rain

		for (int missileIter = 0; missileIter < _missiles.Count; ++missileIter)
		{
			HailfireMissile missile = _missiles[missileIter];
			missile.gameObject.SetActive(false);
			missile.gameObject.GetComponent<Renderer>().material.color = tank.colour;

			missile.position = position;

			Tank target = null;
			// Keeps drawing until it lands on a tank that is non-null and not dead; each draw
			// takes a value from the passed random source.
			do
			{
				target = targets[random.Next(0, targets.Length, "SupportPowerMissiles:Activate")];
			}
			while (null == target || target.dead);

			// Each missile also takes a random unit value from the same source.
			missile.Fire(this, tank, target, random, (JaldaFen.Fixed)random.NextUnit("SupportPowerMissiles:Activate:Fire"));
			_spawnedItems.Add(missile);

			timeStep += initialDelay;
			_active++;
		}
	}

	private void _OnMortarHitFloor(Mortar mortar)
	{
		_spawnedItems.Remove(mortar);
	}
}
