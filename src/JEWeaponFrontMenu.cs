/*
 * Front-menu entry for one weapon family whose variants are listed in weapons, with entry 0 shown
 * even when nothing is bought. Awake picks up the sibling JEWeaponAssign and
 * JEGUIWeaponStatisticsDisplay components. Start hooks the info and upgrade buttons, which pass
 * this menu to JEWeaponMenuManager.manager. UpdateAssignedWeapon points the assigner and the
 * statistics display at the highest-index bought entry and, if the slot already held any entry of
 * the family, reassigns the slot to it. ShowPreviewLevel and ShowInfoLevel activate the single
 * model at a given index.
 */
using System.Collections.Generic;
using UnityEngine;

public class JEWeaponFrontMenu : MonoBehaviour
{

    public List<GlobalStatistics.JEWeapon.Weapons> weapons = new List<global::GlobalStatistics.JEWeapon.Weapons>();

    public List<GameObject> preview = new List<GameObject>();

    public List<GameObject> infoModels = new List<GameObject>();

    public JEWeaponAssign autoAssignment;

    public JEGUIWeaponStatisticsDisplay autoWeaponsDisplay;

    public GameObject locked;

    public ButtonClicked infoButton;

    public ButtonClicked upgradeButton;

    public UILabel upgradeLabel;

    public UILabel levelLabel;

    public UILabel costLabel;

    private void Awake()
    {
        this.autoAssignment = base.GetComponent<JEWeaponAssign>();
        this.autoWeaponsDisplay = base.GetComponent<JEGUIWeaponStatisticsDisplay>();
    }

    private void Start()
    {
        this.infoButton.OnFullButtonClick += new ButtonClicked.NotificationStatus(this.InfoClicked);
        this.upgradeButton.OnFullButtonClick += new ButtonClicked.NotificationStatus(this.UpgradeClicked);
        this.UpdateAssignedWeapon();
    }

    public void UpgradeClicked(ButtonClicked sender, bool Clicked)
    {
        JEWeaponMenuManager.manager.UpgradeClicked(this);
    }

    public void UpdateAssignedWeapon()
    {
        // Checks every entry: true if the assigner's slot currently holds any weapon from this
        // list.
        bool slotHoldsFamily = false;
        for (int i = this.weapons.Count - 1; i >= 0; i--)
        {
            if (JEGUISelectWeaponSlot.GetWeaponSlot(this.autoAssignment.slotNbr) == this.weapons[i])
            {
                slotHoldsFamily = true;
            }
        }
        // Walks from the last entry down and stops at the first bought one, with index 0 accepted
        // regardless; with entries A, B and C and only A and B bought, B is chosen, and with none
        // bought, A.
        for (int j = this.weapons.Count - 1; j >= 0; j--)
        {
            if (JEWeaponMenuManager.WeaponBought(this.weapons[j]) || j == 0)
            {
                this.autoAssignment.weapon = this.weapons[j];
                // Only reassigns when the slot already held a family member, so buying C while B
                // is equipped moves the slot to C; an unequipped family leaves the slot untouched.
                if (slotHoldsFamily)
                {
                    this.autoAssignment.AssignNotificationStatus(null, true);
                }
                this.autoWeaponsDisplay.weaponType = this.weapons[j];
                this.autoWeaponsDisplay.RunStatistics();
                break;
            }
        }
    }

    public void InfoClicked(ButtonClicked sender, bool Clicked)
    {
        JEWeaponMenuManager.manager.InfoClicked(this);
    }

    public void ShowPreviewLevel(int lvl)
    {
        // Only the entry at lvl is active; an lvl outside 0 to Count-1 hides them all.
        for (int i = 0; i < this.preview.Count; i++)
        {
            if (i == lvl)
            {
                this.preview[i].SetActive(true);
            }
            else
            {
                this.preview[i].SetActive(false);
            }
        }
    }

    public void ShowInfoLevel(int lvl)
    {
        // Same rule as the previews: only the info model at lvl is active, and an out-of-range lvl
        // hides every one.
        for (int i = 0; i < this.infoModels.Count; i++)
        {
            if (i == lvl)
            {
                this.infoModels[i].SetActive(true);
            }
            else
            {
                this.infoModels[i].SetActive(false);
            }
        }
    }
}
