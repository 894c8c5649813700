/*
 * Loads a CSV of spawn chances per support power and health-difference tier, then uses it to pick
 * a random support power weighted by how far the current side trails in health. Awake parses the
 * CSV into a threshold row and a per-type chance table. _GetRandomSupportPowerRef adds each
 * enabled type to a pool once per whole unit of its chance, then draws one entry. Chances of types
 * disabled in the rules are split evenly over the enabled ones. Static wrappers reach the single
 * scene instance, which is found lazily.
 */
using System.Collections.Generic;
using UnityEngine;

using JaldaFen;

public class SupportPowerManager : MonoBehaviour
{
	/// <summary>
	/// Pairs an upper bound on the health-difference percentage with the chance used when the
	/// difference is at or below that bound.
	/// </summary>
	struct FixedChance
	{
		public JaldaFen.Fixed threshold;
		public JaldaFen.Fixed chance;

		public FixedChance(JaldaFen.Fixed threshold, JaldaFen.Fixed chance)
		{
			this.threshold = threshold;
			this.chance = chance;
		}
	}

	private static SupportPowerManager _Instance;
	private static SupportPowerManager Instance
	{
		get
		{
			// Looked up once with FindObjectOfType and cached; if no manager is in the scene,
			// callers get null.
			if (_Instance == null)
			{
				_Instance = FindObjectOfType<SupportPowerManager>();
			}
			return _Instance;
		}
	}
		
	public TextAsset powerChanceCSV;
	public SupportPower emptySupportPower;
	public SupportPower[] supportPowers;

	private Dictionary<SupportPower.SupportType, FixedChance[]> supportPowerChances;
	private JaldaFen.Fixed[] thresholds;

	private void Awake()
	{
		ParseCSV(powerChanceCSV);
	}

	private void ParseCSV(TextAsset csv)
	{
		supportPowerChances = new Dictionary<SupportPower.SupportType, FixedChance[]>();

		var parsedCSV = CSVReader.SplitCsvGrid(csv.text);
		// Column 0 is skipped, so a CSV with five columns yields four tiers.
		int tiers = parsedCSV.GetLength(1) - 1;

		thresholds = new JaldaFen.Fixed[tiers];
		// Only supportPowers entries from index 1 up to Length-2 get a table, and CSV row i
		// supplies the chances for supportPowers[i], so the array order must match the CSV row
		// order.
		for(int i = 1; i < supportPowers.Length - 1; i++)
		{
			supportPowerChances.Add(supportPowers[i].supportType, new FixedChance[tiers]);

			for(int j = 0; j < tiers; j++)
			{
				// Row 0 holds the tier thresholds as integers, and they are written again with the
				// same values for each power.
				thresholds[j] = (JaldaFen.Fixed)int.Parse(parsedCSV[0, j + 1]);
				supportPowerChances[supportPowers[i].supportType][j] = new FixedChance((JaldaFen.Fixed)int.Parse(parsedCSV[0, j + 1]),
					(JaldaFen.Fixed)int.Parse(parsedCSV[i, j + 1]));
			}
		}
	}

	public static int GetChanceTier(JaldaFen.Fixed percentage)
	{
		return Instance._GetChanceTier(percentage);
	}

	private int _GetChanceTier(JaldaFen.Fixed percentage)
	{
		// Returns the first tier whose threshold is at least the percentage, or -1 when the
		// percentage exceeds every threshold.
		for(int i = 0; i < thresholds.Length; i++)
		{
			if (thresholds[i] >= percentage)
			{
				return i;
			}
		}

		return -1;
	}

	private JaldaFen.Fixed _GetSupportPowerSpawnChance(SupportPower.SupportType supportType, int healthDifference, bool cumulateInactives = true)
	{
		if(supportPowerChances.ContainsKey(supportType))
		{
			// Turns the raw health gap into a percentage of total health, counting each tank as
			// 100: with 3 tanks and a gap of 60, 60 / 300 * 100 = 20.
			JaldaFen.Fixed difference = (JaldaFen.Fixed)healthDifference / ((JaldaFen.Fixed)RulesPanel.TankAmount * (JaldaFen.Fixed)100) * (JaldaFen.Fixed)100;

			FixedChance[] supportPowerChance = supportPowerChances[supportType];
			for (int i = 0; i < supportPowerChance.Length; i++)
			{
				if (supportPowerChance[i].threshold >= difference)
				{
					// Uses the first tier whose threshold covers the percentage; if no tier covers
					// it, the loop ends and the method returns zero.
					return supportPowerChance[i].chance + (cumulateInactives ? GetCombinedInactiveChances(healthDifference) : JaldaFen.Fixed.Zero);
				}
			}
		}
		else 
		{
			Debug.LogError("No chance found for SupportPower: " + supportType);
		}

		return JaldaFen.Fixed.Zero;
	}

	public static SupportPower GetSupportPowerFromType(SupportPower.SupportType supportType)
	{
		return Instance._GetSupportPowerFromType(supportType);
	}

