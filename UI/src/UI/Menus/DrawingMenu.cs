/*
 * Runs a coloring screen for one page. Init(UserDrawing) may first show an entry ad; after that,
 * InitCo loads the page's outline and pixel-map textures and builds a transparent overlay, and
 * FillTextures prepares the per-pixel lookup and brush tables. A click or tap goes through
 * OnPointerClick, PaintAtScreenPoint and FillAt, which hand the overlay to the current Brush,
 * while Undo replays a recorded brush state through the same FillAt. Update handles mouse-wheel
 * zoom, mouse drags, one-finger pans and two-finger pinches, and each move ends with
 * FitImageToBounds. Close and OnApplicationPause log session counters and call SaveDrawing, which
 * writes the overlay onto the saved texture.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityCommon.Singleton;
using DLC;
using metrics;
using System;
using System.Linq;
using ads;
using AdvancedInspector;

namespace UI.Menus
{
    /// <summary>
    /// A menu screen that paints regions of a page. The dragging flag set by Update's pan and pinch
    /// code makes OnPointerClick skip painting, so ending a drag does not also fill a region.
    /// </summary>
    public class DrawingMenu : MenuScript, IInitializePotentialDragHandler, IScrollHandler, IPointerClickHandler
    {
        public RawImage image;
        public RawImage fillImage;
        public RawImage outlineImage;
        RawImage debugFillImage;
        /// <summary>
        /// The drawing's saved texture, or a blank one when none exists, shown by image;
        /// SaveDrawing writes the merged overlay into it.
        /// </summary>
        Texture2D originalTexture;
        /// <summary>
        /// Transparent overlay that every fill paints into; SaveDrawing reads it, and it is cleared
        /// after a save with reset.
        /// </summary>
        Texture2D coloredTexture;
        /// <summary>
        /// Page outline loaded through GlobalLookupManager; it is registered with ResourceHelper in
        /// InitCo and released in OnDestroy.
        /// </summary>
        Texture2D outlineTexture;
        /// <summary>
        /// Per-pixel map of paintable pixels; only fully opaque pixels count as paintable.
        /// </summary>
        Texture2D pixelLookupTexture;
        public GameObject loadingSpinner;
        /// <summary>
        /// One byte per lookup pixel, 255 where the lookup alpha is 255 and 0 elsewhere; it is
        /// passed to Brush.Apply on every fill.
        /// </summary>
        byte[] lookupBytes;

        public Material debugOutlineMaterial;

        // History
        const int MAX_HISTORY_ENTRIES = 25;
        /// <summary>
        /// Undo stack, newest entry last, trimmed to the newest MAX_HISTORY_ENTRIES after each add.
        /// </summary>
        List<DrawingUtils.HistoryEntry> history = new List<DrawingUtils.HistoryEntry>();
        /// <summary>
        /// One entry per overlay pixel, indexed y * width + x, holding the brush, fill type and
        /// start point last recorded for that pixel; Brush.Apply receives the whole array.
        /// </summary>
        DrawingUtils.BrushHistory[] brushHistory;
        DrawingUtils.FillType fillType;
        /// <summary>
        /// Null until Init(UserDrawing) runs; the nav bar handlers check it so they log nothing
        /// before a page is open.
        /// </summary>
        public ColoringBookPage currentPage { get; private set; }
        public UserDrawing userDrawing { get; private set; }

        public Brush currentBrush { get; private set; }
        /// <summary>
        /// A solid brush with Color.clear, used as the starting brush of every brushHistory entry,
        /// so undoing a region's first fill paints it transparent again.
        /// </summary>
        public Brush eraserBrush { get; private set; }

        // track zoom state
        float currentZoom = 1;
        /// <summary>
        /// currentZoom is clamped to the range from minZoom to maxZoom by both the wheel and the
        /// pinch code in Update.
        /// </summary>
        public float minZoom = 1;
        public float maxZoom = 4;

        /// <summary>
        /// Image local position minus the pointer's local position when a drag or pinch starts;
        /// adding it back to later pointer positions keeps the grabbed point under the finger.
        /// </summary>
        Vector3 offset = Vector3.zero;
        /// <summary>
        /// Screen position where a one-finger touch began, measured against the event system's
        /// pixelDragThreshold.
        /// </summary>
        Vector2 startDragPos = Vector3.zero;

        DateTime startTime;// over all time the drawing was open for, could be resumed multiple times
        DateTime lastResumeTime;// track the last time we resumed into the drawing menu from the background
        int fillCount;// number of fills
        int undoCount;// number of undos
        /// <summary>
        /// Highest zoom reached, raised only in the pinch branch of Update and reported on close
        /// and pause.
        /// </summary>
        float maxZoomed;
        int brushChangeCount;// how many times the brush was changed
        int fillTypeChangeCount;// how many times the fill type was changed

        #region MenuScript

        /// <summary>
        /// Unlike drawingNavBar_FillChanged, this setter neither counts the change nor logs it.
        /// </summary>
        public void SetFillType(DrawingUtils.FillType type)
        {
            fillType = type;
        }

        /// <summary>
        /// Runs before a drawing is loaded. It creates the eraser, subscribes to the nav bar, asks
        /// the nav bar to send its state, and resets the session counters that Close and
        /// OnApplicationPause report.
        /// </summary>
        public override void Init()
        {
            base.Init();

            SOLVEDEXDebug.Log("Initialize Drawing Menu");
            eraserBrush = ScriptableObject.CreateInstance<BrushSolidColor>();
            ((BrushSolidColor)eraserBrush).color = Color.clear;

            UIManager.Instance.hud.drawingNavBar.BrushChanged += drawingNavBar_BrushChanged;
            UIManager.Instance.hud.drawingNavBar.FillChanged += drawingNavBar_FillChanged;
            // Called after both subscriptions, so any brush or fill state sent through those
            // events reaches this menu.
            UIManager.Instance.hud.drawingNavBar.SendDrawingState();

            startTime = DateTime.UtcNow;
            lastResumeTime = DateTime.UtcNow;
            fillCount = 0;
            undoCount = 0;
            maxZoomed = currentZoom;
            fillTypeChangeCount = 0;
            brushChangeCount = 0;
        }

        private bool prevTouchDeltaMagDirty = true;

        /// <summary>
        /// True until the first two-finger move seeds the pinch baseline; DragOneTouchPoint sets it
        /// again so each new pinch starts from fresh values.
        /// </summary>
        private bool prevDualTouchDirty = true;

        /// <summary>
        /// False when the first touch began outside this menu's rect; Update then ignores all input
        /// until every finger lifts.
        /// </summary>
        bool initialTouchInBounds = true;

        /// <summary>
        /// Shows the spinner and starts loading. InitCo is started once along each path: right
        /// away, after an ad fails to load, or after a loaded ad is dismissed.
        /// </summary>
        public void Init(UserDrawing drawing)
        {
            userDrawing = drawing;
            currentPage = AllData.page(drawing.pageId);

            LogDrawingEvent(Metrics.EventNames.INIT_DRAWING_MENU);
            image.gameObject.SetActive(false);
            loadingSpinner.SetActive(true);

            UpdateUndoButton();

            // Only FREE and UNLOCKED pages can show the entry ad, and only when the placement
            // exists and the ad manager allows it.
            if (currentPage.GetState() == ColoringBookPage.PageState.FREE || currentPage.GetState() == ColoringBookPage.PageState.UNLOCKED)
            {
                if (UnityAdManager.HasPlacement(ColouringBookAdManager.ENTER_DRAWING_PLACEMENT) && ColouringBookAdManager.Instance.CanShowAd(ColouringBookAdManager.ENTER_DRAWING_PLACEMENT))
                {
                    // The load and fail handlers are attached before RequestAd so a callback
                    // raised during the request is not missed.
                    UnityAdManager.onAdDidLoad += onAdDidLoad;
                    UnityAdManager.onAdDidFail += onAdDidFail;
                    ColouringBookAdManager.Instance.RequestAd(ColouringBookAdManager.ENTER_DRAWING_PLACEMENT, true);
                }
                else
                {
                    StartCoroutine(InitCo(userDrawing));
                }
            }
            else
            {
                StartCoroutine(InitCo(userDrawing));
            }
        }

        /// <summary>
        /// Final step of the entry-ad path: logs the dismissal with page details, detaches itself,
        /// then loads the page.
        /// </summary>
        private void onAdDidDismiss(string placement, string network, string eventName)
        {
            Dictionary<string, string> extraData = new Dictionary<string, string>()
        {
            { "page_id", currentPage.id.ToString() },
            { "page_name", currentPage.name }
        };
            Metrics.MetricsManager.LogAdEvent(Metrics.EventNames.DRAWING_AD_DISMISS, placement, network, eventName, extraData);

            UnityAdManager.onAdDidDismiss -= onAdDidDismiss;
            StartCoroutine(InitCo(userDrawing));
        }

        /// <summary>
        /// Detaches both request handlers so a later ad request cannot start InitCo a second time.
        /// </summary>
        private void onAdDidFail(string placement, string network, string eventName)
        {
            UnityAdManager.onAdDidLoad -= onAdDidLoad;
            UnityAdManager.onAdDidFail -= onAdDidFail;

            StartCoroutine(InitCo(userDrawing));
        }

        /// <summary>
        /// Swaps the load and fail handlers for the dismiss handler, so loading resumes only after
        /// the user closes the ad.
        /// </summary>
        private void onAdDidLoad(string placement, string network, string eventName)
        {
            UnityAdManager.onAdDidLoad -= onAdDidLoad;
            UnityAdManager.onAdDidFail -= onAdDidFail;

            UnityAdManager.onAdDidDismiss += onAdDidDismiss;

            UnityAdManager.ShowPlacement(placement, String.Empty, true);
        }

        /// <summary>
        /// The count and log are skipped while currentPage is null, that is, before a drawing has
        /// been opened.
        /// </summary>
        private void drawingNavBar_FillChanged(DrawingUtils.FillType newType)
        {
            fillType = newType;
            if (currentPage != null)
            {
                fillTypeChangeCount++;
                LogDrawingEvent(Metrics.EventNames.FILL_CHANGED);
            }
        }

        /// <summary>
        /// A change counts only when a page, a brush and a palette are all present.
        /// </summary>
        void drawingNavBar_BrushChanged(Brush newBrush)
        {
            currentBrush = newBrush;
            if (currentPage != null && currentBrush != null && UIManager.Instance.hud.drawingNavBar.CurrentPalette != null)
            {
                brushChangeCount++;
                LogDrawingEvent(Metrics.EventNames.BRUSH_CHANGED);
            }
        }

        /// <summary>
        /// Loads the outline and the pixel map one after the other. Each ManagedWait callback
        /// clears the waiting flag, and the loop yields one frame at a time until it does. The
        /// saved image, if any, is then loaded, and the textures and lookup tables are built.
        /// </summary>
        IEnumerator InitCo(UserDrawing drawing)
        {
            UIManager.Instance.hud.title.text = string.Empty;

            var spriteRequest = GlobalLookupManager.Instance.LoadObjectAsync<Texture>(currentPage.imageRef);
            bool waiting = true;
            spriteRequest.ManagedWait((objref, o) => waiting = false);
            while (waiting)
                yield return null;

            outlineTexture = (Texture2D)spriteRequest.ResultObject;
            ResourceHelper.Instance.TrackResource(outlineTexture);

            var pixelMapRequest = GlobalLookupManager.Instance.LoadObjectAsync<Texture>(currentPage.pixelMapRef);
            waiting = true;
            pixelMapRequest.ManagedWait((objref, o) => waiting = false);
            while (waiting)
                yield return null;

            pixelLookupTexture = (Texture2D)pixelMapRequest.ResultObject;

            // A drawing with no savePath has never been saved, so drawing.texture is expected to
            // stay null and a blank original is created below.
            if (drawing.savePath != null)
                yield return StartCoroutine(drawing.LoadImageAsync());

            // Fit the canvas to the outline's aspect ratio
            AspectRatioFitter scaler = image.GetComponent<AspectRatioFitter>();
            // For example, a 1024x768 outline gives an aspect ratio of 1.333.
            scaler.aspectRatio = (float)outlineTexture.width / outlineTexture.height;

            // Starts at the outline's size and is cleared to transparent; FillTextures later
            // resizes it to the pixel map's size.
            coloredTexture = new Texture2D(outlineTexture.width, outlineTexture.height, TextureFormat.ARGB32, false);
            coloredTexture.filterMode = FilterMode.Bilinear;
            ClearTexture(coloredTexture);

            originalTexture = drawing.texture;
            if (originalTexture == null)
            {
                originalTexture = new Texture2D(outlineTexture.width, outlineTexture.height, TextureFormat.ARGB32, false);
                originalTexture.filterMode = FilterMode.Bilinear;
                ClearTexture(originalTexture);
            }

            image.texture = originalTexture;
            fillImage.texture = coloredTexture;
            outlineImage.texture = outlineTexture;

            image.gameObject.SetActive(true);
            loadingSpinner.SetActive(false);


            // Must run after coloredTexture and pixelLookupTexture exist, and before any paint,
            // because PaintAtScreenPoint and FillAt read the arrays it builds.
            FillTextures();


            image.GetComponent<AspectRatioFitter>().enabled = false;
            // Converts screen pixels to canvas units. For example, a reference height of 1920 on a
            // 960-pixel screen gives 2, so a 10-pixel screen shift moves the image 20 units.
            additionalZoomScaler = UIManager.Instance.uiCamera.GetComponentInChildren<CanvasScaler>().referenceResolution.y / Screen.height;
        }

        /// <summary>
        /// Writes Color.clear into every pixel and uploads the result; the current pixels are read
        /// only to size the array.
        /// </summary>
        void ClearTexture(Texture2D tex)
        {
            Color32[] colors = tex.GetPixels32();
            Color32[] blankColors = new Color32[colors.Length];

            for (int i = 0; i < colors.Length; i++)
            {
                blankColors[i] = Color.clear;
            }

            tex.SetPixels32(blankColors);
            tex.Apply();
        }

        /// <summary>
        /// Gives the overlay the pixel map's dimensions, so one index i refers to the same pixel in
        /// coloredTexture, lookupBytes and brushHistory.
        /// </summary>
        void FillTextures()
        {
            coloredTexture.ResizeWithPixels(pixelLookupTexture.width, pixelLookupTexture.height);

            Color32[] lookupArray = pixelLookupTexture.GetPixels32();
            lookupBytes = new byte[lookupArray.Length];
            for (int i = 0; i < lookupArray.Length; i++)
            {
                // Only fully opaque lookup pixels become paintable; an alpha of 254 maps to 0.
                if (lookupArray[i].a == 255)
                    lookupBytes[i] = 255;
                else
                    lookupBytes[i] = 0;
            }

            // With a width of 1024, index 1030 gets startX 6 and startY 1, so each pixel starts as
            // its own erased region.
            brushHistory = new DrawingUtils.BrushHistory[coloredTexture.width * coloredTexture.height];
            for (int i = 0; i < brushHistory.Length; i++)
            {
                brushHistory[i].startX = i % coloredTexture.width;
                brushHistory[i].startY = i / coloredTexture.width;
                brushHistory[i].brush = eraserBrush;
                brushHistory[i].fillType = DrawingUtils.FillType.SOLID;
            }

            // Existing undo entries refer to the tables that were just rebuilt, so they are
            // dropped.
            history.Clear();
        }

        /// <summary>
        /// Maps a screen point to an overlay pixel and fills there when that pixel is paintable and
        /// painting would change it. fillCount is raised for every call that passes the rect test,
        /// even when nothing is painted.
        /// </summary>
        void PaintAtScreenPoint(Vector2 screenPoint)
        {
            RectTransform rectTransform = image.GetComponent<RectTransform>();
            Vector2 localPoint;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint,
                    GetComponentInParent<Camera>(), out localPoint))
                return;

            // Convert un-normalized localPoint to the range [-1, 1]
            Bounds localBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(rectTransform);
            // Dividing by the extents maps a point inside a rect centered on its pivot to the
            // range from -1 to 1.
            localPoint.x /= localBounds.extents.x;
            localPoint.y /= localBounds.extents.y;

            // Convert from [-1, 1] range to [0, 1] range
            localPoint.x = (localPoint.x + 1) / 2;
            localPoint.y = (localPoint.y + 1) / 2;

            // For example, with an 800-unit-wide rect, a local x of 200 becomes 0.5, then 0.75,
            // then pixel 768 on a 1024-wide overlay.
            int x = (int)(localPoint.x * coloredTexture.width);
            int y = (int)(localPoint.y * coloredTexture.height);

            if (x >= 0 && x < coloredTexture.width && y >= 0 && y < coloredTexture.height)
            {
                // brushHistory elements are written field by field right after allocation, so
                // BrushHistory is a value type, and bh is a snapshot taken before FillAt changes
                // the array.
                DrawingUtils.BrushHistory bh = brushHistory[y * coloredTexture.width + x];

                // A solid fill with the same brush and fill type as the pixel already has would
                // change nothing, so it is neither recorded nor applied; non-solid fills always
                // proceed.
                bool addToHistory = bh.brush != currentBrush || fillType != bh.fillType || fillType != DrawingUtils.FillType.SOLID;
                Color px = pixelLookupTexture.GetPixel(x, y);
                // GetPixel returns alpha in the range 0 to 1, so 1 matches the 255 test used for
                // lookupBytes.
                if (addToHistory && px.a == 1)
                {
                    history.Add(new DrawingUtils.HistoryEntry
                    {
                        position = new Vector2(x, y),
                        brushData = bh
                    });

                    // With 26 entries, the oldest single entry is removed, leaving the newest 25.
                    if (history.Count > MAX_HISTORY_ENTRIES)
                        history.RemoveRange(0, history.Count - MAX_HISTORY_ENTRIES);

                    FillAt(x, y, currentBrush, fillType);
                }
            }

            // Count the number of picks
            fillCount++;

        }

        /// <summary>
        /// Shared by painting and Undo. It passes a fresh copy of the overlay pixels plus the
        /// shared lookup and history tables to the brush, marks the drawing dirty so SaveDrawing
        /// does not return early, refreshes the undo button, and counts a color event, which undos
        /// also trigger.
        /// </summary>
        void FillAt(int px, int py, Brush brush, DrawingUtils.FillType fillType)
        {
            brush.Apply(coloredTexture, fillType, coloredTexture.GetPixels32(), brushHistory, lookupBytes, px, py);

            userDrawing.SetDirty();

            UpdateUndoButton();

            // Feed stats to ad manager
            ColouringBookAdManager.Instance.LocalAdData.registerColorEvent();
        }

        void UpdateUndoButton()
        {
            UIManager.Instance.hud.drawingNavBar.UndoButton.interactable = history.Count > 0;
        }

        /// <summary>
        /// Re-applies the brush and fill type that the region had before the last recorded fill,
        /// starting at that region's recorded start point.
        /// </summary>
        public void Undo()
        {
            if (history.Count > 0)
            {
                // Only solid-color undos are logged, because the log records the brush color.
                var entry = history[history.Count - 1];

                // log undo color
                if (entry.brushData.brush is BrushSolidColor)
                {
                    BrushSolidColor tempBrush = entry.brushData.brush as BrushSolidColor;
                    Dictionary<string, string> extraData = new Dictionary<string, string>()
                    {
                        { "undo_fill_type", entry.brushData.fillType.ToString() },
                        { "undo_colour", tempBrush.color.ToString() },
                        { "undo_x", entry.brushData.startX.ToString() },
                        { "undo_y", entry.brushData.startY.ToString() },
                    };
                    LogDrawingEvent(Metrics.EventNames.UNDO, extraData);
                }

                // remove and fill
                history.RemoveAt(history.Count - 1);
                // The entry is removed before FillAt, so the UpdateUndoButton call inside FillAt
                // already sees the reduced count.
                FillAt(entry.brushData.startX, entry.brushData.startY, entry.brushData.brush, entry.brushData.fillType);

                // Count the number of undos
                undoCount++;
            }
        }

        /// <summary>
        /// Merges the overlay into originalTexture and hands the result to DrawingManager. With
        /// doReset, the overlay and undo history are cleared afterwards, so undo cannot reach past
        /// that save.
        /// </summary>
        [Inspect]
        void SaveDrawing(bool doReset = false)
        {
            // Only FillAt marks the drawing dirty, so a session without any fill saves nothing.
            if (!userDrawing.IsDirty)
                return;

            // combine the two in one image and save, simple
            Color32[] originalColors = originalTexture.GetPixels32();
            Color32[] overlayColors = coloredTexture.GetPixels32();
            Color32[] combinedColors = new Color32[originalColors.Length];

            for (int i = 0; i < originalColors.Length; i++)
            {
                // Any overlay pixel with nonzero alpha replaces the original pixel; fully
                // transparent overlay pixels leave the original visible.
                if (overlayColors[i].a == 0)
                {
                    combinedColors[i] = originalColors[i];
                }
                else
                {
                    combinedColors[i] = overlayColors[i];
                }
            }

            this.originalTexture.SetPixels32(combinedColors);
            this.originalTexture.Apply();

            // A null texture means the drawing has no earlier saved image, so this is counted as a
            // new page coloring; saves with reset are excluded.
            if (userDrawing.texture == null && !doReset)
            {
                // check if its the users first time filling this page
                ColouringBookAdManager.Instance.LocalAdData.registerNewPageColor();
                // A null result from GetUserDrawings is treated as no other drawing existing for
                // this page, so the page is also counted as uniquely colored.
                if (DrawingManager.Instance.GetUserDrawings(AllData.page(userDrawing.pageId)) == null)
                {
                    ColouringBookAdManager.Instance.LocalAdData.registerUniquePageColored();
                }
            }

            userDrawing.UpdateTexture(originalTexture);

            DrawingManager.Instance.SaveUserDrawing(userDrawing);

            ColouringBookAdManager.Instance.SaveLocalAdData();

            // With reset, the overlay's contents now live in originalTexture, so the overlay is
            // cleared and the old undo entries are dropped.
            if (doReset)
            {
                history.Clear();
                UpdateUndoButton();

                ClearTexture(coloredTexture);
            }
            else
            {
                // On a normal save, the rate-app placement is shown while RatedApp is still 0.
                if (UnityAdManager.HasPlacement(ColouringBookAdManager.RATE_APP_PLACEMENT) && ColouringBookAdManager.Instance.LocalAdData.RatedApp == 0)
                {
                    UnityAdManager.ShowPlacement(ColouringBookAdManager.RATE_APP_PLACEMENT, String.Empty, false);
                }
            }
        }

        /// <summary>
        /// Does nothing; the scroll wheel is read directly in Update.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Does nothing; drag movement is tracked in Update.
        /// </summary>
        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Distance between the two fingers on the last pinch frame; the next frame divides by it
        /// to get the zoom ratio.
        /// </summary>
        private float prevTouchDeltaMag;
        private Vector2 prevTouchMidPoint;
        /// <summary>
        /// Set by any pan or pinch movement; OnPointerClick skips painting while it is set.
        /// </summary>
        private bool dragging;
        private bool zooming = false;
        private float additionalZoomScaler;
        private bool resetDragA;
        private bool resetDragB;

        /// <summary>
        /// After a mouse drag, dragging stays true through the button-up frame and is cleared on
        /// the next frame, so the click that ends a drag does not paint.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (dragging)
                return;
            PaintAtScreenPoint(eventData.position);
            Debug.Log("OnPointerClick -> PaintAtScreenPoint");
        }


        /// <summary>
        /// Keeps the scaled image covering this rect. On an axis where the image is smaller than
        /// the rect, it is centered; otherwise its position is clamped so no gap appears at either
        /// edge.
        /// </summary>
        private void FitImageToBounds()
        {
            var rectRectTransform = GetComponent<RectTransform>().rect; 
            var imageRectTransformPos = (Vector3)image.rectTransform.anchoredPosition;
            var imageRectTransformSize = Vector2.Scale(image.rectTransform.rect.size, image.transform.localScale);
            var imageRectTransHalfSize = Vector2.Scale(imageRectTransformSize, new Vector2(0.5f, 0.5f));
            var rectHalfSize = Vector2.Scale(rectRectTransform.size, new Vector2(0.5f, 0.5f));
            // Despite its name, this is the full size difference, which makes the bounds below
            // line the image edges up with the rect edges.
            var spareRoomHalfSize = imageRectTransformSize - rectRectTransform.size;

            // For example, a 1000-wide rect and a 2000-wide scaled image give 500 - 1000 + 1000 =
            // 500, so x is clamped to -500..500, and at 500 the image's left edge meets the rect's
            // left edge.
            var allowedPositions = new Rect
            {
                xMax = rectHalfSize.x - imageRectTransHalfSize.x + Mathf.Max(0.0f, spareRoomHalfSize.x),
                xMin = -(rectHalfSize.x - imageRectTransHalfSize.x + Mathf.Max(0.0f, spareRoomHalfSize.x)),
                yMax = rectHalfSize.y - imageRectTransHalfSize.y + Mathf.Max(0.0f, spareRoomHalfSize.y),
                yMin = -(rectHalfSize.y - imageRectTransHalfSize.y + Mathf.Max(0.0f, spareRoomHalfSize.y)),
            };

            //prevent any horizontal movement of the image if the zoom level is too shallow for it, i.e center the input
            if (imageRectTransformSize.x < rectRectTransform.size.x)
            {
                imageRectTransformPos.x = 0.0f;
            }
            else
            {
                imageRectTransformPos.x = Mathf.Clamp(imageRectTransformPos.x, allowedPositions.xMin, allowedPositions.xMax);
            }

            //prevent any vertical movement of the image if the zoom level is too shallow for it, i.e center the input
            if (imageRectTransformSize.y < rectRectTransform.size.y)
            {
                imageRectTransformPos.y = 0.0f;
            }
            else
            {
                imageRectTransformPos.y = Mathf.Clamp(imageRectTransformPos.y, allowedPositions.yMin, allowedPositions.yMax);
            }
            image.rectTransform.anchoredPosition = imageRectTransformPos;
        }

        /// <summary>
        /// Screen point to world space through the UI camera, then into this transform's local
        /// space; the z of 100 passed by callers is the depth used for ScreenToWorldPoint.
        /// </summary>
        Vector2 uiToLocal(Vector3 position)
        {
            return transform.InverseTransformPoint(UIManager.Instance.uiCamera.ScreenToWorldPoint(position));
        }

        /// <summary>
        /// Pans the image with one finger. Panning starts only once the finger has moved at least
        /// pixelDragThreshold pixels from where it began, and lifting the finger clears dragging.
        /// </summary>
        void DragOneTouchPoint(Touch touchOne)
        {
            // Any one-finger frame invalidates the pinch baseline, so the next two-finger move
            // re-seeds it instead of zooming by a stale ratio.
            prevDualTouchDirty = true;

            switch (touchOne.phase)
            {

                // ----------------------------------------------------------
                // ON PHASE CHANGE BEGIN
                // ----------------------------------------------------------
                case TouchPhase.Began:
                    startDragPos = touchOne.position;
                    offset = image.transform.localPosition - (Vector3)uiToLocal(new Vector3(touchOne.position.x, touchOne.position.y, 100f));
                    break;

                case TouchPhase.Moved:
                    float dragDistance = Vector3.Distance(touchOne.position, startDragPos);
                    if (dragDistance >= UIManager.Instance.eventSystem.pixelDragThreshold)
                    {
                        dragging = true;
                        image.transform.localPosition = uiToLocal(new Vector3(touchOne.position.x, touchOne.position.y, 100f)) + (Vector2)offset;
                        FitImageToBounds();
                    }
                    break;

                case TouchPhase.Stationary:
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    dragging = false;
                    break;
            }
        }

        /// <summary>
        /// Polls input every frame. A touch that began outside the rect blocks everything below
        /// until all fingers lift. Otherwise mouse input is used when a mouse is present, and
        /// touches are used when it is not.
        /// </summary>
        private void Update()
        { 
            if(Input.touchCount > 0){
                Touch touch = Input.GetTouch(0);

                // check that we didnt start touching a bounds that wasnt the drawing image
                if(touch.phase == TouchPhase.Began){
                    initialTouchInBounds = true;
                    RectTransform rectTransform = GetComponent<RectTransform>();
                    if(!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, touch.position, GetComponentInParent<Camera>())){
                        initialTouchInBounds = false;
                    }
                }
            }
            else{
                initialTouchInBounds = true;
            }

            
            if (!initialTouchInBounds)
            {
                return;
            }

            if (Input.mousePresent)
            {
                // The wheel delta is added to the zoom directly; at zoom 1, a delta of 0.1 gives
                // 1.1.
                var delta = Input.GetAxis("Mouse ScrollWheel");

                if (delta != 0)
                {
                    var prev = currentZoom;
                    currentZoom += delta;
                    currentZoom = Mathf.Clamp(currentZoom, minZoom, maxZoom);

                    Vector2 v2ImageScreenPoint = UIManager.Instance.uiCamera.WorldToScreenPoint(image.transform.position);
                    Vector2 v2MouseScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 100);
                    // For example, with the image center 100 px left of the cursor, the direction
                    // is -100, scaled by 1.1 it becomes -110, and the image moves another -10 px
                    // times additionalZoomScaler, so the point under the cursor stays in place.
                    Vector2 v2Direction = v2ImageScreenPoint - v2MouseScreenPoint;
                    float flZoomMultiplier = currentZoom / prev;
                    Vector2 v2NewVector = v2Direction * flZoomMultiplier;
                    Vector2 v2Movement = v2NewVector - v2Direction;
                    v2Movement *= additionalZoomScaler;

                    image.transform.localPosition += (Vector3)v2Movement;
                    image.transform.localScale = new Vector3(currentZoom, currentZoom, currentZoom);
                    FitImageToBounds();
                }

                if (Input.GetMouseButtonDown(0))
                {
                    // Records the grab offset on the press frame so holding the button moves the
                    // image without a jump.
                    offset = image.transform.localPosition - (Vector3)uiToLocal(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 100f));
                }
                else if (Input.GetMouseButton(0))
                {
                    Vector3 newPosition = uiToLocal(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 100f)) + (Vector2)offset;
                    float dragDistance = (newPosition - image.transform.localPosition).magnitude;

                    // Movements of 1 local unit or less are ignored, so a still click does not set
                    // dragging.
                    if (dragDistance > 1f)
                    {
                        dragging = true;
                        image.transform.localPosition = newPosition;
                        FitImageToBounds();
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    // keep dragging set on release so the click that ends a drag does not paint
                }
                else if (dragging)
                {
                    dragging = false;
                }
            }
            else
            {
                // dragging can get stuck on mobile, so reset it when nothing is touching
                if (Input.touchCount == 0)
                {
                    dragging = false;
                }
                else if (Input.touchCount == 1)
                {
                    DragOneTouchPoint(Input.GetTouch(0));
                }
                else if (Input.touchCount > 1)
                {
                    Touch touchOne = Input.GetTouch(0);
                    Touch touchTwo = Input.GetTouch(1);

                    // Deal with cases when either touch is completed and the other is just starting
                    if (touchOne.phase == TouchPhase.Ended || touchOne.phase == TouchPhase.Canceled)
                    {
                        // When one finger of a pinch lifts, the offset is re-anchored to the
                        // remaining finger so the image does not jump to the old midpoint offset.
                        offset = image.transform.localPosition - (Vector3)uiToLocal(new Vector3(touchTwo.position.x, touchTwo.position.y, 100f));
                        DragOneTouchPoint(touchTwo);
                    }
                    else if (touchTwo.phase == TouchPhase.Ended || touchTwo.phase == TouchPhase.Canceled)
                    {
                        offset = image.transform.localPosition - (Vector3)uiToLocal(new Vector3(touchOne.position.x, touchOne.position.y, 100f));
                        DragOneTouchPoint(touchOne);
                    }
                    else if ((touchOne.phase == TouchPhase.Moved || touchTwo.phase == TouchPhase.Moved))
                    {
                        // A pinch both zooms by the ratio of finger distances and pans with the
                        // fingers' midpoint.
                        dragging = true;
                        Vector2 posOne = touchOne.position;
                        Vector2 posTwo = touchTwo.position;

                        float curTouchDeltaMag = (posOne - posTwo).magnitude;
                        // Used only after the baseline has been seeded, so a zero starting
                        // distance on the seeding frame is never applied.
                        float deltaMagnitudeDiff = curTouchDeltaMag / prevTouchDeltaMag;
                        Vector2 curTouchMidPoint = new Vector2((posTwo.x + posOne.x) / 2.0f, (posTwo.y + posOne.y) / 2.0f);

                        // The first pinch frame only records the distance, the midpoint and the
                        // offset; zooming starts on the next frame.
                        if (prevDualTouchDirty)
                        {
                            prevTouchDeltaMag = curTouchDeltaMag;
                            prevTouchMidPoint = curTouchMidPoint;
                            offset = image.transform.localPosition - (Vector3)uiToLocal(new Vector3(curTouchMidPoint.x, curTouchMidPoint.y, 100f));
                            prevDualTouchDirty = false;
                        }
                        else
                        {
                            float prev = currentZoom;
                            // For example, a distance of 200 last frame and 220 now gives a ratio
                            // of 1.1, so zoom 2 becomes 2.2, which stays within the default 1..4
                            // range.
                            currentZoom = Mathf.Clamp(currentZoom * deltaMagnitudeDiff, minZoom, maxZoom);
                            if (currentZoom != prev)
                            {
                                Vector2 v2ImageScreenPoint = UIManager.Instance.uiCamera.WorldToScreenPoint(image.transform.position);
                                // Moves the image away from the midpoint in proportion to the
                                // ratio, so the content under the fingers stays roughly in place.
                                Vector3 v2Movement = (v2ImageScreenPoint - curTouchMidPoint) * (deltaMagnitudeDiff - 1) * additionalZoomScaler;

                                image.transform.localPosition += v2Movement;
                                image.transform.localScale = new Vector3(currentZoom, currentZoom, currentZoom);
                                // The same shift is added to the offset, so the midpoint-based
                                // placement below does not undo the zoom correction.
                                offset += v2Movement;

                                maxZoomed = System.Math.Max(currentZoom, maxZoomed);
                            }

                            prevTouchDeltaMag = curTouchDeltaMag;
                            prevTouchMidPoint = curTouchMidPoint;
                            // Places the image relative to the current midpoint, which pans it
                            // with the two fingers.
                            image.transform.localPosition = uiToLocal(new Vector3(curTouchMidPoint.x, curTouchMidPoint.y, 100f)) + (Vector2)offset;
                            FitImageToBounds();
                        }
                    }
                }
            }   
        }

        /// <summary>
        /// Frees what this menu created or loaded: the eraser, the overlay, the tracked outline and
        /// the pixel map. It also detaches all three ad handlers in case an ad flow never finished,
        /// and unloads the drawing's image and thumbnail.
        /// </summary>
        private void OnDestroy()
        {
            if (eraserBrush != null)
            {
                Destroy(eraserBrush);
            }

            if (coloredTexture != null)
            {
                Destroy(coloredTexture);
            }

            // Matches the TrackResource call made in InitCo.
            ResourceHelper.Instance.ReleaseResource(outlineTexture);
            Resources.UnloadAsset(pixelLookupTexture);

            UnityAdManager.onAdDidLoad -= onAdDidLoad;
            UnityAdManager.onAdDidFail -= onAdDidFail;
            UnityAdManager.onAdDidDismiss -= onAdDidDismiss;

            this.userDrawing.UnloadImage();
            this.userDrawing.UnloadThumbnail();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Detaches from the nav bar, logs the session counters, may show the exit ad, then saves
        /// without reset, so the undo history is kept while saving.
        /// </summary>
        public override void Close()
        {
            UIManager.Instance.hud.drawingNavBar.BrushChanged -= drawingNavBar_BrushChanged;
            UIManager.Instance.hud.drawingNavBar.FillChanged -= drawingNavBar_FillChanged;

            // Log an event when exiting the drawing menu
            Dictionary<string, string> extraData = new Dictionary<string, string>()
            {
                { "fill_count", fillCount.ToString() },
                { "undo_count", undoCount.ToString() },
                { "max_zoomed", maxZoomed.ToString() },
                { "fill_change_count", fillTypeChangeCount.ToString() },
                { "brush_change_count", brushChangeCount.ToString() },
            };
            LogDrawingEvent(Metrics.EventNames.DRAWING_CLOSED, extraData);

            if (currentPage.GetState() == ColoringBookPage.PageState.FREE || currentPage.GetState() == ColoringBookPage.PageState.UNLOCKED)
            {
                if (UnityAdManager.HasPlacement(ColouringBookAdManager.EXIT_DRAWING_PLACEMENT) && ColouringBookAdManager.Instance.CanShowAd(ColouringBookAdManager.EXIT_DRAWING_PLACEMENT))
                {
                    ColouringBookAdManager.Instance.RequestAd(ColouringBookAdManager.EXIT_DRAWING_PLACEMENT, false);
                    UnityAdManager.ShowPlacement(ColouringBookAdManager.EXIT_DRAWING_PLACEMENT, String.Empty, false);
                }
            }

            SaveDrawing();
        }

         /// <summary>
         /// Going to the background logs the counters, flushes metrics, and saves with reset so the
         /// merged image reaches storage even if the app is closed there. Coming back only updates
         /// the resume time.
         /// </summary>
         void OnApplicationPause(bool pauseStatus) {
            if (pauseStatus) {
                // going to the background
                // log DrawingPaused and all data....
                Dictionary<string, string> extraData = new Dictionary<string, string>()
                {
                    { "fill_count", fillCount.ToString() },
                    { "undo_count", undoCount.ToString() },
                    { "max_zoomed", maxZoomed.ToString() },
                    { "fill_change_count", fillTypeChangeCount.ToString() },
                    { "brush_change_count", brushChangeCount.ToString() },
                };
                LogDrawingEvent(Metrics.EventNames.DRAWING_PAUSED, extraData);
                metrics.UnityMetricsManager.flush();
                SaveDrawing(true);
            } else {
                //coming from the background, update the last resume time
                this.lastResumeTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Stores only the drawing; LoadState rebuilds everything else by running Init again,
        /// including the entry-ad path.
        /// </summary>
        public override MenuState GetState()
        {
            DrawingMenuState menuState = CreateMenuState<DrawingMenuState>();
            menuState.userDrawing = this.userDrawing;
            return menuState;
        }

        public override void LoadState(MenuState menuState)
        {
            base.LoadState(menuState);
            DrawingMenuState currentMenuState = (DrawingMenuState)menuState;
            // Repeats the full loading path for the stored drawing.
            Init(currentMenuState.userDrawing);
        }

        public class DrawingMenuState : MenuState
        {
            public UserDrawing userDrawing;
        }

        /// <summary>
        /// Builds the common event fields: page, solid-brush colors, fill type, palette and three
        /// Unix timestamps. Extra entries are merged after these, so an extra key with the same
        /// name replaces the common value. currentPage and userDrawing must be set before it is
        /// called.
        /// </summary>
        private void LogDrawingEvent(string eventName, Dictionary<string, string> extra = null)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "page_id", currentPage.id.ToString() }
            };

            if (currentPage.name != null)
            {
                data.Add("page_name", currentPage.name);
            }

            if (currentBrush != null && currentBrush is BrushSolidColor)
            {
                BrushSolidColor brush = currentBrush as BrushSolidColor;
                data.Add("colour", brush.color.ToString());
                data.Add("g_colour", brush.gradientColor.ToString());
            }
            data.Add("fill_type", fillType.ToString());
            if (UIManager.Instance.hud.drawingNavBar.CurrentPalette != null)
            {
                data.Add("palette_id", UIManager.Instance.hud.drawingNavBar.CurrentPalette.id.ToString());
                data.Add("palette_name", UIManager.Instance.hud.drawingNavBar.CurrentPalette.name);
            }

            data.Add("start_time", Metrics.MetricsManager.ConvertToUnixTimestamp(this.startTime).ToString());
            data.Add("last_resume_time", Metrics.MetricsManager.ConvertToUnixTimestamp(this.lastResumeTime).ToString());
            data.Add("last_modified_time", Metrics.MetricsManager.ConvertToUnixTimestamp(this.userDrawing.lastModified).ToString());

            if (extra != null)
            {
                // The indexer overwrites matching keys instead of throwing on duplicates the way
                // Add would.
                extra.ToList().ForEach(x => data[x.Key] = x.Value);
            }

            metrics.UnityMetricsManager.LogEvent(eventName, data);
        }

        #endregion
    }
}
