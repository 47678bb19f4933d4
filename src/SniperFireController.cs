/*
 * Turns the state of a ButtonClicked into shot requests, exposing isClicked for other code to read
 * and deltaMove for FPS aiming. When touch is off, mouse input is copied into the button, and
 * switching back to touch resets firstTouch. In FPS mode a press only tracks drag from its start
 * point, and a release after a press sets isClicked. Otherwise a press shows activationObjects at
 * the touch point, dragging outward fades fadeTweens toward a factor, and release fires unless
 * every fade tween reached the limit, which counts as a cancel. CanFire gates both modes; when
 * off, it hides the button and resets tweens once per disable.
 */
using UnityEngine;
using Assets.Scripts.System.Math;

public class SniperFireController : MonoBehaviour {
    public SniperScope sniperScope;

    public ButtonClicked buttonClicked;
    public GameObject[] activationObjects;
    public UITweener[] activationTweens;

    public SphereCollider collisionButton;
    public SphereCollider collisionLimit;

    public UITweener[] fadeTweens;

    /// <summary>
    /// Drag offset in world units from where the current FPS press started; zero while not pressed
    /// or while fire is disabled.
    /// </summary>
    public Vector2 deltaMove = Vector2.zero;
    public bool isPushed = false;
    /// <summary>
    /// Only ever set true by this class, never cleared here, so whoever reads it must reset it.
    /// </summary>
    public bool isClicked = false;

	/// <summary>
	/// Screen-space press start; in the non-FPS mode the drag distance is measured from this, not
	/// from firstTouchPos.
	/// </summary>
	private Vector2 untransformedPos;

	private bool firstTouch = true;

	private Vector2 firstTouchPos;
    /// <summary>
    /// Last drag fraction, from 0 to 1, toward the limit ring; a release fires only when it is
    /// below 1.
    /// </summary>
    private float lastFactor;

    private bool canFire = true;

    private bool isFPS = false;

	private bool wasUsingTouch = true;

    /// <summary>
    /// Set on every frame that fire is allowed, so the tween reset in the disabled branch runs once
    /// per switch from enabled to disabled.
    /// </summary>
    private bool firstReload = false;

    private bool noAction = false;

    private bool hasBeenMoved = false;
    private bool fireActivated = false;

    /// <summary>
    /// The status is applied on the next Update; forced only skips the tween reset that the next
    /// disabled frame would otherwise do.
    /// </summary>
    public void CanFire(bool status, bool forced = false) {
        canFire = status;

        if (forced) {
            firstReload = false;
        }
    }

    void Start() {
        if (FPSMovementController.Singleton != null) {
            isFPS = true;
        }
    }

