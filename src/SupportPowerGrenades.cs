/*
 * Builds a pool of grenade instances up to the serialized count, then on activation fires every
 * pooled grenade from just above the owning tank, each one scheduled a fixed delay after the one
 * before. _AllocateResources fills or rebuilds pool slots, Activate fires from the pool and adds
 * each grenade to the shared _spawnedItems list, and the floor-hit callback or _ReleaseResources
 * removes it again. Activate calls _AllocateResources itself, so a pool emptied by
 * _ReleaseResources is rebuilt on the next activation.
 */
using System.Collections.Generic;
using UnityEngine;

public class SupportPowerGrenades : SupportPower
{
	[SerializeField]
	private Grenade _GrenadePrefab;
	[SerializeField]
	private int _Count = 10;
	[SerializeField]
	private float _Delay = 1.5f;
	private List<Grenade> _grenades = new List<Grenade>();

	protected override void _AllocateResources()
	{
		base._AllocateResources();

		for (int grenadeIter = 0; grenadeIter < _Count; ++grenadeIter)
		{
			// A slot is created when it does not exist yet, or rebuilt when its grenade or that
			// grenade's GameObject has been destroyed; Unity's overloaded null check makes
			// destroyed objects compare equal to null.
			if (_grenades.Count <= grenadeIter || _grenades[grenadeIter] == null || _grenades[grenadeIter].gameObject == null)
			{
				string nameIndex = "_" + grenadeIter;
				Grenade grenade = GameObject.Instantiate(_GrenadePrefab, Vector3.zero, Quaternion.identity);
				grenade.transform.SetParent(Game.rootTransform, false);
				grenade.gameObject.SetActive(false);
				grenade.name = "Grenade" + nameIndex;
				grenade.AllocateResources(nameIndex);
				grenade.pct = _NewParticleCollisionTest(this, grenade);
				// Replacing in place keeps slot i paired with the name suffix "_i".
				if (_grenades.Count <= grenadeIter)
				{
					_grenades.Add(grenade);
				}
				else
				{
					_grenades[grenadeIter] = grenade;
				}
			}
		}
	}

	protected override void _ReleaseResources()
	{
		base._ReleaseResources();

		for (int iter = 0; iter < _grenades.Count; ++iter)
		{
			Grenade grenade = _grenades[iter];
			// The cast to Object uses Unity's equality, so grenades that were already destroyed
			// are skipped rather than touched.
			if (null != (Object)grenade && null != grenade.gameObject)
			{
				_spawnedItems.Remove(grenade);

				grenade.ReleaseResources();
				if (null != (Object)grenade.pct)
				{
					GameObject.Destroy(grenade.pct.gameObject);
					grenade.pct = null;
				}
				GameObject.Destroy(grenade.gameObject);
				_grenades[iter] = null;
			}
		}

		_grenades.Clear();
	}

	public override void Activate(GameObject gameObject, Randoom random, JaldaFen.Fixed2 inputDirection, SupportType overrideType = SupportType.None)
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

		for (int grenadeIter = 0; grenadeIter < _grenades.Count; ++grenadeIter)
		{
			Grenade grenade = _grenades[grenadeIter];
			grenade.gameObject.SetActive(false);
			grenade.gameObject.GetComponent<Renderer>().material.color = tank.colour;

			if (gameObject != null && gameObject.GetComponent<Tank>() != null)
			{
				inputDirection = gameObject.GetComponent<Tank>().direction.normalized;
			}

			grenade.position = position;
			grenade.Fire(tank, inputDirection, random, timeStep, new Grenade.GrenadeHitFloorDelegate(_OnGrenadeHitFloor));
			_spawnedItems.Add(grenade);

			// With the default _Delay of 1.5, grenades get time steps 0, 1.5, 3 and so on.
			timeStep += initialDelay;
			_active++;
		}
	}

	private void _OnGrenadeHitFloor(Grenade grenade)
	{
		_spawnedItems.Remove(grenade);
	}
}
