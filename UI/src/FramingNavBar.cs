/*
 * Drives the bottom bar of the framing screen, which has four tabs (frames, textures, lines,
 * sharing) and two small carousels of frame and texture buttons. Clicking a carousel button raises
 * FrameChanged or TextureChanged. This component subscribes to its own events, so each click
 * stores the new choice and redraws the selection highlight. Awake builds the button pools and
 * share buttons, and OnEnable resets the carousels and asks NativeShare for permissions. A share
 * click captures the image if needed and then, depending on the stored permission state, opens the
 * native share sheet or shows a permission popup.
 */
using System;
using System.Collections.Generic;
using Metrics;
using metrics;
using UI;
using UI.Menus;
using UI.Menus.Components;
using UI.Popups;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using Util;

public class FramingNavBar : MonoBehaviour
{
    /// <summary>
    /// Prefix of every screenshot file name built by GetScreenshotName.
    /// </summary>
    public static string SCREENSHOT_NAME_PREFIX = "msmcolor_";

    /// <summary>
    /// Caps how many installed-app share buttons InitShareButtons creates; the native share button
    /// is added on top, so the grid holds up to four.
    /// </summary>
    private const int MAX_PLATFORMS = 3;

    public delegate void FrameChangedDelegate(DrawingFrame frame);
    public delegate void TextureChangedDelegate(DrawingTexture texture);

    /// <summary>
    /// Raised by frame button clicks and by SendDrawingState; Start adds FramingNavBar_FrameChanged
    /// as a listener, so raising it also updates currentFrame and the highlights.
    /// </summary>
    public event FrameChangedDelegate FrameChanged;
    public event TextureChangedDelegate TextureChanged;
   
    public GameObject shareBtnPrefab;

    /// <summary>
    /// Set on every share click and read by OpenNativeShare, which does nothing while it is null.
    /// </summary>
    public ShareButton lastShareButton;

    /// <summary>
    /// Full path of the screenshot to share; it is regenerated on each frame or texture click, so
    /// each new look gets a new file name.
    /// </summary>
    public string screenshotPath = "";

    public GameObject frameTab;
    public GameObject textureTab;
    public GameObject lineTab;
    public GameObject shareTab;

    public BasicButton framesButton;
    public BasicButton texturesButton;
    public BasicButton linesButton;
    public BasicButton shareButton;

    public GameObject frameButton;
    public GameObject textureButton;

    public RectTransform frameButtonGrid;
    public RectTransform textureButtonGrid;

    public GridLayoutGroup shareButtonGrid;

    private List<FrameButton> frameButtons;
    private List<TextureButton> textureButtons;

    /// <summary>
    /// Carousel offset: the catalog index shown on the first frame button, kept in 0..numFrames-1
    /// by NextFrame and PrevFrame.
    /// </summary>
    private int currentFrameIndex;
    private int numFrames;

    private int currentTextureIndex;
    private int numTextures;

    private DrawingTexture currentTexture;
    private DrawingFrame currentFrame;

    private enum SharingPermissionState
    {
        DENIED,
        GRANTED,
        NEVER_ASK_AGAIN
    }

    /// <summary>
    /// Starts as DENIED, so sharing before PermissionRequestHandler has answered goes through the
    /// explanation popup.
    /// </summary>
    private SharingPermissionState sharingPermissionState = SharingPermissionState.DENIED;

    // Unity Functions

    private void Awake()
    {
        frameButtons = new List<FrameButton>();
        textureButtons = new List<TextureButton>();

        frameButtonGrid.transform.DestroyChildren();
        textureButtonGrid.transform.DestroyChildren();

        // A fixed pool of three buttons per carousel; UpdateFrames and UpdateTextures only rebind
        // their data and never create or destroy buttons.
        for (int i = 0; i < 3; i++)
        {
            FrameButton frameBtn = Instantiate(frameButton).GetComponent<FrameButton>();
            frameBtn.transform.SetParent(frameButtonGrid.transform, false);
            frameBtn.OnClick += frameButton_OnClick;

            frameButtons.Add(frameBtn);
        }

        for (int i = 0; i < 3; i++)
        {
            TextureButton textureBtn = Instantiate(textureButton).GetComponent<TextureButton>();
            textureBtn.transform.SetParent(textureButtonGrid.transform, false);
            textureBtn.OnClick += textureButton_OnClick;

            textureButtons.Add(textureBtn);
        }

        // The defaults are the first catalog entries, so both catalogs must be non-empty when
        // Awake runs.
        currentFrame = SingletonScriptableObjectWithPath<AllData>.Instance.allDrawingFrames.frames[0];
        currentTexture = SingletonScriptableObjectWithPath<AllData>.Instance.allDrawingTextures.textures[0];
        screenshotPath = GetScreenshotName();

        InitShareButtons();
    }

