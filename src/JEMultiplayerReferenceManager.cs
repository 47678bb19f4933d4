/*
 * Maps weapons and bullets to integer ids and back, using each object's index in the registered
 * lists as its id; the static helpers go through the instance set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class JEMultiplayerReferenceManager : MonoBehaviour {

    public List<SniperWeapon> allWeapons = new List<SniperWeapon>();
    public List<SniperTravelBullet> allBullets = new List<SniperTravelBullet>();

	public List<GameObject> throwObjects = new List<GameObject>();
	
	public static JEMultiplayerReferenceManager Instance;
	public bool debug;
    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Linear search returning the first matching index, or -1 when absent; two instances resolve
    /// the same id to matching objects only if their lists hold matching entries in the same order.
    /// </summary>
    public static int GetIdByWeapon(SniperWeapon weapon) {
        for(int q = 0; q < Instance.allWeapons.Count; q++) {
            if(Instance.allWeapons[q] == weapon) {
                return q;
            }
        }
        return -1;
    }

    public static int GetIdByBullet(SniperTravelBullet bullet) {
        
        for(int q = 0; q < Instance.allBullets.Count; q++) {
            if(Instance.allBullets[q] == bullet) {
                return q;
            }
        }
        return -1;
    }

    /// <summary>
    /// No range check is made, so an id of -1 or one past the end throws.
    /// </summary>
    public static SniperWeapon GetWeaponById(int id) {
        return Instance.allWeapons[id];
    }

    public static SniperTravelBullet GetBulletById(int id) {
        return Instance.allBullets[id];
    }


}
