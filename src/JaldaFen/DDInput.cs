/*
 * Forwards axis reads unchanged to Unity's Input.GetAxis, so names must match axes defined in the
 * project's input settings.
 */
using UnityEngine;

namespace JaldaFen 
{
	//-------------------------------------------------------------------------

	public static class DDInput 
	{
		//-------------------------------------------------------------------------
		// Public

		public static float GetAxis(string axisName)
		{
			return Input.GetAxis(axisName);
		}
	}
}
