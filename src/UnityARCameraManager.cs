using System;
using UnityEngine;
using UnityEngine.XR.iOS;

/// <summary>
/// Drives the AR world camera: the world scale (tracked positions are multiplied by Scalar) and a
/// callback that runs after each camera update.
/// </summary>
public class UnityARCameraManager : MonoBehaviour
{
	public Camera arCamera;

	private Action<Camera> _updateDelegate;

	public float Scalar { get; set; } = 1f;

	public void SetUpdateDelegate(Action<Camera> updateDelegate)
	{
		_updateDelegate = updateDelegate;
	}

	/// <summary>
	/// Restarts tracking: the camera goes back to the tracking origin.
	/// </summary>
	public void Reset()
	{
		arCamera.transform.localPosition = Vector3.zero;
		arCamera.transform.localRotation = Quaternion.identity;
	}

	private void Update()
	{
		UnityARSessionNativeInterface session = UnityARSessionNativeInterface.GetARSessionNativeInterface();
		Matrix4x4 pose = session.GetCameraPose();
		arCamera.transform.localPosition = UnityARMatrixOps.GetPosition(pose) * Scalar;
		arCamera.transform.localRotation = UnityARMatrixOps.GetRotation(pose);
		arCamera.fieldOfView = session.GetCameraFieldOfView();
		if (_updateDelegate != null)
		{
			_updateDelegate(arCamera);
		}
	}
}
