/*
 * Drives the sniper HUD: crosshair spread, the reload button and its progress slider, and the ammo
 * display. Other code feeds it through SetSniperWeapon, SetBullets, SetReloading and WeaponFired,
 * and Update reads that state each frame. The crosshair uses a spring whose target x is the weapon
 * spread times 10; the spring's output places each CrosshairPart along its direction, clamped per
 * part. Ammo shows either as a number with one full or empty icon, or as a row of cloned bullet
 * icons grown on demand. SetSniperWeapon must come before any Update with centerCrosshair set or a
 * reload running, since both paths dereference cWeapon.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Math;
using UnityEngine;

public class SniperGUIInteraction : MonoBehaviour {

	
	public bool useBulletTextRepresentation = false;
    public bool displayBulletsReloaded = true;

    public JESpring crosshairSpring;

    public GameObject centerCrosshair;

    /// <summary>
    /// Spring state carried between frames; only its x is read, as the spread.
    /// </summary>
    private Vector3 crosshairPos = Vector3.zero;

    public float crosshairVelocityOnBulletFired = 1f;
    public float crosshairMaxVelocity = 10f;
    public float crosshairBreathSpaceFactor = 5f;

    /// <summary>
    /// One arm of the crosshair, placed away from centerCrosshair along dir by a distance clamped
    /// to the range from minDistance to maxDistance.
    /// </summary>
    [System.Serializable]
    public class CrosshairPart
    {
        public GameObject crosshairPart;
        public Vector3 dir = Vector3.left;
		public float minDistance = 0.1f;
		public float maxDistance = 1f;
        public Vector3 desiredPos = Vector3.zero;
        public AnimationCurve partMovement = new AnimationCurve();
    }

    public List<CrosshairPart> crosshairParts = new List<CrosshairPart>();
    [HideInInspector]
    public bool crosshairActive = true;
    public ButtonClicked reloadButton;
    public GameObject bulletAnchor;
    public GameObject bulletSprite;
    public GameObject emptyBulletSprite;
    public Vector3 bulletDistance;
    public SniperScope sniperScope;

    public UILabel bulletNbr;

	private UISlider reloadSlider;
	private float maxWidth;
    
    public GameObject reloadAnimation;
    
    private int cBullets = 0;
    
    private List<GameObject> emptyBulletSprites = new List<GameObject>();
    private List<GameObject> bulletSprites = new List<GameObject>();

    private SniperWeapon cWeapon;

    /// <summary>
    /// Duration passed to SetReloading, used as the divisor for slider progress.
    /// </summary>
    private float totalReloadingTime;
    private bool reloading;

    public void SetSniperWeapon(SniperWeapon weapon) {
        cWeapon = weapon;
    }

    public void SetBullets(int bullets) {
        cBullets = bullets;
    }

    public bool IsReloading {
        get {
            return reloading;
        }
    }

    public void SetReloading(float time) {
        reloading = true;
        totalReloadingTime = time;
        reloadAnimation.SetActive(true);
    }

	void Start () {
		// Takes the first UISlider under the reload animation, inactive ones included; at least
		// one must exist or the index throws.
		reloadSlider = reloadAnimation.gameObject.GetComponentsInChildren<UISlider>(true)[0];
		
		reloadAnimation.SetActive(false);
		
		if(useBulletTextRepresentation) {
			bulletNbr.gameObject.SetActive(true);
		}
	}

    /// <summary>
    /// Restores what HideVisuals switched off and re-enables Update; the bullet icons come back
    /// through the next Update.
    /// </summary>
    public void ShowVisuals() {
        if (useBulletTextRepresentation) {
            bulletSprite.SetActive(true);
        }

        if(IsReloading) {
            reloadAnimation.SetActive(true);    
        }

        if(bulletNbr != null) {
            bulletNbr.enabled = true;
        }

        if (useBulletTextRepresentation) {
            bulletNbr.gameObject.SetActive(true);
        }

        enabled = true;
    }

	/// <summary>
	/// Disabling the component stops Update, so the icons stay hidden until ShowVisuals is called.
	/// </summary>
	public void HideVisuals() {
        bulletSprite.SetActive(false);
        emptyBulletSprite.SetActive(false);

        reloadAnimation.SetActive(false);

        if(bulletNbr != null) {
            bulletNbr.enabled = false;
        }

        if (useBulletTextRepresentation) {
            bulletNbr.gameObject.SetActive(false);
        }
        
		for(int i=0;i<bulletSprites.Count;i++) {
			bulletSprites[i].SetActive(false);
		}
		
		for(int i=0;i<emptyBulletSprites.Count;i++) {
			emptyBulletSprites[i].SetActive(false);
		}
        enabled = false;
	}

    public void WeaponFired() {
        if (crosshairSpring != null) {
            // Adds x velocity to the spring, which widens the crosshair spread on each shot.
            crosshairSpring.AddVelocity(new Vector3(crosshairVelocityOnBulletFired, 0, 0), crosshairMaxVelocity);
        }
    }
	
	// Update is called once per frame
	void Update () {
		if(!SniperScope.instance.useTouch && reloadButton != null) {
			// During a reload the branch below sets this back to None, later in every frame.
			reloadButton.clickTrigger = KeyCode.R;
		}
        
        //Update Crosshair Position
        if (centerCrosshair != null) {
            if (crosshairActive && !IsReloading) {
                centerCrosshair.SetActive(true);
            } else {
                centerCrosshair.SetActive(false);
            }

            float spreadAmount = cWeapon.GetCurrentWeaponSpreadAmount();

            // The spread is scaled by 10 into spring space; the per-part factor below divides by
            // 10 again.
            crosshairSpring.desiredPosition.x = spreadAmount * 10;


            crosshairPos = crosshairSpring.Update(crosshairPos);
            for (int i = 0; i < crosshairParts.Count; i++) {
                CrosshairPart part = crosshairParts[i];

				// Example: a spread of 0.2 gives a spring target of 2; at x = 2 with
				// crosshairBreathSpaceFactor 5 the factor is 2/10*5 = 1, then it is clamped to the
				// part's limits.
				float factor = crosshairPos.x/10f * crosshairBreathSpaceFactor;

				factor = Mathf.Min(Mathf.Max(factor, part.minDistance), part.maxDistance);

                part.crosshairPart.transform.localPosition = centerCrosshair.transform.localPosition + part.dir * factor;

                if (crosshairActive && !IsReloading) {
                    part.crosshairPart.SetActive(true);
                } else {
                    part.crosshairPart.SetActive(false);
                }
            }
        }
        
        //Update Reload Button
        if (reloadButton != null && reloadButton.isClicked) {
            // The click is cleared before acting, so one click leads to one reload check.
            reloadButton.isClicked = false;
            sniperScope.CheckReload(true);
        }
        
        //Update Reload Animation
        if (reloading) {

            if (reloadButton != null) {
                reloadButton.clickTrigger = KeyCode.None;
            }

            // A reload ends when the magazine is full, not when the timer runs out.
            if (cWeapon.weapon.maxBulletsInMag <= cWeapon.weapon.bulletsInMag) {
                reloading = false;
                reloadAnimation.SetActive(false);
            }

            if (reloadSlider != null) {
                // Example: 3 s in total with 1.5 s left gives a ratio of 0.5, so the slider shows
                // 0.5; the ratio is clamped to the range 0 to 1 first.
                reloadSlider.value = 1 - Mathf.Min(1, Mathf.Max(cWeapon.weapon.ReloadTimeLeft() / totalReloadingTime, 0));
            }
        } else {
            if (reloadSlider != null) {
                reloadSlider.value = 0;
            }
        }

        //Should we display the bullets we've already reloaded?
        if(reloading && !displayBulletsReloaded) {
            if (useBulletTextRepresentation) {
                UpdateTextBullets(0);
            } else {
                UpdateSingleBullets(0);
            }
        } else {
            if (useBulletTextRepresentation) {
                UpdateTextBullets(cBullets);
            } else {
                UpdateSingleBullets(cBullets);
            }
        }
	}
    
    private void UpdateTextBullets(int current) {
        bulletNbr.text = current.ToString();
        
        if(current > 0) {
            bulletSprite.gameObject.SetActive(true);
            emptyBulletSprite.gameObject.SetActive(false);
        } else {
            bulletSprite.gameObject.SetActive(false);
            emptyBulletSprite.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Icon pairs are only ever added, so the lists keep their largest size; entries at or beyond
    /// current show as empty icons.
    /// </summary>
    private void UpdateSingleBullets(int current) {
        //Spawn Bullet Sprites
        while(current > bulletSprites.Count) {
			//Add Correct Bullet
            GameObject bullet = GameObject.Instantiate(bulletSprite) as GameObject;
            // Clones sit under bulletAnchor with the template's world position and scale; the loop
            // below sets their final place.
            bullet.transform.parent = bulletAnchor.transform;
            bullet.transform.localScale = bulletSprite.transform.localScale;
            bullet.transform.position = bulletSprite.transform.position;
			
			bullet.SetActive(false);
			
            bulletSprites.Add(bullet);
			
			//Add Empty Bullet
			GameObject emptyBullet = GameObject.Instantiate(emptyBulletSprite) as GameObject;
            emptyBullet.transform.parent = bulletAnchor.transform;
            emptyBullet.transform.localScale = emptyBulletSprite.transform.localScale;
            emptyBullet.transform.position = emptyBulletSprite.transform.position;
			
			emptyBullet.SetActive(false);
			
            emptyBulletSprites.Add(emptyBullet);
        }
        
        for(int i=0;i<bulletSprites.Count;i++) {
            if(current > i) {
                // Icon i steps by bulletDistance minus half the template width per index; for
                // example, a width of 2 and a bulletDistance of (3,0,0) give x offsets of 3, 5 and
                // 7.
                bulletSprites[i].transform.localPosition = bulletSprite.transform.localPosition + new Vector3(-bulletSprite.transform.localScale.x * 0.5f * i, 0, 0) + bulletDistance * (i + 1);
                bulletSprites[i].SetActive(true);
                emptyBulletSprites[i].SetActive(false);
            } else {
                emptyBulletSprites[i].transform.localPosition = emptyBulletSprite.transform.localPosition + new Vector3(-emptyBulletSprite.transform.localScale.x * 0.5f * i, 0, 0) + bulletDistance * (i + 1);
                bulletSprites[i].SetActive(false);
                emptyBulletSprites[i].SetActive(true);
            }
        }
    }
}
