/*
 * The gallery menu's prefab and the prefab of its drawing buttons. The list's viewport is a
 * screen's size, so the drawings at the top of the list are in view.
 */
using UI.Menus;
using UI.Menus.Components;
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
	partial void Gallery()
	{
		GalleryMenu menu = Child(prefabs, "GalleryMenu").AddComponent<GalleryMenu>();
		menu.title = "MENU_GALLERY";
		menu.drawingList = Child(menu.transform, "drawings").AddComponent<ScrollRect>();
		menu.drawingList.viewport = Rect(menu.drawingList.transform, "viewport");
		menu.drawingList.viewport.sizeDelta = new Vector2(1080, 1920);
		menu.drawingList.content = Rect(menu.drawingList.viewport, "content");

		GalleryDrawingButton drawing = Child(prefabs, "GalleryDrawing").AddComponent<GalleryDrawingButton>();
		Button(drawing.gameObject, drawing.Click);
		drawing.image = Child(drawing.transform, "image").AddComponent<RawImage>();
		drawing.outline = Child(drawing.transform, "outline").AddComponent<RawImage>();
		drawing.premiumObj = Child(drawing.transform, "premium");
		drawing.timerObj = Child(drawing.transform, "timer");
		drawing.loadingSpinner = Child(drawing.transform, "loading");
		menu.galleryDrawingPrefab = drawing.gameObject;
		menus.Add(menu.gameObject);
	}
}
