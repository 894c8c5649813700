/*
 * Keeps a pool of mortar shells sized by the serialized count and, when activated, launches every
 * shell from just above the owning tank, with start times spaced by a fixed delay. Pool slots that
 * are missing, or whose objects were destroyed, are recreated in place. Fired shells are tracked
 * in the shared _spawnedItems list and drop out of it through the floor-hit callback or when
 * resources are released.
 */
using System.Collections.Generic;
using UnityEngine;

using JaldaFen;

public class SupportPowerMortar : SupportPower
{
	[SerializeField]
	private Mortar _MortarPrefab;
	[SerializeField]
	private int _Count = 15;
	[SerializeField]
	private float _Delay = 1.5f;
	private List<Mortar> _mortars = new List<Mortar>();

	protected override void _AllocateResources()
	{
		base._AllocateResources();

		for (int mortarIter = 0; mortarIter < _Count; ++mortarIter)
		{
			// Unity's null check treats destroyed objects as null, so such slots are rebuilt under
			// the same index name.
			if (_mortars.Count <= mortarIter || _mortars[mortarIter] == null || _mortars[mortarIter].gameObject == null)
			{
				string nameIndex = "_" + mortarIter;
				Mortar mortar = GameObject.Instantiate(_MortarPrefab, Vector3.zero, Quaternion.identity);
				mortar.transform.SetParent(Game.rootTransform, false);
				mortar.gameObject.SetActive(false);
				mortar.name = "Mortar" + nameIndex;
				mortar.AllocateResources(nameIndex);
				mortar.pct = _NewParticleCollisionTest(this, mortar);
				if (_mortars.Count <= mortarIter)
				{
					_mortars.Add(mortar);
				}
				else
				{
					_mortars[mortarIter] = mortar;
				}
			}
		}
	}

	protected override void _ReleaseResources()
	{
		base._ReleaseResources();

		for (int iter = 0; iter < _mortars.Count; ++iter)
		{
			Mortar mortar = _mortars[iter];
			if (null != (Object)mortar && null != mortar.gameObject)
			{
				_spawnedItems.Remove(mortar);

				mortar.ReleaseResources();
				if (null != (Object)mortar.pct)
				{
					GameObject.Destroy(mortar.pct.gameObject);
					mortar.pct = null;
				}
				GameObject.Destroy(mortar.gameObject);
				_mortars[iter] = null;
			}
		}

		_mortars.Clear();
	}

	public override void Activate(GameObject gameObject, Randoom random, JaldaFen.Fixed2 inputDirection, SupportPower.SupportType overrideType = SupportPower.SupportType.None)
	{
		base.Activate(gameObject, random, inputDirection);

		_AllocateResources();

		JaldaFen.Fixed timeStep = JaldaFen.Fixed.Zero;
		JaldaFen.Fixed initialDelay = (JaldaFen.Fixed)_Delay;

		JaldaFen.Fixed3 position = tank.position;
		position.y += tank.extents.y;

		for (int mortarIter = 0; mortarIter < _mortars.Count; ++mortarIter)
		{
			Mortar mortar = _mortars[mortarIter];
			mortar.gameObject.SetActive(false);
			mortar.gameObject.GetComponent<Renderer>().material.color = tank.colour;

			mortar.position = position;
			// timeStep is 0 for the first shell and grows by _Delay on each pass, for example 0,
			// 1.5, 3 with the default.
			mortar.Fire(tank, random, timeStep, new Mortar.MortarHitFloorDelegate(_OnMortarHitFloor));
			_spawnedItems.Add(mortar);

			timeStep += initialDelay;
			_active++;
		}
	}

	private void _OnMortarHitFloor(Mortar mortar)
	{
		// Only stops tracking the shell; the pooled object stays for reuse.
		_spawnedItems.Remove(mortar);
	}
}
