/*
 * Scene singleton that holds collision debug-draw switches and prefab references. Instance finds
 * it lazily with FindObjectOfType and caches it.
 */
using UnityEngine;
public class CollisionDebugDraw : MonoBehaviour {

	private static CollisionDebugDraw _instance;
	private const int SHOT_PLOT_SPHERE_COUNT = 240;
	private const float SHOT_PLOT_SPHERE_SIZE = .1f;
	public Camera DebugCamera;
	public GameObject sphereBounds;
	public GameObject shotSphere;
	public GameObject wallBounds;
	public bool DRAW_COLLIDER_SPHERES = true;
	public bool DRAW_SHOT_PLOTTER = true;

	public static CollisionDebugDraw Instance
	{
		get
		{
			// The scene search runs only while nothing is cached. If no CollisionDebugDraw exists,
			// it runs again on every access and returns null.
			if (_instance == null)
				_instance = GameObject.FindObjectOfType<CollisionDebugDraw>();
			return _instance;
		}
	}

	void Start ()
	{
	}

	public void NewObstacles()
	{
	}

	public void DrawShotPlot(Tank tank, Vector2 direction)
	{
	}
	
	public void HideShotPlot()
	{
	}

	void LateUpdate() {
	}
	
}
