/*
 * Each frame computes a launch velocity from start toward target and draws the predicted arc as
 * red debug lines until it meets a collider or maxTime passes.
 */
using UnityEngine;

public class TrajectoryRenderer : MonoBehaviour { 
    public GameObject start;
    public Vector3 target;
    [HideInInspector]
    public float totalDistance;
    private Vector3 forceReq;
    public Vector3 ForcedRequired { get { return forceReq; }  }
    public float timeSteps = 0.01f;
    public float maxTime = 1.0f;
    public float force = 100;
    public float minimumMagnitude = 2.5f;

    // Use this for initialization
    void Start()
    {
       
    }
 
    public Vector3 BallisticVel(Vector3 target, Transform start, float minimumMagnitude)
    {
        Vector3 diff = target - start.position;
        float distToTarget = diff.magnitude;
        // A target on the start itself has no direction to stretch along and stays where it is.
        if (distToTarget < minimumMagnitude && distToTarget > 0)
        {
            target = start.position + diff * (minimumMagnitude / distToTarget);
        }
        // The aim is 45 degrees up, because y is set to the horizontal distance d, and the speed
        // is sqrt((d + height) * g). Example: d 10, height 0 and g 9.81 give a speed near 9.9,
        // whose 45-degree range v²/g is 10. A target 1 unit away with minimumMagnitude 2.5 is
        // first moved out to 2.5 along the same line.
        Vector3 direction = target - start.position;
        float height = direction.y;
        direction.y = 0;
        float distance = direction.magnitude;
        totalDistance = distance;
        direction.y = distance;
        distance += height;
        float speed = Mathf.Sqrt(distance * Physics.gravity.magnitude);
        return speed * direction.normalized;
    }
    public void Calculate()
    {
        forceReq = BallisticVel(target, start.transform,minimumMagnitude);
    }
    // Update is called once per frame
    void Update()
    {
        Calculate();
        PlotTrajectory(start.transform.position, forceReq, timeSteps, maxTime);
    }
    public Vector3 PlotTrajectoryAtTime(Vector3 start, Vector3 startVelocity, float time)
    {
        // Constant-acceleration position p0 + v t + g t²/2.
        return start + startVelocity * time + Physics.gravity * time * time * 0.5f;
    }
    public void PlotTrajectory(Vector3 start, Vector3 startVelocity, float timestep, float maxTime)
    {
        Vector3 prev = start;
        // The timestep is at least 0.01 so the loop ends; a timestep of 0.01 with maxTime 1 gives
        // 100 segments, and a segment that crosses a collider ends the plot before it is drawn.
        timestep = Mathf.Max(timestep, 0.01f);
        for (int i = 1; ; i++)
        {
            float t = timestep * i;
            if (t > maxTime) break;
            Vector3 pos = PlotTrajectoryAtTime(start, startVelocity, t);
            if (Physics.Linecast(prev, pos))
            {
                break;
            }
            Debug.DrawLine(prev, pos, Color.red);
            prev = pos;
        }
    }
}
