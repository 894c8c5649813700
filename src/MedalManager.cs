/*
 * Keeps the ordered list of medals on screen and turns each award into a queued Medal, also
 * counting the award in PlayerPrefs under the type's name.
 */
using System.Collections.Generic;
using UnityEngine;

public class MedalManager : MonoBehaviour
{
	private static MedalManager _Instance;

	public RectTransform DisplayArea;

	public Medal MedalPrefab;

	private List<Medal> _activeMedals;

	public static MedalManager Instance
	{
		get
		{
			if (MedalManager._Instance == null)
			{
				MedalManager._Instance = UnityEngine.Object.FindObjectOfType<MedalManager>();
			}
			return MedalManager._Instance;
		}
	}

	private void Awake()
	{
		this._activeMedals = new List<Medal>();
	}

	public static void NewMedal(Medal.MedalType medalType)
	{
		if (!Game.MISSION_MODE)
		{
			MedalManager.Instance._NewMedal(medalType);
		}
	}

	private void _NewMedal(Medal.MedalType medalType)
	{
		Medal medal = UnityEngine.Object.Instantiate<Medal>(this.MedalPrefab, this.DisplayArea);
		// As first sibling it draws behind the medals already in the area.
		medal.transform.SetAsFirstSibling();
		medal.CreateMedal(medalType, this.DisplayArea);
		// The list length is the slot, so with none active it gets 0 and shows at once.
		medal.QueueMedal(this._activeMedals.Count);
		this._activeMedals.Add(medal);
		PlayerPrefs.SetInt(medalType.ToString(), PlayerPrefs.GetInt(medalType.ToString(), 0) + 1);
	}

	public static void RemoveMedal(Medal medal)
	{
		MedalManager.Instance._RemoveMedal(medal);
	}

	/// <summary>
	/// Re-slotting after a removal promotes the new head to index 0, which ShowMedal then hides and
	/// destroys in turn, chaining the queue.
	/// </summary>
	private void _RemoveMedal(Medal medal)
	{
		if (this._activeMedals.Contains(medal))
		{
			this._activeMedals.Remove(medal);
		}
		for (int i = 0; i < this._activeMedals.Count; i++)
		{
			this._activeMedals[i].QueueMedal(i);
		}
	}
}
