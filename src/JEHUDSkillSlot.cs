using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Debug = UnityEngine.Debug;

public class JEHUDSkillSlot : MonoBehaviour
{
    public int skillSlot = 0;
    public GlobalStatistics.JESkill.Skills autoBoundSkill;
    public JEGUISkillBinder autoBoundSkillObject;
    private GlobalStatistics.JESkill.Skills itemToMove = GlobalStatistics.JESkill.Skills.None;
    private bool findContainerAndPlace;

    public static int SerializeSelectedSkills(byte[] data, int startPos)
    {
        // Always writes three slots; a missing or unparsable saved name is stored as None.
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
        var plrString = string.Empty;
        if (JEDebugSelectedSkills.debugSkills != null && JEDebugSelectedSkills.debugSkills.skill != null)
        {
            if (JEDebugSelectedSkills.debugSkills.skill.Length > skillSlot && JEDebugSelectedSkills.debugSkills.skill[skillSlot] != GlobalStatistics.JESkill.Skills.None)
                plrString = JEDebugSelectedSkills.debugSkills.skill[skillSlot].ToString();
        }
        else
            plrString = Assets.Scripts.System.Security.JEDataAccess.GetString("selectSkillSlot" + skillSlot);
        if (!String.IsNullOrEmpty(plrString))
        {
            try
            {
                autoBoundSkill =
                    itemToMove =
                        (GlobalStatistics.JESkill.Skills)
                            Enum.Parse(typeof (GlobalStatistics.JESkill.Skills), plrString);
                // Binding is retried each Update until a matching binder is registered, since
                // binders may start later.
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
            var names = JEHUDSkillCompleteBinder.SkillsBound;
            for (int i = 0; i < names.ToArray().Length; i++)
            {
                if (names[i].skill == itemToMove)
                {
                    findContainerAndPlace = false;
                    autoBoundSkillObject = names[i];
                    autoBoundSkillObject.transform.parent = gameObject.transform;
                    autoBoundSkillObject.transform.localPosition = Vector3.zero;
                    autoBoundSkillObject.transform.localScale = Vector3.one;
                    autoBoundSkillObject.gameObject.SetActive(true);
                    // The shortcut key follows the slot index, overriding the one assigned in
                    // Start.
                    names[i].localKey = skillSlot;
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
