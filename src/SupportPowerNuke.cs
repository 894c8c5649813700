/*
 * Manages a single nuke object whose flight spans turns. Activate registers the power with the
 * current match, creates the nuke if needed, and fires it with the match's current turn count and
 * _TurnCounter. _active counts the phases in which the match should wait, and WaitForNuke exposes
 * that count. Three callbacks change it: the end of the launch lowers it, the return raises it,
 * and the floor hit lowers it and stops tracking the nuke.
 */
using System.Collections.Generic;
using UnityEngine;

using JaldaFen;

public class SupportPowerNuke : SupportPower
{
	[SerializeField]
	private Nuke _NukePrefab;
	private Nuke _nuke;

	[SerializeField]
	private int _TurnCounter = 2;

	public bool WaitForNuke
	{
		get
		{
			return _active > 0;
		}
	}

	protected override void _AllocateResources()
	{
		base._AllocateResources();

		// Created only when the nuke is absent or its object has been destroyed.
		if (_nuke == null || _nuke.gameObject == null)
		{
			string nameIndex = "_0";
			Nuke nuke = GameObject.Instantiate(_NukePrefab, Vector3.zero, Quaternion.identity);
			nuke.transform.SetParent(Game.rootTransform, false);
			nuke.gameObject.SetActive(false);
			nuke.name = "Nuke";
			nuke.AllocateResources(nameIndex);
			_nuke = nuke;
		}
	}

	protected override void _ReleaseResources()
	{
		base._ReleaseResources();

		var nuke = _nuke;
		if (null != (Object)nuke && null != nuke.gameObject)
		{
			_spawnedItems.Remove(nuke);

			nuke.ReleaseResources();
			if (null != (Object)nuke.pct)
			{
				GameObject.Destroy(nuke.pct.gameObject);
				nuke.pct = null;
			}
			GameObject.Destroy(nuke.gameObject);
			_nuke = null;
		}
	}

	public override void ParticleDeath()
	{
		base.ParticleDeath();
        // Unregisters from the match only when a match exists.
        if (Game.Instance.CurrentMatch != null)
				Game.Instance.CurrentMatch.RemoveNuke (this);
	}

	public override void Activate(GameObject gameObject, Randoom random, JaldaFen.Fixed2 inputDirection, SupportPower.SupportType overrideType = SupportPower.SupportType.None)
	{
        if (Game.Instance.CurrentMatch != null)
            Game.Instance.CurrentMatch.AddNuke(this);

        _AllocateResources();

		JaldaFen.Fixed timeStep = JaldaFen.Fixed.Zero;

		JaldaFen.Fixed3 position = tank.position;
		position.y += tank.extents.y;

		Nuke nuke = _nuke;
		nuke.gameObject.SetActive(false);
		// The nuke stays inactive until Fire, and its colour follows the owning tank.
		nuke.gameObject.GetComponent<Renderer>().material.color = tank.colour;
		nuke.position = position;
		nuke.Fire(this, Game.Instance.CurrentMatch.turnCount, _TurnCounter, tank, random, timeStep,
			new Nuke.NukeHitFloorDelegate(_OnNukeLaunchFinished),
			new Nuke.NukeHitFloorDelegate(_OnNukeReturn),
			new Nuke.NukeHitFloorDelegate(_OnNukeHitFloor));
		_spawnedItems.Add(nuke);

		// Example: the launch sets _active to 1, finishing the launch drops it to 0, the return
		// raises it to 1, and hitting the floor brings it back to 0.
		_active++;
	}

	private void _OnNukeLaunchFinished(Nuke nuke)
	{
		_active--;
	}

	private void _OnNukeReturn(Nuke nuke)
	{
		_active++;
	}

	private void _OnNukeHitFloor(Nuke nuke)
	{
		_active--;
		_spawnedItems.Remove(nuke);
	}
}
