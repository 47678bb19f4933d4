/*
 * Keeps its last-awakened instance in a static field; JEHUDSkillSlot prefers this three-entry
 * skill array over stored slot choices.
 */
using UnityEngine;

public class JEDebugSelectedSkills : MonoBehaviour
{
    public static JEDebugSelectedSkills debugSkills;
    public GlobalStatistics.JESkill.Skills[] skill = new GlobalStatistics.JESkill.Skills[3];

    void Awake()
    {
        debugSkills = this;
    }
}
