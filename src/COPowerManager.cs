/*
 * Tracks one side's CO power charge on a 0 to 100 scale and eases a UI fill bar toward it.
 * TankDamaged charges this side whether it dealt or took the hit. ChargePower scales the gain by
 * the asset's chargeRate and tells the match UI once the meter first reaches 100. ActivatePower
 * needs this side's turn and a full meter; it then empties the meter and blocks charging until
 * ResetPower or RoundResetPower clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class COPowerManager : MonoBehaviour
{
    private const float MAX_FILL_PERCENT = 1f;
    private const float FILL_SMOOTH = 5f;
    private static COPowerManager _instance;
    public bool isPlayer;
    public COPower coPower;
    public Image fillBar;
    private bool _activated;
    private int _currentPower;
    public bool perHit = true; //granular control over damage only powers?
    public int hitGain = 10;
    public int damageGain = 12;
    
    public static COPowerManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<COPowerManager>();

            return _instance;
        }
    }
    
    private void Awake() 
    {
        // Sets the bar straight to the stored charge so it does not ease in from whatever fill the
        // Image was authored with.
        fillBar.fillAmount = _currentPower / 100f * MAX_FILL_PERCENT;
    }

    private void Update()
    {
        float value = _currentPower / 100f * MAX_FILL_PERCENT;
        // Closes a fixed share of the gap each frame: with FILL_SMOOTH 5 and a delta of 0.02 s,
        // the bar moves 10% of the way to the target.
        fillBar.fillAmount = Mathf.Lerp(fillBar.fillAmount, value, JaldaFen.IxvoFen.deltaTime * FILL_SMOOTH);
    }
    
    public void TankDamaged(Tank attacker, Tank damaged, int damageAmount)
    {        
        // The attacker's side is tested first, so a hit where both tanks belong to this side earns
        // hitGain, not damageGain.
        if(attacker.playerOwned == isPlayer)
        {
            if(perHit == true)
            {
                ChargePower(hitGain);
            }
            else
            {
                ChargePower(damageAmount);
            }
        }
        //whatever fill meter is on defensive
        else if(damaged.playerOwned == isPlayer)
        {
            if(perHit == true)
            {
                ChargePower(damageGain);
            }
            else
            {
                ChargePower(damageAmount);
            }
        }
    }
    
    public void ChargePower(int amount)
    {
        if(_activated == false)
        {
            // The UI receives the raw amount, before chargeRate scaling.
            Game.Instance.CurrentMatch.coUI.RecieveCharge(isPlayer, amount);
            amount = (int)Mathf.Round(amount * coPower.chargeRate);
            // Signals only on the crossing: at 95 with a scaled gain of 10 it signals and clamps
            // to 100, while further gains at 100 do not signal again.
            if(_currentPower < 100 && (_currentPower + amount) >= 100)
            {
                Game.Instance.CurrentMatch.coUI.ReadyToActivate(isPlayer);
            }
            _currentPower = Mathf.Clamp(_currentPower + amount, 0, 100);
        }
    }
    
    public void ResetPower()
    {
        _currentPower = 0;
        _activated = false;
    }
    
    /// <summary>
    /// Clears only the activation flag, so stored charge carries into the next round.
    /// </summary>
    public void RoundResetPower()
    {
        _activated = false;
    }
    
    public void ActivatePower(Randoom random)
    {
        // On failure nothing changes except the UI's failed-activation call.
        if(Game.Instance.CurrentMatch.playerTurn == isPlayer && _currentPower >= 100)
        {
            Game.Instance.CurrentMatch.coUI.ActivatePower(isPlayer);
            _activated = true;
            coPower.Activate(this, random);
            _currentPower = 0;
        }
        else
        {
            Game.Instance.CurrentMatch.coUI.FailedActivate(isPlayer);
        }
    }
}
