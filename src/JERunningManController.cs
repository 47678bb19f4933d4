/*
 * Runs a character forward along movementDirection each frame with a growing speed and a
 * button-triggered jump. While the character is not jumping and is on the ground, its y is held at
 * the sampled ground height plus characterHeight. jumped blocks a new jump, and clears only once
 * the character is grounded and more than jumpAgainTimeout seconds have passed since the jump.
 */
using Holoville.HOTween;
using UnityEngine;

public class JERunningManController : MonoBehaviour
{
    public Vector3 movementDirection = new Vector3(1,0,0);
    public GameObject runningMan;
    public AnimationClip runClip;
    public float startSpeed = 1.0f;
    public float speedIncrease = 0.01f;
    public float characterHeight = 1.5f;
    public float topSpeed = 0.5f;
    private AnimationState runState;
    public float jumpForce = 100.0f;
    public float jumpAgainTimeout = 0.5f;
    public AnimationClip[] jumpClip;
    public ButtonClicked buttonJump;
    public float animationSpeed = 2.0f;
    private bool jumped;
    private float speed;
    public Rigidbody body;
    private float lastJumpTime;

    // Use this for initialization
	void Start ()
	{
	    // With the defaults (startSpeed 1.0, topSpeed 0.5), the first Update clamps speed down to
	    // 0.5.
	    speed = startSpeed;
        GetComponent<Animation>().CrossFade(runClip.name, 0);
        
	    runState = GetComponent<Animation>()[runClip.name];
	}
	
	// Update is called once per frame
	void Update () 
    {
	    bool clicked = false;
	    // The click is consumed only when a jump can start; a click mid-air stays set and fires on
	    // the first eligible frame.
	    if (buttonJump.isClicked && !jumped)
	    {
	        clicked = true;
            lastJumpTime = 0;
	        buttonJump.isClicked = false;
	    }

        lastJumpTime += Time.deltaTime;
	    if (!jumped)
	    {
	        if (clicked)
	        {
	            jumped = true;

	            body.AddForce(new Vector3(0, jumpForce, 0), ForceMode.Impulse);
	        }
	    }

	    // True when the character's y is at or below characterHeight above the sampled ground.
	    bool onGround = Globals.SampleHeight(runningMan.transform.position) + characterHeight >= runningMan.transform.position.y;        
        // At takeoff the body is still at ground height, so the timeout keeps jumped from clearing
        // on the first frames.
        if (onGround && lastJumpTime > jumpAgainTimeout)
            jumped = false;


	    if (!jumped)
	    {
	        if (onGround)
	        {
	            Vector3 cHeight = runningMan.transform.position;
	            // Skipped while jumped, so the impulse is not cancelled by the snap.
	            cHeight.y = characterHeight + Globals.SampleHeight(runningMan.transform.position);
	            runningMan.transform.position = cHeight;
	        }
	        
	    }
	    

	    // speed is in units per frame here, while speedIncrease below is per second.
	    runningMan.transform.position += movementDirection * speed;
        speed += speedIncrease * Time.deltaTime;
        if (speed > topSpeed)
            speed = topSpeed;

		// Animation playback follows movement, e.g. speed 0.5 with animationSpeed 2 plays at 0.25.
		runState.speed = speed / animationSpeed;
	}
}
