/*
 * Drives a top-down camera: the scroll wheel steps through fixed zoom distances, keys and
 * right-mouse drags move a target position, and a damped spring pulls the camera toward that
 * target each frame. SetCameraLevel snaps camera and target together, while panning moves only the
 * target.
 */
using UnityEngine;

public class MouseRts : MonoBehaviour 
{

	public int[] ZoomLevels ;
	public int currentZoomLevel ;
	private Vector3 desiredPosition;

	public int LevelArea  = 100;
	public int ScrollArea  = 25; 
	public int ScrollSpeed  = 25;
	public int DragSpeed  = 100;
	public int ZoomSpeed  = 25;
	public int ZoomMin  = 20;
	public int ZoomMax  = 100;
	public int PanSpeed  = 50;
	public int PanAngleMin  = 25;
	public int PanAngleMax  = 80;

	private Vector3 cameraVelocity  = Vector2.zero;
	public float Stiffness  = 40.0f;
	public float Damping  = 400.0f;
	public float Mass  = 100.0f;

	void SetCameraLevel()
	{
		// find where forward vector intersects ground
		float length = -Camera.main.transform.position.y / Camera.main.transform.forward.y;                 
		Vector3 hitFloor = Camera.main.transform.position + Camera.main.transform.forward * length;       
		hitFloor.y = 0;
		// Pull back
		hitFloor -= GetComponent<Camera>().transform.forward * ZoomLevels[currentZoomLevel];
		Camera.main.transform.position = hitFloor;
		desiredPosition = hitFloor;
	}

	void Start () {
		desiredPosition = GetComponent<Camera>().transform.position;
		SetCameraLevel();
	}
	
	void Update()
	{
		Vector3 scroll = Vector3.zero;

		float zoomDistance  = Input.GetAxis("Mouse ScrollWheel");

		// Wheel up lowers the index and wheel down raises it, both kept within ZoomLevels.
		if ( zoomDistance > 0 && currentZoomLevel > 0) {
			currentZoomLevel --;
			SetCameraLevel();
		}
		else if (zoomDistance < 0 &&  currentZoomLevel + 1 < ZoomLevels.Length) {
			currentZoomLevel ++;
			SetCameraLevel();
		}

		// Key axes are added per frame without time scaling, unlike the drag below.
		scroll += new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical") );

		if (Input.GetMouseButton(1))
		{
			Vector3 right = Vector3.Cross(GetComponent<Camera>().transform.up, GetComponent<Camera>().transform.forward);			
			right.y = 0;
			
			Vector3 forward = GetComponent<Camera>().transform.forward;
			forward.y = 0;				
			
			scroll += (right * Input.GetAxis("Mouse X") * DragSpeed + forward * Input.GetAxis("Mouse Y") * DragSpeed) * Time.deltaTime;
		}				

		desiredPosition += scroll;
		
		// Apply some simple spring physics to the camera
		
		Vector3 deltaToGo = GetComponent<Camera>().transform.position -desiredPosition;
		// Spring pull minus damping, over mass; stiffness 40, mass 100 and a 1-unit gap at rest
		// give 0.4 toward the target.
		Vector3 springAcceleration = -Stiffness * deltaToGo - Damping * cameraVelocity;
		Vector3 acceleration = springAcceleration / Mass;
		float deltaTime = Time.deltaTime;
		// clamp deltaTime to 0.03 s. This simply prevents spring from exploding in case of a lag spike
		if (deltaTime > 0.03f) {
			deltaTime = 0.03f;
		}
		
		cameraVelocity += acceleration * deltaTime;
		// Velocity is added as a per-frame step, not scaled by time.
		GetComponent<Camera>().transform.position += cameraVelocity;
	}
}
