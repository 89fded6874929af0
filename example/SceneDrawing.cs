/*
 * The drawing menu's prefab and the HUD's drawing nav bar: the brush grid that each palette copies,
 * with its brush buttons, the gradient popover with its fill buttons, and the UI camera and event
 * system (its drag threshold set by the screen's dpi) that the drawing menu's zoom and drag read.
 */
using System.Linq;
using UI;
using UI.Menus;
using UI.Menus.Components;
using UI.Popovers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class Scene
{
	partial void Drawing()
	{
		ui.uiCamera = Child(ui.transform, "camera").AddComponent<Camera>();
		Child(ui.uiCamera.transform, "canvas").AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
		ui.eventSystem = Child(ui.transform, "eventSystem").AddComponent<EventSystem>();
		ui.eventSystem.gameObject.AddComponent<DragFixer>();

		// the page fills the menu: the earlier colours, the new fills and the outline on top
		DrawingMenu menu = Child(prefabs, "DrawingMenu").AddComponent<DrawingMenu>();
		menu.title = string.Empty;
		menu.image = Child(menu.transform, "image").AddComponent<RawImage>();
		menu.image.gameObject.AddComponent<AspectRatioFitter>();
		menu.fillImage = Layer(menu.image, "fill");
		menu.outlineImage = Layer(menu.image, "outline");
		menu.loadingSpinner = Child(menu.transform, "loading");
		menus.Add(menu.gameObject);

		DrawingNavBar nav = hud.drawingNavBar;
		nav.selectedBrushIcon = Child(Button(Child(nav.transform, "brush"), nav.ToggleGradientPopover).transform, "icon").AddComponent<RawImage>();
		nav.selectedBrushTexture = Shape();
		nav.paletteNameText = Child(nav.transform, "paletteName").AddComponent<Text>();
		nav.premiumPaletteStar = Child(nav.transform, "premium").AddComponent<Image>();
		nav.NextButton = Button(Child(nav.transform, "next"), nav.NextPalette);
		nav.PrevButton = Button(Child(nav.transform, "previous"), nav.PrevPalette);
		nav.UndoButton = Button(Child(nav.transform, "undo"), nav.Undo);
		nav.paletteHolder = Child(nav.transform, "palettes");
		nav.gradientPopoverRect = Rect(nav.transform, "gradientPopoverPlace");

		BrushGrid grid = nav.brushGrid = Child(prefabs, "BrushGrid").AddComponent<BrushGrid>();
		grid.colorGrid = Child(grid.transform, "colors").AddComponent<GridLayoutGroup>();
		grid.colorGrid.gameObject.AddComponent<CanvasGroup>();
		grid.premiumButton = Button(Child(grid.transform, "premium"), grid.ShowPremiumPurchasePopup);
		// the editor wires its button to Click(true), a call with an argument
		BrushButton brush = Child(prefabs, "BrushButton").AddComponent<BrushButton>();
		Button brushButton = brush.gameObject.AddComponent<Button>();
		brushButton.targetGraphic = brush.gameObject.AddComponent<Image>();
		Engine.Wire<bool>(brushButton.onClick, brush.Click, true);
		brush.icon = Child(brush.transform, "icon").AddComponent<Image>();
		brush.iconActive = Child(brush.transform, "iconActive").AddComponent<Image>();
		brush.selectBrushSfx = new AudioClip[0];
		grid.brushPrefab = brush.gameObject;

		GradientPopover popover = Child(prefabs, "GradientPopover").AddComponent<GradientPopover>();
		popover.buttonGrid = Rect(popover.transform, "buttons");
		Button(Child(popover.transform, "invert"), popover.InvertGradients);
		GradientButton fill = Child(prefabs, "GradientButton").AddComponent<GradientButton>();
		fill.icon = Child(Button(fill.gameObject, fill.Click).transform, "icon").AddComponent<RawImage>();
		fill.iconTexture = Shape();
		fill.selectedBorder = Child(fill.transform, "selected");
		popover.gradientButtonPrefab = fill.gameObject;
		nav.gradientPopoverPrefab = popover.gameObject;
	}

	static RawImage Layer(RawImage image, string name)
	{
		return Stretched(image.transform, name).gameObject.AddComponent<RawImage>();
	}

	// The white shape that a brush's icon is filled in.
	static Texture2D Shape()
	{
		Texture2D shape = new Texture2D(16, 16);
		shape.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 256).ToArray());
		return shape;
	}
}
