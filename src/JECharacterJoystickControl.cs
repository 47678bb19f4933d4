/*
 * Moves a follow camera with a spring-damper toward a fixed offset from the character each frame.
 * While a finger is down on the joystick, it also turns the drag into a target point and sends it
 * to the character's action controller. Drag length builds up across frames and has a cap. Move
 * requests are sent at most once every 0.1 seconds.
 */
using UnityEngine;

#region Security

using System;
using Assets.Scripts.System.Security;


#endregion

public class JECharacterJoystickControl : MonoBehaviour
{
    public UIJoystick touchController;
    public ActionBase characterActionController;
    public float sensitivity = 3.0f;

    public Camera followCamera;
    private Vector3 diff = Vector3.zero;

    private Vector2 intialTouchDelta;
    private bool firstTouch = true;

    private float timeToMove = 0.0f;
    private Vector3 newPosition = Vector3.zero;
    private Vector3 lastRequestedPosition = Vector3.zero;

	public float Stiffness = 40.0f;
	public float Damping = 400.0f;
	public float Mass = 100.0f;
	
	private Vector3 desiredPosition = Vector3.zero;
	private Vector3 cameraVelocity = Vector2.zero;

    // Use this for initialization
    void Start()
    {
        // The camera-to-character offset at start is the rest position the spring pulls back to.
        diff = followCamera.transform.position - characterActionController.gameObject.transform.position;
        HumanBase humanbase = characterActionController.gameObject.GetComponent<HumanBase>();
        humanbase.updateViaController = true;
    }

    float deltaDistance = 0.0f;

    // Update is called once per frame
    void Update()
    {
		desiredPosition = characterActionController.gameObject.transform.position + diff;
		Vector3 displacement = followCamera.transform.position - desiredPosition;
		// This is Hooke's law plus damping. Force is minus the stiffness times the displacement,
		// minus the damping times the velocity, and the result is divided by Mass to give
		// acceleration.
		Vector3 springAccel = (-Stiffness * displacement) - (Damping * cameraVelocity);
		Vector3 accel = springAccel / Mass;
		float shortDeltaTime = Time.deltaTime;
		// Limiting the time step to 0.03 s keeps one long frame from giving the spring a large
		// velocity jump.
		if (shortDeltaTime > 0.03f)
			shortDeltaTime = 0.03f;
		cameraVelocity = cameraVelocity + accel * shortDeltaTime;
		followCamera.transform.position += cameraVelocity;

        // The camera follow above still runs when no joystick is assigned.
        if (touchController == null)
            return;

        if (touchController.IsFingerDown())
        {
            if (firstTouch)
            {
                intialTouchDelta = touchController.deltaMove;
                firstTouch = false;

                newPosition = characterActionController.gameObject.transform.position;
                deltaDistance = 0.0f;
            }

            touchController.accumulatedDelta = true;

            Vector2 df = touchController.deltaMove;
            // Distance grows by a tenth of each frame's drag length and is capped at twice
            // GridSpacing. For example, with GridSpacing 2 the cap is 4, so the target is at most
            // 4 × 2 = 8 units away.
            deltaDistance += (df.magnitude) * 0.1f;
            deltaDistance = Mathf.Min(Globals.GridSpacing * 2.0f, deltaDistance);
            df.Normalize();

            Debug.Log("(" + df.x + "," + df.y + ") " + deltaDistance);

            // The screen drag direction is turned into the camera's frame. Only its x and z are
            // used, so the target stays at the character's current height.
            Vector3 camForward = followCamera.transform.TransformDirection(new Vector3(df.x, 0.0f, df.y));

            newPosition.x = characterActionController.gameObject.transform.position.x + (deltaDistance * camForward.x * Globals.GridSpacing);
            newPosition.z = characterActionController.gameObject.transform.position.z + (deltaDistance * camForward.z * Globals.GridSpacing);

            // timeToMove starts at zero, so the first held frame sends a request at once. After
            // that, requests come every 0.1 s.
            timeToMove -= Time.deltaTime;
            if (timeToMove < 0.0f)
            {
                timeToMove = 0.1f;
                characterActionController.GoToPosition(newPosition);
                lastRequestedPosition = newPosition;
            }
        }
        else
        {
            // Lifting the finger clears the built-up distance.
            deltaDistance = 0.0f;
        }
    }
}
