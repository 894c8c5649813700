/*
 * Pushes per-season colors into global shader properties. Each Gradient array is indexed by the
 * season's integer value, and the two ends of the chosen gradient become a pair of globals with
 * suffix 0 and 1. SetSeason is the static entry point and goes through a lazily found scene
 * instance. With Runtime on, Update reapplies the last season every frame, so gradient changes
 * made while running take effect at once. Winter also turns on the snow particle object.
 */
using UnityEngine;

public class EnviromentColorMapping : MonoBehaviour {

	[Header("Buildings")]
	public Gradient[] ConcreteBase;
	public Gradient[] ConcreteTrim;
	public Gradient[] ConcreteInterior;
	public Gradient[] Glass;
	public Gradient[] Roof;

	[Header("Trees")]
	public Gradient[] Leaves;
	public Gradient[] LeavesDark;
	public Gradient[] Trunk;

	[Header("Rocks")]
	public Gradient[] Rock;

	[Header("Update")]
	public bool Runtime;

	public ParticleSystem Snow;

	/// <summary>
	/// Last season applied. It holds the enum's zero value until SetSeason runs, and Update
	/// reapplies it.
	/// </summary>
	private Match.Season _season;

	private static EnviromentColorMapping _instance;
	/// <summary>
	/// Caches the first instance found in the scene. If none exists this returns null and SetSeason
	/// throws.
	/// </summary>
	public static EnviromentColorMapping Instance { 
		get {
			if(_instance == null) {
				_instance = FindObjectOfType<EnviromentColorMapping>();
			}
			return _instance;
		}
	}

	private void Update () {
		if(Runtime) {
			_SetSeason(_season);
		}
	}

	public static void SetSeason (Match.Season season) {
		Instance._SetSeason(season);
	}

	private void _SetSeason (Match.Season season) {
		_season = season;

		// Every array needs an entry for each season value or the index throws. For example, a
		// season with value 3 needs arrays of at least 4.
		Shader.SetGlobalColor("_ConcreteBase0", ConcreteBase[(int)season].Evaluate(0.0f));
		Shader.SetGlobalColor("_ConcreteBase1", ConcreteBase[(int)season].Evaluate(1.0f));

		Shader.SetGlobalColor("_ConcreteTrim0", ConcreteTrim[(int)season].Evaluate(0.0f));
		Shader.SetGlobalColor("_ConcreteTrim1", ConcreteTrim[(int)season].Evaluate(1.0f));

		Shader.SetGlobalColor("_ConcreteInterior0", ConcreteInterior[(int)season].Evaluate(0.0f));
		Shader.SetGlobalColor("_ConcreteInterior1", ConcreteInterior[(int)season].Evaluate(1.0f));

		Shader.SetGlobalColor("_Glass0", Glass[(int)season].Evaluate(0.0f));
		Shader.SetGlobalColor("_Glass1", Glass[(int)season].Evaluate(1.0f));

		Shader.SetGlobalColor("_Roof0", Roof[(int)season].Evaluate(0.0f));
		Shader.SetGlobalColor("_Roof1", Roof[(int)season].Evaluate(1.0f));

		Shader.SetGlobalColor("_Leaves0", Leaves[(int)season].Evaluate(0.0f));
		Shader.SetGlobalColor("_Leaves1", Leaves[(int)season].Evaluate(1.0f));

		Shader.SetGlobalColor("_LeavesDark0", LeavesDark[(int)season].Evaluate(0.0f));
		Shader.SetGlobalColor("_LeavesDark1", LeavesDark[(int)season].Evaluate(1.0f));

		Shader.SetGlobalColor("_Trunk0", Trunk[(int)season].Evaluate(0.0f));
		Shader.SetGlobalColor("_Trunk1", Trunk[(int)season].Evaluate(1.0f));

		Shader.SetGlobalColor("_Rock0", Rock[(int)season].Evaluate(0.0f));
		Shader.SetGlobalColor("_Rock1", Rock[(int)season].Evaluate(1.0f));

		// Snow must be assigned even outside winter, because both branches use it.
		if(season == Match.Season.Winter) {
			Snow.gameObject.SetActive(true);
		} else {
			Snow.gameObject.SetActive(false);
		}
	}
}