    void Update () {
        if (buttonClicked == null) {
            return;
        }

        // The mouse path runs only when touch is off and no finger is down; it fakes a press at
        // the button's own screen position, so the drag starts at the button centre.
        if (!SniperScope.instance.useTouch && Input.touchCount == 0) {
            //MOUSE
            if (Input.GetMouseButtonDown(0)) {                
                buttonClicked.isPushed = true;
                buttonClicked.currentTouch = new UICamera.MouseOrTouch();
                buttonClicked.currentTouchPos = buttonClicked.currentTouch.pos = UICamera.currentCamera.WorldToScreenPoint(buttonClicked.gameObject.transform.position);   
            } else if(Input.GetMouseButtonUp(0)) {
                buttonClicked.isPushed = false;
            }

			wasUsingTouch = false;
        } else if( !wasUsingTouch ) {
			firstTouch = true;

			wasUsingTouch = true;
		}

        if (isFPS) {
            //FPS FIRE
            if (buttonClicked.isPushed) {
                Ray ray = UICamera.currentCamera.ScreenPointToRay(buttonClicked.currentTouchPos);
                
                // GetPoint(0) is the ray origin, so this is the touch projected onto the UI
                // camera.
                var worldPos = ray.GetPoint(0);

                if(firstTouch) {
                    firstTouch = false;
                    firstTouchPos = worldPos;

                    hasBeenMoved = false;
                }

                // Example: a start at (0,0) and a current point at (0.03,0.04) give a magnitude of
                // 0.05, which is not above the threshold, so hasBeenMoved stays false.
                deltaMove = (new Vector2(worldPos.x, worldPos.y) - firstTouchPos);
                var distance = deltaMove.magnitude;

                //REALLY BASIC TOUCH - should be enough to make it run on FPS
                if(distance > 0.05f) {
                    hasBeenMoved = true;
                }
            } else {
                deltaMove = Vector2.zero;

                firstTouch = true;
            }

            if(canFire) {
                //FIRE ENABLED
                buttonClicked.transform.parent.gameObject.SetActive(true);

                if (buttonClicked.isPushed) {
                    isPushed = true;
                } else if (isPushed) {
                    isPushed = false;
                    isClicked = true;
                }
            } else {
                //FIRE DISABLED
                buttonClicked.transform.parent.gameObject.SetActive(false);
                buttonClicked.isClicked = false;
                buttonClicked.isPushed = false;
                deltaMove = Vector3.zero;
            }
        } else {
            if(!canFire) {
                // Setting firstTouch false rather than true means no new shot can start until a
                // release branch runs after fire is re-enabled; lastFactor 1 makes that release a
                // cancel, so it fires no shot that was not asked for.
                firstTouch = false;
                lastFactor = 1;

                buttonClicked.isClicked = false;
                buttonClicked.isPushed = false;
                buttonClicked.gameObject.SetActive(false);
                // Runs once per disable, because firstReload is set only in the enabled branch.
                if (firstReload) {
                    firstReload = false;

                    for (int i = 0; i < activationTweens.Length; i++) {
                        activationTweens[i].ResetToBeginning();
                        activationTweens[i].enabled = false;
                    }

                    for (int i = 0; i < fadeTweens.Length; i++) {
                        fadeTweens[i].ResetToBeginning();
                        fadeTweens[i].enabled = true;
                    }
                }
            } else {
                buttonClicked.gameObject.SetActive(true);

                firstReload = true;

                // Start of a press: records both the world and the screen start points and zeroes
                // lastFactor.
                if (firstTouch && buttonClicked.isPushed) {
                    firstTouch = false;
                    isPushed = true;
                    Ray ray = UICamera.currentCamera.ScreenPointToRay(buttonClicked.currentTouchPos);
                    var worldPos = ray.GetPoint(0);
                    firstTouchPos = worldPos;
					untransformedPos = buttonClicked.currentTouchPos;
                    lastFactor = 0;

                    // Switching every object off and then on makes each one pass through disable
                    // and enable again, even if it was already active.
                    for (int i = 0; i < activationObjects.Length; i++) {
                        activationObjects[i].SetActive(false);
                    }

                    for (int i = 0; i < activationObjects.Length; i++) {
                        activationObjects[i].SetActive(true);
                        worldPos.z = activationObjects[i].transform.position.z;

                        // With mouse input only the depth comes from the touch; x and y keep the
                        // object's own position.
                        if (!SniperScope.instance.useTouch) {
                            worldPos.x = activationObjects[i].transform.position.x;
                            worldPos.y = activationObjects[i].transform.position.y;
                        }
                        activationObjects[i].transform.position = worldPos;
                    }

					for(int i=0;i<activationTweens.Length;i++) {
						activationTweens[i].ResetToBeginning();
						activationTweens[i].enabled = true;
					}

                    for (int i = 0; i < fadeTweens.Length; i++) {
                        fadeTweens[i].ResetToBeginning();
                        fadeTweens[i].enabled = false;
                    }

					collisionButton.gameObject.SetActive(true);
					collisionLimit.gameObject.SetActive(true);
				} else if(!firstTouch && buttonClicked.isPushed) {
					Ray ray = UICamera.currentCamera.ScreenPointToRay(buttonClicked.currentTouchPos);
					var worldPos = ray.GetPoint(0);

					// Example: with a button radius of 20 and a limit radius of 100, limit is 80;
					// a 60-unit drag gives dist 40 and factor 0.5, and a 120-unit drag gives 1.25,
					// clamped to 1.
					var dist = Vector2.Distance(untransformedPos, buttonClicked.currentTouchPos) * 1f;

					var limit = collisionLimit.radius - collisionButton.radius;

                    dist -= collisionButton.radius;

                    // Inside the button radius the drag counts as zero, so a release there fires.
                    lastFactor = 0;
					
					if(dist > 0) {
						var factor = dist/limit;
						factor = Mathf.Min(factor, 1f);

						lastFactor = factor;

                        var lockedFactor = factor;

						// Each fade tween moves toward factor by at most amountPerDelta per
						// second, so the visual lags the finger; lockedFactor ends up as the
						// lowest tween value.
						for(int i=0;i<fadeTweens.Length;i++) {
                            var tweenFactor = fadeTweens[i].tweenFactor;
                            if (tweenFactor < factor) {
                                tweenFactor += fadeTweens[i].amountPerDelta * Time.deltaTime;
                                tweenFactor = Mathf.Min(tweenFactor, factor);
                            } else {
                                tweenFactor -= fadeTweens[i].amountPerDelta * Time.deltaTime;
                                tweenFactor = Mathf.Max(tweenFactor, factor);
                            }

                            fadeTweens[i].Sample(tweenFactor, false);

                            fadeTweens[i].tweenFactor = tweenFactor;

                            if(lockedFactor > tweenFactor) {
                                lockedFactor = tweenFactor;
                            }
						}

						// The press is ended here only when every fade tween has reached 1; the
						// release branch then sees lastFactor 1 and treats the release as a
						// cancel.
						if(lockedFactor >= 1) {
							//CLICK!!!
							buttonClicked.isPushed = false;
                        }
					} else {
						for(int i=0;i<fadeTweens.Length;i++) {
							fadeTweens[i].Sample(0, false);
                            fadeTweens[i].tweenFactor = 0;
						}
					}
				} else if(!firstTouch) {
					isPushed = false;
					
					collisionButton.gameObject.SetActive(false);
					collisionLimit.gameObject.SetActive(false);

                    if(lastFactor < 1) {
                        isClicked = true;
                    }

					for(int i=0;i<fadeTweens.Length;i++) {
                        fadeTweens[i].DisableStart();
                        fadeTweens[i].enabled = true;
					}

					for(int i=0;i<activationObjects.Length;i++) {
						activationObjects[i].SetActive(false);
					}

					firstTouch = true;

                    noAction = true;
				} else if(noAction) {
                    noAction = false;
                }
            }
        }
    }
}
