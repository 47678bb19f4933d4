/*
 * Loads sub-menu scenes additively on the first click of their activation button, showing a
 * progress slider, then moves each loaded scene's root under its placement object and hooks its
 * done button. One sub-menu shows at a time: ActivateMenu hides every placement, shows the chosen
 * one and hides the game-mode panel and that menu's sceneActiveHidden objects, and DoneButton
 * reverses this for the menu owning the clicked button. Start must have run before clicks so
 * activation buttons are wired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JESniperAdditiveMenuLoading : MonoBehaviour
{
    [Serializable]
    public class SubMenu
    {
        public string scene;
        public GameObject scenePlacement;
        [HideInInspector]
        public GameObject loadedScene;
        /// <summary>
        /// Must name a root object in the loaded scene, since Update finds it with GameObject.Find.
        /// </summary>
        public string sceneGameObjectName = "GUIScene_Talents";
        public ButtonClicked activationButton;
        [HideInInspector]
        public ButtonClicked doneButton;
        [HideInInspector]
        public bool loaded = false;
        /// <summary>
        /// Hidden while this menu shows and reactivated when it closes or another menu is
        /// activated.
        /// </summary>
        public List<GameObject> sceneActiveHidden = new List<GameObject>();

        public override string ToString()
        {
            return scene;
        }

    }

    public GameObject gameModes;
    public GameObject loadingScreen;
    public UISlider loadingSlider;
    public List<SubMenu> subMenues = new List<SubMenu>();
    public string nameOfDoneButtonInMenu = "#Done_Button";
    public string nameOfUIRootInMenu = "UI Root (2D)";
    public List<GameObject> deactivateOnLoadClick;
    
    public static JESniperAdditiveMenuLoading Instance;
    /// <summary>
    /// Menu whose scene load is running; Update finishes its setup once the operation is done.
    /// </summary>
    private SubMenu loading = null;
    private AsyncOperation currentLoadingOp = null;
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        foreach (SubMenu menu in subMenues)
        {
            menu.activationButton.OnFullButtonClick += new ButtonClicked.NotificationStatus(ActivationClick);
        }
    }

    public void DoneButton(ButtonClicked sender, bool Clicked)
    {
        SubMenu subMenu = null;
        foreach (SubMenu menu in subMenues)
        {
            if (menu.doneButton == sender)
            {
                subMenu = menu;
                break;
            }
        }

        if (subMenu == null)
            return;

        subMenu.scenePlacement.SetActive(false);

        gameModes.SetActive(true);

        foreach (GameObject go in subMenu.sceneActiveHidden)
        {
            go.SetActive(true);
        }
    }

    public void ActivationClick(ButtonClicked sender, bool Clicked)
    {
        SubMenu subMenu = null;
        foreach (SubMenu menu in subMenues)
        {
            if (menu.activationButton == sender)
            {
                subMenu = menu;
                break;
            }
        }

        if (subMenu == null)
            return;

        foreach (var go in deactivateOnLoadClick)
            go.SetActive(false);

        // Later clicks on a loaded menu only switch to it; a first click starts the load and
        // leaves setup to Update.
        if (!subMenu.loaded)
        {
            loading = subMenu;
            currentLoadingOp = Application.LoadLevelAdditiveAsync(subMenu.scene);
            currentLoadingOp.allowSceneActivation = true;
            loadingSlider.sliderValue = currentLoadingOp.progress;
            loadingScreen.SetActive(true);
        }
        else
            ActivateMenu(subMenu);
    }

    public void ActivateMenu(SubMenu subMenu)
    {
        //deactivate all other menues
        foreach (SubMenu menu in subMenues)
        {
            menu.scenePlacement.SetActive(false);
            foreach (GameObject go in menu.sceneActiveHidden)
            {
                go.SetActive(true);
            }
        }
        subMenu.scenePlacement.SetActive(true);

        gameModes.SetActive(false);

        foreach (GameObject go in subMenu.sceneActiveHidden)
        {
            go.SetActive(false);
        }
    }

    private void Update()
    {
        if (currentLoadingOp != null && !currentLoadingOp.isDone && loadingSlider != null)
            loadingSlider.sliderValue = currentLoadingOp.progress;
        // Runs once per load: setting loaded and clearing loading stop repeats even though
        // currentLoadingOp stays done.
        if (currentLoadingOp != null && currentLoadingOp.isDone && loading != null && !loading.loaded)
        {
            loadingScreen.SetActive(false);
            loading.loaded = true;
            GameObject sceneRoot = GameObject.Find(loading.sceneGameObjectName);
            loading.loadedScene = sceneRoot;
            sceneRoot.transform.parent = loading.scenePlacement.transform;
            sceneRoot.transform.localPosition = Vector3.zero;
            var scene = sceneRoot.transform.GetChild(0);
            scene.transform.gameObject.SetActive(true);
            // The done button must exist under the root; its handler is added once because this
            // block runs once per menu.
            ButtonClicked doneButton = sceneRoot.transform.Search(nameOfDoneButtonInMenu).GetComponent<ButtonClicked>();
            Transform uiroot = sceneRoot.transform.Search(nameOfUIRootInMenu);
            if (uiroot != null)
                uiroot.gameObject.SetActive(false);
            // Changing the parent keeps world scale, so local scale is reset to match the
            // placement.
            sceneRoot.transform.localScale = Vector3.one;            
            loading.doneButton = doneButton;
            doneButton.OnFullButtonClick += new ButtonClicked.NotificationStatus(DoneButton);
            ActivateMenu(loading);
            loading = null;
        }
    }
}
