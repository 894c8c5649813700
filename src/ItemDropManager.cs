/*
 * Keeps the list of live item drops and the designer spawn points with their floor markers, and
 * spawns new drops. The static methods forward to one instance found lazily in the scene. The
 * match calls FixedUpdateItemDrops to tick every drop, SpawnItemDrop to add one and Reset to clear
 * state. Drops remove themselves through RemoveItemDrop when they are destroyed.
 */
using System.Collections.Generic ;

using UnityEngine ;

using JaldaFen ;

///
/// Manages Item Drop object skin setup, Support Power assignment and initialisation, and designer level Spawn Positions.
/// 
public class ItemDropManager : MonoBehaviour
{
    private static ItemDropManager __instance = null ;

	/// <summary>
	/// The instance is cached after the first lookup, and FindObjectOfType runs again only while
	/// nothing is cached.
	/// </summary>
	private static ItemDropManager _Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = FindObjectOfType<ItemDropManager>() ;
			}
			return __instance ;
		}
	}
    
    /// <summary>
    /// ITEM_DROP_TIME is how long a crate takes to fall. ITEM_DROP_HEIGHT is the height where drops
    /// start and where the plane flies.
    /// </summary>
    public static readonly Fixed ITEM_DROP_TIME = (Fixed)1.5m ;
    public static readonly Fixed ITEM_DROP_HEIGHT = new Fixed(15) ;
    
    public ItemDrop ItemDropPrefab ;

    public GameObject DropMarkerPrefab ;
    
    public ItemDropPlane ItemDropPlanePrefab ;
    
    private List<ItemDrop> _itemDrops ;

    private List<GameObject> _dropMarkers ;

    /// <summary>
    /// Maps each spawn point to a power type. None means the power is chosen when the crate is
    /// collected.
    /// </summary>
    private Dictionary<Fixed2, SupportPower.SupportType> _spawnPoints ;

    /// <summary>
    /// Remembers the last chosen point, so that consecutive drops avoid the same spot when another
    /// one is free.
    /// </summary>
    private Fixed2 _previousSpawnPos ;

#region Accessors

	public static ItemDrop[] ItemDrops { get { return _Instance._itemDrops.ToArray() ; } }

	public static int ItemDropCount { get { return _Instance._itemDrops.Count ; } }

	public Dictionary<Fixed2, SupportPower.SupportType> spawnPoints { get { return _Instance._spawnPoints ; } }

	public static int SpawnCount { get { return _Instance._spawnPoints.Count ; } }

