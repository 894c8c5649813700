using JaldaFen;
using UnityEngine;

[CreateAssetMenu]
public class MissionAsset : ScriptableObject {
	public TextAsset[] missions;
	public GestureHelper.GestureType[] gestures;
	public string[] InfoStrings;
	public bool Tutorial = false;
	public bool InstantKill;

	public SFXGroup BonusSFX = null;

	private int missionNum = 0;

	private int kills = 0;

	public void Reset() {
		missionNum = 0;
		kills = 0;
	}
	public GestureHelper.GestureType GetGesture() {
		// missionNum counts missions already handed out, so the current mission's gesture sits at
		// index missionNum - 1; before the first GetNextMission this yields None.
		if (gestures != null && missionNum - 1 >= 0 && missionNum - 1 < gestures.Length) {
			return gestures[missionNum - 1];
		}
		return GestureHelper.GestureType.None;
	}

	public string GetInfoString() {
		if (InfoStrings != null && missionNum - 1 >= 0 && missionNum - 1 < InfoStrings.Length) {
			// Once the active tank's support power has one or more hits, a Tap mission shows the
			// fixed follow-up hint instead of its own string. In manual order there may be no
			// active tank yet.
			if (Game.Instance.CurrentMatch.ActiveTank != null && Game.Instance.CurrentMatch.ActiveTank.supportPower.hits >= Fixed.One && GetGesture() == GestureHelper.GestureType.Tap) {
				return "STR_TUTORIAL_05";
			}
			return InfoStrings[missionNum - 1];
		}
		return string.Empty;
	}

	public void DestroyTarget(GameObject target) {
		if (OptionsPanel.EnableSFX) {
			// Each kill raises the bonus pitch by 0.2, so the third target plays at 1.4.
			DDAudio.PlayEffect(BonusSFX, Game.AdjustAudioPosition(target.transform.position), 1, 1 + 0.2f * kills, 0, false);
		}
		kills++;
	}

	public bool FirstMission() {
		return missionNum <= 1;
	}

	public bool HasNextMission() {
		return missionNum < missions.Length;
	}

	public void ReplayMission() {
		// Stepping back one lets the next GetNextMission return the same mission again.
		missionNum = missionNum - 1;
	}

	/// <summary>
	/// Returns null once every mission has been handed out; the kill count resets either way.
	/// </summary>
	public TextAsset GetNextMission() {
		kills = 0;
		if (missionNum < missions.Length) {
			return missions[missionNum++];
		}
		return null;
	}
}
