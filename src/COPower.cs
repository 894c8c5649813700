/*
 * Defines a CO power asset. For Overdrive, Activate takes the tank array of the calling manager's
 * side and walks its first tankCount entries. It fires each living tank's support power with a
 * zero direction and type None, sharing the caller's Randoom.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "COPower", menuName = "Commander/COPower")]
public class COPower : ScriptableObject
{
    public enum COPowerType
    {
        Overdrive
    }
    public COPowerType powerType;
    public string displayName = "CO Power";
    public float chargeRate = 1;
    
    public void Activate(COPowerManager manager, Randoom random)
    {
        switch(powerType)
        {
            case COPowerType.Overdrive:
                Tank[] myTanks = (manager.isPlayer ? Game.Instance.CurrentMatch.playerTanks : Game.Instance.CurrentMatch.enemyTanks);
                for(int i = 0; i < Game.Instance.CurrentMatch.tankCount; i++)
                {
                    Tank tank = myTanks[i];
                    if(tank.dead)
                        continue;
                    tank.supportPower.Activate(tank.gameObject, random, JaldaFen.Fixed2.zero, SupportPower.SupportType.None);
                }                
            break;
        }
    }
}
