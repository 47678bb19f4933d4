/*
 * Runs aim assist for SniperMouse. While active, each Update scans GridManager.Enemies and finds
 * each living enemy's child named targetName. It then turns the mouse slightly toward the nearest
 * such child inside autoAimRadius and shows lock graphics on it. With createMarkers set, pooled
 * copies of autoAimGraphics follow the enemies, marker i with enemy i. Activate and DeActivate
 * switch all of this on and off.
 */
using System.Collections.Generic;
using UnityEngine;

public class JEFollowGroup : MonoBehaviour 
{
    public GlobalStatistics.JESkill.Skills connectedSkill;
    
    public bool createMarkers;
    public string targetName;

    public GameObject autoAimAnchor;
    public GameObject autoAimTargetLockedGraphics;
    public UIFollowTarget autoAimGraphics;

	public int markerLimit = 10;

	/// <summary>
	/// Bounds each axis separately, so the capture zone is a square of rotation difference, and the
	/// pull weakens linearly toward its edge.
	/// </summary>
	public float autoAimRadius = 1f;
	public float autoAimStrength = 1f;

    private List<UIFollowTarget> createdAutoFollowTargets = new List<UIFollowTarget>();
    private bool active;

    void Start () 
    {
        // Points the lock graphics' follower at JECameraManager's game and UI cameras and parents
        // it under the GUI anchor.
        var targeter = autoAimTargetLockedGraphics.GetComponent<UIFollowTarget>();
        targeter.gameCamera = JECameraManager.GameCamera;
        targeter.uiCamera = JECameraManager.UICamera;
        autoAimTargetLockedGraphics.transform.parent = JECameraManager.GUIAnchor.transform;
	}

	void Update () 
    {
	    RunTarget();
	}

    public void Activate()
    {
        active = true;
    }

    public void DeActivate()
    {
        active = false;
    }

