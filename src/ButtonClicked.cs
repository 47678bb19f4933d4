/*
 * Turns pointer presses, a bound key and the Escape key into trigger calls and delegate
 * notifications for one UI button. OnPress records the press and fires onPress immediately, while
 * Update fires onRelease on a later frame, tracks drag offset and polls keys. Key and Escape input
 * both route into OnClick, which applies the group gate and the optional OnFullClick veto, then
 * alternates between onClick and onSecondClick. Enabled back-button responders are kept in a
 * shared static list, and only the most recently enabled one reacts to Escape.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonClicked : MonoBehaviour {
    public ButtonClickedGroup groupOwner;
    public static List<ButtonClicked> buttonActivationList = new List<ButtonClicked>();
    /// <summary>
    /// Shared by all instances so that one held Escape press produces one click in total, until the
    /// key is released.
    /// </summary>
    private static bool backButtonClickedLastFrame = false;
    public bool doReset = false;
    public bool reactOnBackButton = false;
    public bool isPushed = false;
    public bool isClicked = false;
    public Vector2 firstTouchPosition;
    public Vector2 currentTouchPos;
    public OnTriggerInteraction onClick;
    public OnTriggerInteraction onSecondClick;
    private bool _secondClick = false;
    public OnTriggerInteraction onPress;
    public OnTriggerInteraction onRelease;
    public delegate void NotificationStatus(ButtonClicked sender, bool Clicked);
    public ButtonClicked.NotificationStatus OnFullButtonClick;
    public ButtonClicked.NotificationStatus OnInternalClick;
    public KeyCode clickTrigger = KeyCode.None;
    public UILabel keyLabel;
    public GameObject keyboardObject;
    [HideInInspector]
    public UICamera.MouseOrTouch currentTouch;
    /// <summary>
    /// Per-axis multiplier applied to each frame's touch delta while pushed.
    /// </summary>
    private Vector2 sensitivity = new Vector2(1F, 1F);
    public bool centerXAxisOnTouch = false;
    public bool centerYAxisOnTouch = false;
    private bool _isPushedInternal = false;
    private bool _clickedInternal = false;

    public void SetSensitivity(Vector2 sens) {
        sensitivity = sens;
    }

    public void ZeroOffsetOnFirstTouch(bool x, bool y) {
        centerXAxisOnTouch = x;
        centerYAxisOnTouch = y;
    }

    // Use this for initialization
    void Start () {
    }

    void OnEnable() {
        if (reactOnBackButton) {
            buttonActivationList.Add(this);
        }
    }

    void OnDisable() {
        if (reactOnBackButton) {
            buttonActivationList.Remove(this);
        }
        if (keyLabel != null) {
            if (keyLabel.gameObject.activeSelf) {
                keyLabel.gameObject.SetActive(false);
            }
        }
        if (keyboardObject != null) {
            if (keyboardObject.activeSelf) {
                keyboardObject.SetActive(false);
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
        if (reactOnBackButton && Input.GetKey(KeyCode.Escape))
        {
            // The list end is the most recently enabled responder; this instance is in the list
            // whenever reactOnBackButton is set and it is enabled, so the list is not empty here.
            if (!backButtonClickedLastFrame && buttonActivationList[buttonActivationList.Count - 1] == this) {
                backButtonClickedLastFrame = true;
                JEBackButton backButton = gameObject.GetComponent<JEBackButton>();
                if (backButton != null) {
                    backButton.OnClick();
                }
                OnClick();
                // Returning skips the rest of this frame's work, including release handling, which
                // then happens next frame.
                return;
            }
        }
        if (!Input.GetKey(KeyCode.Escape)) {
            backButtonClickedLastFrame = false;
        }

        if (clickTrigger != KeyCode.None) {
            if (Input.GetKeyUp(clickTrigger)) {
                // A key release sends a pressed notification and then a released one, imitating a
                // full press, before the click itself.
                if (OnInternalClick != null) {
                    OnInternalClick(this, true);
                }
                if (OnInternalClick != null) {
                    OnInternalClick(this, false);
                }
                OnClick();
            }
        } else {
            // Without a bound key, any key hint objects are hidden every frame.
            if (keyLabel != null) {
                if (keyLabel.gameObject.activeSelf) {
                    keyLabel.gameObject.SetActive(false);
                }
            }
            if (keyboardObject != null) {
                if (keyboardObject.activeSelf) {
                    keyboardObject.SetActive(false);
                }
            }
        }

        if (isPushed) {
            // Accumulates the scaled drag; with sensitivity (2, 1) and a delta of (5, 3),
            // currentTouchPos moves by (10, 3).
            currentTouchPos += new Vector2(currentTouch.delta.x * sensitivity.x, currentTouch.delta.y * sensitivity.y);
        }

        // Release is detected here rather than in OnPress, so onRelease fires on the next Update
        // after the press ends.
        if (_clickedInternal && !_isPushedInternal) {
            _clickedInternal = false;
            if (doReset) {
                onRelease.ResetTrigger();
            } else {
                onRelease.Trigger();
            }
            if (OnInternalClick != null) {
                OnInternalClick(this, false);
            }
        }
    }

    public void OnPress (bool isPressed) {
        currentTouch = UICamera.currentTouch;
        // Zeroing an axis makes currentTouchPos count drag from the start point; a touch at (300,
        // 200) with X centering starts at (0, 200).
        firstTouchPosition = currentTouchPos = currentTouch.pos;
        if (centerXAxisOnTouch) {
            currentTouchPos.x = 0F;
        }
        if (centerYAxisOnTouch) {
            currentTouchPos.y = 0F;
        }
        _isPushedInternal = isPressed;
        // While an earlier press is still waiting for its release to be handled in Update, a new
        // press does not fire onPress again.
        if (!_clickedInternal) {
            if (isPressed) {
                _clickedInternal = true;
                if (doReset) {
                    onPress.ResetTrigger();
                } else {
                    onPress.Trigger();
                }
                if (OnInternalClick != null) {
                    OnInternalClick(this, true);
                }
            }
        }
        isPushed = isPressed;
    }

    public virtual bool OnFullClick() {
        return true;
    }

    public void OnClick () {
        // Runs before the group check, so it happens even when the click is then refused.
        if(gameObject.name.Equals("#Pause_Button"))
        {
            Adunion4Unity.Instance.ShowFullScreenAd("10");
        }

        if (groupOwner != null) {
            if (!groupOwner.AllowClick()) {
                return;
            }
        }
        // Subclasses can override OnFullClick to veto the click.
        if (OnFullClick()) {
            if (OnFullButtonClick != null) {
                OnFullButtonClick(this, true);
            }
            isClicked = true;
            // With onSecondClick assigned, clicks alternate: the first fires onClick, the second
            // fires onSecondClick, and the third fires onClick again. If onClick is null, neither
            // trigger fires.
            if (onClick != null && !_secondClick) {
                if (onSecondClick != null) {
                    _secondClick = true;
                }
                if (doReset) {
                    onClick.ResetTrigger();
                } else {
                    onClick.Trigger();
                }
            } else if (onSecondClick != null && _secondClick) {
                if (doReset) {
                    onSecondClick.ResetTrigger();
                } else {
                    onSecondClick.Trigger();
                }
                _secondClick = false;
            }
        }
    }
}
