using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.iOS;

namespace GoogleARCore.HelloAR
{
	/// <summary>
	/// Android AR hit testing against the detected planes, in tracking space (unscaled: ARTarget scales the
	/// result by the world scalar).
	/// </summary>
	public class AndroidARController
	{
		public static readonly AndroidARController Instance = new AndroidARController();

		public bool HitPointARTest(ARPoint point, out Vector3 hitPos, out Quaternion hitRot)
		{
			List<ARHitTestResult> list = UnityARSessionNativeInterface.GetARSessionNativeInterface().HitTest(point, ARHitTestResultType.ARHitTestResultTypeExistingPlane);
			if (0 < list.Count)
			{
				hitPos = UnityARMatrixOps.GetPosition(list[0].worldTransform);
				hitRot = UnityARMatrixOps.GetRotation(list[0].worldTransform);
				return true;
			}
			hitPos = Vector3.zero;
			hitRot = Quaternion.identity;
			return false;
		}
	}
}