    public void RunTarget()
    {
        // When inactive, the lock graphics and every marker are hidden with targets cleared, and
        // no rotation is applied.
        if (!active)
        {

            autoAimTargetLockedGraphics.gameObject.SetActive(false);
            for (int i = 0; i < createdAutoFollowTargets.Count; i++)
            {
                createdAutoFollowTargets[i].enabled = false;
                createdAutoFollowTargets[i].target = null;
                createdAutoFollowTargets[i].gameObject.SetActive(false);
            }
            return;
        }

        var enemies = GridManager.Enemies;
        if (createMarkers)
        {
            // Marker i belongs to enemy i. The pool grows until it matches the enemy count, at most
            // markerLimit markers.
            while (enemies.size > createdAutoFollowTargets.Count && createdAutoFollowTargets.Count < markerLimit)
            {
                // Each new marker copies the template's local position and scale under
                // autoAimAnchor and stays hidden until an enemy claims it.
                var instance = Instantiate(autoAimGraphics.gameObject) as GameObject;
                instance.transform.parent = autoAimAnchor.transform;
                instance.transform.localPosition = autoAimGraphics.transform.localPosition;
                instance.transform.localScale = autoAimGraphics.transform.localScale;
                instance.SetActive(false);
                createdAutoFollowTargets.Add(instance.GetComponent<UIFollowTarget>());
            }
        }

        var foundOne = false;
        Transform lockTarget = null;

        var appliedPosition = Vector2.zero;
        // The best difference starts at (365, 365); an enemy replaces it when its squared length
        // is no larger.
        var bestResult = Vector2.one*365;

        for (int i = 0; i < enemies.size; i++)
        {
            HealthBase healthOnEnemy;
            Globals.GetHealthOnObject(enemies[i].gameObject, out healthOnEnemy);

            var inActive = enemies[i].gameObject == null || !enemies[i].gameObject.activeSelf;
            // Inactive, missing or dead enemies release marker i when the pool has one.
            if (inActive || healthOnEnemy == null || healthOnEnemy.IsDead)
            {
                if (!createMarkers || i >= createdAutoFollowTargets.Count) continue;
                createdAutoFollowTargets[i].enabled = false;
                createdAutoFollowTargets[i].target = null;
                createdAutoFollowTargets[i].gameObject.SetActive(false);
                continue;
            }

            var target = enemies[i].gameObject.transform.Search(targetName);
            if (target == null) continue;

            if (createMarkers && i < createdAutoFollowTargets.Count)
            {
                createdAutoFollowTargets[i].target = target;
                createdAutoFollowTargets[i].enabled = true;
                createdAutoFollowTargets[i].gameObject.SetActive(true);
            }

            // Gives the rotation that points the mouse straight at the target. Its signed X and Y
            // differences from the current rotation tell how far off the aim is.
            var finalDestination = Quaternion.LookRotation(target.position - SniperMouse.Singleton.transform.position, Vector3.up);

            var signedX = Globals.RotationDifferenceSignedX(SniperMouse.Singleton.transform.rotation, finalDestination);
            var signedY = Globals.RotationDifferenceSignedY(SniperMouse.Singleton.transform.rotation, finalDestination);

            var targetDiff = new Vector2(signedX, signedY);
            Debug.Log("Rotation Diff " + targetDiff);

            // bestResult is updated before the radius test. So only an enemy that is both the
            // nearest so far and inside the radius sets the lock, and a later, nearer one
            // overrides it.
            if (bestResult.sqrMagnitude < targetDiff.sqrMagnitude) continue;
            bestResult = targetDiff;

			if (Mathf.Abs(signedX) > autoAimRadius || Mathf.Abs(signedY) > autoAimRadius) continue;
            {
				foundOne = true;

				// The pull fades toward the radius edge. Example: with radius 1 and signedX 0.5,
				// the factor is 1-0.5 = 0.5, so x = 0.5*0.5*strength*deltaTime*0.5 =
				// 0.125*strength*deltaTime.
				var accomodationPercentage = new Vector2(1f-Mathf.Abs(signedX/autoAimRadius), 1f-Mathf.Abs(signedY/autoAimRadius));

				appliedPosition.x = signedX * accomodationPercentage.x * autoAimStrength * Time.deltaTime *.5f;
				appliedPosition.y = signedY * accomodationPercentage.y * autoAimStrength * Time.deltaTime * .5f;
                lockTarget = target;
            }
        }

        // Runs every active frame, adding zero when nothing locked. appliedPosition holds only the
        // last locking enemy's pull.
        SniperMouse.AddRotation(appliedPosition.x, appliedPosition.y);

		if(!foundOne)
		{
            autoAimTargetLockedGraphics.gameObject.SetActive(false);
            var lockedTarget = autoAimTargetLockedGraphics.GetComponent<UIFollowTarget>();
            lockedTarget.target = null;
		    var tweens = autoAimTargetLockedGraphics.GetComponentsInChildren<UITweener>(true);
            foreach (var t in tweens)
            {
                t.Reset();
            }
		}
        else
        {
            autoAimTargetLockedGraphics.gameObject.SetActive(true);
            var lockedTarget = autoAimTargetLockedGraphics.GetComponent<UIFollowTarget>();

            // Tweens restart only when the locked target changes, so holding on one enemy does not
            // replay them.
            if (lockedTarget.target != lockTarget)
            {
                var tweens = autoAimTargetLockedGraphics.GetComponentsInChildren<UITweener>(true);
                for (int j = 0; j < tweens.Length; j++)
                {
                    tweens[j].Reset();
                    tweens[j].enabled = true;
                }
                lockedTarget.target = lockTarget;
            }
        }

        // Hides markers beyond the enemy count: with 10 pooled and 4 enemies, markers 4 to 9 go
        // off.
        for (int i = enemies.size; i < createdAutoFollowTargets.Count; i++)
        {
            createdAutoFollowTargets[i].gameObject.SetActive(false);
            createdAutoFollowTargets[i].target = null;
        }
    }
}
