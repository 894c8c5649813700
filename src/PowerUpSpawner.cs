/*
 * A scene singleton that drops air drops at random visible ground points, picks power-ups by
 * per-prefab chance rolls and keeps a list of spawned power-ups.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerUpSpawner : MonoBehaviour
{
public const float CENTER_RANGE = 3f;

 private static PowerUpSpawner _instance;

 public AirDrop airDropPrefab;
 public PowerUp[] powerUpPrefabs;
 
 private List<PowerUp> _powerUps;
 
 public static PowerUpSpawner Instance
 {
   get
   {
     // Found lazily in the scene on first access; stays null if the scene has none.
     if(_instance == null)
       _instance = FindObjectOfType<PowerUpSpawner>();
     return _instance;
   }
 }
  
 public PowerUp[] PowerUps
 {
   get
   {
     // Returns a copy, so callers cannot change the tracked list.
     return _powerUps.ToArray();
   }
 }
 
 private void Awake(){
   _powerUps = new List<PowerUp> ();
 }

 public AirDrop SpawnAirDrop()
 {
 if (null != airDropPrefab) {
     // Find out where to drop an object
     Plane plane = new Plane(Vector3.up,0.0f);
     Vector2 screenCorner = new Vector2(Screen.width,Screen.height);
     Ray ray = Camera.main.ScreenPointToRay(screenCorner);
     float rayDistance;
     plane.Raycast(ray, out rayDistance);
     Vector3 corner = ray.GetPoint(rayDistance);
     
     // On each axis, a random distance from CENTER_RANGE to one unit inside the corner, with a
     // random sign, keeps drops away from the centre.
     Vector3 pos = new Vector3(
       (Random.value > 0.5f ? -1f : 1f) * UnityEngine.Random.Range (CENTER_RANGE, corner.x - 1f),
       0.75f,
       (Random.value > 0.5f ? -1f : 1f) * Random.Range (CENTER_RANGE, corner.z - 1f)
     );

     // The drop starts 13 units above and 13 units along z from its target.
     AirDrop airDrop = GameObject.Instantiate (airDropPrefab.gameObject, pos + new Vector3 (0f, 13f, 13f), airDropPrefab.transform.rotation).GetComponent<AirDrop>();
     airDrop.targetPosition = pos;

     return airDrop;
   }
   return null;
 }

 public PowerUp GetPowerUp()
 {
   List<PowerUp> powerUps = new List<PowerUp>();
   if(powerUpPrefabs != null){
     foreach (PowerUp pu in powerUpPrefabs) {
       // Each prefab rolls independently. One is then picked uniformly among those that passed, or
       // null if none did; a chance of 1 always passes.
       if(Random.value <= pu.chance){
         powerUps.Add(pu);
       }
     }
   }
   if (powerUps.Count > 0) {
     return powerUps [Random.Range (0, powerUps.Count)];
   }
   return null;
 }

 public void SpawnPowerUp(PowerUp powerUp, Tank creator, Vector3 position)
 {
   PowerUp pu = GameObject.Instantiate(powerUp, new Vector3(position.x, 0.5f, position.z), Quaternion.identity).GetComponent<PowerUp>();
   _powerUps.Add (pu);
   pu.SetCreator (creator);
 }

 public void DestroyPowerUp(PowerUp powerUp){
   // Only stops tracking the power-up; the object itself is not destroyed here.
   _powerUps.Remove (powerUp);
 }
}
