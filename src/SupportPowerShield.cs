/*
 * Turns on the owning tank's shield after the base activation; allocation and release only defer
 * to the base class.
 */
using UnityEngine;

using JaldaFen;

public class SupportPowerShield : SupportPower
{
	protected override void _AllocateResources()
	{
		base._AllocateResources();
	}

	protected override void _ReleaseResources()
	{
		base._ReleaseResources();
	}

	public override void Activate(GameObject gameObject, Randoom random, JaldaFen.Fixed2 inputDirection, SupportPower.SupportType overrideType = SupportPower.SupportType.None)
	{
		base.Activate(gameObject, random, inputDirection);

		_AllocateResources();

		tank.ActivateShield();
	}
}
