/*
 * Drives the menu and meta-game code: the weapon shop and its upgrades, loadout slots set by
 * button and by drag and drop, item buying and money checks, timed offers, item seeding, the save
 * blob, cloud save and sign-in, store products and the rate prompt. Each test builds its objects
 * under a static root, `scene`, which stays inactive while inspector fields are set. Open then
 * activates the root, and Run steps frames and fails on any logged exception. Input goes in
 * through Click or Drag. Results are read from labels, from objects shown by OnTriggerInteraction,
 * and from static state such as GlobalStatistics and JEDataAccess. Several tests destroy the scene
 * and build it again to check what carries over between visits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.System.Security;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Weapons = GlobalStatistics.JEWeapon.Weapons;

/// <summary>
/// Every helper that parents to scene needs it to be assigned first, so each test sets scene before
/// building anything.
/// </summary>
public class ShopTests : GameTest
{
    // The scene under construction: inactive until Open, so every Awake sees its inspector fields.
    static GameObject scene;

    /// <summary>
    /// Without a parent, the object goes under the scene root, so it stays inactive until Open.
    /// </summary>
    static T Make<T>(string name, Component parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent != null ? parent.transform : scene.transform;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// A plain parent node lets a test check whether a whole panel, such as the cost panel, was
    /// hidden.
    /// </summary>
    static Transform Node(string name)
    {
        var go = new GameObject(name);
        go.transform.parent = scene.transform;
        return go.transform;
    }

    /// <summary>
    /// The object starts inactive, so becoming active shows that something turned it on.
    /// </summary>
    static GameObject Hidden(string name)
    {
        var go = new GameObject(name);
        go.transform.parent = scene.transform;
        go.SetActive(false);
        return go;
    }

    // A trigger that shows the returned object when it fires.
    static OnTriggerInteraction Shows(out GameObject shown)
    {
        shown = Hidden("shown");
        var t = Make<OnTriggerInteraction>("trigger");
        // Fired reads element 0 of this array, so each trigger here shows exactly one object.
        t.activate = new Object[] { shown };
        return t;
    }

    static void Open()
    {
        // Activating the root makes every child active in the hierarchy, so their Awake and
        // OnEnable run now with all fields already set.
        scene.SetActive(true);
    }

    // Steps frames; a logged exception fails the test with the log.
    static new void Run(int frames)
    {
        UnityHost.Step(frames);
        Assert.True(UnityHost.Exceptions == 0, string.Join("\n", UnityHost.Log));
    }

    static void Click(ButtonClicked button)
    {
        // SendMessage calls OnClick on the button's components straight away, so its effects can
        // be asserted before any frame is stepped.
        button.SendMessage("OnClick");
    }

    static JEGUIWeaponStatisticsDisplay Stats(GameObject go)
    {
        var d = go.AddComponent<JEGUIWeaponStatisticsDisplay>();
        d.damage = Make<UISlider>("damage"); d.fireRate = Make<UISlider>("fireRate"); d.recoil = Make<UISlider>("recoil");
        d.spread = Make<UISlider>("spread"); d.reloadTime = Make<UISlider>("reload");
        d.bullets = Make<UILabel>("bullets"); d.zoomlevels = Make<UILabel>("zoom");
        return d;
    }

    /// <summary>
    /// Rifle: damage 10, pause 1, 5 bullets. Magnum: damage 40, pause 2, 10 bullets. The statistics
    /// display scales these against each other.
    /// </summary>
    static SniperWeapon Gun(Weapons type, float damage, float firePause, int mag)
    {
        var go = Hidden(type.ToString());
        var w = go.AddComponent<Weapon>();
        w.damage = damage; w.firePauseTime = firePause; w.maxBulletsInMag = mag;
        var sw = go.AddComponent<SniperWeapon>();
        sw.weaponType = type;
        sw.guiInteraction = go.AddComponent<SniperGUIInteraction>();
        sw.zoomLevels = 2;
        // The object is active itself but still inactive in the hierarchy, because its parent is
        // the inactive scene root, until Open.
        go.SetActive(true);
        return sw;
    }

    static JEWeaponFrontMenu FrontMenu(int slot, params Weapons[] weapons)
    {
        // The weapons list is the card's upgrade chain, with the first entry as its base level.
        // preview and infoModels hold one object per chain entry, by index.
        var go = new GameObject("Front " + weapons[0]);
        go.transform.parent = scene.transform;
        var assign = go.AddComponent<JEWeaponAssign>();
        assign.slotNbr = slot;
        assign.assignButton = Make<ButtonClicked>("assign", Node("assignPanel"));
        assign.unassignButton = Make<ButtonClicked>("unassign");
        Stats(go);
        var menu = go.AddComponent<JEWeaponFrontMenu>();
        menu.weapons = new List<Weapons>(weapons);
        foreach (var w in weapons)
        {
            menu.preview.Add(Hidden("preview " + w));
            menu.infoModels.Add(Hidden("model " + w));
        }
        menu.locked = Hidden("locked");
        menu.infoButton = Make<ButtonClicked>("info");
        menu.upgradeButton = Make<ButtonClicked>("upgrade");
        menu.upgradeLabel = Make<UILabel>("upgradeLabel");
        menu.levelLabel = Make<UILabel>("levelLabel");
        // The cost label sits under its own panel node, which the test checks is hidden once the
        // chain is complete.
        menu.costLabel = Make<UILabel>("cost", Node("costPanel"));
        return menu;
    }

    static JEWeaponMenuManager Shop(out GameObject dialog, out GameObject poor, params JEWeaponFrontMenu[] menus)
    {
        var go = new GameObject("Shop");
        go.transform.parent = scene.transform;
        Stats(go);
        var shop = go.AddComponent<JEWeaponMenuManager>();
        shop.sureMenuOk = Make<ButtonClicked>("ok");
        shop.sureMenuTrigger = Shows(out dialog);
        shop.notEnoughMoney = Shows(out poor);
        shop.sureMenuTitle = Make<UILabel>("title"); shop.sureMenuLevel = Make<UILabel>("level");
        shop.sureMenuCost = Make<UILabel>("cost"); shop.sureMenuDescription = Make<UILabel>("description");
        shop.lvl1 = Make<ButtonClicked>("lvl1"); shop.lvl2 = Make<ButtonClicked>("lvl2"); shop.lvl3 = Make<ButtonClicked>("lvl3");
        shop.enableOnActiveLvl1 = Hidden("on1"); shop.enableOnActiveLvl2 = Hidden("on2"); shop.enableOnActiveLvl3 = Hidden("on3");
        shop.infoTitle = Make<UILabel>("infoTitle"); shop.infoLevel = Make<UILabel>("infoLevel"); shop.extraInfo = Make<UILabel>("extra");
        shop.infoDone = Make<ButtonClicked>("done");
        shop.frontMenues.AddRange(menus);
        // The first entry costs nothing; the Magnum costs 250 and carries the title and extra text
        // the dialogs show.
        shop.weaponCosts.Add(new JEWeaponMenuManager.WeaponCost { weapon = Weapons.HuntingRifle_LVL1, cost = 0, title = "Hunting rifle" });
        shop.weaponCosts.Add(new JEWeaponMenuManager.WeaponCost { weapon = Weapons.AWPMagnum, cost = 250, title = "Magnum", extraInfo = "Pierces" });
        return shop;
    }

    [Fact]
    public void WeaponShopUpgradesForCoinsAndShowsStatistics()
    {
        scene = new GameObject("Menu");
        scene.SetActive(false);
        Gun(Weapons.HuntingRifle_LVL1, 10f, 1f, 5);
        Gun(Weapons.AWPMagnum, 40f, 2f, 10);
        var rifle = FrontMenu(0, Weapons.HuntingRifle_LVL1, Weapons.AWPMagnum);
        var magnum = FrontMenu(1, Weapons.AWPMagnum);
        var shop = Shop(out var dialog, out var poor, rifle, magnum);
        // The player starts with 100 coins, fewer than the 250 for the upgrade.
        GlobalStatistics.AllaMynt = 100;
        Open();
        Run(1);

        // The rifle card offers its next level at 250. The Magnum card shows Buy and stays locked
        // until that weapon is bought.
        Assert.Equal(("Upgrade", "LVL1", "250", false), (rifle.upgradeLabel.text, rifle.levelLabel.text, rifle.costLabel.text, rifle.locked.activeSelf));
        Assert.True(rifle.preview[0].activeSelf && !rifle.preview[1].activeSelf);
        Assert.Equal(("Buy", "", true), (magnum.upgradeLabel.text, magnum.levelLabel.text, magnum.locked.activeSelf));
        Assert.Equal(Weapons.HuntingRifle_LVL1, rifle.autoWeaponsDisplay.weaponType);

        Click(rifle.upgradeButton);
        // The confirm dialog describes the next chain entry, Level 2, the Magnum.
        Assert.True(dialog.activeSelf);
        Assert.Equal((shop.sureMenuUpgradeText, "250", "Level 2", "Magnum"), (shop.sureMenuDescription.text, shop.sureMenuCost.text, shop.sureMenuLevel.text, shop.sureMenuTitle.text));
        Click(shop.sureMenuOk);
        // With 100 coins, the OK button shows the not-enough-money object and spends nothing.
        Assert.True(poor.activeSelf);
        Assert.Equal(100, GlobalStatistics.AllaMynt);
        Assert.False(JEWeaponMenuManager.WeaponBought(Weapons.AWPMagnum));

        GlobalStatistics.AllaMynt = 300;
        // The dialog still holds the pending upgrade, so OK now buys it: 300 - 250 leaves 50.
        Click(shop.sureMenuOk);
        Run(1);
        Assert.Equal(50, GlobalStatistics.AllaMynt);
        Assert.True(JEWeaponMenuManager.WeaponBought(Weapons.AWPMagnum));
        // The bought weapon goes onto the card's slot, 0.
        Assert.Equal(Weapons.AWPMagnum, JEGUISelectWeaponSlot.GetWeaponSlot(0));
        // At the top of its chain the rifle card hides the upgrade button and cost panel and shows
        // the second preview.
        Assert.False(rifle.upgradeButton.gameObject.activeSelf || rifle.costLabel.transform.parent.gameObject.activeSelf);
        Assert.Equal("LVL2", rifle.levelLabel.text);
        Assert.True(rifle.preview[1].activeSelf && !rifle.preview[0].activeSelf);
        Assert.False(magnum.locked.activeSelf);

        Click(rifle.infoButton);
        Assert.Equal(("Level 2", "Magnum", "Pierces"), (shop.infoLevel.text, shop.infoTitle.text, shop.extraInfo.text));
        // Only two chain levels exist, so the level 3 button stays hidden.
        Assert.True(shop.lvl2.gameObject.activeSelf && !shop.lvl3.gameObject.activeSelf && shop.enableOnActiveLvl2.activeSelf);
        Assert.True(rifle.infoModels[1].activeSelf);
        var stats = shop.GetComponent<JEGUIWeaponStatisticsDisplay>();
        // Stats are scaled across the guns: Magnum damage 40 of 40 is 1, and its pause of 2, the
        // longest, gives a fire rate of 0.
        Assert.Equal((1f, 0f, "10"), (stats.damage.value, stats.fireRate.value, stats.bullets.text));
        Click(shop.lvl1);
        // The rifle's values: damage 10 of 40 is 0.25, and a pause of 1 against 2 gives 0.5.
        Assert.Equal((0.25f, 0.5f, "Level 1"), (stats.damage.value, stats.fireRate.value, shop.infoLevel.text));
        Click(shop.infoDone);
        Assert.False(rifle.infoModels[0].activeSelf || rifle.infoModels[1].activeSelf || shop.enableOnActiveLvl1.activeSelf);
        // One more frame checks that closing the info view throws no exception later.
        Run(1);
    }

    static Camera UiCamera()
    {
        var cam = Make<Camera>("UI Camera");
        // At z = -10 the orthographic camera looks along +z at the z = 0 plane where every
        // container lies.
        cam.orthographic = true;
        cam.transform.position = new Vector3(0f, 0f, -10f);
        cam.gameObject.AddComponent<UICamera>();
        Make<DragDropRoot>("Drag Root");
        return cam;
    }

    static DragDropContainer Container(string name, float x, Component parent = null)
    {
        var c = Make<DragDropContainer>(name, parent);
        c.transform.position = new Vector3(x, 0f, 0f);
        // A 2 by 2 box, thin in z, is the drop target under the pointer.
        c.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.1f);
        return c;
    }

    static JEDragDropItem Item(string name, DragDropContainer owner)
    {
        var item = Make<JEDragDropItem>(name, owner);
        item.transform.localPosition = Vector3.zero;
        var box = item.gameObject.AddComponent<BoxCollider>();
        // The box is centred one unit toward the camera, so a ray from the camera hits the item
        // before the container behind it.
        box.center = new Vector3(0f, 0f, -1f);
        return item;
    }

    // Presses the left mouse button over one world point, drags to another and lets go, then lets the item settle.
    static void Drag(Camera cam, Vector3 from, Vector3 to)
    {
        Input.mousePosition = cam.WorldToScreenPoint(from);
        Input.SetMouseButton(0, true);
        // One frame with the button down registers the press over the start point before any
        // movement.
        Run(1);
        for (int i = 1; i <= 4; i++)
        {
            // The pointer moves in four steps, at 25, 50, 75 and 100 percent of the way.
            Input.mousePosition = cam.WorldToScreenPoint(Vector3.Lerp(from, to, i / 4f));
            Run(1);
        }
        Input.SetMouseButton(0, false);
        // Sixty frames give the released item time to settle in its new place.
        Run(60);
    }

    static Camera Loadout(out JEWeaponAssign magnum, out JEWeaponAssign rifle, out DragDropContainer[] slots, out JEDragDropItem rifleVisual)
    {
        scene = new GameObject("Loadout");
        scene.SetActive(false);
        var cam = UiCamera();
        slots = new DragDropContainer[2];
        for (int i = 0; i < 2; i++)
        {
            // The slots stand at x = -3 and x = 0, each storing the weapon dropped into it under
            // its index.
            slots[i] = Container("slot" + i, -3f + 3f * i);
            slots[i].gameObject.AddComponent<JEGUISelectWeaponSlot>().weaponSlot = i;
        }
        var visuals = new Dictionary<Weapons, JEDragDropItem>();
        foreach (var w in new[] { Weapons.AWPMagnum, Weapons.HuntingRifle_LVL1 })
        {
            // The inventory containers stand at x = 3 for the Magnum and x = 6 for the rifle.
            visuals[w] = Item(w + " visual", Container("inventory " + w, 3f * visuals.Count + 3f));
            visuals[w].gameObject.AddComponent<JEGUISelectWeapon>().weaponType = w;
        }
        rifleVisual = visuals[Weapons.HuntingRifle_LVL1];
        magnum = Assigner(Weapons.AWPMagnum);
        rifle = Assigner(Weapons.HuntingRifle_LVL1);
        return cam;
    }

    static JEWeaponAssign Assigner(Weapons weapon)
    {
        var a = Make<JEWeaponAssign>("assign " + weapon);
        a.weapon = weapon;
        a.assignButton = Make<ButtonClicked>("assign");
        a.unassignButton = Make<ButtonClicked>("unassign");
        a.onAssignment = Shows(out _);
        a.onUnAssignment = Shows(out _);
        return a;
    }

    static bool Fired(OnTriggerInteraction trigger)
    {
        return ((GameObject)trigger.activate[0]).activeSelf;
    }

    static JEWeaponSet.SlotSet Set(Weapons w)
    {
        return new JEWeaponSet.SlotSet { slotSet = new[] { w } };
    }

    [Fact]
    public void LoadoutStoresSlotsByButtonAndDropAndRewardsSets()
    {
        var cam = Loadout(out var magnum, out var rifle, out var slots, out var rifleVisual);
        var set = Make<JEWeaponSet>("set");
        set.slotSets = new List<JEWeaponSet.SlotSet> { Set(Weapons.AWPMagnum), Set(Weapons.HuntingRifle_LVL1) };
        set.activateOnSetAchieved = Shows(out var setMade);
        set.deactivateOnSetRemoved = Shows(out var setBroken);
        var setGui = Make<JEWeaponSetGUI>("set gui");
        setGui.slotSets = new List<JEWeaponSet.SlotSet> { Set(Weapons.AWPMagnum), Set(Weapons.HuntingRifle_LVL1), Set(Weapons.None) };
        setGui.firstTimeActivated = Shows(out var reward);
        Open();
        Run(2);
        // The set is not yet made at the start, so its removed trigger has fired.
        Assert.True(setBroken.activeSelf);

        Click(magnum.assignButton);
        Run(60);
        Assert.Equal(Weapons.AWPMagnum, JEGUISelectWeaponSlot.GetWeaponSlot(0));
        // Assigning the Magnum fires its own assignment trigger and the rifle assigner's
        // unassignment trigger, while the rifle's assignment trigger stays unfired.
        Assert.True(Fired(magnum.onAssignment) && Fired(rifle.onUnAssignment) && !Fired(rifle.onAssignment));
        Assert.Equal(slots[0].transform, GameObject.Find("AWPMagnum visual").transform.parent);

        Drag(cam, rifleVisual.transform.position, slots[1].transform.position);
        Assert.Equal(slots[1], rifleVisual.currentOwner);
        Assert.Equal(rifleVisual, slots[1].OccupiedBy);
        Assert.Equal(Weapons.HuntingRifle_LVL1, JEGUISelectWeaponSlot.GetWeaponSlot(1));
        // Magnum in slot 0 and rifle in slot 1 match the slot sets, so the set trigger and the
        // first-time reward both fire.
        Assert.True(setMade.activeSelf && reward.activeSelf);
        Drag(cam, rifleVisual.transform.position, rifleVisual.owner.transform.position);
        // Dropped on its own inventory container, the rifle leaves slot 1 empty again.
        Assert.Equal((rifleVisual.owner, (JEDragDropItem)null), (rifleVisual.currentOwner, slots[1].OccupiedBy));

        reward.SetActive(false);
        Run(1);
        // The reward is expected not to appear a second time when the set is made again.
        JEGUISelectWeaponSlot.AssignWeaponOnSlot(Weapons.HuntingRifle_LVL1, 1);
        Assert.False(reward.activeSelf);
        Click(magnum.unassignButton);
        Assert.Equal(Weapons.None, JEGUISelectWeaponSlot.GetWeaponSlot(0));

        // A second visit to the menu places the stored weapon in its slot again.
        Object.Destroy(scene);
        // Destroy takes effect at the end of the frame, so a frame is stepped before the scene is
        // rebuilt.
        Run(1);
        // The slot is stored statically before the rebuild, and the new loadout reads it when it
        // opens.
        JEGUISelectWeaponSlot.AssignWeaponOnSlot(Weapons.AWPMagnum, 0);
        Loadout(out _, out _, out slots, out _);
        Open();
        Run(60);
        Assert.Equal(slots[0].transform, GameObject.Find("AWPMagnum visual").transform.parent);
    }

    [Fact]
    public void ReloadedLoadoutMenuForgetsTheOldSetsAndAssigners()
    {
        GameObject reward = null;
        for (int visit = 0; visit < 2; visit++)
        {
            scene = new GameObject("Loadout");
            scene.SetActive(false);
            var gui = Make<JEWeaponSetGUI>("set gui");
            gui.slotSets = new List<JEWeaponSet.SlotSet> { Set(Weapons.AWPMagnum), Set(Weapons.None), Set(Weapons.None) };
            gui.firstTimeActivated = Shows(out reward);
            Assigner(Weapons.AWPMagnum);
            Open();
            Run(1);
            // Only the first visit's scene is destroyed; the second stays for the assertions.
            if (visit == 0) Object.Destroy(scene);
        }
        Run(1);
        // After the first scene is gone, only the second visit's assigner remains under the key
        // "0".
        Assert.Single(JEWeaponAssign.weaponAssigners["0"]);
        JEGUISelectWeaponSlot.AssignWeaponOnSlot(Weapons.AWPMagnum, 0);
        // The reward comes from the second visit's set GUI, because the loop leaves reward
        // pointing at it.
        Assert.True(reward.activeSelf);
    }

    static JEBuyItem Buyer()
    {
        var buy = Make<JEBuyItem>("buy grenades");
        buy.itemType = GlobalStatistics.JEItem.UsableItems.Grenade;
        // Each buy costs 100, gives 2 grenades and raises the price by 50. The price is kept under
        // uniqueBuyIdentifier.
        buy.cost = 100;
        buy.nbrItems = 2;
        buy.increasingCostPerItemBought = 50;
        buy.uniqueBuyIdentifier = "grenades";
        buy.buyButton = Make<ButtonClicked>("buy");
        buy.costLabel = Make<UILabel>("price");
        buy.missingAmount = Make<UILabel>("missing");
        buy.success = Shows(out _);
        buy.failed = Shows(out _);
        buy.notEnoughMoney = Shows(out _);
        buy.enoughMoney = Shows(out _);
        return buy;
    }

    [Fact]
    public void ItemShopSellsAtRisingPricesAndSpendsCoins()
    {
        scene = new GameObject("Items shop");
        scene.SetActive(false);
        var buy = Buyer();
        var draw = Make<JEDrawMoneyOnClick>("spend");
        draw.buyButton = Make<ButtonClicked>("spend button");
        draw.cost = 15;
        draw.success = Shows(out var spent);
        draw.failed = Shows(out var refused);
        var checker = Make<JEMoneyChecker>("checker");
        checker.moneyNeeded = 100;
        checker.objectToEnable = Hidden("affordable");
        GlobalStatistics.AllaMynt = 120;
        Open();
        Run(1);
        // 120 coins cover both the 100 price and the checker's 100, so the affordable object
        // shows.
        Assert.Equal("100", buy.costLabel.text);
        Assert.True(checker.objectToEnable.activeSelf);

        Click(buy.buyButton);
        Run(1);
        // 120 - 100 leaves 20 coins, the grenade total becomes 2, and the price rises to 150.
        Assert.Equal(20, GlobalStatistics.AllaMynt);
        Assert.Equal(2, JEDataAccess.GetInt("totItemsGrenade"));
        Assert.Equal("150", buy.costLabel.text);
        // With 20 coins left, the next buy at 150 is out of reach, so notEnoughMoney fires and the
        // checker hides its object.
        Assert.True(Fired(buy.success) && Fired(buy.notEnoughMoney));
        Assert.False(checker.objectToEnable.activeSelf);

        Click(buy.buyButton);
        Assert.True(Fired(buy.failed));
        // The missing amount is the coins less the price: 20 - 150 = -130. Nothing is bought.
        Assert.Equal("-130", buy.missingAmount.text);
        Assert.Equal(2, JEDataAccess.GetInt("totItemsGrenade"));

        Click(draw.buyButton);
        Assert.True(spent.activeSelf);
        Click(draw.buyButton);
        Assert.True(refused.activeSelf);
        // The first draw of 15 takes 20 down to 5. The second is refused, since 5 is less than 15.
        Assert.Equal(5, GlobalStatistics.AllaMynt);

        GlobalStatistics.AllaMynt = 200;
        Run(1);
        // The money check runs on the frame, so a change in coins shows after one Run.
        Assert.True(Fired(buy.enoughMoney));

        // A shop opened later starts at the price the purchases reached.
        var again = Buyer();
        Run(1);
        Assert.Equal("150", again.costLabel.text);
    }

    static JEOfferManager.OfferFrequency Offer(JEOfferManager.Offers offer, float probability, int level, params DayOfWeek[] days)
    {
        // Every offer built here lasts one second.
        return new JEOfferManager.OfferFrequency { offer = offer, probability = probability, requiredPlayerLevel = level, triggerDays = days, offerLengthSeconds = 1 };
    }

    [Fact]
    public void OfferStartsOnItsDayShowsItsCountdownAndEndsOnTime()
    {
        scene = new GameObject("Menu");
        scene.SetActive(false);
        DayOfWeek today = DateTime.Now.DayOfWeek;
        var manager = Make<JEOfferManager>("offers");
        var sale = Offer(JEOfferManager.Offers.ItemSale, 0f, 0, today);
        sale.onStarted = Shows(out var started);
        sale.onEnded = Shows(out var ended);
        // The coin offer needs player level 5, and the rifle offer is set for the next weekday,
        // wrapping from 6 to 0. The test expects only the sale, set for today at level 0, to
        // start.
        manager.offerSettings = new[] {
            Offer(JEOfferManager.Offers.CoinOffer1, 0f, 5, today),
            Offer(JEOfferManager.Offers.WeaponRifleUpgrade, 0f, 0, (DayOfWeek)(((int)today + 1) % 7)),
            sale };
        var shown = Make<JEOfferObject>("sale banner");
        shown.offerTrigger = JEOfferManager.Offers.ItemSale;
        shown.offerActive = Shows(out var banner);
        shown.offerInactive = Shows(out var noBanner);
        shown.offerTimeLeft = Make<UILabel>("time left");
        var buy = Buyer();
        buy.offers = new[] { new JEOfferManager.CoinOffer { offer = JEOfferManager.Offers.ItemSale, factor = 0.25f } };
        Open();
        Run(2);
        Assert.Equal(JEOfferManager.Offers.ItemSale, JEOfferManager.GetActiveOffer());
        Assert.True(started.activeSelf && banner.activeSelf && !noBanner.activeSelf);
        Assert.Equal("00:01", shown.offerTimeLeft.text);
        // The 25% factor brings the price of 100 down to 25.
        Assert.Equal("25", buy.costLabel.text);

        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Offer time is taken from the wall clock, so each frame sleeps 50 ms, with a 5 s limit on
        // the whole loop.
        while (!ended.activeSelf && clock.Elapsed.TotalSeconds < 5)
        {
            System.Threading.Thread.Sleep(50);
            Run(1);
        }
        // A one-second offer is expected to end between 1 and 3 s in.
        Assert.InRange(clock.Elapsed.TotalSeconds, 1, 3);
        Assert.True(noBanner.activeSelf);
        Assert.Equal(JEOfferManager.Offers.None, JEOfferManager.GetActiveOffer());
        Run(1);
        // With the offer over, the price goes back to the full 100.
        Assert.Equal("100", buy.costLabel.text);

        // A request starts an offer that its odds never would.
        Object.Destroy(scene);
        Run(1);
        scene = new GameObject("Menu again");
        scene.SetActive(false);
        Make<JEOfferRequest>("request").offer = JEOfferManager.Offers.CoinOffer2;
        var again = Make<JEOfferManager>("offers");
        // daysBetweenAnyOffer of 0 keeps the offer that just ended from blocking a new one.
        again.daysBetweenAnyOffer = 0f;
        again.offerSettings = new[] { Offer(JEOfferManager.Offers.CoinOffer2, 0f, 0) };
        Open();
        Run(1);
        Assert.Equal(JEOfferManager.Offers.CoinOffer2, JEOfferManager.GetActiveOffer());
        // Starting the offer takes the request off the requestedOffers list.
        Assert.Equal(0, JEOfferManager.requestedOffers.size);
    }

    static ItemActions LockedPickup()
    {
        var pickup = Make<ItemActions>("pickup");
        var lockOnce = pickup.gameObject.AddComponent<JEItemLoadLock>();
        lockOnce.uniqueIdentifier = "cellar grenade";
        // With a respawn probability of 0, a picked-up object is not placed again on later loads.
        lockOnce.probabilityToReSpawn = 0f;
        return pickup;
    }

    [Fact]
    public void ItemsAreSeededRegisteredBoundAndShown()
    {
        scene = new GameObject("Level");
        scene.SetActive(false);
        var seed = Make<JEItemStartUp>("seed");
        seed.item.Add(GlobalStatistics.JEItem.UsableItems.Grenade);
        seed.nbr.Add(3);
        var binder = Make<JEGUIItemBinder>("throw button");
        binder.usage = GlobalStatistics.JEItem.UsageForm.ThrowItem;
        binder.itemNbrLabel = Make<UILabel>("count", binder);
        binder.itemButtonSelection = Make<ButtonClicked>("select", binder);
        var grenade = Make<Assets.Scripts.Items.JEItemBase>("grenade");
        grenade.item = new GlobalStatistics.JEItem { itemType = GlobalStatistics.JEItem.UsableItems.Grenade, usage = GlobalStatistics.JEItem.UsageForm.ThrowItem };
        var label = Make<JEGUIItem>("grenades");
        label.itemType = GlobalStatistics.JEItem.UsableItems.Grenade;
        label.itemsNbr = Make<UILabel>("grenade count");
        var pickup = LockedPickup();
        Open();
        Run(2);
        Assert.Same(grenade.item, GlobalStatistics.allItems[GlobalStatistics.JEItem.UsableItems.Grenade]);
        // The seed gives the level 3 grenades, and the item is registered in allItems and bound to
        // the throw button.
        Assert.Equal(3, grenade.item.itemsOnLevel);
        Assert.Same(binder, grenade.item.autoBindPrefab);
        Assert.False(binder.gameObject.activeSelf);
        Assert.Equal("3", label.itemsNbr.text);

        grenade.item.UseItem(1);
        // OnDeath on the pickup records it with its load lock, so it stays away on the next load.
        pickup.OnDeath(100f);
        Run(1);
        Assert.Equal("2", label.itemsNbr.text);

        // The next load keeps the count and leaves the picked-up object away.
        Object.Destroy(scene);
        Run(1);
        scene = new GameObject("Level again");
        scene.SetActive(false);
        // This seed has no count, and the stored total of 2 is kept.
        Make<JEItemStartUp>("seed").item.Add(GlobalStatistics.JEItem.UsableItems.Grenade);
        pickup = LockedPickup();
        Open();
        Run(1);
        Assert.Equal(2, JEDataAccess.GetInt("totItemsGrenade"));
        Assert.False(pickup.gameObject.activeSelf);
    }

    [Fact]
    public void DragAndDropFollowsContainerRulesAndSurfacesSpawn()
    {
        scene = new GameObject("Drag and drop");
        scene.SetActive(false);
        var cam = UiCamera();
        // homeA at x = -6, homeB at -3, onlyA at 0, swap at 3, and the surface at 6.
        DragDropContainer homeA = Container("A", -6f), homeB = Container("B", -3f), onlyA = Container("only a", 0f), swap = Container("swap", 3f);
        JEDragDropItem a = Item("a", homeA), b = Item("b", homeB);
        onlyA.allowReplace = true;
        // onlyA takes item a and no other.
        onlyA.onlyAllow = new[] { a };
        swap.allowReplace = true;
        // An item displaced from swap may go to homeB.
        swap.swapableContainers = new[] { homeB };
        var surface = Make<JEDragDropSurface>("ground");
        surface.transform.position = new Vector3(6f, 0f, 0f);
        surface.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.1f);
        a.prefab = new GameObject("mine");
        Open();
        Run(1);

        Drag(cam, a.transform.position, onlyA.transform.position);
        Assert.Equal((onlyA, a, (JEDragDropItem)null), (a.currentOwner, onlyA.OccupiedBy, homeA.OccupiedBy));
        Assert.Equal(onlyA.transform, a.transform.parent);

        Drag(cam, b.transform.position, onlyA.transform.position);
        // onlyA refuses b, so b returns to homeB and a stays.
        Assert.Equal((homeB, b, a), (b.currentOwner, homeB.OccupiedBy, onlyA.OccupiedBy));

        Drag(cam, a.transform.position, swap.transform.position);
        Drag(cam, b.transform.position, swap.transform.position);
        // b replaces a in swap, and a moves to homeB, the container b came from, taking its
        // position.
        Assert.Equal((swap, b, homeB, a), (b.currentOwner, swap.OccupiedBy, a.currentOwner, homeB.OccupiedBy));
        Assert.True(homeB.transform.position == a.transform.position);

        Drag(cam, a.transform.position, new Vector3(6.5f, 0.5f, 0f));
        // Dropped on the surface, the item is destroyed, which Unity's == reports as null, and its
        // prefab is spawned in its place.
        Assert.True(a == null);
        var mine = surface.transform.GetChild(0);
        Assert.Equal("mine(Clone)", mine.name);
        // z = -0.05 is the front face of the surface's box, which is 0.1 deep and centred on z =
        // 0.
        Assert.True(mine.position == new Vector3(6.5f, 0.5f, -0.05f));

        // An item with no container of its own, let go over nothing, goes back where it was.
        var loose = Item("loose", null);
        loose.transform.position = new Vector3(0f, 4f, 0f);
        Drag(cam, loose.transform.position, new Vector3(0f, 8f, 0f));
        Assert.Equal(scene.transform, loose.transform.parent);
    }

    static JELevelListManager Levels()
    {
        // The list is not under the scene, so it starts at once unless a test re-parents it.
        var list = new GameObject("Levels").AddComponent<JELevelListManager>();
        list.levelRelations.Add(new Assets.Scripts.System.Level.JELevelData.JELevelRelationData { levelName = "Farm" });
        list.extraLevels.Add(new Assets.Scripts.System.Level.JELevelData.JELevelRelationData { levelName = "Bonus" });
        return list;
    }

    [Fact]
    public void SaveBlobWritesEverySectionAndReadsItBack()
    {
        Levels();
        // With shifts at 100, 500 and 1000, 567 XP lies between 500 and 1000, which fits the level
        // 2 expected after loading.
        GlobalStatistics.levelShifts = new[] { 100, 500, 1000 };
        GlobalStatistics.AllaMynt = 1234;
        GlobalStatistics.CurrentXp = 567;
        GlobalStatistics.Stjarnor = 9;
        GlobalStatistics.TotalAssignedStars = 4;
        JEWeaponMenuManager.WeaponPurchased(Weapons.AWPMagnum);
        JEGUISelectWeaponSlot.AssignWeaponOnSlot(Weapons.AWPMagnum, 2);
        new Assets.Scripts.System.Level.JELevelData("Farm").WriteData(3, 900, true, 42);
        new Assets.Scripts.System.Level.JELevelData("Bonus").WriteData(1, 50, false, 7);
        JEDataAccess.SetInt("totItemsGrenade", 7);
        JEDebugSelectedItems.SetAllSelectedItems(new[] { GlobalStatistics.JEItem.UsableItems.None, GlobalStatistics.JEItem.UsableItems.Grenade, GlobalStatistics.JEItem.UsableItems.None });
        JEDataAccess.SetInt("controlMode", 1);
        JEDataAccess.SetInt("SniperMouseSensitivity", 80);
        JEDataAccess.SetInt("levelUpShown", 2);
        for (int i = 0; i < 2; i++)
            GlobalStatistics.RegisterDeath(new GlobalStatistics.DeathDescriptor(Globals.TargetType.Zombie, Globals.DeathType.HeadShot, Globals.TargetExactType.None));
        JEDataAccess.SetString("selectSkillSlot1", "Focus");
        JEDataAccess.SetInt("talentDoubleShot", 2);
        JEDataAccess.SetBool("purchasedall_levels_unlock", true);
        JEAppRate.HasRated = true;

        var save = new JEGameDataSerializer.CloudSaveLoadHolder();
        JEGameDataSerializer.CloudSaveLoadHolder saved = null;
        save.completed = h => saved = h;
        JEGameDataSerializer.SerializeData(save, 6, 0, new byte[2048]);
        Assert.NotNull(saved);

        // Clearing PlayerPrefs and HasRated means every value checked below has to come from the
        // blob.
        PlayerPrefs.DeleteAll();
        JEAppRate.HasRated = false;
        var load = new JEGameDataSerializer.CloudSaveLoadHolder();
        load.completed = h => Assert.True(h.loadSuccess);
        JEGameDataSerializer.DeserializeData(load, saved.mySaveState);

        // The save version passed to SerializeData is read back into saveVersion after loading.
        Assert.Equal((12345, 6), (load.fileVersion, JEDataAccess.GetInt("saveVersion")));
        Assert.Equal((1234, 567, 9, 4, 2), (GlobalStatistics.AllaMynt, GlobalStatistics.CurrentXp, GlobalStatistics.Stjarnor, GlobalStatistics.TotalAssignedStars, GlobalStatistics.level));
        Assert.True(JEWeaponMenuManager.WeaponBought(Weapons.AWPMagnum) && !JEWeaponMenuManager.WeaponBought(Weapons.OldGun));
        Assert.Equal(Weapons.AWPMagnum, JEHUDWeaponSlot.ReadWeaponOnSlotFromDisc(2));
        var farm = new Assets.Scripts.System.Level.JELevelData("Farm");
        Assert.Equal((true, 3, 900, 42f), (farm.LevelCompleted, farm.starsAchieved, farm.bestHighScore, farm.bestCompletionTime));
        Assert.Equal(50, new Assets.Scripts.System.Level.JELevelData("Bonus").bestHighScore);
        Assert.Equal(7, JEDataAccess.GetInt("totItemsGrenade"));
        Assert.Equal(GlobalStatistics.JEItem.UsableItems.Grenade, JEDebugSelectedItems.GetAllSelectedItems()[1]);
        // GyroSetting was never set, so it reads 0.
        Assert.Equal((1, 0, 80, 2), (JEDataAccess.GetInt("controlMode"), JEDataAccess.GetInt("GyroSetting"), JEDataAccess.GetInt("SniperMouseSensitivity"), JEDataAccess.GetInt("levelUpShown")));
        // Two registered head-shot deaths of a zombie are stored as 2 under that key.
        Assert.Equal(2, JEDataAccess.GetInt("HeadShotNoneZombie"));
        Assert.Equal(("None", "Focus"), (JEDataAccess.GetString("selectSkillSlot0"), JEDataAccess.GetString("selectSkillSlot1")));
        Assert.Equal(2, JEDataAccess.GetInt("talentDoubleShot"));
        // The test expects neither unlock flag to come back from the blob.
        Assert.False(JEDataAccess.GetBool("purchasedall_levels_unlock") || JEDataAccess.GetBool("fullGameUnlocked"));
        Assert.True(JEAppRate.HasRated);
        Assert.Equal(0, UnityHost.Exceptions);
    }

    static JENewCloudSaveLoad Cloud()
    {
        var cloud = Make<JENewCloudSaveLoad>("cloud");
        cloud.signInButton = Make<ButtonClicked>("sign in");
        cloud.signOutButton = Make<ButtonClicked>("sign out");
        cloud.loadData = Make<ButtonClicked>("load");
        cloud.loadNewerData = Make<ButtonClicked>("load newer");
        cloud.saveData = Make<ButtonClicked>("save");
        cloud.isSignedIn = Shows(out _);
        cloud.isSignedOut = Shows(out _);
        cloud.newerSaveAvailable = Shows(out _);
        cloud.dataSavedTrigger = Shows(out _);
        cloud.dataSavedSuccessTrigger = Shows(out _);
        cloud.onEndedSaving = Shows(out _);
        cloud.onStartedLoading = Shows(out _);
        cloud.onLoadingEnded = Shows(out _);
        return cloud;
    }

    [Fact]
    public void CloudSaveSignsInSavesHourlyOffersANewerSaveAndLoadsIt()
    {
        // Scene 0 is registered so that loading newer data has a start scene to load.
        UnityHost.RegisterScene(0, "Start", () => new GameObject("Start scene"));
        scene = new GameObject("Menu");
        scene.SetActive(false);
        Levels().transform.parent = scene.transform;
        var cloud = Cloud();
        GlobalStatistics.AllaMynt = 500;
        Open();
        Run(1);
        // The menu signs in on its own at start and finishes its first load check, but it does not
        // save yet.
        Assert.True(Social.localUser.authenticated && JENewCloudSaveLoad.AutoSignIn && Fired(cloud.isSignedIn));
        Assert.True(Fired(cloud.onLoadingEnded));
        Assert.False(Fired(cloud.dataSavedTrigger));

        // Moving the last save 61 minutes back, 3660 s, is past the hourly limit, so the next
        // frame saves and saveVersion becomes 1.
        JENewCloudSaveLoad.SetSaveDate(-61 * 60);
        Run(1);
        Assert.True(Fired(cloud.dataSavedTrigger) && Fired(cloud.dataSavedSuccessTrigger) && Fired(cloud.onEndedSaving));
        Assert.Equal(1, JEDataAccess.GetInt("saveVersion"));
        Assert.True(JENewCloudSaveLoad.LastCloudSave > DateTime.UtcNow);

        // This device's own save is not offered back to it.
        Click(cloud.loadData);
        Run(1);
        Assert.True(Fired(cloud.onStartedLoading));
        // The cloud version equals the local one, so nothing newer is offered.
        Assert.False(Fired(cloud.newerSaveAvailable) || JENewCloudSaveLoad.newerCloudSaveAvailable);

        // The same account on a fresh install: the cloud save is newer.
        JEDataAccess.SetInt("saveVersion", 0);
        GlobalStatistics.AllaMynt = 20;
        Click(cloud.loadData);
        Run(1);
        Assert.True(Fired(cloud.newerSaveAvailable));
        Click(cloud.loadNewerData);
        Run(2);
        Assert.Equal(0, Application.loadedLevel);
        Assert.NotNull(GameObject.Find("Start scene"));
        // Loading the newer save brings back the 500 coins and version 1 and loads scene 0.
        Assert.Equal((500, 1), (GlobalStatistics.AllaMynt, JEDataAccess.GetInt("saveVersion")));
        Assert.False(JENewCloudSaveLoad.newerCloudSaveAvailable);
    }

    [Fact]
    public void CloudSaveSignsInAgainOnlyWhileAutoSignInIsSet()
    {
        // With TriedToSignIn set before start, the menu does not sign in on its own.
        JENewCloudSaveLoad.TriedToSignIn = true;
        scene = new GameObject("Menu");
        scene.SetActive(false);
        var cloud = Cloud();
        Open();
        Run(1);
        Assert.False(Social.localUser.authenticated);
        Assert.True(Fired(cloud.isSignedOut) && !Fired(cloud.isSignedIn));

        Click(cloud.signInButton);
        Assert.True(Social.localUser.authenticated && JENewCloudSaveLoad.AutoSignIn && Fired(cloud.isSignedIn));
        Click(cloud.signOutButton);
        Assert.False(JENewCloudSaveLoad.AutoSignIn || Social.localUser.authenticated);
        JENewCloudSaveLoad.SetSaveDate(-61 * 60);
        Run(1);
        // Signed out, the hourly save is skipped even though the last save is 61 minutes old.
        Assert.False(Fired(cloud.dataSavedTrigger));
    }

    [Fact]
    public void SignInButtonSignsInReportsTheLoginAchievementAndShowsSignOut()
    {
        scene = new GameObject("Menu");
        scene.SetActive(false);
        var services = Make<JEGamePlayServices>("play services");
        services.signInButton = Make<ButtonClicked>("sign in");
        services.signOutButton = Make<ButtonClicked>("sign out");
        services.signInButtonGraphics = services.signInButton.gameObject;
        services.signOutButtonGraphics = services.signOutButton.gameObject;
        services.loggedInAchievementId = "logged-in";
        Open();
        Run(1);
        Assert.True(services.signInButtonGraphics.activeSelf && !services.signOutButtonGraphics.activeSelf);

        Click(services.signInButton);
        Run(1);
        Assert.True(JEGamePlayServices.hasSignedIn && JEDataAccess.GetBool("signedIn"));
        var achievement = ((UnityEngine.SocialPlatforms.LocalSocialPlatform)Social.Active).achievements.Single();
        // Signing in reports the configured achievement as completed on the local social platform.
        Assert.Equal(("logged-in", true), (achievement.id, achievement.completed));
        Assert.True(services.signOutButtonGraphics.activeSelf && !services.signInButtonGraphics.activeSelf);

        Click(services.signOutButton);
        Assert.False(JEGamePlayServices.hasSignedIn || JEDataAccess.GetBool("signedIn"));
        Run(1);
        // The button graphics swap back only after a frame.
        Assert.True(services.signInButtonGraphics.activeSelf && !services.signOutButtonGraphics.activeSelf);
    }

    [Fact]
    public void StoreRegistersEveryProductAndOwnsNoneUnpaid()
    {
        JESniperStore.GetGoods();
        Assert.Equal(27, JEIAPController.products.Count);
        Assert.All(JEIAPController.products.Values, type => Assert.Equal(UnityEngine.Purchasing.ProductType.NonConsumable, type));
        Assert.Contains(JESniperStore.NO_ADDS_NONCONS_PRODUCT_ID, JEIAPController.products.Keys);
        Assert.Contains("goldpack_large_08", JEIAPController.products.Keys);

        var owned = new byte[64];
        int end = JESniperStoreController.SerializePurchases(owned, 0);
        // The purchase record is a 4-byte count followed by one byte per product: 4 + 27 = 31
        // bytes.
        Assert.Equal(4 + 27, end);
        Assert.Equal(27, BitConverter.ToInt32(owned, 0));
        // No product was paid for, so every byte after the count is 0.
        Assert.All(owned.Skip(4), b => Assert.Equal(0, b));
        Assert.False(JEDataAccess.GetBool("fullGameUnlocked"));
    }

    [Fact]
    public void RatePromptAsksAfterEnoughLaunchesAndItsButtonsAnswer()
    {
        JEDataAccess.SetInt("triggeredRate", 2);
        scene = new GameObject("Menu");
        scene.SetActive(false);
        var rate = Make<JEAppRate>("rate prompt");
        rate.timesReachedBeforeTrigger = 3;
        rate.notYetRated = Shows(out var asked);
        rate.rateButton = Make<ButtonClicked>("rate");
        rate.notRightNowButton = Make<ButtonClicked>("not now");
        rate.neverRateButton = Make<ButtonClicked>("never");
        rate.onRated = Shows(out var rated);
        rate.onNotRightNow = Shows(out var later);
        rate.onNeverRate = Shows(out var never);
        Open();
        Run(1);
        Assert.False(asked.activeSelf);
        // Starting from 2, this enable raises the count to 3, the threshold, but the prompt does
        // not show until the next enable.
        Assert.Equal(3, JEDataAccess.GetInt("triggeredRate"));

        rate.gameObject.SetActive(false);
        rate.gameObject.SetActive(true);
        Assert.True(asked.activeSelf);
        Click(rate.notRightNowButton);
        Assert.True(later.activeSelf);
        // Not right now hides the prompt and resets the count to 0, so the next enable does not
        // ask again.
        Assert.Equal(0, JEDataAccess.GetInt("triggeredRate"));
        asked.SetActive(false);
        Run(1);
        rate.gameObject.SetActive(false);
        rate.gameObject.SetActive(true);
        Assert.False(asked.activeSelf);

        Click(rate.rateButton);
        Assert.True(rated.activeSelf && JEAppRate.HasRated);
        // Rating opens one URL, built from bundleVersion, and sets HasRated.
        Assert.Equal(new[] { "market://details?id=" + rate.bundleVersion }, UnityHost.OpenedUrls);
        Click(rate.neverRateButton);
        // Never stores neverRate as true.
        Assert.True(never.activeSelf && JEDataAccess.GetBool("neverRate"));
    }
}
