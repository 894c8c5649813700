/*
 * Each frame copies onto this transform the tracker's rotation, and its position multiplied by the
 * AR camera manager's Scalar.
 */
using UnityEngine;

public class PoseFollow : MonoBehaviour
{
	public Transform PoseTracker;

	public UnityARCameraManager ARKitCamManager;

	private void Update()
	{
		base.transform.position = PoseTracker.position * ARKitCamManager.Scalar;
		base.transform.rotation = PoseTracker.rotation;
	}
}
