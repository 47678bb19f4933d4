/*
 * Tints the scope model by power level. SetValue(t) interpolates each colour ramp with
 * Globals.InterpolateColors and writes the results to _RimColor and _Ambient_Light on mainScope,
 * wheel, zoom and each object in parts, then records t in lastPower. OnFull fires onStartGlowing
 * and shows the glow. DisableAll sets the power back to 0 and hides the glow. BindToOwner runs in
 * Start and on every Update until a weapon listed in weaponsToAutoBindOn appears in
 * GlobalStatistics.guiBinderWeapons. It then makes itself that weapon's powerUpScope and disables
 * itself.
 */
using UnityEngine;


public class SniperPowerUpScope : MonoBehaviour {

    public GameObject mainScope;
    public GameObject glow;
    public GameObject wheel;
    public GameObject zoom;
    public GameObject[] parts;
    public OnTriggerInteraction onStartGlowing;
	public float lastPower;
    /// <summary>
    /// One entry by default, holding the enum's default value.
    /// </summary>
    public GlobalStatistics.JEWeapon.Weapons[] weaponsToAutoBindOn = new GlobalStatistics.JEWeapon.Weapons[1];
	public Color[] powerUpColorMain = {Color.black, Color.yellow, Color.red};
	public Color[] powerUpColorWheel = {Color.black, Color.yellow, Color.red};
	public Color[] powerUpColorZoom = {Color.black, Color.yellow, Color.red};
	public Color[] ambientColorMain = {Color.black, Color.yellow, Color.red};
	public Color[] ambientColorWheel = {Color.black, Color.yellow, Color.red};
	public Color[] ambientColorZoom = {Color.black, Color.yellow, Color.red};
	// Use this for initialization
	void Start () {
        BindToOwner();
	}

    void BindToOwner()
    {
        foreach (GlobalStatistics.JEWeapon.Weapons weapon in weaponsToAutoBindOn)
        {
            SniperWeapon sniperWeapon;
            if (GlobalStatistics.guiBinderWeapons.TryGetValue(weapon, out sniperWeapon))
            {
                sniperWeapon.powerUpScope = this;
                // Disabling stops the Update retries, but the loop still binds every listed weapon
                // that is already registered.
                enabled = false;
            }
        }


    }
	
	// Update is called once per frame
	void Update () {
        BindToOwner();
	}

    public void OnFull()
    {
        OnTriggerExtensions.Trigger(onStartGlowing);
        if (glow != null)
            glow.SetActive(true);
    }

    public void DisableAll()
    {
        SetValue(0);
        if (glow != null)
            glow.SetActive(false);
    }

	public void SetValue(float t)
	{
        if (mainScope != null)
        {
            // Reading Renderer.material gives this renderer its own material instance, so the tint
            // does not change other objects that share the material.
            mainScope.GetComponent<Renderer>().material.SetColor("_RimColor", Globals.InterpolateColors(t, powerUpColorMain));
			mainScope.GetComponent<Renderer>().material.SetColor("_Ambient_Light", Globals.InterpolateColors(t, ambientColorMain));
        }

        if (wheel != null)
		{
            wheel.GetComponent<Renderer>().material.SetColor("_RimColor", Globals.InterpolateColors(t, powerUpColorWheel));
			wheel.GetComponent<Renderer>().material.SetColor("_Ambient_Light", Globals.InterpolateColors(t, ambientColorWheel));
		}

        if (zoom != null)
		{
            zoom.GetComponent<Renderer>().material.SetColor("_RimColor", Globals.InterpolateColors(t, powerUpColorZoom));
			zoom.GetComponent<Renderer>().material.SetColor("_Ambient_Light", Globals.InterpolateColors(t, ambientColorZoom));
		}

        if (parts != null)
        {
			// Parts use the main ramps, so both colours are computed once and reused for every
			// part.
			Color main = Globals.InterpolateColors(t, powerUpColorMain);
			Color amb = Globals.InterpolateColors(t, ambientColorMain);

			foreach (GameObject go in parts)
			{
				go.GetComponent<Renderer>().material.SetColor("_RimColor", main);
				go.GetComponent<Renderer>().material.SetColor("_Ambient_Light", amb);
			}
        }

		lastPower = t;
	}
}
