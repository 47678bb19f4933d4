/*
 * Tracks live HUD targets as a wave goal, showing one icon per target and collapsing them into one
 * icon plus a count once there are combineCount or more. Targets join through AddTarget and leave
 * through RemoveTarget; the lists share indices with targets when every sprite is created, and
 * removed entries stay in place with visibleTarget false. With completeWhenSpawnReached above zero
 * the goal is met once that many targets are alive; otherwise it is met once none remain. An
 * optional durationBeforeComplete timer can delay completion. Update lays the icons out in a
 * left-aligned or centred row.
 */
using System.Collections.Generic;
using UnityEngine;

public class SniperHUDTargets : JEWaveManager.WaveGoalBehaviour {
    //should the targets be center aligned?
    public bool centerAligned = false;

    public SniperHUDTargetsCompletionDuration durationBeforeComplete;

    public GameObject targetAnchor;
    public GameObject targetSprite;
    public GameObject targetBackgroundSprite;
    public Vector3 targetDistance;

    public GameObject startAnimation;
    public GameObject completeAnimation;

    public int combineCount = 5;
    public GameObject combineTextGraphics;
    public bool showLimitInLabel = false;
    public UILabel combineText;

    private bool combined = false;

    /// <summary>
    /// Parallel to targets; false once removed, so a second RemoveTarget for the same target does
    /// not count down again.
    /// </summary>
    private List<bool> visibleTarget = new List<bool>();

    public int completeWhenSpawnReached = 0;
    private bool completed;
    
    public OnTriggerInteraction onComplete;

    /// <summary>
    /// Live count: goes up on each add and down once per removed target, floored at 0.
    /// </summary>
    private int cTargets = 0;

    private List<SniperHUDTargetObject> targets = new List<SniperHUDTargetObject>();

    private List<GameObject> targetSprites = new List<GameObject>();
    private List<GameObject> backgroundSprites = new List<GameObject>();

    public void AddTarget(SniperHUDTargetObject target) {
        targets.Add(target);
        visibleTarget.Add(true);
        cTargets++;

        //Should we add a background sprite too?
        GameObject spriteTarget;
        if (targetBackgroundSprite != null) {
            spriteTarget = target.CreateSprite(targetAnchor, targetBackgroundSprite, true);

            if (spriteTarget != null) {
                backgroundSprites.Add(spriteTarget);
                spriteTarget.SetActive(false);
            }
        }

        // With combineCount zero or less, every target after the first reuses the first icon
        // instead of getting its own.
        if (combineCount <= 0 && targetSprites.Count >= 1) {
            spriteTarget = targetSprites[0];
        } else {
            spriteTarget = target.CreateSprite(targetAnchor, targetSprite);
        }

        if (spriteTarget != null) {
            targetSprites.Add(spriteTarget);
        }

        Combine();

        if(completeWhenSpawnReached > 0) {
            if(cTargets >= completeWhenSpawnReached) {
                // onComplete must be set whenever completeWhenSpawnReached is positive, since it
                // is called here with no check.
                onComplete.Trigger();
                
                //Should we wait for a timer to run out
                if(durationBeforeComplete != null) {
                    durationBeforeComplete.ConditionReached();
                } else {
                    completed = true;
                }
            }
        } else {
            // In the all-removed mode, each new target means the goal is not met.
            if(durationBeforeComplete != null) {    
                durationBeforeComplete.ConditionNotReached();
            } else {
                completed = false;
            }
        }
    }

    public void RemoveTarget(SniperHUDTargetObject target) {
        int pos = targets.IndexOf(target);

        if(pos >= 0) {
            // Only the first removal of a target counts; repeated calls still run the completion
            // checks below.
            if (visibleTarget[pos]) {
                cTargets--;

                if (cTargets < 0) {
                    cTargets = 0;
                }

                visibleTarget[pos] = false;

                if (targetBackgroundSprite != null) {
                    // Shows the background icon in the removed target's slot while that target's
                    // own icon is hidden.
                    backgroundSprites[pos].SetActive(true);
                }

                if (pos < targetSprites.Count) {
                    targetSprites[pos].SetActive(false);
                }
            }
        }

        // Example: with completeWhenSpawnReached 0, removing the last live target leaves cTargets
        // at 0, so onComplete fires here and completed is set below.
        if(completeWhenSpawnReached <= 0 && cTargets == 0 && onComplete != null) {
            onComplete.OnTrigger();
        }

        Combine();

        if (completeWhenSpawnReached <= 0) {
            if (cTargets <= 0) {
                completed = true;
            }
        } else {
            // Dropping below the spawn goal only informs the timer; without a timer, completed is
            // left as it is.
            if(cTargets < completeWhenSpawnReached) {
                if(durationBeforeComplete != null) {
                    durationBeforeComplete.ConditionNotReached();
                }
            }
        }
    }

