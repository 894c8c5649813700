/*
 * Holds debug switches as static flags that other code can read globally, and exposes handlers for
 * the panel's UI controls that flip those flags or step test settings stored on Game.Instance.
 * Every handler writes its change first and then calls UpdateValues, which copies the flags and
 * test settings back into the toggles and caption texts, so the panel redraws from the shared
 * state rather than from the control that fired.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugPanel : MonoBehaviour {

	public static bool CO_POWER_ENABLED;
	public static bool TAP_WEAPONS = true;
	public static bool BUMP_WEAPONS = true;
	public static bool FIRING_RANGE;
	public static bool MANUAL_ORDER;
	public static bool IAP_PURCHASED;
	public static bool REGEN_ENV = true;
	public static bool AUTO_FIRE;
	public static bool ITEM_DROPS = true;
	public static bool RAND_ITEMS = true;
	public static bool TAP_END_TURN = true;
	public static bool TAP_ANY_TANK;

	public Toggle MapToggle;
	public Toggle SeasonToggle;
	public Toggle MapRegenToggle;
	public Toggle TurnOrderToggle;
	public Toggle WeaponsToggle;
	public Toggle TapWeaponsToggle;
	public Toggle BumpWeaponsToggle;
	public Toggle IAPToggle;
	public Button FiringRangeButton;
	public Text MapSub;
	public Text SeasonSub;
	public Text WeaponsSub;

	void Awake() {
		UpdateValues();
	}

	void UpdateValues() {
		MapRegenToggle.isOn = REGEN_ENV;
		// Shown inverted: the toggle is on when MANUAL_ORDER is false.
		TurnOrderToggle.isOn = !MANUAL_ORDER;
		WeaponsToggle.isOn = ITEM_DROPS;
		TapWeaponsToggle.isOn = TAP_WEAPONS;
		BumpWeaponsToggle.isOn = BUMP_WEAPONS;
		IAPToggle.isOn = IAP_PURCHASED;
		// A null testLevel is captioned as a random map.
		MapSub.text = Game.Instance.testLevel == null ? "RANDOM_MAP" : Game.Instance.testLevel.name;
		SeasonSub.text = Game.Instance.testSeason.ToString();
		WeaponsSub.text = ITEM_DROPS ? "ITEMS" : "PICK 3";
	}

	/// <summary>
	/// The bool is not read; each call advances RandomMapIndex by one, with -1 meaning no test
	/// level. With three level assets the index runs -1, 0, 1, 2, then 3 reaches the length and
	/// wraps to -1, clearing testLevel.
	/// </summary>
	public void ChangeMapToggle(bool value) {
		Game.Instance.RandomMapIndex++;
		if (Game.Instance.RandomMapIndex >= Game.Instance.levelAssets.Length) {
			Game.Instance.RandomMapIndex = -1;
			Game.Instance.testLevel = null;
		}
		else Game.Instance.testLevel = Game.Instance.levelAssets[Game.Instance.RandomMapIndex];
		UpdateValues();
	}

	public void ChangeSeasonToggle(bool value) {
		// Cycles Summer, Autumn, Winter, Random and back to Summer; any other season leaves
		// testSeason unchanged.
		switch (Game.Instance.testSeason) {
		case Match.Season.Summer:
			Game.Instance.testSeason = Match.Season.Autumn;
			break;
		case Match.Season.Autumn:
			Game.Instance.testSeason = Match.Season.Winter;
			break;
		case Match.Season.Winter:
			Game.Instance.testSeason = Match.Season.Random;
			break;
		case Match.Season.Random:
			Game.Instance.testSeason = Match.Season.Summer;
			break;
		}
		UpdateValues();
	}

	public void ChangeMapRegenToggle(bool value) {
		REGEN_ENV = value;
		UpdateValues();
	}

	public void ChangeTurnOrderToggle(bool value) {
		MANUAL_ORDER = !value;
		UpdateValues();
	}

	public void ChangeWeaponsToggle(bool value) {
		ITEM_DROPS = value;
		WeaponsSub.text = ITEM_DROPS ? "ITEMS" : "PICK 3";
		UpdateValues();
	}

	public void ChangeTapWeaponsToggle(bool value) {
		TAP_WEAPONS = value;
		UpdateValues();
	}

	public void ChangeBumpWeaponsToggle(bool value) {
		BUMP_WEAPONS = value;
		UpdateValues();
	}

	public void ChangeIAPToggle(bool value) {
		IAP_PURCHASED = value;
		UpdateValues();
	}
}
