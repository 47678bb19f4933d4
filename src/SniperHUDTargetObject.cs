/*
 * Marks a HUD target that registers itself with a SniperHUDTargets owner and leaves it when an
 * action's death event fires. Start adds the target to its owner; unless LazyGameObjectEvaluation
 * is set, it then listens to the death event of the action found on this object. Lazy targets
 * instead need AttachToGameObject or a direct OnDeathComplete call. The owner calls CreateSprite
 * to build the target's icon, which falls back to the owner's default sprite.
 */
using UnityEngine;

public class SniperHUDTargetObject : MonoBehaviour {
    public bool showHealthInGUI = false;

    public enum DynamicOwnerBinding
    {
        None,
        Player
    }

    public DynamicOwnerBinding dynamicOwner = DynamicOwnerBinding.None;

    public SniperHUDTargets owner;

    public GameObject targetSpriteToInstatiate = null;

    private OnTriggerInteraction triggerAction = null;

    private GameObject createdTargetSprite;

    public bool HasCreatedSprite {
        get {
            return createdTargetSprite != null;
        }
    }

    private ActionBase actionBase = null;

    private bool _waitGameObject = false;

    public bool LazyGameObjectEvaluation {
        get {
            return _waitGameObject;
        }
        set {
            _waitGameObject = value;
        }
    }

    void Start () {
        if(owner == null) {
            // Without an owner the target never registers, so it never appears in the HUD.
            Debug.Log("Connect " + gameObject.name + " to a SniperHUDTargets or it won't work");
            return;
        }

        owner.AddTarget(this);

        if (!LazyGameObjectEvaluation) {
            AttachToGameObject(gameObject);
        }
    }

    public void AttachToGameObject(GameObject attachedObject) {
        // The log line dereferences actionBase, so the object passed in must carry an action that
        // GetActionOnObject finds.
        Globals.GetActionOnObject(attachedObject, out actionBase);
        Debug.Log("Attached HUDTarget on " + attachedObject.name + " Actionbase: " + actionBase.gameObject.name);
        // Removing before adding keeps a single subscription if the target is attached twice.
        actionBase.OnDeathEvent -= OnDeathComplete;
        actionBase.OnDeathEvent += OnDeathComplete;
    }

    public void OnDeathComplete() {
        owner.RemoveTarget(this);
    }

	private GameObject GenerateSprite(GameObject sprite, GameObject targetAnchor) {
        GameObject target = GameObject.Instantiate(sprite);

        target.transform.parent = targetAnchor.transform;
        target.transform.localScale = sprite.transform.localScale;
        target.transform.position = sprite.transform.position;

        // Created inactive; the owner decides when it is visible.
        target.SetActive(false);

        return target;
    }

    public GameObject CreateSprite(GameObject targetAnchor, GameObject defaultSprite, bool background = false) {
        // Background icons always use the given default and leave createdTargetSprite untouched.
        if (background) {
            return GenerateSprite(defaultSprite, targetAnchor);
        }

        if(targetSpriteToInstatiate == null) {
            // The fallback is stored, so later calls keep using it.
            targetSpriteToInstatiate = defaultSprite;
        }

        if(targetSpriteToInstatiate == null) {
            return null;
        }

        createdTargetSprite = GenerateSprite(targetSpriteToInstatiate, targetAnchor);

        return createdTargetSprite;
    }
	
	// Update is called once per frame
	void Update () {
	}
}