    public override void Reset() {
        if(startAnimation != null) {
            startAnimation.SetActive(false);
        }

        if (completeAnimation != null) {
            completeAnimation.SetActive(false);
        }
    }

    public override bool IsComplete {
        get {
            return completed;
        }
    }

    public void Initialize() {
        if(startAnimation != null) {
            startAnimation.SetActive(true);
        }
    }

    void Start() {
        if (durationBeforeComplete != null) {
            durationBeforeComplete.Connect(this);
        }

        if(targetSprite == null) {
            Debug.Log("No default targetSprite set. Can't display hud targets of " + gameObject.name);
        }

        Reset();
    }

    private void Combine() {
        // Example: with combineCount 5, four live targets show each visible icon; at five, only
        // the first icon and the count label show.
        if(cTargets < combineCount) {
            combined = false;

            for(int i=0;i<targetSprites.Count;i++) {
                targetSprites[i].SetActive(visibleTarget[i]);
            }

            if(combineTextGraphics != null) {
                combineTextGraphics.SetActive(false);
            }
            
            if(combineText != null) {
                combineText.enabled = false;
            }
        } else {
            if (targetSprites.Count > 0) {

                targetSprites[0].SetActive(true);
                for (int i = 1; i < targetSprites.Count; i++) {
                    if (targetSprites[i] != null) {
                        targetSprites[i].SetActive(false);
                    }
                }
            }

            if(combineTextGraphics != null) {
                combineTextGraphics.SetActive(true);
            }

            if (combineText != null) {
                combineText.enabled = true;
            }
            
            if(combineText != null) {
                
                if (showLimitInLabel) {
                    // Example: 3 alive against a goal of 10 reads "3/10".
                    combineText.text = cTargets.ToString() + "/" + completeWhenSpawnReached;
                } else {
                    combineText.text = cTargets.ToString();
                }
            }

            combined = true;
        }
    }

    void Update() {
        if (JEEnginePause.SystemPaused) {
            return;
        }

        Combine();

        if(durationBeforeComplete != null) {
            // The timer can set completed, but this method never clears it.
            if(durationBeforeComplete.TimerCompleted()) {
                completed = true;
            }
        }

        if(targetSprite == null) {
            return;
        }
        
        //Update Target Sprites
        if(!centerAligned) {
            for(int i=0;i<targetSprites.Count;i++) {
                targetSprites[i].transform.localPosition = targetSprite.transform.localPosition + new Vector3(-targetSprite.transform.localScale.x * 0.5f * i, 0, 0) + targetDistance * (i + 1);

                if(backgroundSprites != null && backgroundSprites.Count > i) {
                    backgroundSprites[i].transform.localPosition = targetSprites[i].transform.localPosition;
                }

                if(combined && combineTextGraphics != null) {
                    // When combined, the count label goes one slot past the first icon and the
                    // return ends Update, so only the first icon is positioned in that frame.
                    combineTextGraphics.transform.localPosition = targetSprite.transform.localPosition + new Vector3(-targetSprite.transform.localScale.x * 0.5f * (i + 1), 0, 0) + targetDistance * (i + 1 + 1);
                    return;
                }
            }
        } else {
            int curTargets = targetSprites.Count;

            if(combined) {
                // The combined row is centred as two slots: the icon and the label.
                curTargets = 2;
            }

            // Centres the row; for example, a targetDistance.x of 4, a width of 2 and 3 slots give
            // -(12 - 2)*0.5 = -5.
            float offset = -(targetDistance.x * curTargets - targetSprite.transform.localScale.x * 0.5f * (curTargets - 1))*0.5f;

            for (int i = 0; i < targetSprites.Count; i++) {
                targetSprites[i].transform.localPosition = targetSprite.transform.localPosition + new Vector3(offset - targetSprite.transform.localScale.x * 0.5f * i, 0, 0) + targetDistance * (i + 1);

                if(backgroundSprites != null && backgroundSprites.Count > i) {
                    backgroundSprites[i].transform.localPosition = targetSprites[i].transform.localPosition;
                }

                if(combined && combineTextGraphics != null) {
                    combineTextGraphics.transform.localPosition = targetSprite.transform.localPosition + new Vector3(offset - targetSprite.transform.localScale.x * 0.5f * (i + 1), 0, 0) + targetDistance * (i + 1 + 1);
                    return;
                }
            }
        }
    }
}
