/*
 * Publishes the last-started instance's binder list through SkillsBound. Before any instance's
 * Start has run, it returns a new empty list rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

public class JEHUDSkillCompleteBinder : MonoBehaviour
{
    public List<JEGUISkillBinder> skills = new List<JEGUISkillBinder>();
    private static JEHUDSkillCompleteBinder binder;

    public static List<JEGUISkillBinder> SkillsBound
    {
        get
        {
            if (binder == null)
            {
                return new List<JEGUISkillBinder>();
            }
            return binder.skills;
        }
    }

    void Start()
    {
        binder = this;
    }

    
}
