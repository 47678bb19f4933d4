using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Common;
using Assets.Scripts.System.Level;
using Assets.Scripts.System.Security;

// The player's progress (coins, xp, stars, totals kept in JEDataAccess), the counters and kill/hit
// records of the running game, and the registries of weapons, skills and items.
public static class GlobalStatistics
{
    public class JEWeapon
    {
        public enum Weapons { None, AWPMagnum, HuntingRifle_LVL1, OldGun }
        public enum UsageForm { }
    }

    public class JESkill
    {
        public enum Skills
        {
            None, GrenadeRain, Focus, GangsterFrenzy, AutoAim1, AutoAim2, InfiniteAmmo, GoldDigger, LuckyShot,
            DeathMark, DoubleShot, CriticalHit, KillShot, CrippleShot, WoundingShot, Scattershot
        }
        public enum UsageForm { Scope, Duration, InstantUse }
    }

    [Serializable]
    public class JEItem
    {
        public enum UsableItems { None, Grenade }
        public enum UsageForm { None, ThrowItem, ThrowStraight, Consume }

        public UsableItems itemType;
        public UsageForm usage;
        public JEGUIItemBinder autoBindPrefab;
        public GameObject throwItem;
        public SniperTravelBullet bulletCode;
        public int itemsOnLevel;
        // When true the level's count is the stored "totItems" count and using an item lowers it.
        public bool modifyOnDisc = true;

        public void SetupAllValues()
        {
            if (modifyOnDisc)
                itemsOnLevel = JEDataAccess.GetInt("totItems" + itemType, 0);
        }

        public void UseItem(int count)
        {
            itemsOnLevel = Mathf.Max(itemsOnLevel - count, 0);
            if (modifyOnDisc)
                JEDataAccess.SetInt("totItems" + itemType, Mathf.Max(JEDataAccess.GetInt("totItems" + itemType, 0) - count, 0));
        }
    }

    [Serializable]
    public class BasicDescriptor
    {
        public Globals.TargetType _tt;
        public Globals.TargetExactType _tet;
        public Globals.DeathType _dt;

        public Globals.TargetType TargetType { get { return _tt; } }
        public Globals.TargetExactType TargetExactType { get { return _tet; } }
        public Globals.DeathType DeathType { get { return _dt; } }
    }

    public class DeathDescriptor : BasicDescriptor
    {
        public int score;

        public DeathDescriptor(Globals.TargetType tt, Globals.DeathType dt, Globals.TargetExactType tet)
        {
            _tt = tt;
            _dt = dt;
            _tet = tet;
        }
    }

    public class HitDescriptor : BasicDescriptor
    {
        public Globals.HitZones HitZone;
        public int score;
    }

    // Progress, kept in JEDataAccess (the save loader writes "PlayerCoins" and "PlayerXp" itself).
    public static int AllaMynt
    {
        get { return JEDataAccess.GetInt("PlayerCoins", 0); }
        set { JEDataAccess.SetInt("PlayerCoins", value); }
    }
    public static int CurrentXp
    {
        get { return JEDataAccess.GetInt("PlayerXp", 0); }
        set { JEDataAccess.SetInt("PlayerXp", value); }
    }
    public static int Stjarnor
    {
        get { return JEDataAccess.GetInt("PlayerStars", 0); }
        set { JEDataAccess.SetInt("PlayerStars", value); }
    }
    public static int TotalAssignedStars
    {
        get { return JEDataAccess.GetInt("TotalAssignedStars", 0); }
        set { JEDataAccess.SetInt("TotalAssignedStars", value); }
    }
    public static int AllGameTime
    {
        get { return JEDataAccess.GetInt("AllGameTime", 0); }
        set { JEDataAccess.SetInt("AllGameTime", value); }
    }
    public static int AllLevelsGameOver
    {
        get { return JEDataAccess.GetInt("AllLevelsGameOver", 0); }
        set { JEDataAccess.SetInt("AllLevelsGameOver", value); }
    }
    public static int AllLevelResets
    {
        get { return JEDataAccess.GetInt("AllLevelResets", 0); }
        set { JEDataAccess.SetInt("AllLevelResets", value); }
    }

    // XP level: the number of levelShifts thresholds the xp has reached; set again with the thresholds.
    static int[] shifts;
    public static int[] levelShifts
    {
        get { return shifts; }
        set { shifts = value; ReadLevelFile(); }
    }
    public static int level;
    public static List<JEOnLevelChange> levelChanged = new List<JEOnLevelChange>();

    public static JELevelData CurrentLevel;
    public static JELevelListManager levelList;
    public static JEExperienceManager experienceManager;

