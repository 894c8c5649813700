/*
 * Scatters randomly chosen detail prefabs across the bottom of a placement collider's bounds,
 * keeping each part's footprint inside those bounds on x and z. It later removes them either at
 * once or after a staggered delay.
 */
using UnityEngine;

public class TowerRoofDetails : MonoBehaviour
{
    public GameObject[] detailsPrefabs;
    public Collider placementCollider;

    private GameObject[] _spawnedRoofParts;

    public void SpawnDetails()
    {
        // Unity's integer Random.Range excludes the maximum, so this yields 2.
        int count = Random.Range(2, 3);
        _spawnedRoofParts = new GameObject[count];

        Vector3 bCenter = placementCollider.bounds.center;
        Vector3 bExtent = placementCollider.bounds.extents;

        for (int i = 0; i < count; i++)
        {
            GameObject spawnedPart = _spawnedRoofParts[i] = Instantiate(detailsPrefabs[Random.Range(0, detailsPrefabs.Length)]);
            spawnedPart.transform.SetParent(transform, false);
            spawnedPart.transform.localScale = Vector3.one * 1f;

            // Each part's renderer half-size narrows the random range so the part fits inside the
            // bounds on x and z; y is fixed at the bottom of the bounds.
            Vector3 partExtent = spawnedPart.GetComponent<Renderer>().bounds.extents;
            spawnedPart.transform.position = bCenter + new Vector3(Random.Range(-bExtent.x + partExtent.x, bExtent.x - partExtent.x), -bExtent.y, Random.Range(-bExtent.z + partExtent.z, bExtent.z - partExtent.z));
        }
    }

    public void DestroyDetails(float delay)
    {
        for (int i = 0; i < _spawnedRoofParts.Length; i++)
        {
            // Each part gets up to 2 extra random seconds, so the parts disappear one after
            // another.
            Destroy(_spawnedRoofParts[i], delay + Random.Range(0f, 2f));
        }
        _spawnedRoofParts = null;
    }

    public void DeleteDetails()
    {
        for (int i = 0; i < _spawnedRoofParts.Length; i++)
        {
            Destroy(_spawnedRoofParts[i]);
        }
        _spawnedRoofParts = null;
    }
}
