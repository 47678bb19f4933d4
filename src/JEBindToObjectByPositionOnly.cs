/*
 * Moves this object every frame to boundTo's position plus an offset, without following its
 * rotation or scale. The offset is captured in Start when useStartUpDelta is set and stays zero
 * otherwise.
 */
using Assets.Scripts.System.Common;
using UnityEngine;

public class JEBindToObjectByPositionOnly : JERecyclePool.JEResetableMonoObject
{
    private Vector3 delta = Vector3.zero;
	void Start () 
    {
        if (useStartUpDelta)
        {
            // For example, an object at (5,0,0) bound to one at (2,0,0) keeps an offset of
            // (3,0,0).
            delta = transform.position - boundTo.transform.position;
        }
        else
        {
            this.BindToPosition();
        }			
	}

    public override void Reset()
    {
        this.BindToPosition();
    }

    public void BindToPosition()
    {
        this.transform.position = this.boundTo.transform.position + this.delta;
    }

    // Update is called once per frame
    void Update()
    {
        this.BindToPosition();
	}

    public GameObject   boundTo;
    public bool         useStartUpDelta;
}
