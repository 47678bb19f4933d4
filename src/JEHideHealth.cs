/*
 * On enable, copies visible into the static HealthVisible flag.
 */
using UnityEngine;

public class JEHideHealth : MonoBehaviour 
{
    public bool visible = true;
    
    public static bool HealthVisible = true;

    void OnEnable()
    {
        HealthVisible = visible;
    }
}