#endregion

    private void Awake()
    {
        _itemDrops      = new List<ItemDrop>() ;
        _dropMarkers    = new List<GameObject>() ;
        _spawnPoints    = new Dictionary<Fixed2, SupportPower.SupportType>() ;
    }

    public static void Reset()
    {
		_Instance._Reset() ;
    }
    
    /// <summary>
    /// Reset forgets the drops without destroying their objects. Only the markers are destroyed.
    /// </summary>
    private void _Reset()
    {
        _itemDrops.Clear() ;
        _spawnPoints.Clear();

        foreach (GameObject marker in _dropMarkers)
            Destroy(marker);
        _dropMarkers.Clear();
    }

    public static void AddSpawnPoint(SupportPower.SupportType powerType, Fixed2 point)
    {
		_Instance._AddSpawnPoint(powerType, point) ;
    }
    
    private void _AddSpawnPoint(SupportPower.SupportType powerType, Fixed2 point)
    {
        // A repeated point only changes its power type, so each point keeps exactly one marker.
        if (_spawnPoints.ContainsKey(point))
        {
            _spawnPoints[point] = powerType;
        }
        else
        {
            _spawnPoints.Add(point, powerType) ;

            GameObject marker = Instantiate(DropMarkerPrefab) ;
            
            marker.transform.SetParent(transform, false) ;
            
            // The marker sits 0.01 above the floor.
            marker.transform.localPosition = new Vector3((float)point.x, 0.01f, (float)point.y) ;
            
            _dropMarkers.Add(marker) ;
        }
    }
    
    public static void SpawnItemDrop(Randoom random, bool useSpawns = true, bool spawnImmediate = false)
    {
		_Instance._SpawnItemDrop(random, useSpawns, spawnImmediate) ;
    }
    
    private void _SpawnItemDrop(Randoom random, bool useSpawns, bool spawnImmediate)
    {
        Fixed2 spawnPos = Fixed2.zero ;

        SupportPower.SupportType powerType = SupportPower.SupportType.None ;

        if (useSpawns)
        {
            List<Fixed2> freeSpawns = new List<Fixed2>();
            
            foreach(Fixed2 key in _spawnPoints.Keys) 
            {
				// A spawn point is free when no tank obstructs it within 0.5 and no live drop has
				// it as its spawnPos.
				if (!CollisionResolver.TestObstructionAtPosition(key, (Fixed)0.5m, Game.Instance.CurrentMatch.tanks))
				{
					bool occupied = false ;
					
					for (int j = 0; j < _itemDrops.Count; ++j)
					{
						if (_itemDrops[j].spawnPos == key)
						{
							occupied = true ;
                            
							break ;
						}
					}
					
					if (!occupied) freeSpawns.Add(key) ;
				}
            }
            
            if (freeSpawns.Count > 0)
            {
                do
				{
					// The random index is turned into a key by walking the free list. The draw
					// repeats while it equals the previous point and another point exists, so a
					// single free point is reused even if it was the last one.
					int rand = random.Next(freeSpawns.Count, "ItemDrop:_SpawnItemDrop") ;
                    
					foreach(Fixed2 key in freeSpawns)
                    {
                        if (rand==0) 
                        {
                            spawnPos  = key ; 
                            powerType = _spawnPoints[spawnPos] ;
                            
                            break ;
                        }
                        rand--;
                    }
				}
                while(_previousSpawnPos == spawnPos && freeSpawns.Count>1);
            }
            else
            {
                // With no free point, nothing spawns and _previousSpawnPos keeps its old value.
                return ;
            }
        }
        else
        {
            List<Fixed2> validSpawns = new List<Fixed2>();
			// Without spawn points, any obstacle-free grid cell qualifies, except the last z row.
			// powerType stays None, so the power is chosen at collection.
			for (int y = 0; y < Game.MapSizeZ - 1; y++)
			{
				for (int x = 0; x < Game.MapSizeX; x++)
				{
					if (ObstacleManager.GetTypeAtGridPos(x, y) == Obstacle.ObstacleType.None)
					{
						validSpawns.Add(new Fixed2(x, y));
					}
				}
			}
			
			// An empty list would throw here.
			spawnPos = validSpawns[random.Next(validSpawns.Count, "ItemDropManager:_SpawnItemDrop")];
		}
        
		_previousSpawnPos = spawnPos ;
		
		ItemDrop newDrop = Instantiate(ItemDropPrefab) ;
       
		newDrop.transform.SetParent(transform, false) ;
        
        if (!spawnImmediate)
        {
            ItemDropPlane dropPlane = Instantiate(ItemDropPlanePrefab) ;
            
            dropPlane.transform.SetParent(transform, false) ;

            // The plane's path is centred on spawnPos, and the delay is half the flight time: 2.5
            // of 5 seconds. The crate is therefore released as the plane passes overhead.
            dropPlane.BeginFlight(spawnPos) ;
            
            newDrop.StartDrop(
                new Fixed3(spawnPos.x, ITEM_DROP_HEIGHT, spawnPos.y),
                powerType == SupportPower.SupportType.None ? null : SupportPowerManager.GetSupportPowerFromType(powerType),
                ItemDropPlane.FLIGHT_TIME/Fixed.Two,
                dropPlane) ;
        }
        else
        {
            newDrop.PlaceImediate(
            new Fixed3(spawnPos.x, ITEM_DROP_HEIGHT, spawnPos.y),
            powerType == SupportPower.SupportType.None ? null : SupportPowerManager.GetSupportPowerFromType(powerType));
        }
        
		_itemDrops.Add(newDrop) ;
    }

	public static void FixedUpdateItemDrops()
    {
		_Instance._FixedUpdateItemDrops() ;
    }
    
    private void _FixedUpdateItemDrops()
    {
        for (int i = 0 ; i < _itemDrops.Count ; i++)
        {
            _itemDrops[i].FixedTick() ;
        }
		
    }
    
	public static void RemoveItemDrop(ItemDrop itemDrop)
    {
		// Skips the call when no manager instance can be found or when no drop is given.
		if (_Instance != null && itemDrop != null)
		{
			_Instance._RemoveItemDrop(itemDrop) ;
		}
    }

	private void _RemoveItemDrop(ItemDrop itemDrop)
    {
		if (_itemDrops.Contains(itemDrop))
        {
			_itemDrops.Remove(itemDrop) ;
        }
    }
}
