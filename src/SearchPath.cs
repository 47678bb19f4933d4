/*
 * Holds an ordered list of path nodes and what happens at the end of the path: a patrol reverses,
 * a circle restarts and a single pass stops. At Start, SearchPath fills a new FollowSearchPath
 * from its node objects. Copy gives each user its own cursor over the same nodes.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Used to path follow a path of gridnputs, marking the locations that the player can not see or enter
/// </summary>
/// (may also be used as a patrol)
public class FollowSearchPath
{
	public enum Behaviour
	{
		Single,
		Patrol,
		Circle,
	}

	/// <summary>
	/// Index into pathPositions of the node currently being headed for.
	/// </summary>
	public int cPos;
	public Behaviour behvaiour;
	public List<SearchPathNode> pathPositions = new List<SearchPathNode>();
	public float acceptanceDistance = Globals.GridSpacing * 2f;
	

	public void PathCompleted()
	{
		switch (behvaiour)
		{
			case Behaviour.Patrol:
				// A Single path has no case, so cPos is left where the follower stopped.
				ReversePath();
				break;
			case Behaviour.Circle:
				ResetPath();
				break;
		}

	}

	public void ReversePath()
	{
		pathPositions.Reverse();


		// After reversing, index 0 is the node just reached. For example, A,B,C becomes C,B,A and
		// cPos 1 targets B, so C is not visited twice.
		cPos = 1;
	}
	
	public void ResetPath()
	{
		cPos = 0;	
	}

	public FollowSearchPath Copy()
	{
		FollowSearchPath path = new FollowSearchPath();

		path.acceptanceDistance = acceptanceDistance;
		path.behvaiour = behvaiour;
		path.cPos = 0;

		// The node references are shared and not duplicated; only the list and the cursor are new.
		path.pathPositions.AddRange(pathPositions);

		return path;
	}
}

public class SearchPath : MonoBehaviour
{
    public GameObject[] pathObjects;
	private List<List<GridSquare>> preCalculatedPaths = new List<List<GridSquare>>();
	public FollowSearchPath path;

	public FollowSearchPath.Behaviour behaviour;

	public float nodeAcceptanceDistance = Globals.GridSpacing * 2f;

	void Start()
    {
		path = new FollowSearchPath();

        foreach (GameObject go in pathObjects)
        {
            if (go == null)
            {
                Debug.LogError("Path " + gameObject.name + " has a missing Node!");
            }
            else
            {
				SearchPathNode pathNode = go.GetComponent<SearchPathNode>();

				if (pathNode == null)
				{
					// Objects without a node component get one, so any GameObject can serve as a
					// path point.
					go.AddComponent<SearchPathNode>();
					pathNode = go.GetComponent<SearchPathNode>();
				}
				
                path.pathPositions.Add(pathNode);


            }

        }
        
        path.behvaiour = behaviour;
		// The acceptance distance is never allowed below one grid spacing.
		path.acceptanceDistance = Mathf.Max(nodeAcceptanceDistance, Globals.GridSpacing);
	}

}
