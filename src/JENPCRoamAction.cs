/*
 * Sends the NPC to random points inside a set of spheres, picking a sphere with probability
 * proportional to its radius. Execute issues one goal per activation and never completes on its
 * own; only the movement system's reached or failed events finish it.
 */
using UnityEngine;
using System.Collections.Generic;

public class JENPCRoamAction : JENPCAction
{
    private bool initialized;

    private bool goalSet;

    public class AreaCovered
    {
        float size = 0f;
    }
    public List<SphereCollider> roamArea = new List<SphereCollider>();

    private List<float> probabilites = new List<float>();

    private Vector3 roamGoal = Vector3.zero;

    public override void OnGoalReached()
    {
        goalSet = false;
        completed = true;
    }

    public override void OnGoalNotReached()
    {
        goalSet = false;
        completed = true;
    }

    public override bool Execute(JENPCBase npc)
    {
        if (!initialized)
        {
            Init();
        }

        if (!goalSet)
        {
            // Example: radii 1 and 3 give weights 0.25 and 0.75; a roll of 0.6 leaves 0.35 after
            // the first weight and drops below zero on the second, so the second sphere is picked.
            float randMark = UnityEngine.Random.RandomRange(0f, 1f);
            int index = 0;
            foreach (float prob in probabilites)
            {
                randMark -= prob;
                if (randMark <= 0f)
                {
                    // The point lies on the XZ plane, within the collider's radius of the sphere's
                    // transform position.
                    Vector2 p = UnityEngine.Random.insideUnitCircle * roamArea[index].radius;

                    Vector3 goal = roamArea[index].gameObject.transform.position + new Vector3(p.x, 0, p.y);
                    goalSet = true;
                    completed = false;
                    npc.movementSystem.SetGoal(goal);
                    break;
                }
                index++;
            }
        }
        return false;
    }

    private void Init()
    {
        // Weights are computed once; with an empty roamArea no goal is ever set.
        float totalArea = 0;
        foreach (SphereCollider coll in roamArea)
        {
            totalArea += coll.radius;
        }
        foreach (SphereCollider coll in roamArea)
        {
            probabilites.Add(coll.radius / totalArea);
        }
        initialized = true;
    }

    public override bool Completed(JENPCBase npc)
    {
        return completed;
    }

    public override void ActionSet()
    {
        completed = false;
        goalSet = false;
    }

    public override void ActionRemoved()
    {
    }

    public override void ReactionInfoUpdated(JENPCBase npc, JEReactionInfo info)
    {
    }

    public override bool RequestChangeAction(JENPCBase npc)
    {
        return true;
    }
}