	private SupportPower _GetSupportPowerFromType(SupportPower.SupportType supportType)
	{
		if (supportType == SupportPower.SupportType.None)
		{
			// Both branches return a new copy, so the caller owns the returned instance.
			return GameObject.Instantiate(emptySupportPower);
		}

		for (int supportIter = 0; supportIter < supportPowers.Length; ++supportIter)
		{
			if (supportPowers[supportIter] != null && supportPowers[supportIter].supportType == supportType)
			{
				return GameObject.Instantiate(supportPowers[supportIter]);
			}
		}

		return null;
	}

	public static SupportPower GetRandomSupportPowerRef(Randoom random, int healthDiffOverride = 0)
	{
		return Instance._GetRandomSupportPowerRef(random, healthDiffOverride);
	}

    private SupportPower _GetRandomSupportPowerRef(Randoom random, int healthDiffOverride)
    {
		int opponentHealth = Game.Instance.CurrentMatch.playerTurn ? Game.Instance.CurrentMatch.enemyHealth : Game.Instance.CurrentMatch.playerHealth;
		int ownHealth = Game.Instance.CurrentMatch.playerTurn ? Game.Instance.CurrentMatch.playerHealth : Game.Instance.CurrentMatch.enemyHealth;
		// A positive override replaces the computed gap; otherwise the gap is how far the side
		// whose turn it is trails, or 0 when that side is level or ahead.
		int healthDiff = healthDiffOverride > 0 ? healthDiffOverride : opponentHealth > ownHealth ? (opponentHealth - ownHealth) : 0;

		List<SupportPower> possibleSupports = new List<SupportPower>();
		for (int i = 0; i < supportPowers.Length; i++)
		{
			if (supportPowers[i].supportType == SupportPower.SupportType.None ||
				supportPowers[i].supportType == SupportPower.SupportType.Random ||
				possibleSupports.Contains(supportPowers[i]) ||
				IsSupportActive(supportPowers[i].supportType) == false)
			{
				continue;
			}

			// The chance is truncated to an int and used as a weight: a type with chance 12.7 is
			// added 12 times, so each type's draw odds follow those counts.
			for (int j = 0; j < (int)_GetSupportPowerSpawnChance(supportPowers[i].supportType, healthDiff); j++)
			{
				possibleSupports.Add(supportPowers[i]);
			}
		}

		return possibleSupports[random.Next(possibleSupports.Count, "_GetRandomSupportPowerRef")];
	}

	private bool IsSupportActive(SupportPower.SupportType supportType)
	{
		bool isActive = false;
		switch (supportType)
		{
		case SupportPower.SupportType.Missiles:
			isActive = RulesPanel.EnableMissiles;
			break;
		case SupportPower.SupportType.Cannonball:
			isActive = RulesPanel.EnableWreckingBomb;
			break;
		case SupportPower.SupportType.Mines:
			isActive = RulesPanel.EnableMines;
			break;
		case SupportPower.SupportType.Blast:
			isActive = RulesPanel.EnableBlast;
			break;
		case SupportPower.SupportType.Repair:
			isActive = RulesPanel.EnableRepair;
			break;
		case SupportPower.SupportType.Laser:
			isActive = RulesPanel.EnableLaser;
			break;
		case SupportPower.SupportType.Grenades:
			isActive = RulesPanel.EnableGrenades;
			break;
		case SupportPower.SupportType.PowerUp:
			isActive = RulesPanel.EnablePowerUp;
			break;
		case SupportPower.SupportType.Shield:
			isActive = RulesPanel.EnableShield;
			break;
		case SupportPower.SupportType.Nuke:
			isActive = RulesPanel.EnableNuke;
			break;
		}

		return isActive;
	}

	private int GetActiveSupportCount()
	{
		int countActive = 0;
		for (int i = 1; i < supportPowers.Length - 1; i++)
		{
			if (IsSupportActive(supportPowers[i].supportType))
			{
				countActive += 1;
			}
		}

		return countActive;
	}

	private JaldaFen.Fixed GetCombinedInactiveChances(int healthDifference)
	{
		JaldaFen.Fixed countActive = (JaldaFen.Fixed)GetActiveSupportCount();
		JaldaFen.Fixed chance = JaldaFen.Fixed.Zero;

		// Uses the same index range as the CSV table, so only those types are summed.
		for (int i = 1; i < supportPowers.Length - 1; i++)
		{
			if (IsSupportActive(supportPowers[i].supportType) == false)
			{
				chance += _GetSupportPowerSpawnChance(supportPowers[i].supportType, healthDifference, false);
			}
		}

		// Example: if the disabled types add up to 30 and three types are enabled, each enabled
		// type gains 10; with no type enabled, the whole sum is returned.
		if (countActive > JaldaFen.Fixed.Zero)
		{
			return chance / countActive;
		}
		else
		{
			return chance;
		}
	}
}