    public static int SniperShotsFired;
    public static int TotalHits;
    public static int Reloads;

    public static List<DeathDescriptor> AllDeathDescriptors = new List<DeathDescriptor>();
    public static JEDeathDescriptorGroup<DeathDescriptor> DeathDescGroup = new JEDeathDescriptorGroup<DeathDescriptor>();
    public static List<HitDescriptor> HitDescriptors = new List<HitDescriptor>();

    public static Dictionary<JEWeapon.Weapons, SniperWeapon> guiBinderWeapons = new Dictionary<JEWeapon.Weapons, SniperWeapon>();
    public static Dictionary<JESkill.Skills, JEGUISkillBinder> guiBinderSkills = new Dictionary<JESkill.Skills, JEGUISkillBinder>();
    public static Dictionary<JEItem.UsableItems, JEItem> allItems = new Dictionary<JEItem.UsableItems, JEItem>();
    static Dictionary<JEItem.UsageForm, List<JEGUIItemBinder>> itemBinders = new Dictionary<JEItem.UsageForm, List<JEGUIItemBinder>>();

    public static JEItem[] selectedItems = new JEItem[3];

    static int LevelForXp(int xp)
    {
        int reached = 0;
        if (shifts != null)
        {
            while (reached < shifts.Length && xp >= shifts[reached])
                reached++;
        }
        return reached;
    }

    // Sets the level from the stored xp; a positive xp first replaces the stored xp.
    public static void ReadLevelFile(int xp = 0)
    {
        if (xp > 0)
            CurrentXp = xp;
        level = LevelForXp(CurrentXp);
    }

    // countInLevel also adds the xp to the current level's xpCollected. A level-up marks the
    // current level and triggers every registered JEOnLevelChange with the new level.
    public static void AddXp(int xp, bool countInLevel = true)
    {
        int oldLevel = LevelForXp(CurrentXp);
        CurrentXp += xp;
        if (countInLevel && CurrentLevel != null)
            CurrentLevel.xpCollected += xp;
        ReadLevelFile();
        if (level <= oldLevel)
            return;
        if (CurrentLevel != null)
            CurrentLevel.levelUp = true;
        levelChanged.RemoveAll(l => l == null);
        foreach (JEOnLevelChange change in levelChanged.ToArray())
            change.Trigger(level);
    }

    public static void FireBullet()
    {
        SniperShotsFired++;
    }

    public static void SniperHit(GameObject target, HealthZoneDamage hzd)
    {
        var hit = new HitDescriptor();
        ActionBase action;
        if (target != null && Globals.GetActionOnObject(target, out action))
        {
            hit._tt = action.TargetEnumType;
            hit._tet = action.exactType;
        }
        hit.HitZone = hzd != null ? hzd.Zone : Globals.HitZones.NotSpecific;
        if (hzd != null)
            hit._dt = hzd.CarryDeath;
        HitDescriptors.Add(hit);
    }

    static string KillKey(Globals.DeathType dt, Globals.TargetExactType tet, Globals.TargetType tt)
    {
        return dt.ToString() + tet.ToString() + tt.ToString();
    }

    // Records the kill for this game (also under TargetType None, so None looks up every kill),
    // adds one to its stored count and gives the experience manager's xp for it. A DontRegister
    // death (an object removed, not killed) is not recorded.
    public static void RegisterDeath(DeathDescriptor death)
    {
        if (death._dt == Globals.DeathType.DontRegister)
            return;
        AllDeathDescriptors.Add(death);
        DeathDescGroup.AddDescriptor(death, death._tt, death._tet, death._dt);
        if (death._tt != Globals.TargetType.None)
            DeathDescGroup.AddDescriptor(death, Globals.TargetType.None, death._tet, death._dt);

        string key = KillKey(death._dt, death._tet, death._tt);
        JEDataAccess.SetInt(key, JEDataAccess.GetInt(key, 0) + 1);

        if (experienceManager != null)
        {
            int xp = experienceManager.GetXpForKill(death);
            if (xp != 0)
                AddXp(xp);
        }
    }

    // A binder is kept per usage and item; copies of one already registered are not added.
    public static void RegisterBinder(JEItem.UsageForm usage, JEGUIItemBinder binder)
    {
        List<JEGUIItemBinder> list;
        if (!itemBinders.TryGetValue(usage, out list))
            itemBinders.Add(usage, list = new List<JEGUIItemBinder>());
        list.RemoveAll(b => b == null);
        if (!list.Exists(b => b.item == binder.item))
            list.Add(binder);
    }

