/*
 * Binds the skill chosen for one HUD slot into that slot and saves or loads the three slot
 * choices. Start picks a skill name, taking the debug array if JEDebugSelectedSkills exists and
 * the stored "selectSkillSlot" string otherwise, and parses it. SkillSlotBind then looks in
 * JEHUDSkillCompleteBinder.SkillsBound for the binder with that skill and moves it under this
 * slot. Update repeats the search every frame until it succeeds, which covers binders published
 * later than this Start. The static pair converts the three stored names to ints and back, in slot
 * order.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Debug = UnityEngine.Debug;

public class JEHUDSkillSlot : MonoBehaviour
{
    public int skillSlot = 0;
    public GlobalStatistics.JESkill.Skills autoBoundSkill;
    public JEGUISkillBinder autoBoundSkillObject;
    /// <summary>
    /// Skill still waiting to be placed; it is used together with findContainerAndPlace.
    /// </summary>
    private GlobalStatistics.JESkill.Skills itemToMove = GlobalStatistics.JESkill.Skills.None;
    private bool findContainerAndPlace;

    /// <summary>
    /// Writes three ints in slot order 0 to 2; a missing or unparsable stored name is written as
    /// None. Returns the position after the last write.
    /// </summary>
    public static int SerializeSelectedSkills(byte[] data, int startPos)
    {
        for (int i = 0; i < 3; i++)
        {
            GlobalStatistics.JESkill.Skills foundEnum = GlobalStatistics.JESkill.Skills.None;
            try
            {
                foundEnum =
                    (GlobalStatistics.JESkill.Skills)
                        Enum.Parse(typeof (GlobalStatistics.JESkill.Skills),
                            Assets.Scripts.System.Security.JEDataAccess.GetString("selectSkillSlot" + i));                            
            }
            catch (Exception)
            {

            }
            startPos = JEDataSerialization.Serialize(data, startPos, (int)foundEnum);
        }
        return startPos;
    }

    /// <summary>
    /// Must read in the same order Serialize wrote: three ints, each stored back as the enum name.
    /// </summary>
    public static int DeserializeSelectedSkills(byte[] data, int startPos)
    {
        for (int i = 0; i < 3; i++)
        {
            GlobalStatistics.JESkill.Skills foundEnum =
                (GlobalStatistics.JESkill.Skills) JEDataSerialization.DeserializeInt(data, ref startPos);
            Assets.Scripts.System.Security.JEDataAccess.SetString("selectSkillSlot" + i, foundEnum.ToString());
        }
        return startPos;
    }

    void Start()
    {
        var skillName = string.Empty;
        // When the debug object exists, stored choices are ignored entirely; a None entry, or an
        // index past the array, leaves the slot unbound.
        if (JEDebugSelectedSkills.debugSkills != null && JEDebugSelectedSkills.debugSkills.skill != null)
        {
            if (JEDebugSelectedSkills.debugSkills.skill.Length > skillSlot && JEDebugSelectedSkills.debugSkills.skill[skillSlot] != GlobalStatistics.JESkill.Skills.None)
                skillName = JEDebugSelectedSkills.debugSkills.skill[skillSlot].ToString();
        }
        else
            skillName = Assets.Scripts.System.Security.JEDataAccess.GetString("selectSkillSlot" + skillSlot);
        if (!String.IsNullOrEmpty(skillName))
        {
            try
            {
                // Enum.Parse throws on an unknown name; the catch logs it and the slot stays
                // unbound.
                autoBoundSkill =
                    itemToMove =
                        (GlobalStatistics.JESkill.Skills)
                            Enum.Parse(typeof (GlobalStatistics.JESkill.Skills), skillName);
                findContainerAndPlace = true;
                SkillSlotBind();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    public void SkillSlotBind()
    {
        if (findContainerAndPlace)
        {
            // An empty list before the HUD binder has started, so the search fails and Update
            // retries.
            var binders = JEHUDSkillCompleteBinder.SkillsBound;
            for (int i = 0; i < binders.ToArray().Length; i++)
            {
                if (binders[i].skill == itemToMove)
                {
                    findContainerAndPlace = false;
                    autoBoundSkillObject = binders[i];
                    // Reparents the binder and resets its local position and scale so it sits
                    // exactly on the slot.
                    autoBoundSkillObject.transform.parent = gameObject.transform;
                    autoBoundSkillObject.transform.localPosition = Vector3.zero;
                    autoBoundSkillObject.transform.localScale = Vector3.one;
                    autoBoundSkillObject.gameObject.SetActive(true);
                    // The slot index becomes the binder's key slot, so slot 0 uses key 1. Its
                    // Start replaces 0 with its own counter if Start runs after this line.
                    binders[i].localKey = skillSlot;
                    break;
                }
            }
        }
    }

    void Update()
    {
        SkillSlotBind();
    }
}