    private void Start()
    {
        // The self-subscriptions are added in Start, which runs after the first OnEnable, so the
        // initial highlights come from the Awake defaults.
        FrameChanged += FramingNavBar_FrameChanged;
        TextureChanged += FramingNavBar_TextureChanged;
    }

    private void FramingNavBar_TextureChanged(DrawingTexture texture)
    {
        currentTexture = texture;
        UpdateTextures();
    }

    private void FramingNavBar_FrameChanged(DrawingFrame frame)
    {
        currentFrame = frame;
        UpdateFrames();
    }

    public void OnEnable()
    {
        // Removing before adding keeps the handler registered exactly once, even across repeated
        // enables.
        NativeShare.PermissionRequestCallback -= PermissionRequestHandler;
        NativeShare.PermissionRequestCallback += PermissionRequestHandler;
        // The result is not returned here; it arrives later through PermissionRequestHandler and
        // sets sharingPermissionState.
        NativeShare.HasPermissions();
        // Each enable rewinds both carousels to the start of their catalogs.
        currentFrameIndex = 0;
        currentTextureIndex = 0;

        // The counts must be read before UpdateFrames and UpdateTextures, which wrap indices with
        // them.
        numFrames = SingletonScriptableObjectWithPath<AllData>.Instance.allDrawingFrames.frames.Count;
        numTextures = SingletonScriptableObjectWithPath<AllData>.Instance.allDrawingTextures.textures.Count;

        UpdateFrames();
        UpdateTextures();

        // The sharing tab is the one shown whenever the bar becomes active.
        ShowSharingOptions();
    }

    // Callbacks

    private void frameButton_OnClick(FrameButton button)
    {
        if (FrameChanged != null)
            FrameChanged(button.drawingFrame);

        // A fresh timestamped path is taken so that the next capture for the new frame does not
        // reuse the previous file name.
        screenshotPath = GetScreenshotName();
    }

    private void textureButton_OnClick(TextureButton button)
    {
        if (TextureChanged != null)
            TextureChanged(button.drawingTexture);

        screenshotPath = GetScreenshotName();
    }

    // Misc Functions

    public void SendDrawingState()
    {
        // Resets listeners to the first frame and texture in the catalogs, the same defaults Awake
        // uses.
        if (FrameChanged != null)
            FrameChanged(SingletonScriptableObjectWithPath<AllData>.Instance.allDrawingFrames.frames[0]);

        if (TextureChanged != null)
            TextureChanged(SingletonScriptableObjectWithPath<AllData>.Instance.allDrawingTextures.textures[0]);
    }

    private void UpdateFrames()
    {
        // Skipped while hidden; OnEnable calls it again, so the buttons are refreshed when the bar
        // reappears.
        if (!gameObject.activeInHierarchy)
            return;

        var frames = SingletonScriptableObjectWithPath<AllData>.Instance.allDrawingFrames.frames;

        for (int i = 0; i < frameButtons.Count; i++)
        {
            // Wraps the offset index once, for example with 5 frames and currentFrameIndex 4 the
            // buttons show 4, 0, 1. A single subtraction only covers this if the catalog has at
            // least as many entries as there are buttons.
            int idx = i + currentFrameIndex;
            if (idx >= numFrames)
                idx -= numFrames;

            frameButtons[i].drawingFrame = frames[idx];
            frameButtons[i].UpdateIcon(this);

            // The highlight follows the chosen frame, not the button position, so scrolling moves
            // the highlight or hides it.
            if (frameButtons[i].drawingFrame == currentFrame)
                frameButtons[i].Selected = true;
            else
                frameButtons[i].Selected = false;
        }
    }

    private void UpdateTextures()
    {
        if (!gameObject.activeInHierarchy)
            return;

        var textures = SingletonScriptableObjectWithPath<AllData>.Instance.allDrawingTextures.textures;

        for (int i = 0; i < textureButtons.Count; i++)
        {
            int idx = i + currentTextureIndex;
            if (idx >= numTextures)
                idx -= numTextures;

            textureButtons[i].drawingTexture = textures[idx];
            textureButtons[i].UpdateIcon(this);

            if (textureButtons[i].drawingTexture == currentTexture)
                textureButtons[i].Selected = true;
            else
                textureButtons[i].Selected = false;
        }
    }

