/*
 * Runs the app's screen flow as a singleton: one current menu is placed under the HUD's menu
 * holder, and popups stack under popupHolder, both built from prefab arrays that are indexed by
 * their script's type name. Awake builds those indexes and hides the popup panel, and
 * StartupComplete then creates the HUD if none is assigned, hides the splash screen and opens
 * LibraryMenu. Every frame, Escape is passed to the newest popup, then to the HUD context bar,
 * then to the menu's back action, and otherwise opens a quit confirmation. Several callers can
 * share a single loading popup by each registering a code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AdvancedInspector;
using UI.Popups;
using UI.Menus;
using Util;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[AdvancedInspector]
public class UIManager : SingletonBehaviour<UIManager>
{

    public delegate void OnMenuChangedDelegate( string newMenu );
    public event OnMenuChangedDelegate OnMenuChanged;

    [Inspect][Expandable(false)]
    public Camera uiCamera;
    [Inspect]
    public EventSystem eventSystem;

    [Inspect]
    [Expandable(false)]
    public RectTransform popupsPanel;
    [Inspect][Expandable(false)]
    public RectTransform popupHolder;
    [Inspect][Expandable(false)]
    public RectTransform hudPanel;
    [Inspect][Expandable(false)]
    public RectTransform splashScreenPanel;

    [Inspect]
    [Expandable(false)]
    public HUD hud;
    [Inspect][SerializeField]
    private GameObject hudPrefab;

    [Inspect]
    public GameObject[] menus;

    [Inspect]
    public GameObject[] popups;

    /// <summary>
    /// Keys are concrete script type names, for example "ConfirmPopup". Prefabs without the script
    /// are skipped, and for duplicate names the first prefab in the array wins.
    /// </summary>
    private Dictionary<string, GameObject> menuLookup;
    private Dictionary<string, GameObject> popupLookup;

    private MenuScript currentMenu;
    public MenuScript CurrentMenu
    {
        get { return currentMenu; }
    }

    private LoadingPopup loadingPopup = null;
    private Dictionary<string, bool> loadingPopupDependencies = new Dictionary<string, bool>();

    /// <summary>
    /// While this is set, CreateMenu refuses to open a menu and returns null.
    /// </summary>
    private bool transitioning = false;

    void Awake()
    {
        // This is done in Awake so that the lookups exist before any Start method asks for a menu
        // or popup.
        BuildLookups();

        ////Always start with a disabled popup panel
        popupsPanel.gameObject.SetActive(false);
    }

    void Start()
    {
        SOLVEDEXSocial.init(this);
    }

    public void StartupComplete()
    {
        if(hud == null)
        {
            hud = Instantiate(hudPrefab).GetComponent<HUD>();
            hud.transform.SetParent(hudPanel, false);
            hud.transform.localScale = Vector3.one;
            hud.GetComponent<RectTransform>().StretchToFit();
        }

        splashScreenPanel.gameObject.SetActive(false);

        // The HUD has to exist first, because ShowMenuCo parents the menu under hud.menuHolder.
        CreateMenu<LibraryMenu>();
    }


    void Update()
    {
        SOLVEDEXSocial.update();

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            //If we have a popup, pop that first
            PopupScript[] popups = popupHolder.GetComponentsInChildren<PopupScript>();
            if (popups.Length > 0){
                // Each new popup is parented here last, so the final element is taken as the
                // newest one. If that popup is not dismissable, Escape does nothing else this
                // frame.
                PopupScript popup = popups[popups.Length - 1];
                if (popup.settings.dismissable)
                {
                    popup.Close();
                }
            }
            else if (hud != null && hud.contextBar.gameObject.activeSelf){
                hud.contextBar.Cancel();
            }
            //If we have a current menu and it implements BackBehaviour.Back response
            else if(currentMenu != null && currentMenu.HasBackAction)
            {
                currentMenu.Back();
            }
            //Otherwise, open the Quit popup
            else
            {
                ConfirmPopup quitPopup = CreatePopup<ConfirmPopup>();
                quitPopup.Init("CONFIRM_QUIT",
                    "CONFIRM_QUIT_DESCRIPTION",
                    "BUTTON_QUIT");
                quitPopup.OnConfirm += () =>
                {
                    Application.Quit();
                };
            }
        }
    }

    private void BuildLookups()
    {
        //Build out the Menu and Popup lookup dictionaries
        menuLookup = new Dictionary<string, GameObject>();
        popupLookup = new Dictionary<string, GameObject>();
        foreach (var menu in menus)
        {
            var menuScript = menu.GetComponent<MenuScript>();

            if (menuScript == null)
                continue;

            string name = menuScript.GetType().Name;
            if (!menuLookup.ContainsKey(name))
            {
                menuLookup.Add(name, menu);
            }
        }
        foreach (var popup in popups)
        {
            var popupScript = popup.GetComponent<PopupScript>();

            if (popupScript == null)
                continue;

            string name = popupScript.GetType().Name;
            if (!popupLookup.ContainsKey(name))
            {
                popupLookup.Add(name, popup);
            }
        }
    }

    /// <summary>
    /// Unknown popup names throw in CreatePopup(string), so the null check here only guards against
    /// a null result.
    /// </summary>
    public T CreatePopup<T>() where T : PopupScript
    {
        var popup = CreatePopup(typeof(T));
        if (popup == null)
            return null;

        return popup.GetComponent<T>();
    }

    public GameObject CreatePopup(Type type)
    {
        return CreatePopup(type.Name);
    }

    /// <summary>
    /// The name must match a PopupScript type name, so CreatePopup&lt;ConfirmPopup&gt;() looks up
    /// "ConfirmPopup".
    /// </summary>
    public GameObject CreatePopup(string name)
    {
        if (popupLookup.ContainsKey(name)) {
            return InstantiatePopup(popupLookup[name]);
        }
        throw new Exception(string.Format("Unknown Popup \"{0}\"", name));
    }

    /// <summary>
    /// This returns null while a transition runs, or when the requested menu is already current and
    /// is only reset. Callers have to check for null.
    /// </summary>
    public T CreateMenu<T>() where T : MenuScript
    {
        var menu = CreateMenu(typeof(T));
        if (menu == null)
            return null;

        return menu.GetComponent<T>();
    }

    public GameObject CreateMenu(Type type)
    {
        return CreateMenu(type.Name);
    }

    public GameObject CreateMenu(string name)
    {
        if (transitioning)
            return null;

        //If same menu, just reset
        if(currentMenu != null && currentMenu.GetType().Name == name)
        {
            currentMenu.Reset();
            return null;
        }

        if (menuLookup.ContainsKey(name)) {
            return InstantiateMenu(menuLookup[name]);

        }
        throw new Exception(string.Format("Unknown Menu \"{0}\"", name));
    }

    private GameObject InstantiatePopup(GameObject prefab)
    {
        var popup = Instantiate(prefab);
        popup.transform.SetParent(popupHolder.gameObject.transform, false);
        // Each instance gets its own GraphicRaycaster so that its UI receives pointer input.
        popup.AddComponent<GraphicRaycaster>();
        popup.GetComponent<RectTransform>().StretchToFit();
        popup.GetComponent<PopupScript>().Init();
        // The panel is shown for any new popup, and PopPopup hides it again once popupHolder has
        // no children left.
        popupsPanel.gameObject.SetActive(true);

        return popup;
    }

    private GameObject InstantiateMenu(GameObject prefab)
    {
        var menu = Instantiate(prefab);
        StartCoroutine(ShowMenuCo(menu));
        return menu;
    }

    public void PopPopup( GameObject obj )
    {
        Utils.Destroy( obj );

        if( popupHolder.childCount == 0 ) {
            popupsPanel.gameObject.SetActive( false );
        }
    }

    public void Back()
    {
        if( currentMenu != null )
            currentMenu.Back();
    }

    /// <summary>
    /// The order matters: the old menu is closed and destroyed before the new one is parented,
    /// initialised and registered, and only then are the HUD navigation and back button refreshed
    /// and OnMenuChanged raised with the new type name.
    /// </summary>
    IEnumerator ShowMenuCo(GameObject menuInstance)
    {
        transitioning = true;

        if (currentMenu != null)
        {
            currentMenu.Close();
            Destroy(currentMenu.gameObject);
        }

        menuInstance.transform.SetParent(hud.menuHolder.gameObject.transform, false);
        menuInstance.AddComponent<GraphicRaycaster>();
        menuInstance.GetComponent<RectTransform>().StretchToFit();

        currentMenu = menuInstance.GetComponent<MenuScript>();
        currentMenu.Init();
        hud.CheckNavState();
        hud.CheckBackButton();

        if(OnMenuChanged != null)
        {
            OnMenuChanged( currentMenu.GetType().Name );
        }

        transitioning = false;
        yield return null;
    }

    /// <summary>
    /// The codes act as a set of outstanding reasons to keep the popup open, and showing the same
    /// code twice still counts once. For example, Show("a"), Show("b"), Show("a") and then
    /// Hide("a") leaves "b" pending, so the popup stays until Hide("b").
    /// </summary>
    public void ShowLoadingPopup(string code)
    {
        loadingPopupDependencies[code] = true;
        if (loadingPopup == null)
            loadingPopup = CreatePopup<LoadingPopup>();
    }

    /// <summary>
    /// An unknown code removes nothing, but if the set is already empty the popup is still closed.
    /// </summary>
    public void HideLoadingPopup(string code)
    {
        if (loadingPopup == null)
            return;

        if (loadingPopupDependencies.ContainsKey(code))
        {
            loadingPopupDependencies.Remove(code);
        }

        // The popup closes only after the last registered code has been removed.
        if (loadingPopupDependencies.Keys.Count > 0)
            return;

        loadingPopup.Pop();
        loadingPopup = null;
    }
}
