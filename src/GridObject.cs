using UnityEngine;

public class GridObject : MonoBehaviour
{
	public Globals.TargetType 		ObjectType ;
    public float    				sizeRadius = 1.5f;
	public bool	    				autoAddToGrid = true ;
	bool							started ;

    // Use this for initialization
    void Start()
    {
		// Objects with autoAddToGrid off must call AddToGrid themselves.
		if ( autoAddToGrid ) {
			AddToGrid() ;
		}
		started = true ;
    }
	
	/// <summary>
	/// Start adds the object the first time; enabling it again adds it back after OnDisable.
	/// </summary>
	void OnEnable () {
		if ( started && autoAddToGrid ) {
			AddToGrid() ;
		}
	}
	
	/// <summary>
	/// Disabling always removes the object; removing one that was never added does nothing.
	/// </summary>
	void OnDisable () {
		RemoveFromGrid();
	}
	
	public virtual void AddToGrid () 
	{
		GridManager.AddObject ( ObjectType, this.gameObject, sizeRadius);
	}
	
	public virtual void RemoveFromGrid()
	{
		GridManager.RemoveObject ( ObjectType, this.gameObject );
	}
}
