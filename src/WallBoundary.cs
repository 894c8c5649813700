/*
 * Builds a ring of wall pieces around the map from the renderers on this object's children. Awake
 * collects the children in order. The first InitWall sets the static corners from the map size,
 * resizes the box collider and places pieces along all four edges; later calls only reactivate
 * pieces already placed, and ResetWalls hides them. Each piece gets a random spin and scale, then
 * is shifted so a mesh vertex sits on its edge line.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JaldaFen;

public class WallBoundary : MonoBehaviour
{
    public GameObject ground;
    private Renderer[] SceneWallPrefabs;
    private int _wallIndex;
    private List<Transform> _walls = new List<Transform>();
    private static WallBoundary __instance = null;
    /// <summary>
    /// Top-right and bottom-left corners in board units, written on the first build.
    /// </summary>
    public static JaldaFen.Fixed2 WALL_TR = Fixed2.zero;
    public static JaldaFen.Fixed2 WALL_BL = Fixed2.zero;
    
    /// <summary>
    /// Looked up lazily in the scene and cached.
    /// </summary>
    private static WallBoundary _Instance
    {
        get
        {
            if(__instance == null)
            {
                __instance = FindObjectOfType<WallBoundary>();
            }
            return __instance;
        }
    }
    
    void Awake()
    {
        // Child order is the order _NewWall consumes pieces.
        SceneWallPrefabs = new Renderer[transform.childCount];
        for(int i = 0; i < SceneWallPrefabs.Length; i++)
        {
            SceneWallPrefabs[i] = transform.GetChild(i).GetComponent<Renderer>();
        }
    }
    
    public void WallsIn(float zOffset = 0f)
    {
    }
    
    public void WallsOut()
    {
    }
    
    public static void InitWall(System.Random random)
    {
        _Instance._InitWall(random);
    }
    
    private void _InitWall(System.Random random)
    {
        if(_walls.Count == 0)
        {
            // Builds under identity rotation so the world-space vertex math lines up with local
            // axes; the saved rotation is restored afterward.
            Quaternion rot = transform.rotation;
            transform.rotation = Quaternion.identity;
            // With map sizes 5 and 3, the corners are (5,3) and (-5,-3) and the collider spans 10
            // by 6.
            WALL_TR = new JaldaFen.Fixed2(new Fixed(Game.MapSizeX), new Fixed(Game.MapSizeZ));
            WALL_BL = -WALL_TR;
            GetComponent<BoxCollider>().size = new Vector3(Game.MapSizeX * 2, GetComponent<BoxCollider>().size.y, Game.MapSizeZ * 2);
            float posY = 0f;
            
            // For that map the x loop covers -5 to 5, giving 22 pieces along the two z edges.
            int x1 = Mathf.RoundToInt((float)WALL_BL.x/1f);
            int x2 = Mathf.RoundToInt((float)WALL_TR.x/1f);
            for(int x = x1; x <= x2; x++)
            {
                _NewWall(new Vector3(x, posY, (float)WALL_BL.y/1f), random, 0f, 1f);
                _NewWall(new Vector3(x, posY, (float)WALL_TR.y/1f), random, 0f, 1f);
            }
            
            // The z loop then covers -3 to 3, another 14 pieces, so 36 children are needed and
            // each corner gets a piece from both loops.
            x1 = Mathf.RoundToInt((float)WALL_BL.y/1f);
            x2 = Mathf.RoundToInt((float)WALL_TR.y/1f) + 1;
            for(int z = x1; z < x2; z++)
            {
                _NewWall(new Vector3(Mathf.RoundToInt((float)WALL_BL.x/1f), posY, z), random, 1f, 0f);
                _NewWall(new Vector3(Mathf.RoundToInt((float)WALL_TR.x/1f), posY, z), random, 1f, 0f);
            }
            
            transform.rotation = rot;
        }
        else
        {
            foreach(Transform wall in _walls)
            {
                wall.gameObject.SetActive(true);
            }
        }
    }
    
    public static void ResetWalls()
    {
        _Instance._ResetWalls();
    }
    
    private void _ResetWalls()
    {
        foreach(Transform wall in _walls)
        {
            wall.gameObject.SetActive(false);
        }
    }
    
    // Returns nearest vertex coordinate to a point on a mesh
    private static Vector3 _NearestVertexToPoint(Transform transform, Vector3 point, float deltaX, float deltaZ)
    {
        // Zeroing an axis with a delta of 0 leaves only the other axis in the comparison, so the
        // search finds the vertex nearest the parent along that one axis.
        point.x *= deltaX;
        point.z *= deltaZ;
        // Convert point to local space
        point = transform.InverseTransformPoint(point);
         
        // Get mesh
        Mesh mesh = transform.GetComponent<MeshFilter>().sharedMesh;
        // Squared distances are compared, which keeps the same winner without a square root.
        float mag = Mathf.Infinity;
        Vector3 vertex = Vector3.zero;
         
        // Cycle through each vertex (triangle) in the mesh
        var verts = mesh.vertices;
        foreach (Vector3 vert in verts)
        {   
            // Multiply vertex and point by world matrix
            // to get world-space position
            Vector3 worldVert = transform.TransformPoint(vert);
            worldVert.x *= deltaX;
            worldVert.z *= deltaZ;
            // Convert world-space to local-space
            worldVert = transform.InverseTransformPoint(worldVert);
             
            // Get distance
            Vector3 diff = point - worldVert;
            float distance = diff.sqrMagnitude;
            
            // Keep track of closest point
            if (distance < mag) {
                mag = distance;
                vertex = vert;
            }
        }
        
        // Returns the winning vertex in world space, unscaled by the deltas.
        return transform.TransformPoint(vertex);
    }
    
    private void _NewWall(Vector3 position, System.Random random, float deltaX, float deltaZ)
    {
        // Each call takes the next unused child in order; _wallIndex is only incremented here.
        if(_wallIndex >= SceneWallPrefabs.Length)
        {
            Debug.LogError("Not enough walls! (" + _wallIndex + ")");
        }
        Renderer wall = SceneWallPrefabs[_wallIndex++];
        wall.gameObject.SetActive(true);
        wall.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        Transform tr = wall.transform;
        tr.SetParent(transform, false);
        tr.localPosition = position;
        // Spin uses the passed System.Random, while scale and the _Lerp value below use Unity's
        // global Random.
        tr.Rotate(0, (float)(random.NextDouble() * 360), 0);
        tr.localScale *= UnityEngine.Random.Range(0.5f, 0.85f);
        
        // The shift applies only along the axis across the edge, since the other axis is
        // multiplied by a delta of 0.
        Vector3 offsetPos = _NearestVertexToPoint(tr, transform.position, deltaX, deltaZ);
        position.x += (tr.transform.position.x - offsetPos.x) * deltaX; // Fix position so the mesh corner is exactly on the grid
        position.z += (tr.transform.position.z - offsetPos.z) * deltaZ;
        tr.localPosition = position;
        
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        // A property block gives each piece its own _Lerp value without creating new material
        // instances.
        mpb.SetFloat("_Lerp", UnityEngine.Random.value);
        wall.SetPropertyBlock(mpb);
        
        _walls.Add(tr);
    }
}
