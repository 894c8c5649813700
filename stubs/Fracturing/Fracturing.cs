// Stand-in for the fracturing asset's FracturedObject and FracturedChunk: chunks are detached when asked and the listener is told; no physics.
using System.Reflection;
using UnityEngine;

public class FracturedChunk : MonoBehaviour
{
    public Renderer m_rRenderer;
    internal bool _detached;

    protected virtual void Awake() => m_rRenderer = GetComponent<Renderer>();

    protected virtual void Update() { }
}

public class FracturedObject : MonoBehaviour
{
    public GameObject SingleMeshObject;
    public bool IsUsingSingleMeshObjectDraw;
    public GameObject EventDetachedAnyCallGameObject;
    public string EventDetachedAnyCallMethod;

    public void SetSingleMeshVisibility(bool visible)
    {
        if (SingleMeshObject == null) return;
        foreach (Renderer r in SingleMeshObject.GetComponents<Renderer>()) r.enabled = visible;
    }

    public void CollapseChunks() => DetachAll();

    // Without physics an explosion just lets every chunk go.
    public void Explode(Vector3 position, float radius, Vector3 velocity) => DetachAll();

    /// <summary>
    /// Every argument is ignored and all chunks are detached, however far they are from the
    /// position. The asset's explosion acts only on chunks within the radius.
    /// </summary>
    public void Explode(Vector3 position, float force, float radius, bool alsoExplodeFree, bool infoOnly, bool alsoDetachStatic, bool checkStructureIntegrity) => DetachAll();

    public void DeleteChunks()
    {
        foreach (FracturedChunk chunk in GetComponentsInChildren<FracturedChunk>(true)) Destroy(chunk.gameObject);
    }

    private void DetachAll()
    {
        foreach (FracturedChunk chunk in GetComponentsInChildren<FracturedChunk>(true))
        {
            if (chunk._detached) continue;
            chunk._detached = true;
            TellDetached(chunk);
        }
    }

    // Calls the named method, taking the chunk, on the listener object's behaviours.
    private void TellDetached(FracturedChunk chunk)
    {
        if (EventDetachedAnyCallGameObject == null || string.IsNullOrEmpty(EventDetachedAnyCallMethod)) return;
        foreach (MonoBehaviour b in EventDetachedAnyCallGameObject.GetComponents<MonoBehaviour>())
        {
            MethodInfo m = b.GetType().GetMethod(EventDetachedAnyCallMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new[] { typeof(FracturedChunk) }, null);
            m?.Invoke(b, new object[] { chunk });
        }
    }
}
