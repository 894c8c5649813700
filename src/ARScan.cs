using UnityEngine;

public class ARScan : MonoBehaviour
{
	public virtual void BeginScan(Transform device, float delay)
	{
		base.gameObject.SetActive(true);
	}

	public virtual void EndScan()
	{
		base.gameObject.SetActive(false);
	}
}
