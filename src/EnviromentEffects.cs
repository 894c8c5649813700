/*
 * Turns on the effect objects for the current match's season after switching every season's
 * effects off, so only one set stays active. It falls back to Summer when there is no current
 * match.
 */
using UnityEngine;

public class EnviromentEffects : MonoBehaviour
{
    public GameObject[] summerEffects;
    public GameObject[] autumnEffects;
    public GameObject[] winterEffects;
    public GameObject[] rainEffects;
	public GameObject[] cherryEffects;

    private GameObject[][] _effects;

    private void CreateEffectArray()
    {
        // Position in this array is what (int)season indexes, so season value 2 selects
        // winterEffects.
        _effects = new[] { summerEffects, autumnEffects, winterEffects, rainEffects, cherryEffects };
    }

    public void Init()
    {
        Match.Season season = (Game.Instance.CurrentMatch != null) ? Game.Instance.CurrentMatch.season : Match.Season.Summer;
        int seasonIndex = (int)season;

        CreateEffectArray();
        DisableAllEffects();

        // The array has five entries, so a season value of 5 or more logs an error and leaves all
        // effects off.
        if (_effects.GetLength(0) <= seasonIndex)
        {
            Debug.LogError("No " + season.ToString() + " season eviroment effects");
        }
        else if (_effects[seasonIndex] != null && _effects[seasonIndex].Length > 0)
        {
            for (int i = 0; i < _effects[seasonIndex].Length; ++i)
            {
                _effects[seasonIndex][i].SetActive(true);
            }
        }
    }

    public void DisableAllEffects()
    {
        // Before Init has built the array, _effects is null and nothing happens.
        if (_effects != null && _effects.GetLength(0) > 0)
        {
            for (int i = 0; i < _effects.GetLength(0); ++i)
            {
                if (_effects[i] != null && _effects[i].Length > 0)
                {
                    for (int j = 0; j < _effects[i].Length; ++j)
                    {
                        _effects[i][j].SetActive(false);
                    }
                }
            }
        }
    }
}
