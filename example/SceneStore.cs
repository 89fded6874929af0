/*
 * The store menu's prefab with the prefab of its product buttons, and the nav bar's store button.
 */
using UI.Menus;
using UI.Menus.Components;
using UnityEngine.UI;

public partial class Scene
{
	partial void Store()
	{
		StoreMenu menu = Child(prefabs, "StoreMenu").AddComponent<StoreMenu>();
		menu.title = "MENU_STORE";
		menu.itemList = Rect(menu.transform, "items");
		StoreItemButton item = Child(prefabs, "StoreItem").AddComponent<StoreItemButton>();
		item.titleLabel = Child(item.transform, "title").AddComponent<Text>();
		item.priceLabel = Child(item.transform, "price").AddComponent<Text>();
		menu.storeItemPrefab = Button(item.gameObject, item.Click).gameObject;
		menus.Add(menu.gameObject);
		Button(Child(hud.navBar.transform, "store"), hud.navBar.OpenStoreMenu);
	}
}
