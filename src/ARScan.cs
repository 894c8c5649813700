/*
 * BeginScan and EndScan are empty virtual hooks for subclasses to override.
 */
using UnityEngine;

public class ARScan : MonoBehaviour
{
	public virtual void BeginScan(Transform device, float delay)
	{
	}

	public virtual void EndScan()
	{
	}
}