    // The binder of this usage made for the item, else the usage's binder for any item (None).
    public static JEGUIItemBinder GetItemUsageGUI(JEItem.UsageForm usage, JEItem.UsableItems item)
    {
        List<JEGUIItemBinder> list;
        if (!itemBinders.TryGetValue(usage, out list))
            return null;
        list.RemoveAll(b => b == null);
        return list.Find(b => b.item == item) ?? list.Find(b => b.item == JEItem.UsableItems.None);
    }

    // None empties the slot. False while the item has not been registered yet, or the slot does
    // not exist.
    public static bool SelectItem(JEItem.UsableItems item, int slot)
    {
        if (slot < 0 || slot >= selectedItems.Length)
            return false;
        JEItem found = null;
        if (item != JEItem.UsableItems.None && !allItems.TryGetValue(item, out found))
            return false;
        selectedItems[slot] = found;
        return true;
    }

    // Items that no slot holds get none on this level.
    public static void DisableAllNonSelectedItems()
    {
        foreach (JEItem item in allItems.Values)
        {
            if (Array.IndexOf(selectedItems, item) < 0)
                item.itemsOnLevel = 0;
        }
    }

    // The stored kill counts: at firstKillsSerialize the number of entries, then per non-zero
    // count its death type, exact type, target type and count. killsRefPos and totalFound carry
    // the progress, so a later call goes on where one stopped; this call writes all the rest.
    public static int SerializeKills(byte[] data, int startPos, int firstKillsSerialize, ref int killsRefPos, ref int totalFound, out bool completed)
    {
        if (startPos == firstKillsSerialize)
            startPos += 4;
        Array dts = Enum.GetValues(typeof(Globals.DeathType));
        Array tets = Enum.GetValues(typeof(Globals.TargetExactType));
        Array tts = Enum.GetValues(typeof(Globals.TargetType));
        int total = dts.Length * tets.Length * tts.Length;
        for (; killsRefPos < total; killsRefPos++)
        {
            var dt = (Globals.DeathType)dts.GetValue(killsRefPos / (tets.Length * tts.Length));
            var tet = (Globals.TargetExactType)tets.GetValue(killsRefPos / tts.Length % tets.Length);
            var tt = (Globals.TargetType)tts.GetValue(killsRefPos % tts.Length);
            int count = JEDataAccess.GetInt(KillKey(dt, tet, tt), 0);
            if (count == 0)
                continue;
            startPos = JEDataSerialization.Serialize(data, startPos, (int)dt);
            startPos = JEDataSerialization.Serialize(data, startPos, (int)tet);
            startPos = JEDataSerialization.Serialize(data, startPos, (int)tt);
            startPos = JEDataSerialization.Serialize(data, startPos, count);
            totalFound++;
        }
        JEDataSerialization.Serialize(data, firstKillsSerialize, totalFound);
        completed = true;
        return startPos;
    }

    public static int DeserializeKills(byte[] data, int startPos)
    {
        int entries = JEDataSerialization.DeserializeInt(data, ref startPos);
        for (int i = 0; i < entries && data != null && startPos + 16 <= data.Length; i++)
        {
            var dt = (Globals.DeathType)JEDataSerialization.DeserializeInt(data, ref startPos);
            var tet = (Globals.TargetExactType)JEDataSerialization.DeserializeInt(data, ref startPos);
            var tt = (Globals.TargetType)JEDataSerialization.DeserializeInt(data, ref startPos);
            JEDataAccess.SetInt(KillKey(dt, tet, tt), JEDataSerialization.DeserializeInt(data, ref startPos));
        }
        return startPos;
    }

    // The talent rank of each skill ("talent" + name): the name count, then one rank per name in
    // declared order.
    public static int SerializeTalents(byte[] data, int startPos)
    {
        string[] skills = Enum.GetNames(typeof(JESkill.Skills));
        startPos = JEDataSerialization.Serialize(data, startPos, skills.Length);
        foreach (string skill in skills)
            startPos = JEDataSerialization.Serialize(data, startPos, JEDataAccess.GetInt("talent" + skill, 0));
        return startPos;
    }

    // Reads every stored rank (up to the end of the data); ranks past the current names are skipped.
    public static int DeserializeTalents(byte[] data, int startPos)
    {
        string[] skills = Enum.GetNames(typeof(JESkill.Skills));
        int count = JEDataSerialization.DeserializeInt(data, ref startPos);
        for (int i = 0; i < count && data != null && startPos + 4 <= data.Length; i++)
        {
            int rank = JEDataSerialization.DeserializeInt(data, ref startPos);
            if (i < skills.Length)
                JEDataAccess.SetInt("talent" + skills[i], rank);
        }
        return startPos;
    }
}
