/*
 * Exposes the game camera, UI camera and GUI anchor through static properties taken from the last
 * instance to run Awake; reading them before any Awake throws a null reference.
 */
using UnityEngine;

public class JECameraManager : MonoBehaviour {

    private static JECameraManager cameraManager;

    public Camera gameCamera;
    public Camera uiCamera;

    public GameObject guiAnchor;

    public static Camera UICamera 
    {
        get
        {
            return cameraManager.uiCamera;
        }
    }

    public static Camera GameCamera
    {
        get
        {
            return cameraManager.gameCamera;
        }
    }

    public static GameObject GUIAnchor
    {
        get
        {
            return cameraManager.guiAnchor;
        }
    }

    void Awake()
    {
        cameraManager = this;
    }
}
