/*
 * Challenge that completes when enough kills matching the configured groups have been counted.
 * Each validation gathers the matching death descriptors from GlobalStatistics and adds
 * historicKills, the stored kill totals summed in LoadIfNotCompleted when useHistoricData is set.
 * With timerUsed, a new kill above lastKillCount starts the timer. When the timer expires, Update
 * raises lastKillCount to the count seen when it started, so the requirement becomes nbrRequired
 * kills beyond that baseline.
 */
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Security;
using UnityEngine;
using System;
using System.Collections.Generic;

public class JEChallangeKill : Assets.Scripts.System.Common.JEChallange
{
    /// <summary>
    /// When the kill is required fast within time.
    /// </summary>
    public JETimer          timer = new JETimer(300.0f);
    public bool             timerUsed = false;
    private bool            failed = false;
    private bool            timerRunning = false;

    public int              nbrRequired;
    public bool             useHistoricData;
    public int              historicKills;

    private int             lastKillCount;
    private int             savedLastStart;
    public List<JEGUIStatisticsScreen.Group> killsToCount = new List<JEGUIStatisticsScreen.Group>();

    /// <summary>
    /// Sums the stored totals for every combination of death type and exact target type that each
    /// group allows. A None DeathType or TargetExactType stands for every value of that enum, None
    /// included.
    /// </summary>
    public override void    LoadIfNotCompleted()
    {           
        if (!useHistoricData)
        {
            this.historicKills = 0;
            return;
        }

        int total = 0;
        for (int i = 0; i < this.killsToCount.Count; i++)
        {
            if (this.killsToCount[i].TargetType == Globals.TargetType.None)
            {
                // TargetType has no wildcard, so any group that leaves it unset is rejected.
                throw new UnityException("Must set the TargetType(tt) in " + this.gameObject.name);
            }

            List<Globals.DeathType> types = new List<Globals.DeathType>();
            if (this.killsToCount[i].DeathType == Globals.DeathType.None)
            {
                Array deathTypes = Enum.GetValues(typeof(Globals.DeathType));
                for (int typeNbr = 0; typeNbr < deathTypes.Length; typeNbr++)
                {
                    types.Add((Globals.DeathType)deathTypes.GetValue(typeNbr));
                }
            }
            else
            {
                types.Add(this.killsToCount[i].DeathType);
            }

            List<Globals.TargetExactType> targetTypes = new List<Globals.TargetExactType>();
            if (this.killsToCount[i].TargetExactType == Globals.TargetExactType.None)
            {
                Array targetTypesAll = Enum.GetValues(typeof(Globals.TargetExactType));
                for (int typeNbr = 0; typeNbr < targetTypesAll.Length; typeNbr++)
                {
                    targetTypes.Add((Globals.TargetExactType)targetTypesAll.GetValue(typeNbr));
                }
            }
            else
            {
                targetTypes.Add(this.killsToCount[i].TargetExactType);
            }

            foreach (Globals.TargetExactType target in targetTypes)
            {
                foreach (Globals.DeathType death in types)
                {
                    String key = death.ToString() + target.ToString() + this.killsToCount[i].TargetType.ToString();
                    total += JEDataAccess.GetInt(key, 0);
                }
            }
                
        }

        this.historicKills = total;
    }

    public override void ValidateRequirement()
    {
        List<GlobalStatistics.DeathDescriptor> descriptors = new List<GlobalStatistics.DeathDescriptor>();

        for(int i = 0; i < killsToCount.Count; i++)
        {
            if (killsToCount[i] == null)
                continue;
            List<GlobalStatistics.DeathDescriptor> lookup =GlobalStatistics.DeathDescGroup.LookUpDescriptors(killsToCount[i].TargetType, killsToCount[i].TargetExactType, killsToCount[i].DeathType, true);
            if(lookup != null)
                descriptors.AddRange(lookup);
        }

        // Starts a window only when the count has grown past the current baseline and no window is
        // already running.
        if(descriptors.Count > lastKillCount && this.timerUsed && this.timerRunning == false)
        {
            this.timerRunning = true;
            this.timer.Start();
            this.savedLastStart = descriptors.Count;
        }

        // With the timer, kills up to the baseline do not count toward nbrRequired. For example,
        // with a baseline of 4, nbrRequired of 3 and no historic kills, completion needs 7
        // descriptors.
        if (this.timerUsed && descriptors.Count + this.historicKills >= this.nbrRequired + this.lastKillCount)
        {
            this.completed = true;
        }
        else if (this.timerUsed == false && descriptors.Count + this.historicKills >= this.nbrRequired)
        {
            this.completed = true;
        }
        else
        {
            // Progress is reported only while the challenge is incomplete; completion itself is
            // shown through SetCompleted when the manager saves.
            this.SetProgress(descriptors.Count + this.historicKills, this.nbrRequired);
        }
    }

    void Update()
    {
        if (timerRunning && this.timerUsed)
        {
            if (timer.CheckAndUpdate())
            {
                // On expiry, the count recorded when the window started becomes the new baseline.
                timerRunning = false;
                lastKillCount = savedLastStart;
            }
        }
    }
}
