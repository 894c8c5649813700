/*
 * Each frame sets forward to point straight away from arCamera.
 */
using UnityEngine;

public class LookAt : MonoBehaviour {

	public Transform arCamera;

	private void Update () {
		transform.forward = -(arCamera.transform.position - transform.position).normalized;
	}
}
