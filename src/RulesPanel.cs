/*
 * Holds the match rules as static fields shared by the whole game and keeps a settings panel's
 * toggles and labels in step with them. UI callbacks (the Change methods and WeeklyRulesToggle)
 * change a static value, UpdateValues redraws every toggle and label, and DisableWeeklyToggle
 * switches the weekly-rules toggles off because the rules no longer match the week's set. Weekly
 * rules come from a CSV text asset: the current week picks a row, RulesPackage parses it and
 * SetWeekRules copies it into the statics. StopAutoUpdates is raised around every programmatic
 * isOn change, so the resulting onValueChanged callbacks return early instead of running these
 * handlers again. PackRulesMessage and ReceiveRules move the same values over the network in one
 * fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Static methods here reach the panel through Game.Instance.rulesPanel, so the panel registered
/// there is the one whose UI ResetRules and the weekly toggle helpers update.
/// </summary>
public class RulesPanel : MonoBehaviour
{
    public RectTransform WeeklyRulesRect;
    /// <summary>
    /// Four toggles are expected, because EnableWeeklyToggle and DisableWeeklyToggle set indices 0
    /// through 3 together.
    /// </summary>
    public Toggle[] WeeklyToggles;
    /// <summary>
    /// CSV text in which each row from index 2 on is one week's rule set, read by GetCurrentWeek,
    /// UpdateWeeklyRules and UseWeeklyRules.
    /// </summary>
    public TextAsset WeeklyRules;
    /// <summary>
    /// Needs two labels, since UpdateWeeklyRules gives both the same localized description.
    /// </summary>
    public TextMeshProUGUI[] WeeklyRulesDesc;
    public TextMeshProUGUI WeeklyRulesTime;
    public Toggle MapToggle;
    public Toggle TanksToggle;
    public Toggle FirstToToggle;
    public Toggle CPUToggle;
    public Toggle ItemVisibilityToggle;
    public Toggle ItemChanceToggle;
    public Toggle MissilesToggle;
    public Toggle WreckingBombToggle;
    public Toggle MinesToggle;
    public Toggle BlastToggle;
    public Toggle RepairToggle;
    public Toggle LaserToggle;
    public Toggle GrenadesToggle;
    public Toggle PowUpToggle;
    public Toggle ShieldToggle;
    public Toggle NukeToggle;
    public Toggle DamageToggle;
    public Toggle FriendlyFireToggle;
    public Toggle DemolitionToggle;

    /// <summary>
    /// Each of these label arrays needs at least two entries, because UpdateValues writes the same
    /// text to index 0 and index 1.
    /// </summary>
    public Text[] MapSub;
    public Text[] TankSub;
    public Text[] FirstToSub;
    public Text[] CPUSub;
    public Text[] ItemVisibilitySub;
    public Text[] ItemChanceSub;
    public Text[] DamageSub;
    public Text[] FriendlyFireLabel;
    public Text[] DemolitionLabel;

    // Rule Values
    public static readonly DateTime WEEK_START_DATE = new DateTime(2018, 03, 05);

    /// <summary>
    /// These are static so that the panel, the network code and other callers read one shared set.
    /// Their initial values are the defaults that ResetRules restores, that RulesPackage(null)
    /// produces and that HaveRulesChanged compares against.
    /// </summary>
    public static int TankAmount = 3;
    public static int FirstToAmount = 2;
    public static RulesPanel.AIDifficulty CPUDifficulty = RulesPanel.AIDifficulty.Normal;
    public static RulesPanel.ItemVisibility ItemDropVisibility = RulesPanel.ItemVisibility.Random;
    public static RulesPanel.ItemChance ItemDropChance = RulesPanel.ItemChance.Medium;
    public static bool EnableMissiles = true;
    public static bool EnableWreckingBomb = true;
    public static bool EnableMines = true;
    public static bool EnableBlast = true;
    public static bool EnableRepair = true;
    public static bool EnableLaser = true;
    public static bool EnableGrenades = true;
    public static bool EnablePowerUp = true;
    public static bool EnableShield = true;
    public static bool EnableNuke = true;
    /// <summary>
    /// Percentage value that ChangeDamageToggle steps by 50 within the range 50 to 300.
    /// </summary>
    public static int DamageModifier = 100;
    public static bool FriendlyFire = false;
    public static bool Demolition = true;
    /// <summary>
    /// True when no fixed level is chosen; ChangeMapToggle sets it from Game.Instance.testLevel.
    /// </summary>
    public static bool RAND_ENV = true;
    /// <summary>
    /// Filled by the RulesPackage list constructor from weekly CSV columns 21 onward. UpdateValues
    /// reads its count to choose the map label.
    /// </summary>
    public static List<string> MapPool = new List<string>();

    /// <summary>
    /// Guard that is set true while code assigns Toggle.isOn, which raises onValueChanged. While it
    /// is set, every UI handler here returns at once instead of changing the rules again.
    /// </summary>
    public static bool StopAutoUpdates = false;

    private bool _usingWeeklyRules;

    public enum AIDifficulty
    {
        Easy,
        Normal,
        Hard
    }

    public enum ItemVisibility
    {
        Random,
        Visible
    }

    /// <summary>
    /// The casts in RulesPackage and ReceiveRules, and the int sent by PackRulesMessage, use these
    /// explicit underlying values rather than declaration order. A CSV cell or network value of 4
    /// means Low and 0 means High. Cycling in the UI follows None, Low, Medium, High regardless of
    /// these numbers.
    /// </summary>
    public enum ItemChance
    {
        None = -1,
        Low = 4,
        Medium = 2,
        High = 0
    }

    /// <summary>
    /// Holds one rule set, built from a CSV row or from defaults, and applied with SetWeekRules.
    /// </summary>
    public struct RulesPackage
    {
        public int _TankAmount;
        public int _FirstToAmount;
        public RulesPanel.AIDifficulty _CPUDifficulty;
        public RulesPanel.ItemVisibility _ItemDropVisibility;
        public RulesPanel.ItemChance _ItemDropChance;
        public bool _EnableMissiles;
        public bool _EnableWreckingBomb;
        public bool _EnableMines;
        public bool _EnableBlast;
        public bool _EnableRepair;
        public bool _EnableLaser;
        public bool _EnableGrenades;
        public bool _EnablePowerUp;
        public bool _EnableShield;
        public bool _EnableNuke;
        public int _DamageModifier;
        public bool _FriendlyFire;
        public bool _Demolition;
        public bool _RAND_ENV;

        /// <summary>
        /// A null list gives the same defaults as ResetRules and leaves MapPool alone. Otherwise
        /// cells 2 through 20 are read at fixed positions, so the list needs at least 21 entries or
        /// indexing throws. A non-integer cell makes Int32.Parse throw a FormatException. Cells 0
        /// and 1 are not read here.
        /// </summary>
        public RulesPackage(List<string> parameters)
        {
            if (parameters == null)
            {
                _TankAmount = 3;
                _FirstToAmount = 2;
                _CPUDifficulty = RulesPanel.AIDifficulty.Normal;
                _ItemDropVisibility = ItemVisibility.Random;
                _ItemDropChance = ItemChance.Medium;
                _EnableMissiles = true;
                _EnableWreckingBomb = true;
                _EnableMines = true;
                _EnableBlast = true;
                _EnableRepair = true;
                _EnableLaser = true;
                _EnableGrenades = true;
                _EnablePowerUp = true;
                _EnableShield = true;
                _EnableNuke = true;
                _DamageModifier = 100;
                _FriendlyFire = false;
                _Demolition = true;
                _RAND_ENV = true;
                return;
            }

            _TankAmount = Int32.Parse(parameters[2]);
            _FirstToAmount = Int32.Parse(parameters[3]);
            // The enum casts do not check range, so an out-of-range number is stored as it is.
            _CPUDifficulty = (AIDifficulty)Int32.Parse(parameters[4]);
            _ItemDropVisibility = (ItemVisibility)Int32.Parse(parameters[5]);
            _ItemDropChance = (ItemChance)Int32.Parse(parameters[6]);
            // Only exactly 1 gives true; 0, 2 or -1 all give false.
            _EnableMissiles = Int32.Parse(parameters[7]) == 1 ? true : false;
            _EnableWreckingBomb = Int32.Parse(parameters[8]) == 1 ? true : false;
            _EnableMines = Int32.Parse(parameters[9]) == 1 ? true : false;
            _EnableBlast = Int32.Parse(parameters[10]) == 1 ? true : false;
            _EnableRepair = Int32.Parse(parameters[11]) == 1 ? true : false;
            _EnableLaser = Int32.Parse(parameters[12]) == 1 ? true : false;
            _EnableGrenades = Int32.Parse(parameters[13]) == 1 ? true : false;
            _EnablePowerUp = Int32.Parse(parameters[14]) == 1 ? true : false;
            _EnableShield = Int32.Parse(parameters[15]) == 1 ? true : false;
            _EnableNuke = Int32.Parse(parameters[16]) == 1 ? true : false;
            _DamageModifier = Int32.Parse(parameters[17]);
            _FriendlyFire = Int32.Parse(parameters[18]) == 1 ? true : false;
            _Demolition = Int32.Parse(parameters[19]) == 1 ? true : false;
            _RAND_ENV = Int32.Parse(parameters[20]) == 1 ? true : false;

            // Every column from 21 onward is a map name. They replace the shared static MapPool,
            // so applying weekly rules twice keeps one copy of each.
            RulesPanel.MapPool.Clear();
            for (int i = 21; i < parameters.Count; i++)
                RulesPanel.MapPool.Add(parameters[i]);
        }
    }
    




    /// <summary>
    /// Syncs the toggles and labels from the static rules when the panel object wakes, so the UI
    /// shows the values already held rather than the toggles' scene defaults.
    /// </summary>
    private void Awake()
    {
        UpdateValues();
    }

    /// <summary>
    /// On turns applies this week's CSV row, and off restores the defaults. The guard matters
    /// because EnableWeeklyToggle and DisableWeeklyToggle set these same toggles from code.
    /// </summary>
    public void WeeklyRulesToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        if (value == true)
        {
            UseWeeklyRules();
        }
        else
        {
            ResetRules();
        }

        UIFeedback.SFX(value);
    }

    /// <summary>
    /// Turns all four weekly toggles on with StopAutoUpdates raised, so WeeklyRulesToggle does not
    /// run again. It then shows the description and time at full opacity.
    /// </summary>
    private static void EnableWeeklyToggle()
    {
        StopAutoUpdates = true;
        Game.Instance.rulesPanel.WeeklyToggles[0].isOn = true;
        Game.Instance.rulesPanel.WeeklyToggles[1].isOn = true;
        Game.Instance.rulesPanel.WeeklyToggles[2].isOn = true;
        Game.Instance.rulesPanel.WeeklyToggles[3].isOn = true;
        StopAutoUpdates = false;
        Game.Instance.rulesPanel.WeeklyRulesDesc[0].color = Color.white;
        Game.Instance.rulesPanel.WeeklyRulesDesc[1].color = Color.white;
        Game.Instance.rulesPanel.WeeklyRulesTime.color = Color.white;
    }

    /// <summary>
    /// Works like EnableWeeklyToggle but switches the toggles off and dims the description and time
    /// labels to alpha 100/255. Every manual rule change calls it, since the rules then differ from
    /// the week's set.
    /// </summary>
    private static void DisableWeeklyToggle()
    {
        StopAutoUpdates = true;
        Game.Instance.rulesPanel.WeeklyToggles[0].isOn = false;
        Game.Instance.rulesPanel.WeeklyToggles[1].isOn = false;
        Game.Instance.rulesPanel.WeeklyToggles[2].isOn = false;
        Game.Instance.rulesPanel.WeeklyToggles[3].isOn = false;
        StopAutoUpdates = false;
        Game.Instance.rulesPanel.WeeklyRulesDesc[0].color = new Color(1, 1, 1, 100 / 255f);
        Game.Instance.rulesPanel.WeeklyRulesDesc[1].color = new Color(1, 1, 1, 100 / 255f);
        Game.Instance.rulesPanel.WeeklyRulesTime.color = new Color(1, 1, 1, 100 / 255f);
    }

    /// <summary>
    /// Picks the CSV row for the current week. Whole weeks since WEEK_START_DATE, measured against
    /// UTC now, wrap over the rows from index 2 on, so rows 0 and 1 are never chosen. Example: with
    /// 12 rows there are 10 weekly rows, and 23 elapsed weeks gives 23 % 10 + 2 = 5. The grid needs
    /// more than two rows, since exactly two makes the modulus zero and the division throws.
    /// </summary>
    private int GetCurrentWeek()
    {
        string[,] weeklyRules = CSVReader.SplitCsvGrid(WeeklyRules.text);

        DateTime weekStart = WEEK_START_DATE;
        DateTime utcNow = DateTime.UtcNow;

        TimeSpan elapsedTime = utcNow.Subtract(weekStart);
        // Integer division drops the partial week, so days 0 to 6 count as week 0.
        int elapsedWeeks = elapsedTime.Days / 7;
        int currentWeek = elapsedWeeks % (weeklyRules.GetLength(0) - 2) + 2;

        return currentWeek;
    }

    /// <summary>
    /// Gives the time left until the next 7-day boundary as days and hours. Example: 10 elapsed
    /// days at 15:00 UTC gives 7 - 3 - 1 = 3 days and 24 - 15 = 9 hours. At hour 0 the 24 hours
    /// roll into the day count, because TimeSpan normalizes them.
    /// </summary>
    private TimeSpan GetRemainingTime()
    {
        DateTime weekStart = WEEK_START_DATE;
        DateTime utcNow = DateTime.UtcNow;

        TimeSpan elapsedTime = utcNow.Subtract(weekStart);
        int remainingDays = 7 - elapsedTime.Days % 7 - 1;
        int remainingHours = 24 - utcNow.Hour;

        return new TimeSpan(remainingDays, remainingHours, 0, 0);
    }

    /// <summary>
    /// Returns the non-empty cells of one row in column order. Empty or null cells are dropped
    /// rather than kept as gaps, so a blank cell before column 21 shifts every later value one
    /// position left for RulesPackage.
    /// </summary>
    private List<string> GetWeeklyRuleList(string[,] weeklyRules, int currentWeek)
    {
        List<string> weeklyRuleList = new List<string>();

        for (int i = 0; i < weeklyRules.GetLength(1); i++)
        {
            if (weeklyRules[currentWeek, i] != null && weeklyRules[currentWeek, i] != string.Empty)
                weeklyRuleList.Add(weeklyRules[currentWeek, i]);
        }

        return weeklyRuleList;
    }

    /// <summary>
    /// Refreshes only the weekly description and the countdown; the rule values are left as they
    /// are. Cell 1 of the week's row is used as a localization key.
    /// </summary>
    public void UpdateWeeklyRules()
    {
        string[,] weeklyRules = CSVReader.SplitCsvGrid(WeeklyRules.text);
        List<string> weeklyRuleList = GetWeeklyRuleList(weeklyRules, GetCurrentWeek());
        
        // Update Desc
        string desc = LocMaster.GetText(weeklyRuleList[1]);
        WeeklyRulesDesc[1].text = desc;
        WeeklyRulesDesc[0].text = desc;

        // Update Time
        TimeSpan ts = GetRemainingTime();
        // Shows text such as "3d 9h"; minutes are not shown.
        WeeklyRulesTime.text = ts.Days + "d " + ts.Hours + "h";
    }

    /// <summary>
    /// Applies this week's row. Building the RulesPackage also replaces MapPool. SetWeekRules
    /// copies the rest into the statics and clears testLevel, and UpdateValues redraws from them.
    /// EnableWeeklyToggle runs last and marks the weekly toggles on without triggering
    /// WeeklyRulesToggle again.
    /// </summary>
    public void UseWeeklyRules()
    {
        string[,] weeklyRules = CSVReader.SplitCsvGrid(WeeklyRules.text);
        List<string> weeklyRuleList = GetWeeklyRuleList(weeklyRules, GetCurrentWeek());

        RulesPackage weeklyPackage = new RulesPackage(weeklyRuleList);
        SetWeekRules(weeklyPackage);
        UpdateValues();
        EnableWeeklyToggle();
    }

    /// <summary>
    /// Copies every static rule into its toggle or label. StopAutoUpdates stays raised for the
    /// whole method, so the isOn assignments do not call the Change handlers back.
    /// </summary>
    public void UpdateValues()
    {
        StopAutoUpdates = true;

        MissilesToggle.isOn = EnableMissiles;
        WreckingBombToggle.isOn = EnableWreckingBomb;
        MinesToggle.isOn = EnableMines;
        BlastToggle.isOn = EnableBlast;
        RepairToggle.isOn = EnableRepair;
        LaserToggle.isOn = EnableLaser;
        GrenadesToggle.isOn = EnableGrenades;
        PowUpToggle.isOn = EnablePowerUp;
        ShieldToggle.isOn = EnableShield;
        NukeToggle.isOn = EnableNuke;
        FriendlyFireToggle.isOn = FriendlyFire;
        DemolitionToggle.isOn = Demolition;

        FriendlyFireLabel[1].text = FriendlyFireLabel[0].text = LocMaster.GetText("STR_RULES_11");
        DemolitionLabel[1].text = DemolitionLabel[0].text = LocMaster.GetText("STR_RULES_12");

        // The localized templates carry an <N> placeholder that is replaced with the number, so a
        // TankAmount of 4 puts 4 where <N> was.
        TankSub[1].text = TankSub[0].text = LocMaster.GetText("STR_RULES_01").Replace("<N>", TankAmount.ToString());
        FirstToSub[1].text = FirstToSub[0].text = LocMaster.GetText("STR_RULES_02").Replace("<N>", FirstToAmount.ToString());
        // Any value other than Easy or Normal, including Hard, gets the STR_RULES_05 text.
        CPUSub[1].text = CPUSub[0].text = (CPUDifficulty == AIDifficulty.Easy ? LocMaster.GetText("STR_RULES_03") : CPUDifficulty == AIDifficulty.Normal ? LocMaster.GetText("STR_RULES_04") : LocMaster.GetText("STR_RULES_05"));
        // Random shows "? ITEMS", and Visible shows " ITEMS" with a leading space.
        ItemVisibilitySub[1].text = ItemVisibilitySub[0].text = (ItemDropVisibility == ItemVisibility.Random ? "?" : string.Empty) + " ITEMS";

        // A value that matches no case, such as an unlisted number read from CSV or the network,
        // leaves these labels as they were.
        switch (ItemDropChance)
        {
            case ItemChance.None:
                ItemChanceSub[1].text = ItemChanceSub[0].text = LocMaster.GetText("STR_RULES_06");
                break;
            case ItemChance.Low:
                ItemChanceSub[1].text = ItemChanceSub[0].text = LocMaster.GetText("STR_RULES_07");
                break;
            case ItemChance.Medium:
                ItemChanceSub[1].text = ItemChanceSub[0].text = LocMaster.GetText("STR_RULES_08");
                break;
            case ItemChance.High:
                ItemChanceSub[1].text = ItemChanceSub[0].text = LocMaster.GetText("STR_RULES_09");
                break;
        }

        DamageSub[1].text = DamageSub[0].text = LocMaster.GetText("STR_RULES_10").Replace("<N>", DamageModifier.ToString());

        // More than one map in MapPool shows the STR_MAP_NAMING_04 text, and exactly one shows
        // that map's name. An empty pool falls back to the fixed test level's name, or to the
        // STR_MAP_NAMING_02 text when there is none. The placeholder here is lowercase <n>, unlike
        // <N> above.
        MapSub[1].text = MapSub[0].text = ((MapPool.Count) > 1 ? LocMaster.GetText("STR_MAP_NAMING_01").Replace("<n>", LocMaster.GetText("STR_MAP_NAMING_04")) :
                                          (MapPool.Count > 0) ? LocMaster.GetText("STR_MAP_NAMING_01").Replace("<n>", MapPool[0]) :
                                          (Game.Instance.testLevel == null) ? LocMaster.GetText("STR_MAP_NAMING_01").Replace("<n>", LocMaster.GetText("STR_MAP_NAMING_02")) : LocMaster.GetText("STR_MAP_NAMING_01").Replace("<n>", Game.Instance.testLevel.name));

        StopAutoUpdates = false;
    }

    /// <summary>
    /// Restores the default values and clears testLevel so the map is random again. Being static,
    /// it redraws through Game.Instance.rulesPanel and then switches weekly mode off.
    /// </summary>
    public static void ResetRules()
    {
        Game.Instance.testLevel = null;
        TankAmount = 3;
        FirstToAmount = 2;
        CPUDifficulty = RulesPanel.AIDifficulty.Normal;
        ItemDropVisibility = RulesPanel.ItemVisibility.Random;
        ItemDropChance = RulesPanel.ItemChance.Medium;
        EnableMissiles = true;
        EnableWreckingBomb = true;
        EnableMines = true;
        EnableBlast = true;
        EnableRepair = true;
        EnableLaser = true;
        EnableGrenades = true;
        EnablePowerUp = true;
        EnableShield = true;
        EnableNuke = true;
        DamageModifier = 100;
        FriendlyFire = false;
        Demolition = true;

        Game.Instance.rulesPanel.UpdateValues();
        DisableWeeklyToggle();
    }

    /// <summary>
    /// Copies a package into the statics and clears testLevel, so the map label reads MapPool.
    /// MapPool itself was already filled by the package's constructor.
    /// </summary>
    public void SetWeekRules(RulesPanel.RulesPackage rulesPackage)
    {
        Game.Instance.testLevel = null;
        TankAmount = rulesPackage._TankAmount;
        FirstToAmount = rulesPackage._FirstToAmount;
        CPUDifficulty = rulesPackage._CPUDifficulty;
        ItemDropVisibility = rulesPackage._ItemDropVisibility;
        ItemDropChance = rulesPackage._ItemDropChance;
        EnableMissiles = rulesPackage._EnableMissiles;
        EnableWreckingBomb = rulesPackage._EnableWreckingBomb;
        EnableMines = rulesPackage._EnableMines;
        EnableBlast = rulesPackage._EnableBlast;
        EnableRepair = rulesPackage._EnableRepair;
        EnableLaser = rulesPackage._EnableLaser;
        EnableGrenades = rulesPackage._EnableGrenades;
        EnablePowerUp = rulesPackage._EnablePowerUp;
        EnableShield = rulesPackage._EnableShield;
        EnableNuke = rulesPackage._EnableNuke;
        DamageModifier = rulesPackage._DamageModifier;
        FriendlyFire = rulesPackage._FriendlyFire;
        Demolition = rulesPackage._Demolition;
    }

    /// <summary>
    /// Reads the rules in exactly the order PackRulesMessage writes them: two ints, three enum
    /// ints, ten weapon bools, the damage int, then the friendly fire and demolition bools. Adding
    /// or moving a field means changing both methods together. The map choice and MapPool are not
    /// part of the message, and the panel UI is not redrawn here.
    /// </summary>
    public static void ReceiveRules(NetMessage.RecievedMessage rulesMessage)
    {
        rulesMessage.NextInteger(out TankAmount);
        rulesMessage.NextInteger(out FirstToAmount);
        // These starting values are overwritten by the out parameters below. The enums are read as
        // ints and then cast.
        int AI = (int)AIDifficulty.Normal;
        int IDV = (int)ItemVisibility.Random;
        int IDC = (int)ItemChance.Medium;
        rulesMessage.NextInteger(out AI);
        rulesMessage.NextInteger(out IDV);
        rulesMessage.NextInteger(out IDC);
        CPUDifficulty = (AIDifficulty)AI;
        ItemDropVisibility = (ItemVisibility)IDV;
        ItemDropChance = (ItemChance)IDC;
        rulesMessage.NextBool(out EnableMissiles);
        rulesMessage.NextBool(out EnableWreckingBomb);
        rulesMessage.NextBool(out EnableMines);
        rulesMessage.NextBool(out EnableBlast);
        rulesMessage.NextBool(out EnableRepair);
        rulesMessage.NextBool(out EnableLaser);
        rulesMessage.NextBool(out EnableGrenades);
        rulesMessage.NextBool(out EnablePowerUp);
        rulesMessage.NextBool(out EnableShield);
        rulesMessage.NextBool(out EnableNuke);
        rulesMessage.NextInteger(out DamageModifier);
        rulesMessage.NextBool(out FriendlyFire);
        rulesMessage.NextBool(out Demolition);
    }

    /// <summary>
    /// Writes 18 values in the order ReceiveRules reads them. Enums are sent as their underlying
    /// ints, so ItemChance travels as -1, 4, 2 or 0.
    /// </summary>
    public static void PackRulesMessage(NetMessage.SendMessage rulesMessage)
    {
        rulesMessage.Add(TankAmount);
        rulesMessage.Add(FirstToAmount);
        rulesMessage.Add((int)CPUDifficulty);
        rulesMessage.Add((int)ItemDropVisibility);
        rulesMessage.Add((int)ItemDropChance);
        rulesMessage.Add(EnableMissiles);
        rulesMessage.Add(EnableWreckingBomb);
        rulesMessage.Add(EnableMines);
        rulesMessage.Add(EnableBlast);
        rulesMessage.Add(EnableRepair);
        rulesMessage.Add(EnableLaser);
        rulesMessage.Add(EnableGrenades);
        rulesMessage.Add(EnablePowerUp);
        rulesMessage.Add(EnableShield);
        rulesMessage.Add(EnableNuke);
        rulesMessage.Add(DamageModifier);
        rulesMessage.Add(FriendlyFire);
        rulesMessage.Add(Demolition);
    }

    /// <summary>
    /// Returns true if any rule differs from the defaults that ResetRules uses, or if a fixed test
    /// level is chosen. MapPool and RAND_ENV are not compared.
    /// </summary>
    public static bool HaveRulesChanged()
    {
        if (Game.Instance.testLevel != null)
            return true;

        if (TankAmount != 3)
            return true;
        if (FirstToAmount != 2)
            return true;
        if (CPUDifficulty != RulesPanel.AIDifficulty.Normal)
            return true;
        if (ItemDropVisibility != ItemVisibility.Random)
            return true;
        if (ItemDropChance != ItemChance.Medium)
            return true;
        if (EnableMissiles != true)
            return true;
        if (EnableWreckingBomb != true)
            return true;
        if (EnableMines != true)
            return true;
        if (EnableBlast != true)
            return true;
        if (EnableRepair != true)
            return true;
        if (EnableLaser != true)
            return true;
        if (EnableGrenades != true)
            return true;
        if (EnablePowerUp != true)
            return true;
        if (EnableShield != true)
            return true;
        if (EnableNuke != true)
            return true;
        if (DamageModifier != 100)
            return true;
        if (FriendlyFire != false)
            return true;
        if (Demolition != true)
            return true;

        return false;
    }

    /// <summary>
    /// Checks only the ten weapon flags and returns true when at least one of them is off.
    /// </summary>
    public static bool HaveWeaponsChanged()
    {
        if (EnableMissiles != true)
            return true;
        if (EnableWreckingBomb != true)
            return true;
        if (EnableMines != true)
            return true;
        if (EnableBlast != true)
            return true;
        if (EnableRepair != true)
            return true;
        if (EnableLaser != true)
            return true;
        if (EnableGrenades != true)
            return true;
        if (EnablePowerUp != true)
            return true;
        if (EnableShield != true)
            return true;
        if (EnableNuke != true)
            return true;
        return false;
    }

    /// <summary>
    /// Each click steps through Game.Instance.levelAssets, and the value argument is ignored. Past
    /// the last asset the index goes to -1 and testLevel is cleared, which means a random map.
    /// Example with 3 assets: -1, 0, 1, 2, then back to -1.
    /// </summary>
    public void ChangeMapToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        Game.Instance.RandomMapIndex++;
        
        if (Game.Instance.RandomMapIndex >= Game.Instance.levelAssets.Length)
        {
            Game.Instance.RandomMapIndex = -1;
            Game.Instance.testLevel = null;
        }
        else
        {
            Game.Instance.testLevel = Game.Instance.levelAssets[Game.Instance.RandomMapIndex];
        }
        RAND_ENV = Game.Instance.testLevel == null;
        UpdateValues();
        DisableWeeklyToggle();
    }

    /// <summary>
    /// Cycles from 1 through 5; at 5 the increment gives 6, which wraps to 1. The toggle's value is
    /// ignored, and the sound always plays as on.
    /// </summary>
    public void ChangeTanksToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        TankAmount += 1;
        if (TankAmount > 5) TankAmount = 1;

        UIFeedback.SFX(true);
        UpdateValues();
        DisableWeeklyToggle();
    }

    /// <summary>
    /// Uses the same 1 to 5 cycle as the tank count.
    /// </summary>
    public void ChangeFirstToToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        FirstToAmount += 1;
        if (FirstToAmount > 5) FirstToAmount = 1;

        UIFeedback.SFX(true);
        UpdateValues();
        DisableWeeklyToggle();
    }

    /// <summary>
    /// Cycles Easy, Normal, Hard and back to Easy.
    /// </summary>
    public void ChangeCPUToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        switch(CPUDifficulty)
        {
            case AIDifficulty.Easy:
                CPUDifficulty = AIDifficulty.Normal;
                break;
            case AIDifficulty.Normal:
                CPUDifficulty = AIDifficulty.Hard;
                break;
            case AIDifficulty.Hard:
                CPUDifficulty = AIDifficulty.Easy;
                break;
        }

        UIFeedback.SFX(true);
        UpdateValues();
        DisableWeeklyToggle();
    }

    /// <summary>
    /// Switches between Random and Visible.
    /// </summary>
    public void ChangeItemVisibilityToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        switch (ItemDropVisibility)
        {
            case ItemVisibility.Random:
                ItemDropVisibility = ItemVisibility.Visible;
                break;
            case ItemVisibility.Visible:
                ItemDropVisibility = ItemVisibility.Random;
                break;
        }

        UIFeedback.SFX(true);
        UpdateValues();
        DisableWeeklyToggle();
    }

    /// <summary>
    /// Cycles None, Low, Medium, High and back to None, whatever the enum's numeric values are.
    /// </summary>
    public void ChangeItemChanceToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        switch (ItemDropChance)
        {
            case ItemChance.None:
                ItemDropChance = ItemChance.Low;
                break;
            case ItemChance.Low:
                ItemDropChance = ItemChance.Medium;
                break;
            case ItemChance.Medium:
                ItemDropChance = ItemChance.High;
                break;
            case ItemChance.High:
                ItemDropChance = ItemChance.None;
                break;
        }

        UIFeedback.SFX(true);
        UpdateValues();
        DisableWeeklyToggle();
    }

    /// <summary>
    /// The weapon handlers take the toggle's own value and play the on or off sound to match it.
    /// </summary>
    public void ChangeMissilesToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnableMissiles = value;

        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangeWreckingBombToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnableWreckingBomb = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangeMinesToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnableMines = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangeBlastToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnableBlast = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangeRepairToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnableRepair = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangeLaserToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnableLaser = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangeGrenadesToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnableGrenades = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangePowUpToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnablePowerUp = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangeShieldToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnableShield = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangeNukeToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        EnableNuke = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    /// <summary>
    /// Steps by 50 and wraps past 300 to 50, so from the default 100 the cycle is 150, 200, 250,
    /// 300, 50, 100.
    /// </summary>
    public void ChangeDamageToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        DamageModifier += 50;
        if (DamageModifier > 300) DamageModifier = 50;

        UIFeedback.SFX(true);
        UpdateValues();
        DisableWeeklyToggle();
    }

    /// <summary>
    /// Friendly fire and demolition follow the same pattern as the weapon toggles.
    /// </summary>
    public void ChangeFriendlyFireToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        FriendlyFire = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }

    public void ChangeDemolitionToggle(bool value)
    {
        if (StopAutoUpdates == true) return;

        Demolition = value;
        UIFeedback.SFX(value);
        UpdateValues();
        DisableWeeklyToggle();
    }
}