    public void NextFrame()
    {
        // Scrolls by one entry and wraps past the end back to 0; PrevFrame wraps below 0 to
        // numFrames-1.
        currentFrameIndex++;
        if (currentFrameIndex >= numFrames)
            currentFrameIndex = 0;

        UpdateFrames();
    }

    public void PrevFrame()
    {

        currentFrameIndex--;
        if (currentFrameIndex < 0)
            currentFrameIndex = numFrames - 1;

        UpdateFrames();
    }

    public void NextTexture()
    {
        currentTextureIndex++;
        if (currentTextureIndex >= numTextures)
            currentTextureIndex = 0;
        
        UpdateTextures();
    }

    public void PrevTexture()
    {

        currentTextureIndex--;
        if (currentTextureIndex < 0)
            currentTextureIndex = numTextures - 1;

        UpdateTextures();
    }

    // Tabs

    public void ShowFrames()
    {
        // Each Show method activates exactly one tab and highlights only its matching button.
        frameTab.gameObject.SetActive(true);
        textureTab.gameObject.SetActive(false);
        lineTab.gameObject.SetActive(false);
        shareTab.gameObject.SetActive(false);

        framesButton.Highlighted = true;
        texturesButton.Highlighted = false;
        linesButton.Highlighted = false;
        shareButton.Highlighted = false;
    }

    public void ShowTextures()
    {
        frameTab.gameObject.SetActive(false);
        textureTab.gameObject.SetActive(true);
        lineTab.gameObject.SetActive(false);
        shareTab.gameObject.SetActive(false);

        framesButton.Highlighted = false;
        texturesButton.Highlighted = true;
        linesButton.Highlighted = false;
        shareButton.Highlighted = false;
    }

    public void ShowLines()
    {
        frameTab.gameObject.SetActive(false);
        textureTab.gameObject.SetActive(false);
        lineTab.gameObject.SetActive(true);
        shareTab.gameObject.SetActive(false);

        framesButton.Highlighted = false;
        texturesButton.Highlighted = false;
        linesButton.Highlighted = true;
        shareButton.Highlighted = false;
    }

    public void ShowSharingOptions()
    {
        frameTab.gameObject.SetActive(false);
        textureTab.gameObject.SetActive(false);
        lineTab.gameObject.SetActive(false);
        shareTab.gameObject.SetActive(true);

        framesButton.Highlighted = false;
        texturesButton.Highlighted = false;
        linesButton.Highlighted = false;
        shareButton.Highlighted = true;
    }

    private void platformBtn_OnClick(ShareButton button)
    {

        // The platform enum name is logged as the event parameter.
        UnityMetricsManager.LogEvent(EventNames.SHARE_PLATFORM_CLICK, "share_platform", button.platform.ToString());

        lastShareButton = button;

        var framingMenu = UIManager.Instance.CurrentMenu as FramingMenu;
        // A fresh capture is taken only when the drawing has changed, so an unchanged drawing
        // reuses the existing file at screenshotPath.
        if (framingMenu && framingMenu.DrawingDirty)
        {
            framingMenu.CaptureImage();
        }

        // GRANTED shares at once. NEVER_ASK_AGAIN only shows a popup pointing to the settings.
        // DENIED explains why permission is needed and tries to share once the popup closes.
        if(sharingPermissionState == SharingPermissionState.GRANTED)
        {
            OpenNativeShare();
        }
        else if(sharingPermissionState == SharingPermissionState.NEVER_ASK_AGAIN)
        {
            var popup = UIManager.Instance.CreatePopup<BasicPopup>();
            popup.Init("PERMISSION_REQUIRED_TITLE", "PERMISSION_REQUIRED_SETTINGS");
            popup.descriptionText.alignment = TextAnchor.MiddleLeft;
        }
        else
        {
            var popup = UIManager.Instance.CreatePopup<BasicPopup>();
            popup.Init("PERMISSION_REQUIRED_TITLE", "PERMISSION_REQUIRED_REASON");
            popup.OnClose += () => OpenNativeShare();
        }      
       
    }

