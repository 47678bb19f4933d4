/*
 * Looks up the ActionBase and HealthBase on two assigned holder objects during Start and exposes
 * them; both properties stay null until Start has run.
 */
using UnityEngine;

public class ReferenceBase : MonoBehaviour {

    public GameObject actionHolder;
    public GameObject healthHolder;

    private ActionBase _actions;
    private HealthBase _health;
    public ActionBase Actions
    {
        get
        {
            return _actions;
        }
    }

    public HealthBase Health
    {
        get
        {
            return _health;
        }
    }

    // Use this for initialization
    void Start ()
    {
        _actions = actionHolder.GetComponent<ActionBase>();
        _health = healthHolder.GetComponent<HealthBase>();


    }
}
