/*
 * Top-level overlay that shows the header, the footer and one of three navigation bars according
 * to the type of UIManager's current menu. CheckNavState switches the bars and sizes the header
 * and footer layout elements, and CheckBackButton shows the back button only when the current menu
 * has a back action. The remaining methods forward button presses to UIManager: going back,
 * opening options, or moving from a drawing to the framing menu for sharing.
 */
using UI.Menus;
using UI.Popups;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour {
    public GameObject backButton;
    public GameObject optionsButton;
    public GameObject shareButton;
    public RectTransform header;
    public RectTransform footer;
    public RectTransform menuHolder;
    public ContextBar contextBar;
    public NavBar navBar;
    public DrawingNavBar drawingNavBar;
    public FramingNavBar framingNavBar;
    public Text title;

    void Awake()
    {
        contextBar.gameObject.SetActive(false);
    }

    public void Back()
    {
        UIManager.Instance.Back();
    }

    /// <summary>
    /// With no current menu, the back button is hidden.
    /// </summary>
    public void CheckBackButton()
    {
        bool hasBackAction = false;
        
        if (UIManager.Instance.CurrentMenu != null)
        {
            hasBackAction = UIManager.Instance.CurrentMenu.HasBackAction;
        }

        backButton.gameObject.SetActive(hasBackAction);
    }

    public void OpenOptionsMenu()
    {
        UIManager.Instance.CreatePopup<OptionsPopup>();
    }

    public void OpenShareMenu()
    {
        // Sharing only starts from a drawing menu; from any other menu the call does nothing.
        DrawingMenu drawingMenu = UIManager.Instance.CurrentMenu as DrawingMenu;
        if (drawingMenu == null)
            return;

        FramingMenu framingMenu = UIManager.Instance.CreateMenu<FramingMenu>();
        // The drawing menu's state is stored on the framing menu before it is initialized with the
        // same user drawing.
        framingMenu.LastState = drawingMenu.GetState();
        framingMenu.Init(drawingMenu.userDrawing);
    }

    public void CheckNavState()
    {
        title.gameObject.SetActive(true);
        optionsButton.gameObject.SetActive(true);
        shareButton.gameObject.SetActive(false);

        
        // The drawing menu gets the drawing bar, the share button and a 150 header. The framing
        // menu and all other menus use 125. In every case the footer's minimum height equals the
        // height of the active bar's RectTransform.
        if (UIManager.Instance.CurrentMenu is DrawingMenu)
        {
            navBar.gameObject.SetActive(false);
            drawingNavBar.gameObject.SetActive(true);
            framingNavBar.gameObject.SetActive(false);
            optionsButton.gameObject.SetActive(false);
            shareButton.gameObject.SetActive(true);

            // Header and footer must each carry an IndirectLayoutElement whose layoutElement is
            // set, or these lines fail.
            header.GetComponent<IndirectLayoutElement>().layoutElement.minHeight = 150;
            footer.GetComponent<IndirectLayoutElement>().layoutElement.minHeight = drawingNavBar.GetComponent<RectTransform>().rect.height;
        }
        else if(UIManager.Instance.CurrentMenu is FramingMenu)
        {
            navBar.gameObject.SetActive(false);
            drawingNavBar.gameObject.SetActive(false);
            framingNavBar.gameObject.SetActive(true);
            optionsButton.gameObject.SetActive(false);

            header.GetComponent<IndirectLayoutElement>().layoutElement.minHeight = 125;
            footer.GetComponent<IndirectLayoutElement>().layoutElement.minHeight = framingNavBar.GetComponent<RectTransform>().rect.height;
        }
        else
        {
            navBar.gameObject.SetActive(true);
            drawingNavBar.gameObject.SetActive(false);
            framingNavBar.gameObject.SetActive(false);

            header.GetComponent<IndirectLayoutElement>().layoutElement.minHeight = 125;
            footer.GetComponent<IndirectLayoutElement>().layoutElement.minHeight = navBar.GetComponent<RectTransform>().rect.height;
        }
    }
}
