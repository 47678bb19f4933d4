/*
 * Counts timeout seconds down each frame, then deactivates the deactivate object and reloads the
 * counter for another round.
 */
using UnityEngine;

public class OnTimeOut : MonoBehaviour {

    private float cTimeout;
    public float timeout = 1.0f;
    public GameObject deactivate;
   
    void Start()
    { 
        cTimeout = timeout;
    }
    void Update()
    {
        cTimeout -= Time.deltaTime;
        if (cTimeout <= 0)
        {
            cTimeout = timeout;
            deactivate.SetActive(false);
        }
    }
}
