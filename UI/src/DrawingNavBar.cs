/*
 * Runs the drawing toolbar. Start builds one BrushGrid per palette, laid out side by side, and
 * Next/PrevPalette slide them to change the active one. A brush picked in any grid and a fill type
 * picked in the lazily created GradientPopover are stored, redrawn into the selected-brush icon
 * and raised again as BrushChanged and FillChanged. UpdatePalette also logs a metrics event that
 * reads the current DrawingMenu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using metrics;
using UnityCommon;
using UI.Menus;
using UI.Popovers;
using UI.Menus.Components;

public class DrawingNavBar : MonoBehaviour
{
    public BrushGrid brushGrid;
    /// <summary>
    /// One grid per palette, in the same order as AllData's palette list, so paletteIndex_ indexes
    /// both lists.
    /// </summary>
    private List<BrushGrid> brushGrids_ = new List<BrushGrid>();
    public GameObject paletteHolder;

    int paletteIndex_ = 0;

    private Palette currentPalette_;
    public Palette CurrentPalette
    {
        get
        {
            return currentPalette_;
        }
    }

    public RawImage selectedBrushIcon;
    public Texture2D selectedBrushTexture;
    public Text paletteNameText;
    public Image premiumPaletteStar;
    GradientPopover gradientPopover;

    public GameObject gradientPopoverPrefab;
    public RectTransform gradientPopoverRect;
    public RectTransform palettePopoverRect;
    List<BrushButton> brushButtons = new List<BrushButton>();

    /// <summary>
    /// Runtime copy of selectedBrushTexture that the current brush is painted into; it is created
    /// on first use and destroyed in OnDestroy.
    /// </summary>
    Texture2D selectedBrushFillTexture;

    Brush currentBrush;
    DrawingUtils.FillType currentFillType;

    public Button NextButton;
    public Button PrevButton;
    public Button UndoButton;

    public delegate void BrushChangedDelegate(Brush newBrush);
    public event BrushChangedDelegate BrushChanged;

    public delegate void FillChangedDelegate(DrawingUtils.FillType newType);
    public event FillChangedDelegate FillChanged;

    void Start()
    {
        var palettes = AllData.Instance.allPalettes.palettes;
        for (int i = 0; i < palettes.Count; ++i)
        {
            var newBrushGrid = GameObject.Instantiate<BrushGrid>(brushGrid);
            newBrushGrid.BrushChanged += DrawingNavBar_BrushChanged;
            newBrushGrid.Init(palettes[i]);
            newBrushGrid.transform.SetParent(paletteHolder.transform, false);
            // Grids are spaced 800 units apart along x from the template's position, so the grid
            // for palette 2 sits 1600 units to the right.
            newBrushGrid.transform.localPosition = new Vector3(brushGrid.transform.localPosition.x + i * 800, brushGrid.transform.localPosition.y, brushGrid.transform.localPosition.z);
            newBrushGrid.transform.localScale = Vector3.one;
            newBrushGrid.name = "newBrushGrid";
            newBrushGrid.UnlockStateChanged += newBrushGrid_UnlockStateChanged;
            brushGrids_.Add(newBrushGrid);
        }
        // Activates the first palette only after every grid exists, because UpdatePalette indexes
        // brushGrids_.
        UpdatePalette(paletteIndex_);
    }

    /// <summary>
    /// Only the grid currently shown may toggle the premium star, so unlocking an offscreen palette
    /// leaves the star alone.
    /// </summary>
    void newBrushGrid_UnlockStateChanged(BrushGrid grid)
    {
        if (grid.Active)
        {
            premiumPaletteStar.gameObject.SetActive(!grid.Unlocked);
        }
    }

    void Update()
    {
        // Next is disabled on the last palette and Prev on the first; with a single palette, both
        // are disabled.
        NextButton.interactable = !(paletteIndex_ == brushGrids_.Count - 1);
        PrevButton.interactable = !(paletteIndex_ == 0);
    }

    /// <summary>
    /// Called by any BrushGrid. It redraws the icon, notifies listeners, and recolors the popover
    /// only if the popover has been created.
    /// </summary>
    void DrawingNavBar_BrushChanged(Brush newBrush)
    {
        currentBrush = newBrush;
        UpdateCurrentBrush();

        if (BrushChanged != null)
            BrushChanged(currentBrush);

        if (gradientPopover != null)
            gradientPopover.UpdateColors(newBrush, currentFillType);
    }

    /// <summary>
    /// Expects currentBrush to have been set by a brush change first. The fill texture is built
    /// once from selectedBrushTexture and reused for every later redraw.
    /// </summary>
    void UpdateCurrentBrush()
    {
        if (selectedBrushFillTexture == null)
        {
            selectedBrushFillTexture = new Texture2D(selectedBrushTexture.width, selectedBrushTexture.height, TextureFormat.ARGB32, false);
            selectedBrushFillTexture.filterMode = FilterMode.Bilinear;
            selectedBrushFillTexture.SetPixels32(selectedBrushTexture.GetPixels32());
            selectedBrushFillTexture.Apply();
            selectedBrushFillTexture.name = "selected_brush_tex";
            selectedBrushIcon.texture = selectedBrushFillTexture;
        }

        // The brush is applied at the texture centre (width/2, height/2) using the current fill
        // type, and the untouched source pixels are the base.
        currentBrush.Apply(selectedBrushFillTexture, currentFillType, selectedBrushTexture.GetPixels32(), null, null, selectedBrushFillTexture.width / 2, selectedBrushFillTexture.height / 2);
    }

    /// <summary>
    /// Sends the stored brush and fill again so that a new listener can sync without the user
    /// changing anything.
    /// </summary>
    public void SendDrawingState()
    {
        if (BrushChanged != null)
            BrushChanged(currentBrush);
        if (FillChanged != null)
            FillChanged(currentFillType);
    }


    public void UpdatePalette(int index)
    {
        brushGrids_[index].SetActive(true);
        currentPalette_ = brushGrids_[index].Palette;
        paletteNameText.text = brushGrids_[index].Name;
        premiumPaletteStar.gameObject.SetActive(!brushGrids_[index].Unlocked);

        // The metrics payload reads currentPage from this menu, so the current menu is expected to
        // be a DrawingMenu.
        DrawingMenu drawMenu = UnityCommon.Singleton.SingletonBehaviour<UIManager>.Instance.CurrentMenu as DrawingMenu;
        
        UnityMetricsManager.LogEvent(Metrics.EventNames.PALETTE_CHANGED, new System.Collections.Generic.Dictionary<string, string>()
        {
            {"index", index.ToString()},
            {"palette_name", CurrentPalette.name},
            {"page_id", drawMenu.currentPage.id.ToString()},
            {"page_name", drawMenu.currentPage.name},
            {"is_unlocked", CurrentPalette.Unlocked() ? "1" : "0" }
        });
    }

    public void Undo()
    {
        var drawingMenu = UnityCommon.Singleton.SingletonBehaviour<UIManager>.Instance.CurrentMenu as DrawingMenu;
        // Does nothing when the current menu is not a DrawingMenu.
        if (drawingMenu == null)
            return;
        drawingMenu.Undo();
    }

    public void ToggleGradientPopover()
    {
        // The popover is built on the first toggle and then only opened or closed. The FillChanged
        // handler is attached once, when it is built.
        if (gradientPopover == null)
        {
            var popoverInstance = GameObject.Instantiate(gradientPopoverPrefab);
            popoverInstance.transform.SetParent(transform, false);
            popoverInstance.transform.localScale = Vector3.one;
            var rt = popoverInstance.GetComponent<RectTransform>();
            rt.anchoredPosition = gradientPopoverRect.anchoredPosition;
            gradientPopover = popoverInstance.GetComponent<GradientPopover>();
            gradientPopover.FillChanged += gradientPopover_FillChanged;
            gradientPopover.Open();
        }
        else
        {
            if (gradientPopover.gameObject.activeSelf)
                gradientPopover.Close();
            else
                gradientPopover.Open();
        }

        // Whenever the popover ends up open, its swatches are refreshed from the DrawingMenu's
        // brush and the stored fill type.
        if (gradientPopover.gameObject.activeSelf)
        {
            var drawMenu = UnityCommon.Singleton.SingletonBehaviour<UIManager>.Instance.CurrentMenu as DrawingMenu;
            if (drawMenu != null)
            {
                gradientPopover.UpdateColors(drawMenu.currentBrush, currentFillType);
            }
        }

    }

    void gradientPopover_FillChanged(DrawingUtils.FillType newType)
    {
        // The stored fill type is changed before the icon redraw, because UpdateCurrentBrush reads
        // it.
        currentFillType = newType;
        UpdateCurrentBrush();

        if (FillChanged != null)
            FillChanged(newType);
    }

    public void NextPalette()
    {
        // At the last palette the call returns early, leaving the grids and index unchanged.
        if (paletteIndex_ < brushGrids_.Count - 1)
        {
            paletteIndex_++;
        }
        else
        {
            return;
        }

        for (int i = 0; i < brushGrids_.Count; i++)
        {
            // Every grid slides. Only the grid at the new index receives true, which marks it as
            // the one coming into view.
            brushGrids_[i].MoveLeft(i == paletteIndex_);
        }
        UpdatePalette(paletteIndex_);
    }

    public void PrevPalette()
    {
        if (paletteIndex_ > 0)
        {
            paletteIndex_--;
        }
        else
        {
            return;
        }
        // Mirrors NextPalette: it stops at index 0 and otherwise slides every grid right.
        for (int i = 0; i < brushGrids_.Count; i++)
        {
            brushGrids_[i].MoveRight(i == paletteIndex_);
        }
        UpdatePalette(paletteIndex_);
    }
    
    void OnDestroy()
    {
        // The texture was created with new Texture2D at runtime, so it must be destroyed
        // explicitly to free it.
        if (selectedBrushFillTexture != null)
        {
            Destroy(selectedBrushFillTexture);
            selectedBrushFillTexture = null;
        }
    }

}
