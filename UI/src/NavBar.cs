/*
 * Main navigation bar for the library, gallery, store, options and daily drawing screens. The open
 * methods ask UIManager for the menu and then refresh the highlights. The daily drawing runs as a
 * coroutine that downloads the day's asset bundle before showing a popup. UpdateButtons highlights
 * the button matching the current menu and shows the daily notification dot when DailyDrawingData
 * reports a new page.
 */
using System.Collections;
using DLC;
using UI.Menus;
using UI.Popups;
using UnityCommon.Singleton;
using UnityEngine;

public class NavBar : MonoBehaviour {
    public BasicButton libraryButton;
    public BasicButton galleryButton;
    public BasicButton dailyDrawingButton;

    public GameObject dailyDrawingNotification;

    void Start()
    {
        UpdateButtons();
    }

    
    public void OpenLibraryMenu()
    {
        UIManager.Instance.CreateMenu<LibraryMenu>();
        UpdateButtons();
    }
    
    public void OpenGalleryMenu()
    {
        UIManager.Instance.CreateMenu<GalleryMenu>();
        UpdateButtons();
    }
    
    public void OpenStoreMenu()
    {
        UIManager.Instance.CreateMenu<StoreMenu>();
        UpdateButtons();
    }

    public void OpenOptionsMenu()
    {
        UIManager.Instance.CreatePopup<OptionsPopup>();
    }

    /// <summary>
    /// A null page means there is no daily page left and only a popup is shown. Otherwise it waits
    /// for the book download, checks the bundle, and shows either a download prompt or the daily
    /// drawing popup.
    /// </summary>
    IEnumerator OpenDailyMenuCo()
    {
        // today's coloring page
        var todaysPage = DailyDrawingData.Instance.GetTodaysPage();
        
        if(todaysPage == null)
        {
            // ALL FINISHED!
            var popup = UIManager.Instance.CreatePopup<BasicPopup>();
            popup.Init("DAILY_ALL_UNLOCKED_TITLE", "DAILY_ALL_UNLOCKED_DESC");
        }
        else
        {
            // Waits for the download coroutine to finish before checking whether the bundle
            // loaded.
            yield return DLCManager.Instance.DownloadBookCo(todaysPage.assetBundleId);

            // Check if dlc was loaded
            if (!GlobalLookupManager.Instance.IsBundleLoaded(todaysPage.assetBundleId))
            {
                Debug.Log("Unable to load Asset Bundle: " + todaysPage.assetBundleId);

                var confirm = UIManager.Instance.CreatePopup<ConfirmPopup>();
                confirm.Init("MISSING_DLC_TITLE", "MISSING_DRAWINGS", "MENU_DOWNLOAD");
                confirm.OnConfirm += () =>
                {
                    Debug.Log("Initiate DLC");
                    StartCoroutine(DLCManager.Instance.DownloadCo(false));
                };
                // Ends the coroutine early, so on this path the notification dot stays visible.
                yield break;
            }
            else
            {
				// create daily drawing popup
				var dailyDrawingPopup = UIManager.Instance.CreatePopup<DailyDrawingPopup>();
                dailyDrawingPopup.UpdateDrawing(todaysPage);
                dailyDrawingPopup.OnContinue += (newDrawing) =>
                {
                    // The current menu's state is read before CreateMenu, and it becomes the
                    // drawing menu's LastState.
                    var currentState = UIManager.Instance.CurrentMenu.GetState();
                    DrawingMenu drawingMenu = UIManager.Instance.CreateMenu<DrawingMenu>();
                    drawingMenu.LastState = currentState;

                    // A new user drawing is made when the popup has none or the user asked for a
                    // fresh one. Otherwise the existing drawing is continued.
                    if (dailyDrawingPopup.userDrawing == null || newDrawing)
                    {
                        // if null create new user drawing
                        var userDrawing = DrawingManager.Instance.CreateUserDrawing(todaysPage);

                        // initialize drawing menu
                        drawingMenu.Init(userDrawing);
                    }
                    else
                    {
                        // else continue the existing drawing
                        drawingMenu.Init(dailyDrawingPopup.userDrawing);
                    }
                };
			}
        }

        // Reached after the all-unlocked popup or after the daily popup opens, and it clears the
        // notification dot.
        dailyDrawingNotification.gameObject.SetActive(false);
    }

    public void OpenDailyMenu()
    {
        StartCoroutine(OpenDailyMenuCo());
    }

    void OnEnable()
    {
        UpdateButtons();
    }

    public void UpdateButtons()
    {
        // Only the library and gallery buttons are reset and highlighted here; the daily drawing
        // button is left as it is.
        libraryButton.Highlighted = false;
        galleryButton.Highlighted = false;

        if (UIManager.Instance.CurrentMenu is LibraryMenu)
        {
            libraryButton.Highlighted = true;
        }
        else if (UIManager.Instance.CurrentMenu is GalleryMenu)
        {
            galleryButton.Highlighted = true;
        }

        // The return value is discarded, and HasNewPage is read right after this call.
        DailyDrawingData.Instance.GetTodaysPage();
        dailyDrawingNotification.gameObject.SetActive(DailyDrawingData.Instance.HasNewPage);
    }
}
