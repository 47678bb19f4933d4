/*
 * Describes one stop on a search path: optional wait animations, an arrival interaction and nearby
 * grid squares to stand on. At Start it collects the non-wall squares around its position, sorted
 * nearest first. GetBestFreeLocation then returns the first of those that is free at call time,
 * falling back to the node's own position.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SearchPathNode : MonoBehaviour
{
    public List<GridSquare> alternatives = new List<GridSquare>();
	public bool wait;
	public System.Collections.Generic.List<AttackBase.AnimationClipTime> animationTypes = new List<AttackBase.AnimationClipTime>();

    public OnTriggerInteraction onArrival;
	
    public float waitAndloopAnimationFor = 1;

	public AttackBase.AnimationClipTime GetRandomWaitAnimation()
    {
		if (animationTypes == null || animationTypes.Count <= 0)
        {
            return null;
        }
		
		// The integer overload excludes its upper bound, so any index in the list can be picked.
		int rand = UnityEngine.Random.Range(0, animationTypes.Count);
		
		return animationTypes[rand];
		
	}


    public Vector3 GetBestFreeLocation()
    {
        for (int index = 0; index < alternatives.Count; index++)
        {
            // Occupancy is checked at call time, because the list itself is built only once in
            // Start.
            if (!alternatives[index].IsOccupied && !alternatives[index].IsWall)
            {
                Vector2 gridPos = new Vector2(alternatives[index].X, alternatives[index].Y);
                return GridManager.GridPositionToWorldPosition(ref gridPos);
            }
        }
        return gameObject.transform.position;
    }
    
    void Start()
    {
        CalculateAlternatives(Globals.GridSpacing * 2);
    }

    public void CalculateAlternatives(float size)
    {
        

        // From Start, size is twice the spacing G: markLocationSize = 4G / G * 0.5 = 2, amount =
        // (int)2.5 = 2 and maxMagnitude = 16. Offsets therefore run from -2 to 1 on each axis, and
        // every one of those passes the radius test.
        var markLocationSize = (size*2f) / Globals.GridSpacing * 0.5f;
        int amount = (int)(markLocationSize + 0.5f);
        
        Vector3 position = gameObject.transform.position;
        Vector2 startPos = GridManager.GetGridPositionFromPosition(ref position);

        float maxMagnitude = markLocationSize * 2 * (markLocationSize * 2);

        for (int offsetX = -amount; offsetX < amount; offsetX++)
        {
            for (int offsetY = -amount; offsetY < amount; offsetY++)
            {
                Vector2 testpos = new Vector2(offsetX, offsetY);
                GridSquare square;

                if (testpos.sqrMagnitude < maxMagnitude && GridManager.TryGetSquare(testpos + startPos, out square) && !square.IsWall)
                {
                    alternatives.Add(square);
                }
            }
        }

        // Sorts by squared grid distance from the node's own square. Casting the difference to int
        // truncates it, so squares whose distances differ by less than 1 compare as equal.
        alternatives.Sort((g1, g2) => 
        {
            return (int)(Vector2.SqrMagnitude(startPos - g1.pos) - Vector2.SqrMagnitude(startPos - g2.pos));
        });
    }
}
