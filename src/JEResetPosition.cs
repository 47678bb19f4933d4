/*
 * Restores the local position captured at Start whenever the recycle pool resets the object.
 */
using Assets.Scripts.System.Common;
using UnityEngine;

public class JEResetPosition : JERecyclePool.JEResetableMonoObject
{
    Vector3 mLocalPosition;

	// Use this for initialization
	void Start ()
    {
        mLocalPosition = gameObject.transform.localPosition;
	}

    public override void Reset()
    {
        gameObject.transform.localPosition = mLocalPosition;
    }
}
