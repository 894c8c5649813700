/*
 * Declares a prefab-to-array dictionary and a RequestPool method whose body is empty.
 */
using UnityEngine;

using System.Collections.Generic;

public class PoolManager : MonoBehaviour {

	private Dictionary<GameObject, GameObject[]> _pools;

	public void RequestPool (GameObject gameObject, int count) {
		
	}

}