    public void InitShareButtons()
    {
        GameObject shareButtonObj;
        ShareButton shareButtonScript;

        int numSocialPlatformButtonCreated = 0;

        // Stops one short of the enum's name count, so the last declared member is never probed
        // here. The explicit native button is added after the loop.
        for (int i = 0; i < Enum.GetNames(typeof(ShareButton.SocialPlatform)).Length - 1; i++)
        {
            // Platforms whose app the device does not report are skipped, and they do not count
            // toward MAX_PLATFORMS.
            if (!IsPlatformInstalled((ShareButton.SocialPlatform)i))
            {
                continue;
            }

            shareButtonObj = Instantiate(shareBtnPrefab);
            shareButtonObj.transform.SetParent(shareButtonGrid.transform, false);
            shareButtonScript = shareButtonObj.GetComponent<ShareButton>();

            shareButtonScript.Init((ShareButton.SocialPlatform)i);
            shareButtonScript.OnClick += platformBtn_OnClick;

            ++numSocialPlatformButtonCreated;
            if (numSocialPlatformButtonCreated == MAX_PLATFORMS)
            {
                break;
            }
        }

        // Always create a native share button at the end.
        shareButtonObj = Instantiate(shareBtnPrefab);
        shareButtonObj.transform.SetParent(shareButtonGrid.transform, false);
        shareButtonScript = shareButtonObj.GetComponent<ShareButton>();
        shareButtonScript.Init(ShareButton.SocialPlatform.NATIVE);
        shareButtonScript.OnClick += platformBtn_OnClick;
    }

    /// <summary>
    /// Asks an Android Java sharing plugin, through JNI, whether the app for this platform exists,
    /// after handing it the current Unity activity as context.
    /// </summary>
    private bool IsPlatformInstalled(ShareButton.SocialPlatform platform)
    {

        string platformStr = platform.ToString();

        AndroidJavaObject objSharingManagerInstance = null;
        AndroidJavaObject unityObj = null;

        if (objSharingManagerInstance == null)
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                unityObj = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }

            using (AndroidJavaClass objSharingManagerClass = new AndroidJavaClass("com.rentalia.sharing.SharingManager"))
            {
                if (objSharingManagerClass != null)
                {
                    // Both Java references are disposed when the block ends, and the method
                    // returns from inside it.
                    using (unityObj)
                    using (objSharingManagerInstance = objSharingManagerClass.CallStatic<AndroidJavaObject>("instance"))
                    {
                        objSharingManagerInstance.Call("setContext", unityObj);
                        return objSharingManagerInstance.Call<bool>("PlatformExist", platformStr);
                    }
                }
            }
        }

        // Reached only if the plugin class handle is null; the platform is then treated as not
        // installed.
        return false;
    }

    public static string GetScreenshotName()
    {
        // Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds. 25,000,000
        // ticks becomes "2500", and the file name ends in "msmcolor_2500.jpg".
        return string.Format("{0}/{1}{2}.jpg", Application.persistentDataPath, SCREENSHOT_NAME_PREFIX, ((DateTime.Now.Ticks/10000).ToString()));
    }

    public void OpenNativeShare()
    {
        // With no share button clicked yet there is nothing to share, so the call does nothing.
        if (lastShareButton != null)
        {
            // The handler is re-registered because it removes itself after each answer, so any
            // permission prompt from Share still reaches it.
            NativeShare.PermissionRequestCallback -= PermissionRequestHandler;
            NativeShare.PermissionRequestCallback += PermissionRequestHandler;

            NativeShare.Share(
                lastShareButton.PlatformName, // Platform Name
                SOLVEDEXLocalization.Instance.getString(lastShareButton.shareInfo[(int)lastShareButton.platform].textId),    // Message
                SOLVEDEXLocalization.Instance.getString("SHARE_SUBJECT"),                  // Subject
                screenshotPath,                                                     // Image Path
                string.Empty                                                        // Post URL
            );
        }
    }

    // Callbacks

    public void PermissionRequestHandler(bool granted, bool neverAskAgain)
    {
        Debug.LogFormat("PermissionRequestHandler granted: {0}, neverAskAgain: {1} ", granted, neverAskAgain);
        // A one-shot listener: each registration receives one answer. OnEnable and OpenNativeShare
        // register it again before their requests.
        NativeShare.PermissionRequestCallback -= PermissionRequestHandler;

        if(granted)
        {
            sharingPermissionState = SharingPermissionState.GRANTED;
        }
        else if(neverAskAgain)
        {
            sharingPermissionState = SharingPermissionState.NEVER_ASK_AGAIN;

            // The same settings popup as in platformBtn_OnClick, shown right when the user picks
            // never ask again.
            var popup = UIManager.Instance.CreatePopup<BasicPopup>();
            popup.Init("PERMISSION_REQUIRED_TITLE", "PERMISSION_REQUIRED_SETTINGS");
            popup.descriptionText.alignment = TextAnchor.MiddleLeft;
        }
        else
        {
            sharingPermissionState = SharingPermissionState.DENIED;
        }
    }
}
