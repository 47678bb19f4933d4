/*
 * On enable, positive addXp goes to AddXp; otherwise CurrentXp plus addXp is passed to
 * ReadLevelFile.
 */
using UnityEngine;

public class JEDebugXpChange : MonoBehaviour 
{
    public int addXp;
    
	void OnEnable () 
	{
	    if(addXp > 0) 
	    {
	        GlobalStatistics.AddXp(addXp, false);
	    } 
	    else
	    {
            GlobalStatistics.ReadLevelFile(GlobalStatistics.CurrentXp + addXp);
	    }

	}
}
