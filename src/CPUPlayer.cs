using System.Collections.Generic;
using UnityEngine;
using JaldaFen;

/// <summary>
/// Plays the red side's turns in a single-player match: it picks a living blue tank and launches the
/// active red tank at it through the same Match calls a drag makes, aiming off by an error that
/// RulesPanel.CPUDifficulty sets. It draws from the match's own random, so a match replays the same
/// for the same seed.
/// </summary>
public class CPUPlayer : MonoBehaviour
{
    private const float THINK_TIME = 1.5f;
    // Largest aim error in degrees, by RulesPanel.AIDifficulty (Easy, Normal, Hard).
    private static readonly int[] AIM_ERROR = { 20, 10, 3 };

    private float _thinkTimer = THINK_TIME;

    void Update()
    {
        Match match = Game.Instance.CurrentMatch;
        if (match == null || !Game.AI_MODE || Game.MISSION_MODE || match.CurrentState != Match.MatchState.EnemyTurn || !match.allowInput)
        {
            _thinkTimer = THINK_TIME;
            return;
        }

        _thinkTimer -= Time.deltaTime;
        if (_thinkTimer > 0f)
        {
            return;
        }
        _thinkTimer = THINK_TIME;

        Tank tank = match.ActiveTank;
        List<Tank> targets = new List<Tank>();
        foreach (Tank t in match.playerTanks)
        {
            if (!t.dead && t.gameObject.activeInHierarchy)
            {
                targets.Add(t);
            }
        }
        if (tank == null || targets.Count == 0)
        {
            return;
        }

        Tank target = targets[match.random.Next(0, targets.Count, "CPUPlayer : target =")];
        Fixed2 force = Aim(tank.positionXZ, target.positionXZ, RulesPanel.CPUDifficulty, match.random);
        match.DirectActiveTank(tank, force);
        tank.power = Fixed.Zero;
        match.SendInput(tank, force, Fixed.Zero);
    }

    /// <summary>
    /// Full power from one point at another, turned by a random error within the difficulty's
    /// largest aim error.
    /// </summary>
    public static Fixed2 Aim(Fixed2 from, Fixed2 to, RulesPanel.AIDifficulty difficulty, Randoom random)
    {
        Fixed error = (random.NextFixed("CPUPlayer : aim error =") * Fixed.Two - Fixed.One) * new Fixed(AIM_ERROR[(int)difficulty]);
        return Fixed2.Rotate((to - from).normalized, error) * (Fixed)jFiz.TankThings.PowerMax;
    }
}
